/*
 * Decodes device reply frames into caller objects and arrays: hardware-preset masks, noise-masking
 * curves, factory and diagnostic tests, statistics, memory reads and lock features.
 * ParseReceivedPkg checks a raw frame's address, length, header nibble checksum, sender flags,
 * payload checksum and opcode. The Parse_Get* methods then read fixed byte offsets from a reply
 * buffer whose first byte, or first two bytes for secondary messages, name the answer type.
 * Parsers that check those leading bytes return DSPNOTSUPPORTED or a mismatch code before filling
 * any output. Fields added in later firmware are read only when rev reaches the threshold from
 * CommonDef.GetFWRevChange, and the VirtualCB, model and config-ID readers decode bytes obtained
 * through Parse_GetDataMemory_forSWUse.
 */
using System;
using System.Linq;

using Shared;

using CommonDefLibrary;

namespace veltaVik
{
    public partial class MsgParser
    {
        /// <summary>
        /// Copies up to 32 used-mask bytes per block kind from consecutive 32-byte slots after the
        /// two-byte header: firin at 2, eqin at 34, eqout1 at 66 and delayout at 98. On new enough
        /// firmware it also copies gainin, xover, gainout and delayin from 130, 162, 194 and 226.
        /// Each copy is capped by the target array length, so a shorter mask array takes only the
        /// first bytes of its slot and never reads into the next slot.
        /// </summary>
        static public ErrorLog Parse_GetBlockInfoHWPreset(uint rev, byte[] ret_data, int len, ExternalHWControl info)
        {
            ErrorLog err = ErrorLog.SUCCESS;
            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.PRESETHW_ACK_BLOCKINFO) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            // Math.Min bounds only the write; the read offset still moves a full 32 bytes per slot
            // whatever the array length.
            int max_len = Math.Min(32, info.used_mask.firin.Length);
            for (int i = 0; i < max_len; i++)
            {
                info.used_mask.firin[i] = ret_data[2 + 0 + i];
            }

            max_len = Math.Min(32, info.used_mask.eqin.Length);
            for (int i = 0; i < max_len; i++)
            {
                info.used_mask.eqin[i] = ret_data[2 + 32 + i];
            }

            max_len = Math.Min(32, info.used_mask.eqout1.Length);
            for (int i = 0; i < max_len; i++)
            {
                info.used_mask.eqout1[i] = ret_data[2 + 64 + i];
            }

            max_len = Math.Min(32, info.used_mask.delayout.Length);
            for (int i = 0; i < max_len; i++)
            {
                info.used_mask.delayout[i] = ret_data[2 + 96 + i];
            }
                        
            // Older firmware sends no gainin slot, so the gainin array keeps whatever values it
            // held before the call; the same holds for the later gated slots.
            if (rev >= CommonDef.GetFWRevChange(RevChange.GAININ_HWPRESET))
            {
                max_len = Math.Min(32, info.used_mask.gainin.Length);
                for (int i = 0; i < max_len; i++)
                {
                    info.used_mask.gainin[i] = ret_data[2 + 128 + i];
                }
            }
            if (rev >= CommonDef.GetFWRevChange(RevChange.XOVER_HWPRESET))
            {
                max_len = Math.Min(32, info.used_mask.xover.Length);
                for (int i = 0; i < max_len; i++)
                {
                    info.used_mask.xover[i] = ret_data[2 + 160 + i];
                }
            }
            // gainout needs SOLNEREX_TYPE40 firmware and delayin the later phase2 threshold, so a
            // revision between the two fills gainout but not delayin.
            if (rev >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_TYPE40))
            {
                max_len = Math.Min(32, info.used_mask.gainout.Length);
                for (int i = 0; i < max_len; i++)
                {
                    info.used_mask.gainout[i] = ret_data[2 + 192 + i];
                }
            }
            if (rev >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_TYPE40_phase2))
            {
                max_len = Math.Min(32, info.used_mask.delayin.Length);
                for (int i = 0; i < max_len; i++)
                {
                    info.used_mask.delayin[i] = ret_data[2 + 224 + i];
                }
            }


            return err;
        }

        /// <summary>
        /// Reads CommonDef.BARKCURVE_LEN single-precision floats packed from byte 1, right after
        /// the one-byte opcode, with no second header byte; curve must hold at least that many
        /// entries.
        /// </summary>
        static public ErrorLog Parse_GetNoiseMaskingRealTimeCurve(byte[] ret_data, int len, double[] curve)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.INMOD_ACK_NMRTCURVE) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            
            for (int i = 0; i < CommonDef.BARKCURVE_LEN; i++)
            {
                float temp;
                temp = BitConverter.ToSingle(ret_data, 1 + i * 4);
                curve[i] = temp;
            }
            
            return err;
        }
        /// <summary>
        /// Handles two reply kinds. An IR-warning reply sets err from flag byte 1 and leaves curve
        /// and delay untouched. A path reply fills curve with BARKCURVE_LEN floats from byte 2 and
        /// delay with the Int32 that follows them.
        /// </summary>
        static public ErrorLog Parse_GetNMIdentPath(uint rev, byte[] ret_data, int len, double[] curve, ref int delay, ref double noise_lvl)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] == DevOpcode.IDENT_ACK_IRWARNING)
            {
                byte flag = ret_data[1];
                // Bit 0 takes priority: a flag byte of 3 yields IDENT_INVALIDIR_MONO, not the
                // warning.
                if ((flag & 1) == 1) { err = ErrorLog.IDENT_INVALIDIR_MONO; }
                else if (((flag >> 1) & 1) == 1) { err = ErrorLog.IDENT_WARNINGIR_MONO; }
                else { err = ErrorLog.SUCCESS; }

                if (rev >= CommonDef.GetFWRevChange(RevChange.IDENT_GETIRINFO))
                {
                    // Byte 2 is shifted down by 255, so noise_lvl spans -255 to 0; a byte of 200
                    // gives -55. Older firmware leaves noise_lvl as passed in.
                    noise_lvl = ret_data[2] - 255;
                }
                return err;
            }

            if (ret_data[0] != DevOpcode.IDENT_ACK_NMPATH_DLY) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            for (int i = 0; i < CommonDef.BARKCURVE_LEN; i++)
            {
                float temp;
                temp = BitConverter.ToSingle(ret_data, 2 + i * 4);
                curve[i] = temp;
            }

            // The delay follows the curve directly: with a BARKCURVE_LEN of n it starts at byte 2
            // + 4n.
            delay = BitConverter.ToInt32(ret_data, 2 + 4 * CommonDef.BARKCURVE_LEN);
            
            return err;
        }
        /// <summary>
        /// Decodes a test report: two flag bits in byte 1, then six floats at bytes 2, 6, 10, 14,
        /// 18 and 22, and out_level at 26 on firmware from NEWTESTHEDD on.
        /// </summary>
        static public ErrorLog Parse_GetTestReport(uint rev, byte[] ret_data, int len, TestReport data)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.DEVICE_ACK_REPORTTEST) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            bool phase, SPDIF;
            // The flag bits are inverted: a set bit 0 stores bPhase as false, and a set bit 1
            // stores bSPDIF_datapresent as false.
            phase = (ret_data[1] & 1) == 1;
            data.bPhase = !phase;

            SPDIF = ((ret_data[1] >> 1) & 1) == 1;
            data.bSPDIF_datapresent = !SPDIF;

            float temp;
            temp = BitConverter.ToSingle(ret_data, 2);
            // Adding 1e-10 keeps Math.Log10 finite when the float is 0, giving -200 instead of
            // negative infinity; a linear 0.5 becomes about -6.02.
            data.gain = 20 * Math.Log10(temp+0.0000000001);

            temp = BitConverter.ToSingle(ret_data, 6);
            data.dev = 20 * Math.Log10(temp + 0.0000000001);

            temp = BitConverter.ToSingle(ret_data, 10);
            data.SNR = 20 * Math.Log10(temp+0.0000000001);

            temp = BitConverter.ToSingle(ret_data, 14);
            data.INnoise = 20 * Math.Log10(temp + 0.0000000001);

            temp = BitConverter.ToSingle(ret_data, 18);
            // delay is scaled by 1000 and thd by 100; a raw thd of 0.012 becomes 1.2.
            data.delay = temp*1000;

            temp = BitConverter.ToSingle(ret_data, 22);
            data.thd = temp * 100;

            if (rev >= CommonDef.GetFWRevChange(RevChange.NEWTESTHEDD))
            {
                temp = BitConverter.ToSingle(ret_data, 26);
                data.out_level = temp;
            }

            return err;
        }

        /// <summary>
        /// Unpacks up to 32 bit flags, least significant bit first, from bytes 2 to 5 into state as
        /// 0 or 1; entry 11, for example, is bit 3 of byte 3.
        /// </summary>
        static public ErrorLog Parse_GetGPIOTestResult(byte[] ret_data, int len, int[] state)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_GPIOTEST) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            int ngpio = Math.Min(state.Length, 32);
            for (int i = 0; i < ngpio; i++)
            {
                int id = i / 8;
                int pid = i % 8;
                state[i] = (ret_data[2+id] >> pid) & 1;
            }
            return err;
        }
        /// <summary>
        /// Same bit layout as Parse_GetGPIOTestResult but stored as bools, one per entry, at most
        /// 32.
        /// </summary>
        static public ErrorLog Parse_GetAmpliModeTestResul(byte[] ret_data, int len, bool[] bPassed)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_AMPLIMODETEST) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            int namp = Math.Min(32, bPassed.Length);
            for (int i = 0; i < namp; i++)
            {
                int id = i / 8;
                int pid = i % 8;
                bPassed[i] = ((ret_data[2 + id] >> pid) & 1) == 1;
            }
            return err;
        }
        /// <summary>
        /// Unpacks exactly as Parse_GetGPIOTestResult does; only the expected second header byte
        /// differs.
        /// </summary>
        static public ErrorLog Parse_GetAutoPowerOnResult(byte[] ret_data, int len, int[] state)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_AUTOPOWERONTEST) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            int ngpio = Math.Min(state.Length, 32);
            for (int i = 0; i < ngpio; i++)
            {
                int id = i / 8;
                int pid = i % 8;
                state[i] = (ret_data[2 + id] >> pid) & 1;
            }
            return err;
        }

        /// <summary>
        /// RMS values are Int16s from byte 2 and peak values Int16s from byte 66, each stored
        /// negated in tenths: a raw 123 becomes -12.3. Passing null for either array skips it. The
        /// peak block starts 64 bytes after the RMS block, which leaves room for 32 RMS values.
        /// </summary>
        static public ErrorLog Parse_GetPeakEval(byte[] ret_data, int len, double[] pinPeak, double[] pinRMS)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_PEAKEVALTEST) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            if (pinRMS != null)
            {
                for (int i = 0; i < pinRMS.Length; i++)
                {
                    short rms;
                    rms = BitConverter.ToInt16(ret_data, 2 + i * 2);
                    pinRMS[i] = -rms / 10.0;
                }
            }
            if (pinPeak != null)
            {
                for (int i = 0; i < pinPeak.Length; i++)
                {
                    short peak;
                    peak = BitConverter.ToInt16(ret_data, 2 + 64 + i * 2);
                    pinPeak[i] = -peak / 10.0;
                }
            }

            return err;
        }
                        
        /// <summary>
        /// state must hold at least 1024 entries: 32 groups of four mask bytes from byte 2 each
        /// give 32 bits, least significant first. For group 1, position 10 the bit is bit 2 of byte
        /// 2 + 4 + 1 = 7 and lands in state[42].
        /// </summary>
        static public ErrorLog Parse_GetPotentiometerState(uint rev, byte[] ret_data, int len, bool[] state, ref bool bPosError, ref byte expander_errormask)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_POTENTIOMETERTEST) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            int i, k, id, pid;
            int mask_len;
            k = 0;
            for (id = 0; id < 32; id++)
            {
                mask_len = 2 + id * 4;
                for (pid = 0; pid < 32; pid++)
                {
                    i = pid / 8;
                    k = pid % 8;

                    state[id * 32 + pid] = ((ret_data[mask_len + i] >> k) & 1) == 1;
                }
            }
            // Bit 0 of byte 130, just past the 128 mask bytes, is the position-error flag.
            bPosError = ((ret_data[2 + 128] >> 0) & 1) == 1;

            // expander_errormask is byte 131 on newer firmware and forced to 0 otherwise, so the
            // caller never keeps a value from an earlier call.
            if (rev >= CommonDef.GetFWRevChange(RevChange.TEST_DSPRESTART))
            {
                expander_errormask = ret_data[2 + 128 + 1];
            }
            else expander_errormask = 0;


            return err;
        }

        /// <summary>
        /// Reads one chunk of a diagnostics recording. Byte 2 packs the track index (bit 0) and the
        /// last-chunk flag (bit 1). An Int32 record index at 3, a one-byte chunk length at 7 and an
        /// Int32 total length at 8 follow, with floats from byte 12.
        /// </summary>
        static public ErrorLog Parse_GetDiagnosticsRec(byte[] ret_data, int len, ref int track_idx, ref int rec_idx, ref int rec_curr_len, ref int rec_tot_len, ref bool bLast, float[] data)
        {
            ErrorLog err = ErrorLog.SUCCESS;
            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_DIAGNOSTICSREC) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            track_idx = ret_data[2] & 1;
            bLast = ((ret_data[2] >> 1) & 1) == 1;

            rec_idx = BitConverter.ToInt32(ret_data, 3);
            rec_curr_len = ret_data[7];
            rec_tot_len = BitConverter.ToInt32(ret_data, 8);

            int max_rec = Math.Min(rec_curr_len, data.Length);
            // The float count is capped three ways: by rec_curr_len, by data.Length and by how
            // many whole floats fit after byte 12 in ret_data. A 100-byte buffer allows (100 - 12)
            // / 4 = 22, and Math.Max turns a buffer shorter than 12 bytes into a count of 0 rather
            // than a negative one.
            max_rec = Math.Min(max_rec, Math.Max(0, (ret_data.Length - (2 + 10)) / 4));
            for (int i = 0; i < max_rec; i++)
            {
                float temp;
                temp = BitConverter.ToSingle(ret_data, 2 + 10 + i * 4);
                data[i] = temp;
            }

            return err;
        }

        /// <summary>
        /// Fills param from a fixed layout: Int32 counters and times from byte 2 to 29, current and
        /// maximum temperature bytes at 30 and 31, wake-up count at 32 and session count at 36.
        /// After these come a window of up to ten session records and, for a control board, nine
        /// pot bytes at 100 to 108.
        /// </summary>
        static public ErrorLog Parse_GetStatistics(byte[] ret_data, int len, DevStatisticsInfo param, bool bCtrlBrd)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_STATISTICS) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            param.nPowerOn = BitConverter.ToInt32(ret_data, 2);

            param.timeTotOn = BitConverter.ToInt32(ret_data, 6);
            param.timeTotDspOn = BitConverter.ToInt32(ret_data, 10);

            param.timeCurrOn = BitConverter.ToInt32(ret_data, 14);
            param.timeCurrDspOn = BitConverter.ToInt32(ret_data, 18);

            param.timeMaxOn = BitConverter.ToInt32(ret_data, 22);
            param.timeMaxDspOn = BitConverter.ToInt32(ret_data, 26);

            param.tempCurr = ret_data[30];
            param.tempMax = ret_data[31];

            param.nWakeUp = BitConverter.ToInt32(ret_data, 32);
            
            param.nSes = BitConverter.ToInt16(ret_data, 36);
            // The session array is reallocated only when missing or shorter than nSes, so existing
            // entries persist across calls and a longer array is kept as is.
            if (param.nSes > 0)
            {
                if (param.session == null || param.session.Length < param.nSes)
                {
                    param.session = new DevStatisticsSessionInfo[param.nSes];
                    for (int i = 0; i < param.nSes; i++)
                    {
                        param.session[i] = new DevStatisticsSessionInfo();
                    }
                }

                int idx;
                // idx is the session number of the first of the ten records in this reply, which
                // lets repeated calls fill the array window by window; with idx 20, record 3 goes
                // to session[23].
                idx = BitConverter.ToInt16(ret_data, 38);
                for (int i = 0; i < 10; i++)
                {
                    // Records that fall outside the array, including any from a negative idx, are
                    // skipped instead of raising an index error.
                    if (idx + i < 0 || idx + i >= param.session.Length) continue;
                    // Each field is a column of ten: timeOn Int16s at 40 to 59, then tempMax,
                    // tempMin, powerOnTemp and powerOffTemp bytes in blocks starting at 60, 70, 80
                    // and 90.
                    param.session[idx + i].timeOn = BitConverter.ToInt16(ret_data, 40 + i * 2);
                    param.session[idx + i].tempMax = ret_data[60 + i];
                    param.session[idx + i].tempMin = ret_data[70 + i];
                    param.session[idx + i].powerOnTemp = ret_data[80 + i];
                    param.session[idx + i].powerOffTemp = ret_data[90 + i];
                }
            }

            if (bCtrlBrd)
            {
                for (int i = 0; i < 9; i++)
                {
                    // solnerex_pot must already exist with at least nine entries; it is not
                    // allocated here.
                    param.solnerex_pot[i] = ret_data[100 + i];
                }
            }

            return err;
        }


        /// <summary>
        /// Copies exactly data.Length bytes starting after the two header bytes, so the caller's
        /// buffer size sets how much is read.
        /// </summary>
        static public ErrorLog Parse_GetDebugData(byte[] ret_data, int len, byte[] data)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_DEBUGDATA) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            Array.Copy(ret_data, 2, data, 0, data.Length);

            return err;
        }
        
        /// <summary>
        /// Rejects the reply when byte 1 is not the requested channel or bits 4 to 6 of byte 2
        /// differ from exp_lv. It then decodes flag byte 6 and the two floats at bytes 7 and 11.
        /// </summary>
        static public ErrorLog Parse_GetPerceptBlockParams(uint rev, int exp_lv, int ch, byte[] ret_data, int len, ref PerceptChannelParams param, ref bool bypass)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.IOMOD_ACK_PERCEPTBLK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != ch) { err = ErrorLog.GETPARAMS_CHMISMATCH; return err; }

            if (((ret_data[2] >> 4) & 0x7) != exp_lv) { err = ErrorLog.GETPARAMS_LVMISMATCH; return err; }

            bool bFIR = false;
            bool bInterpolation = true;
            // Before PERCEPTBLOCKwFIR firmware bFIR stays false and bInterpolation true, so no
            // reply from it can decode as XLEQ.
            if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR))
            {
                bFIR = (ret_data[2] & 1) == 1;
                bInterpolation = ((ret_data[2] >> 1) & 1) == 1;
            }

            // Filter type comes from bits 1 to 3 of byte 6. Codes 6 and 7, and code 0 without the
            // FIR flag, stay NotUsed. Code 1 is XLEQ only when FIR and interpolation are both set
            // and Peaking otherwise; codes 2 and 3 map to EQ69 and codes 4 and 5 to Slope.
            param.type = PerceptFilterTypeMan.NotUsed;
            int type = (ret_data[6] >> 1) & 0x7;
            switch (type)
            {
                case 0:
                    if ((rev >= CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR)) && bFIR)
                        param.type = PerceptFilterTypeMan.XLEQ;
                    break;
                case 1:
                    if ((rev >= CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR)) && bFIR && bInterpolation)
                        param.type = PerceptFilterTypeMan.XLEQ;
                    else
                        param.type = PerceptFilterTypeMan.Peaking;
                    break;
                case 2:
                case 3:
                    param.type = PerceptFilterTypeMan.EQ69;
                    break;
                case 4:
                case 5:
                    param.type = PerceptFilterTypeMan.Slope;
                    break;
            }

            // filterbypass
            bypass = (ret_data[6] & 1) == 0;

            // bypass above is true when bit 0 of byte 6 is clear. bFilterBypass comes from bit 7
            // and is written only on newer firmware, so replies from older firmware leave the
            // caller's value.
            if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPT_FILTERBYPASS))
            {
                param.bFilterBypass = ((ret_data[6] >> 7) & 1) == 1;
            }
            // From WIZARDATMOS_phase2 firmware on, bit 6 of byte 6 and bits 0 and 2 of byte 15
            // carry the all-pass, gain and delay bypass flags.
            if (rev >= CommonDef.GetFWRevChange(RevChange.WIZARDATMOS_phase2))
            {
                param.std_params.bAllPassBypass = ((ret_data[6] >> 6) & 1) == 1;
                param.std_params.bGainBypass = (ret_data[15] & 1) == 1;
                param.std_params.bDelayBypass = ((ret_data[15] >> 2) & 1) == 1;
            }

            float temp;
            temp = BitConverter.ToSingle(ret_data, 7);
            // The gain float is signed linear: its magnitude becomes dB and its sign the
            // phase-inversion flag, so -0.5 gives about -6.02 with bPhaseInv true.
            param.std_params.gain.gain = 20 * Math.Log10(Math.Abs(temp) + 0.0000000001);
            param.std_params.gain.bPhaseInv = (temp < 0) ? true : false;

            temp = BitConverter.ToSingle(ret_data, 11);
            param.std_params.delay.delay_time = temp;


            return err;
        }

        /// <summary>
        /// Reads retval.Length floats starting at byte 13; the caller's array length decides how
        /// many values are taken.
        /// </summary>
        static public ErrorLog Parse_GetAnalogParamsTestReport(byte[] ret_data, int len, double[] retval)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_ANALOGVALTEST) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            for (int i = 0; i < retval.Length; i++)
            {
                float temp;
                temp = BitConverter.ToSingle(ret_data, 13 + 4 * i);
                retval[i] = temp;
            }

            return err;
        }

        /// <summary>
        /// Accepts the reply only when it echoes the requested start address (Int32 at 7) and
        /// length (UInt16 at 11); the total memory length comes from byte 13. Exactly 1024 bytes
        /// are copied from byte 22 whatever len_mem is, so data_mem needs at least 1024 entries.
        /// </summary>
        static public ErrorLog Parse_GetFlashMemoryRecord(int start_addr, int len_mem, byte[] ret_data, int len, ref int tot_len_mem, byte[] data_mem)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_FLASHMEMORY) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            if (BitConverter.ToInt32(ret_data, 7) != start_addr) { err = ErrorLog.GETPARAMS_IDXMISMATCH; return err; }
            if (BitConverter.ToUInt16(ret_data, 11) != len_mem) { err = ErrorLog.GETPARAMS_LENMISMATCH; return err; }
            tot_len_mem = BitConverter.ToInt32(ret_data, 13);
            Array.Copy(ret_data, 22, data_mem, 0, 1024);

            return err;
        }
        /// <summary>
        /// Reads a software-memory reply: the Int16 at byte 11 is returned through tot_len_mem, and
        /// the data bytes are copied from offset 22.
        /// </summary>
        static public ErrorLog Parse_GetDataMemory_forSWUse(byte[] ret_data, int len, ref int tot_len_mem, byte[] data_mem)
        {
            ErrorLog err = ErrorLog.SUCCESS;
            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.DEVICE_ACK_SWMEMORY) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            byte start_id = ret_data[7];
            int id_addr = BitConverter.ToInt16(ret_data, 8);
            byte curr_len = ret_data[10];
            tot_len_mem = BitConverter.ToInt16(ret_data, 11);
            // Copying the smaller of the two lengths lets callers pass a small fixed buffer; a
            // reply reporting 10 bytes into a 2-byte buffer copies 2.
            int User_DataLen = Math.Min(data_mem.Length, tot_len_mem);
            Array.Copy(ret_data, 22, data_mem, 0, User_DataLen);

            return err;
        }

        /// <summary>
        /// Reads two bytes through Parse_GetDataMemory_forSWUse, which overwrites User_DataLen with
        /// the reported total length after data_mem has already been sized.
        /// </summary>
        static public ErrorLog Parse_GetManufacturerModel(byte[] ret_data, int len, ref int model)
        {
            ErrorLog err = ErrorLog.SUCCESS;
            int User_DataLen = 2;
            byte[] data_mem = new byte[User_DataLen];

            err = Parse_GetDataMemory_forSWUse(ret_data, len, ref User_DataLen, data_mem);

            // The stored value is one-based: a stored 1 gives model 0. This line runs whatever err
            // holds, so a rejected reply leaves data_mem zeroed and yields -1.
            model = BitConverter.ToInt16(data_mem, 0) - 1;
            return err;
        }

        /// <summary>
        /// One byte packs the balance: the low six bits in half steps (0 to 31.5), bit 6 as the
        /// sign and bit 7 as the neutral flag. 0x45 has low bits 5 and bit 6 set, giving -2.5 and
        /// bIsNeutral false.
        /// </summary>
        static public ErrorLog Parse_GetVirtualCB_ExtraData(byte[] ret_data, int len, ref bool bIsNeutral, ref double balance)
        {
            ErrorLog err = ErrorLog.SUCCESS;
            int User_DataLen = 1;
            byte[] data_mem = new byte[User_DataLen];

            err = Parse_GetDataMemory_forSWUse(ret_data, len, ref User_DataLen, data_mem);

            balance = (data_mem[0] & 0x3f) / 2.0;
            if (((data_mem[0] >> 6) & 1) == 1)
            {
                balance = balance * (-1);
            }
            bIsNeutral = ((data_mem[0] >> 7) & 1) == 1;
            return err;
        }
        /// <summary>
        /// Only bit 0 of the first software-memory byte is used; the other bits are ignored.
        /// </summary>
        static public ErrorLog Parse_GetVirtualCB_Flag(byte[] ret_data, int len, ref bool bSys_wXLR)
        {
            ErrorLog err = ErrorLog.SUCCESS;
            int User_DataLen = 1;
            byte[] data_mem = new byte[User_DataLen];

            err = Parse_GetDataMemory_forSWUse(ret_data, len, ref User_DataLen, data_mem);

            bSys_wXLR = (data_mem[0] & 1) == 1;
            return err;
        }
        /// <summary>
        /// Device and group volumes are three-byte little-endian values at bytes 0 to 2 and 3 to 5
        /// of the software-memory data.
        /// </summary>
        static public ErrorLog Parse_GetVirtualCB_Volume(byte[] ret_data, int len, ref double vol_device, ref double vol_group)
        {
            ErrorLog err = ErrorLog.SUCCESS;
            int User_DataLen = 6;
            byte[] data_mem = new byte[User_DataLen];

            err = Parse_GetDataMemory_forSWUse(ret_data, len, ref User_DataLen, data_mem);

            {// Device
                int device_vol_int = 0;

                // Three 0xFF bytes mark an unset value and decode as 0.
                if (data_mem[0] != 0xff || data_mem[1] != 0xff || data_mem[2] != 0xff)
                {
                    device_vol_int = data_mem[0];
                    device_vol_int += data_mem[1] << 8;
                    device_vol_int += data_mem[2] << 16;
                }

                // Values above 1200 encode negatives offset by 1200, both in hundredths: 1450
                // gives -2.5 and 800 gives 8.0.
                if (device_vol_int > 1200)
                {
                    vol_device = (double)(-(device_vol_int - 1200)) / 100;
                }
                else
                {
                    vol_device = (double)(device_vol_int) / 100;
                }
            }

            {// Group
                int Group_vol_int = 0;

                if (data_mem[3] != 0xff || data_mem[4] != 0xff || data_mem[5] != 0xff)
                {
                    Group_vol_int = data_mem[3];
                    Group_vol_int += data_mem[4] << 8;
                    Group_vol_int += data_mem[5] << 16;
                }

                if (Group_vol_int > 1200)
                {
                    vol_group = (double)(-(Group_vol_int - 1200)) / 100;
                }
                else
                {
                    vol_group = (double)(Group_vol_int) / 100;
                }
            }
            return err;
        }

        /// <summary>
        /// Takes the first two software-memory bytes as an unsigned 16-bit ID; like the other
        /// wrappers it converts whatever is in data_mem, even when err reports a failure.
        /// </summary>
        static public ErrorLog Parse_GetConfigDataID(byte[] ret_data, int len, ref ushort configID)
        {
            ErrorLog err = ErrorLog.SUCCESS;
            int User_DataLen = 2;
            byte[] data_mem = new byte[User_DataLen];

            err = Parse_GetDataMemory_forSWUse(ret_data, len, ref User_DataLen, data_mem);

            configID = BitConverter.ToUInt16(data_mem, 0);
            return err;
        }
        /// <summary>
        /// The top bit of byte 13 sets bAsteriskOn. Nine pot positions come from bytes 46 to 54. On
        /// new enough firmware, current hardware positions are read from bytes 23 to 31 into
        /// real_pos when it is not null.
        /// </summary>
        static public ErrorLog Parse_GetAsteriskPotSel(uint rev, byte[] ret_data, int len, int[] pot, ref double? vol, ref bool bAsteriskOn, int[] real_pos)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK) { err = ErrorLog.DSPNOTSUPPORTED; return err; }
            if (ret_data[1] != DevOpcode.PRESETHW_ACK_POTSEL) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            bAsteriskOn = ret_data[2 + 11] >> 7 == 1;
            bool bLibAsterisk = false;
            vol = null;
            for (int ch = 0; ch < 9; ch++)
            {
                pot[ch] = ret_data[2 + 44 + ch];
                // A value of 254 on channel 0 flags the library asterisk mode. It is tested before
                // the clamp below, which raises any 0 to 1.
                if (ch == 0 && pot[ch] == 254)
                {
                    bLibAsterisk = true;
                }

                if (pot[ch] < 1)
                {
                    pot[ch] = 1;
                }
            }

            // vol stays null unless that mode is flagged and the firmware sends the float at byte
            // 55, which is then converted to dB.
            if (bLibAsterisk && rev >= CommonDef.GetFWRevChange(RevChange.HEDDVOLUME_FLOAT))
            {
                float temp;
                temp = BitConverter.ToSingle(ret_data, 2 + 53);
                vol = 20 * Math.Log10(temp + 0.0000000001);
            }

            if (real_pos != null && rev >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_CURRHWPOS))
            {
                int max_len = Math.Min(real_pos.Length, 9);
                for (int ch = 0; ch < max_len; ch++)
                {
                    real_pos[ch] = ret_data[2 + 21 + ch];
                }
            }

            return err;
        }

        /// <summary>
        /// Checks a raw frame before any Parse_Get* call. A curr_sz of zero or less means nothing
        /// arrived and returns ACKTIMEOUT, and byte 0 must equal CommonDef.PC_ADDR.
        /// </summary>
        static public ErrorLog ParseReceivedPkg(byte[] msgret, int curr_sz, int len_rcvd, int opcode_ret)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (curr_sz <= 0) { err = ErrorLog.ACKTIMEOUT; return err; }
            if (msgret[0] != CommonDef.PC_ADDR) { err = ErrorLog.RCVDADDR; return err; }

            UInt16 data_len = BitConverter.ToUInt16(msgret, 2);
            // The length field at byte 2 is one less than the payload length; a field of 9
            // requires len_rcvd 10. In ushort arithmetic a field of 0xFFFF wraps to 0.
            data_len += 1;
            if (data_len != len_rcvd) { err = ErrorLog.INVALIDLEN; return err; }
            
            byte val_calc = 0;
            // Header check: add the low nibble of every header byte and the high nibble of every
            // header byte but the last, then compare the low four bits of the sum with the high
            // nibble of byte 4.
            for (int i = 0; i < CommonDef.SIZEOFHEADER; i++)
            {
                val_calc += (byte)(msgret[0 + i] & 15);
                if (i < CommonDef.SIZEOFHEADER - 1) val_calc += (byte)((msgret[0 + i] >> 4) & 15);
            }
            if ((val_calc & 15) != ((msgret[4] >> 4) & 15)) { err = ErrorLog.CHECKSUM; return err; }

            
            byte bDev = msgret[3];
            bool bResp = ((msgret[4] >> 3) & 1) == 1;
            // Byte 3 must be 0 and bit 3 of byte 4 must mark a response; otherwise SENDERADDR is
            // returned.
            if (bDev != 0 || bResp != true) { err = ErrorLog.SENDERADDR; return err; }

            val_calc = 0;
            // Payload checksum: the data_len bytes from byte 5 are summed in a byte, wrapping
            // modulo 256, and must equal the byte right after them. For a length field of 9 the
            // sum covers bytes 5 to 14 and is compared with byte 15.
            for (int i = 0; i < data_len; i++)
            {
                val_calc += msgret[5 + i];
            }
            if (val_calc != msgret[5 + data_len]) { err = ErrorLog.CHECKSUM; return err; }

            // A zero first payload byte is a null acknowledgement; any other byte must equal the
            // expected opcode_ret.
            if (bResp && msgret[5] == 0) { err = ErrorLog.ACKNULL; return err; }

            if (msgret[5] != opcode_ret) { err = ErrorLog.DSPNOTSUPPORTED; return err; }

            return err;
        }

        /// <summary>
        /// Unpacks 28 two-bit LockType fields from seven bytes starting at offset, four per byte
        /// from the lowest bits up, so data needs offset + 7 bytes. A first byte of 0x1B gives
        /// updateFW 3, pinEnable 2, limiterHW 1 and samplerateChange 0.
        /// </summary>
        static public void InitFeaturesFromMemory(LockFeatures features, byte[] data, int offset)
        {
            features.updateFW = (LockType)(data[0 + offset] & 3);
            features.pinEnable = (LockType)((data[0 + offset] >> 2) & 3);
            features.limiterHW = (LockType)((data[0 + offset] >> 4) & 3);
            features.samplerateChange = (LockType)((data[0 + offset] >> 6) & 3);
            features.mixerConnection = (LockType)(data[1 + offset] & 3);
            features.xoOutConnection = (LockType)((data[1 + offset] >> 2) & 3);
            features.loadSavePreset = (LockType)((data[1 + offset] >> 4) & 3);
            features.saveFileSetup = (LockType)((data[1 + offset] >> 6) & 3);
            features.finalizeDSP = (LockType)(data[2 + offset] & 3);
            features.factoryRestore = (LockType)((data[2 + offset] >> 2) & 3);
            features.muteCh = (LockType)((data[2 + offset] >> 4) & 3);
            features.changeLive = (LockType)((data[2 + offset] >> 6) & 3);
            features.ampliConfig = (LockType)(data[3 + offset] & 3);
            features.bypassLocked = (LockType)((data[3 + offset] >> 2) & 3);
            features.xoInConnection = (LockType)((data[3 + offset] >> 4) & 3);
            features.sourcesMan_create = (LockType)((data[3 + offset] >> 6) & 3);
            features.sourcesMan_pinassign = (LockType)(data[4 + offset] & 3);
            features.speakerBlock_manager = (LockType)((data[4 + offset] >> 2) & 3);
            features.splitOutConnection = (LockType)((data[4 + offset] >> 4) & 3);
            features.gpioConfig = (LockType)((data[4 + offset] >> 6) & 3);
            features.inCodec = (LockType)(data[5 + offset] & 3);
            features.outCodec = (LockType)((data[5 + offset] >> 2) & 3);
            features.streaming = (LockType)((data[5 + offset] >> 4) & 3);
            features.changeIP = (LockType)((data[5 + offset] >> 6) & 3);
            features.speakerBlock_overlay = (LockType)(data[6 + offset] & 3);
            features.speakerBlock_loadpreset = (LockType)((data[6 + offset] >> 2) & 3);
            features.zoneManager = (LockType)((data[6 + offset] >> 4) & 3);
            features.app_connection = (LockType)((data[6 + offset] >> 6) & 3);
        }

    }
}
