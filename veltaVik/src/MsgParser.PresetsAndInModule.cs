/*
 * Decodes DSP reply frames for preset info, source settings, amplifier configuration and
 * input-module data into caller-supplied objects. Fields are found through DevGWIdx offsets or
 * fixed positions. Each parser checks the opcode, plus any sub-command, channel or level echo, and
 * on a mismatch jumps to its exit label without writing anything. Revision thresholds from
 * CommonDef.GetFWRevChange choose the byte layout, so a field can sit at different offsets or be
 * missing. The input-module parser reports DSPINVALIDDATA when its gain or delay check fails.
 */
using CommonDefLibrary;
using System;
using Shared;

namespace veltaVik
{
    public partial class MsgParser
    {
        // "PRESET_GET_DATA"
        public static ErrorLog Parse_GetPresetInfo(uint rev, int iPg, int n, byte[] ret_data, int len, ref PresetInfo info)
        {
            ErrorLog ret = ErrorLog.SUCCESS;
            // Fills a preset's label, empty flag, hash id and wizard validity. Only for firmware
            // before HLMSG does it also fill the routing maps for page iPg. n is the number of
            // valid channels and bounds every map index. HLMSG firmware leaves info.map untouched.
            if (ret_data[(int)DevGWIdx.OPCODE] != DevOpcode.PRESET_ACK_DATA) {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto get_preset_out;
            }

            // The label is decoded as in the pin parsers: zero-terminated, at most DSPNAME_MAXLEN
            // bytes, trailing zeros trimmed.
            char[] label = new char[CommonDef.DSPNAME_MAXLEN + 1];
            for (int idx = 0; idx < CommonDef.DSPNAME_MAXLEN; idx++) {
                label[idx] = (char)ret_data[(int)DevGWIdx.DATA0 + idx];
                if (label[idx] == 0) { break; }
            }
            info.label = new string(label);
            info.label = info.label.Trim('\0');

            info.bEmpty = ((ret_data[(int)DevGWIdx.PRESET_FLAG1] &
                (1 << (int)DevBitIdx.PRESET_FLAG1_EMPTY)) != 0);
            // The id is a four-byte value read at PRESET_HASHID0.
            info.id = BitConverter.ToUInt32(ret_data, (int)DevGWIdx.PRESET_HASHID0);

            // Wizard input, output配線情報 Preset管理に移動(RestrictionCheck時に必要になる)
            if (rev >= CommonDef.GetFWRevChange(RevChange.WIZARDVALIDFLAG) &&
                rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD)) {
                // The wizard flag, bit 2 of PRESET_FLAG1, exists only from WIZARDVALIDFLAG up to
                // MATRIX_MOD. Outside that range the wizard data counts as valid.
                info.IsWizardDataValid = (((ret_data[(int)DevGWIdx.PRESET_FLAG1] >> 2) & 1) == 1);
            }
            else {
                info.IsWizardDataValid = true;
            }

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG)) {
                for (int xo_ch = 0; xo_ch < CommonDef.NUMCHDSP_MAX; xo_ch++) {
                    // ch is the global channel for this page slot.
                    int ch = xo_ch + iPg * CommonDef.NUMCHDSP_MAX;
                    if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL)) {
                        // mixer layout
                        if (ch < n) {
                            // In the pre-16-channel mixer, each slot has one byte, and bit i set
                            // means input i feeds channel ch.
                            for (int i = 0; i < 8; i++) {
                                info.map[ch].mixer.input[i] =
                                    ((ret_data[(int)DevGWIdx.PRESET_XO_MIXER0 + xo_ch] >> i) & 1) == 1;
                            }
                        }

                        // xo layout
                        int idx1 = xo_ch / 2;
                        // Crossover destinations are packed two per byte, low nibble first, so
                        // slot 3 reads the high nibble of PRESET_XO_OUT0+1. The nibble names the
                        // channel whose output xo_ch is set; 15 means none. Values at or above n
                        // are ignored, and this step runs even when ch is not below n.
                        int idx2 = (xo_ch % 2);
                        int P_ch = ((int)ret_data[(int)DevGWIdx.PRESET_XO_OUT0 + idx1] >> 4 * idx2) & 0x0F;
                        if (P_ch >= 0 && P_ch != 0x0F && P_ch < n) {
                            info.map[P_ch].xo_out.output[xo_ch] = true;
                        }
                    }
                    else {
                        if (ch < n) {
                            // mixer layout ver.16ch
                            int mixInSize = Math.Min(16, info.map[ch].mixer.input.Length);
                            // The 16-channel mixer has up to 16 inputs in blocks of NUMCHDSP_MAX,
                            // one byte per slot per block. The count is capped by the map's input
                            // length.
                            for (int i = 0; i < mixInSize; i++) {
                                int idx1 = i / CommonDef.NUMCHDSP_MAX;
                                int idx2 = i % CommonDef.NUMCHDSP_MAX;
                                info.map[ch].mixer.input[i] =
                                    ((ret_data[(int)DevGWIdx.PRESET_XO_MIXER0
                                        + idx1 * CommonDef.NUMCHDSP_MAX + xo_ch] >> idx2) & 1) == 1;
                            }

                            // xo layout ver.16ch
                            int P_ch = ret_data[50 + xo_ch] & 0x3F;
                            // The six-bit crossover destination sits at fixed offset 50+xo_ch,
                            // with 63 as none. Here the global output ch is marked, not the slot.
                            if (P_ch >= 0 && P_ch != 0x3F && P_ch < n) {
                                info.map[P_ch].xo_out.output[ch] = true;
                            }

                            // From MIXOVER on, each of the n channels gets the bit for ch in its
                            // crossover input list. The bits use the same block layout from
                            // PRESET_XO_IN0, and lists too short for ch are skipped.
                            if (rev >= CommonDef.GetFWRevChange(RevChange.MIXOVER)) {
                                // xo layout ver.mixover
                                for (int i = 0; i < n; i++) {
                                    int idx1 = i / CommonDef.NUMCHDSP_MAX;
                                    int idx2 = i % CommonDef.NUMCHDSP_MAX;
                                    if (ch < info.map[i].xo_in.input.Length) {
                                        info.map[i].xo_in.input[ch] =
                                            (((ret_data[(int)DevGWIdx.PRESET_XO_IN0
                                           + idx1 * CommonDef.NUMCHDSP_MAX + xo_ch]) >> idx2) & 1) == 1;
                                    }
                                }
                            }

                            if (rev >= CommonDef.GetFWRevChange(RevChange.MATRIX_MOD)) {
                                // The six-bit split value at 90+xo_ch is read only from MATRIX_MOD
                                // on, and only while rev is still below HLMSG.
                                if (ch < info.map.Length)
                                    info.map[ch].pinout_split = ret_data[90 + xo_ch] & 0x3F;
                            }
                        }
                    }
                }
            }

            get_preset_out:
            return ret;
        }


        // "DEV_GET_SETTINGS(SOURCE)"
        public static ErrorLog Parse_GetSourcesSettings(uint rev, byte[] ret_data, int len, bool[] flag, SourceParams[] tmp_params)
        {
            // Reads source enable flags and labels into flag and tmp_params; newer firmware also
            // sends mute, gain and icon type. tmp_params must be at least as long as the number of
            // flags read.
            ErrorLog ret = ErrorLog.SUCCESS;
            if (ret_data[(int)DevGWIdx.OPCODE] != DevOpcode.SECONDARY_MSG_ACK) {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto get_src_settings_out;
            }

            // Before ZONEEQ_SOURCEGAIN the sub-command must be the literal 96; from then on it
            // must be SOURCE_ACK_PARAMS.
            if (rev < CommonDef.GetFWRevChange(RevChange.ZONEEQ_SOURCEGAIN)) {
                if (ret_data[(int)DevGWIdx.COMMAND] != 96) {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    goto get_src_settings_out;
                }
            }
            else {
                if (ret_data[(int)DevGWIdx.COMMAND] != DevOpcode.SOURCE_ACK_PARAMS) {
                    ret = ErrorLog.DSPNOTSUPPORTED;
                    goto get_src_settings_out;
                }
            }

            if (rev < CommonDef.GetFWRevChange(RevChange.ZONEEQ_SOURCEGAIN)) {
                // 旧コード
                int flagSize = Math.Min(flag.Length, 32);
                // Old layout: at most 32 sources, enable bits from byte 2 in groups of
                // NUMCHDSP_MAX, labels from byte 6.
                for (int i = 0; i < flagSize; i++) {
                    int idx1 = i / CommonDef.NUMCHDSP_MAX;
                    int idx2 = i % CommonDef.NUMCHDSP_MAX;
                    flag[i] = ((ret_data[2 + idx1] >> idx2) & 1) == 1;

                    char[] label = new char[CommonDef.DSPNAME_MAXLEN + 1];
                    for (int j = 0; j < CommonDef.DSPNAME_MAXLEN; j++) {
                        label[j] = (char)ret_data[6 + i * CommonDef.DSPNAME_MAXLEN + j];
                        if (label[j] == 0) { break; }
                    }
                    tmp_params[i].label = new string(label);
                    tmp_params[i].label = tmp_params[i].label.Trim('\0');
                }
            }
            else {
                // 新コード
                int flagSize = Math.Min(flag.Length, CommonDef.NUMCHDSP_MAX_HL);
                // New layout: up to NUMCHDSP_MAX_HL sources. Enable bits start at 13, labels at 17
                // and mute bits at 401. There is one gain byte per source from 409 and a packed
                // icon nibble from 441.
                for (int i = 0; i < flagSize; i++) {
                    int idx1 = i / CommonDef.NUMCHDSP_MAX;
                    int idx2 = i % CommonDef.NUMCHDSP_MAX;
                    flag[i] = ((ret_data[13 + idx1] >> idx2) & 1) == 1;

                    char[] label = new char[CommonDef.DSPNAME_MAXLEN + 1];
                    for (int j = 0; j < CommonDef.DSPNAME_MAXLEN; j++) {
                        label[j] = (char)ret_data[17 + i * CommonDef.DSPNAME_MAXLEN + j];
                        if (label[j] == 0) { break; }
                    }
                    tmp_params[i].label = new string(label);
                    tmp_params[i].label = tmp_params[i].label.Trim('\0');

                    tmp_params[i].bMute = ((ret_data[401 + idx1] >> idx2) & 1) == 1;

                    // The gain byte uses the same half-step offset code as the board gain, then is
                    // clamped. For example, 230 gives 19, which is stored as 12, and 0 gives -96.
                    double tmpv = (ret_data[409 + i] - 192) / 2.0;
                    if (tmpv > 12) { tmpv = 12; }       // +12dBが上限
                    if (tmpv < -96) { tmpv = -96; }     // -96dBが下限
                    tmp_params[i].gain = tmpv;

                    // Icons are packed two per byte, low nibble for even sources, so source 5 is
                    // the high nibble of byte 443.
                    idx1 = i / 2;
                    idx2 = i % 2;
                    tmp_params[i].type_icon = ((int)ret_data[441 + idx1] >> 4 * idx2) & 0x0F;
                }
            }

            get_src_settings_out:
            return ret;
        }


        // "AMPLI_GET_CONFIG"
        public static ErrorLog Parse_GetPinAmpliConfig(uint rev, byte[] ret_data, int len, ref PinAmpliConfig param, ref int mode)
        {
            // Decodes an output pin's amplifier configuration into param and the power mode into
            // mode. Firmware before HLMSG uses a compact layout that grows in stages by revision.
            // HLMSG firmware uses one fixed layout with 16-bit channel numbers and lock bits.
            ErrorLog ret = ErrorLog.SUCCESS;
            if (ret_data[(int)DevGWIdx.OPCODE] != DevOpcode.PINOUT_ACK_AMPLICONFIG) {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto get_ampli_gain_out;
            }

            float tmpv;
            Int16 tmpi;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG)) {
                // dsp value to gain[dB]
                tmpv = Math.Max(0.0f, BitConverter.ToSingle(ret_data, (int)DevGWIdx.DATA0));
                // Negative floats are clamped to 0 before the dB conversion, so the lowest gain is
                // 20*log10(1e-10) = -200.
                param.gain = 20.0 * Math.Log10(tmpv + 1e-10);   // +1e-10 は0.0除算対策

                if (rev >= CommonDef.GetFWRevChange(RevChange.AMPLAVAILABLELIST)) {
                    tmpv = BitConverter.ToSingle(ret_data, (int)DevGWIdx.DATA0 + 4);
                    param.maxvolt = tmpv;
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.NEW_AMPLIMANAGER)) {
                    // Mode codes of 15 and above mean no mode and become -1; resistance 255
                    // likewise becomes -1.
                    mode = ret_data[(int)DevGWIdx.DATA0 + 8];       // AmpliClass POWMODE
                    if (mode >= 15) { mode = -1; }

                    param.resistance = ret_data[(int)DevGWIdx.DATA0 + 9];
                    if (param.resistance == 255) { param.resistance = -1; }

                    // Eight channel bytes run from DATA0+10 to DATA0+17. The low six bits hold a
                    // channel, with 63 as none; upper bits of several of these bytes carry flags
                    // that are read separately.
                    param.enable_ch = ret_data[(int)DevGWIdx.DATA0 + 10] & 0x3F;
                    if (param.enable_ch == 0x3F) { param.enable_ch = -1; }

                    param.powerdown_ch = ret_data[(int)DevGWIdx.DATA0 + 11] & 0x3F;
                    if (param.powerdown_ch == 0x3F) { param.powerdown_ch = -1; }

                    param.powermute_ch = ret_data[(int)DevGWIdx.DATA0 + 12] & 0x3F;
                    if (param.powermute_ch == 0x3F) { param.powermute_ch = -1; }

                    param.overcurr_ch = ret_data[(int)DevGWIdx.DATA0 + 13] & 0x3F;
                    if (param.overcurr_ch == 0x3F) { param.overcurr_ch = -1; }

                    param.overtemp_ch = ret_data[(int)DevGWIdx.DATA0 + 14] & 0x3F;
                    if (param.overtemp_ch == 0x3F) { param.overtemp_ch = -1; }

                    param.protection_ch = ret_data[(int)DevGWIdx.DATA0 + 15] & 0x3F;
                    if (param.protection_ch == 0x3F) { param.protection_ch = -1; }

                    param.clip_ch = ret_data[(int)DevGWIdx.DATA0 + 16] & 0x3F;
                    if (param.clip_ch == 0x3F) { param.clip_ch = -1; }

                    param.temp_ch = ret_data[(int)DevGWIdx.DATA0 + 17] & 0x3F;
                    if (param.temp_ch == 0x3F) { param.temp_ch = -1; }
                   
                    // Bits 6 and 7 of the temperature-channel byte carry bRealA and bRealV.
                    param.bRealA = (ret_data[(int)DevGWIdx.DATA0 + 17] >> 6 & 1) == 1;
                    param.bRealV = (ret_data[(int)DevGWIdx.DATA0 + 17] >> 7 & 1) == 1;

                    // The 49 amplifier codes are 2-byte values from DATA0+18, in the same list
                    // format as Parse_GetAmplifierListInfo.
                    Array.Clear(param.available_ampli.list, 0, 49);
                    int infoBase = (int)DevGWIdx.DATA0 + 18;
                    for (int i = 0; i < 49; i++) {
                        UInt16 code = BitConverter.ToUInt16(ret_data, infoBase + 2 * i);
                        param.available_ampli.list[i] = code;
                    }
                    // These flags share the clip-channel byte: bit 6 set means the list is not
                    // empty, and bit 7 marks it fixed.
                    param.available_ampli.bEmptyAmpli = (((ret_data[(int)DevGWIdx.DATA0 + 16] >> 6) & 1) == 1) ? false : true;
                    param.available_ampli.bFixedAmpli = (((ret_data[(int)DevGWIdx.DATA0 + 16] >> 7) & 1) == 1) ? true : false;
                }

                // AmpliClass sysInfo 拡張
                if (rev >= CommonDef.GetFWRevChange(RevChange.AMPLIENABLE_osLV)) {
                    // From AMPLIENABLE_osLV on, bit 6 of the enable, power-down and power-mute
                    // channel bytes gives each state itself.
                    param.enable = (((ret_data[(int)DevGWIdx.DATA0 + 10] >> 6) & 1) == 1);
                    param.powerdown = (((ret_data[(int)DevGWIdx.DATA0 + 11] >> 6) & 1) == 1);
                    param.powermute = (((ret_data[(int)DevGWIdx.DATA0 + 12] >> 6) & 1) == 1);
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.AMPLIENABLE_osLV)) {
                    // Impedance is a signed 16-bit count of tenths at absolute offset 117, so 80
                    // gives 8.0. A value of 0 falls back to 20.0.
                    tmpi = BitConverter.ToInt16(ret_data, 117);
                    if (tmpi == 0) {
                        param.impedance = 20.0;
                    }
                    else {
                        param.impedance = tmpi / 10.0;
                    }
                }
            }
            else {
                // dsp value to gain[dB]
                tmpv = Math.Max(0.0f, BitConverter.ToSingle(ret_data, (int)DevGWIdx.DATA0 + 12));
                // HLMSG layout: the gain float is at DATA0+12. Byte DATA0+138 holds the lock bits:
                // bit 0 gain, bit 1 impedance, bit 2 maximum voltage.
                param.gain = 20.0 * Math.Log10(tmpv + 1e-10);   // +1e-10 は0.0除算対策
                param.gain_bLock = (ret_data[(int)DevGWIdx.DATA0 + 12 + 126] & 1) == 1;

                tmpv = BitConverter.ToSingle(ret_data, (int)DevGWIdx.DATA0 + 16);
                param.maxvolt = tmpv;
                param.maxvolt_bLock = (ret_data[(int)DevGWIdx.DATA0 + 12 + 126] >> 2 & 1) == 1;

                mode = ret_data[(int)DevGWIdx.DATA0 + 20];       // AmpliClass POWMODE
                if (mode >= 15) { mode = -1; }

                param.resistance = ret_data[(int)DevGWIdx.DATA0 + 21];
                if (param.resistance == 255) { param.resistance = -1; }

                tmpi = BitConverter.ToInt16(ret_data, (int)DevGWIdx.DATA0 + 22);
                if (tmpi == 0) {
                    param.impedance = 20.0;
                }
                else {
                    param.impedance = tmpi / 10.0;
                }
                param.impedance_bLock = (ret_data[(int)DevGWIdx.DATA0 + 12 + 126] >> 1 & 1) == 1;

                // Status byte DATA0+24: bit 0 power mute, 1 enable, 2 power down, 4 bRealA, 5
                // bRealV, 6 list not empty, 7 list fixed.
                param.powermute = ((ret_data[(int)DevGWIdx.DATA0 + 24] & 1) == 1);
                param.enable = ((ret_data[(int)DevGWIdx.DATA0 + 24] >> 1 & 1) == 1);
                param.powerdown = ((ret_data[(int)DevGWIdx.DATA0 + 24] >> 2 & 1) == 1);

                param.available_ampli.bEmptyAmpli = (((ret_data[(int)DevGWIdx.DATA0 + 24] >> 6) & 1) == 1) ? false : true;
                param.available_ampli.bFixedAmpli = (((ret_data[(int)DevGWIdx.DATA0 + 24] >> 7) & 1) == 1) ? true : false;
                param.bRealA = (ret_data[(int)DevGWIdx.DATA0 + 24] >> 4 & 1) == 1;
                param.bRealV = (ret_data[(int)DevGWIdx.DATA0 + 24] >> 5 & 1) == 1;

                // Channel assignments here are signed 16-bit values used as sent, without the
                // 63-to-minus-one mapping of the old layout. Only the temperature channel is a
                // byte, with 255 as none.
                param.enable_ch = BitConverter.ToInt16(ret_data, (int)DevGWIdx.DATA0 + 25);
                param.powerdown_ch = BitConverter.ToInt16(ret_data, (int)DevGWIdx.DATA0 + 27);

                param.powermute_ch = BitConverter.ToInt16(ret_data, (int)DevGWIdx.DATA0 + 29);
                param.overcurr_ch = BitConverter.ToInt16(ret_data, (int)DevGWIdx.DATA0 + 31);
                param.overtemp_ch = BitConverter.ToInt16(ret_data, (int)DevGWIdx.DATA0 + 33);
                param.protection_ch = BitConverter.ToInt16(ret_data, (int)DevGWIdx.DATA0 + 35);
                param.clip_ch = BitConverter.ToInt16(ret_data, (int)DevGWIdx.DATA0 + 37);
                param.temp_ch = ret_data[(int)DevGWIdx.DATA0 + 39];
                if (param.temp_ch == 255) { param.temp_ch = -1; }

                Array.Clear(param.available_ampli.list, 0, 49);
                // In this layout the available list starts at DATA0+40.
                int infoBase = (int)DevGWIdx.DATA0 + 40;
                for (int i = 0; i < 49; i++) {
                    UInt16 code = BitConverter.ToUInt16(ret_data, infoBase + 2 * i);
                    param.available_ampli.list[i] = code;
                }
            }

            get_ampli_gain_out:
            return ret;
        }

        // "INMOD_GET_DATA"
        public static ErrorLog Parse_GetInModuleDataFromDSP(uint rev, FWType fw_type, int exp_lv, 
            int ch, byte[] ret_data, int len, ref ParseInMod_TmpData tmp_data)
        {
            // Decodes one input channel's module data into tmp_data: gain, delay, zone, link and
            // visibility lists. Depending on firmware it also decodes IIR and ANC feedback
            // parameters, or a home-theater crossover frequency. The reply must echo the requested
            // channel and expert level, or a mismatch code is returned.
            ErrorLog ret = ErrorLog.SUCCESS;

            // anomalousData is set only by the gain and delay checks. Every early jump happens
            // before it can be set, so at the exit label it can only replace SUCCESS.
            bool anomalousData = false;

            if (ret_data[(int)DevGWIdx.OPCODE] != DevOpcode.INMOD_ACK_DATA) {
                ret = ErrorLog.DSPNOTSUPPORTED;
                goto get_inmod_out;
            }
            // The channel echo is a signed 16-bit value at CHSTART.
            int get_ch = BitConverter.ToInt16(ret_data, (int)DevGWIdx.CHSTART);
            if (get_ch != ch) {
                ret = ErrorLog.GETPARAMS_CHMISMATCH;
                goto get_inmod_out;
            }
            // The expert level echo must match exp_lv too. GETPARAMS_LVMISMATCH keeps this case
            // apart from a channel mismatch.
            if (ret_data[(int)DevGWIdx.EXPERT] != exp_lv) {
                ret = ErrorLog.GETPARAMS_LVMISMATCH;
                goto get_inmod_out;
            }

            // ブロックバイパス信号の中継
            tmp_data.gain.bBypass = !(((ret_data[(int)DevGWIdx.GATE_WINDOW] >> 3) & 0x01) == 1);
            // Bits 3 and 4 of GATE_WINDOW are active flags for gain and delay: a clear bit means
            // bypassed.
            tmp_data.delay.bBypass = !(((ret_data[(int)DevGWIdx.GATE_WINDOW] >> 4) & 0x01) == 1);


            // GAIN MODULE
            tmp_data.gain.bUse = true;
            // The sign carries phase inversion and the magnitude is the linear gain. For example,
            // -0.5 gives about -6.02 dB with bPhaseInv set, and 0 gives -200.
            float tmp_gain_param = BitConverter.ToSingle(ret_data, (int)DevGWIdx.PARAM_GAIN);
            tmp_data.gain.param.gain = 20.0 * Math.Log10(Math.Abs(tmp_gain_param) + 1e-10);
            tmp_data.gain.param.dsp_value = tmp_data.gain.param.gain;
            tmp_data.gain.param.bPhaseInv = (tmp_gain_param < 0.0f);

            // DELAY MODULE
            tmp_data.delay.bUse = true;
            float tmp_delay_param = BitConverter.ToSingle(ret_data, (int)DevGWIdx.PARAM_DELAY);
            tmp_data.delay.param.delay_time = tmp_delay_param;
            tmp_data.delay.param.dsp_value = tmp_data.delay.param.delay_time;

            // 値チェック
            anomalousData |= CheckDoubleData(ref tmp_data.gain.param.gain, 0, DevOpcode.INMOD_GET_DATA);
            anomalousData |= CheckDoubleData(ref tmp_data.delay.param.delay_time, 0, DevOpcode.INMOD_GET_DATA);

            // A stored -1 means no zone and becomes uint.MaxValue; other values are reinterpreted
            // as unsigned.
            int get_tmp = BitConverter.ToInt32(ret_data, (int)DevGWIdx.IN_ZONE_ID);
            if (get_tmp == -1) {
                tmp_data.module_param.param.zone_id = uint.MaxValue;
            }
            else {
                tmp_data.module_param.param.zone_id = (uint)get_tmp;
            }
            tmp_data.module_param.param.zone_type = (ZoneSideType)(ret_data[(int)DevGWIdx.IN_ZONE_TYPE] & 0x3F);

            if (rev >= CommonDef.GetFWRevChange(RevChange.WIZARDATMOS)) {
                tmp_data.module_param.param.zone_xotype = (ZoneXoverType)(ret_data[(int)DevGWIdx.IN_ZONE_XOVTYPE] & 0x0F);
            }
            else {
                tmp_data.module_param.param.zone_xotype = ZoneXoverType.Unknown;
            }

            // Sixteen link numbers are packed two per byte over 8 bytes from IN_LINK_CH, low
            // nibble first. Each call appends with Add, so lists in tmp_data keep any earlier
            // entries.
            int idxlast = (int)DevGWIdx.IN_LINK_CH;
            for (int i = 0; i < 16; i++) {
                int idxq = i / 2;
                int idxr = i % 2;
                int link_num = ((int)ret_data[idxlast + idxq] >> (4 * idxr)) & 0x0F;
                tmp_data.link_list.Add(link_num);
            }
            idxlast += 8;

            // Hidden flags are 16 bits in the two bytes right after the links. App-hidden flags,
            // from HIDDENBLOCKS on, use the next two bytes.
            for (int i = 0; i < 16; i++) {
                int idxq = i / 8;
                int idxr = i % 8;
                bool status = (ret_data[idxlast + idxq] >> idxr) % 2 == 1;
                tmp_data.hidden_list.Add(status);
            }

            if (rev >= CommonDef.GetFWRevChange(RevChange.HIDDENBLOCKS)) {
                idxlast += 2;
                for (int i = 0; i < 16; i++) {
                    int idxq = i / 8;
                    int idxr = i % 8;
                    bool status = (ret_data[idxlast + idxq] >> idxr) % 2 == 1;
                    tmp_data.apphidden_list.Add(status);
                }
            }

            if (rev >= CommonDef.GetFWRevChange(RevChange.CTRLinOVERVIEW)) {
                // Overview visibility has its own DevGWIdx offset instead of continuing from
                // idxlast.
                idxlast = (int)DevGWIdx.IN_DSP_OVERVIEW_BLOCK;
                for (int i = 0; i < 16; i++) {
                    int idxq = i / 8;
                    int idxr = i % 8;
                    bool status = (ret_data[idxlast + idxq] >> idxr) % 2 == 1;
                    tmp_data.overviewshown_list.Add(status);
                }
            }

            // FW CTRL ver._2_xx Only
            if (fw_type == FWType.ANC && rev >= CommonDef.GetFWRevChange(RevChange.FWANC_UPDATEPROTOCOL)) {
                // iir module
                int iirlast = (int)DevGWIdx.PARAM_iir;
                // IIR byte iirlast+1: bits 0-2 and 3-5 are two filter-type codes, bit 6 means
                // active and bit 7 means phase inverted.
                tmp_data.iir.bUse = true;
                tmp_data.iir.bBypass = !(((ret_data[(iirlast + 1)] >> 6) & 0x01) == 1);
                tmp_data.iir.param.phase_inv = (((ret_data[(iirlast + 1)] >> 7) & 0x01) == 1);
                byte tmpio1 = (byte)(ret_data[(iirlast + 1)] & 0x07);
                byte tmpio2 = (byte)((ret_data[(iirlast + 1)] >> 3) & 0x07);

                // Code 7 in either field means invalid, and both 0 means no filter. If one code is
                // 0, the filter is high- or low-pass and uses the other code for both sides.
                // Otherwise it is band-pass: codes 2 and 3 give prot2 = 2 and prot1 = 3.
                if (tmpio1 == 0x07 || tmpio2 == 0x07) {
                    tmp_data.iir.param.shape = FilterShape.INVALID;
                    tmp_data.iir.param.prot1 = XoverProt.INVALID;
                    tmp_data.iir.param.prot2 = XoverProt.INVALID;
                }
                else if (tmpio1 == 0x00 && tmpio2 == 0x00) {
                    tmp_data.iir.param.shape = FilterShape.NO;
                    tmp_data.iir.param.prot1 = XoverProt.Butterworth;
                    tmp_data.iir.param.prot2 = XoverProt.Butterworth;
                }
                else if (tmpio1 == 0x00) {
                    tmp_data.iir.param.shape = FilterShape.HP;
                    tmp_data.iir.param.prot2 = (XoverProt)(tmpio2);
                    tmp_data.iir.param.prot1 = (XoverProt)(tmpio2);
                }
                else if (tmpio2 == 0x00) {
                    tmp_data.iir.param.shape = FilterShape.LP;
                    tmp_data.iir.param.prot2 = (XoverProt)(tmpio1);
                    tmp_data.iir.param.prot1 = (XoverProt)(tmpio1);
                }
                else {
                    tmp_data.iir.param.shape = FilterShape.BP;
                    tmp_data.iir.param.prot2 = (XoverProt)(tmpio1);
                    tmp_data.iir.param.prot1 = (XoverProt)(tmpio2);
                }

                // Each slope is its nibble plus one, times 6. Nibble 3 gives 24, so the range is 6
                // to 96.
                byte tmpio3 = (byte)((ret_data[iirlast + 0] & 0x0F) + 1);
                byte tmpio4 = (byte)(((ret_data[iirlast + 0] >> 4) & 0x0F) + 1);
                tmp_data.iir.param.slope1 = (FilterSlope)(tmpio3 * 6);
                tmp_data.iir.param.slope2 = (FilterSlope)(tmpio4 * 6);

                tmp_gain_param = BitConverter.ToSingle(ret_data, iirlast + 2);
                tmp_data.iir.param.freq1 = tmp_gain_param;
                tmp_gain_param = BitConverter.ToSingle(ret_data, iirlast + 6);
                tmp_data.iir.param.freq2 = tmp_gain_param;

                // An out-of-range shape or type falls back to low-pass or Butterworth and is
                // reported. Slopes are rounded down to a multiple of 6.
                if ((int)tmp_data.iir.param.shape > 5) {
                    tmp_data.iir.param.shape = FilterShape.LP;
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                }
                if ((int)tmp_data.iir.param.prot1 > 4) {
                    tmp_data.iir.param.prot1 = XoverProt.Butterworth;
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                }
                if ((int)tmp_data.iir.param.prot2 > 4) {
                    tmp_data.iir.param.prot2 = XoverProt.Butterworth;
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                }
                if ((int)tmp_data.iir.param.slope1 % 6 != 0) {
                    tmp_data.iir.param.slope1 = (FilterSlope)((int)tmp_data.iir.param.slope1 / 6 * 6);
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                }
                if ((int)tmp_data.iir.param.slope2 % 6 != 0) {
                    tmp_data.iir.param.slope2 = (FilterSlope)((int)tmp_data.iir.param.slope2 / 6 * 6);
                    OutDebugInvalidData(DevOpcode.INMOD_GET_DATA);
                }

                // 値チェック
                CheckDoubleData(ref tmp_data.iir.param.freq1, 0.0, DevOpcode.INMOD_GET_DATA);
                CheckDoubleData(ref tmp_data.iir.param.freq2, 0.0, DevOpcode.INMOD_GET_DATA);


                // FBmute module
                int fbmlast = (int)DevGWIdx.PARAM_FBmute;
                // Feedback-mute byte fbmlast: bit 0 means active, bit 1 is the first mute, bit 2
                // set turns bFeedBack off, and bit 3 is neutralization.
                tmp_data.anc.bUse = true;
                tmp_data.anc.bBypass = !(((ret_data[(fbmlast + 0)] >> 0) & 0x01) == 1);
                tmp_data.anc.param.bMute1 = (((ret_data[(fbmlast + 0)] >> 1) & 0x01) == 1);   // MIC1個目を対象にする場合
                tmp_data.anc.param.bFeedBack = !(((ret_data[(fbmlast + 0)] >> 2) & 0x01) == 1);
                tmp_data.anc.param.bFBackNeutralization = (((ret_data[(fbmlast + 0)] >> 3) & 0x01) == 1);

                // Both lengths are sent as one less than their value.
                tmp_data.anc.param.FIRlen = 1 + BitConverter.ToInt16(ret_data, (fbmlast + 3));
                tmp_data.anc.param.IRlen = 1 + BitConverter.ToInt16(ret_data, (fbmlast + 5));
                // Bits 1-3 of fbmlast+2 give the ANC count. The input and output nibbles of
                // fbmlast+1 are totals divided by that count, so 6 inputs over 2 gives numIN 3. A
                // count of 0 yields 0 for both instead of dividing.
                tmp_data.anc.param.numANC = ((ret_data[(fbmlast + 2)] >> 1) & 0x07);
                if (tmp_data.anc.param.numANC > 0) {
                    tmp_data.anc.param.numIN = ((ret_data[(fbmlast + 1)] & 0x0F) / tmp_data.anc.param.numANC);
                    tmp_data.anc.param.numOUT = (((ret_data[(fbmlast + 1)] >> 4) & 0x0F) / tmp_data.anc.param.numANC);
                }
                else {
                    tmp_data.anc.param.numIN = 0;
                    tmp_data.anc.param.numOUT = 0;
                }

                // Splited channel mute exist from ver_2_26 and over.
                if (rev >= CommonDef.GetFWRevChange(RevChange.SPLITANCMUTE)) {
                    // Older firmware has a single mute, which is copied to both.
                    tmp_data.anc.param.bMute2 = (((ret_data[(fbmlast + 2)] >> 7) & 0x01) == 1);   // MIC2個目を対象にする場合
                }
                else {
                    tmp_data.anc.param.bMute2 = tmp_data.anc.param.bMute1;
                }

                // AncXirDisable exist from ver_3_30 and over.
                if (rev >= CommonDef.GetFWRevChange(RevChange.ANC_XIR)) {
                    tmp_data.anc.param.bDisableCrossIR = (((ret_data[(fbmlast + 2)] >> 4) & 0x01) == 1);
                }
                else {
                    tmp_data.anc.param.bDisableCrossIR = false;
                }

                // The remaining bits of fbmlast+2 are bit 0 bEnableFN, bit 5 bLockUpdate and bit 6
                // bEvalWMode.
                tmp_data.anc.param.bEnableFN = (((ret_data[(fbmlast + 2)] >> 0) & 0x01) == 1);
                tmp_data.anc.param.bLockUpdate = (((ret_data[(fbmlast + 2)] >> 5) & 0x01) == 1);
                tmp_data.anc.param.bEvalWMode = (((ret_data[(fbmlast + 2)] >> 6) & 0x01) == 1);

                tmp_gain_param = BitConverter.ToSingle(ret_data, fbmlast + 7);
                tmp_data.anc.param.mu_anc = tmp_gain_param;
                tmp_gain_param = BitConverter.ToSingle(ret_data, fbmlast + 11);
                // The 1e-15 term puts a zero threshold at -300.
                tmp_data.anc.param.input_th = 20.0 * Math.Log10(tmp_gain_param + 1e-15);

                // 値チェック
                CheckDoubleData(ref tmp_data.anc.param.mu_anc, 0.0, DevOpcode.INMOD_GET_DATA);
                // These checks do not feed anomalousData, so only gain and delay can turn the
                // result into DSPINVALIDDATA.
                CheckDoubleData(ref tmp_data.anc.param.input_th, 0.0, DevOpcode.INMOD_GET_DATA);

                CheckSignedIntData(ref tmp_data.anc.param.numANC, DevOpcode.INMOD_GET_DATA);
                CheckSignedIntData(ref tmp_data.anc.param.numIN, DevOpcode.INMOD_GET_DATA);
                CheckSignedIntData(ref tmp_data.anc.param.numOUT, DevOpcode.INMOD_GET_DATA);
                CheckSignedIntData(ref tmp_data.anc.param.FIRlen, DevOpcode.INMOD_GET_DATA);
                CheckSignedIntData(ref tmp_data.anc.param.IRlen, DevOpcode.INMOD_GET_DATA);
            }
            // CTRL ver._1_xx / ver._2_xx Only
            else if (rev >= CommonDef.GetFWRevChange(RevChange.WIZARDATMOS_phase2)) {
                // Home_Theater XO freq.
                tmp_gain_param = BitConverter.ToSingle(ret_data, 41);
                // Only non-ANC firmware from WIZARDATMOS_phase2 on reaches this branch. It reads a
                // crossover frequency at fixed byte 41, and values above 500 are replaced by 80.
                if (tmp_gain_param > 500.0f) { tmp_gain_param = 80.0f; }
                tmp_data.hometheater_xofreq = tmp_gain_param;
            }

            get_inmod_out:
            if (anomalousData) { ret = CommonDefLibrary.ErrorLog.DSPINVALIDDATA; }
            return ret;
        }
    }
}
