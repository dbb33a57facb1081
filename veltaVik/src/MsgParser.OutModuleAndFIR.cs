/*
 * Two parsers turn device replies into editable parameter objects. One decodes an output-module
 * reply (crossover, compressor, dynamic EQ, limiters, gain, delay, zone and block lists), and the
 * other decodes a custom FIR filter reply. Both jump to RETURN on a wrong opcode or a mismatched
 * channel, before touching any target. Otherwise they decode in place into the ref arguments, and
 * linear levels become dB as 20*log10(x+1e-10), so zero maps to -200 dB rather than negative
 * infinity. A local isInvalidData flag collects sanitizing failures, and when it is set, RETURN
 * replaces the code with DSPINVALIDDATA.
 */
using System;

using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public partial class MsgParser
    {
        #region OUTMOD

        /// <summary>
        /// Compressor and dynamic EQ are decoded only when fw_type is neither Poly nor PolyBW_4,
        /// and the phase block only for BW. Only the crossover frequency, gain and delay checks
        /// feed isInvalidData; the other CheckDoubleData results are discarded.
        /// </summary>
        public static ErrorLog Parse_GetOutModuleDataFromDSP(UInt32 rev, FWType fw_type, int exp_lv, int ch, byte[] ret_data, int len, ref ParseOutMod_TmpData tmp_data, ref XOVERBandParams tmp_DSPxo, ref bool tmp_bypass_xover)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            bool isInvalidData = false;

            if (ret_data[0] != DevOpcode.OUTMOD_ACK_DATA)
            {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto RETURN;
            }
            if (BitConverter.ToInt16(ret_data, 7) != ch)
            {
                ret = ErrorLog.GETPARAMS_CHMISMATCH;
                goto RETURN;
            }
            if (ret_data[9] != exp_lv)
            {
                ret = ErrorLog.GETPARAMS_LVMISMATCH;
                goto RETURN;
            }

            // These are enable bits: a set bit means the block is active, so bBypass is its
            // inverse.
            tmp_bypass_xover = ((ret_data[13] >> 0) & 1) == 1 ? false : true;
            tmp_data.gain.bBypass = ((ret_data[13] >> 2) & 1) == 1 ? false : true;
            tmp_data.delay.bBypass = ((ret_data[13] >> 3) & 1) == 1 ? false : true;
            tmp_data.limiter.bBypass = ((ret_data[13] >> 4) & 1) == 1 ? false : true;
            tmp_data.compressor.bBypass = ((ret_data[13] >> 5) & 1) == 1 ? false : true;
            tmp_data.multilim.bBypass = ((ret_data[16] >> 7) & 1) == 1 ? false : true;
            tmp_data.eqdyn.bBypass = ((ret_data[175] & 1) == 1) ? false : true;
            int td = 0;
            float tlf32 = 0.0f;
            UInt32 t32 = BitConverter.ToUInt32(ret_data, 318);
            tmp_data.module_param.param.zone_id = t32;
            // Zone type keeps the low 6 bits of its byte and crossover type the low 4.
            tmp_data.module_param.param.zone_type = (ZoneSideType)(ret_data[322] & 63);
            tmp_data.module_param.param.zone_xotype = (ZoneXoverType)(ret_data[323] & 15);
            // Outside PolyBW_4, zone types whose high nibble is 0x10 are shifted up by 64, so 0x12
            // becomes 0x52.
            if (((int)tmp_data.module_param.param.zone_type & 0xF0) == 0x10 && fw_type != FWType.PolyBW_4)
            {
                tmp_data.module_param.param.zone_type = (ZoneSideType)((int)tmp_data.module_param.param.zone_type + 64);
            }

            // Bits 0-2 and 3-5 of byte 16 hold two filter types, and which of them are nonzero
            // decides the shape: neither is none, only the second is LP, only the first is HP.
            byte xo_type1 = (byte)((ret_data[16] >> 0) & 0x7);
            byte xo_type2 = (byte)((ret_data[16] >> 3) & 0x7);
            if (xo_type1 == 0 && xo_type2 == 0)
            {
                tmp_DSPxo.shape = FilterShape.NO;
                tmp_DSPxo.prot1 = XoverProt.Butterworth;
                tmp_DSPxo.prot2 = XoverProt.Butterworth;
            }
            else if (xo_type1 == 0)
            {
                tmp_DSPxo.shape = FilterShape.LP;

                tmp_DSPxo.prot1 = (XoverProt)xo_type2;
                tmp_DSPxo.prot2 = (XoverProt)xo_type2;
            }
            else if (xo_type2 == 0)
            {
                tmp_DSPxo.shape = FilterShape.HP;

                tmp_DSPxo.prot1 = (XoverProt)xo_type1;
                tmp_DSPxo.prot2 = (XoverProt)xo_type1;
            }
            else
            {
                // With both set, the crossover is band-pass: prot1 comes from the second field and
                // prot2 from the first.
                tmp_DSPxo.shape = FilterShape.BP;

                tmp_DSPxo.prot1 = (XoverProt)xo_type2;
                tmp_DSPxo.prot2 = (XoverProt)xo_type1;
            }
            // Slopes are stored as a nibble one below the step count, in steps of 6 dB: a nibble
            // of 3 gives (3+1)*6 = 24.
            byte xo_slope1 = (byte)(((ret_data[15] >> 0) & 0xF) + 1);
            byte xo_slope2 = (byte)(((ret_data[15] >> 4) & 0xF) + 1);
            tmp_DSPxo.slope1 = (FilterSlope)(xo_slope1 * 6);
            tmp_DSPxo.slope2 = (FilterSlope)(xo_slope2 * 6);
            tmp_DSPxo.phase_inv = ((ret_data[16] >> 6) & 1) == 1 ? true : false;

            tlf32 = BitConverter.ToSingle(ret_data, 17);
            tmp_DSPxo.freq1 = tlf32;
            tlf32 = BitConverter.ToSingle(ret_data, 21);
            tmp_DSPxo.freq2 = tlf32;

            tmp_DSPxo.xolink = ((ret_data[25] >> 7) & 1) == 1 ? true : false;



            if ((int)tmp_DSPxo.shape > 5)
            {
                tmp_DSPxo.shape = FilterShape.HP;
                OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                isInvalidData = true;
            }
            // The 3-bit fields can hold 5 to 7; such values are replaced with Butterworth and mark
            // the reply invalid.
            if ((int)tmp_DSPxo.prot1 > 4)
            {
                tmp_DSPxo.prot1 = XoverProt.Butterworth;
                OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                isInvalidData = true;
            }
            if ((int)tmp_DSPxo.prot2 > 4)
            {
                tmp_DSPxo.prot2 = XoverProt.Butterworth;
                OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                isInvalidData = true;
            }
            // A slope that is not a multiple of 6 is rounded down to one, so 27 becomes 24.
            if ((int)tmp_DSPxo.slope1 % 6 != 0)
            {
                tmp_DSPxo.slope1 = (FilterSlope)(6 * ((int)tmp_DSPxo.slope1 / 6));
                OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                isInvalidData = true;
            }
            if ((int)tmp_DSPxo.slope2 % 6 != 0)
            {
                tmp_DSPxo.slope2 = (FilterSlope)(6 * ((int)tmp_DSPxo.slope2 / 6));
                OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                isInvalidData = true;
            }
            isInvalidData |= CheckDoubleData(ref tmp_DSPxo.freq1, 0, DevOpcode.OUTMOD_GET_DATA);
            isInvalidData |= CheckDoubleData(ref tmp_DSPxo.freq2, 0, DevOpcode.OUTMOD_GET_DATA);

            if (fw_type == FWType.BW)
            {
                tmp_data.phase.bUse = true;
                tmp_data.phase.param.bInv = ((ret_data[25] >> 6) & 1) == 1 ? true : false;
            }

            if (fw_type != FWType.Poly && fw_type != FWType.PolyBW_4)
            {
                tmp_data.compressor.bUse = true;
                tmp_data.compressor.param.bCompressor = ((ret_data[34] >> 0) & 1) == 1 ? true : false;
                tmp_data.compressor.param.bExpander = ((ret_data[34] >> 1) & 1) == 1 ? true : false;


                tlf32 = BitConverter.ToSingle(ret_data, 35);
                // Thresholds arrive as linear amplitudes: 0.5 becomes about -6.02 dB.
                tmp_data.compressor.param.compThreshold = 20 * Math.Log10(tlf32 + 0.0000000001);
                tlf32 = BitConverter.ToSingle(ret_data, 39);
                tmp_data.compressor.param.expThreshold = 20 * Math.Log10(tlf32 + 0.0000000001);
                tlf32 = BitConverter.ToSingle(ret_data, 43);
                tmp_data.compressor.param.compRatio = tlf32;
                tlf32 = BitConverter.ToSingle(ret_data, 47);
                tmp_data.compressor.param.expRatio = tlf32;
                tlf32 = BitConverter.ToSingle(ret_data, 51);
                tmp_data.compressor.param.release_time = tlf32;
                tlf32 = BitConverter.ToSingle(ret_data, 55);
                tmp_data.compressor.param.attack_time = tlf32;


                CheckDoubleData(ref tmp_data.compressor.param.compThreshold, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.compressor.param.expThreshold, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.compressor.param.compRatio, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.compressor.param.expRatio, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.compressor.param.release_time, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.compressor.param.attack_time, 0, DevOpcode.OUTMOD_GET_DATA);
            }


            if (fw_type != FWType.Poly && fw_type != FWType.PolyBW_4)
            {
                tmp_data.eqdyn.bUse = true;
                Int16 tl = BitConverter.ToInt16(ret_data, 173);
                tmp_data.eqdyn.param.sidech.ch = tl;
                tmp_data.eqdyn.param.detect = (EQDynDetect)((ret_data[175] >> 1) & 1);
                tmp_data.eqdyn.param.trigger = (EQDynTrigger)((ret_data[175] >> 2) & 1);
                // Bits 3-4 of byte 175 select the side-chain shape: 1 is LP, 2 is HP, 3 is BP and
                // 0 is none.
                td = (ret_data[175] >> 3) & 0x3;
                if (td == 3)
                {
                    tmp_data.eqdyn.param.sidech.shape = FilterShape.BP;
                }
                else if (td == 2)
                {
                    tmp_data.eqdyn.param.sidech.shape = FilterShape.HP;
                }
                else if (td == 1)
                {
                    tmp_data.eqdyn.param.sidech.shape = FilterShape.LP;
                }
                else
                {
                    tmp_data.eqdyn.param.sidech.shape = FilterShape.NO;
                }
                tmp_data.eqdyn.param.sidech.type = (EQDynSideChType)((ret_data[175] >> 5) & 0x7);
                // Unlike the crossover, the first side-chain slope sits in the high nibble of byte
                // 177.
                tmp_data.eqdyn.param.sidech.slope1 = (FilterSlope)((((ret_data[177] >> 4) & 0xF) + 1) * 6);
                tmp_data.eqdyn.param.sidech.slope2 = (FilterSlope)((((ret_data[177] >> 0) & 0xF) + 1) * 6);
                tlf32 = BitConverter.ToSingle(ret_data, 178);
                tmp_data.eqdyn.param.sidech.freq1 = tlf32;
                tlf32 = BitConverter.ToSingle(ret_data, 182);
                tmp_data.eqdyn.param.sidech.freq2 = tlf32;

                tlf32 = BitConverter.ToSingle(ret_data, 186);
                tmp_data.eqdyn.param.threshold = 20 * Math.Log10(tlf32 + 0.0000000001);
                tlf32 = BitConverter.ToSingle(ret_data, 190);
                tmp_data.eqdyn.param.dynamics = 20 * Math.Log10(tlf32 + 0.0000000001);
                tlf32 = BitConverter.ToSingle(ret_data, 194);
                tmp_data.eqdyn.param.lookahead_time = tlf32;
                tlf32 = BitConverter.ToSingle(ret_data, 198);
                tmp_data.eqdyn.param.attack_time = tlf32;
                tlf32 = BitConverter.ToSingle(ret_data, 202);
                tmp_data.eqdyn.param.release_time = tlf32;

                // Per-band enable bits come from byte 176. Gain, Q, frequency and target gain each
                // sit in a 28-byte table of floats starting at 206, 234, 262 and 290, indexed by
                // band.
                for (int j = 0; j < CommonDef.NUMBAND_EQDYN; j++)
                {
                    tmp_data.eqdyn.param.peq[j].enable = ((ret_data[176] >> j) & 1) == 1 ? true : false;
                    tlf32 = BitConverter.ToSingle(ret_data, 206 + j * 4);
                    tmp_data.eqdyn.param.peq[j].gain = (float)(20 * Math.Log10(tlf32 + 0.0000000001));
                    tlf32 = BitConverter.ToSingle(ret_data, 234 + j * 4);
                    tmp_data.eqdyn.param.peq[j].Q = tlf32;
                    tlf32 = BitConverter.ToSingle(ret_data, 262 + j * 4);
                    tmp_data.eqdyn.param.peq[j].freq = tlf32;
                    tlf32 = BitConverter.ToSingle(ret_data, 290 + j * 4);
                    tmp_data.eqdyn.param.peq[j].gain_target = (float)(20 * Math.Log10(tlf32 + 0.0000000001));
                }

                CheckDoubleData(ref tmp_data.eqdyn.param.sidech.freq1, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.eqdyn.param.sidech.freq2, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.eqdyn.param.threshold, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.eqdyn.param.dynamics, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.eqdyn.param.lookahead_time, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.eqdyn.param.attack_time, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.eqdyn.param.release_time, 0, DevOpcode.OUTMOD_GET_DATA);
                for (int j = 0; j < CommonDef.NUMBAND_EQDYN; j++)
                {
                    CheckFloatData(ref tmp_data.eqdyn.param.peq[j].gain, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckFloatData(ref tmp_data.eqdyn.param.peq[j].Q, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckFloatData(ref tmp_data.eqdyn.param.peq[j].freq, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckFloatData(ref tmp_data.eqdyn.param.peq[j].gain_target, 0, DevOpcode.OUTMOD_GET_DATA);
                }
            }


            //limiter
            tmp_data.limiter.bUse = true;
            // Firmware at or after the ADVLIMITER revision reports the hardware-limiter flags in
            // bits 3-5 of byte 25 and a 16-bit pin at byte 26. Older firmware gets fixed defaults
            // with pin -1.
            if (rev >= CommonDef.GetFWRevChange(RevChange.ADVLIMITER))
            {
                tmp_data.limiter.param.bUsedByLimHW = ((ret_data[25] >> 5) & 1) == 1 ? true : false;
                tmp_data.limiter.param.bRMS = ((ret_data[25] >> 4) & 1) == 1 ? true : false;
                tmp_data.limiter.param.bPeak = ((ret_data[25] >> 3) & 1) == 1 ? true : false;
                Int16 tpin = BitConverter.ToInt16(ret_data, 26);
                tmp_data.limiter.param.pinout_limhw = (int)tpin;
            }
            else
            {
                tmp_data.limiter.param.bUsedByLimHW = false;
                tmp_data.limiter.param.bRMS = true;
                tmp_data.limiter.param.bPeak = true;
                tmp_data.limiter.param.pinout_limhw = -1;
            }


            tlf32 = BitConverter.ToSingle(ret_data, 59);
            tmp_data.limiter.param.thPeak = 20 * Math.Log10(tlf32 + 0.0000000001);
            tlf32 = BitConverter.ToSingle(ret_data, 165);
            // The RMS threshold is kept raw when the hardware limiter uses it and converted to dB
            // otherwise.
            tmp_data.limiter.param.thRMS = tmp_data.limiter.param.bUsedByLimHW == true ? tlf32 : 20 * Math.Log10(tlf32 + 0.0000000001);
            tlf32 = BitConverter.ToSingle(ret_data, 63);
            tmp_data.limiter.param.release_time = tlf32;
            tlf32 = BitConverter.ToSingle(ret_data, 67);
            tmp_data.limiter.param.lookahead_time = tlf32;
            tlf32 = BitConverter.ToSingle(ret_data, 169);
            // Attack time is checked as a float before it is widened into the parameter.
            CheckFloatData(ref tlf32, 0.0f, DevOpcode.OUTMOD_GET_DATA);
            tmp_data.limiter.param.attack_time = tlf32;
            int i;
            for (int j = 0; j < CommonDef.NUMBAND_LIMITER; j++)
            {
                i = j * 4;
                tmp_data.multilim.param.band[j].bEnable = ((ret_data[79] >> j) & 1) == 1 ? true : false;
                // Byte 80 holds two shape bits per band, with band j at bits 2j and 2j+1.
                switch ((byte)((ret_data[80] >> (2 * j)) & 3))
                {
                    case 0:
                        tmp_data.multilim.param.band[j].shape = FilterShape.HP;
                        break;
                    case 1:
                        tmp_data.multilim.param.band[j].shape = FilterShape.LP;
                        break;
                    case 2:
                        tmp_data.multilim.param.band[j].shape = FilterShape.BP;
                        break;
                    case 3:
                        tmp_data.multilim.param.band[j].shape = FilterShape.NO;
                        break;
                    default:
                        tmp_data.multilim.param.band[j].shape = FilterShape.HP;
                        OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                        break;
                }
                // Band tables are 16 bytes apart from byte 85, and i = j*4 picks band j's float;
                // for example, band 2 reads its threshold at byte 93.
                tlf32 = BitConverter.ToSingle(ret_data, 85 + i);
                tmp_data.multilim.param.band[j].threshold = 20 * Math.Log10(tlf32 + 0.0000000001);
                tlf32 = BitConverter.ToSingle(ret_data, 101 + i);
                tmp_data.multilim.param.band[j].release_time = tlf32;
                tlf32 = BitConverter.ToSingle(ret_data, 117 + i);
                tmp_data.multilim.param.band[j].attack_time = tlf32;
                tlf32 = BitConverter.ToSingle(ret_data, 133 + i);
                tmp_data.multilim.param.band[j].freq = tlf32;
                tlf32 = BitConverter.ToSingle(ret_data, 149 + i);
                tmp_data.multilim.param.band[j].Q = tlf32;
            }
            tlf32 = BitConverter.ToSingle(ret_data, 81);
            tmp_data.multilim.param.lookahead_time = tlf32;
            CheckDoubleData(ref tmp_data.limiter.param.thPeak, 0, DevOpcode.OUTMOD_GET_DATA);
            CheckDoubleData(ref tmp_data.limiter.param.thRMS, 0, DevOpcode.OUTMOD_GET_DATA);
            CheckDoubleData(ref tmp_data.limiter.param.release_time, 0, DevOpcode.OUTMOD_GET_DATA);
            CheckDoubleData(ref tmp_data.limiter.param.lookahead_time, 0, DevOpcode.OUTMOD_GET_DATA);
            CheckDoubleData(ref tmp_data.limiter.param.attack_time, 0, DevOpcode.OUTMOD_GET_DATA);
            CheckDoubleData(ref tmp_data.limiter.param.lookahead_time, 0, DevOpcode.OUTMOD_GET_DATA);
            for (int j = 0; j < CommonDef.NUMBAND_LIMITER; j++)
            {
                CheckDoubleData(ref tmp_data.multilim.param.band[j].threshold, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.multilim.param.band[j].release_time, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.multilim.param.band[j].attack_time, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.multilim.param.band[j].freq, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.multilim.param.band[j].Q, 0, DevOpcode.OUTMOD_GET_DATA);
            }

            //delay & gain
            tmp_data.gain.bUse = true;
            tmp_data.delay.bUse = true;
            tlf32 = BitConverter.ToSingle(ret_data, 71);
            // The sign of the gain float carries phase inversion and its magnitude the level: -0.5
            // gives about -6.02 dB with bPhaseInv true.
            tmp_data.gain.param.gain = 20 * Math.Log10(Math.Abs(tlf32) + 0.0000000001);
            tmp_data.gain.param.dsp_value = tmp_data.gain.param.gain;
            tmp_data.gain.param.bPhaseInv = tlf32 >= 0 ? false : true;
            tlf32 = BitConverter.ToSingle(ret_data, 75);
            tmp_data.delay.param.delay_time = tlf32;
            tmp_data.delay.param.dsp_value = tmp_data.delay.param.delay_time;

            isInvalidData |= CheckDoubleData(ref tmp_data.gain.param.gain, 0, DevOpcode.OUTMOD_GET_DATA);
            isInvalidData |= CheckDoubleData(ref tmp_data.delay.param.delay_time, 0, DevOpcode.OUTMOD_GET_DATA);

            //link list - 8 byte (16 nibble)
            i = 324;
            // Sixteen 4-bit link entries are read from byte 324, low nibble first, so a byte 0x5A
            // adds 10 then 5. These lists are appended to, never cleared here.
            for (int j = 0; j < 16; j++)
            {
                int j2 = j / 2;
                int j3 = j % 2;
                int tnib = (ret_data[i + j2] >> (j3 * 4)) & 0x0F;
                tmp_data.link_list.Add(tnib);
            }

            //hidden list
            i += 8;
            // Hidden flags are 16 bits in bytes 332-333, starting from bit 0 of the first byte.
            for (int j = 0; j < 16; j++)
            {
                int j2 = j / 8;
                int j3 = j % 8;
                bool tnib = ((ret_data[i + j2] >> j3) & 1) == 1;
                tmp_data.hidden_list.Add(tnib);
            }

            // App-hidden flags follow at bytes 334-335, but only for firmware at or after
            // HIDDENBLOCKS_inApp.
            if (rev >= CommonDef.GetFWRevChange(RevChange.HIDDENBLOCKS_inApp))
            {
                i += 2;
                for (int j = 0; j < 16; j++)
                {
                    int j2 = j / 8;
                    int j3 = j % 8;
                    bool tnib = ((ret_data[i + j2] >> j3) & 1) == 1;
                    tmp_data.apphidden_list.Add(tnib);
                }
            }

            if (rev >= CommonDef.GetFWRevChange(RevChange.CTRLinOVERVIEW))
            {
                // Overview flags are read from the fixed offset 336, whatever i holds after the
                // optional block above.
                i = 336;
                for (int j = 0; j < 16; j++)
                {
                    int j2 = j / 8;
                    int j3 = j % 8;
                    bool tnib = ((ret_data[i + j2] >> j3) & 1) == 1;
                    tmp_data.overviewshown_list.Add(tnib);
                }
            }



        RETURN:
            if (isInvalidData)
            {
                ret = ErrorLog.DSPINVALIDDATA;
            }
            return ret;
        }




        #endregion


        #region IOMOD

        /// <summary>
        /// Decodes one custom FIR reply and stores its taps in the percept, input or output channel
        /// parameters. The taps arrive decimated and are spread back to full length before being
        /// copied. DesignFIRFilter is then run with SR on an input or output target.
        /// </summary>
        public static ErrorLog Parse_GetFIRFilterCustom_deprecated(UInt32 rev, int ch, int SR, byte[] ret_data, int len, ref FIRChannelParams param_in, ref FIRChannelParams param_out, ref FIRChannelParams param_percept, string default_path)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            bool isInvalidData = false;

            // b selects the target: 1 means output, and on newer firmware it becomes 0 (input)
            // when bit 7 of byte 3 is set.
            int b = 1;
            if (ret_data[0] != DevOpcode.IOMOD_ACK_FIRCUSTOM) { ret = ErrorLog.DSPNOTSUPPORTED; goto RETURN; }

            int l = 0;
            if (rev < CommonDef.GetFWRevChange(RevChange.HWPRESET))
            {
                // Older firmware sends the channel as a one-hot mask, so the rounded base-2 log
                // recovers it: 8 gives channel 3.
                l = (int)(0.5 + Math.Log(ret_data[1]) / Math.Log(2));
            }
            else
            {
                //New version
                l = ret_data[1];
            }
            if (l != ch) { ret = ErrorLog.GETPARAMS_CHMISMATCH; goto RETURN; }

            if (rev >= CommonDef.GetFWRevChange(RevChange.HWPRESET))
            {
                if (((ret_data[3] >> 7) & 1) == 1) b = 0;
            }
            // Bits 3-4 of byte 2 hold a slot number. A slot of 0 is rejected, and slot 2 sets
            // b_input, which becomes bUseCustom of whichever target is filled.
            byte b_slot = (byte)((ret_data[2] >> 3) & 3);
            if (b_slot == 0) { ret = ErrorLog.DSPINVALIDDATA; goto RETURN; }
            bool b_input = b_slot - 1 == 1 ? true : false;

            //decimation
            FIRFilterDec l_dec;
            // Codes 0 to 4 select decimation factors 1 to 16; any other code falls back to 1 and
            // flags the reply as invalid.
            int l3 = ret_data[2] & 0x7; //bit0~2 decimation 3 bits
            if (l3 == 0) { l_dec = FIRFilterDec._1; }
            else if (l3 == 1) { l_dec = FIRFilterDec._2; }
            else if (l3 == 2) { l_dec = FIRFilterDec._4; }
            else if (l3 == 3) { l_dec = FIRFilterDec._8; }
            else if (l3 == 4) { l_dec = FIRFilterDec._16; }
            else { l_dec = FIRFilterDec._1; isInvalidData = true; OutDebugInvalidData(DevOpcode.IOMOD_ACK_FIRCUSTOM); }
            bool bReceived = false;
            if (rev >= CommonDef.GetFWRevChange(RevChange.SWFLAGinFIRCUSTOM))
            {
                // After the shift, bits 5-7 remain, so the flag is set only when those three bits
                // read exactly 1.
                if (((byte)(ret_data[2] >> 5) == 1)) bReceived = true;
            }

            // Tap count is 2 plus a 12-bit value, with its low byte in byte 4 and its high nibble
            // in byte 3: 0x10E gives 272 taps, which need 5+272*4 = 1093 bytes.
            int l_len = 2 + ret_data[4] + ((ret_data[3] & 0xF) << 8);
            if (5 + l_len * 4 > ret_data.Length)
            {
                isInvalidData = true;
                OutDebugInvalidData(DevOpcode.IOMOD_ACK_FIRCUSTOM);
                // The jump skips the tap copy, so every target stays as it was while
                // DSPINVALIDDATA is returned.
                goto RETURN;
            }
            // Each received tap lands at every dec-th position and is divided by the factor: 272
            // taps at factor 4 expand to 1085 entries. The positions in between stay 0 from array
            // creation.
            int l_out = (l_len - 1) * (int)l_dec + 1;
            float[] taps_load = new float[l_out];
            for (int j = 0; j < l_len; j++)
            {
                float l_coef = BitConverter.ToSingle(ret_data, 5 + j * 4);
                taps_load[j * (int)l_dec] = l_coef / (int)l_dec;
                isInvalidData |= CheckFloatData(ref taps_load[j * (int)l_dec], 0, DevOpcode.IOMOD_ACK_FIRCUSTOM);
            }
            // Without a percept target, the reply falls through to the input or output path.
            if (bReceived && param_percept == null) bReceived = false;
            // The percept target is used only for firmware at or after PERCEPTBLOCK, and it gets
            // its own copy of the taps.
            if (bReceived && rev >= CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCK))
            {
                param_percept.bUseCustom = true;
                param_percept.custom.taps_loaded = new float[l_out];
                param_percept.custom.len = l_out;
                Array.Copy(taps_load, param_percept.custom.taps_loaded, l_out);
            }
            else
            {
                // On this path the percept flag is cleared to null before the input or output
                // target is filled.
                if (param_percept != null) param_percept.bUseCustom = null;
                if (param_in != null && b == 0)
                {
                    param_in.bUseCustom = b_input;
                    param_in.custom.decf = l_dec;
                    param_in.custom.original_decf = FIRFilterDec._1;
                    param_in.custom.file_name = bReceived == true ? "Percept Filter" : default_path;
                    if (bReceived == true)
                    {
                        param_in.custom.filter_name = "Percept Filter";
                        if (param_in.custom.filter_name.Length > CommonDef.DSPNAME_MAXLEN)
                            param_in.custom.filter_name = param_in.custom.filter_name.Substring(0, CommonDef.DSPNAME_MAXLEN);
                    }
                    // A fresh array per target keeps it from sharing storage with taps_load.
                    param_in.custom.taps_loaded = new float[l_out];
                    param_in.custom.len = l_out;
                    Array.Copy(taps_load, param_in.custom.taps_loaded, l_out);
                    Utility.DesignFIRFilter(param_in, SR);
                }
                if (param_out != null && b == 1)
                {
                    param_out.bUseCustom = b_input;
                    param_out.custom.decf = l_dec;
                    param_out.custom.original_decf = FIRFilterDec._1;
                    param_out.custom.file_name = bReceived == true ? "Percept Filter" : default_path;
                    if (bReceived == true)
                    {
                        // bReceived can only still be true here when param_percept is non-null, so
                        // this overrides the null set above with false.
                        param_percept.bUseCustom = false;
                        param_out.custom.filter_name = "Percept Filter";
                        if (param_out.custom.filter_name.Length > CommonDef.DSPNAME_MAXLEN)
                            param_out.custom.filter_name = param_out.custom.filter_name.Substring(0, CommonDef.DSPNAME_MAXLEN);
                    }
                    param_out.custom.taps_loaded = new float[l_out];
                    param_out.custom.len = l_out;
                    Array.Copy(taps_load, param_out.custom.taps_loaded, l_out);
                    Utility.DesignFIRFilter(param_out, SR);
                }
            }
        RETURN:
            if (isInvalidData == true)
            {
                ret = ErrorLog.DSPINVALIDDATA;
            }
            return ret;
        }
        #endregion
    }
}
