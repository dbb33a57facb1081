/*
 * Parses reply buffers from the DSP device into shared parameter objects: phase EQ and custom IIR
 * sections, live memory state, group presets, power status, lock maps, log entries, and input and
 * output codec reference data. Most parsers first check the reply opcode in byte 0, and for
 * secondary messages the sub-opcode in byte 1, returning an ErrorLog code on a mismatch. They then
 * read fixed byte offsets with BitConverter. The firmware revision rev chooses between older and
 * newer layouts through CommonDef.GetFWRevChange thresholds. Values that fail the Check helpers
 * are replaced and logged, but only some parsers turn that into a DSPINVALIDDATA result.
 */
using CommonDefLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace veltaVik
{
    public partial class MsgParser
    {
        /// <summary>
        /// Reads three phase-EQ bands. A custom-EQ reply gets its own code, separate from
        /// DSPNOTSUPPORTED. The channel (Int16 at bytes 7–8) and the level (byte 9) must match what
        /// was asked for. From po = 13, enable bits sit in byte 14 and types in bytes 18–20. The
        /// angle, Q and frequency floats start at bytes 48, 168 and 288, plus 4 per band.
        /// </summary>
        public static ErrorLog Parse_GetPerceptPhEQParams(UInt32 rev, int exp_lv, int ch, int dir, int iList, byte[] ret_data, int len, ref Shared.PerceptChannelParams param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            bool bOutData = false;
            if (ret_data[0] == DevOpcode.IOMOD_ACK_EQCUSTOM) return ErrorLog.GETPARAMS_ISEQCUSTOM;
            if (ret_data[0] != DevOpcode.IOMOD_ACK_EQ) return ErrorLog.DSPNOTSUPPORTED;
            int po = 13;
            if (BitConverter.ToInt16(ret_data, 7) != ch) return ErrorLog.GETPARAMS_CHMISMATCH;
            if (ret_data[9] != exp_lv) return ErrorLog.GETPARAMS_LVMISMATCH;
            for (int i = 0; i < 3; i++)
            {
                bool bEnable = (((ret_data[po + 1] >> i) & 1) == 1) ? true : false;
                // Only the low six bits carry the type. Codes of 26 or more are replaced by Custom
                // and flagged.
                EQFilterType eqtype = (EQFilterType)(ret_data[po + 5 + i] & 0x3f);
                float angle = BitConverter.ToSingle(ret_data, po + 0x23 + i * 4);
                float q = BitConverter.ToSingle(ret_data, po + 0x9B + i * 4);
                float freq = BitConverter.ToSingle(ret_data, po + 0x113 + i * 4);
                if ((int)eqtype >= 26)
                {
                    eqtype = EQFilterType.Custom;
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                    bOutData = true;
                }
                // Non-finite floats become 0. The |= keeps any earlier flag, so one bad band marks
                // the whole reply.
                bOutData |= CheckFloatData(ref angle, 0, DevOpcode.IOMOD_GET_EQ);
                bOutData |= CheckFloatData(ref q, 0, DevOpcode.IOMOD_GET_EQ);
                bOutData |= CheckFloatData(ref freq, 0, DevOpcode.IOMOD_GET_EQ);
                // When dir is 0, the band goes into entry iList of coppioch_stdparams_list and is
                // skipped without notice when iList is past the end. Any other dir writes
                // std_params.
                if (dir == 0)
                {
                    if (iList < param.coppioch_stdparams_list.Count)
                    {
                        param.coppioch_stdparams_list[iList].pheq[i].enable = bEnable;
                        param.coppioch_stdparams_list[iList].pheq[i].type = eqtype;
                        param.coppioch_stdparams_list[iList].pheq[i].angle = angle;
                        param.coppioch_stdparams_list[iList].pheq[i].Q = q;
                        param.coppioch_stdparams_list[iList].pheq[i].freq = freq;
                    }
                }
                else
                {
                    param.std_params.pheq[i].enable = bEnable;
                    param.std_params.pheq[i].type = eqtype;
                    param.std_params.pheq[i].angle = angle;
                    param.std_params.pheq[i].Q = q;
                    param.std_params.pheq[i].freq = freq;
                }
            }
            // Replaced values are still stored; the caller learns of them only through
            // DSPINVALIDDATA.
            if(bOutData) ret = ErrorLog.DSPINVALIDDATA;
            return ret;
        }


        /// <summary>
        /// Reads custom IIR sections either into percept_param, as cascade or parallel taps, or
        /// into eq_param entries, depending on firmware and tab. Older firmware uses a short
        /// header, with the channel in byte 1 and flags in byte 2. Newer firmware puts an Int16
        /// channel at 7, the level at 9 and flags at 10 and 13. In both layouts, bypass is true
        /// when bit 0 of the flag byte is clear.
        /// </summary>
        public static ErrorLog Parse_GetEQParamsCustom(UInt32 rev, ApplicationTab tab, int exp_lv, int ch, byte[] ret_data, int len, Shared.PerceptChannelParams percept_param, Shared.CustomEQParams[] eq_param, ref bool bypass)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (ret_data[0] != DevOpcode.IOMOD_ACK_EQCUSTOM) return ErrorLog.DSPNOTSUPPORTED;
            if (rev < CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR))
            {
                if (ret_data[1] != ch) return ErrorLog.GETPARAMS_CHMISMATCH;
                // The reply must have bit 3 set and bit 7 clear, and the level sits in bits 4–6.
                // If either bit check fails, it is also reported as a channel mismatch.
                if ((ret_data[2] >> 3 & 1) == 0) return ErrorLog.GETPARAMS_CHMISMATCH;            //byPass
                if ((ret_data[2] >> 7 & 1) == 1) return ErrorLog.GETPARAMS_CHMISMATCH;            //scenedata
                if ((byte)(ret_data[2] >> 4 & 7) != exp_lv) return ErrorLog.GETPARAMS_LVMISMATCH;
                bool bFIRforParallelIIR = (ret_data[2] >> 2 & 1) == 1;
                bypass = (ret_data[2] & 1) == 1 ? false : true;
                // Counts only the leading set bits of bytes 3–4, and the first clear bit stops the
                // count. For example, 0x07 gives nSOS 3 even if later bits are set.
                int nSOS = 0;
                for (int i = 0; i < 16; i++)
                {
                    int bytepos = i / 8;
                    int bit = i % 8;
                    if (((ret_data[3 + bytepos] >> bit) & 1) != 1) break;
                    nSOS++;
                }
                if (percept_param != null)
                {
                    percept_param.nSOS = nSOS;
                    int len_taps = nSOS * 6;
                    float[] taps = new float[len_taps];
                    float tmp;
                    // Each section takes five floats (20 bytes) from byte 5 onward and becomes six
                    // taps, with slot 3 fixed at 1. Section o therefore spans bytes 5+20o to
                    // 24+20o.
                    int pos = 5;
                    for (int o = 0; o < nSOS; o++)
                    {
                        tmp = BitConverter.ToSingle(ret_data, pos);
                        pos += 4;
                        taps[o * 6] = tmp;         //b0
                        tmp = BitConverter.ToSingle(ret_data, pos);
                        pos += 4;
                        taps[o * 6 + 1] = tmp;     //b1
                        tmp = BitConverter.ToSingle(ret_data, pos);
                        pos += 4;
                        taps[o * 6 + 2] = tmp;     //b2
                        taps[o * 6 + 3] = 1;          //a0
                        tmp = BitConverter.ToSingle(ret_data, pos);
                        pos += 4;
                        taps[o * 6 + 4] = tmp;     //b1
                        tmp = BitConverter.ToSingle(ret_data, pos);
                        pos += 4;
                        taps[o * 6 + 5] = tmp;     //b2
                    }
                    // All three IIR arrays are cleared first, so only the layout chosen below
                    // holds taps. An nSOS of 0 leaves all of them null.
                    percept_param.taps_iircascade_front = null;
                    percept_param.taps_iircascade_channel = null;
                    percept_param.taps_iirparallel = null;
                    if (bFIRforParallelIIR)
                    {
                        // In the parallel layout, one FIR value at byte 305 becomes element 0 of a
                        // new taps_firparallel array, and its other elements stay 0.
                        tmp = BitConverter.ToSingle(ret_data, 305);
                        percept_param.taps_firparallel = new float[CommonDef.PERCEPT_LENFIR_FIRpIIR];
                        percept_param.taps_firparallel[0] = tmp;
                        if (len_taps > 0)
                        {
                            percept_param.taps_iirparallel = new float[len_taps];
                            Array.Copy(taps, percept_param.taps_iirparallel, len_taps);
                        }
                    }
                    else
                    {
                        if (len_taps > 0)
                        {
                            percept_param.taps_iircascade_front = new float[len_taps];
                            Array.Copy(taps, percept_param.taps_iircascade_front, len_taps);
                        }
                    }
                    percept_param.len_fir = 0;
                }
            }
            else
            {
                if (BitConverter.ToInt16(ret_data, 7) != ch) return ErrorLog.GETPARAMS_CHMISMATCH;
                if (ret_data[9] != exp_lv) return ErrorLog.GETPARAMS_LVMISMATCH;
                // Three flag bits in byte 10 must match what the tab expects, or the reply is
                // treated as a channel mismatch. The percept bypass bit must be 0 for perceptPDQ,
                // perceptin and IFIR, and 1 otherwise. The custom-EQ bypass bit must be 1 only for
                // eqout1 and IFIR. The FIR-parallel bit must be set exactly for perceptout and
                // perceptPDQ.
                int bypass_customEQread = (ret_data[10] >> 3 & 1);
                bool bFIRforParallelIIR = ((ret_data[10] >> 6) & 1) == 1;
                int bypass_percept = ((ret_data[10] >> 7) & 1);
                int bypasser = (tab == ApplicationTab.perceptPDQ || tab == ApplicationTab.perceptin ||  tab == ApplicationTab.IFIR)? 0 : 1;
                bool bFIRrefOut = (tab == ApplicationTab.perceptout ||  tab == ApplicationTab.perceptPDQ);
                int bypasscomp = (tab ==ApplicationTab.eqout1 || tab ==ApplicationTab.IFIR) ? 1 : 0;
                if (bypass_percept != bypasser )
                {
                    return ErrorLog.GETPARAMS_CHMISMATCH;
                }
                if (bypass_customEQread != bypasscomp )
                {
                    return ErrorLog.GETPARAMS_CHMISMATCH;
                }
                if (bFIRforParallelIIR != bFIRrefOut) return ErrorLog.GETPARAMS_CHMISMATCH;
                // Bit 2 of byte 13 tells whether the FIR value comes with parallel IIR taps or the
                // taps form a front cascade.
                bool bFIRforParallelIIR_location = ((ret_data[13] >> 2) & 1) == 1;
                bypass = (ret_data[13] & 1) == 1 ? false : true;
                // Unlike the older layout, this counts every set bit among the 30 enable bits in
                // bytes 14–17. sos_enables keeps each bit for the eq_param entries.
                int nSOS = 0;
                List<bool> sos_enables = new List<bool>();
                for (int i = 0; i < 30; i++)
                {
                    int bytepos = i / 8;
                    int bit = i % 8;
                    bool bEnable = ((ret_data[14 + bytepos] >> bit ) & 1) == 1;
                    sos_enables.Add(bEnable);
                    if (bEnable) nSOS++;
                }
                int numch = 0;
                // For percept tabs, numch keeps the full enabled count, while nSOS drops by one
                // for IIRParallel so that section is left out of the stored taps. For example, 4
                // enabled sections give numch 4 and nSOS 3.
                if (bFIRrefOut && percept_param != null)
                {
                    numch = nSOS;
                    if(percept_param.type== PerceptFilterTypeMan.IIRParallel)  nSOS--;   
                    percept_param.nSOS = nSOS;
                }
                else if(!bFIRrefOut && eq_param != null)
                {
                    numch = eq_param.Length;        //eq_paramには、enableにしていない要素も入っている
                }
                float[] output_taps = new float[6*numch];
                float tmp;
                // Sections are read from byte 18 in the same five-floats-to-six-taps form as
                // above. If neither branch above ran, numch stays 0 and nothing is read.
                int pos = 18;
                for (int o = 0; o < numch; o++)
                {
                    tmp = BitConverter.ToSingle(ret_data, pos);
                    pos += 4;
                    output_taps[o*6] = tmp;         //b0
                    tmp = BitConverter.ToSingle(ret_data, pos);
                    pos += 4;
                    output_taps[o * 6+1] = tmp;     //b1
                    tmp = BitConverter.ToSingle(ret_data, pos);
                    pos += 4;
                    output_taps[o * 6+2] = tmp;     //b2
                    output_taps[o * 6 + 3] = 1;     //a0
                    tmp = BitConverter.ToSingle(ret_data, pos);
                    pos += 4;
                    output_taps[o * 6 + 4] = tmp;     //b1
                    tmp = BitConverter.ToSingle(ret_data, pos);
                    pos += 4;
                    output_taps[o * 6+5] = tmp;     //b2
                }
                if (bFIRrefOut && percept_param != null)
                {
                    int len_taps = 6*nSOS;
                    percept_param.taps_iircascade_front = null;
                    percept_param.taps_iircascade_channel = null;
                    percept_param.taps_iirparallel = null;
                    if (bFIRforParallelIIR_location)
                    {
                        // The FIR value is read at 18 + 20·nSOS, where the first section after the
                        // kept ones begins. With nSOS 3 that is byte 78.
                        tmp = BitConverter.ToSingle(ret_data, 18+ nSOS *5*4);
                        percept_param.taps_firparallel = new float[CommonDef.PERCEPT_LENFIR_FIRpIIR];
                        percept_param.taps_firparallel[0] = tmp;
                        if (len_taps > 0)
                        {
                            percept_param.taps_iirparallel = new float[len_taps];
                            Array.Copy(output_taps, percept_param.taps_iirparallel, len_taps);
                        }
                    }
                    else
                    {
                        if (len_taps > 0)
                        {
                            percept_param.taps_iircascade_front = new float[len_taps];
                            Array.Copy(output_taps, percept_param.taps_iircascade_front, len_taps);
                        }
                    }
                }
                if (!bFIRrefOut && eq_param != null)
                {
                    // eq_param must have at most 30 entries, because sos_enables holds exactly 30
                    // flags and is indexed by o.
                    for (int o = 0; o < eq_param.Length; o++)
                    {
                        eq_param[o].enable = sos_enables[o];
                        bool bLinked = false;
                        // Link bits come from byte 618 onward, and only on firmware at or above
                        // the CUSTOMEQ threshold. On earlier firmware every entry stays unlinked.
                        if (rev >= CommonDef.GetFWRevChange(RevChange.CUSTOMEQ) && o < 30)
                        {
                            int bytepos = o / 8;
                            int bit = o % 8;
                            bLinked = (((ret_data[618 + bytepos] >> bit) & 1) == 1);
                        }
                        eq_param[o].bLinkWithPrev = bLinked;
                        // Entry o copies output_taps[6o] through output_taps[6o+5], including the
                        // fixed 1 in slot 3.
                        for (int p = 0; p < 6; p++)     //taps[6]
                        {
                            eq_param[o].taps[p] = output_taps[6 * o + p];
                        }
                    }
                }
            }
            return ret;
        }

        //---------------
        //      ----LiveMemories
        //----------------
        public static ErrorLog Parse_GetLiveMemParams(UInt32 rev, FWType fwtype, byte[] ret_data, int len, ref Shared.LiveInfo info)
        {
            // Byte 1 is the preset, and byte 2 holds flags: bit 0 is empty and bit 1 is modified.
            // Bit 3, the wizard-valid flag, is read only between the WIZARDVALIDFLAG and
            // MATRIX_MOD revisions and is taken as true outside that range.
            ErrorLog ret = ErrorLog.SUCCESS;
            if (ret_data[0] != DevOpcode.LIVEMEM_ACK_DATA) return ErrorLog.DSPNOTSUPPORTED;
            info.preset = ret_data[1];
            info.bEmpty = (((ret_data[2] >> 0) & 1) == 1) ? true : false;
            info.bModified = (((ret_data[2] >> 1) & 1) == 1) ? true : false;
            if (rev >= CommonDef.GetFWRevChange(RevChange.WIZARDVALIDFLAG) && rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
            {
                info.IsWizardDataValid = (((ret_data[2] >> 3) & 1) == 1) ? true : false;
            }
            else
            {
                info.IsWizardDataValid = true;
            }
            // If any of bits 3–7 is set, a warning is logged, but the result stays SUCCESS.
            if ((ret_data[2] & 0xf8) != 0) OutDebugInvalidData(DevOpcode.LIVEMEM_GET_DATA);
            // A negative preset is reset to 0 and logged, and the return code does not change.
            CheckSignedIntData(ref info.preset, DevOpcode.LIVEMEM_GET_DATA);
            return ret;
        }
        /// <summary>
        /// Decodes a group preset. On firmware at or above SOLNEREX_VCB, the fields sit 12 bytes
        /// later (pos_plus), and byte 9 gives the first of the five PEQ slots to fill. Older
        /// firmware uses offset 0 and slot 0. Bytes 92–95 are read at fixed positions whatever
        /// pos_plus is.
        /// </summary>
        public static ErrorLog Parse_GetGroupDataFromDSP(UInt32 rev, byte[] ret_data, int len, ref Shared.GroupPresetParams param, ref UInt32 color)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (ret_data[0] == DevOpcode.MISC_RCVD_ACKDATAINVALID) return ErrorLog.DSPINVALIDDATA;
            if (ret_data[0] != DevOpcode.GROUP_ACK_DATA) return ErrorLog.DSPNOTSUPPORTED;
            int pos_plus = 12;
            float fdata;
            if(rev < CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))   pos_plus = 0;
            // In byte pos_plus+75, bit 0 clear means bypass and bit 1 set means mute. Byte
            // pos_plus+1 holds the enable bits for gain (bit 0), delay (1), EQ (2) and the five
            // PEQ bands (3–7).
            param.bBypass = (((ret_data[pos_plus + 75] >> 0) & 1) == 1) ? false : true;
            param.bMute = (((ret_data[pos_plus  +75] >> 1) & 1) == 1) ? true : false;
            param.bEnableGAIN = (((ret_data[pos_plus + 1] >> 0) & 1) == 1) ? true : false;
            param.group_gain = new Shared.GainChannelParams(1);
            fdata = BitConverter.ToSingle(ret_data, pos_plus + 2);
            // The linear gain float is turned into dB from its magnitude, and its sign gives phase
            // inversion. For example, -0.5 gives about -6.02 dB with bPhaseInv true, and 0 gives
            // -200 dB because of the 1e-10 floor.
            param.group_gain.gain = 20 * Math.Log10(Math.Abs(fdata) + 1e-10);
            param.group_gain.bPhaseInv = (fdata >= 0) ? false : true;
            param.bEnableDELAY = (((ret_data[pos_plus + 1] >> 1) & 1) == 1) ? true : false;
            param.group_delay = new Shared.DelayChannelParams();
            fdata = BitConverter.ToSingle(ret_data, pos_plus + 6);
            param.group_delay.delay_time = fdata;
            param.bEnableEQ = (((ret_data[pos_plus + 1] >> 2) & 1) == 1) ? true : false;
            // param.group_peq needs at least npos + 5 entries, since slots npos to npos+4 are
            // replaced with new objects.
            int npos = (pos_plus == 0) ? 0 : ret_data[9]; 
            for (int i = 0; i < 5; i++)
            {
                int i2 = npos + i;      
                param.group_peq[i2] = new Shared.PEQFilterParams(false, 0, 1000f);
                param.group_peq[i2].enable = (((ret_data[pos_plus + 1] >> 3 + i) & 1) == 1) ? true : false;
                param.group_peq[i2].type = (EQFilterType)(ret_data[pos_plus + 10 + i] & 0x3f);
                fdata = BitConverter.ToSingle(ret_data, pos_plus + 0xf + i * 4);
                // For the Chebyshev and notch types, the level float is stored as ripple in dB;
                // for the others it is stored as gain. A zero or negative float gives -Infinity or
                // NaN, which the checks below reset to 0.
                if (param.group_peq[i2].type == EQFilterType.LowPass_Cheb1_6dB || param.group_peq[i2].type == EQFilterType.HighPass_Cheb1_6dB ||
                    param.group_peq[i2].type == EQFilterType.LowPass_Cheb1_12dB || param.group_peq[i2].type == EQFilterType.HighPass_Cheb1_12dB ||
                    param.group_peq[i2].type == EQFilterType.Notch)
                {
                    param.group_peq[i2].ripple = (float)(20 * Math.Log10(fdata));
                }
                else
                {
                    param.group_peq[i2].gain = (float)(20 * Math.Log10(fdata));
                }
                fdata = BitConverter.ToSingle(ret_data, pos_plus + 0x23 + i * 4);
                param.group_peq[i2].Q = fdata;
                fdata = BitConverter.ToSingle(ret_data, pos_plus + 0x37 + i * 4);
                param.group_peq[i2].freq = fdata;
            }
            if (rev >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))
            {
                param.nMod = ret_data[92];
            }
            else
            {
                param.nMod = (byte)0;
            }
            if (rev >= CommonDef.GetFWRevChange(RevChange.GROUP_COLOR))
            {
                // Three bytes form a little-endian 24-bit value; for example, 0x10, 0x20, 0x30
                // give 0x302010. Older firmware gets a fixed default instead.
                color = ret_data[93] + (UInt32)ret_data[94] * 256 + (UInt32)ret_data[95] * 256 * 256;
            }
            else
            {
                color = 0xff2d9948;
            }
            // These checks only replace values and log them; unlike the phase-EQ parser, they
            // never change the SUCCESS result.
            CheckDoubleData(ref param.group_gain.gain, 0, DevOpcode.GROUP_GET_DATA);
            CheckDoubleData(ref param.group_delay.delay_time, 0, DevOpcode.GROUP_GET_DATA);
            for (int i = 0; i < 5; i++)
            {
                int i2 = npos + i;    
                CheckFloatData(ref param.group_peq[i2].gain, 0, DevOpcode.GROUP_GET_DATA);
                CheckFloatData(ref param.group_peq[i2].Q, 0, DevOpcode.GROUP_GET_DATA);
                CheckFloatData(ref param.group_peq[i2].freq, 0, DevOpcode.GROUP_GET_DATA);
                CheckFloatData(ref param.group_peq[i2].ripple, 0, DevOpcode.GROUP_GET_DATA);
            }
            return ret;
        }
        /// <summary>
        /// Needs a secondary-message ack whose sub-opcode is the DSP-ready reply. In byte 2, bit 0
        /// is ready and bit 1 is standby.
        /// </summary>
        public static ErrorLog Parse_GetDevicePowerStatus(UInt32 rev, byte[] ret_data, int len, ref bool bDSPReady, ref bool bStandby, ref int dspclock, ref int dsp_restart)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) return ErrorLog.DSPNOTSUPPORTED;
            if (ret_data[1] != DevOpcode.DEVICE_ACK_DSPREADY) return ErrorLog.DSPNOTSUPPORTED;
            bDSPReady = (((ret_data[2] >> 0) & 1) == 1) ? true : false;
            bStandby = (((ret_data[2] >> 1) & 1) == 1) ? true : false;
            // dspclock is a signed 16-bit value at bytes 3–4 and is left unchanged on older
            // firmware, while dsp_restart is set to 0 there.
            if (rev >= CommonDef.GetFWRevChange(RevChange.CLOCKDSPwhenREADY))
            {
                Int16 data = BitConverter.ToInt16(ret_data, 3);
                dspclock = data;
            }
            if(rev >= CommonDef.GetFWRevChange(RevChange.TEST_DSPRESTART))
            {
                // Only the low four bits of byte 5 are kept, giving 0–15.
                dsp_restart = ret_data[5] & 0xf;
            }
            else
            {
                dsp_restart = 0;
            }
            return ret;
        }
        /// <summary>
        /// No opcode check is made; the data after byte 0 goes to InitFeaturesFromMemory.
        /// </summary>
        public static ErrorLog Parse_GetLockMapFunctions(byte[] ret_data, int len, Shared.LockFeatures lockstr)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            InitFeaturesFromMemory(lockstr, ret_data, 1);
            return ret;
        }
        /// <summary>
        /// Firmware below ARCHCUSTOM fills twelve entries of lock_block_deprecated from bytes 1–3,
        /// taking only the low bit of each 2-bit field (bits 0, 2, 4 and 6). On that path the array
        /// must hold 12 entries. Newer firmware decodes the full 2-bit fields through
        /// InitLockBlocksFromMemory, starting at byte 1.
        /// </summary>
        public static ErrorLog Parse_GetLockMapBlocks(UInt32 rev, byte[] ret_data, int len, Shared.LockStruct lock_params, Shared.LockType[] lock_block_deprecated)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (rev < CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM))
            {
                for (int i = 0; i < 3; i++)
                {
                    lock_block_deprecated[4 * i] = (Shared.LockType)(ret_data[1 + i] >> 0 & 1);
                    lock_block_deprecated[4 * i + 1] = (Shared.LockType)(ret_data[1 + i] >> 2 & 1);
                    lock_block_deprecated[4 * i + 2] = (Shared.LockType)(ret_data[1 + i] >> 4 & 1);
                    lock_block_deprecated[4 * i + 3] = (Shared.LockType)(ret_data[1 + i] >> 6 & 1);
                }
            }
            else
            {
                InitLockBlocksFromMemory(lock_params.blocks, ret_data, 1);
            }
                return ret;
        }
        /// <summary>
        /// The number of log entries in a reply. Parse_GetLogEntry loops over the same count, so
        /// param needs at least 12 entries.
        /// </summary>
        public const int MAX_MSGPARSER_LOGENTRY = 12;
        public static ErrorLog Parse_GetLogEntry(byte[] ret_data, int len, Shared.DevLogEntryInfo[] param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            for (int i = 0; i < 12; i++)
            {
                // Entry i maps to one bit: idx1 = i / NUMCHDSP_MAX picks the byte, and ch = i %
                // NUMCHDSP_MAX picks the bit, in the valid bytes from 193 and the page bytes from
                // 195.
                int idx1 = (int)(i / CommonDef.NUMCHDSP_MAX);
                int ch = (int)(i % CommonDef.NUMCHDSP_MAX);
                for (int j = 0; j < CommonDef.DEVLOG_VECTDATALEN; j++)
                {
                    // Each entry's raw block of DEVLOG_VECTDATALEN bytes follows the opcode byte,
                    // packed one after another.
                    param[i].data[j] = ret_data[1 + i * CommonDef.DEVLOG_VECTDATALEN + j];
                }
                param[i].bValid = (((ret_data[193 + idx1] >> ch) & 1) == 1) ? true : false;
                param[i].nPage = (byte)((ret_data[195 + idx1] >> ch) & 1);
                // idPage is a 24-bit little-endian value, three bytes per entry from byte 197. For
                // example, 0x01, 0x02, 0x03 give 0x030201.
                int adr = 197 + 3 * i;
                param[i].idPage = 0;
                param[i].idPage = ret_data[adr + 0] ;
                param[i].idPage += (uint)ret_data[adr + 1] << 8;
                param[i].idPage += (uint)ret_data[adr + 2] << 16;
            }
            return ret;
        }
        /// <summary>
        /// Firmware below CODEC_REFfromDEVICE sends a reference for every channel at once, shown by
        /// ch = -1. Newer firmware sends one channel (low six bits of byte 2) with detailed
        /// capabilities in param.
        /// </summary>
        public static ErrorLog Parse_GetInputHWRefLevel(UInt32 rev, byte[] ret_data, int len, double[] incodec_ref, ref int ch, Shared.CodecRefData param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) return ErrorLog.DSPNOTSUPPORTED;
            if (ret_data[1] != DevOpcode.DEVINFO_ACK_INREFLVL) return ErrorLog.DSPNOTSUPPORTED;
            if (rev < CommonDef.GetFWRevChange(RevChange.CODEC_REFfromDEVICE))
            {
                ch = -1;        //一律
                int min16 = Math.Min(32, incodec_ref.Length);
                for (int i = 0; i < min16; i++)
                {
                    float fdata = BitConverter.ToSingle(ret_data, 2 + i * 4);
                    // At most 32 floats are read from byte 2 onward, and values that are not
                    // positive are stored as -1.
                    incodec_ref[i] = fdata > 0 ? fdata : -1;
                }
            }
            else
            {
                ch = ret_data[2] & 0x3f;
                // If bit 0 of byte 3 is set, the data is marked invalid.
                param.bValidData = (((ret_data[3] >> 0) & 1) == 1) ? false : true;
                // Each 2-bit capability field has three states: 2 means null, 1 means true, and 0
                // or 3 mean false.
                byte tmp = (byte)((ret_data[3] >> 2) & 0x3);
                if (tmp == 2) param.bGain = null;
                else param.bGain = tmp == 1 ? true : false;
                tmp = (byte)((ret_data[3] >> 4) & 0x3);
                if (tmp == 2) param.bBoost = null;
                else param.bBoost = tmp == 1 ? true : false;
                tmp = (byte)((ret_data[3] >> 6) & 0x3);
                if (tmp == 2) param.bBalUnbal = null;
                else param.bBalUnbal = tmp == 1 ? true : false;
                tmp = (byte)((ret_data[4] >> 2) & 0x3);
                if (tmp == 2) param.bPhantom = null;
                else param.bPhantom = tmp == 1 ? true : false;
                tmp = (byte)((ret_data[4] >> 4) & 0x3);
                if (tmp == 2) param.bPadPhantom = null;
                else param.bPadPhantom = tmp == 1 ? true : false;
                tmp = (byte)((ret_data[4] >> 6) & 0x3);
                if (tmp == 2) param.bGainPhantom = null;
                else param.bGainPhantom = tmp == 1 ? true : false;
                float fdata = BitConverter.ToSingle(ret_data, 5);
                param.volt_ref = fdata > 0 ? fdata : -1;
                // Below LIBGAINLIST the two list flags are not read, so param keeps the values it
                // already had.
                if (rev >= CommonDef.GetFWRevChange(RevChange.LIBGAINLIST))
                {
                    param.bGainPhUseList = ((ret_data[2] >> 6) & 1) == 1;
                    param.bGainUseList = ((ret_data[2] >> 7) & 1) == 1;
                }
                if (param.bGainUseList)
                {
                    param.gain_list.Clear();
                    // Up to eight gain steps are read from bytes 9, 13 and 17, then 33, 37, 41, 45
                    // and 49. The first NaN ends the list early; for example, a NaN at byte 33
                    // leaves three entries.
                    for (int i = 0; i < 8; i++)
                    {
                        int adr = 0;
                        if (i < 3)
                            adr = 0x09 + i * 4;
                        else
                            adr = 0x21 + (i - 3) * 4;
                        fdata = BitConverter.ToSingle(ret_data, adr);
                        if (float.IsNaN(fdata))
                            break;
                        param.gain_list.Add(fdata);
                    }
                }
                else
                {
                    // Without a list, the max, min and step floats at bytes 9, 13 and 17 describe
                    // the range, and bit 0 of byte 4 marks linear steps.
                    fdata = BitConverter.ToSingle(ret_data, 0x9);
                    param.gain_max = fdata;
                    fdata = BitConverter.ToSingle(ret_data, 0xd);
                    param.gain_min = fdata;
                    fdata = BitConverter.ToSingle(ret_data, 0x11);
                    param.gain_step = fdata;
                    param.bGainLinStep = ((ret_data[4] >> 0) & 1) == 1;
                }
                if (param.bGainPhUseList)
                {
                    param.gainPh_list.Clear();
                    // Phantom gain list slots are at bytes 21, 25 and 29, then 53 to 69, with the
                    // same NaN cut-off.
                    for (int i = 0; i < 8; i++)
                    {
                        int adr = 0;
                        if (i < 3)
                            adr = 21 + i * 4;
                        else
                            adr = 53 + (i - 3) * 4;
                        fdata = BitConverter.ToSingle(ret_data, adr);
                        if (float.IsNaN(fdata))
                            break;
                        param.gainPh_list.Add(fdata);
                    }
                }
                else
                {
                    fdata = BitConverter.ToSingle(ret_data, 0x15);
                    param.gainPh_max = fdata;
                    fdata = BitConverter.ToSingle(ret_data, 0x19);
                    param.gainPh_min = fdata;
                    fdata = BitConverter.ToSingle(ret_data, 0x1d);
                    param.gainPh_step = fdata;
                    param.bGainPhLinStep = ((ret_data[4] >> 1) & 1) == 1;
                }
                if (rev >= CommonDef.GetFWRevChange(RevChange.MICLEVELDEFAULT))
                {
                    fdata = BitConverter.ToSingle(ret_data, 73);
                    param.miclvl_default = fdata;
                }
            }
            return ret;
        }
        /// <summary>
        /// Works like the input parser, but for outputs. On older firmware, each out_level entry
        /// comes from a float at 2 + 4i and is converted to dB as 20·log10(v/√2/0.7746). Codec
        /// references are read from byte 130 only at or above CODEC_VOLTREF; below that they are
        /// all -1.
        /// </summary>
        public static ErrorLog Parse_GetOutputHWRefLevel(UInt32 rev, byte[] ret_data, int len, double[] out_level, double[] outcodec_ref, ref int ch, Shared.CodecRefData param)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) return ErrorLog.DSPNOTSUPPORTED;
            if (ret_data[1] != DevOpcode.DEVINFO_ACK_OUTREFLVL) return ErrorLog.DSPNOTSUPPORTED;
            if (rev < CommonDef.GetFWRevChange(RevChange.CODEC_REFfromDEVICE))
            {
                ch = -1;      //一律
                for (int i = 0; i < out_level.Length; i++)
                {
                    float data = BitConverter.ToSingle(ret_data, 2 + i * 4);
                        out_level[i] = 20d * Math.Log10(data / Math.Sqrt(2) / 0.7746);
                }
                if(rev >= CommonDef.GetFWRevChange(RevChange.CODEC_VOLTREF))
                {
                    for (int i = 0; i < outcodec_ref.Length; i++)
                    {
                        float fdata = BitConverter.ToSingle(ret_data, 130 + i * 4);
                        outcodec_ref[i] = fdata > 0 ? fdata : -1;
                    }
                }
                else
                {
                    for (int i = 0; i < outcodec_ref.Length; i++)
                    {
                        outcodec_ref[i] = -1;
                    }
                }
            }
            else
            {
                ch = ret_data[2] & 0x3f;
                param.bValidData = (((ret_data[3] >> 0) & 1) == 1) ? false : true;
                byte tmp = (byte)((ret_data[3] >> 2) & 0x3);
                if (tmp == 2) param.bGain = null;
                else param.bGain = tmp == 1 ? true : false;
                tmp = (byte)((ret_data[3] >> 6) & 0x3);
                if (tmp == 2) param.bBalUnbal = null;
                else param.bBalUnbal = tmp == 1 ? true : false;
                // Here volt_ref comes from byte 9, and the maximum voltage comes from byte 5,
                // converted to dB with the same formula. A float that is not positive gives -1.
                float fdata = BitConverter.ToSingle(ret_data, 9);
                param.volt_ref = fdata > 0 ? fdata : -1;
                fdata = BitConverter.ToSingle(ret_data, 5);
                if (fdata > 0)
                    param.maxvolt = 20d * Math.Log10(fdata/ Math.Sqrt(2) / 0.7746);
                else param.maxvolt = -1;
                if (rev >= CommonDef.GetFWRevChange(RevChange.LIBGAINLIST))
                {
                    param.bGainUseList = ((ret_data[2] >> 7) & 1) == 1;
                }
                if (param.bGainUseList)
                {
                    param.gain_list.Clear();
                    // Output gain list slots are bytes 13, 17 and 21, then 25 to 41, ending at the
                    // first NaN. The range form uses bytes 13, 17 and 21 instead.
                    for (int i = 0; i < 8; i++)
                    {
                        int adr = 0;
                        if (i < 3)
                            adr = 0x0d + i * 4;
                        else
                            adr = 0x19 + (i - 3) * 4;
                        fdata = BitConverter.ToSingle(ret_data, adr);
                        if (float.IsNaN(fdata))
                            break;
                        param.gain_list.Add(fdata);
                    }
                }
                else
                {
                    fdata = BitConverter.ToSingle(ret_data, 0xd);
                    param.gain_max = fdata;
                    fdata = BitConverter.ToSingle(ret_data, 0x11);
                    param.gain_min = fdata;
                    fdata = BitConverter.ToSingle(ret_data, 0x15);
                    param.gain_step = fdata;
                    param.bGainLinStep = ((ret_data[4] >> 0) & 1) == 1;
                }
            }

            return ret;
        }
    }
}
