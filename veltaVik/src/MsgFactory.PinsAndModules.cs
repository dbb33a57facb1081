/*
 * Builds command payloads for group enables, display freeze, live-memory sync, input and output
 * pin settings, pin labels and mutes, codec settings, output module routing and the output
 * hardware limiter. Every method here fills a fresh send_data array, sets len_send to its size and
 * len_rcvd to the acknowledgement length for the chosen protocol, and returns SUCCESS. Several
 * methods compare the firmware revision rev against CommonDef.GetFWRevChange thresholds to choose
 * between shorter older layouts and a newer layout. The newer layout carries idMsg at offsets 2 to
 * 5 and puts most fields from offset 13. Where msg_ver is an output, it reports which layout was
 * built: Standard or wMsgID.
 */
using System;
using Shared;
using CommonDefLibrary;
using DevOpcode = CommonDefLibrary.DevOpcode;
using PinInInfo = Shared.PinInInfo;

namespace veltaVik
{
    public partial class MsgFactory
    {
        /// <summary>
        /// Encodes one group's enable flags. msg_ver starts as wMsgID and drops to Standard for
        /// either of the two older layouts: three bytes or fifty bytes.
        /// </summary>
        public static ErrorLog Create_SendGroupParamsEnable(ProtocolTypeMan protocol, uint rev, int idMsg, bool bUDPMsg, int idx, uint color, GroupPresetParams param, out byte[] send_data,
            out int len_send, out int len_rcvd, out PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.GROUP_SET_ENABLE;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            // bUDPMsg only affects the three-byte form. With it set, old firmware falls through to
            // the else-if and, when rev is below SOLNEREX_VCB, gets the fifty-byte Standard form
            // instead.
            if (rev < CommonDef.GetFWRevChange(RevChange.PROTnRIPPLE) && !bUDPMsg)
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 3; //Opcode : GROUP_ENABLE + group index + enable
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 50; 
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.GROUP_SET_ENABLE;
            // Both older layouts use the same bytes, group index at 1 and flags at 2. The
            // fifty-byte form therefore leaves everything after byte 2 zero.
            if (rev < CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))
            {
                send_data[1] = (byte)idx;
                // Each flag lands on its own bit of a zeroed byte, so the additions act like a
                // bitwise OR: bit 0 gain, bit 1 delay, bit 2 EQ, and bit 3 set when NOT bypassed.
                // For example, gain and EQ enabled and not bypassed gives 1 + 4 + 8 = 13.
                send_data[2] += (byte)((param.bEnableGAIN == true ? 1 : 0) & 1);
                send_data[2] += (byte)(((param.bEnableDELAY == true ? 1 : 0) & 1) << 1);
                send_data[2] += (byte)(((param.bEnableEQ == true ? 1 : 0) & 1) << 2);
                send_data[2] += (byte)(((param.bBypass == true ? 0 : 1) & 1) << 3);
                // The mute bit (bit 4) is only sent to firmware at or above MUTEGROUP; older
                // firmware always sees it clear.
                if (rev >= CommonDef.GetFWRevChange(RevChange.MUTEGROUP))
                {
                    send_data[2] += (byte)(((param.bMute == true ? 1 : 0) & 1) << 4);
                }
            }
            else
            {
                // In the newer layout, idMsg fills bytes 2 to 5 in BitConverter's host byte order
                // and byte 6 stays zero. The group index goes to byte 7, and the same flag bits as
                // the older layout go to byte 13, with mute always included.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                send_data[7] = (byte)idx;
                send_data[13] += (byte)((param.bEnableGAIN == true ? 1 : 0) & 1);
                send_data[13] += (byte)(((param.bEnableDELAY == true ? 1 : 0) & 1) << 1);
                send_data[13] += (byte)(((param.bEnableEQ == true ? 1 : 0) & 1) << 2);
                send_data[13] += (byte)(((param.bBypass == true ? 0 : 1) & 1) << 3);
                send_data[13] += (byte)(((param.bMute == true ? 1 : 0) & 1) << 4);
                send_data[14] = (byte)param.nMod;
                // From GROUP_COLOR, the low 24 bits of color follow at bytes 15 to 17, lowest byte
                // first: 0x00AABBCC gives 0xCC, 0xBB, 0xAA. The top byte of color is dropped.
                if (rev >= CommonDef.GetFWRevChange(RevChange.GROUP_COLOR))
                {
                    send_data[15] = (byte)(color & 0xFF);
                    send_data[16] = (byte)((color >> 8) & 0xFF);
                    send_data[17] = (byte)((color >> 16) & 0xFF);
                }
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Needs no revision check: the opcode is followed by 1 to freeze or 0 to release.
        /// </summary>
        public static ErrorLog Create_SendFreezeDisplay(ProtocolTypeMan protocol, bool bFreeze, out byte[] send_data,
            out int len_send, out int len_rcvd)
        {
            len_send = LenSend.DISPLAY_SEND_FREEZE;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.DISPLAY_SEND_FREEZE;
            send_data[1] = (byte)((bFreeze == true ? 1 : 0) & 1);

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Encodes the current live memory and which live memories are unused into one byte after
        /// the opcode.
        /// </summary>
        public static ErrorLog Create_InitSync(ProtocolTypeMan protocol, uint rev, bool[] bLiveUsed, int curr_live, ref byte[] send_data,
            ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.MISC_SEND_INITSYNC;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.MISC_SEND_INITSYNC;
            // Firmware below MASTERGAIN expects a literal opcode byte in place of
            // MISC_SEND_INITSYNC; the data byte is the same either way.
            if (rev < CommonDef.GetFWRevChange(RevChange.MASTERGAIN))
            {
                send_data[0] = 0xe6;
            }

            // Bits 0 to 2 take curr_live (higher bits dropped). Bits 3 to 7 take entries 1 to 5 of
            // bLiveUsed, each set when that memory is NOT in use. bLiveUsed[0] is not read, and
            // the array needs at least six entries. Example: curr_live 2 with only entry 2 unused
            // gives 2 + (1 << 4) = 18.
            send_data[1] = (byte)(curr_live & 0x07);
            for (int i = 1; i < 6; i++)
            {
                send_data[1] += (byte)(((bLiveUsed[i] == true ? 0 : 1) & 1) << (3 + (i - 1)));
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Encodes an input pin's enable, mute, solo and source selection using one of four layouts
        /// chosen by rev. These are 2 bytes below SOURCESnMORE, 3 below MATRIX_MOD, 33 below HLMSG,
        /// and otherwise LenSend.PININ_SET_DATA with a message ID. msg_ver is Standard for the
        /// first three.
        /// </summary>
        public static ErrorLog Create_SendInputPinSettings(ProtocolTypeMan protocol, uint rev, int idMsg, int lv, int ch, int iCh, PinInInfo pinin,
            out byte[] send_data, out int len_send, out int len_rcvd, ref PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.PININ_SET_DATA;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            if (rev < CommonDef.GetFWRevChange(RevChange.SOURCESnMORE))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 2; //Opcode : PININ_SET + Data
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 3; //Opcode : PININ_SET + Source Label + Data
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 33; //Opcode : OUTPUT_PININ_SET + Source Label + Data            
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.PININ_SET_DATA;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                // Byte 1 packs the local channel iCh in bits 0 to 3, enable in bit 4 and mute in
                // bit 5. For example, iCh 3, enabled and muted gives 3 + 16 + 32 = 51.
                send_data[1] = (byte)((((pinin.mute == true ? 1 : 0) & 1) << 5) + (((pinin.enable == true ? 1 : 0) & 1) << 4) + (iCh & 0x0f));
                // Solo uses bit 6 only from CHANNELSOLO_ONDSP on.
                if (rev >= CommonDef.GetFWRevChange(RevChange.CHANNELSOLO_ONDSP))
                {
                    send_data[1] += (byte)(((pinin.solo == true ? 1 : 0) & 1) << 6);
                }
                // Each later field is written only once rev reaches the revision that also made
                // the array long enough for it. The six-bit source index goes to byte 2 from
                // SOURCESnMORE, and the six-bit source side to byte 3 from MATRIX_MOD.
                if (rev >= CommonDef.GetFWRevChange(RevChange.SOURCESnMORE))
                {
                    send_data[2] = (byte)(pinin.source_idx & 0x3f);
                }
                if (rev >= CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                {
                    send_data[3] = (byte)((int)pinin.source_side & 0x3f);
                }
            }
            else
            {
                // In the newer layout, idMsg goes to bytes 2 to 5 and the absolute channel ch to
                // bytes 7 and 8 as 16 bits. Flags go to byte 13 at the same bit positions as byte
                // 1 above but without the channel nibble. Source side goes to byte 15 and a 16-bit
                // source index to bytes 16 and 17.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((short)ch), 0, send_data, 7, 2);
                send_data[13] = (byte)(((pinin.enable == true ? 1 : 0) & 1) << 4);
                send_data[13] += (byte)(((pinin.mute == true ? 1 : 0) & 1) << 5);
                send_data[13] += (byte)(((pinin.solo == true ? 1 : 0) & 1) << 6);
                send_data[15] = (byte)((int)pinin.source_side & 0x3f);
                Array.Copy(BitConverter.GetBytes((short)pinin.source_idx), 0, send_data, 16, 2);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Sends up to DSPNAME_MAXLEN characters of name after the opcode and channel byte; each
        /// char is cut to its low byte and trailing bytes stay zero. Both directions use the input
        /// label length LenSend.PININ_SET_LABEL.
        /// </summary>
        public static ErrorLog Create_SendPinLabel(ProtocolTypeMan protocol, int direction, int lv, int ch, char[] name, out byte[] send_data,
            out int len_send, out int len_rcvd)
        {
            len_send = LenSend.PININ_SET_LABEL;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            // direction 0 selects the input label opcode; any other value selects the output one.
            if (direction == 0)
            {
                send_data[0] = DevOpcode.PININ_SET_LABEL;
            }
            else
            {
                send_data[0] = DevOpcode.PINOUT_SET_LABEL;
            }
            // Only the low four bits of ch are sent.
            send_data[1] = (byte)(ch & 0x0f);
            int idx = Math.Min(CommonDef.DSPNAME_MAXLEN, name.Length);
            for (int i = 0; i < idx; i++)
            {
                send_data[2 + i] = (byte)(name[i]);
            }


            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Mutes or unmutes all pins of one direction at once by writing four mask bytes that are
        /// all 0xFF or all 0x00. Below HLMSG the message is six bytes in Standard form. Otherwise
        /// it takes the direction's LenSend length and carries idMsg and the page.
        /// </summary>
        public static ErrorLog Create_SendAllPinMute(ProtocolTypeMan protocol, uint rev, int idMsg, int iPg, int direction, bool bMute,
            ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;
            if (direction == 0)
            {
                len_send = LenSend.PININ_SET_MUTE;
            }
            else
            {
                len_send = LenSend.PINOUT_SET_MUTE;
            }
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 6; //Secondary Message Opcode + Message Opcode + Mute value of 4 pins
                msg_ver = PayloadVerMan.Standard;
            }
            send_data = new byte[len_send];

            // Both forms start with the SECONDARY_MSG_SET marker and put the real opcode in byte
            // 1.
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            if (direction == 0)
            {
                send_data[1] = DevOpcode.PININ_SET_MUTE;
            }
            else
            {
                send_data[1] = DevOpcode.PINOUT_SET_MUTE;
            }
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                for (int i = 0; i < 4; i++)
                {
                    send_data[2 + i] = (byte)(bMute == true ? 0xff : 0x00);
                }
            }
            else
            {
                // In the newer layout, idMsg goes to bytes 2 to 5, page iPg to byte 6 and the mask
                // bytes to 13 to 16.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                send_data[6] = (byte)iPg;
                for (int i = 0; i < 4; i++)
                {
                    send_data[13 + i] = (byte)(bMute == true ? 0xff : 0x00);
                }
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Uses the same framing as Create_SendAllPinMute but builds the mask bytes from a per-pin
        /// array instead of one value.
        /// </summary>
        public static ErrorLog Create_SendPinMute(ProtocolTypeMan protocol, uint rev, int idMsg, int iPg, int direction, bool[] bMute,
            ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;
            if (direction == 0)
            {
                len_send = LenSend.PININ_SET_MUTE;
            }
            else
            {
                len_send = LenSend.PINOUT_SET_MUTE;
            }
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 6; //Secondary Message Opcode + Message Opcode + Mute value of 4 pins
                msg_ver = PayloadVerMan.Standard;
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            if (direction == 0)
            {
                send_data[1] = DevOpcode.PININ_SET_MUTE;
            }
            else
            {
                send_data[1] = DevOpcode.PINOUT_SET_MUTE;
            }

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                // At most 32 entries are read. Entry i sets bit i % NUMCHDSP_MAX of mask byte i /
                // NUMCHDSP_MAX, and false entries leave their bit clear. Mask bytes start at
                // offset 2 here.
                int idx = Math.Min(bMute.Length, 32);
                for (int i = 0; i < idx; i++)
                {
                    int j = i / CommonDef.NUMCHDSP_MAX;
                    int k = i % CommonDef.NUMCHDSP_MAX;
                    if (bMute[i] == true)
                    {
                        send_data[2 + j] += (byte)(1 << k);
                    }
                }
            }
            else
            {
                // In the newer layout, idMsg goes to bytes 2 to 5 and the page to byte 6, and the
                // same mask packing starts at byte 13.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                send_data[6] = (byte)iPg;
                int idx = Math.Min(bMute.Length, 32);
                for (int i = 0; i < idx; i++)
                {
                    int j = i / CommonDef.NUMCHDSP_MAX;
                    int k = i % CommonDef.NUMCHDSP_MAX;
                    if (bMute[i] == true)
                    {
                        send_data[13 + j] += (byte)(1 << k);
                    }
                }
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Encodes an input codec's switches and two gains. Before CODEC_BALUNBAL the message is
        /// ten bytes and has no balanced flag.
        /// </summary>
        public static ErrorLog Create_SendInputCodecData(ProtocolTypeMan protocol, uint rev, int lv, int ch, CodecInInfo info, bool bGainUMVolt, bool bPhGainUMVolt,
            out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.PININ_SET_CODECDATA;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            if (rev < CommonDef.GetFWRevChange(RevChange.CODEC_BALUNBAL))
            {
                len_send = 10;
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.PININ_SET_CODECDATA;
            send_data[1] = (byte)(ch & 0x0f);
            // Byte 1 keeps the channel in bits 0 to 3 and adds line boost (bit 4), phantom (bit
            // 5), phantom reduction (bit 6) and SPDIF toslink (bit 7).
            send_data[1] += (byte)(((info.bLineBoost == true ? 1 : 0) & 1) << 4);
            send_data[1] += (byte)(((info.bPhantom == true ? 1 : 0) & 1) << 5);
            send_data[1] += (byte)(((info.bPhReduction == true ? 1 : 0) & 1) << 6);
            send_data[1] += (byte)(((info.bSPDIFtoslink == true ? 1 : 0) & 1) << 7);
            // Each gain is sent as a 32-bit float: gain in bytes 2 to 5, phGain in 6 to 9. When
            // its UMVolt flag is false, the value is taken as decibels and converted with
            // 10^(dB/20), so 6 dB becomes about 1.995 and 0 dB becomes 1.0. When the flag is true,
            // the value is sent unchanged.
            float val = (float)info.gain;
            if (bGainUMVolt == false)
            {
                val = (float)Math.Pow(10, val / 20.0);  //dB to linear gain
            }
            Array.Copy(BitConverter.GetBytes(val), 0, send_data, 2, 4);
            val = (float)info.phGain;
            if (bPhGainUMVolt == false)
            {
                val = (float)Math.Pow(10, val / 20.0);  //dB to linear gain
            }
            Array.Copy(BitConverter.GetBytes(val), 0, send_data, 6, 4);
            // The balanced flag at byte 10 exists only from CODEC_BALUNBAL on, matching the longer
            // message.
            if (rev >= CommonDef.GetFWRevChange(RevChange.CODEC_BALUNBAL))
            {
                send_data[10] = (byte)((info.bBalanced == true ? 1 : 0) & 1);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Describes, for one page of NUMCHDSP_MAX output channels, which crossover and band feeds
        /// each channel and which channels are muted. Below _16CHANNEL the message is eleven bytes,
        /// with crossover and band packed into one nibble pair per channel. Otherwise crossover and
        /// band go to separate bytes.
        /// </summary>
        public static ErrorLog Create_SendOutModuleSettings(ProtocolTypeMan protocol, uint rev, XoverMap[] map, bool[] mute, int iPg, out byte[] send_data,
            out int len_send, out int len_rcvd)
        {
            len_send = LenSend.OUTMOD_SET_CONFIG;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
            {
                len_send = 11;
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.OUTMOD_SET_CONFIG;
            send_data[1] = 0xFF;
            for (int i = 0; i < CommonDef.NUMCHDSP_MAX; i++)
            {
                // These are the crossover and band values kept when a channel has no match. The
                // three revision tests are separate ifs, so the last one that holds wins, and any
                // rev below HLMSG ends with 63. Below _16CHANNEL the value is masked to its low
                // nibble, and 15 and 63 both give 15.
                byte bXover = 255;
                byte bBand = 255;
                if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                {
                    bXover = 15;
                    bBand = 15;
                }
                if (rev < CommonDef.GetFWRevChange(RevChange._32CHANNEL))
                {
                    bXover = 63;
                    bBand = 63;
                }
                if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
                {
                    bXover = 63;
                    bBand = 63;
                }
                bool bFind = false;
                // Searches crossovers j, then bands k, for the first band_outch entry equal to the
                // absolute channel i + iPg * NUMCHDSP_MAX; the first match wins and ends both
                // loops. The band loop bound comes from map[0], so every map entry is walked with
                // the first entry's band count.
                for (int j = 0; j < map.Length; j++)
                {
                    for (int k = 0; k < map[0].band_outch.Length; k++)
                    {
                        if (map[j].band_outch[k] == (i + (iPg * CommonDef.NUMCHDSP_MAX)))
                        {
                            bXover = (byte)j;
                            bBand = (byte)k;
                            bFind = true;
                            break;
                        }
                    }
                    if (bFind == true)
                    {
                        break;
                    }
                }
                // Bit i of byte 2 is set for each muted channel on the page.
                send_data[2] += (byte)(((mute[i] == true ? 1 : 0) & 1) << i);
                // Below _16CHANNEL, byte 3 + i holds crossover in the low nibble and band in the
                // high nibble; crossover 2 with band 1 gives 0x12. Later revisions put crossover
                // at 3 + i and band at 11 + i, masked to six bits until HLMSG and whole bytes
                // after.
                if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                {
                    send_data[3 + i] = (byte)(bXover & 0x0f);
                    send_data[3 + i] += (byte)((bBand & 0x0f) << 4);
                }
                else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
                {
                    send_data[3 + i] = (byte)(bXover & 0x3f);
                    send_data[11 + i] = (byte)(bBand & 0x3f);
                }
                else
                {
                    send_data[3 + i] = (byte)bXover;
                    send_data[11 + i] = (byte)bBand;
                }

            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Encodes an output pin's enable, limiter, amplifier, mute, solo, module and passthrough
        /// settings. Below MATRIX_MOD the message is seven bytes and below HLMSG forty-one, both
        /// Standard. Otherwise it takes LenSend.PINOUT_SET_DATA with a message ID.
        /// </summary>
        public static ErrorLog Create_SendOutputPinSettings(ProtocolTypeMan protocol, uint rev, int idMsg, int lv, int iCh, int ch, PinOutInfo pinout, PinAmpliConfig ampli_info,
            ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            len_send = LenSend.PINOUT_SET_DATA;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            msg_ver = PayloadVerMan.wMsgID;
            if (rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
            {
                len_send = 7; //output_pin_data's struct size
                msg_ver = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 41; //output_pin_data's struct size
                msg_ver = PayloadVerMan.Standard;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.PINOUT_SET_DATA;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                int outmod = pinout.outmod;
                // Before MATRIX_MOD, an outmod of -1 is replaced by ch. The pin is then sent
                // disabled, because enable is cleared before byte 1 is built.
                if (rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD) && outmod == -1)
                {
                    outmod = ch;
                    pinout.enable = false;
                }
                // Byte 1 holds iCh in bits 0 to 3, enable in bit 4 and limiter enable in bit 5.
                // Byte 2 holds the module index in four bits below _16CHANNEL and six bits after.
                send_data[1] = (byte)((((pinout.ampl.bLimiterEnable == true ? 1 : 0) & 1) << 5) + (((pinout.enable == true ? 1 : 0) & 1) << 4) + (iCh & 0x0f));
                if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                {
                    send_data[2] = (byte)(outmod & 0x0f);
                }
                else
                {
                    send_data[2] = (byte)(outmod & 0x3f);
                }
                // Below AMPLIENABLE_osLV, the amplifier's power mute and power down fill bits 6
                // and 7 of byte 1. Its enable goes to byte 2 just above the module index: bit 4
                // below _16CHANNEL, bit 6 after.
                if (rev < CommonDef.GetFWRevChange(RevChange.AMPLIENABLE_osLV))
                {
                    send_data[1] += (byte)(((ampli_info.powerdown == true ? 1 : 0) & 1) << 7);
                    send_data[1] += (byte)(((ampli_info.powermute == true ? 1 : 0) & 1) << 6);
                    if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                    {
                        send_data[2] += (byte)(((ampli_info.enable == true ? 1 : 0) & 1) << 4);
                    }
                    else
                    {
                        send_data[2] += (byte)(((ampli_info.enable == true ? 1 : 0) & 1) << 6);
                    }
                }

                if (rev < CommonDef.GetFWRevChange(RevChange.MOVEGAINAMPLI))
                {
                    // Below MOVEGAINAMPLI, the amplifier gain goes to bytes 3 to 6 as a 32-bit
                    // float computed as 10 to the power gain / 20.
                    Array.Copy(BitConverter.GetBytes((float)Math.Pow(10, ampli_info.gain / 20)), 0, send_data, 3, 4);
                }
                // From MATRIX_MOD on, mute takes bit 7 of byte 2 and solo takes bit 0 of byte 3.
                if (rev >= CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                {
                    send_data[2] += (byte)(((pinout.mute == true ? 1 : 0) & 1) << 7);
                    send_data[3] += (byte)((pinout.solo == true ? 1 : 0) & 1);
                }
                if (rev >= CommonDef.GetFWRevChange(RevChange.PIN_PASSTHROUGH))
                {
                    // With a pairing, byte 3 gets bit 1 set and the index shifted into bits 2 to
                    // 7: pt_index 5 gives (5 << 2) | 2 = 22. Indexes above 63 lose their top bits
                    // in the byte cast. Without a pairing, bits 2 to 7 are all set and bit 1 stays
                    // clear.
                    if (pinout.pt_index >= 0)
                    {
                        send_data[3] += (byte)(((byte)(pinout.pt_index)) << 2 | 0x02); //on bits, exists pairing passthrough
                    }
                    else
                    {
                        send_data[3] += (byte)(0xfc); //off bits, not exists pairing passthrough
                    }
                }
            }
            else
            {
                // In the newer layout, idMsg goes to bytes 2 to 5 and ch to bytes 7 and 8 as 16
                // bits. The flag byte at 13 holds solo in bit 0, pairing present in bit 1, enable
                // in bit 4, limiter enable in bit 5 and mute in bit 7. outmod and pt_index follow
                // as 16-bit values at 14 and 16, so a pt_index of -1 is sent as all ones.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((short)ch), 0, send_data, 7, 2);
                send_data[13] = (byte)(((pinout.ampl.bLimiterEnable == true ? 1 : 0) << 5) /*OUTPUT_PIN_AMPLIENABLE_osLV*/+ ((pinout.enable == true ? 1 : 0) << 4)); //OUTPUT_PIN_ENABLE
                send_data[13] += (byte)(((pinout.mute == true ? 1 : 0) << 7)); //OUTPUT_PIN_MUTE
                send_data[13] += (byte)((pinout.solo == true ? 1 : 0)); //OUTPUT_PIN_SOLO
                send_data[13] += (byte)((pinout.pt_index >= 0 ? 1 : 0) << 1); //OUTPUT_PIN_EXIST_PTDANTE
                Array.Copy(BitConverter.GetBytes((short)pinout.outmod), 0, send_data, 14, 2);
                Array.Copy(BitConverter.GetBytes((short)pinout.pt_index), 0, send_data, 16, 2);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Byte 1 carries the channel (bits 0 to 3), toslink (bit 4) and, from CODEC_BALUNBAL,
        /// balanced (bit 7). The gain follows in bytes 2 to 5, converted from decibels to a linear
        /// float, 10^(gain/20). Unlike the input codec, there is no option to send the gain
        /// unconverted.
        /// </summary>
        public static ErrorLog Create_SendOutputCodecData(ProtocolTypeMan protocol, uint rev, int lv, int ch, CodecOutInfo info,
            ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.PINOUT_SET_CODECDATA;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.PINOUT_SET_CODECDATA;
            send_data[1] = (byte)(ch & 0x0f);
            send_data[1] += (byte)(((info.bSPDIFtoslink == true ? 1 : 0) & 1) << 4);
            if (rev >= CommonDef.GetFWRevChange(RevChange.CODEC_BALUNBAL))
            {
                send_data[1] += (byte)(((info.bBalanced == true ? 1 : 0) & 1) << 7);
            }
            Array.Copy(BitConverter.GetBytes((float)Math.Pow(10, info.gain / 20)), 0, send_data, 2, 4);

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Encodes the output hardware limiter. Below ATTACKTIME the message is fourteen bytes and
        /// below RMSTH_inHWLIM eighteen, both Standard. Otherwise it takes
        /// LenSend.PINOUT_SET_LIMITERHW with a message ID.
        /// </summary>
        public static ErrorLog Create_SendOutputHWLimiter(ProtocolTypeMan protocol, uint rev, int idMsg, int ch, LimiterChannelParams param,
            ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.PINOUT_SET_LIMITERHW;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            if (rev < CommonDef.GetFWRevChange(RevChange.ATTACKTIME))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 14;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.RMSTH_inHWLIM))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 18;
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.PINOUT_SET_LIMITERHW;
            if (rev < CommonDef.GetFWRevChange(RevChange.RMSTH_inHWLIM))
            {
                // Older layouts put the local channel ch % NUMCHDSP_MAX in the low nibble of byte
                // 1. Peak threshold, release time and lookahead time follow as 32-bit floats at 2,
                // 6 and 10, plus attack time at 14 from ATTACKTIME on.
                int iCh = ch % CommonDef.NUMCHDSP_MAX;
                send_data[1] = (byte)((iCh) & 0x0f);
                Array.Copy(BitConverter.GetBytes((float)param.thPeak), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((float)param.release_time), 0, send_data, 6, 4);
                Array.Copy(BitConverter.GetBytes((float)param.lookahead_time), 0, send_data, 10, 4);
                if (rev >= CommonDef.GetFWRevChange(RevChange.ATTACKTIME))
                {
                    Array.Copy(BitConverter.GetBytes((float)param.attack_time), 0, send_data, 14, 4);
                }
            }
            else
            {
                // In the newer layout, idMsg goes to bytes 2 to 5 and the full ch to bytes 7 and 8
                // as 16 bits. Peak threshold, release, lookahead, attack and RMS threshold follow
                // as floats every four bytes from 13 to 32.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((short)ch), 0, send_data, 7, 2);
                Array.Copy(BitConverter.GetBytes((float)param.thPeak), 0, send_data, 13, 4);
                Array.Copy(BitConverter.GetBytes((float)param.release_time), 0, send_data, 17, 4);
                Array.Copy(BitConverter.GetBytes((float)param.lookahead_time), 0, send_data, 21, 4);
                Array.Copy(BitConverter.GetBytes((float)param.attack_time), 0, send_data, 25, 4);
                Array.Copy(BitConverter.GetBytes((float)param.thRMS), 0, send_data, 29, 4);
                // From ADVLIMITER on, byte 33 adds peak enable in bit 5, RMS enable in bit 6 and
                // bit 7 always set. On earlier firmware byte 33 stays zero.
                if (rev >= CommonDef.GetFWRevChange(RevChange.ADVLIMITER))
                {
                    send_data[33] += (byte)((param.bPeak == true ? 1 : 0) << 5/*OUTPUT_PIN_ENABLE_PEAK_LIMITER*/);
                    send_data[33] += (byte)((param.bRMS == true ? 1 : 0) << 6/*OUTPUT_PIN_ENABLE_RMS_LIMITER*/);
                    send_data[33] += 0x80; //Mark : OK_DATA
                }
            }

            return ErrorLog.SUCCESS;
        }        
    }
}
