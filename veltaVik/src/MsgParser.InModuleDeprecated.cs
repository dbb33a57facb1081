/*
 * Decodes one input-module reply from the DSP into the caller's ParseInMod_TmpData by reading
 * fixed byte offsets in turn: bypass flags, gain, delay, EQ, mixer routing, a block that depends
 * on the firmware type, and then link data. The firmware revision decides which sections are
 * present and how they are laid out. The firmware type moves several offsets and chooses between a
 * noise-masking/virtual-bass block (ARROW) and an IIR/ANC block (HEAT). Besides tmp_data, the
 * method writes element ch of every entry in the shared xoinmap array, so a call for each channel
 * is needed to fill the whole crossover input map. When a checked field is bad, parsing still runs
 * to the end and the method returns an invalid-data status.
 */
#define Compatibility_Mode

using System;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public partial class MsgParser
    {
        #region "Parser For Get Message"

        /// <summary>
        /// Returns SUCCESS, or DSPNOTSUPPORTED when the reply opcode is wrong, or DSPINVALIDDATA
        /// when a checked EQ, gain or delay field was bad. In the DSPINVALIDDATA case every other
        /// field is still filled in. ret_data must be long enough for every offset that the chosen
        /// revision and firmware type read.
        /// </summary>
        public static ErrorLog Parse_GetInModuleDataFromDSP_deprecated(uint rev, FWType fw_type, int exp_lv, int ch, byte[] ret_data, int len, ref ParseInMod_TmpData tmp_data, MixerMap[] xoinmap)
        {
            //-- check
            ErrorLog err = ErrorLog.SUCCESS;

            //-- prepare
            bool b_something_wrong_with_the_data = false;

            //-- check 1st byte
            if (ret_data[0] != DevOpcode.INMOD_ACK_DATA)
            {
                // A reply that does not start with the in-module acknowledge opcode is rejected
                // here, before any field of tmp_data or xoinmap is written.
                err = ErrorLog.DSPNOTSUPPORTED;
                return err;
            }

            //-- parser
            #region "Bypass"
            tmp_data.mixer.bBypass = false;
            // In the bypass byte a set bit means the block is active, so bBypass is the inverse of
            // bit 1 for EQ, bit 3 for gain and bit 4 for delay. Bits 5 to 7 carry the EQ type on
            // older revisions. The mixer is never bypassed.
            tmp_data.eq.bBypass = ((ret_data[_STD_BYPASS] >> 1) & 1) == 1 ? false : true;
            tmp_data.gain.bBypass = ((ret_data[_STD_BYPASS] >> 3) & 1) == 1 ? false : true;
            tmp_data.delay.bBypass = ((ret_data[_STD_BYPASS] >> 4) & 1) == 1 ? false : true;

            //-- check reserved bytes
            if ((ret_data[_STD_BYPASS] & 0x05) != 0)
                OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
            #endregion
            #region "Gain"
            tmp_data.gain.bUse = true;
            // The gain arrives as a linear float whose sign carries polarity.
            double v = (double)System.BitConverter.ToSingle(ret_data, _STD_GAIN);
            // The magnitude is converted to dB with a 1e-10 floor, so a zero reads as -200 dB
            // instead of negative infinity. Example: -0.5 gives about -6.02 dB, and bPhaseInv is
            // set.
            tmp_data.gain.param.gain = 20.0 * Math.Log10(Math.Abs(v) + 1e-10);// use the same convention with SOLNEREX2
            tmp_data.gain.param.dsp_value = tmp_data.gain.param.gain;
            tmp_data.gain.param.bPhaseInv = (v >= 0) ? false : true;

            #endregion
            #region "Delay"
            tmp_data.delay.bUse = true;
            // The delay float is stored as it arrives, with no unit conversion.
            v = (double)System.BitConverter.ToSingle(ret_data, _STD_DELAY);
            tmp_data.delay.param.delay_time = (float)v;
            tmp_data.delay.param.dsp_value = tmp_data.delay.param.delay_time;

            // Each check's result is OR-ed into the flag, so one bad field makes the whole reply
            // return DSPINVALIDDATA at the end.
            b_something_wrong_with_the_data |= CheckDoubleData(ref tmp_data.gain.param.gain, 0, DevOpcode.INMOD_GET_DATA);
            b_something_wrong_with_the_data |= CheckDoubleData(ref tmp_data.delay.param.delay_time, 0, DevOpcode.INMOD_GET_DATA);
            #endregion


            #region "Parsing EQ"
            // EQ settings are only read for firmware below the EQIN2 revision. On newer revisions
            // every EQ field except bBypass keeps whatever value tmp_data already held.
            if (rev < CommonDef.GetFWRevChange(RevChange.EQIN2))
            {
                // All EQ fields sit 10 bytes past the offsets named by the _GEQ_, _PEQ5_, _PEQ10_
                // and _PhEQ_ constants.
                int _shift_eq = 10;
                tmp_data.eq.bUse = true;
                // Bits 5 to 7 of the bypass byte select the EQ kind: 0 is GEQ30, 1 is PEQ5p2, 2 is
                // PEQ10 and 3 is PhEQ. Codes 4 to 7 become Unknown, mark the data as bad, and no
                // band parameters are read.
                int tmp_param = (int)((ret_data[_STD_BYPASS] >> 5) & 0x7);
                switch (tmp_param)
                {
                    case 0:
                        tmp_data.eq.param.curr_eq = EQType.GEQ30;
                        break;
                    case 1:
                        tmp_data.eq.param.curr_eq = EQType.PEQ5p2;
                        break;
                    case 2:
                        tmp_data.eq.param.curr_eq = EQType.PEQ10;
                        break;
                    case 3:
                        tmp_data.eq.param.curr_eq = EQType.PhEQ;
                        break;
                    default:
                        tmp_data.eq.param.curr_eq = EQType.Unknown;
                        b_something_wrong_with_the_data = true;
                        break;
                }

                if ((int)tmp_data.eq.param.curr_eq >= (int)EQType.EnumLast)
                {
                    tmp_data.eq.param.curr_eq = EQType.Unknown;
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                    b_something_wrong_with_the_data = true;
                }

                if (tmp_data.eq.param.curr_eq == EQType.GEQ30)
                {
                    for (int band = 0; band < CommonDef.NUMBAND_GEQ30; band++)
                    {
                        // GEQ band gains are linear floats spaced four bytes apart and converted
                        // to dB. For example, 2.0 becomes about 6.02 dB. There is no floor here,
                        // so a zero gives negative infinity before the checks below run.
                        v = System.BitConverter.ToSingle(ret_data, _shift_eq + _GEQ_Ext30b + band * 4);
                        tmp_data.eq.param.geq30[band].gain = (float)(20.0 * Math.Log10(v));
                    }

                    for (int band = 0; band < CommonDef.NUMBAND_GEQ30; band++)
                    {
                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.geq30[band].gain, 0, DevOpcode.INMOD_GET_DATA);
                    }
                }
                else if (tmp_data.eq.param.curr_eq == EQType.PEQ5p2)
                {
                    for (int band = 0; band < CommonDef.NUMBAND_PEQ5; band++)
                    {
                        #region "PEQ5 Param"
                        // A single byte holds all the enable bits, with bit n for band n. Each
                        // band's type is the low 6 bits of its own byte.
                        tmp_data.eq.param.peq5[band].enable = (((ret_data[_shift_eq + _PEQ5_BoE] >> band) & 1) == 1 ? true : false);
                        tmp_data.eq.param.peq5[band].type = (EQFilterType)(ret_data[_shift_eq + _PEQ5_Type + band] & 0x3f);
                        v = System.BitConverter.ToSingle(ret_data, _shift_eq + _PEQ5_Gain + band * 4);
                        // For the Chebyshev low-pass and high-pass types and for Notch, the gain
                        // slot carries a ripple value. The ripple is converted to dB, and gain is
                        // left as it was. All other types store the value into gain.
                        if (tmp_data.eq.param.peq5[band].type == EQFilterType.LowPass_Cheb1_6dB
                            || tmp_data.eq.param.peq5[band].type == EQFilterType.LowPass_Cheb1_12dB
                            || tmp_data.eq.param.peq5[band].type == EQFilterType.HighPass_Cheb1_6dB
                            || tmp_data.eq.param.peq5[band].type == EQFilterType.HighPass_Cheb1_12dB
                            || tmp_data.eq.param.peq5[band].type == EQFilterType.Notch)
                        {
                            tmp_data.eq.param.peq5[band].ripple = (float)(20.0 * Math.Log10(v));
                        }
                        else tmp_data.eq.param.peq5[band].gain = (float)(20.0 * Math.Log10(v));

                        v = System.BitConverter.ToSingle(ret_data, _shift_eq + _PEQ5_Q + band * 4);
                        tmp_data.eq.param.peq5[band].Q = (float)v;

                        v = System.BitConverter.ToSingle(ret_data, _shift_eq + _PEQ5_Freq + band * 4);
                        tmp_data.eq.param.peq5[band].freq = (float)v;
                        #endregion
                    }

                    // Validation runs only after every band is decoded. A type at or above
                    // LastEnum is replaced with Bell_Buttw, logged and flagged, and then each
                    // band's gain, Q, freq and ripple are checked.
                    for (int band = 0; band < CommonDef.NUMBAND_PEQ5; band++)
                    {
                        if ((int)tmp_data.eq.param.peq5[band].type >= (int)EQFilterType.LastEnum)
                        {
                            tmp_data.eq.param.peq5[band].type = EQFilterType.Bell_Buttw;
                            OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                            b_something_wrong_with_the_data = true;
                        }

                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.peq5[band].gain, 0, DevOpcode.INMOD_GET_DATA);
                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.peq5[band].Q, 0, DevOpcode.INMOD_GET_DATA);
                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.peq5[band].freq, 0, DevOpcode.INMOD_GET_DATA);
                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.peq5[band].ripple, 0, DevOpcode.INMOD_GET_DATA);

                    }

                }
                else if (tmp_data.eq.param.curr_eq == EQType.PEQ10)
                {
                    for (int band = 0; band < CommonDef.NUMBAND_PEQ10; band++)
                    {
                        #region "PEQ10 Param"
                        // The enable bits span two bytes: bands 0 to 7 use the first byte, and
                        // band 8 onward uses the next one. For example, band 9 reads bit 1 of the
                        // second byte.
                        if (band < 8) tmp_data.eq.param.peq10[band].enable = (((ret_data[_shift_eq + _PEQ10_BoE] >> band) & 1) == 1 ? true : false);
                        else tmp_data.eq.param.peq10[band].enable = (((ret_data[_shift_eq + _PEQ10_BoE + 1] >> (band - 8)) & 1) == 1 ? true : false);

                        tmp_data.eq.param.peq10[band].type = (EQFilterType)(ret_data[_shift_eq + _PEQ10_Type + band] & 0x3f);
                        v = System.BitConverter.ToSingle(ret_data, _shift_eq + _PEQ10_Gain + band * 4);
                        if (tmp_data.eq.param.peq10[band].type == EQFilterType.LowPass_Cheb1_6dB
                            || tmp_data.eq.param.peq10[band].type == EQFilterType.LowPass_Cheb1_12dB
                            || tmp_data.eq.param.peq10[band].type == EQFilterType.HighPass_Cheb1_6dB
                            || tmp_data.eq.param.peq10[band].type == EQFilterType.HighPass_Cheb1_12dB
                            || tmp_data.eq.param.peq10[band].type == EQFilterType.Notch)
                        {
                            tmp_data.eq.param.peq10[band].ripple = (float)(20.0 * Math.Log10(v));
                        }
                        else tmp_data.eq.param.peq10[band].gain = (float)(20.0 * Math.Log10(v));

                        v = System.BitConverter.ToSingle(ret_data, _shift_eq + _PEQ10_Q + band * 4);
                        tmp_data.eq.param.peq10[band].Q = (float)v;

                        v = System.BitConverter.ToSingle(ret_data, _shift_eq + _PEQ10_Freq + band * 4);
                        tmp_data.eq.param.peq10[band].freq = (float)v;
                        #endregion
                    }

                    for (int band = 0; band < CommonDef.NUMBAND_PEQ10; band++)
                    {
                        if ((int)tmp_data.eq.param.peq10[band].type >= (int)EQFilterType.LastEnum)
                        {
                            tmp_data.eq.param.peq10[band].type = EQFilterType.Bell_Buttw;
                            OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                            b_something_wrong_with_the_data = true;
                        }

                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.peq10[band].gain, 0, DevOpcode.INMOD_GET_DATA);
                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.peq10[band].Q, 0, DevOpcode.INMOD_GET_DATA);
                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.peq10[band].freq, 0, DevOpcode.INMOD_GET_DATA);
                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.peq10[band].ripple, 0, DevOpcode.INMOD_GET_DATA);
                    }
                }
                else if (tmp_data.eq.param.curr_eq == EQType.PhEQ)
                {
                    for (int band = 0; band < CommonDef.NUMBAND_PhEQ; band++)
                    {
                        #region "PhEQ Param"
                        // Phase-EQ bands carry an angle instead of a gain and have no ripple, so
                        // only angle, Q and freq are checked below.
                        tmp_data.eq.param.pheq[band].enable = (((ret_data[_shift_eq + _PhEQ_BoE] >> band) & 1) == 1 ? true : false);
                        tmp_data.eq.param.pheq[band].type = (EQFilterType)(ret_data[_shift_eq + _PhEQ_Type + band] & 0x3f);
                        v = System.BitConverter.ToSingle(ret_data, _shift_eq + _PhEQ_Angle + band * 4);
                        tmp_data.eq.param.pheq[band].angle = (float)v;

                        v = System.BitConverter.ToSingle(ret_data, _shift_eq + _PhEQ_Q + band * 4);
                        tmp_data.eq.param.pheq[band].Q = (float)v;

                        v = System.BitConverter.ToSingle(ret_data, _shift_eq + _PhEQ_Freq + band * 4);
                        tmp_data.eq.param.pheq[band].freq = (float)v;
                        #endregion
                    }

                    for (int band = 0; band < CommonDef.NUMBAND_PhEQ; band++)
                    {
                        if ((int)tmp_data.eq.param.pheq[band].type >= (int)EQFilterType.LastEnum)
                        {
                            tmp_data.eq.param.pheq[band].type = EQFilterType.Bell_Buttw;
                            OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                            b_something_wrong_with_the_data = true;
                        }

                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.pheq[band].angle, 0, DevOpcode.INMOD_GET_DATA);
                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.pheq[band].Q, 0, DevOpcode.INMOD_GET_DATA);
                        b_something_wrong_with_the_data |= CheckFloatData(ref tmp_data.eq.param.pheq[band].freq, 0, DevOpcode.INMOD_GET_DATA);

                    }
                }
            }
            #endregion


            #region "Mixer Input / XO Map / Input Channel Map / Noise Masking"

            //-- 20180309 
            int _sf = _STD_MOD_DATA;//388 >> _STD_MOD_DATA = 404;
            tmp_data.mixer.bUse = true;
            // The number of mixer inputs grows with the revision: 8 before _16CHANNEL, 16 before
            // _32CHANNEL, and NUMCH_SOLNEREX_MAX from then on.
            int s = CommonDef.NUMCH_SOLNEREX_MAX;
            if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL)) s = 8; 
            else if (rev < CommonDef.GetFWRevChange(RevChange._32CHANNEL)) s = 16;

            // The subtract bits sit at _STD_NMASK_CH, moved back by NUMCH_HEAT or NUMCH_ARROW
            // bytes for those firmware types. Other types use the base offset.
            int _nmask_ch_sf = _STD_NMASK_CH;
            if (fw_type == FWType.HEAT) _nmask_ch_sf = _STD_NMASK_CH + CommonDef.NUMCH_HEAT;
            else if (fw_type == FWType.ARROW) _nmask_ch_sf = _STD_NMASK_CH + CommonDef.NUMCH_ARROW;

            //-- odd channel for input offset
            int max_ch = Math.Min(s, tmp_data.mixer.param.map.mixer_val.Length);
            // The loop stops at the smaller of the channel count and the array length, so a
            // shorter mixer_val array is only partly filled and is never overrun.
            for (int i = 0; i < max_ch; i++)
            {
                // Each mixer byte counts in half steps: 200 gives 100.0 and 1 gives 0.5.
                tmp_data.mixer.param.map.mixer_val[i] = (double)ret_data[_sf + i] / 2.0;

                #region "Mixer Sub Value"
                if (rev >= CommonDef.GetFWRevChange(RevChange.MIXER_SUBTRACT_andMORE))
                {
                    // Subtract flags are packed eight to a byte. For example, channel 10 reads bit
                    // 2 of the second byte.
                    int n_8i = i / 8;
                    int r_8i = i % 8;
                    tmp_data.mixer.param.map.mixer_sub[i] = (((ret_data[_nmask_ch_sf + n_8i] >> r_8i) & 1) == 1) ? true : false;
                }
                #endregion

                // The result of this check is not OR-ed into the flag, so a bad mixer value does
                // not change the status this method returns.
                CheckDoubleData(ref tmp_data.mixer.param.map.mixer_val[i], 0, DevOpcode.INMOD_GET_DATA);
            }


            // From the MIXOVER revision on, routing bitmaps are read from the reply. Earlier
            // firmware has none and takes the fixed self-route in the else branch.
            if (rev >= CommonDef.GetFWRevChange(RevChange.MIXOVER))
            {
                int _sfoff = _STD_MIXOVER_DATA;
                if (fw_type == FWType.HEAT) _sfoff = _STD_MIXOVER_DATA + CommonDef.NUMCH_HEAT;
                else if (fw_type == FWType.ARROW) _sfoff = _STD_MIXOVER_DATA + CommonDef.NUMCH_ARROW;

                max_ch = Math.Min(s, tmp_data.mixer.param.map.input.Length);
                for (int i = 0; i < max_ch; i++)
                {
                    // The number of bits per byte comes from NUMCHDSP_MAX rather than a literal 8.
                    int n_8i = i / CommonDef.NUMCHDSP_MAX;
                    int r_8i = i % CommonDef.NUMCHDSP_MAX;
                    tmp_data.mixer.param.map.input[i] = (((ret_data[_sfoff + n_8i] >> r_8i) & 1) == 1) ? true : false;
                }

                //-- 20180309
                max_ch = Math.Min(s, xoinmap.Length);
                // For each map entry i, only element ch is written, so this call fills one column
                // of xoinmap and other channels' calls fill theirs. The +37, +5 and +4 offsets
                // pick the crossover input bits, the levels and the subtract bits.
                for (int i = 0; i < max_ch; i++)
                {
                    int n_8i = i / CommonDef.NUMCHDSP_MAX;
                    int r_8i = i % CommonDef.NUMCHDSP_MAX;
                    xoinmap[i].input[ch] = (((ret_data[_sfoff + 37 + n_8i] >> r_8i) & 1) == 1) ? true : false;
                    xoinmap[i].mixer_val[ch] = ret_data[_sfoff + 5 + i] / 2.0;
                    #region "Mixer Sub value on odd channels"
                    //-- 20180515
                    if (rev >= CommonDef.GetFWRevChange(RevChange.MIXER_SUBTRACT_andMORE))
                    {
                        xoinmap[i].mixer_sub[ch] = (((ret_data[_nmask_ch_sf + 4 + n_8i] >> r_8i) & 1) == 1) ? true : false;
                    }
                    #endregion
                    CheckDoubleData(ref xoinmap[i].mixer_val[ch], 0, DevOpcode.INMOD_GET_DATA);
                }

            }
            else
            {
                //-- XO Input update
                xoinmap[ch].input[ch] = true;
                // Older firmware routes the channel only to itself, at the full level of 100.0.
                xoinmap[ch].mixer_val[ch] = 100.0;
            }

            //-- ONLY Arrow
            if (fw_type == FWType.ARROW)
            {
                // Noise-masking data follows the per-channel mixer block, which is NUMCH_ARROW
                // times NUMCH_SOLNEREX_MAX bytes long for this firmware type.
                int _sfnm = _STD_MOD_DATA + CommonDef.NUMCH_ARROW * CommonDef.NUMCH_SOLNEREX_MAX;
                tmp_data.nmask.bUse = true;
                // Byte +22 is a shared flag byte: bit 0 means noise masking is active, bit 1 is
                // the algorithm and bit 3 enables ATH. The virtual bass block below reads bits 2
                // and 4 to 7 of the same byte as _vb_sf + 21.
                tmp_data.nmask.bBypass = ((ret_data[_sfnm + 22] & 1) == 1) ? false : true;

                #region "NMask CH"
                // Before NOISEMASKING_ADAPT, byte +23 is a mask of the channels that carry a
                // setting. Byte +0 gives each such channel a 0/1 value that is cast to TriState,
                // and unmasked channels become Disable. From that revision on, byte +23 is a zone
                // id instead.
                if (rev < CommonDef.GetFWRevChange(RevChange.NOISEMASKING_ADAPT)) 
                {
                    for( int i = 0; i < CommonDef.NUMCH_ARROW; i++){
                        if( (((ret_data[_sfnm + 23] >> i) & 1) == 1) ? true : false )
                        {
                            tmp_data.nmask.param.enableCH_deprecated[i] = (TriState)((ret_data[_sfnm] >> i) & 1);
                        }
                        else{
                            tmp_data.nmask.param.enableCH_deprecated[i] = TriState.Disable;
                        }
                    }
                }
                else
                {
                    tmp_data.nmask.param.zone_id = ret_data[_sfnm + 23];
                    // A zone id at or above ZONE_NUM_MAX is stored as -1.
                    if (tmp_data.nmask.param.zone_id >= DevSpec.ZONE_NUM_MAX)
                    {
                        tmp_data.nmask.param.zone_id = -1;
                    }
                }

                #endregion

                tmp_data.nmask.param.algo = (NoiseMaskingAlgo)((ret_data[_sfnm + 22] >> 1) & 1);
                tmp_data.nmask.param.enableATH = (((ret_data[_sfnm + 22] >> 3) & 1) == 1) ? true : false;

                // The parameters are consecutive 4-byte floats from +24 to +64. The level-type
                // ones are converted to dB with no floor, so a zero reads as negative infinity.
                v = (double)System.BitConverter.ToSingle(ret_data, _sfnm + 24);
                tmp_data.nmask.param.rationMN = 20.0 * Math.Log10(v);
                v = (double)System.BitConverter.ToSingle(ret_data, _sfnm + 28);
                tmp_data.nmask.param.maxgain_banda = 20.0 * Math.Log10(v);
                v = (double)System.BitConverter.ToSingle(ret_data, _sfnm + 32);
                tmp_data.nmask.param.maxgain_oscura = 20.0 * Math.Log10(v);

                v = (double)System.BitConverter.ToSingle(ret_data, _sfnm + 36);
                tmp_data.nmask.param.timeavg = v;
                v = (double)System.BitConverter.ToSingle(ret_data, _sfnm + 40);
                tmp_data.nmask.param.musicTH = 20.0 * Math.Log10(v);
                v = (double)System.BitConverter.ToSingle(ret_data, _sfnm + 44);
                tmp_data.nmask.param.ATHval = 20.0 * Math.Log10(v);
                v = (double)System.BitConverter.ToSingle(ret_data, _sfnm + 48);
                tmp_data.nmask.param.freqrange_min = v;
                v = (double)System.BitConverter.ToSingle(ret_data, _sfnm + 52);
                tmp_data.nmask.param.freqrange_max = v;
                v = (double)System.BitConverter.ToSingle(ret_data, _sfnm + 56);
                tmp_data.nmask.param.smooth_attack = v;
                v = (double)System.BitConverter.ToSingle(ret_data, _sfnm + 60);
                tmp_data.nmask.param.smooth_release = v;
                v = (double)System.BitConverter.ToSingle(ret_data, _sfnm + 64);
                tmp_data.nmask.param.smooth_inc = v;

                // None of these check results feed the returned status.
                CheckDoubleData(ref tmp_data.nmask.param.rationMN, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.nmask.param.maxgain_banda, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.nmask.param.maxgain_oscura, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.nmask.param.timeavg, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.nmask.param.musicTH, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.nmask.param.freqrange_min, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.nmask.param.freqrange_max, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.nmask.param.ATHval, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.nmask.param.smooth_attack, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.nmask.param.smooth_release, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.nmask.param.smooth_inc, 0, DevOpcode.INMOD_GET_DATA);

                // The virtual bass block overlaps the noise-masking block, starting one byte in.
                // Its byte +21 is therefore the shared flag byte at noise-masking +22.
                int _vb_sf = _sfnm + 1;
                tmp_data.vbass.bUse = true;
                tmp_data.vbass.bBypass = ((ret_data[_vb_sf + 21] >> 2) & 1) == 1 ? false : true;

                // Each 4-bit slope code n maps to 6 × (n + 1), so 0 gives 6 and 15 gives 96. The
                // low nibble is the low slope and the high nibble is the high slope.
                tmp_data.vbass.param.slopelow = (FilterSlope)(6 * ((ret_data[_vb_sf] & 0x0f) + 1));
                tmp_data.vbass.param.slopehigh = (FilterSlope)(6 * (((ret_data[_vb_sf] >> 4) & 0x0f) + 1));

                // The floats follow the single slope byte with no padding, at offsets +1 to +17.
                // Only gain is converted to dB.
                v = (double)System.BitConverter.ToSingle(ret_data, _vb_sf + 1);
                tmp_data.vbass.param.alpha = (float)v;
                v = (double)System.BitConverter.ToSingle(ret_data, _vb_sf + 5);
                tmp_data.vbass.param.beta = (float)v;
                v = (double)System.BitConverter.ToSingle(ret_data, _vb_sf + 9);
                tmp_data.vbass.param.gain = 20.0 * Math.Log10(v);
                v = (double)System.BitConverter.ToSingle(ret_data, _vb_sf + 13);
                tmp_data.vbass.param.freqlow = (float)v;
                v = (double)System.BitConverter.ToSingle(ret_data, _vb_sf + 17);
                tmp_data.vbass.param.freqhigh = (float)v;

                // Bits 4 to 7 of the shared flag byte choose which of the four signals are output.
                tmp_data.vbass.param.bOut_VirtualBass = (((ret_data[_vb_sf + 21] >> 4) & 1) == 1) ? true : false;
                tmp_data.vbass.param.bOut_Original = (((ret_data[_vb_sf + 21] >> 5) & 1) == 1) ? true : false;
                tmp_data.vbass.param.bOut_LowSignal = (((ret_data[_vb_sf + 21] >> 6) & 1) == 1) ? true : false;
                tmp_data.vbass.param.bOut_HighSignal = (((ret_data[_vb_sf + 21] >> 7) & 1) == 1) ? true : false;


                CheckDoubleData(ref tmp_data.vbass.param.alpha, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.vbass.param.beta, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.vbass.param.gain, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.vbass.param.freqlow, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.vbass.param.freqhigh, 0, DevOpcode.INMOD_GET_DATA);
            }
            else if (fw_type == FWType.HEAT)//-- ONLY SOLNEREX2
            {
                // The IIR block follows the mixer block, which is NUMCH_HEAT times
                // NUMCH_SOLNEREX_MAX bytes long.
                int _sfiir = _STD_MOD_DATA + CommonDef.NUMCH_HEAT * CommonDef.NUMCH_SOLNEREX_MAX;
                tmp_data.iir.bUse = true;
                // In byte +1, bits 0 to 2 are the first shape code, bits 3 to 5 the second, bit 6
                // means active and bit 7 means phase inversion.
                tmp_data.iir.bBypass = (((ret_data[_sfiir + 1] >> 6) & 1) == 1) ? false : true;
                tmp_data.iir.param.phase_inv = (((ret_data[_sfiir + 1] >> 7) & 1) == 1) ? true : false;
                byte _tmp_shape_1 = (byte)((ret_data[_sfiir + 1] >> 0) & 7);
                byte _tmp_shape_2 = (byte)((ret_data[_sfiir + 1] >> 3) & 7);
                // The two shape codes set the filter shape. Both zero means no filter. Only the
                // second set means low-pass, and only the first set means high-pass. Both set
                // means band-pass, with prot2 taken from the first code and prot1 from the second.
                // Example: codes 2 and 0 give HP with both prot fields set to 2.
                if (_tmp_shape_1 == 0 && _tmp_shape_2 == 0)
                {
                    tmp_data.iir.param.shape = FilterShape.NO;
                    tmp_data.iir.param.prot2 = XoverProt.Off;
                    tmp_data.iir.param.prot1 = XoverProt.Off;
                }
                else if (_tmp_shape_1 == 0)
                {
                    tmp_data.iir.param.shape = FilterShape.LP;
                    tmp_data.iir.param.prot2 = (XoverProt)_tmp_shape_2;
                    tmp_data.iir.param.prot1 = (XoverProt)_tmp_shape_2;
                }
                else if (_tmp_shape_2 == 0)
                {
                    tmp_data.iir.param.shape = FilterShape.HP;
                    tmp_data.iir.param.prot2 = (XoverProt)_tmp_shape_1;
                    tmp_data.iir.param.prot1 = (XoverProt)_tmp_shape_1;
                }
                else
                {
                    tmp_data.iir.param.shape = FilterShape.BP;
                    tmp_data.iir.param.prot2 = (XoverProt)_tmp_shape_1;
                    tmp_data.iir.param.prot1 = (XoverProt)_tmp_shape_2;
                }

                // Byte +0 holds the slope codes: the low nibble for slope1 and the high nibble for
                // slope2, each mapped to 6 × (code + 1). For example, 0x31 gives slope1 = 12 and
                // slope2 = 24.
                byte _tmp_s1 = (byte)(ret_data[_sfiir + 0] & 0x0f);
                _tmp_s1++;
                byte _tmp_s2 = (byte)((ret_data[_sfiir + 0] << 0) >> 4);
                _tmp_s2++;
                tmp_data.iir.param.slope1 = (FilterSlope)(_tmp_s1 * 6);
                tmp_data.iir.param.slope2 = (FilterSlope)(_tmp_s2 * 6);
                
                v = (double)System.BitConverter.ToSingle(ret_data, _sfiir + 2);
                tmp_data.iir.param.freq1 = (float)v;
                v = (double)System.BitConverter.ToSingle(ret_data, _sfiir + 6);
                tmp_data.iir.param.freq2 = (float)v;

                // Out-of-range enums are reset and logged, but unlike EQ types they do not set the
                // invalid-data flag.
                if (tmp_data.iir.param.shape >= FilterShape.LastEnum)
                {
                    tmp_data.iir.param.shape = FilterShape.HP;
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                }
                if (tmp_data.iir.param.prot1 >= XoverProt.LastEnum)
                {
                    tmp_data.iir.param.prot1 = XoverProt.Off;
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                }
                if (tmp_data.iir.param.prot2 >= XoverProt.LastEnum)
                {
                    tmp_data.iir.param.prot2 = XoverProt.Off;
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                }
                if ((int)tmp_data.iir.param.slope1 % 6 != 0)
                {
                    tmp_data.iir.param.slope1 = (FilterSlope)(6 * ((int)tmp_data.iir.param.slope1 / 6));
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);

                }
                if ((int)tmp_data.iir.param.slope2 % 6 != 0)
                {
                    tmp_data.iir.param.slope2 = (FilterSlope)(6 * ((int)tmp_data.iir.param.slope2 / 6));
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                }
                
                CheckDoubleData(ref tmp_data.iir.param.freq1, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.iir.param.freq2, 0, DevOpcode.INMOD_GET_DATA);

                // ANC parameters start 10 bytes into the IIR block, after its two code bytes and
                // two frequency floats.
                int _sfanc = _sfiir + 10;
                tmp_data.anc.bUse = true;
                // In byte +0, bit 0 means active, bit 1 is the first mute, and a clear bit 2 means
                // feedback mode. Bit 3 is feedback neutralization, and bits 4-5 and 6-7 are the
                // high bits of the IR and FIR lengths.
                tmp_data.anc.bBypass = ((ret_data[_sfanc + 0] & 1) == 1) ? false : true;
                tmp_data.anc.param.bMute1 = (((ret_data[_sfanc + 0] >> 1) & 1) == 1) ? true : false;
                tmp_data.anc.param.bFeedBack = (((ret_data[_sfanc + 0] >> 2) & 1) == 1) ? false : true;
                tmp_data.anc.param.bFBackNeutralization = (((ret_data[_sfanc + 0] >> 3) & 1) == 1) ? true : false;

                // Each length is a 10-bit count stored minus one: the low byte is at +5 or +6 and
                // the two high bits come from byte +0. Example: byte +5 = 0x10 with bits 6-7 = 01
                // gives 16 + 256 + 1 = 273. The full range is 1 to 1024.
                tmp_data.anc.param.FIRlen = 1 + (ret_data[_sfanc + 5] + ((ret_data[_sfanc + 0] >> 6 & 3) << 8));
                tmp_data.anc.param.IRlen = 1 + (ret_data[_sfanc + 6] + ((ret_data[_sfanc + 0] >> 4 & 3) << 8));
                // Bits 1 to 3 of byte +2 give the ANC count. The nibbles of byte +1 hold the total
                // inputs and outputs, which are divided per ANC. When numANC is 0 the division is
                // skipped, and numIN and numOUT keep their earlier values. Example: 0x42 with
                // numANC 2 gives numIN 1 and numOUT 2.
                tmp_data.anc.param.numANC = ((ret_data[_sfanc + 2] >> 0x1) & 7);
                if (tmp_data.anc.param.numANC > 0)
                {
                    tmp_data.anc.param.numIN = ((ret_data[_sfanc + 1] & 0x0F) / tmp_data.anc.param.numANC);
                    tmp_data.anc.param.numOUT = (((ret_data[_sfanc + 1] & 0xF0) >> 4) / tmp_data.anc.param.numANC);
                }

                // Before SPLITANCMUTE there is only one mute bit, and it is copied to both mutes.
                if (rev >= CommonDef.GetFWRevChange(RevChange.SPLITANCMUTE))
                {
                    tmp_data.anc.param.bMute2 = (((ret_data[_sfanc + 2] >> 7) & 1) == 1) ? true : false;
                }
                else tmp_data.anc.param.bMute2 = tmp_data.anc.param.bMute1;

                // Bit 4 of byte +2 means cross-IR disable only from ANC_XIR on. Before
                // SPLITANCMUTE, the same bit is read as mixer-on-mute below.
                if (rev >= CommonDef.GetFWRevChange(RevChange.ANC_XIR))
                {
                    tmp_data.anc.param.bDisableCrossIR = (((ret_data[_sfanc + 2] >> 4) & 1) == 1) ? true : false;
                }
                else tmp_data.anc.param.bDisableCrossIR = false;

                tmp_data.anc.param.bEnableFN = (((ret_data[_sfanc + 2] >> 0) & 1) == 1) ? true : false;
                tmp_data.anc.param.bLockUpdate = (((ret_data[_sfanc + 2] >> 5) & 1) == 1) ? true : false;
                tmp_data.anc.param.bEvalWMode = (((ret_data[_sfanc + 2] >> 6) & 1) == 1) ? true : false;

                // Older firmware packs four 4-bit ANC mixer channel types into bytes +3 and +4,
                // low nibble first.
                if (rev < CommonDef.GetFWRevChange(RevChange.SPLITANCMUTE))
                {
                    tmp_data.anc.param.bMixerOnMute_deprecated = (((ret_data[_sfanc + 2] >> 4) & 1) == 1) ? true : false;
                    tmp_data.anc.param.mixer_map_deprecated[0] = (ANCMixerChannelType)(ret_data[_sfanc + 3] & 0x0F);
                    tmp_data.anc.param.mixer_map_deprecated[1] = (ANCMixerChannelType)((ret_data[_sfanc + 3] >> 4) & 0x0F);
                    tmp_data.anc.param.mixer_map_deprecated[2] = (ANCMixerChannelType)(ret_data[_sfanc + 4] & 0x0F);
                    tmp_data.anc.param.mixer_map_deprecated[3] = (ANCMixerChannelType)((ret_data[_sfanc + 4] >> 4) & 0x0F);
                }

                v = (double)System.BitConverter.ToSingle(ret_data, _sfanc + 7);
                tmp_data.anc.param.mu_anc = v;
                v = (double)System.BitConverter.ToSingle(ret_data, _sfanc + 11);
                // The threshold goes from linear to dB with a 1e-15 floor, so a zero reads as -300
                // dB.
                tmp_data.anc.param.input_th = 20.0 * Math.Log10(v + 1e-15);
                CheckDoubleData(ref tmp_data.anc.param.mu_anc, 0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.anc.param.input_th, 0, DevOpcode.INMOD_GET_DATA);
                CheckSignedIntData(ref tmp_data.anc.param.numANC, DevOpcode.INMOD_GET_DATA);
                CheckSignedIntData(ref tmp_data.anc.param.numIN, DevOpcode.INMOD_GET_DATA);
                CheckSignedIntData(ref tmp_data.anc.param.numOUT, DevOpcode.INMOD_GET_DATA);
                CheckSignedIntData(ref tmp_data.anc.param.FIRlen, DevOpcode.INMOD_GET_DATA);
                CheckSignedIntData(ref tmp_data.anc.param.IRlen, DevOpcode.INMOD_GET_DATA);
            }


            // From MATRIX_MOD on, a signed 32-bit zone id sits at the matrix-module offset, moved
            // back by the channel count for HEAT and ARROW. A value of -1 becomes uint.MaxValue,
            // and any other value is cast as it is.
            if (rev >= CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
            {
                int _sf_mm = _STD_MATMOD_FUNC;
                if (fw_type == FWType.HEAT) _sf_mm = _STD_MATMOD_FUNC + CommonDef.NUMCH_HEAT;
                else if (fw_type == FWType.ARROW) _sf_mm = _STD_MATMOD_FUNC + CommonDef.NUMCH_ARROW;
                int type = BitConverter.ToInt32(ret_data, _sf_mm);
                if (type == -1) tmp_data.module_param.param.zone_id = uint.MaxValue;
                else tmp_data.module_param.param.zone_id = (uint)type;

                // The zone side type is the low 6 bits of the byte after the zone id.
                tmp_data.module_param.param.zone_type = (ZoneSideType)(ret_data[_sf_mm + 4] & 0x3f);
            }

            // Link block ids are 4 bits each, two to a byte, low nibble first. For example, link 3
            // is the high nibble of byte 1. Ids are appended, so the list keeps any entries it
            // already held.
            if (rev >= CommonDef.GetFWRevChange(RevChange.LINKBLOCK))
            {
                int _s = _STD_LINKBLOCK;
                for (int i = 0; i < CommonDef.NUM_LINK; i++)
                {
                    int _ns = i / 2;
                    int _rs = i % 2;
                    int bid = (ret_data[_s + _ns] >> _rs * 4) & 0x0F;
                    tmp_data.link_list.Add(bid);
                }

                // Hidden flags start 8 bytes after the link area, one bit per link, eight to a
                // byte.
                if (rev >= CommonDef.GetFWRevChange(RevChange.HIDDENBLOCKS))
                {
                    _s += 8;
                    for (int i = 0; i < CommonDef.NUM_LINK; i++)
                    {
                        int _ns = i / 8;
                        int _rs = i % 8;
                        bool hi = (ret_data[_s + _ns] >> _rs & 1) == 1;
                        tmp_data.hidden_list.Add(hi);
                    }
                }
            }

            #endregion

            // Only the flag changes the status, and it is set only by the EQ, gain and delay
            // checks. Checks in the mixer, noise-masking, virtual-bass and ANC sections do not
            // affect it.
            if (b_something_wrong_with_the_data) err = ErrorLog.DSPINVALIDDATA;

            return err;
        }

        #endregion
    }
}
