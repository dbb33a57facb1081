/*
 * Builds the request frames a host sends to a device for wizard identification settings, source
 * selection, GPIO setup and tests, RGB LEDs, external-server tables, hardware presets, connection
 * flags and automatic output tests. Each static method allocates a new zero-filled byte array and
 * writes an opcode, usually SECONDARY_MSG_SET followed by a sub-opcode. It then packs its
 * arguments at fixed offsets and reports both the send length and the expected reply length. Many
 * methods compare a firmware revision with CommonDef.GetFWRevChange thresholds to choose between a
 * short fixed-size legacy layout and a longer layout that carries a 32-bit message ID, and report
 * the choice through msg_ver. The methods share no state, and each returns ErrorLog.SUCCESS once
 * its frame is filled.
 */
using CommonDefLibrary;
using Shared;
using System;
using System.Collections.Generic;

namespace veltaVik
{
    public partial class MsgFactory
    {
        /// <summary>
        /// Starts from a copy of param.rawdata, so every byte this method does not overwrite keeps
        /// the value last held there, and then lays the individual fields over it at fixed offsets.
        /// The reply length depends only on the protocol: HighLevel gets the high-level ACK size.
        /// </summary>
        public static ErrorLog Create_SetWizardIdentParams(ProtocolTypeMan protocol, WizardData param, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.DEPRECATED_SET_IDENTINFO;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            // Math.Min lets rawdata differ in size from the frame: a shorter array leaves the tail
            // zero, and a longer one is cut at len_send.
            Array.Copy(param.rawdata, send_data, Math.Min(param.rawdata.Length, send_data.Length));
            send_data[0] = DevOpcode.DEPRECATED_SET_IDENTINFO;
            send_data[3] = (byte)param.mic_idx;
            // Writes a fixed 32-bit constant at bytes 4..7. Like every BitConverter write in these
            // files, it uses the host machine's byte order.
            Array.Copy(BitConverter.GetBytes((uint)0x275), 0, send_data, 4, 4);
            send_data[8] = (byte)param.nzone;
            // SNR goes to bytes 9..12 and gainmax to bytes 17..20 as 32-bit floats, so bytes
            // 13..16 keep whatever rawdata held.
            Array.Copy(BitConverter.GetBytes((float)param.SNR), 0, send_data, 9, 4);
            Array.Copy(BitConverter.GetBytes((float)param.gainmax), 0, send_data, 17, 4);
            // Sixteen input pin pairs fill bytes 21..52. Pair v uses bytes 21+2v and 22+2v, and iL
            // advances once for each byte written.
            int iL = 0;
            for (int v = 0; v < 16; v++)
            {
                send_data[21 + (iL++)] = (byte)param.pinin_idx[v][0];
                send_data[21 + (iL++)] = (byte)param.pinin_idx[v][1];
            }
            for (int v = 0; v < 16; v++)
            {
                send_data[53 + v] = (byte)param.pinout_idx[v];
            }
            for (int v = 0; v < 16; v++)
            {
                send_data[69 + v] = (byte)param.inmod_info_zone[v];
            }
            for (int v = 0; v < 16; v++)
            {
                // Two zone values share one byte: zone[v][0] goes in the low nibble and zone[v][1]
                // in the high nibble, each masked to 4 bits, so 3 and 5 give 0x53. zone[v][2] is
                // written whole into bytes 101..116.
                send_data[85 + v] = (byte)((param.zone[v][0] & 0x0F) + ((param.zone[v][1] & 0x0F) << 4));
                send_data[101 + v] = (byte)param.zone[v][2];
            }
            send_data[133] = (byte)param.nm_id_zone;
            // Byte 134 holds the noisy-environment flag in bit 0 and the microphone-check flag in
            // bit 1.
            send_data[134] = (byte)(((param.bCheckNoisyEnv ? 0x01 : 0x00) & 0x01) + (((param.bCheckMic ? 0x01 : 0x00) & 0x01) << 1));
            // Sixteen side values are packed two per byte into bytes 135..142. An even v replaces
            // the byte with its value, and the following odd v adds its value shifted into the
            // high nibble, so sides 1 and 2 give 0x21. The values are not masked, so only 0..15
            // stay inside their nibble.
            for (int v = 0; v < 16; v++)
            {
                int idx = v / 2, div = v % 2;
                send_data[135 + idx] = (byte)((div == 0 ? 0 : send_data[135 + idx]) + (param.inmod_info_side[v] << (4 * div)));
            }
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Firmware before the HLMSG revision gets a fixed 17-byte frame holding only the two
        /// opcodes and answers with 130 bytes. From that revision on, the frame also carries the
        /// message ID and the two start indexes.
        /// </summary>
        public static ErrorLog Create_GetSelSources(uint rev, int idMsg, int lv, int first_idx_zone, int first_idx_src, out byte[] send_data, out int len_send, out int len_rcvd, out PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.SOURCE_GET_SELSOURCE;
            len_rcvd = LenRcvd.SOURCE_ACK_SELSOURCE;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 17;
                len_rcvd = 130;
            }
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.SOURCE_GET_SELSOURCE;
            if (rev >= (uint)CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                // Writes the message ID at bytes 2..5, the first zone index as Int16 at 7..8 and
                // the first source index as Int16 at 10..11. Indexes outside the Int16 range wrap
                // when cast.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((Int16)first_idx_zone), 0, send_data, 7, 2);
                Array.Copy(BitConverter.GetBytes((Int16)first_idx_src), 0, send_data, 10, 2);
            }
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Encodes one GPIO channel's settings in either the 40-byte legacy layout or the
        /// message-ID layout, chosen by comparing rev with HLMSG. Both layouts carry the same flag
        /// byte, type byte, 32-channel selection bitmap and parameter vector, at different offsets.
        /// </summary>
        public static ErrorLog Create_SendGPIOParams(ProtocolTypeMan protocol, uint rev, int idMsg, int ch, int first_idx, PinGPIOInfo param, out byte[] send_data, out int len_send, out int len_rcvd, out PayloadVerMan msg_ver)
        {
            len_send = LenSend.DEVICE_SET_GPIOPARAMS;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            msg_ver = PayloadVerMan.wMsgID;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG)) { len_send = 40; msg_ver = PayloadVerMan.Standard; }
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_SET_GPIOPARAMS;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                send_data[2] = (byte)ch;
                // Flag byte: bit 0 is set for an output (GPO), bit 1 for bLow and bit 2 for
                // bRuleOR. The buffer is freshly zeroed, so += acts as a bitwise OR here.
                send_data[3] += (byte)(param.gpio_type == GPIOType.GPO ? 0x01 : 0);
                send_data[3] += (byte)(param.bLow ? 0x02 : 0);
                send_data[3] += (byte)(param.bRuleOR ? 0x04 : 0);
                byte type = 0;
                // The type byte comes from in_type for an input and from out_type otherwise.
                if (param.gpio_type == GPIOType.GPI) type = (byte)(param.in_type);
                else type = (byte)(param.out_type);
                send_data[4] = type;
                // Channels 0..31 of ch_list become bits of bytes 7..10: channel i goes to byte 7 +
                // i/8, bit i%8. For example, channel 10 sets bit 2 of byte 8.
                int iMax = Math.Min(param.ch_list.Length, 32);
                for (int i = 0; i < iMax; i++)
                {
                    int idx = i / 8, div = i % 8;
                    send_data[7 + idx] += (byte)(param.ch_list[i] ? (1 << div) : 0);
                }
                // A selection with no channel bit set is not sent as zeros; all four bitmap bytes
                // become 255 instead.
                if ((send_data[7] == 0) && (send_data[8] == 0) && (send_data[9] == 0) && (send_data[10] == 0))
                {
                    send_data[7] = 255; send_data[8] = 255; send_data[9] = 255; send_data[10] = 255;
                }
                // vect_params is copied whole from byte 11, so it must fit in the 29 bytes left in
                // the 40-byte frame, or Array.Copy throws.
                Array.Copy(param.vect_params, 0, send_data, 11, param.vect_params.Length);
            }
            else
            {
                // Message-ID layout: ID at bytes 2..5, channel at byte 7, first index as Int16 at
                // 9..10, flags at 13, type at 14, bitmap at 17..20 and parameters from byte 21 on.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((Int16)first_idx), 0, send_data, 9, 2);                
                send_data[7] = (byte)ch;
                send_data[13] += (byte)(param.gpio_type == GPIOType.GPO ? 0x01 : 0);
                send_data[13] += (byte)(param.bLow ? 0x02 : 0);
                send_data[13] += (byte)(param.bRuleOR ? 0x04 : 0);
                byte type = 0;
                if (param.gpio_type == GPIOType.GPI) type = (byte)(param.in_type);
                else type = (byte)(param.out_type);
                send_data[14] = type;
                // Encodes only the window of ch_list that starts at first_idx, up to 32 entries.
                // With 40 entries and first_idx 32, iMax is 8 and channels 32..39 land in byte 17.
                // When first_idx is at or past the end, iMax is zero or negative and the bitmap
                // stays zero.
                int iMax = Math.Min(param.ch_list.Length - first_idx, 32);
                for (int i = 0; i < iMax; i++)
                {
                    int idx = i / 8, div = i % 8;
                    send_data[17 + idx] += (byte)(param.ch_list[first_idx + i] ? (1 << div) : 0);
                }
                Array.Copy(param.vect_params, 0, send_data, 21, param.vect_params.Length);
            }
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Legacy requests are three bytes, with the channel masked to 6 bits (70 becomes 6), and
        /// expect a 40-byte reply. The message-ID layout puts the channel whole at byte 7 and the
        /// first index as Int16 at 9..10.
        /// </summary>
        public static ErrorLog Create_GetGPIOParams(uint rev, int idMsg, int first_idx, int ch, out byte[] send_data, out int len_send, out int len_rcvd, out PayloadVerMan msg_ver)
        {
            len_send = LenSend.DEVICE_GET_GPIOPARAMS;
            len_rcvd = LenRcvd.DEVICE_ACK_GPIOPARAMS;
            msg_ver = PayloadVerMan.wMsgID;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG)) { len_send = 3; len_rcvd = 40; msg_ver = PayloadVerMan.Standard; }
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_GET_GPIOPARAMS;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                send_data[2] = (byte)((byte)ch & 0x3F);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                send_data[7] = (byte)ch;
                Array.Copy(BitConverter.GetBytes((Int16)first_idx), 0, send_data, 9, 2);
            }
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Takes no arguments: the frame is the two opcodes followed by zero bytes up to the fixed
        /// send length.
        /// </summary>
        public static ErrorLog Create_GetAvailableGPIO(out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.DEVICE_GET_AVAILABLEGPIO;
            len_rcvd = LenRcvd.DEVICE_ACK_AVAILABLEGPIO;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_GET_AVAILABLEGPIO;
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Writes each LED as an r, g, b triple from byte 13 on, in list order, so two LEDs fill
        /// bytes 13..18. No count is sent, and the list must fit within the fixed send length or
        /// the indexing throws IndexOutOfRangeException. The reply length is always the high-level
        /// ACK size.
        /// </summary>
        public static ErrorLog Create_SendRGBLedColor(int idMsg, List<RGBLedInfo> list, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.DEVICE_SET_RGBLEDCOLOR;
            len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_SET_RGBLEDCOLOR;
            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            int iP = 13;
            foreach (RGBLedInfo info in list)
            {
                send_data[iP] = info.r; send_data[iP + 1] = info.g; send_data[iP + 2] = info.b;
                iP += 3;
            }
            return ErrorLog.SUCCESS;
        }
        /// <summary>
        /// Only the message ID, at bytes 2..5, follows the opcodes.
        /// </summary>
        public static ErrorLog Create_GetRGBLedColor(int idMsg, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.DEVICE_GET_RGBLEDCOLOR;
            len_rcvd = LenRcvd.DEVICE_ACK_RGBLEDCOLOR;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_GET_RGBLEDCOLOR;
            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Puts the external-server opcode directly in byte 0, with no SECONDARY_MSG_SET prefix.
        /// Byte 1 holds the low 3 bits of lv.
        /// </summary>
        public static ErrorLog Create_GetExternalChangeTab(int lv, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.EXTSERVER_GET_CHANGETAB;
            len_rcvd = LenRcvd.EXTSERVER_ACK_CHANGETAB;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.EXTSERVER_GET_CHANGETAB;
            send_data[1] = (byte)(lv & 0x07);
            return ErrorLog.SUCCESS;
        }
        /// <summary>
        /// Legacy requests are three bytes, with the channel masked to 6 bits, and expect a
        /// 242-byte reply. The message-ID layout adds the page number at byte 6 and sends the
        /// channel as Int16 at 7..8.
        /// </summary>
        public static ErrorLog Create_GetInModuleExternalChange(uint rev, int idMsg, int iPg, int ch, out byte[] send_data, out int len_send, out int len_rcvd, out PayloadVerMan msg_ver)
        {
            len_send = LenSend.EXTSERVER_GET_INMODDATA;
            len_rcvd = LenRcvd.EXTSERVER_ACK_INMODDATA;
            msg_ver = PayloadVerMan.wMsgID;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG)) { len_send = 3; len_rcvd = 242; msg_ver = PayloadVerMan.Standard; }
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.EXTSERVER_GET_INMODDATA;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                send_data[2] = (byte)((byte)ch & 0x3F);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                send_data[6] = (byte)iPg;
                Array.Copy(BitConverter.GetBytes((Int16)ch), 0, send_data, 7, 2);
            }
            return ErrorLog.SUCCESS;
        }
        /// <summary>
        /// Uses the same layout as the input-module request but has no page byte, so byte 6 stays
        /// zero.
        /// </summary>
        public static ErrorLog Create_GetOutModuleExternalChange(uint rev, int idMsg, int ch, out byte[] send_data, out int len_send, out int len_rcvd, out PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.EXTSERVER_GET_OUTMODDATA;
            len_rcvd = LenRcvd.EXTSERVER_ACK_OUTMODDATA;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG)) { msg_ver = PayloadVerMan.Standard; len_send = 3; len_rcvd = 242; }
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.EXTSERVER_GET_OUTMODDATA;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                send_data[2] = (byte)((byte)ch & 0x3F);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((Int16)ch), 0, send_data, 7, 2);
            }
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Although the parameters are ref, send_data is replaced by a new array, so the caller's
        /// array is discarded. Byte 2 is 1 to enable and 0 to disable.
        /// </summary>
        public static ErrorLog Create_SendEnableCustomDeviceConf(ProtocolTypeMan protocol, bool bEnable, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.DEVICE_SET_CUSTOMDEFCONF;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_SET_CUSTOMDEFCONF;
            send_data[2] = (byte)(bEnable ? 0x01 : 0x00);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// pos must hold at least eight entries, which go to bytes 2..9; a shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static ErrorLog Create_SendCurrSelHWPreset(ProtocolTypeMan protocol, int[] pos, bool bTmpLoad, bool bOnlyUnmemData, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.PRESETHW_SET_CURRSEL;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.PRESETHW_SET_CURRSEL;
            for (int i = 0; i < 8; i++)
            {
                send_data[2 + i] = (byte)pos[i];
            }
            // Bit 0 of byte 10 is set when bTmpLoad is false, and bit 1 carries bOnlyUnmemData. So
            // bTmpLoad false with bOnlyUnmemData true gives 0x03.
            send_data[10] = (byte)(bTmpLoad ? 0x00 : 0x01);
            send_data[10] += (byte)((bOnlyUnmemData ? 0x01 : 0x00) << 1);
            return ErrorLog.SUCCESS;
        }
        public static ErrorLog Create_GetCurrSelHWPreset(ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.PRESETHW_GET_CURRSEL;
            len_rcvd = LenRcvd.PRESETHW_ACK_CURRSEL;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.PRESETHW_GET_CURRSEL;
            return ErrorLog.SUCCESS;
        }
        /// <summary>
        /// Only the expected reply length depends on the revision: firmware before
        /// SOLNEREX_TYPE40_phase2 answers with 229 bytes.
        /// </summary>
        public static ErrorLog Create_GetBlockInfoHWPreset(uint rev, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.PRESETHW_GET_BLOCKINFO;
            len_rcvd = LenRcvd.PRESETHW_ACK_BLOCKINFO;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.SOLNEREX_TYPE40_phase2))
            {
                len_rcvd = 229;
            }
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.PRESETHW_GET_BLOCKINFO;
            return ErrorLog.SUCCESS;
        }
        /// <summary>
        /// After the eight preset positions, each channel list becomes a 4-byte, 32-bit bitmap: FIR
        /// at 10..13, input EQ at 14..17, first output EQ at 18..21, output delay at 22..25, input
        /// gain at 26..29, crossover at 30..33, output gain at 34..37 and input delay at 38..41.
        /// Channel i sets bit i%8 of that bitmap's offset + i/8. A null list leaves its bits zero,
        /// and so do entries past the end of a short list.
        /// </summary>
        public static ErrorLog Create_SendSaveHWPreset(ProtocolTypeMan protocol, uint rev, int[] pos, bool[] vch_fir, bool[] vch_eqin, bool[] vch_eqout1, bool[] vch_delayout, bool[] vch_gainin, bool[] vch_xover, bool[] vch_gainout, bool[] vch_delayin, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.PRESETHW_SAVE_CURRDATA;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            // Firmware before XOVER_HWPRESET gets a 33-byte frame. The crossover bitmap is gated
            // by the same revision check, so it is written only when the frame is not cut to 33
            // bytes.
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.XOVER_HWPRESET))
            {
                len_send = 33;
            }

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.PRESETHW_SAVE_CURRDATA;
            for (int i = 0; i < 8; i++)
            {
                send_data[2 + i] = (byte)pos[i];
            }
            for (int i = 0; i < 32; i++)
            {
                int idx = i / 8, div = i % 8;
                if (vch_fir != null && i < vch_fir.Length)
                {
                    send_data[10 + idx] += (byte)(((vch_fir[i]) ? 1 : 0) << div);
                }
                if (vch_eqin != null && i < vch_eqin.Length)
                {
                    send_data[14 + idx] += (byte)(((vch_eqin[i]) ? 1 : 0) << div);
                }
                if (vch_eqout1 != null && i < vch_eqout1.Length)
                {
                    send_data[18 + idx] += (byte)(((vch_eqout1[i]) ? 1 : 0) << div);
                }
                if (vch_delayout != null && i < vch_delayout.Length)
                {
                    send_data[22 + idx] += (byte)(((vch_delayout[i]) ? 1 : 0) << div);
                }
                // The last four lists are included only for firmware at or above the revision
                // named in each check; below it, their bytes stay zero.
                if (rev >= (uint)CommonDef.GetFWRevChange(RevChange.GAININ_HWPRESET) && vch_gainin != null && i < vch_gainin.Length)
                {
                    send_data[26 + idx] += (byte)(((vch_gainin[i]) ? 1 : 0) << div);
                }
                if (rev >= (uint)CommonDef.GetFWRevChange(RevChange.XOVER_HWPRESET) && vch_xover != null && i < vch_xover.Length)
                {
                    send_data[30 + idx] += (byte)(((vch_xover[i]) ? 1 : 0) << div);
                }
                if (rev >= (uint)CommonDef.GetFWRevChange(RevChange.SOLNEREX_TYPE40) && vch_gainout != null && i < vch_gainout.Length)
                {
                    send_data[34 + idx] += (byte)(((vch_gainout[i]) ? 1 : 0) << div);
                }
                if (rev >= (uint)CommonDef.GetFWRevChange(RevChange.SOLNEREX_TYPE40_phase2) && vch_delayin != null && i < vch_delayin.Length)
                {
                    send_data[38 + idx] += (byte)(((vch_delayin[i]) ? 1 : 0) << div);
                }
            }
            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_SendConnectionFlag(ProtocolTypeMan protocol, uint rev, bool bDisconnectExt, bool bSetSync, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.MISC_SEND_CONNFLAG;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.MISC_SEND_CONNFLAG;
            send_data[2] = (byte)(bDisconnectExt ? 0x01 : 0x00);
            // Bit 0 of byte 2 is the disconnect flag. Bit 1 (sync) is added only for firmware at
            // or after ENDSYNCMSG.
            if (rev >= (uint)CommonDef.GetFWRevChange(RevChange.ENDSYNCMSG))
            {
                send_data[2] += (byte)(bSetSync ? 0x02 : 0x00);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// A primary-opcode request whose byte 1 is the curve type masked to 3 bits.
        /// </summary>
        public static ErrorLog Create_GetNoiseMaskingRealTimeCurve(NMRealTimeCurve type, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.INMOD_GET_NMRTCURVE;
            len_rcvd = LenRcvd.INMOD_ACK_NMRTCURVE;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.INMOD_GET_NMRTCURVE;
            send_data[1] = (byte)((int)type & 0x07);
            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_GetNMIdentPath(int lv, int ch, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.IDENT_GET_NMPATH_DLY;
            len_rcvd = LenRcvd.IDENT_ACK_NMPATH_DLY;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.IDENT_GET_NMPATH_DLY;
            // Packs lv into bits 4..6 and ch into the low nibble, so lv 2 with ch 5 gives 0x25.
            send_data[1] = (byte)(((lv & 0x07) << 4) + (ch & 0x0F));
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Has three layouts by revision: 67 bytes before NEWTESTHEDD, 111 bytes from NEWTESTHEDD
        /// up to HLMSG, and the full message-ID frame after that. Input pin i is paired with output
        /// pin i for the first min(pin_in.Count, pin_out.Count) entries, so extra entries in the
        /// longer list are dropped.
        /// </summary>
        public static ErrorLog Create_StartAutoTest(ProtocolTypeMan protocol, uint rev, int idMsg, List<int> pin_in, List<int> pin_out, double? outlevel, bool bOutLvl_dB, out byte[] send_data, out int len_send, out int len_rcvd, out PayloadVerMan msg_ver)
        {
            len_send = LenSend.DEVICE_STARTTEST;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            msg_ver = PayloadVerMan.wMsgID;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.NEWTESTHEDD)) { len_send = 67; msg_ver = PayloadVerMan.Standard; }
            else if (rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG)) { len_send = 111; msg_ver = PayloadVerMan.Standard; }
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_STARTTEST;
            if (rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                // When either list is null, no pairs are sent: count stays 0 and byte 3 is set to
                // 0x80.
                if (pin_in == null || pin_out == null) send_data[3] = 0x80;
                else
                {
                    int count = Math.Min(pin_in.Count, pin_out.Count);
                    send_data[2] = (byte)count;
                    for (int i = 0; i < count; i++)
                    {
                        // Pins are masked to 6 bits and written to bytes 3..34 (inputs) and 35..66
                        // (outputs), and unused slots are filled with 0x3F. Only 32 pairs fit
                        // before one table runs into the next.
                        send_data[3 + i] = (byte)(pin_in[i] & 0x3F);
                        send_data[35 + i] = (byte)(pin_out[i] & 0x3F);
                    }
                    for (int i = count; i < 32; i++) { send_data[3 + i] = 0x3F; send_data[35 + i] = 0x3F; }
                    if (rev >= (uint)CommonDef.GetFWRevChange(RevChange.NEWTESTHEDD))
                    {
                        // The output-level flags are folded into the high bits of the first two
                        // input-pin bytes. Adding 0x40 to byte 3 marks that a level follows at
                        // bytes 67..70, and adding 0x40 to byte 4 carries bOutLvl_dB. The level is
                        // sent as linear amplitude 10^(dB/20), so -20 dB becomes 0.1.
                        if (outlevel != null)
                        {
                            send_data[3] += 0x40;
                            Array.Copy(BitConverter.GetBytes((float)Math.Pow(10.0, (double)outlevel / 20.0)), 0, send_data, 67, 4);
                        }
                        if (bOutLvl_dB) send_data[4] += 0x40;
                    }
                }
            }
            else
            {
                // Message-ID layout: count at byte 13, and a flag byte 14 holding 0x80 for no
                // pins, 0x40 when a level is present and 0x20 for bOutLvl_dB. The linear level
                // goes at 15..18, and up to 32 Int16 input pins from byte 19 and output pins from
                // byte 83.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                if (pin_in == null || pin_out == null) send_data[14] = 0x80;
                else
                {
                    int count = Math.Min(pin_in.Count, pin_out.Count);
                    send_data[13] = (byte)count;
                    // Bytes 19..146 are set to 0xFF first, so every unused pin slot reads 0xFFFF.
                    for (int i = 19; i < 147; i++) send_data[i] = 0xFF;
                    for (int i = 0; i < count; i++)
                    {
                        Array.Copy(BitConverter.GetBytes((Int16)pin_in[i]), 0, send_data, 19 + (2 * i), 2);
                        Array.Copy(BitConverter.GetBytes((Int16)pin_out[i]), 0, send_data, 83 + (2 * i), 2);
                    }
                    if (outlevel != null)
                    {
                        send_data[14] += 0x40;
                        Array.Copy(BitConverter.GetBytes((float)Math.Pow(10.0, (double)outlevel / 20.0)), 0, send_data, 15, 4);
                    }
                    if (bOutLvl_dB) send_data[14] += 0x20;
                }
            }
            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_GetTestReport(int iPath, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.DEVICE_GET_REPORTTEST;
            len_rcvd = LenRcvd.DEVICE_ACK_REPORTTEST;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_GET_REPORTTEST;
            // Only the low 6 bits of the path index are sent.
            send_data[2] = (byte)(iPath & 0x3F);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Each list is written independently, so their lengths need not match. Byte 2 ends up
        /// holding pin_out.Count whenever pin_out is non-null, and pin_in.Count only when pin_out
        /// is null.
        /// </summary>
        public static ErrorLog Create_StartGPIOTest(uint rev, List<int> pin_in, List<int> pin_out, int[] fixed_val, int fixed_time, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.DEVICE_SET_GPIOTEST;
            len_rcvd = LenRcvd.DEVICE_ACK_GPIOTEST;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_SET_GPIOTEST;
            // All 32 input slots (bytes 3..34) and output slots (bytes 35..66) start at 0x3F, so
            // unused entries keep that value.
            for (int i = 0; i < 32; i++) { send_data[3 + i] = 0x3F; send_data[35 + i] = 0x3F; }
            if (pin_in != null)
            {
                send_data[2] = (byte)pin_in.Count;
                for (int i = 0; i < pin_in.Count; i++)
                    send_data[3 + i] = (byte)(pin_in[i] & 0x3F);
            }
            if (pin_out != null)
            {
                send_data[2] = (byte)pin_out.Count;
                for (int i = 0; i < pin_out.Count; i++)
                    send_data[35 + i] = (byte)(pin_out[i] & 0x3F);
            }
            // For firmware at or after FIXEDGPO, 0x40 is added to the first output slot as a flag.
            // Each output's fixed value then sets one bit in bytes 67..70, indexed by the output
            // channel number rather than its list position, so channel 10 sets bit 2 of byte 68.
            // fixed_val needs an entry for every output pin.
            if (rev >= (uint)CommonDef.GetFWRevChange(RevChange.FIXEDGPO) && fixed_val != null && pin_out != null)
            {
                send_data[35] += 0x40;
                for (int i = 0; i < pin_out.Count; i++)
                {
                    int chOut = pin_out[i];
                    int idx = chOut / 8, div = chOut % 8;
                    send_data[67 + idx] += (byte)((fixed_val[i] & 0x01) << div);
                }
                // The time is sent in units of 100 using integer division, so 1500 gives 15 and
                // 250 gives 2.
                send_data[71] = (byte)(fixed_time / 100);
            }
            return ErrorLog.SUCCESS;
        }
    }
}
