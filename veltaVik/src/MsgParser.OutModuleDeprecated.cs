/*
 * Decodes one output-module reply buffer from the DSP into the caller's output-module structures
 * and crossover parameters. The buffer is read at fixed byte offsets, and the firmware revision
 * (rev) and firmware type (fw_type) decide which blocks exist and where some of them live. The
 * method fills the caller's ref structures in place, with no return copy. The checks along the way
 * report through OutDebugInvalidData and the CheckFloatData/CheckDoubleData helpers. Only some of
 * those checks feed the flag that turns the result into ErrorLog.DSPINVALIDDATA, so other
 * suspicious values are logged and still kept.
 */
using System;

namespace veltaVik
{
    using CommonDefLibrary;
    using Shared;

    public partial class MsgParser
    {

        /// <summary>
        /// The first byte must equal DevOpcode.OUTMOD_ACK_DATA. Otherwise the method returns
        /// DSPNOTSUPPORTED and leaves tmp_data, tmp_DSPxo and tmp_bypass_xover unchanged. On the
        /// parse path, ret_data must cover every offset that the active revision branches read, up
        /// to byte 1120 in the newest layout. Indexes are taken as absolute positions, and len is
        /// not consulted for this. Most sub-blocks are written field by field, so a field that no
        /// branch touches keeps whatever the caller passed in.
        /// </summary>
        public static ErrorLog Parse_GetOutModuleDataFromDSP_deprecated(uint rev, FWType fw_type, int exp_lv, int ch, byte[] ret_data, int len, ref ParseOutMod_TmpData tmp_data,
            ref XOVERBandParams tmp_DSPxo, ref bool tmp_bypass_xover)
        {
			ErrorLog error = ErrorLog.SUCCESS;
			// This collects the errors that lower the result to DSPINVALIDDATA. eqout2, FIR,
			// compressor, dynamic EQ, limiter and multiband-limiter checks do not OR into it, so
			// problems there are only logged.
			bool have_some_err = false;
			if (ret_data[0] != DevOpcode.OUTMOD_ACK_DATA)
			{
				error = ErrorLog.DSPNOTSUPPORTED;
			}
            else
            {
                // In byte 1, a set bit means the stage is active, so each bypass flag is the
                // inverse of its bit. Example: 0x05 leaves the crossover and gain active and marks
                // every other stage in this byte as bypassed.
                tmp_bypass_xover = ((ret_data[1] & 0x01) == 0x01) ? false : true;
                tmp_data.eqout1.bBypass = ((ret_data[1] & 0x02) == 0x02) ? false : true;
                tmp_data.gain.bBypass = ((ret_data[1] & 0x04) == 0x04) ? false : true;
                tmp_data.delay.bBypass = ((ret_data[1] & 0x08) == 0x08) ? false : true;
                tmp_data.limiter.bBypass = ((ret_data[1] & 0x10) == 0x10) ? false : true;
                tmp_data.compressor.bBypass = ((ret_data[1] & 0x20) == 0x20) ? false : true;
                // The dynamic-EQ bypass lives in bit 0 of byte 962, which also carries the
                // dynamic-EQ detect, trigger and sidechain settings decoded later. That byte is
                // only part of the layout from the EQDYN revision on.
                if (rev >= CommonDef.GetFWRevChange(RevChange.EQDYN))
                {
                    tmp_data.eqdyn.bBypass = ((ret_data[962] & 0x01) == 0x01) ? false : true;
                }
                // The multiband-limiter bypass is bit 7 of byte 4. The crossover fields share that
                // byte, in bits 0–6.
                tmp_data.multilim.bBypass = ((ret_data[4] & 0x80) == 0x80) ? false : true;
                tmp_data.eqout2.bBypass = ((ret_data[1] & 0x40) == 0x40) ? false : true;
                tmp_data.fir.bBypass = ((ret_data[1] & 0x80) == 0x80) ? false : true;
                float temp;
                if (rev >= CommonDef.GetFWRevChange(RevChange.ZONEDATA_onMODULE))
                {
                    // The zone block starts at byte 1105, directly after the dynamic-EQ band
                    // tables. The 32-bit ID is read in the machine's byte order by BitConverter.
                    var zoneID = BitConverter.ToUInt32(ret_data, 1105);
                    tmp_data.module_param.param.zone_id = zoneID;
                    // Byte 1109 keeps only its low six bits, so the upper nibble of zone_type can
                    // only be 0x00, 0x10, 0x20 or 0x30 before the adjustment below.
                    tmp_data.module_param.param.zone_type = (ZoneSideType)(ret_data[1109] & 0x3F);
                    tmp_data.module_param.param.zone_xotype = (ZoneXoverType)(ret_data[1110] & 0x0F);

                    // limiter zone
                    var is_limiter_zone = ((int)tmp_data.module_param.param.zone_type & 0xF0) == 0x10;
                    // A type whose upper nibble is 0x10 is moved up by 0x40, except on DPZ_FAM3.
                    // For example, 0x12 becomes 0x52. The adjustment happens after masking, so it
                    // can produce values above 0x3F.
                    if (is_limiter_zone && fw_type != FWType.DPZ_FAM3)
                    {
                        tmp_data.module_param.param.zone_type += 0x40;
                    }
                }
                else
                {
                    // On revisions without zone data, all three fields get sentinel values, so
                    // stale zone settings from an earlier parse cannot carry over.
                    tmp_data.module_param.param.zone_id = uint.MaxValue;
                    tmp_data.module_param.param.zone_type = ZoneSideType.Unknown;
                    tmp_data.module_param.param.zone_xotype = ZoneXoverType.Unknown;
                }

                // Bit 0 of byte 2 is read as solo only inside this revision window. Outside it,
                // bSolo is not assigned here.
                if (rev >= CommonDef.GetFWRevChange(RevChange.CHANNELSOLO_ONDSP) && rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                {
                    tmp_data.bSolo = ((ret_data[2] & 0x01) == 0x01) ? true : false;
                }

                // On layouts before MIXOVER, byte 2 may only use bit 0 and byte 813 only bits 0–1.
                // Any other set bit is logged, and parsing continues without raising the error
                // flag.
                if (rev < CommonDef.GetFWRevChange(RevChange.MIXOVER))
                {
                    if ((ret_data[2] & 0xFE) != 0)
                    {
                        OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                    }
                    if ((ret_data[813] & 0xFC) != 0)
                    {
                        OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                    }
                }

                // Bits 6–7 of byte 804 (above the FIR window and shape fields) and the upper
                // nibble of byte 858 (above the four multiband enable bits) must be clear on every
                // revision. Violations are logged only.
                if ((ret_data[804] & 0xC0) != 0)
                {
                    OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                }
                if ((ret_data[858] & 0xF0) != 0)
                {
                    OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                }

                //crossover
                byte shape_high = (byte)(ret_data[4] & 0x07);
                byte shape_low = (byte)((ret_data[4] >> 3) & 0x07);
                // Bits 0–2 of byte 4 give the high-side protection and bits 3–5 the low-side one,
                // with 0 meaning that side is off. Both off gives all-pass, only low gives
                // low-pass, and only high gives high-pass. When both are set the result is
                // band-pass with prot1 taken from the low field and prot2 from the high field.
                // Example: byte 4 = 0x0A gives high 2 and low 1, which is BP with prot1 1 and
                // prot2 2.
                if (shape_high == 0 && shape_low == 0)
                {
                    tmp_DSPxo.shape = FilterShape.AP;
                    tmp_DSPxo.prot1 = XoverProt.Off;
                    tmp_DSPxo.prot2 = XoverProt.Off;
                }
                else if (shape_high == 0)
                {
                    tmp_DSPxo.shape = FilterShape.LP;
                    tmp_DSPxo.prot1 = (XoverProt)shape_low;
                    tmp_DSPxo.prot2 = (XoverProt)shape_low;
                }
                else if (shape_low == 0)
                {
                    tmp_DSPxo.shape = FilterShape.HP;
                    tmp_DSPxo.prot1 = (XoverProt)shape_high;
                    tmp_DSPxo.prot2 = (XoverProt)shape_high;
                }
                else
                {
                    tmp_DSPxo.shape = FilterShape.BP;
                    tmp_DSPxo.prot1 = (XoverProt)shape_low;
                    tmp_DSPxo.prot2 = (XoverProt)shape_high;
                }

                // Each nibble of byte 3 stores the slope in 6 dB/oct steps, minus one. The low
                // nibble feeds slope1 and the high nibble slope2. A nibble of 3 gives (3+1)*6 =
                // 24, and the full range is 6 to 96.
                byte slope1 = (byte)((ret_data[3] & 0x0F) + 1);
                byte slope2 = (byte)(((ret_data[3] >> 4) & 0x0F) + 1);
                tmp_DSPxo.slope1 = (FilterSlope)(slope1 * 6);
                tmp_DSPxo.slope2 = (FilterSlope)(slope2 * 6);
                // Bit 6 of byte 4 carries the crossover phase inversion.
                tmp_DSPxo.phase_inv = (((ret_data[4] >> 6) & 0x01) == 0x01) ? true : false;

                // The two crossover corner frequencies are consecutive floats at bytes 5 and 9, in
                // machine byte order.
                temp = System.BitConverter.ToSingle(ret_data, 5);
                tmp_DSPxo.freq1 = temp;
                temp = System.BitConverter.ToSingle(ret_data, 9);
                tmp_DSPxo.freq2 = temp;

                // Bit 7 of byte 13 is the link flag. Bits 0–5 of the same byte hold the two EQ
                // type selectors on older layouts, and bit 6 the phase bit for OUTPUT_BMT.
                tmp_DSPxo.xolink = (((ret_data[13] >> 7) & 0x01) == 0x01) ? true : false;

                // Check DSP Data
                if ((int)tmp_DSPxo.shape > 5)
                {
                    // Out-of-range crossover fields are replaced with a usable default (HP,
                    // protection Off, or the slope rounded down to a multiple of 6), logged, and
                    // counted as an error. The returned ErrorLog then reflects them.
                    tmp_DSPxo.shape = FilterShape.HP;
                    OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                    have_some_err = true;
                }
                if (tmp_DSPxo.prot1 > XoverProt.Bessel)
                {
                    tmp_DSPxo.prot1 = XoverProt.Off;
                    OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                    have_some_err = true;
                }
                if (tmp_DSPxo.prot2 > XoverProt.Bessel)
                {
                    tmp_DSPxo.prot2 = XoverProt.Off;
                    OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                    have_some_err = true;
                }
                if ((int)tmp_DSPxo.slope1 % 6 != 0)
                {
                    tmp_DSPxo.slope1 = (FilterSlope)(6 * ((int)tmp_DSPxo.slope1 / 6));
                    OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                    have_some_err = true;
                }
                if ((int)tmp_DSPxo.slope2 % 6 != 0)
                {
                    tmp_DSPxo.slope2 = (FilterSlope)(6 * ((int)tmp_DSPxo.slope2 / 6));
                    OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                    have_some_err = true;
                }
                // Only the frequencies go through CheckDoubleData. Its boolean result is ORed into
                // the error flag, so either frequency failing marks the whole parse invalid.
                have_some_err |= CheckDoubleData(ref tmp_DSPxo.freq1, 0, DevOpcode.OUTMOD_GET_DATA);
                have_some_err |= CheckDoubleData(ref tmp_DSPxo.freq2, 0, DevOpcode.OUTMOD_GET_DATA);

                // LV02만, LV06
                if (rev < CommonDef.GetFWRevChange(RevChange.EQIN2))
                {
                    // Before EQIN2, the output EQ type is bits 0–2 of byte 13. Codes 0–3 select
                    // GEQ30, PEQ5p2, PEQ10 and PhEQ, and codes 4–7 fall to Unknown, which matches
                    // none of the decode branches below. In that case only bUse and the type are
                    // set.
                    tmp_data.eqout1.bUse = true;
                    switch ((byte)(ret_data[13] & 0x07))
                    {
                        case 0x00: tmp_data.eqout1.param.curr_eq = EQType.GEQ30; break;
                        case 0x01: tmp_data.eqout1.param.curr_eq = EQType.PEQ5p2; break;
                        case 0x02: tmp_data.eqout1.param.curr_eq = EQType.PEQ10; break;
                        case 0x03: tmp_data.eqout1.param.curr_eq = EQType.PhEQ; break;
                        default: tmp_data.eqout1.param.curr_eq = EQType.Unknown; break;
                    }
                    if (tmp_data.eqout1.param.curr_eq >= EQType.EnumLast)
                    {
                        tmp_data.eqout1.param.curr_eq = EQType.Unknown;
                        OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                        have_some_err = true;
                    }

                    // From LINKWITZTRANSFORM on, bytes 805 and 809 hold the speaker frequency and
                    // Q. A NaN is replaced by 50 and 2 respectively. The FIR branch further down
                    // reads the same two offsets as filter frequencies, so the meaning of these
                    // bytes depends on which branches are active.
                    if (rev >= CommonDef.GetFWRevChange(RevChange.LINKWITZTRANSFORM))
                    {
                        temp = System.BitConverter.ToSingle(ret_data, 805);
                        if (float.IsNaN(temp)) temp = 50.0f;
                        tmp_data.eqout1.param.speaker_freq = temp;
                        temp = System.BitConverter.ToSingle(ret_data, 809);
                        if (float.IsNaN(temp)) temp = 2.0f;
                        tmp_data.eqout1.param.speaker_q = temp;
                    }

                    // The eqout1 layout uses parallel tables of 30 four-byte slots each:
                    // amplitudes at 48, Q at 168 and frequency at 288, each 120 bytes apart. The
                    // one-byte band types sit at 18–47 and the enable bits at 14–15. Every EQ type
                    // indexes the same tables from slot 0.
                    if (tmp_data.eqout1.param.curr_eq == EQType.GEQ30)
                    {
                        for (int i = 0; i < CommonDef.NUMBAND_GEQ30; i++)
                        {
                            temp = System.BitConverter.ToSingle(ret_data, 48 + (i * 4));
                            // The amplitude is stored as a linear factor and shown in dB. For
                            // example, 2.0 gives about 6.02 dB. There is no small offset here as
                            // in the compressor code, so a stored 0 yields negative infinity and a
                            // negative value yields NaN before CheckFloatData sees it.
                            tmp_data.eqout1.param.geq30[i].gain = (float)(20.0 * Math.Log10(temp));
                        }
                        for (int i = 0; i < CommonDef.NUMBAND_GEQ30; i++)
                        {
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.geq30[i].gain, 0, DevOpcode.OUTMOD_GET_DATA);
                        }
                    }
                    else if (tmp_data.eqout1.param.curr_eq == EQType.PEQ5p2)
                    {
                        for (int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
                        {
                            // Band i's enable flag is bit i of byte 14. The filter type is the low
                            // six bits of byte 18+i.
                            tmp_data.eqout1.param.peq5[i].enable = (((ret_data[14] >> i) & 0x01) == 0x01) ? true : false;
                            tmp_data.eqout1.param.peq5[i].type = (EQFilterType)(ret_data[18 + i] & 0x3F);
                            temp = System.BitConverter.ToSingle(ret_data, 48 + (i * 4));

                            // The Chebyshev high/low-pass types and Notch store their amplitude
                            // slot as ripple and leave gain untouched. Every other type stores it
                            // as gain and leaves ripple untouched. Both fields are checked
                            // afterwards either way.
                            if ((tmp_data.eqout1.param.peq5[i].type == EQFilterType.HighPass_Cheb1_12dB) ||
                                (tmp_data.eqout1.param.peq5[i].type == EQFilterType.HighPass_Cheb1_6dB) ||
                                (tmp_data.eqout1.param.peq5[i].type == EQFilterType.LowPass_Cheb1_12dB) ||
                                (tmp_data.eqout1.param.peq5[i].type == EQFilterType.LowPass_Cheb1_6dB) ||
                                (tmp_data.eqout1.param.peq5[i].type == EQFilterType.Notch))
                            {
                                tmp_data.eqout1.param.peq5[i].ripple = (float)(20.0 * Math.Log10(temp));
                            }
                            else
                            {
                                tmp_data.eqout1.param.peq5[i].gain = (float)(20.0 * Math.Log10(temp));
                            }
                            temp = System.BitConverter.ToSingle(ret_data, 168 + (i * 4));
                            tmp_data.eqout1.param.peq5[i].Q = temp;
                            temp = System.BitConverter.ToSingle(ret_data, 288 + (i * 4));
                            tmp_data.eqout1.param.peq5[i].freq = temp;
                        }
                        // The type check runs as a second pass after all bands are read. An
                        // unknown type is reset to Bell_Buttw, but the gain or ripple already
                        // decided from the original type stays as read.
                        for (int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
                        {
                            if (tmp_data.eqout1.param.peq5[i].type >= EQFilterType.LastEnum)
                            {
                                tmp_data.eqout1.param.peq5[i].type = EQFilterType.Bell_Buttw;
                                OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                                have_some_err = true;
                            }
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.peq5[i].gain, 0, DevOpcode.OUTMOD_GET_DATA);
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.peq5[i].Q, 0, DevOpcode.OUTMOD_GET_DATA);
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.peq5[i].freq, 0, DevOpcode.OUTMOD_GET_DATA);
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.peq5[i].ripple, 0, DevOpcode.OUTMOD_GET_DATA);
                        }
                    }
                    else if (tmp_data.eqout1.param.curr_eq == EQType.PEQ10)
                    {
                        for (int i = 0; i < CommonDef.NUMBAND_PEQ10; i++)
                        {
                            // Ten bands need more than one byte of enable flags. Bands 0–7 use
                            // byte 14, and bands 8 and up continue in byte 15 from bit 0, so band
                            // 9 is bit 1 of byte 15.
                            if (i < 8)
                            {
                                tmp_data.eqout1.param.peq10[i].enable = (((ret_data[14] >> i) & 0x01) == 0x01) ? true : false;
                            }
                            else
                            {
                                tmp_data.eqout1.param.peq10[i].enable = (((ret_data[15] >> (i - 8)) & 0x01) == 0x01) ? true : false;
                            }
                            tmp_data.eqout1.param.peq10[i].type = (EQFilterType)(ret_data[18 + i] & 0x3F);
                            temp = System.BitConverter.ToSingle(ret_data, 48 + (i * 4));

                            if ((tmp_data.eqout1.param.peq10[i].type == EQFilterType.HighPass_Cheb1_12dB) ||
                                (tmp_data.eqout1.param.peq10[i].type == EQFilterType.HighPass_Cheb1_6dB) ||
                                (tmp_data.eqout1.param.peq10[i].type == EQFilterType.LowPass_Cheb1_12dB) ||
                                (tmp_data.eqout1.param.peq10[i].type == EQFilterType.LowPass_Cheb1_6dB) ||
                                (tmp_data.eqout1.param.peq10[i].type == EQFilterType.Notch))
                            {
                                tmp_data.eqout1.param.peq10[i].ripple = (float)(20.0 * Math.Log10(temp));
                            }
                            else
                            {
                                tmp_data.eqout1.param.peq10[i].gain = (float)(20.0 * Math.Log10(temp));
                            }
                            temp = System.BitConverter.ToSingle(ret_data, 168 + (i * 4));
                            tmp_data.eqout1.param.peq10[i].Q = temp;
                            temp = System.BitConverter.ToSingle(ret_data, 288 + (i * 4));
                            tmp_data.eqout1.param.peq10[i].freq = temp;
                        }
                        for (int i = 0; i < CommonDef.NUMBAND_PEQ10; i++)
                        {
                            if (tmp_data.eqout1.param.peq10[i].type >= EQFilterType.LastEnum)
                            {
                                tmp_data.eqout1.param.peq10[i].type = EQFilterType.Bell_Buttw;
                                OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                                have_some_err = true;
                            }
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.peq10[i].gain, 0, DevOpcode.OUTMOD_GET_DATA);
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.peq10[i].Q, 0, DevOpcode.OUTMOD_GET_DATA);
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.peq10[i].freq, 0, DevOpcode.OUTMOD_GET_DATA);
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.peq10[i].ripple, 0, DevOpcode.OUTMOD_GET_DATA);
                        }
                    }
                    else if (tmp_data.eqout1.param.curr_eq == EQType.PhEQ)
                    {
                        // For the phase EQ, the amplitude slot holds the angle directly, with no
                        // dB conversion. Q and frequency come from the same tables as in the PEQ
                        // branches.
                        for (int i = 0; i < CommonDef.NUMBAND_PhEQ; i++)
                        {
                            tmp_data.eqout1.param.pheq[i].enable = (((ret_data[14] >> i) & 0x01) == 0x01) ? true : false;
                            tmp_data.eqout1.param.pheq[i].type = (EQFilterType)(ret_data[18 + i] & 0x3F);
                            temp = System.BitConverter.ToSingle(ret_data, 48 + (i * 4));
                            tmp_data.eqout1.param.pheq[i].angle = temp;
                            temp = System.BitConverter.ToSingle(ret_data, 168 + (i * 4));
                            tmp_data.eqout1.param.pheq[i].Q = temp;
                            temp = System.BitConverter.ToSingle(ret_data, 288 + (i * 4));
                            tmp_data.eqout1.param.pheq[i].freq = temp;
                        }
                        for (int i = 0; i < CommonDef.NUMBAND_PhEQ; i++)
                        {
                            if (tmp_data.eqout1.param.pheq[i].type >= EQFilterType.LastEnum)
                            {
                                tmp_data.eqout1.param.pheq[i].type = EQFilterType.Bell_Buttw;
                                OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                                have_some_err = true;
                            }
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.pheq[i].angle, 0, DevOpcode.OUTMOD_GET_DATA);
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.pheq[i].Q, 0, DevOpcode.OUTMOD_GET_DATA);
                            have_some_err |= CheckFloatData(ref tmp_data.eqout1.param.pheq[i].freq, 0, DevOpcode.OUTMOD_GET_DATA);
                        }
                    }

                    // The second output EQ is decoded only for OUTPUT_STD and OUTPUT_EXT. Its type
                    // is bits 3–5 of byte 13. Its block mirrors eqout1 shifted by 394 bytes:
                    // enables at 408–409, types at 412, amplitudes at 442, Q at 562 and frequency
                    // at 682.
                    if (fw_type == FWType.OUTPUT_STD || fw_type == FWType.OUTPUT_EXT)  /* lv02 only has eqout2 */
                    {
                        tmp_data.eqout2.bUse = true;
                        switch ((byte)((ret_data[13] >> 3) & 0x07))
                        {
                            case 0x00: tmp_data.eqout2.param.curr_eq = EQType.GEQ30; break;
                            case 0x01: tmp_data.eqout2.param.curr_eq = EQType.PEQ5p2; break;
                            case 0x02: tmp_data.eqout2.param.curr_eq = EQType.PEQ10; break;
                            case 0x03: tmp_data.eqout2.param.curr_eq = EQType.PhEQ; break;
                            default: tmp_data.eqout2.param.curr_eq = EQType.Unknown; break;
                        }
                        // Unlike eqout1, an out-of-range eqout2 type is only logged and does not
                        // set the error flag.
                        if (tmp_data.eqout2.param.curr_eq >= EQType.EnumLast)
                        {
                            tmp_data.eqout2.param.curr_eq = EQType.Unknown;
                            OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                        }
                        if (tmp_data.eqout2.param.curr_eq == EQType.GEQ30)
                        {
                            for (int i = 0; i < CommonDef.NUMBAND_GEQ30; i++)
                            {
                                temp = System.BitConverter.ToSingle(ret_data, 442 + (i * 4));
                                tmp_data.eqout2.param.geq30[i].gain = (float)(20.0 * Math.Log10(temp));
                            }
                            for (int i = 0; i < CommonDef.NUMBAND_GEQ30; i++)
                            {
                                // The check results for eqout2 are discarded, so these calls can
                                // only log or adjust the value. They never change the returned
                                // ErrorLog.
                                CheckFloatData(ref tmp_data.eqout2.param.geq30[i].gain, 0, DevOpcode.OUTMOD_GET_DATA);
                            }
                        }
                        else if (tmp_data.eqout2.param.curr_eq == EQType.PEQ5p2)
                        {
                            for (int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
                            {
                                // Same enable and type encoding as eqout1, read from bytes 408 and
                                // 412+i instead of 14 and 18+i.
                                tmp_data.eqout2.param.peq5[i].enable = (((ret_data[408] >> i) & 0x01) == 0x01) ? true : false;
                                tmp_data.eqout2.param.peq5[i].type = (EQFilterType)(ret_data[412 + i] & 0x3F);
                                temp = System.BitConverter.ToSingle(ret_data, 442 + (i * 4));

                                // The same type-based split between ripple and gain as in eqout1
                                // applies to the eqout2 amplitude slot.
                                if ((tmp_data.eqout2.param.peq5[i].type == EQFilterType.HighPass_Cheb1_12dB) ||
                                    (tmp_data.eqout2.param.peq5[i].type == EQFilterType.HighPass_Cheb1_6dB) ||
                                    (tmp_data.eqout2.param.peq5[i].type == EQFilterType.LowPass_Cheb1_12dB) ||
                                    (tmp_data.eqout2.param.peq5[i].type == EQFilterType.LowPass_Cheb1_6dB) ||
                                    (tmp_data.eqout2.param.peq5[i].type == EQFilterType.Notch))
                                {
                                    tmp_data.eqout2.param.peq5[i].ripple = (float)(20.0 * Math.Log10(temp));
                                }
                                else
                                {
                                    tmp_data.eqout2.param.peq5[i].gain = (float)(20.0 * Math.Log10(temp));
                                }
                                temp = System.BitConverter.ToSingle(ret_data, 562 + (i * 4));
                                tmp_data.eqout2.param.peq5[i].Q = temp;

                                temp = System.BitConverter.ToSingle(ret_data, 682 + (i * 4));
                                tmp_data.eqout2.param.peq5[i].freq = temp;
                            }
                            for (int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
                            {
                                if (tmp_data.eqout2.param.peq5[i].type >= EQFilterType.LastEnum)
                                {
                                    tmp_data.eqout2.param.peq5[i].type = EQFilterType.Bell_Buttw;
                                    OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                                }
                                CheckFloatData(ref tmp_data.eqout2.param.peq5[i].gain, 0, DevOpcode.OUTMOD_GET_DATA);
                                CheckFloatData(ref tmp_data.eqout2.param.peq5[i].Q, 0, DevOpcode.OUTMOD_GET_DATA);
                                CheckFloatData(ref tmp_data.eqout2.param.peq5[i].freq, 0, DevOpcode.OUTMOD_GET_DATA);
                                CheckFloatData(ref tmp_data.eqout2.param.peq5[i].ripple, 0, DevOpcode.OUTMOD_GET_DATA);
                            }
                        }
                        else if (tmp_data.eqout2.param.curr_eq == EQType.PEQ10)
                        {
                            for (int i = 0; i < CommonDef.NUMBAND_PEQ10; i++)
                            {
                                if (i < 8)
                                {
                                    // Bands 0–7 take their enable bit from byte 408 and bands 8
                                    // and up from byte 409, as eqout1 does with bytes 14 and 15.
                                    tmp_data.eqout2.param.peq10[i].enable = (((ret_data[408] >> i) & 0x01) == 0x01) ? true : false;
                                }
                                else
                                {
                                    tmp_data.eqout2.param.peq10[i].enable = (((ret_data[409] >> (i - 8)) & 0x01) == 0x01) ? true : false;
                                }
                                tmp_data.eqout2.param.peq10[i].type = (EQFilterType)(ret_data[412 + i] & 0x3F);
                                temp = System.BitConverter.ToSingle(ret_data, 442 + (i * 4));

                                if ((tmp_data.eqout2.param.peq10[i].type == EQFilterType.HighPass_Cheb1_12dB) ||
                                    (tmp_data.eqout2.param.peq10[i].type == EQFilterType.HighPass_Cheb1_6dB) ||
                                    (tmp_data.eqout2.param.peq10[i].type == EQFilterType.LowPass_Cheb1_12dB) ||
                                    (tmp_data.eqout2.param.peq10[i].type == EQFilterType.LowPass_Cheb1_6dB) ||
                                    (tmp_data.eqout2.param.peq10[i].type == EQFilterType.Notch))
                                {
                                    tmp_data.eqout2.param.peq10[i].ripple = (float)(20.0 * Math.Log10(temp));
                                }
                                else
                                {
                                    tmp_data.eqout2.param.peq10[i].gain = (float)(20.0 * Math.Log10(temp));
                                }
                                temp = System.BitConverter.ToSingle(ret_data, 562 + (i * 4));
                                tmp_data.eqout2.param.peq10[i].Q = temp;

                                temp = System.BitConverter.ToSingle(ret_data, 682 + (i * 4));
                                tmp_data.eqout2.param.peq10[i].freq = temp;
                            }
                            for (int i = 0; i < CommonDef.NUMBAND_PEQ10; i++)
                            {
                                if (tmp_data.eqout2.param.peq10[i].type >= EQFilterType.LastEnum)
                                {
                                    tmp_data.eqout2.param.peq10[i].type = EQFilterType.Bell_Buttw;
                                    OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                                }
                                CheckFloatData(ref tmp_data.eqout2.param.peq10[i].gain, 0, DevOpcode.OUTMOD_GET_DATA);
                                CheckFloatData(ref tmp_data.eqout2.param.peq10[i].Q, 0, DevOpcode.OUTMOD_GET_DATA);
                                CheckFloatData(ref tmp_data.eqout2.param.peq10[i].freq, 0, DevOpcode.OUTMOD_GET_DATA);
                                CheckFloatData(ref tmp_data.eqout2.param.peq10[i].ripple, 0, DevOpcode.OUTMOD_GET_DATA);
                            }
                        }
                        else if (tmp_data.eqout2.param.curr_eq == EQType.PhEQ)
                        {
                            // Both zero_dd and zero_df are 0, so the offsets computed with them
                            // match the plain band-indexed offsets used in the PEQ branches.
                            int zero_dd = 0x00;
                            int zero_df = 0x00;
                            for (int i = 0; i < CommonDef.NUMBAND_PhEQ; i++)
                            {
                                // The enable bit is bit i of byte 408. Type, angle, Q and
                                // frequency come from slot i of the eqout2 tables, and the angle
                                // is taken as stored with no dB conversion.
                                tmp_data.eqout2.param.pheq[i].enable = (((ret_data[408 + zero_df] >> i) & 0x01) == 0x01) ? true : false;
                                tmp_data.eqout2.param.pheq[i].type = (EQFilterType)(ret_data[412 + (i + zero_dd)] & 0x3F);
                                temp = System.BitConverter.ToSingle(ret_data, 442 + ((i + zero_dd) * 4));
                                tmp_data.eqout2.param.pheq[i].angle = temp;

                                temp = System.BitConverter.ToSingle(ret_data, 562 + ((i + zero_dd) * 4));
                                tmp_data.eqout2.param.pheq[i].Q = temp;

                                temp = System.BitConverter.ToSingle(ret_data, 682 + ((i + zero_dd) * 4));
                                tmp_data.eqout2.param.pheq[i].freq = temp;
                            }
                            for (int i = 0; i < CommonDef.NUMBAND_PhEQ; i++)
                            {
                                // As in the other eqout2 branches, an unknown band type is
                                // replaced and logged without touching the error flag.
                                if (tmp_data.eqout2.param.pheq[i].type >= EQFilterType.LastEnum)
                                {
                                    tmp_data.eqout2.param.pheq[i].type = EQFilterType.Bell_Buttw;
                                    OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                                }
                                CheckFloatData(ref tmp_data.eqout2.param.pheq[i].angle, 0, DevOpcode.OUTMOD_GET_DATA);
                                CheckFloatData(ref tmp_data.eqout2.param.pheq[i].Q, 0, DevOpcode.OUTMOD_GET_DATA);
                                CheckFloatData(ref tmp_data.eqout2.param.pheq[i].freq, 0, DevOpcode.OUTMOD_GET_DATA);
                            }
                        }
                    }
                }

                // Only OUTPUT_BMT decodes a separate phase stage, from bit 6 of byte 13.
                if (fw_type == FWType.OUTPUT_BMT)
                {
                    tmp_data.phase.bUse = true;
                    tmp_data.phase.param.bInv = (((ret_data[13] >> 6) & 0x01) == 0x01) ? true : false;
                }

                // The FIR system filter is decoded only on non-DPZ_FAM3 firmware before the
                // HWPRESET revision. The custom filter's decimation is reset to 1 here rather than
                // read from the buffer.
                if ((fw_type != FWType.DPZ_FAM3) && (rev < CommonDef.GetFWRevChange(RevChange.HWPRESET)))
                {
                    tmp_data.fir.bUse = true;
                    tmp_data.fir.param.custom.original_decf = FIRFilterDec._1;
                    tmp_data.fir.param.custom.decf = FIRFilterDec._1;

                    int temp_int;
                    // Bits 3–5 of byte 803 select the decimation: codes 0–4 map to factors 1, 2,
                    // 4, 8 and 16. Codes 5–7 are logged and fall back to 1 without setting the
                    // error flag.
                    temp_int = (ret_data[803] >> 3) & 0x07;
                    switch (temp_int)
                    {
                        case 0x00: tmp_data.fir.param.system.decf = FIRFilterDec._1; break;
                        case 0x01: tmp_data.fir.param.system.decf = FIRFilterDec._2; break;
                        case 0x02: tmp_data.fir.param.system.decf = FIRFilterDec._4; break;
                        case 0x03: tmp_data.fir.param.system.decf = FIRFilterDec._8; break;
                        case 0x04: tmp_data.fir.param.system.decf = FIRFilterDec._16; break;
                        default:
                            tmp_data.fir.param.system.decf = FIRFilterDec._1;
                            OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                            break;
                    }

                    // The stored length is an 11-bit count (byte 802 plus bits 0–2 of byte 803 as
                    // the high bits), plus one, plus one more from the _16CHANNEL revision on. It
                    // is then multiplied by the numeric value of the decimation enum. Example:
                    // 0xFE with high bits 0x03 gives 1022+1+1 = 1024 on a later revision.
                    temp_int = ret_data[802];
                    temp_int += ((ret_data[803] & 0x07) << 8);
                    temp_int += 1;
                    if (rev >= CommonDef.GetFWRevChange(RevChange._16CHANNEL)) temp_int += 1;
                    tmp_data.fir.param.system.len = (FIRFilterLen)((uint)temp_int * (uint)tmp_data.fir.param.system.decf);
                    // A length that is not a multiple of 64 is replaced by _1024 and logged.
                    if ((int)tmp_data.fir.param.system.len % 64 != 0)
                    {
                        tmp_data.fir.param.system.len = FIRFilterLen._1024;
                        OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                    }

                    // Bits 0–2 of byte 804 give the window type, and anything from LastEnum up
                    // falls back to Hamming.
                    temp_int = ret_data[804] & 0x07;
                    tmp_data.fir.param.system.win_type = (FIRFilterWin)temp_int;
                    if (tmp_data.fir.param.system.win_type >= FIRFilterWin.LastEnum)
                    {
                        tmp_data.fir.param.system.win_type = FIRFilterWin.Hamming;
                        OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                    }

                    // The FIR shape mapping differs from the crossover's: 0 is HP, 1 LP, 2 BP and
                    // 3 AP. Codes 4–7 become HP and are logged.
                    temp_int = (ret_data[804] >> 3) & 0x07;
                    switch (temp_int)
                    {
                        case 0x00: tmp_data.fir.param.system.shape = FilterShape.HP; break;
                        case 0x01: tmp_data.fir.param.system.shape = FilterShape.LP; break;
                        case 0x02: tmp_data.fir.param.system.shape = FilterShape.BP; break;
                        case 0x03: tmp_data.fir.param.system.shape = FilterShape.AP; break;
                        default:
                            tmp_data.fir.param.system.shape = FilterShape.HP;
                            OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                            break;
                    }
                    temp = System.BitConverter.ToSingle(ret_data, 805);
                    // For a high-pass FIR the float at 805 is freq2 and the one at 809 is freq1.
                    // For every other shape the order is reversed.
                    if (tmp_data.fir.param.system.shape == FilterShape.HP)
                    {
                        tmp_data.fir.param.system.freq2 = temp;
                    }
                    else
                    {
                        tmp_data.fir.param.system.freq1 = temp;
                    }

                    temp = System.BitConverter.ToSingle(ret_data, 809);
                    if (tmp_data.fir.param.system.shape == FilterShape.HP)
                    {
                        tmp_data.fir.param.system.freq1 = temp;
                    }
                    else
                    {
                        tmp_data.fir.param.system.freq2 = temp;
                    }

                    // Bits 6–7 of byte 803 encode a three-state choice: 2 means custom and 1 means
                    // system. The other two codes leave bUseCustom null, so callers must handle
                    // the unset case.
                    temp_int = (ret_data[803] >> 6) & 0x03;
                    if (temp_int == 0x02)
                        tmp_data.fir.param.bUseCustom = true;
                    else if (temp_int == 0x01)
                        tmp_data.fir.param.bUseCustom = false;
                    else
                        tmp_data.fir.param.bUseCustom = null;

                    // The FIR check results are discarded, so FIR problems never reach the
                    // returned ErrorLog.
                    CheckDoubleData(ref tmp_data.fir.param.system.freq1, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.fir.param.system.freq2, 0, DevOpcode.OUTMOD_GET_DATA);
                }

                // The compressor block exists on every firmware type except DPZ_FAM3 and
                // OUTPUT_TMP, with no revision gate. Bit 0 of byte 813 enables the compressor and
                // bit 1 the expander.
                if (fw_type != FWType.DPZ_FAM3  && fw_type != FWType.OUTPUT_TMP)
                {
                    tmp_data.compressor.bUse = true;
                    tmp_data.compressor.param.bCompressor = (((ret_data[813] >> 0) & 0x01) == 0x01) ? true : false;
                    tmp_data.compressor.param.bExpander = (((ret_data[813] >> 1) & 0x01) == 0x01) ? true : false;

                    temp = System.BitConverter.ToSingle(ret_data, 814);
                    // The 1e-10 offset keeps the log finite for a zero threshold: a stored 0
                    // becomes 20*log10(1e-10) = -200 dB. A stored 1.0 becomes about 0 dB.
                    tmp_data.compressor.param.compThreshold = 20.0 * Math.Log10(temp + 1e-10);

                    temp = System.BitConverter.ToSingle(ret_data, 818);
                    tmp_data.compressor.param.expThreshold = 20.0 * Math.Log10(temp + 1e-10);

                    // Ratios and times from 822 to 837 are taken as stored, with no unit
                    // conversion.
                    temp = System.BitConverter.ToSingle(ret_data, 822);
                    tmp_data.compressor.param.compRatio = temp;

                    temp = System.BitConverter.ToSingle(ret_data, 826);
                    tmp_data.compressor.param.expRatio = temp;

                    temp = System.BitConverter.ToSingle(ret_data, 830);
                    tmp_data.compressor.param.release_time = temp;

                    temp = System.BitConverter.ToSingle(ret_data, 834);
                    tmp_data.compressor.param.attack_time = temp;

                    CheckDoubleData(ref tmp_data.compressor.param.compThreshold, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.compressor.param.expThreshold, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.compressor.param.compRatio, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.compressor.param.expRatio, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.compressor.param.release_time, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.compressor.param.attack_time, 0, DevOpcode.OUTMOD_GET_DATA);

                }

                if ((fw_type != FWType.DPZ_FAM3) && (fw_type != FWType.OUTPUT_TMP)
                    && (rev >= CommonDef.GetFWRevChange(RevChange.EQDYN)))
                {
                    // Dynamic EQ needs a firmware type other than DPZ_FAM3 and OUTPUT_TMP and a
                    // revision from EQDYN on. Its bypass was already read from byte 962 above,
                    // even for types that skip this block.
                    tmp_data.eqdyn.bUse = true;

                    // Byte 961 gives the sidechain channel in its low six bits. Byte 962 packs
                    // bypass (bit 0), detect (bit 1), trigger (bit 2), sidechain shape (bits 3–4)
                    // and sidechain type (bits 5–7).
                    tmp_data.eqdyn.param.sidech.ch = ret_data[961] & 0x3F;
                    tmp_data.eqdyn.param.detect = (EQDynDetect)((ret_data[962] >> 1) & 0x01);
                    tmp_data.eqdyn.param.trigger = (EQDynTrigger)((ret_data[962] >> 2) & 0x01);
                    int temp_int = (ret_data[962] >> 3) & 0x03;

                    // The sidechain shape uses yet another mapping: 3 is BP, 2 HP, 1 LP and 0 AP.
                    // With only two bits, every value has a case.
                    switch (temp_int)
                    {
                        case 0x03: tmp_data.eqdyn.param.sidech.shape = FilterShape.BP; break;
                        case 0x02: tmp_data.eqdyn.param.sidech.shape = FilterShape.HP; break;
                        case 0x01: tmp_data.eqdyn.param.sidech.shape = FilterShape.LP; break;
                        default: tmp_data.eqdyn.param.sidech.shape = FilterShape.AP; break;
                    }

                    tmp_data.eqdyn.param.sidech.type = (EQDynSideChType)((ret_data[962] >> 5) & 0x07);

                    // Here the high nibble of byte 964 feeds slope1 and the low nibble slope2, the
                    // reverse of the crossover's byte 3. The value is again (nibble+1)*6, so a
                    // nibble of 0 gives 6.
                    int sidech_slope1 = ((ret_data[964] >> 4) & 0x0F) + 1;
                    int sidech_slope2 = (ret_data[964] & 0x0F) + 1;
                    tmp_data.eqdyn.param.sidech.slope1 = (FilterSlope)(sidech_slope1 * 6);
                    tmp_data.eqdyn.param.sidech.slope2 = (FilterSlope)(sidech_slope2 * 6);

                    temp = System.BitConverter.ToSingle(ret_data, 965);
                    tmp_data.eqdyn.param.sidech.freq1 = temp;

                    temp = System.BitConverter.ToSingle(ret_data, 969);
                    tmp_data.eqdyn.param.sidech.freq2 = temp;

                    temp = System.BitConverter.ToSingle(ret_data, 973);
                    // Threshold and dynamics use the same dB conversion with a -200 dB floor as
                    // the compressor. Lookahead, attack and release at 981–992 are taken as
                    // stored.
                    tmp_data.eqdyn.param.threshold = 20.0 * Math.Log10(temp + 1e-10);

                    temp = System.BitConverter.ToSingle(ret_data, 977);
                    tmp_data.eqdyn.param.dynamics = 20.0 * Math.Log10(temp + 1e-10);

                    temp = System.BitConverter.ToSingle(ret_data, 981);
                    tmp_data.eqdyn.param.lookahead_time = temp;

                    temp = System.BitConverter.ToSingle(ret_data, 985);
                    tmp_data.eqdyn.param.attack_time = temp;

                    temp = System.BitConverter.ToSingle(ret_data, 989);
                    tmp_data.eqdyn.param.release_time = temp;

                    // Band enables are bits of byte 963. Gain, Q, frequency and target gain sit in
                    // four tables starting at 993, 1021, 1049 and 1077. Each table spans 28 bytes,
                    // room for seven floats, and the last one ends at 1105, where the zone block
                    // begins.
                    for (int i = 0; i < CommonDef.NUMBAND_EQDYN; i++)
                    {
                        tmp_data.eqdyn.param.peq[i].enable = (((ret_data[963] >> i) & 0x01) == 0x01) ? true : false;

                        temp = System.BitConverter.ToSingle(ret_data, 993 + (i * 4));
                        tmp_data.eqdyn.param.peq[i].gain = (float)(20.0 * Math.Log10(temp + 1e-10));

                        temp = System.BitConverter.ToSingle(ret_data, 1021 + (i * 4));
                        tmp_data.eqdyn.param.peq[i].Q = temp;

                        temp = System.BitConverter.ToSingle(ret_data, 1049 + (i * 4));
                        tmp_data.eqdyn.param.peq[i].freq = temp;

                        temp = System.BitConverter.ToSingle(ret_data, 1077 + (i * 4));
                        tmp_data.eqdyn.param.peq[i].gain_target = (float)(20.0 * Math.Log10(temp + 1e-10));
                    }

                    // None of the dynamic-EQ check results reach the error flag.
                    CheckDoubleData(ref tmp_data.eqdyn.param.sidech.freq1, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.eqdyn.param.sidech.freq2, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.eqdyn.param.threshold, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.eqdyn.param.dynamics, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.eqdyn.param.lookahead_time, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.eqdyn.param.attack_time, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.eqdyn.param.release_time, 0, DevOpcode.OUTMOD_GET_DATA);
                    for (int i = 0; i < CommonDef.NUMBAND_EQDYN; i++)
                    {
                        CheckFloatData(ref tmp_data.eqdyn.param.peq[i].gain, 0, DevOpcode.OUTMOD_GET_DATA);
                        CheckFloatData(ref tmp_data.eqdyn.param.peq[i].Q, 0, DevOpcode.OUTMOD_GET_DATA);
                        CheckFloatData(ref tmp_data.eqdyn.param.peq[i].freq, 0, DevOpcode.OUTMOD_GET_DATA);
                        CheckFloatData(ref tmp_data.eqdyn.param.peq[i].gain_target, 0, DevOpcode.OUTMOD_GET_DATA);
                    }
                }

                // The single-band limiter is decoded for every firmware type and revision. Its RMS
                // threshold sits at 944, away from the peak threshold at 838, and both are
                // converted to dB with the -200 dB floor.
                tmp_data.limiter.bUse = true;

                temp = System.BitConverter.ToSingle(ret_data, 838);
                tmp_data.limiter.param.thPeak = 20.0 * Math.Log10(temp + 1e-10);

                temp = System.BitConverter.ToSingle(ret_data, 944);
                tmp_data.limiter.param.thRMS = 20.0 * Math.Log10(temp + 1e-10);

                temp = System.BitConverter.ToSingle(ret_data, 842);
                tmp_data.limiter.param.release_time = temp;

                temp = System.BitConverter.ToSingle(ret_data, 846);
                tmp_data.limiter.param.lookahead_time = temp;

                // From ATTACKTIME on, the attack time is a separate float at 948 and is checked
                // before it is stored. Older layouts have no such field, so the lookahead value
                // stands in as the attack time.
                if (rev >= (uint)CommonDef.GetFWRevChange(RevChange.ATTACKTIME))
                {
                    temp = System.BitConverter.ToSingle(ret_data, 948);
                    CheckFloatData(ref temp, 0, DevOpcode.OUTMOD_GET_DATA);

                    tmp_data.limiter.param.attack_time = temp;
                }
                else
                {
                    tmp_data.limiter.param.attack_time = tmp_data.limiter.param.lookahead_time;
                }

                // Each multiband band owns bit i of byte 858 for enable and bits 2i..2i+1 of byte
                // 859 for shape, using the FIR mapping (0 HP, 1 LP, 2 BP, 3 AP). Its threshold,
                // release, attack, frequency and Q come from five 16-byte tables at 864, 880, 896,
                // 912 and 928, at offset 4*i.
                for (int i = 0; i < CommonDef.NUMBAND_LIMITER; i++)
                {
                    int zero = i * 4;
                    tmp_data.multilim.param.band[i].bEnable = (((ret_data[858] >> i) & 0x01) == 0x01) ? true : false;
                    int temp_int = (ret_data[859] >> (2 * i)) & 0x03;
                    switch (temp_int)
                    {
                        case 0x00: tmp_data.multilim.param.band[i].shape = FilterShape.HP; break;
                        case 0x01: tmp_data.multilim.param.band[i].shape = FilterShape.LP; break;
                        case 0x02: tmp_data.multilim.param.band[i].shape = FilterShape.BP; break;
                        case 0x03: tmp_data.multilim.param.band[i].shape = FilterShape.AP; break;
                        default:
                            tmp_data.multilim.param.band[i].shape = FilterShape.HP;
                            OutDebugInvalidData(DevOpcode.OUTMOD_GET_DATA);
                            break;
                    }

                    temp = System.BitConverter.ToSingle(ret_data, 864 + zero);
                    tmp_data.multilim.param.band[i].threshold = 20.0 * Math.Log10(temp + 1e-10);

                    temp = System.BitConverter.ToSingle(ret_data, 880 + zero);
                    tmp_data.multilim.param.band[i].release_time = temp;

                    temp = System.BitConverter.ToSingle(ret_data, 896 + zero);
                    tmp_data.multilim.param.band[i].attack_time = temp;

                    temp = System.BitConverter.ToSingle(ret_data, 912 + zero);
                    tmp_data.multilim.param.band[i].freq = temp;

                    temp = System.BitConverter.ToSingle(ret_data, 928 + zero);
                    tmp_data.multilim.param.band[i].Q = temp;
                }
                // The lookahead float at 860 sits between the two multiband bit bytes and the band
                // tables, and applies to all bands.
                temp = System.BitConverter.ToSingle(ret_data, 860);
                tmp_data.multilim.param.lookahead_time = temp;

                // Limiter and multiband checks are run for logging and adjustment only. Their
                // results are not collected.
                CheckDoubleData(ref tmp_data.limiter.param.thPeak, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.limiter.param.thRMS, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.limiter.param.release_time, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.limiter.param.lookahead_time, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.limiter.param.attack_time, 0, DevOpcode.OUTMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.limiter.param.lookahead_time, 0, DevOpcode.OUTMOD_GET_DATA);

                for (int i = 0; i < CommonDef.NUMBAND_LIMITER; i++)
                {
                    CheckDoubleData(ref tmp_data.multilim.param.band[i].threshold, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.multilim.param.band[i].release_time, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.multilim.param.band[i].attack_time, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.multilim.param.band[i].freq, 0, DevOpcode.OUTMOD_GET_DATA);
                    CheckDoubleData(ref tmp_data.multilim.param.band[i].Q, 0, DevOpcode.OUTMOD_GET_DATA);
                }

                tmp_data.gain.bUse = true;

                tmp_data.delay.bUse = true;

                // The gain float carries the polarity in its sign. The magnitude goes to dB, so
                // -0.5 gives about -6.02 dB with bPhaseInv true, and 0 gives -200 dB.
                temp = System.BitConverter.ToSingle(ret_data, 850);
                tmp_data.gain.param.gain = 20.0 * Math.Log10(Math.Abs(temp) + 1e-10);
                // dsp_value is copied before CheckDoubleData runs, so it keeps the decoded value
                // even if the check changes gain.
                tmp_data.gain.param.dsp_value = tmp_data.gain.param.gain;

                tmp_data.gain.param.bPhaseInv = (temp >= 0) ? false : true;

                // Delay time at 854 is taken as stored, and dsp_value is copied before the check,
                // as with gain.
                temp = System.BitConverter.ToSingle(ret_data, 854);
                tmp_data.delay.param.delay_time = temp;
                tmp_data.delay.param.dsp_value = tmp_data.delay.param.delay_time;

                // Gain and delay are the last checks whose results feed the returned ErrorLog.
                have_some_err |= CheckDoubleData(ref tmp_data.gain.param.gain, 0, DevOpcode.OUTMOD_GET_DATA);
                have_some_err |= CheckDoubleData(ref tmp_data.delay.param.delay_time, 0, DevOpcode.OUTMOD_GET_DATA);

                if (rev >= CommonDef.GetFWRevChange(RevChange.LINKBLOCK))
                {
                    // From LINKBLOCK on, 0x0457 (byte 1111) starts 16 four-bit link entries packed
                    // into 8 bytes, low nibble first. Entry 5 is therefore the high nibble of byte
                    // 1113. The entries are appended with Add, after anything the list already
                    // holds.
                    int link_point = 0x0457;
                    for (int i = 0; i < 16; i++)
                    {
                        int tmpVal2 = i / 2;
                        int tmpVal3 = i % 2;
                        int temp_int = ((ret_data[link_point + tmpVal2] >> (tmpVal3 * 4)) & 0x0F);
                        tmp_data.link_list.Add(temp_int);
                    }

                    if (rev >= CommonDef.GetFWRevChange(RevChange.HIDDENBLOCKS))
                    {
                        // From HIDDENBLOCKS on, 16 hide flags follow the link bytes as single bits
                        // in two bytes, least significant bit first. Flag 10 is therefore bit 2 of
                        // byte 1120, the highest offset this method reads. They are also appended
                        // after existing entries.
                        link_point += 8; // 0x045F

                        for (int i = 0; i < 16; i++)
                        {
                            int tmpVal2 = i / 8;
                            int tmpVal3 = i % 8;
                            bool bHide = ((ret_data[link_point + tmpVal2] >> (tmpVal3)) & 0x01) == 0x01 ? true : false;
                            tmp_data.hidden_list.Add(bHide);
                        }
                    }
                }
            }
            // Any counted error overrides SUCCESS, but the decoded and adjusted values remain in
            // the ref structures for the caller to use or discard.
            if (have_some_err == true)
            {
                error = ErrorLog.DSPINVALIDDATA;
            }

            return error;
        }

    }

}
