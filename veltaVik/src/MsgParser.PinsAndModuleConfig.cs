    /*
     * Decodes reply frames from the device's DSP into caller-owned objects: audio data info,
     * amplifier list, board gain, input and output pins, input and output module routing, groups
     * and Bluetooth settings. Each parser checks the opcode in byte 0 and, for secondary replies,
     * the sub-command in byte 1. On a mismatch it returns DSPNOTSUPPORTED before writing anything.
     * Past that check, fields come from fixed byte offsets, single bits or small bit fields. Many
     * are read only once the firmware revision reaches a threshold from CommonDef.GetFWRevChange.
     * Otherwise those targets keep their old values or get a fixed default.
     */
    #region Using Directives

    using System;
    using System.Linq;

    using CommonDefLibrary;
    using Shared;

    #endregion

    namespace veltaVik
    {
        /// <summary>
        /// 파서 모듈
        /// </summary>
        public partial class MsgParser
        {
            /// <summary>
            /// Fills info, the three alignment flags and, when src is given, source dynamics from
            /// an audio-data reply. Byte 1 packs the sample rate and the frame size. Byte 2 is a
            /// flag byte: bit 1 limiter, bit 2 FIR, bit 3 hardware limiter, bit 5 standby, bit 6
            /// front mic, bit 7 bSRDante. Later revisions add float blocks at offsets 3, 15 and 28
            /// and flags in byte 27, each read only when rev reaches its threshold.
            /// </summary>
            static public ErrorLog Parse_GetAudioDataInfo(uint rev, byte[] ret_data, int len, AudioDataSettings info,
                                        ref bool bFIRAlign,
                                        ref bool bLimAlign,
                                        ref bool bLimHWAlign,
                                        SourceGeneralSettings src)
            {
                ErrorLog ret = ErrorLog.SUCCESS;

                // MISC_RCVD_ACKDATAINVALID is tested first, so the device's own refusal is
                // reported as DSPINVALIDDATA rather than as an unsupported reply.
                if (ret_data[0] == DevOpcode.MISC_RCVD_ACKDATAINVALID)
                {
                    ret = ErrorLog.DSPINVALIDDATA;
                    return ret;
                }
                else if (ret_data[0] != DevOpcode.DEVINFO_ACK_AUDIODATA)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                // The sample rate is the three-bit field in bits 0-2 of byte 1, giving enum values
                // 0-7.
                info.SampleRate = (SampleRateEnum)(ret_data[1] & 0x07);
                bFIRAlign = ((ret_data[2] >> 2) & 0x01) == 0x01;
                bLimAlign = ((ret_data[2] >> 1) & 0x01) == 0x01;
                bLimHWAlign = ((ret_data[2] >> 3) & 0x01) == 0x01;
                // The frame size takes bits 3-7 of byte 1. For example, byte 1 = 0x2B gives sample
                // rate 3 and frame size 5.
                info.FrameSize = (FrameSizeEnum)((ret_data[1] >> 3) & 0x1F);

                if (rev >= CommonDef.GetFWRevChange(RevChange.SOURCESnMORE))
                {
                    if (src != null)
                    {
                        // Three floats sit at 3, 7 and 11. Attack and release are scaled by 1000,
                        // so 0.02 becomes 20. The threshold is a linear level converted with
                        // 20*log10, and the 1e-10 term puts a zero level at -200 instead of
                        // negative infinity.
                        float fdata = BitConverter.ToSingle(ret_data, 3);
                        src.attack = fdata * 1000d; // to msec.

                        fdata = BitConverter.ToSingle(ret_data, 7);
                        src.release = fdata * 1000d; // to msec.

                        fdata = BitConverter.ToSingle(ret_data, 11);
                        src.threshold = 20 * Math.Log10(fdata + 0.0000000001);
                    }
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.MICFRONTREAR))
                {
                    // Bits 6 and 7 of byte 2 are read only from MICFRONTREAR on. On older firmware
                    // these fields keep whatever the caller had.
                    info.bMicFront = ((ret_data[2] >> 6) & 0x01) == 0x01;
                    info.bSRDante = ((ret_data[2] >> 7) & 0x01) == 0x01;
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.STANDBY_PARAMS))
                {
                    // Standby block: the enable flag is bit 5 of byte 2, then three floats follow
                    // at 15, 19 and 23. Times are stored as received, and the threshold is
                    // converted to dB like the source threshold.
                    info.standby.bEnable = ((ret_data[2] >> 5) & 0x01) == 0x01;

                    float fdata = BitConverter.ToSingle(ret_data, 15);
                    info.standby.tostandby_time = fdata;
                    fdata = BitConverter.ToSingle(ret_data, 19);
                    info.standby.wakeup_time = fdata;
                    fdata = BitConverter.ToSingle(ret_data, 23);
                    info.standby.threshold = 20 * Math.Log10(fdata + 0.0000000001);
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.AMPLISTANDBY))
                {
                    // Amplifier standby has the same shape as the standby block. Its enable flag
                    // is bit 1 of byte 27 and its floats sit at 28, 32 and 36.
                    info.amplistandby.bEnable = ((ret_data[27] >> 1) & 0x01) == 0x01;

                    float fdata = BitConverter.ToSingle(ret_data, 28);
                    info.amplistandby.tostandby_time = fdata;
                    fdata = BitConverter.ToSingle(ret_data, 32);
                    info.amplistandby.wakeup_time = fdata;
                    fdata = BitConverter.ToSingle(ret_data, 36);
                    info.amplistandby.threshold = 20 * Math.Log10(fdata + 0.0000000001);
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.LOGDEVICEEVENT))
                {
                    // Bit 7 of byte 27 is inverted: a set bit means wake-up is not available.
                    info.standby.wakeup_available = ((ret_data[27] >> 7) & 0x01) == 0x1 ? false : true;
                }
                else
                {
                    info.standby.wakeup_available = true; // default enable.
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.WAKEUP_THRE))
                {
                    // The raw byte is copied without scaling.
                    info.standby.wakeup_thre = ret_data[40];
                }

                return ret;
            }


            /// <summary>
            /// Copies the 49-entry available-amplifier code list, stored as 2-byte values in bytes
            /// 1-98, into ampli.list, then decodes two flags from byte 99. ampli.list must hold at
            /// least 49 entries, or Array.Clear throws.
            /// </summary>
            static public ErrorLog Parse_GetAmplifierListInfo(byte[] ret_data, int len, AvailableAmpliList ampli)
            {
                ErrorLog ret = ErrorLog.SUCCESS;

                if (ret_data[0] != DevOpcode.AMPLI_ACK_AVAILABLE)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                Array.Clear(ampli.list, 0, 49);
                for (int i = 0; i < 49; i++)
                {
                    ushort usData = BitConverter.ToUInt16(ret_data, 1 + i * 2);
                    ampli.list[i] = usData;
                }

                // Bit 0 is inverted: set means the list is not empty. Bit 1 set marks the list as
                // fixed.
                ampli.bEmptyAmpli = ((ret_data[99] & 0x01) == 0x01) ? false : true;
                ampli.bFixedAmpli = ((ret_data[99] >> 1) & 0x01) == 0x01;

                return ret;
            }

            /// <summary>
            /// Decodes the board master gain and mute from a secondary reply. Byte 0 must be the
            /// generic acknowledge and byte 1 the board-gain sub-command.
            /// </summary>
            static public ErrorLog Parse_GetDeviceMasterGain(byte[] ret_data, int len, ref float gain, ref bool bMute)
            {
                ErrorLog ret = ErrorLog.SUCCESS;

                if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                if (ret_data[1] != DevOpcode.DEVICE_ACK_BOARDGAIN)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                // Byte 2 is an offset code in half steps: 192 maps to 0, 180 to -6 and 255 to
                // 31.5. The reachable range is therefore -96 to 31.5.
                gain = (ret_data[2] - 192) / 2.0f;
                bMute = (ret_data[3] & 0x01) == 0x01;

                return ret;
            }

            /// <summary>
            /// Older input-pin reply layout: flags in bytes 1 and 2, label from byte 3, gain floats
            /// at 15 and 19, a source byte at 23 and the zone side at 24. It fills the same fields
            /// as Parse_GetPinInputDataFromDSP, whose flags, label and floats sit twelve bytes
            /// further on. Here solo, balanced, source index and side depend on rev.
            /// </summary>
            static public ErrorLog Parse_GetPinInputDataFromDSP_deprecated(uint rev, byte[] ret_data, int len, ref PinInInfo pinin, ref ADCChannelParams params_adc, ref PreMicChannelParams params_premic)
            {
                ErrorLog ret = ErrorLog.SUCCESS;

                if (ret_data[0] != DevOpcode.PININ_ACK_DATA)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                // Byte 1: bit 0 enable, bit 1 mute, bit 2 solo, bit 5 line boost. Byte 2: bit 0
                // phantom, bit 1 bPhReduction, bit 2 bSPDIFtoslink, bit 3 balanced.
                pinin.enable = ((ret_data[1] & 0x01) == 1) ? true : false;
                pinin.mute = ((ret_data[1] >> 1) & 0x01) == 1;
                pinin.codec.bLineBoost = ((ret_data[1] >> 5) & 0x01) == 1;

                if (rev >= CommonDef.GetFWRevChange(RevChange.CHANNELSOLO_ONDSP))
                {
                    pinin.solo = ((ret_data[1] >> 2) & 0x01) == 1;
                }

                pinin.codec.bPhantom = (ret_data[2] & 0x01) == 1;
                pinin.codec.bPhReduction = ((ret_data[2] >> 1) & 0x01) == 1;
                pinin.codec.bSPDIFtoslink = ((ret_data[2] >> 2) & 0x01) == 1;

                if (rev >= CommonDef.GetFWRevChange(RevChange.CODEC_BALUNBAL))
                {
                    pinin.codec.bBalanced = ((ret_data[2] >> 3) & 0x01) == 1;
                }

                // Label bytes are widened one-to-one into chars, and copying stops at the first
                // zero byte. The zero-filled buffer is one longer than DSPNAME_MAXLEN, so
                // Trim('\0') drops the unused tail and a full-length name still converts.
                char[] ch = new char[CommonDef.DSPNAME_MAXLEN + 1];
                for (int i = 0; i < CommonDef.DSPNAME_MAXLEN; i++)
                {
                    ch[i] = (char)ret_data[3 + i];
                    if (ch[i] == 0)
                        break;
                }
                pinin.label = new string(ch);
                pinin.label = pinin.label.Trim('\0');

                float fdata = BitConverter.ToSingle(ret_data, 15);
                // When params_adc has gain.UMsec equal to 1, the float is already the display
                // value. Otherwise, including when params_adc is null, it is a linear factor
                // converted with 20*log10. So 2.0 becomes about 6.02 and 0 becomes negative
                // infinity before the CheckDoubleData pass below.
                if ((params_adc != null) && (params_adc.gain.UMsec == 1))
                {
                    pinin.codec.gain = fdata;
                }
                else
                {
                    pinin.codec.gain = 20 * Math.Log10((double)fdata);
                }

                fdata = BitConverter.ToSingle(ret_data, 19);
                // Phantom gain takes its unit switch from params_premic when one is given. It
                // falls back to the ADC's phgain_deprecated setting only when params_premic is
                // null.
                if (params_premic == null)
                {
                    if ((params_adc != null) && (params_adc.phgain_deprecated.UMsec == 1))
                    {
                        pinin.codec.phGain = fdata;
                    }
                    else
                    {
                        pinin.codec.phGain = 20 * Math.Log10((double)fdata);
                    }
                }
                else
                {
                    if (params_premic.phgain.UMsec == 1)
                    {
                        pinin.codec.phGain = fdata;
                    }
                    else
                    {
                        pinin.codec.phGain = 20 * Math.Log10((double)fdata);
                    }
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.SOURCESnMORE))
                {
                    // 63 in byte 23 is the no-source marker and becomes -1, the same value
                    // firmware before SOURCESnMORE always gets.
                    if (ret_data[23] == 63)
                    {
                        pinin.source_idx = -1;
                    }
                    else
                    {
                        pinin.source_idx = ret_data[23];
                    }
                }
                else
                {
                    pinin.source_idx = -1;
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                {
                    // The zone side is the low six bits of byte 24; older firmware always reports
                    // FrontMono.
                    pinin.source_side = (ZoneSideType)(ret_data[24] & 0x3f); // 0x3f.
                }
                else
                {
                    pinin.source_side = ZoneSideType.FrontMono;
                }

                // Bits outside the known flags (mask 0xD8 on byte 1, upper nibble of byte 2) go to
                // OutDebugInvalidData. The parsed values are kept and the result stays SUCCESS.
                if ((ret_data[1] & 0xD8) != 0) // b7,b6 are removed. (180406).
                {
                    OutDebugInvalidData(DevOpcode.PININ_GET_DATA);
                }
                if ((ret_data[2] & 0xf0) != 0)
                {
                    OutDebugInvalidData(DevOpcode.PININ_GET_DATA);
                }

                // Both gains pass through CheckDoubleData with 0 as the second argument. Its
                // return value is not used here, so the result stays SUCCESS.
                CheckDoubleData(ref pinin.codec.gain, 0, DevOpcode.PININ_GET_DATA);
                CheckDoubleData(ref pinin.codec.phGain, 0, DevOpcode.PININ_GET_DATA);

                return ret;
            }

            /// <summary>
            /// Current input-pin reply layout, with no revision checks: flags at bytes 13 and 14,
            /// label from 15, gain floats at 27 and 31, zone side at 36 and a 2-byte source index
            /// at 37. fw_type only affects how the zone side is mapped.
            /// </summary>
            static public ErrorLog Parse_GetPinInputDataFromDSP(FWType fw_type, byte[] ret_data, int len, ref PinInInfo pinin, ref ADCChannelParams params_adc, ref PreMicChannelParams params_premic)
            {
                ErrorLog ret = ErrorLog.SUCCESS;

                if (ret_data[0] != DevOpcode.PININ_ACK_DATA)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                pinin.enable = ((ret_data[13] & 0x01) == 1) ? true : false;
                pinin.mute = ((ret_data[13] >> 1) & 0x01) == 1;
                pinin.codec.bLineBoost = ((ret_data[13] >> 5) & 0x01) == 1;
                pinin.solo = ((ret_data[13] >> 2) & 0x01) == 1;

                pinin.codec.bPhantom = (ret_data[14] & 0x01) == 1;
                pinin.codec.bPhReduction = ((ret_data[14] >> 1) & 0x01) == 1;
                pinin.codec.bSPDIFtoslink = ((ret_data[14] >> 2) & 0x01) == 1;
                pinin.codec.bBalanced = ((ret_data[14] >> 3) & 0x01) == 1;

                char[] ch = new char[CommonDef.DSPNAME_MAXLEN + 1];
                for (int i = 0; i < CommonDef.DSPNAME_MAXLEN; i++)
                {
                    ch[i] = (char)ret_data[15 + i];
                    if (ch[i] == 0)
                        break;
                }
                pinin.label = new string(ch);
                pinin.label = pinin.label.Trim('\0');

                float fdata = BitConverter.ToSingle(ret_data, 27);
                if ((params_adc != null) && (params_adc.gain.UMsec == 1))
                {
                    pinin.codec.gain = fdata;
                }
                else
                {
                    pinin.codec.gain = 20 * Math.Log10((double)fdata);
                }

                fdata = BitConverter.ToSingle(ret_data, 31);
                if (params_premic == null)
                {
                    if ((params_adc != null) && (params_adc.phgain_deprecated.UMsec == 1))
                    {
                        pinin.codec.phGain = fdata;
                    }
                    else
                    {
                        pinin.codec.phGain = 20 * Math.Log10((double)fdata);
                    }
                }
                else
                {
                    if (params_premic.phgain.UMsec == 1)
                    {
                        pinin.codec.phGain = fdata;
                    }
                    else
                    {
                        pinin.codec.phGain = 20 * Math.Log10((double)fdata);
                    }
                }

                // After masking to 0-63, sides 0x10-0x1F move up by 0x40 unless the firmware is
                // ch16usb, so 0x12 becomes 0x52. Other values pass through unchanged.
                pinin.source_side = (ZoneSideType)(ret_data[36] & 0x3f); // 0x3f.
                if (((int)pinin.source_side & 0xF0) == 0x10 && fw_type != FWType.ch16usb)
                {
                    pinin.source_side = (ZoneSideType)((int)pinin.source_side + 0x40);
                }

                ushort iSrcIdx = BitConverter.ToUInt16(ret_data, 37);
                // 0xFFFF marks no source and becomes -1; any other value is kept, so indexes up to
                // 65534 are possible.
                pinin.source_idx = (iSrcIdx != 0xFFFF) ? iSrcIdx : -1;

                if ((ret_data[13] & 0xD8) != 0) // b7,b6 are removed. (180406).
                {
                    OutDebugInvalidData(DevOpcode.PININ_GET_DATA);
                }
                if ((ret_data[14] & 0xf0) != 0)
                {
                    OutDebugInvalidData(DevOpcode.PININ_GET_DATA);
                }

                CheckDoubleData(ref pinin.codec.gain, 0, DevOpcode.PININ_GET_DATA);
                CheckDoubleData(ref pinin.codec.phGain, 0, DevOpcode.PININ_GET_DATA);

                return ret;
            }

            /// <summary>
            /// Decodes an output-pin reply into pinout and its amplifier settings. b13 is the
            /// offset of the first flag byte: 13 for HLMSG firmware and 1 before it. The label and
            /// limiter floats follow at fixed distances from b13. Outmod and the pass-through index
            /// each have three encodings chosen by rev. Fields the firmware lacks get fixed
            /// defaults or keep their incoming values.
            /// </summary>
            static public ErrorLog Parse_GetPinOutputDataFromDSP(uint rev, int ch, byte[] ret_data, int len, ref PinOutInfo pinout, ref PinAmpliConfig ampliinfo)
            {
                ErrorLog ret = ErrorLog.SUCCESS;

                if (ret_data[0] == DevOpcode.MISC_RCVD_ACKDATAINVALID)
                {
                    ret = ErrorLog.DSPINVALIDDATA;
                    return ret;
                }
                else if (ret_data[0] != DevOpcode.PINOUT_ACK_DATA)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                int b13 = 13;
                if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
                {
                    b13 = 1;
                }

                // Flag byte bits: 1 mute, 2 solo, 3 amplifier enable (from _16CHANNEL), 4 enable,
                // 5 power mute, 6 limiter, 7 power down. The next byte holds balanced in bit 6.
                pinout.enable = ((ret_data[b13] >> 4) & 0x01) == 1;  // (ret_data[1+12] >> 4) & 0x01
                ampliinfo.powermute = ((ret_data[b13] >> 5) & 0x01) == 1;
                pinout.ampl.bLimiterEnable = ((ret_data[b13] >> 6) & 0x01) == 1;
                ampliinfo.powerdown = ((ret_data[b13] >> 7) & 0x01) == 1;

                if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                {
                    // Before _16CHANNEL the amplifier enable bit is bit 3 of byte 2 instead of the
                    // flag byte.
                    ampliinfo.enable = ((ret_data[2] >> 3) & 0x01) == 1;
                }
                else
                {
                    ampliinfo.enable = ((ret_data[b13] >> 3) & 0x01) == 1;
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.CODEC_BALUNBAL))
                {
                    pinout.codec.bBalanced = ((ret_data[b13 + 1] >> 6) & 0x01) == 1;
                }

                if (rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                {
                    // Before MATRIX_MOD the output module is the channel itself. The middle
                    // revision range uses six bits of byte 2, with 63 as none. HLMSG firmware
                    // sends a signed 16-bit index at 47.
                    pinout.outmod = ch;
                }
                else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
                {
                    pinout.outmod = ret_data[2] & 0x3F;
                    if (pinout.outmod == 63) // 63.
                    {
                        pinout.outmod = -1;
                    }
                }
                else
                {
                    pinout.outmod = BitConverter.ToInt16(ret_data, 47);
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                {
                    pinout.mute = ((ret_data[b13] >> 1) & 0x01) == 1;
                    pinout.solo = ((ret_data[b13] >> 2) & 0x01) == 1;
                }
                else
                {
                    pinout.mute = false;
                    pinout.solo = false;
                }

                char[] label = new char[CommonDef.DSPNAME_MAXLEN + 1];
                for (int i = 0; i < CommonDef.DSPNAME_MAXLEN; i++)
                {
                    // The label starts two bytes after b13: byte 15 in the current layout, byte 3
                    // in the old one.
                    label[i] = (char)ret_data[b13 + 1 + 1 + i];
                    if (label[i] == 0) break;
                }
                pinout.label = new string(label);
                pinout.label = pinout.label.Trim('\0');

                // Limiter floats follow at b13+14, +18 and +22: peak threshold, release and
                // lookahead. Lookahead is stored twice, in lookahead_time and in dsp_lookahead.
                float fdata = BitConverter.ToSingle(ret_data, b13 + 1 + 13);

                // data.
                pinout.ampl.limiter.thPeak = fdata;

                fdata = BitConverter.ToSingle(ret_data, b13 + 1 + 17);

                pinout.ampl.limiter.release_time = fdata;

                fdata = BitConverter.ToSingle(ret_data, b13 + 1 + 21);
                pinout.ampl.limiter.lookahead_time = fdata;
                pinout.ampl.limiter.dsp_lookahead = fdata;

                if (rev < CommonDef.GetFWRevChange(RevChange.MOVEGAINAMPLI))
                {
                    // Older firmware keeps the amplifier gain here as a linear float. With b13
                    // equal to 1, offset 27 is the same position the codec gain uses below.
                    fdata = BitConverter.ToSingle(ret_data, 1 + 26);
                    ampliinfo.gain = 20 * Math.Log10((double)fdata);
                }
                else
                {
                    if (rev >= CommonDef.GetFWRevChange(RevChange.CODECGAINOUT))  // Codec gain?.
                    {
                        fdata = BitConverter.ToSingle(ret_data, b13 + 1 + 25);
                        // The codec gain is a linear factor converted to dB, without the 1e-10
                        // term used by other conversions.
                        pinout.codec.gain = 20 * Math.Log10((double)fdata);
                    }
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.ATTACKTIME)) // Attack Time.
                {
                    fdata = BitConverter.ToSingle(ret_data, b13 + 1 + 29);
                    pinout.ampl.limiter.attack_time = fdata;
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.ADVLIMITER)) // RMS Limiter.
                {
                    // RMS and peak limiter bits are read from byte 14 whatever the value of b13.
                    pinout.ampl.limiter.bRMS = ((ret_data[14] >> 5) & 0x01) == 1;
                    pinout.ampl.limiter.bPeak = ((ret_data[14] >> 4) & 0x01) == 1;
                }

                if (rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                {
                    pinout.pt_index = -1;
                }
                else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
                {
                    // Middle layout: bit 1 of byte 41 says a pass-through exists, and bits 2-7
                    // give its index, with 63 as none. For example, 0x0E gives index 3. The RMS
                    // threshold float follows at 42.
                    byte data = ret_data[41];
                    if (((data >> 1) & 0x01) == 0x01)
                    {
                        pinout.pt_index = (data >> 2) & 0x3f;
                        if (pinout.pt_index == 63) // 63.
                        {
                            pinout.pt_index = -1;
                        }
                    }
                    else
                    {
                        pinout.pt_index = -1;
                    }

                    fdata = BitConverter.ToSingle(ret_data, 42);
                    pinout.ampl.limiter.thRMS = fdata;
                }
                else
                {
                    // HLMSG layout: bit 7 of byte 14 gates a signed 16-bit pass-through index at
                    // 49. The RMS threshold at 50 is read only from RMSTH_inHWLIM on.
                    if (((ret_data[14] >> 7) & 0x01) == 0x01)
                    {
                        int pti = BitConverter.ToInt16(ret_data, 49);
                        pinout.pt_index = pti; // pthru index.
                    }
                    else
                    {
                        pinout.pt_index = -1;
                    }

                    if (rev >= CommonDef.GetFWRevChange(RevChange.RMSTH_inHWLIM))
                    {
                        fdata = BitConverter.ToSingle(ret_data, 50);
                        pinout.ampl.limiter.thRMS = fdata;
                    }
                }

                CheckDoubleData(ref pinout.ampl.limiter.thPeak, 0, DevOpcode.PINOUT_GET_DATA);
                CheckDoubleData(ref pinout.ampl.limiter.release_time, 0, DevOpcode.PINOUT_GET_DATA);
                CheckDoubleData(ref pinout.ampl.limiter.lookahead_time, 0, DevOpcode.PINOUT_GET_DATA);

                if (rev >= CommonDef.GetFWRevChange(RevChange.ATTACKTIME)) // Attack Time.
                {
                    CheckDoubleData(ref pinout.ampl.limiter.attack_time, 0, DevOpcode.PINOUT_GET_DATA);
                }
                else
                {
                    // Firmware without a separate attack time reuses the lookahead time, after
                    // lookahead has passed its CheckDoubleData call.
                    pinout.ampl.limiter.attack_time = pinout.ampl.limiter.lookahead_time;
                }

                return ret;
            }

            /// <summary>
            /// Decodes one page of input-module routing. Page iPg covers channels from
            /// iPg*NUMCHDSP_MAX and stops early at the end of param. Per channel it sets mute from
            /// byte 2 and fills the channel's mixer inputs. From MIXOVER on, it also fills that
            /// channel's column in every crossover map.
            /// </summary>
            static public ErrorLog Parse_GetInModuleConfFromDSP(uint rev, int iPg, byte[] ret_data, int len, GenericModuleParam[] param, MixerMap[] mixermap, MixerMap[] xomap)
            {
                ErrorLog ret = ErrorLog.SUCCESS;

                if (ret_data[0] != DevOpcode.INMOD_ACK_CONF)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                for (int i = 0; i < CommonDef.NUMCHDSP_MAX; i++)
                {
                    // ii is the global channel, while bit positions use the page-local i. Every
                    // page therefore reads the same byte positions of its own reply.
                    int ii = i + (iPg) * CommonDef.NUMCHDSP_MAX;
                    if (ii >= param.Length) break;

                    param[ii].bMute = ((ret_data[2] >> (i)) & 0x1) == 0x01;
                    // chLen is the number of mixer inputs the firmware describes: 8 before
                    // _16CHANNEL, 16 before _32CHANNEL, else 32. It is also capped by the map's
                    // own length, and a null map gets none.
                    int chLen = 32;
                    if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                    {
                        chLen = 8;
                    }
                    else if (rev < CommonDef.GetFWRevChange(RevChange._32CHANNEL))
                    {
                        chLen = 16;
                    }
                    int iLen = (mixermap[ii] != null) ? Math.Min(chLen, mixermap[ii].input.Length) : 0;
                    for (int j = 0; j < iLen; j++)
                    {
                        // Inputs come in blocks of NUMCHDSP_MAX, with one byte per channel in each
                        // block. Input j of channel i is bit j%NUMCHDSP_MAX of byte 3 +
                        // (j/NUMCHDSP_MAX)*NUMCHDSP_MAX + i.
                        int block = j / CommonDef.NUMCHDSP_MAX;
                        int shft = j % CommonDef.NUMCHDSP_MAX;
                        if (mixermap[ii] != null)
                        {
                            mixermap[ii].input[j] = ((ret_data[3 + block * CommonDef.NUMCHDSP_MAX + i] >> (shft)) & 0x01) == 0x01;
                        }
                    }

                    if (rev >= CommonDef.GetFWRevChange(RevChange.MIXOVER))
                    {
                        // Crossover maps use the same block scheme from byte 35, indexed the other
                        // way round: bit j for channel i sets crossover j's input ii. Null
                        // crossover maps are skipped.
                        iLen = Math.Min(chLen, xomap.Length);
                        for (int j = 0; j < iLen; j++)
                        {
                            int block = j / CommonDef.NUMCHDSP_MAX;
                            int shft = j % CommonDef.NUMCHDSP_MAX;
                            if (xomap[j] != null)
                            {
                                xomap[j].input[ii] = ((ret_data[35 + block * CommonDef.NUMCHDSP_MAX + i] >> (shft)) & 0x01) == 0x01;
                            }
                        }
                    }
                }

                return ret;
            }


            /// <summary>
            /// Decodes one page of output-module configuration. Mute comes from byte 2. Solo comes
            /// from byte 19, only from CHANNELSOLO_ONDSP up to MATRIX_MOD and only when bSolo is
            /// given. Each channel also gets two crossover output indexes in tmp_XOoutmap, whose
            /// rows need at least two entries.
            /// </summary>
            static public ErrorLog Parse_GetOutModuleConfigFromDSP(uint rev, int iPg, byte[] ret_data, int len, GenericModuleParam[] param, bool[] bSolo, int[][] tmp_XOoutmap)
            {
                ErrorLog ret = ErrorLog.SUCCESS;

                if (ret_data[0] != DevOpcode.OUTMOD_ACK_CONF)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                for (int i = 0; i < CommonDef.NUMCHDSP_MAX; i++)
                {
                    int ii = iPg * CommonDef.NUMCHDSP_MAX + i;
                    if (ii >= param.Length) break;

                    bool bEnables = ((ret_data[1] >> (i)) & 0x1) == 0x01;
                    param[ii].bMute = ((ret_data[2] >> (i)) & 0x1) == 0x01;
                    if (bSolo != null && rev >= CommonDef.GetFWRevChange(RevChange.CHANNELSOLO_ONDSP)
                        && rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD)) // changed. (rev>= 3.12).
                    {
                        bSolo[ii] = ((ret_data[19] >> (i)) & 0x1) == 0x01;
                    }

                    bool bSync = true; // default sync L/R.

                    char xo_chk_value = (char)0x0F;
                    if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                    {
                        // Before _16CHANNEL both indexes share byte 3+i as two nibbles, with 15
                        // meaning none, so 0xF2 gives 2 and -1. Later each index has its own byte
                        // (3+i and 11+i) with six bits and 63 meaning none.
                        tmp_XOoutmap[ii][0] = ret_data[3 + i] & 0x0F;
                        tmp_XOoutmap[ii][1] = (ret_data[3 + i] >> 4) & 0x0F;
                        xo_chk_value = (char)0x0F;
                    }
                    else
                    {
                        tmp_XOoutmap[ii][0] = ret_data[3 + i] & 0x3F;
                        tmp_XOoutmap[ii][1] = ret_data[3 + 8 + i] & 0x3F;
                        xo_chk_value = (char)0x3F;
                    }

                    if (tmp_XOoutmap[ii][0] == xo_chk_value) // if xover is not avalilabe, xover idx == 15(63)
                    {
                        tmp_XOoutmap[ii][0] = -1;
                        bSync = false; // if list is empty, R is not sync with L.
                    }
                    if (tmp_XOoutmap[ii][1] == xo_chk_value)
                        tmp_XOoutmap[ii][1] = -1;
                }

                return ret;
            }


            /// <summary>
            /// Reads NUMDEVGROUP_MAX groups: one ID byte each from byte 1, with 255 mapped to -1,
            /// and fixed-width labels from byte 9 at DSPNAME_MAXLEN bytes per group. IDs and Labels
            /// must each hold NUMDEVGROUP_MAX entries.
            /// </summary>
            static public ErrorLog Parse_GetGroupList(byte[] ret_data, int len, int[] IDs, string[] Labels)
            {
                ErrorLog ret = ErrorLog.SUCCESS;

                if (ret_data[0] != DevOpcode.GROUP_ACK_DEVLIST)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                for (int i = 0; i < CommonDef.NUMDEVGROUP_MAX; i++)
                {
                    IDs[i] = (int)ret_data[1 + i];
                    if (IDs[i] == 255)
                        IDs[i] = -1;

                    char[] ch = new char[CommonDef.DSPNAME_MAXLEN + 1];

                    for (int j = 0; j < CommonDef.DSPNAME_MAXLEN; j++)
                    {
                        ch[j] = (char)ret_data[9 + i * CommonDef.DSPNAME_MAXLEN + j];
                        if (ch[j] == 0) break;
                    }
                    Labels[i] = new string(ch);
                    Labels[i] = Labels[i].Trim('\0');
                }

                return ret;
            }


            /// <summary>
            /// Reads the Bluetooth pin code as a 16-bit value at byte 2. From BLUETOOTHPARAMS on,
            /// it also reads the enable and auto-visible bits of byte 4. Bytes 0 and 1 must both
            /// match; a null param still returns SUCCESS with nothing stored.
            /// </summary>
            static public ErrorLog Parse_GetBluetoothParams(uint rev, byte[] ret_data, int len, ref BluetoothInfo param)
            {
                ErrorLog ret = ErrorLog.SUCCESS;

                if (ret_data[0] != DevOpcode.SECONDARY_MSG_ACK)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                if (ret_data[1] != DevOpcode.SECURITY_ACK_BLUETOOTH)
                {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    return ret;
                }

                if (param != null)
                {
                    ushort pincode = BitConverter.ToUInt16(ret_data, 2);
                    param.pincode = pincode;

                    if (rev >= CommonDef.GetFWRevChange(RevChange.BLUETOOTHPARAMS))
                    {
                        param.bEnable = ((ret_data[4] & 0x01) == 1) ? true : false;
                        param.bAutoVisible = ((ret_data[4] >> 1) & 0x01) == 1;
                    }
                }

                return ret;
            }

        }
    }
