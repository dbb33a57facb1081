/*
 * Decodes device replies to FIR filter and EQ queries into channel parameter objects. Each parser
 * checks the reply opcode and channel (and, for EQ on newer firmware, the level), unpacks bit
 * fields and BitConverter floats at fixed offsets, and writes the result into either the
 * input-side or the output-side object, chosen by a direction bit. Firmware revision checks
 * through CommonDef.GetFWRevChange choose between packet layouts. Custom FIR coefficients arrive
 * over several packages: the caller passes iPkg by ref, package 0 allocates the tap array, later
 * packages copy in at their offset, and iPkg becomes -1 when the transfer is done. Each parser
 * collects soft field errors in has_invalid and at its RET label turns them into DSPINVALIDDATA.
 */
using System;
using System.Linq;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public partial class MsgParser
    {
        /// <summary>
        /// True when taps exists and the range starting at offset with count elements lies inside
        /// it. The test is written as offset &lt;= Length - count so that offset + count cannot
        /// overflow. Example: Length 10, offset 8, count 2 gives 8 &lt;= 8, true; count 3 gives 8
        /// &lt;= 7, false.
        /// </summary>
        private static bool FitsTaps(float[] taps, int offset, int count)
        {
            return taps != null && offset >= 0 && count >= 0 && offset <= taps.Length - count;
        }
        /// <summary>
        /// Decodes one package of custom FIR coefficients. Byte 0 is the opcode, bytes 6-7 the
        /// channel, byte 8 the base length, byte 11 the package index and flags, byte 13 the
        /// decimation and percept flags, bytes 14-15 the extra length, and the payload starts at
        /// byte 16. Call it once per package with the same parameter objects, so the tap array
        /// allocated on package 0 is still there for later packages.
        /// </summary>
        public static ErrorLog Parse_GetFIRFilterCustom(UInt32 rev, int ch, int SR, 
            byte[] ret_data, int len, ref int iPkg, 
            ref FIRChannelParams param_in, ref FIRChannelParams param_out, ref FIRChannelParams param_percept, string default_path)
        {
            ErrorLog err = ErrorLog.SUCCESS;
            bool has_invalid = false;
            // io defaults to 1, the output side; a set bit 7 in byte 11 switches it to 0, the
            // input side.
            int io = 1;
            if ((ret_data[0]) != DevOpcode.IOMOD_ACK_FIRCUSTOM)
            {
                err = ErrorLog.DSPNOTSUPPORTED;
            }
            else if ((int)(ret_data[07] + CommonDef.NUMCHDSP_MAX * (int)ret_data[06]) != ch)
            {
                // The channel is rebuilt as byte 7 plus NUMCHDSP_MAX times byte 6, so byte 6 = 1
                // and byte 7 = 3 must match channel NUMCHDSP_MAX + 3.
                err = ErrorLog.GETPARAMS_CHMISMATCH;
            }
            else
            {
                ushort clen = ret_data[8];
                // The package index is the low five bits of byte 11, so it ranges from 0 to 31.
                // The caller sees it through the ref parameter.
                iPkg = (byte)(ret_data[11] & 0x1f);
                if (((ret_data[11] >> 7) & 1) == 1) io = 0;

                bool isGetDataCmdCustom_FIRCoef = false;
                // Only firmware at or past GETFIRCUSTOM_OPT uses bit 6 of byte 11 to mark a
                // per-coefficient reply, and only then is bit 7 of byte 14 read as isGetAll.
                if (rev >= CommonDef.GetFWRevChange(RevChange.GETFIRCUSTOM_OPT))
                {
                    isGetDataCmdCustom_FIRCoef = (((ret_data[11] >> 6) & 1) == 1);
                }

                // Bits 3-4 of byte 13; a zero value rejects the reply at once. isC1 is true only
                // for the value 2, so values 1 and 3 both give false.
                int dec = (ret_data[13] >> 3) & 3;
                if (dec == 0)
                {
                    err = ErrorLog.DSPINVALIDDATA;
                    goto RET;
                }
                bool isC1 = (dec - 1 == 1);
                FIRFilterDec dec_info;
                // Bits 0-2 of byte 13 select the decimation factor for values 0 to 4. Values 5 to
                // 7 fall back to _1 and mark the reply invalid, but parsing goes on.
                int dec_tmp = ret_data[13] & 7;
                if (dec_tmp == 0)
                {
                    dec_info = FIRFilterDec._1;
                }
                else if (dec_tmp == 1)
                {
                    dec_info = FIRFilterDec._2;
                }
                else if (dec_tmp == 2)
                {
                    dec_info = FIRFilterDec._4;
                }
                else if (dec_tmp == 3)
                {
                    dec_info = FIRFilterDec._8;
                }
                else if (dec_tmp == 4)
                {
                    dec_info = FIRFilterDec._16;
                }
                else
                {
                    dec_info = FIRFilterDec._1;
                    has_invalid = true;
                    OutDebugInvalidData(DevOpcode.IOMOD_ACK_FIRCUSTOM);
                }

                bool isSetCustomPercept = false;
                if (rev >= CommonDef.GetFWRevChange(RevChange.SWFLAGinFIRCUSTOM))
                {
                    // Shifting byte 13 right by 5 leaves bits 5-7, so this needs bit 5 set and
                    // bits 6 and 7 clear.
                    if (((byte)((ret_data[13] >> 5))) == 1)
                    {
                        isSetCustomPercept = true;
                    }
                }

                // Total coefficient count: base length plus 2 plus byte 15 plus the low nibble of
                // byte 14 times 256. Example: clen 100, byte 15 = 10, nibble 1 gives 100 + 2 + 10
                // + 256 = 368. clen_custom_all scales this by the decimation factor's integer
                // value.
                int clen_custom = clen + 2 + ret_data[15] + ((ret_data[14] & 0xF) << 8);
                int clen_custom_all = (int)(clen_custom) * (int)dec_info;

                // Coefficients in this package: a full FIRPKG_LEN, or the remainder for the last
                // package. With a package length of 64 and clen_custom 150, packages 0 and 1 carry
                // 64 and package 2 carries 22. A negative result means iPkg lies past the data.
                int out_datlen = Math.Min(CommonDef.FIRPKG_LEN, clen_custom - iPkg * CommonDef.FIRPKG_LEN);
                int out_floatlen = out_datlen * (int)dec_info;

                bool isGetAll = false;
                if (isGetDataCmdCustom_FIRCoef) isGetAll = (((ret_data[14] >> 7) & 1) == 1);

                // The buffer must hold the payload that follows byte 16. A single-coefficient
                // reply needs 8 bytes (an int index and a float); otherwise each coefficient needs
                // 4 bytes.
                if (out_datlen < 0 || ret_data.Length < 16 + (isGetAll ? 8 : out_datlen * 4))
                {
                    err = ErrorLog.DSPNOTSUPPORTED;
                    goto RET;
                }

                // out_data covers the decimated length. In the normal path only every factor-th
                // slot is written, and the slots between stay zero.
                float[] out_data = new float[out_floatlen];
                if (isGetAll)
                {
                    // A single-coefficient reply has an int index at 16 and a float at 20. An
                    // index outside out_data is skipped without an error. Here the value is stored
                    // without dividing by the factor.
                    int idx = BitConverter.ToInt32(ret_data, 16);
                    float val = BitConverter.ToSingle(ret_data, 20);
                    if (idx >= 0 && idx < out_data.Length)
                    {
                        out_data[idx] = val;
                    }
                }
                else
                {
                    for (int i = 0; i < out_datlen; i++)
                    {
                        float val = BitConverter.ToSingle(ret_data, 16 + i * 4);
                        // Each value is divided by the factor and placed at i times the factor.
                        // With factor 2, values a and b become [a/2, 0, b/2, 0].
                        out_data[i * (int)dec_info] = (val / (int)dec_info);
                        // The slot is passed by ref with a 0 fallback, and the result is ORed in,
                        // so one bad value marks the whole reply invalid.
                        has_invalid |= CheckFloatData(ref out_data[i * (int)dec_info], 0f, DevOpcode.IOMOD_ACK_FIRCUSTOM);
                    }
                }

                //////
                int FIRPKG_FLTLEN = CommonDef.FIRPKG_LEN * (int)dec_info;
                // Percept path: when the flag is set and the firmware has PERCEPTBLOCK, the taps
                // go only to param_percept and param_in and param_out are left untouched.
                // FIRPKG_FLTLEN is the float stride per package, so package n starts at n ×
                // FIRPKG_LEN × factor.
                if ((isSetCustomPercept) && (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCK)))
                {
                    if (param_percept != null)
                    {
                        param_percept.bUseCustom = true;
                        // The array is allocated, and len set, only on package 0. If a later
                        // package arrives with no array or one that is too small, FitsTaps fails
                        // and the method returns DSPNOTSUPPORTED.
                        if (iPkg == 0)
                        {
                            param_percept.custom.taps_loaded = new float[clen_custom_all];
                            param_percept.custom.len = clen_custom_all;
                        }
                        if (!FitsTaps(param_percept.custom.taps_loaded, iPkg * FIRPKG_FLTLEN, out_floatlen))
                        {
                            err = ErrorLog.DSPNOTSUPPORTED;
                            goto RET;
                        }
                        Array.Copy(out_data, 0, param_percept.custom.taps_loaded, iPkg * FIRPKG_FLTLEN, out_floatlen);
                    }
                }
                else
                {
                    // Outside the percept path, the percept use flag is cleared to null before the
                    // input or output side is filled.
                    if (param_percept != null) param_percept.bUseCustom = null;

                    // io selects exactly one of param_in or param_out for this package.
                    if ((param_in != null) && (io == 0))
                    {
                        // bUseCustom follows isC1 (the decimation-flag value 2). decf takes the
                        // received factor, and original_decf is reset to _1.
                        param_in.bUseCustom = isC1;
                        param_in.custom.decf = dec_info;
                        param_in.custom.original_decf = FIRFilterDec._1;
                        // When the percept flag is set but this path was taken, the fixed label
                        // "Percept Filter" replaces default_path as both the file name and the
                        // filter name.
                        param_in.custom.file_name = (isSetCustomPercept) ? "Percept Filter" : default_path;
                        if (isSetCustomPercept)
                        {
                            param_in.custom.filter_name = "Percept Filter";
                            // This truncation only changes the name if DSPNAME_MAXLEN is shorter
                            // than the label.
                            if (param_in.custom.filter_name.Length > CommonDef.DSPNAME_MAXLEN)
                            {
                                param_in.custom.filter_name = param_in.custom.filter_name.Substring(0, CommonDef.DSPNAME_MAXLEN);
                            }
                        }

                        if (iPkg == 0)
                        {
                            param_in.custom.taps_loaded = new float[clen_custom_all];
                            param_in.custom.len = clen_custom_all;
                        }
                        if (!FitsTaps(param_in.custom.taps_loaded, iPkg * FIRPKG_FLTLEN, out_floatlen))
                        {
                            err = ErrorLog.DSPNOTSUPPORTED;
                            goto RET;
                        }
                        Array.Copy(out_data, 0, param_in.custom.taps_loaded, iPkg * FIRPKG_FLTLEN, out_floatlen);

                        // A Windowing design is recomputed at SR after every package, not only
                        // after the last one.
                        if (param_in.system.method == FIRFilterDesign.Windowing)
                        {
                            Utility.DesignFIRFilter(param_in, SR);
                        }
                    }

                    if ((param_out != null) && (io == 1))
                    {
                        param_out.bUseCustom = isC1;
                        param_out.custom.decf = dec_info;
                        param_out.custom.original_decf = FIRFilterDec._1;
                        param_out.custom.file_name = (isSetCustomPercept) ? "Percept Filter" : default_path;
                        if (isSetCustomPercept)
                        {
                            // Only the output side sets the percept flag to false here, which
                            // overrides the null set above; the input side leaves it null.
                            if (param_percept != null) param_percept.bUseCustom = false;
                            param_out.custom.filter_name = "Percept Filter";
                            if (param_out.custom.filter_name.Length > CommonDef.DSPNAME_MAXLEN)
                            {
                                param_out.custom.filter_name = param_out.custom.filter_name.Substring(0, CommonDef.DSPNAME_MAXLEN);
                            }
                        }

                        if (iPkg == 0)
                        {
                            param_out.custom.taps_loaded = new float[clen_custom_all];
                            param_out.custom.len = clen_custom_all;
                        }
                        if (!FitsTaps(param_out.custom.taps_loaded, iPkg * FIRPKG_FLTLEN, out_floatlen))
                        {
                            err = ErrorLog.DSPNOTSUPPORTED;
                            goto RET;
                        }
                        Array.Copy(out_data, 0, param_out.custom.taps_loaded, iPkg * FIRPKG_FLTLEN, out_floatlen);

                        if (param_out.system.method == FIRFilterDesign.Windowing)
                        {
                            Utility.DesignFIRFilter(param_out, SR);
                        }
                    }
                }

                // The transfer is complete once the packages so far cover clen_custom, or after a
                // single-coefficient reply. Example: length 64, clen_custom 150, iPkg 2,
                // out_datlen 22 gives 128 + 22 = 150 >= 150, so iPkg becomes -1 to tell the caller
                // to stop.
                if ((iPkg * CommonDef.FIRPKG_LEN + out_datlen) >= clen_custom || isGetAll) iPkg = -1;
            }
        // Reached by falling through or by goto. has_invalid overrides any earlier code, so a
        // FitsTaps failure after an invalid decimation value is reported as DSPINVALIDDATA.
        RET:
            if (has_invalid)
            {
                err = ErrorLog.DSPINVALIDDATA;
            }

            return err;
        }

        /// <summary>
        /// Decodes a designed FIR filter reply. Byte 1 is the channel, byte 2 holds the direction
        /// and bypass bits, bytes 3-4 hold the length, decimation and custom flag, byte 5 the
        /// window and shape, and floats at 6 and 10 the frequencies. From FIR_UPDATING firmware, a
        /// design-specific block starts at byte 14. The result goes into the system fields of
        /// param_in or param_out.
        /// </summary>
        public static ErrorLog Parse_GetFIRFilter(UInt32 rev, int ch, int SR, 
            byte[] ret_data, int len, 
            ref FIRChannelParams param_in, ref FIRChannelParams param_out, ref bool bBypass)
        {
            ErrorLog err = ErrorLog.SUCCESS;
            bool has_invalid = false;
            int io = 1;
            if ((ret_data[0]) != DevOpcode.IOMOD_ACK_FIRFILTER)
            {
                err = ErrorLog.DSPNOTSUPPORTED;
            }
            else if (ret_data[1] != ch)
            {
                err = ErrorLog.GETPARAMS_CHMISMATCH;
            }
            else
            {
                if (((ret_data[2] >> 7) & 1) == 1) io = 0;
                // bBypass is true when bit 0 of byte 2 is clear, so a set bit means the filter is
                // active.
                bBypass = ((ret_data[2] & 1) == 1) ? false : true;

                bool? isC1;
                // The top two bits of byte 4: 2 gives true, 1 gives false, and 0 or 3 give null. A
                // null value also stops the Windowing name from being read below.
                int tmp = (ret_data[4] >> 6) & 3;
                if (tmp == 2)
                {
                    isC1 = true;
                }
                else if (tmp == 1)
                {
                    isC1 = false;
                }
                else
                {
                    isC1 = null;
                }

                FIRFilterDec dec_info = FIRFilterDec._1;
                // Bits 3-5 of byte 4 give the decimation factor, which is a different bit position
                // from the custom reply's. Values 5 to 7 fall back to _1 and mark the reply
                // invalid.
                tmp = (ret_data[4] >> 3) & 7;
                switch (tmp)
                {
                    case 0: dec_info = FIRFilterDec._1; break;
                    case 1: dec_info = FIRFilterDec._2; break;
                    case 2: dec_info = FIRFilterDec._4; break;
                    case 3: dec_info = FIRFilterDec._8; break;
                    case 4: dec_info = FIRFilterDec._16; break;
                    default:
                        dec_info = FIRFilterDec._1;
                        has_invalid = true;
                        OutDebugInvalidData(DevOpcode.IOMOD_GET_FIRFILTER);
                        break;
                }

                // Length is byte 3 plus the low three bits of byte 4 times 256, plus 2, multiplied
                // by the factor. Example: byte 3 = 254 and low bits 1 give 512; with factor 2 that
                // is 1024, a multiple of 64 and accepted. Any other result falls back to _1024 and
                // marks the reply invalid.
                tmp = ret_data[3];
                tmp += (ret_data[4] & 7) << 8;
                tmp++;
                tmp++; //odd len
                FIRFilterLen len_info = (FIRFilterLen)(tmp * (int)dec_info);
                if ((int)len_info % 64 != 0)
                {
                    len_info = FIRFilterLen._1024;
                    OutDebugInvalidData(DevOpcode.IOMOD_GET_FIRFILTER);
                    has_invalid = true;
                }

                // The low three bits of byte 5 select the window. Values at or past LastEnum fall
                // back to Hamming.
                FIRFilterWin win_info = (FIRFilterWin)(ret_data[5] & 7);
                if (((int)win_info) >= (int)FIRFilterWin.LastEnum)
                {
                    win_info = FIRFilterWin.Hamming;
                    OutDebugInvalidData(DevOpcode.IOMOD_GET_FIRFILTER);
                    has_invalid = true;
                }

                FilterShape shape_info;
                // Bits 3-5 of byte 5 select the shape for values 0 to 3; any other value becomes
                // LP and marks the reply invalid.
                tmp = (ret_data[5] >> 3) & 7;
                switch (tmp)
                {
                    case 0: shape_info = FilterShape.LP; break;
                    case 1: shape_info = FilterShape.HP; break;
                    case 2: shape_info = FilterShape.BP; break;
                    case 3: shape_info = FilterShape.BS; break;
                    default:
                        shape_info = FilterShape.LP;
                        OutDebugInvalidData(DevOpcode.IOMOD_GET_FIRFILTER);
                        has_invalid = true;
                        break;
                }

                double freq1_idx = 0;
                double freq2_idx = 0;
                // Firmware before FIRFREQ_BUGFIXING sends the two LP frequencies in the opposite
                // order, so the float at 6 goes to freq2 and the float at 10 to freq1. Other
                // shapes, and newer firmware, keep the order.
                float tF = BitConverter.ToSingle(ret_data, 6);
                if (rev < CommonDef.GetFWRevChange(RevChange.FIRFREQ_BUGFIXING))
                {
                    if (shape_info == FilterShape.LP)
                    {
                        freq2_idx = tF;
                    }
                    else freq1_idx = tF;
                }
                else freq1_idx = tF;

                tF = BitConverter.ToSingle(ret_data, 10);
                if (rev < CommonDef.GetFWRevChange(RevChange.FIRFREQ_BUGFIXING))
                {
                    if (shape_info == FilterShape.LP)
                    {
                        freq1_idx = tF;
                    }
                    else freq2_idx = tF;
                }
                else freq2_idx = tF;

                // Both frequencies are checked by ref with a 0 fallback.
                has_invalid |= CheckDoubleData(ref freq1_idx, 0d, DevOpcode.IOMOD_GET_FIRFILTER);
                has_invalid |= CheckDoubleData(ref freq2_idx, 0d, DevOpcode.IOMOD_GET_FIRFILTER);

                // These defaults are written to system unchanged whenever the firmware or design
                // block does not supply a value.
                FIRFilterDesign design_info = FIRFilterDesign.Windowing;
                FIRFilterPM pm_info = FIRFilterPM.Standard;

                FilterSlope fix_slope = FilterSlope._24dBoct;
                double tBand = 2400;
                double ripple_pass = 0.01;
                double ripple_stop = 60;
                double ripple_fixed = 60;

                double frq1_filter_s = 0;
                double frq2_filter_s = 192000;

                double eigen_alpha = 0.2;
                int len_accurate = 0;

                // The buffer has one extra element, so it always ends in '\0', and it starts
                // zero-filled.
                char[] s = new char[CommonDef.DSPNAME_MAXLEN + 1];
                if (rev >= CommonDef.GetFWRevChange(RevChange.FIR_UPDATING))
                {
                    int idx = 14;
                    // The low nibble of byte 14 holds the design method; the bytes after it depend
                    // on that method.
                    design_info = (FIRFilterDesign)(ret_data[idx] & 0xF);
                    // A name is read only for Windowing with a non-null isC1. It takes up to
                    // DSPNAME_MAXLEN bytes from byte 15 and stops after storing the first zero
                    // byte.
                    if ((design_info == FIRFilterDesign.Windowing) && isC1 != null)
                    {
                        idx += 1;
                        for (int i = 0; i < CommonDef.DSPNAME_MAXLEN; i++)
                        {
                            s[i] = (char)(ret_data[idx + i]);
                            if (s[i] == 0) break;
                        }
                    }
                    else if (design_info == FIRFilterDesign.ParksMcClellan)
                    {
                        // Parks-McClellan layout: the high nibble of byte 14 is the sub-type, byte
                        // 15 the slope, and a float at 16 the transition band. Standard reads pass
                        // and stop ripple at 20 and 24; other sub-types read one fixed ripple and
                        // skip 4 bytes, so len_accurate is always at 28 and kept only if positive.
                        pm_info = (FIRFilterPM)((ret_data[idx] >> 4) & 0xF); idx += 1;
                        fix_slope = (FilterSlope)(ret_data[idx] & 0xF); idx += 1;

                        tF = BitConverter.ToSingle(ret_data, idx); idx += 4;
                        tBand = tF;

                        if (pm_info == FIRFilterPM.Standard)
                        {
                            tF = BitConverter.ToSingle(ret_data, idx); idx += 4;
                            ripple_pass = tF;

                            tF = BitConverter.ToSingle(ret_data, idx); idx += 4;
                            ripple_stop = tF;
                        }
                        else
                        {
                            tF = BitConverter.ToSingle(ret_data, idx); idx += 4;
                            ripple_fixed = tF;

                            idx += 4;
                        }

                        tmp = BitConverter.ToInt32(ret_data, idx); idx += 4;
                        if (tmp > 0) len_accurate = tmp;
                    }
                    else if (design_info == FIRFilterDesign.IFIR)
                    {
                        // IFIR layout: byte 15 is skipped, 16-bit fields sit at 16, 18 and 20, and
                        // floats at 22, 26, 30 and 34 give the lower and upper stop frequencies
                        // and the pass and stop ripple.
                        idx += 1;

                        Int16 filter_type = BitConverter.ToInt16(ret_data, idx); idx += 2;

                        tF = BitConverter.ToInt16(ret_data, idx); idx += 2;
                        tF = BitConverter.ToInt16(ret_data, idx); idx += 2;
                        tF = BitConverter.ToSingle(ret_data, idx); idx += 4;
                        frq1_filter_s = tF;

                        tF = BitConverter.ToSingle(ret_data, idx); idx += 4;
                        frq2_filter_s = tF;

                        tF = BitConverter.ToSingle(ret_data, idx); idx += 4;
                        ripple_pass = tF;

                        tF = BitConverter.ToSingle(ret_data, idx); idx += 4;
                        ripple_stop = tF;
                    }
                    else if (design_info == FIRFilterDesign.Eigen)
                    {
                        // Eigen layout: byte 15 is skipped, then a float stop frequency at 16,
                        // alpha at 20, and an int length at 24 that is stored even when it is not
                        // positive.
                        idx += 1;

                        tF = BitConverter.ToSingle(ret_data, idx); idx += 4;
                        frq1_filter_s = tF;

                        tF = BitConverter.ToSingle(ret_data, idx); idx += 4;
                        eigen_alpha = tF;

                        tmp = BitConverter.ToInt32(ret_data, idx); idx += 4;
                        len_accurate = tmp;
                    }
                }

                if ((param_in != null) && (io == 0))
                {
                    // Custom decimation is reset to _1 on this path; the received factor goes to
                    // system.decf instead.
                    param_in.custom.original_decf = FIRFilterDec._1;
                    param_in.custom.decf = FIRFilterDec._1;
                    param_in.bUseCustom = isC1;
                    // The name is replaced only when its first two characters are nonzero, so an
                    // empty or one-character name keeps the previous one. Trim removes the
                    // trailing NULs left by the zero fill.
                    if (s[0] != 0 && s[1] != 0)
                    {
                        param_in.custom.filter_name = new string(s);
                        param_in.custom.filter_name = param_in.custom.filter_name.Trim('\0');
                        if (param_in.custom.filter_name.Length > CommonDef.DSPNAME_MAXLEN)
                        {
                            param_in.custom.filter_name = param_in.custom.filter_name.Substring(0, CommonDef.DSPNAME_MAXLEN);
                        }
                    }
                    param_in.system.decf = dec_info;
                    param_in.system.freq1 = freq1_idx;
                    param_in.system.freq2 = freq2_idx;
                    param_in.system.len = len_info;
                    param_in.system.len_accurate = len_accurate;
                    param_in.system.shape = shape_info;
                    param_in.system.win_type = win_info;

                    param_in.system.method = design_info;
                    param_in.system.pm_type = pm_info;
                    param_in.system.slope_fixed = fix_slope;
                    param_in.system.tBand = tBand;
                    param_in.system.ripple_pass = ripple_pass;
                    param_in.system.ripple_stop = ripple_stop;
                    param_in.system.ripple_fixed = ripple_fixed;
                    // Stop edges are the received frequencies widened by 1 and clamped to the stop
                    // values. With the defaults 0 and 192000, freq1 1000 and freq2 5000 give 999
                    // and 5001. An IFIR lower stop of 800 still gives max(800, 999) = 999.
                    param_in.system.freq1_stop = Math.Max(frq1_filter_s, freq1_idx - 1);
                    param_in.system.freq2_stop = Math.Min(frq2_filter_s, freq2_idx + 1);
                    param_in.system.eigen_alpha = eigen_alpha;

                    // The Windowing design is run at SR only after every system field above is
                    // set.
                    if (design_info == FIRFilterDesign.Windowing)
                    {
                        Utility.DesignFIRFilter(param_in, SR);
                    }
                }

                // The output side mirrors the input side field for field when the direction bit is
                // clear.
                if ((param_out != null) && (io == 1))
                {
                    param_out.custom.original_decf = FIRFilterDec._1;
                    param_out.custom.decf = FIRFilterDec._1;
                    param_out.bUseCustom = isC1;
                    if (s[0] != 0 && s[1] != 0)
                    {
                        param_out.custom.filter_name = new string(s);
                        param_out.custom.filter_name = param_out.custom.filter_name.Trim('\0');
                        if (param_out.custom.filter_name.Length > CommonDef.DSPNAME_MAXLEN)
                        {
                            param_out.custom.filter_name = param_out.custom.filter_name.Substring(0, CommonDef.DSPNAME_MAXLEN);
                        }
                    }
                    param_out.system.decf = dec_info;
                    param_out.system.freq1 = freq1_idx;
                    param_out.system.freq2 = freq2_idx;
                    param_out.system.len = len_info;
                    param_out.system.len_accurate = len_accurate;
                    param_out.system.shape = shape_info;
                    param_out.system.win_type = win_info;

                    param_out.system.method = design_info;
                    param_out.system.pm_type = pm_info;
                    param_out.system.slope_fixed = fix_slope;
                    param_out.system.tBand = tBand;
                    param_out.system.ripple_pass = ripple_pass;
                    param_out.system.ripple_stop = ripple_stop;
                    param_out.system.ripple_fixed = ripple_fixed;
                    param_out.system.freq1_stop = Math.Max(frq1_filter_s, freq1_idx - 1);
                    param_out.system.freq2_stop = Math.Min(frq2_filter_s, freq2_idx + 1);
                    param_out.system.eigen_alpha = eigen_alpha;

                    if (design_info == FIRFilterDesign.Windowing)
                    {
                        Utility.DesignFIRFilter(param_out, SR);
                    }
                }
            }
        // Parameters may already be written even when this returns DSPINVALIDDATA for a bad field.
        RET:
            if (has_invalid)
            {
                err = ErrorLog.DSPINVALIDDATA;
            }

            return err;
        }

        /// <summary>
        /// Decodes an EQ reply into param_in or param_out. A custom-EQ opcode returns
        /// GETPARAMS_ISEQCUSTOM instead of being parsed here. PERCEPTBLOCKwFIR firmware selects
        /// between two header layouts, and the band data follows at offsets relative to dat_pos.
        /// </summary>
        public static ErrorLog Parse_GetEQParams(UInt32 rev, int exp_lv, int ch, int SR, 
            byte[] ret_data, int len, 
            ref EQChannelParams param_in, ref EQChannelParams param_out, ref bool bBypass)
        {
            ErrorLog err = ErrorLog.SUCCESS;
            bool has_invalid = false;
            int io = 1;
            if ((ret_data[0]) == DevOpcode.IOMOD_ACK_EQCUSTOM)
            {
                err = ErrorLog.GETPARAMS_ISEQCUSTOM;
            }
            else if ((ret_data[0]) != DevOpcode.IOMOD_ACK_EQ)
            {
                err = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {
                // dat_pos is 13 for newer firmware and 3 for older firmware; every band offset
                // below is added to it.
                int dat_pos = 13;
                if (rev < CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR))
                {
                    dat_pos = 3;
                    if (ret_data[1] != ch)
                    {
                        err = ErrorLog.GETPARAMS_CHMISMATCH; goto RET;
                    }

                    if (((ret_data[2] >> 7) & 1) == 1) io = 0;
                    bBypass = ((ret_data[2] & 1) == 1) ? false : true;
                }
                else
                {
                    // Newer header: the channel is an Int16 at byte 7 and the level at byte 9 must
                    // equal exp_lv. Bypass is bit 3 of byte 13, the same byte whose low three bits
                    // give the EQ type, and direction is bit 7 of byte 10.
                    if ((int)(BitConverter.ToInt16(ret_data, 7)) != ch)
                    {
                        err = ErrorLog.GETPARAMS_CHMISMATCH; goto RET;
                    }

                    if ((int)(ret_data[9]) != exp_lv)
                    {
                        err = ErrorLog.GETPARAMS_LVMISMATCH; goto RET;
                    }

                    bBypass = ((ret_data[13] >> 3) & 1) == 1 ? false : true;
                    if (((ret_data[10] >> 7) & 1) == 1) io = 0;
                }

                EQType type_curr_eq = (EQType)(-1);
                // The low three bits select the type for values 0 to 3. Values 4 to 7 give -1 and
                // mark the reply invalid; no type branch below matches -1, so only the speaker
                // fields are read.
                int type = ret_data[dat_pos] & 7;
                switch (type)
                {
                    case 0: type_curr_eq = EQType.GEQ30; break;
                    case 1: type_curr_eq = EQType.PEQ5p2; break;
                    case 2: type_curr_eq = EQType.PEQ10; break;
                    case 3: type_curr_eq = EQType.PhEQ; break;
                    default: type_curr_eq = (EQType)(-1); has_invalid = true; break;
                }
                if ((int)type_curr_eq >= (int)EQType.EnumLast)
                {
                    type_curr_eq = (EQType)(-1);
                    OutDebugInvalidData(DevOpcode.IOMOD_GET_EQ);
                    has_invalid = true;
                }

                // A fresh object is built for SR and the type and filled, then copied into the
                // chosen side. Fields that no branch sets keep the constructor's values.
                EQChannelParams param = new EQChannelParams(SR, type_curr_eq);
                float fval;
                //ret_data[dat_pos + 5 to 34]
                //cut filter type, 30 max

                if (param.curr_eq == EQType.GEQ30)
                {
                    for (int i = 0; i < CommonDef.NUMBAND_GEQ30; i++)
                    {
                        // Gains arrive as linear ratios at dat_pos+35 with a 4-byte stride and are
                        // stored as 20·log10(ratio): 2.0 gives about 6.02 dB and 1.0 gives 0. A
                        // ratio of 0 gives negative infinity and a negative ratio gives NaN; both
                        // then pass through CheckFloatData.
                        fval = BitConverter.ToSingle(ret_data, dat_pos + 35 + i * 4);
                        param.geq30[i].gain = (float)(20.0 * Math.Log10((double)fval));
                    }
                    for (int i = 0; i < CommonDef.NUMBAND_GEQ30; i++)
                    {
                        has_invalid |= CheckFloatData(ref param.geq30[i].gain, 0f, DevOpcode.IOMOD_GET_EQ);
                    }
                }
                else if (param.curr_eq == EQType.PEQ5p2)
                {
                    //Enable
                    for (int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
                    {
                        // Bit i of byte dat_pos+1 enables band i, and the low six bits of
                        // dat_pos+5+i give its type. Three float arrays at 35, 155 and 275 hold
                        // level, Q and frequency; 120 bytes apart leaves room for 30 bands.
                        param.peq5[i].enable = (((ret_data[dat_pos + 1] >> i) & 1) == 1) ? true : false;
                        param.peq5[i].type = (EQFilterType)(ret_data[dat_pos + 5 + i] & 0x3F);//6bits
                            fval = BitConverter.ToSingle(ret_data, dat_pos + 35 + i * 4);
                            // For the Chebyshev low- and high-pass types and Notch, the level
                            // float is a ripple in dB; for all other types it is a gain. The field
                            // that is not chosen keeps the constructor's value.
                            if (param.peq5[i].type == EQFilterType.LowPass_Cheb1_6dB || param.peq5[i].type == EQFilterType.LowPass_Cheb1_12dB
                                || param.peq5[i].type == EQFilterType.HighPass_Cheb1_6dB || param.peq5[i].type == EQFilterType.HighPass_Cheb1_12dB
                                || param.peq5[i].type == EQFilterType.Notch)
                            {
                                param.peq5[i].ripple = (float)(20.0 * Math.Log10((double)fval));
                            }
                            else
                            {
                                param.peq5[i].gain = (float)(20.0 * Math.Log10((double)fval));
                            }

                            fval = BitConverter.ToSingle(ret_data, dat_pos + 155 + i * 4);
                            param.peq5[i].Q = fval;

                            fval = BitConverter.ToSingle(ret_data, dat_pos + 275 + i * 4);
                            param.peq5[i].freq = fval;
                    }

                    for (int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
                    {
                        // A type at or past LastEnum becomes LowPass_Buttw_12dB and marks the
                        // reply invalid. All four floats are checked, including the one that was
                        // not read.
                        if ((int)param.peq5[i].type >= (int)EQFilterType.LastEnum)
                        {
                            param.peq5[i].type = EQFilterType.LowPass_Buttw_12dB;
                            OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                            has_invalid = true;
                        }

                        has_invalid |= CheckFloatData(ref param.peq5[i].gain, 0f, DevOpcode.IOMOD_GET_EQ);
                        has_invalid |= CheckFloatData(ref param.peq5[i].Q, 0f, DevOpcode.IOMOD_GET_EQ);
                        has_invalid |= CheckFloatData(ref param.peq5[i].freq, 0f, DevOpcode.IOMOD_GET_EQ);
                        has_invalid |= CheckFloatData(ref param.peq5[i].ripple, 0f, DevOpcode.IOMOD_GET_EQ);
                    }
                }
                else if (param.curr_eq == EQType.PEQ10)
                {
                    for (int i = 0; i < CommonDef.NUMBAND_PEQ10; i++)
                    {
                        // Enable bits span two bytes: bands 0-7 use dat_pos+1, and band 8 onward
                        // use dat_pos+2 shifted by i - 8.
                        if (i < 8)
                        {
                            param.peq10[i].enable = (((ret_data[dat_pos + 1] >> i) & 1) == 1) ? true : false;
                        }
                        else
                        {
                            param.peq10[i].enable = (((ret_data[dat_pos + 2] >> (i - 8)) & 1) == 1) ? true : false;
                        }
                        param.peq10[i].type = (EQFilterType)(ret_data[dat_pos + 5 + i] & 0x3F);//6bits
                            fval = BitConverter.ToSingle(ret_data, dat_pos + 35 + i * 4);
                            if (param.peq10[i].type == EQFilterType.LowPass_Cheb1_6dB || param.peq10[i].type == EQFilterType.LowPass_Cheb1_12dB
                                || param.peq10[i].type == EQFilterType.HighPass_Cheb1_6dB || param.peq10[i].type == EQFilterType.HighPass_Cheb1_12dB
                                || param.peq10[i].type == EQFilterType.Notch)
                            {
                                param.peq10[i].ripple = (float)(20.0 * Math.Log10((double)fval));
                            }
                            else
                            {
                                param.peq10[i].gain = (float)(20.0 * Math.Log10((double)fval));
                            }

                            fval = BitConverter.ToSingle(ret_data, dat_pos + 155 + i * 4);
                            param.peq10[i].Q = fval;

                            fval = BitConverter.ToSingle(ret_data, dat_pos + 275 + i * 4);
                            param.peq10[i].freq = fval;
                    }

                    for (int i = 0; i < CommonDef.NUMBAND_PEQ10; i++)
                    {
                        if ((int)param.peq10[i].type >= (int)EQFilterType.LastEnum)
                        {
                            param.peq10[i].type = EQFilterType.LowPass_Buttw_12dB;
                            OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                            has_invalid = true;
                        }

                        has_invalid |= CheckFloatData(ref param.peq10[i].gain, 0f, DevOpcode.IOMOD_GET_EQ);
                        has_invalid |= CheckFloatData(ref param.peq10[i].Q, 0f, DevOpcode.IOMOD_GET_EQ);
                        has_invalid |= CheckFloatData(ref param.peq10[i].freq, 0f, DevOpcode.IOMOD_GET_EQ);
                        has_invalid |= CheckFloatData(ref param.peq10[i].ripple, 0f, DevOpcode.IOMOD_GET_EQ);
                    }
                }
                else if (param.curr_eq == EQType.PhEQ)
                {
                    //Enable
                    for (int i = 0; i < CommonDef.NUMBAND_PhEQ; i++)
                    {
                        param.pheq[i].enable = (((ret_data[dat_pos + 1] >> i) & 1) == 1) ? true : false;
                        param.pheq[i].type = (EQFilterType)(ret_data[dat_pos + 5 + i] & 0x3F);//6bits
                        fval = BitConverter.ToSingle(ret_data, dat_pos + 35 + i * 4);
                        // For this type, the first float array holds an angle, stored as received
                        // with no dB conversion.
                        param.pheq[i].angle = fval;
                        fval = BitConverter.ToSingle(ret_data, dat_pos + 155 + i * 4);
                        param.pheq[i].Q = fval;
                        fval = BitConverter.ToSingle(ret_data, dat_pos + 275 + i * 4);
                        param.pheq[i].freq = fval;
                    }

                    for (int i = 0; i < CommonDef.NUMBAND_PhEQ; i++)
                    {
                        if ((int)param.pheq[i].type >= (int)EQFilterType.LastEnum)
                        {
                            param.pheq[i].type = EQFilterType.LowPass_Buttw_12dB;
                            OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                            has_invalid = true;
                        }

                        has_invalid |= CheckFloatData(ref param.pheq[i].angle, 0f, DevOpcode.IOMOD_GET_EQ);
                        has_invalid |= CheckFloatData(ref param.pheq[i].Q, 0f, DevOpcode.IOMOD_GET_EQ);
                        has_invalid |= CheckFloatData(ref param.pheq[i].freq, 0f, DevOpcode.IOMOD_GET_EQ);
                    }
                }
                // Speaker frequency and Q at dat_pos+395 and +399 are read for every type. Only
                // NaN is replaced (with 50 and 2); infinities pass through.
                fval = BitConverter.ToSingle(ret_data, dat_pos + 395);
                if (float.IsNaN(fval)) fval = 50.0f;
                param.speaker_freq = fval;
                fval = BitConverter.ToSingle(ret_data, dat_pos + 399);
                if (float.IsNaN(fval)) fval = 2.0f;
                param.speaker_q = fval;

                if ((param_in != null) && (io == 0))
                {
                    // curr_eq is set, then Copy pulls the decoded fields for the same type and SR.
                    param_in.curr_eq = type_curr_eq;
                    param_in.Copy(param, SR, type_curr_eq);
                }

                if ((param_out != null) && (io == 1))
                {
                    param_out.curr_eq = type_curr_eq;
                    param_out.Copy(param, SR, type_curr_eq);
                }
            }
        // The channel and level mismatch gotos land here with has_invalid still false, so their
        // specific codes are returned unchanged.
        RET:
            if (has_invalid)
            {
                err = ErrorLog.DSPINVALIDDATA;
            }

            return err;
        }
    }
}
