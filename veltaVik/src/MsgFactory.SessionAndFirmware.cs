/*
 * Builds the byte commands sent to a device and reports how long each command and its expected
 * reply are. Each Create_ method allocates send_data and puts an opcode in byte 0. It then packs
 * its arguments into fixed offsets and bit fields, sets len_send and len_rcvd, and returns
 * ErrorLog.SUCCESS. Many layouts depend on comparing the firmware revision rev with thresholds
 * from CommonDef.GetFWRevChange, and Create_GetStreamingStatus hands older revisions to two
 * builders with older layouts. A private helper reads one equaliser band and converts decibel
 * values to linear gain. Two further methods pack 2-bit lock settings into the first seven bytes
 * of a caller's buffer.
 */
using CommonDefLibrary;
using System;

namespace veltaVik
{
    public partial class MsgFactory
    {
        /// <summary>
        /// Writes a secondary PRESETHW_SET_POTSEL message with sub-code 16 in byte 7 and the on/off
        /// state in bit 7 of byte 13. BitConverter writes idMsg into bytes 2 to 5 in the host's
        /// byte order, and byte 6 stays zero.
        /// </summary>
        public static ErrorLog Create_SetAsteriskCBPos(int idMsg, bool bON, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.PRESETHW_SET_POTSEL;
            len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.PRESETHW_SET_POTSEL;
            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            send_data[7] = 16;
            // The new array starts zeroed, so the OR leaves byte 13 as exactly 0x80 or 0x00.
            send_data[13] |= (byte)((bON == true) ? 0x80 : 0x00);

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Uses the same opcodes and length as Create_SetAsteriskCBPos but with sub-code 64, and
        /// puts nine positions in bytes 55 to 63. pos needs at least nine entries. Each value is
        /// cut to its low 8 bits, so 300 is sent as 44.
        /// </summary>
        public static ErrorLog Create_SendAsteriskPotSel(uint rev, int idMsg, int[] pos, double? vol, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.PRESETHW_SET_POTSEL;
            len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.PRESETHW_SET_POTSEL;
            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            send_data[7] = 64;
            for (int i = 0; i < 9; i++)
            {
                send_data[55 + i] = (byte)pos[i];
            }

            // The volume is written only when a value is given and the firmware has the
            // float-volume change; older firmware or a null vol sends only the positions.
            if (vol != null && rev >= CommonDef.GetFWRevChange(RevChange.HEDDVOLUME_FLOAT))
            {
                send_data[55] = 254; // KILL THE OTHER POTS COMMAND
                // Converts decibels to linear amplitude 10^(vol/20) and writes it as a 4-byte
                // float at bytes 64 to 67; for example -6 dB gives about 0.501 and 0 dB gives 1.0.
                Array.Copy(BitConverter.GetBytes((float)Math.Pow(10,(double)vol/20)), 0, send_data, 64, 4);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Asks for the pot selection. The real-position flag is honoured only from the
        /// SOLNEREX_CURRHWPOS revision; on older firmware bGetRealPos is ignored and byte 7 stays
        /// 0.
        /// </summary>
        public static ErrorLog Create_GetAsteriskPotSel(uint rev, int idMsg, bool bGetRealPos, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.PRESETHW_GET_POTSEL;
            len_rcvd = LenRcvd.PRESETHW_ACK_POTSEL;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.PRESETHW_GET_POTSEL;
            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            if (rev >= CommonDef.GetFWRevChange(RevChange.SOLNEREX_CURRHWPOS))
            {
                if (bGetRealPos == true)
                {
                    // Byte 7 is still zero here, so the addition sets it to exactly 1.
                    send_data[7] += 0x01; // request with real info
                }
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Builds the discovery broadcast. After the fixed flag bytes, the default discovery port
        /// goes into bytes 5 and 6 as a ushort in host byte order, so the buffer must be at least 7
        /// bytes long.
        /// </summary>
        public static ErrorLog Create_WhoIsThere(ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.BROADCAST_SEND_WHOISTHERE;
            len_rcvd = LenRcvd.BROADCAST_SEND_WHOISTHERE;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.BROADCAST_SEND_WHOISTHERE;
            send_data[1] = 0xFF; // H.L Not lost: Valid MAC 
            send_data[2] = 0x01; // multicast 
            send_data[3] = 0x00; // IP to ask
            send_data[4] = 0x00; // IP to ask

            // O Port
            Array.Copy(BitConverter.GetBytes((ushort)CommonDef.DEFAULT_SWPORT_DISC), 0, send_data, 5, 2);

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Selects a live memory for audio and one for data. The reply length depends on the
        /// protocol: high-level replies use the longer acknowledge length.
        /// </summary>
        public static ErrorLog Create_SendCurrLiveMem(ProtocolTypeMan protocol, uint rev, int lv_audio, int lv_data, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.LIVEMEM_SET_CURRENT;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.LIVEMEM_SET_CURRENT;
            // Firmware older than MASTERGAIN expects opcode 237 in place of LIVEMEM_SET_CURRENT.
            if (rev < CommonDef.GetFWRevChange(RevChange.MASTERGAIN))
            {
                send_data[0] = 237;
            }
            // Bits 0 to 2 of byte 1 hold the audio memory index, so index 9 becomes 1.
            send_data[1] = (byte)(lv_audio & 0x07);
            // Only inside the window from IMPORTEXPORTPRESET up to just before SOURCE_inPRESET
            // does byte 1 use the transfer flag. If audio and data differ, byte 1 becomes the data
            // index plus bit 7 and the audio index is dropped. For example, audio 2 and data 5
            // give 0x85, while equal indexes leave byte 1 holding the audio index.
            if ((rev >= CommonDef.GetFWRevChange(RevChange.IMPORTEXPORTPRESET))
                && (rev < CommonDef.GetFWRevChange(RevChange.SOURCE_inPRESET)))
            {
                bool bAllowTransferDiffPreset = (lv_audio != lv_data);
                if(bAllowTransferDiffPreset == true)
                {
                    send_data[1] = (byte)(lv_data & 0x07);
                    send_data[1] += (byte)(((bAllowTransferDiffPreset == true) ? 1 : 0) << 7);
                }
            }
            else
            {
                // Outside that window the data index goes into bits 4 to 6 beside the audio index;
                // for example, audio 2 and data 5 give 0x02 + 0x50 = 0x52.
                send_data[1] += (byte)((lv_data & 0x07) << 4);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Turns asynchronous messages on. Bit 0 of byte 1 is the all-messages flag. From
        /// NEWASYNCMANAGEMENT, bit 1 is the multi-package flag and bit 2 the page-change flag. With
        /// all three set, newer firmware gets 0x07 and older firmware gets 0x01.
        /// </summary>
        public static ErrorLog Create_EnableAsyncComm(ProtocolTypeMan protocol, uint rev, AsyncFlagMan flag, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.MISC_SET_ASYNCMSG;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.MISC_SET_ASYNCMSG;
            send_data[1] = (byte)((flag.bAllMsg == true)?1:0);
            if(rev >= CommonDef.GetFWRevChange(RevChange.NEWASYNCMANAGEMENT))
            {
                send_data[1] += (byte)((((flag.bMultiPkg==true)?1:0) <<1) + ((((flag.bChangePage ==true)?1:0))<<2));
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Frames one firmware record as a 4-byte header followed by len_data payload bytes, so
        /// len_send is 4 + len_data. Byte 3 holds the type in bits 0 to 2, the DSP flag in bit 3,
        /// clear-flash in bit 4, the BMP flag in bit 5 and idxFW in bits 6 and 7.
        /// </summary>
        public static ErrorLog Create_SendRecordFirmware(ProtocolTypeMan protocol, int idxFW, int mem_addr, SendRecordType rec_type, byte type, bool bClearFlash, byte[] data, int len_data, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = 4 + len_data;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.MISC_SEND_RECORDFW;
            // Only the low two bytes of mem_addr are copied, so an address above 0xFFFF wraps; for
            // example, 0x12345 is sent as 0x2345.
            Array.Copy(BitConverter.GetBytes(mem_addr), 0, send_data, 1, 2);
            // For example, type 2 with clear-flash set gives 0x12 at this point; a DSP record adds
            // 0x08 and idxFW 1 adds 0x40, giving 0x5A.
            send_data[3] = (byte)((((bClearFlash == true) ? 1 : 0) << 4) + (type & 0x07));
            if (rec_type == SendRecordType.for_DSP)
            {
                send_data[3] += (0x08);         // x-over
            }
            else if(rec_type == SendRecordType.for_BMP)
            {
                send_data[3] += (0x20);         // Area
            }
            // idxFW is masked to two bits, so index 5 is sent as 1.
            send_data[3] += (byte)((idxFW & 0x03) << 6);

            // A null array or a zero length sends the header alone. Otherwise data must hold at
            // least len_data bytes, or Array.Copy throws.
            if (data != null && len_data > 0)
            {
                Array.Copy(data, 0, send_data, 4, len_data);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Sends the current channel page in the low 4 bits of byte 1, so page 17 is sent as 1.
        /// </summary>
        public static ErrorLog Create_SetChannelPage(ProtocolTypeMan protocol, int page, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.MISC_SEND_CURRPAGE;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.MISC_SEND_CURRPAGE;
            send_data[1] = (byte)(page & 0x0f);

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Starts streaming with a command that is only the opcode; the reply length depends on the
        /// protocol.
        /// </summary>
        public static ErrorLog Create_SetStartStreaming(ProtocolTypeMan protocol, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.MISC_SEND_STARTSTREAMING;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.MISC_SEND_STARTSTREAMING;

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Stops streaming with a command that is only the opcode; this one returns its results
        /// through out parameters.
        /// </summary>
        public static ErrorLog Create_SetStopStreaming(ProtocolTypeMan protocol, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.MISC_SEND_STOPSTREAMING;
            len_rcvd = protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.MISC_SEND_STOPSTREAMING;

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Chooses the real-time info layout by revision. Firmware before _32CHANNEL uses the
        /// rev612 builder and firmware before DIGITALPRESENCE_fromCHANNEL uses the rev1064 builder;
        /// neither of those sends idMsg. Newer firmware uses the layout below.
        /// </summary>
        public static ErrorLog Create_GetStreamingStatus(uint rev, uint idMsg, GetRTInfoMan info_type, KeepAliveParamsMan param, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            if (rev < CommonDef.GetFWRevChange(RevChange._32CHANNEL))
            {
                return Create_GetStreamingStatus_rev612(rev, info_type, param, ref send_data, ref len_send, ref len_rcvd);
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.DIGITALPRESENCE_fromCHANNEL))
            {
                return Create_GetStreamingStatus_rev1064(rev, info_type, param, ref send_data, ref len_send, ref len_rcvd);
            }
            else
            {
                int cmd = DevOpcode.MISC_GET_REALTIMEINFO;
                int iCh = param.ch0_meter;
                // The block channel starts equal to the meter channel and is replaced by ch0_block
                // only when block_ref asks for a manually indexed block.
                int iCh_block = param.ch0_meter;

                len_send = len_rcvd = 0;

                cmd = DevOpcode.MISC_GET_REALTIMEINFO;
                len_send = LenSend.MISC_GET_REALTIMEINFO;

                // The VU reply length is the default for any info type not named below.
                len_rcvd = LenRcvd.MISC_ACK_REALTIMEVU;
                if (info_type == GetRTInfoMan.KeepAlive)
                {
                    len_rcvd = LenRcvd.MISC_ACK_STREAMINGST;
                }
                else if (info_type == GetRTInfoMan.VUMeter)
                {
                    len_rcvd = LenRcvd.MISC_ACK_REALTIMEVU;
                }
                else if (info_type == GetRTInfoMan.CPULoad)
                {
                    len_rcvd = LenRcvd.MISC_ACK_REALTIMECPU;
                    // For CPU load, the channel field carries ch0_cpu instead of the meter
                    // channel.
                    iCh = param.ch0_cpu;
                }
                else if (info_type == GetRTInfoMan.AmpliMonitor)
                {
                    len_rcvd = LenRcvd.MISC_ACK_REALTIMEAMPLI;
                }

                send_data = new byte[len_send];
                send_data[0] = (byte)cmd;
                // If the command length is a single byte, only the opcode is sent and every field
                // below is skipped.
                if (len_send > 1)
                {
                    Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                    send_data[6] = (byte)param.iPg;
                    // Byte 7 packs the peak flag in bit 7, block_ref in bits 3 to 6 and info_type
                    // minus one in bits 0 to 2. For example, peak on, block_ref 2 and info_type 3
                    // give 0x80 + 0x10 + 0x02 = 0x92.
                    send_data[7] = (byte)((((param.bPeak == true) ? 1 : 0) << 7) + ((((int)param.block_ref) & 0x0F) << 3) + ((((int)info_type) - 1) & 0x07));
                    // The maximum current goes in the high nibble and the maximum voltage in the
                    // low nibble; for example, 3 and 5 give 0x35.
                    send_data[8] = (byte)(((((int)param.amp_max) & 0x0f) << 4) + (((int)param.volt_max) & 0x0f));
                    // Channel and pin indexes are sent as 16-bit shorts in host byte order, so
                    // values outside the short range are truncated.
                    Array.Copy(BitConverter.GetBytes((short)iCh), 0, send_data, 9, 2);
                    if (param.block_ref == GetRTBlockInfoMan.GET_REFERENCE_OTHERBLOCK_MANUALINDEX)
                    {
                        iCh_block = (int)param.ch0_block;
                    }
                    Array.Copy(BitConverter.GetBytes((short)iCh_block), 0, send_data, 11, 2);
                    Array.Copy(BitConverter.GetBytes((short)param.rta_pin1.idx), 0, send_data, 13, 2);
                    Array.Copy(BitConverter.GetBytes((short)param.rta_pin2.idx), 0, send_data, 15, 2);
                    // Byte 17 collects the RTA pin flags: the used flags in bits 0 and 1, the RMS
                    // flags in bits 2 and 3, the direction bits in 4 and 5, and keep-alive in bit
                    // 7. Bit 6 stays zero.
                    send_data[17] += (byte)((param.rta_pin1.bUsed == true) ? 0x01 : 0);
                    send_data[17] += (byte)(((param.rta_pin2.bUsed == true) ? 0x01 : 0) << 1);
                    send_data[17] += (byte)(((param.rta_pin1.bRMS == true) ? 0x01 : 0) << 2);
                    send_data[17] += (byte)(((param.rta_pin2.bRMS == true) ? 0x01 : 0) << 3);
                    send_data[17] += (byte)((param.rta_pin1.direction & 0x01) << 4);
                    send_data[17] += (byte)((param.rta_pin2.direction & 0x01) << 5);
                    send_data[17] += (byte)((info_type == GetRTInfoMan.KeepAlive) ? 0x80 : 0x00);
                }

                return ErrorLog.SUCCESS;
            }
        }

        /// <summary>
        /// Builds the request for the oldest firmware. Keep-alive and any other unlisted info type
        /// use the 1-byte command 229. Every other type uses command 231, and the command and reply
        /// lengths depend on several revision thresholds.
        /// </summary>
        public static ErrorLog Create_GetStreamingStatus_rev612(uint rev, GetRTInfoMan info_type, KeepAliveParamsMan param, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            int cmd = 0;
            len_send = len_rcvd = 0;
            bool bIsAnalog = false;

            // The ARCHCUSTOM check runs after the _16CHANNEL check, so a revision below both
            // thresholds ends with len_send 4. Only CPU load sets the analog flag, which becomes
            // bit 7 of byte 1.
            if (info_type == GetRTInfoMan.CPULoad)
            {
                cmd = 231;
                len_send = 16;
                if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                {
                    len_send = 3;
                }
                if (rev < CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM))
                {
                    len_send = 4;
                }
                len_rcvd = 241;
                if (rev < CommonDef.GetFWRevChange(RevChange.CLIPPINIO))
                {
                    len_rcvd = 171;
                }
                else if (rev < CommonDef.GetFWRevChange(RevChange.DEBUGVAR))
                {
                    len_rcvd = 181;
                }
                bIsAnalog = true;
            }
            else if (info_type == GetRTInfoMan.VUMeter)
            {
                cmd = 231;
                len_send = 16;
                if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                {
                    len_send = 3;
                }
                if (rev < CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM))
                {
                    len_send = 4;
                }
                // The VU reply is 70 bytes, but 28 bytes before CLIPPINIO and 38 bytes before
                // DEBUGVAR.
                len_rcvd = 70;
                if (rev < CommonDef.GetFWRevChange(RevChange.CLIPPINIO))
                {
                    len_rcvd = 28;
                }
                else if (rev < CommonDef.GetFWRevChange(RevChange.DEBUGVAR))
                {
                    len_rcvd = 38;
                }
            }
            else if (info_type == GetRTInfoMan.AmpliMonitor)
            {
                cmd = 231;
                len_send = 16;
                if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                {
                    len_send = 3;
                }
                if (rev < CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM))
                {
                    len_send = 4;
                }
                // The amplifier monitor reply is 241 bytes at every revision handled here.
                len_rcvd = 241;
            }
            else
            {
                cmd = 229;
                len_send = 1;
                len_rcvd = 8;
                if (rev < CommonDef.GetFWRevChange(RevChange.WARNINGDELAY_OUTOFRANGE))
                {
                    // Firmware older than WARNINGDELAY_OUTOFRANGE answers keep-alive with 3 bytes
                    // instead of 8.
                    len_rcvd = 3;
                }
            }

            // These layouts have no last-clipping reference, so it is sent as the master-signal
            // reference; every other reference passes through unchanged.
            int iRef = (int)((param.block_ref == GetRTBlockInfoMan.GET_REFERENCE_LASTCLIPPING) ? (int)GetRTBlockInfoMan.GET_REFERENCE_MASTERSIGNAL : (int)param.block_ref);

            send_data = new byte[len_send];
            send_data[0] = (byte)cmd;
            if (len_send > 1)
            {
                if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                {
                    // Before _16CHANNEL, byte 1 packs the analog flag in bit 7, the block channel
                    // in bits 3 to 5 and the meter channel in bits 0 to 2. For example, CPU load
                    // with block 2 and meter 5 gives 0x80 + 0x10 + 0x05 = 0x95.
                    send_data[1] = (byte)(((bIsAnalog == true) ? 0x80 : 0x00) + ((param.ch0_block & 0x07) << 3) + (param.ch0_meter & 0x07));
                    send_data[2] = (byte)((iRef) & 0x03);
                }
                else
                {
                    // Later layouts give the meter channel six bits. From VUMTER_PEAKRMS, bit 6
                    // also carries the peak flag.
                    send_data[1] = (byte)(((bIsAnalog == true) ? 0x80 : 0x00) + (param.ch0_meter & 63));
                    if (rev >= CommonDef.GetFWRevChange(RevChange.VUMTER_PEAKRMS))
                    {
                        send_data[1] += (byte)(((param.bPeak == true) ? 1 : 0) << 6);
                    }

                    // For the amplifier monitor, bit 7 of byte 2 marks the request in place of the
                    // reference. Otherwise the reference sits in bits 6 and 7, and the byte cast
                    // drops any higher bits.
                    if (info_type == GetRTInfoMan.AmpliMonitor)
                        send_data[2] = 0x80;
                    else
                        send_data[2] = (byte)((iRef) << 6);
                    send_data[2] += (byte)(param.ch0_block & 63);

                    send_data[3] = 0;
                    // Byte 3 bit 6 and the CPU channel in byte 4 exist only from ARCHCUSTOM, where
                    // len_send is 16. Below it the command is 4 bytes and byte 4 is never written.
                    if (rev >= CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM))
                    {
                        send_data[3] += (byte)((info_type == GetRTInfoMan.AmpliMonitor) ? 0x40 : 0);
                        send_data[4] = (byte)(param.ch0_cpu & 63);
                    }
                }
            }
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Builds the request for middle firmware. Keep-alive is the 1-byte command 229 with an
        /// 8-byte reply. Every other info type sends the 16-byte command 231 and expects 241 bytes,
        /// as each branch below assigns the same value.
        /// </summary>
        public static ErrorLog Create_GetStreamingStatus_rev1064(uint rev, GetRTInfoMan info_type, KeepAliveParamsMan param, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            int cmd = 0;
            len_send = len_rcvd = 0;

            if (info_type == GetRTInfoMan.KeepAlive)
            {
                cmd = 229;
                len_send = 1;
                len_rcvd = 8;
            }
            else
            {
                cmd = 231;
                len_send = 16;
                len_rcvd = 241;
                if (info_type == GetRTInfoMan.VUMeter)
                {
                    len_rcvd = 241;
                }
                else if (info_type == GetRTInfoMan.CPULoad)
                {
                    len_rcvd = 241;
                }
                else if (info_type == GetRTInfoMan.AmpliMonitor)
                {
                    len_rcvd = 241;
                }
            }

            send_data = new byte[len_send];
            send_data[0] = (byte)cmd;
            if (len_send > 1)
            {
                // Byte 1 holds the peak flag in bit 6 and the meter channel in bits 0 to 5; byte 2
                // holds the block channel in six bits.
                send_data[1] = (byte)((((param.bPeak == true) ? 1 : 0) << 6) + (param.ch0_meter & 63));
                send_data[2] = (byte)(param.ch0_block & 63);
                // Before NEW_AMPLIMANAGER, byte 3 stays zero.
                if (rev >= CommonDef.GetFWRevChange(RevChange.NEW_AMPLIMANAGER))
                {
                    send_data[3] = (byte)(((((int)param.amp_max) & 0x0f) << 4) + (((int)param.volt_max) & 0x0f));
                }
                // Byte 4 holds info_type minus one in bits 5 to 7 and block_ref in bits 0 to 3;
                // for example, info_type 2 and block_ref 1 give 0x20 + 0x01 = 0x21.
                send_data[4] = (byte)((((((int)info_type) - 1) & 0x07) << 5) + ((int)param.block_ref & 0x0f));
                send_data[5] = (byte)(param.ch0_cpu & 63);
                // From PINRTA, bytes 6 and 7 each hold a pin index in six bits with its direction
                // in bit 6. Byte 8 holds the used flags in bits 0 and 1 and the RMS flags in bits
                // 2 and 3.
                if (rev >= CommonDef.GetFWRevChange(RevChange.PINRTA))
                {
                    send_data[6] = (byte)(param.rta_pin1.idx & 0x3f);
                    send_data[6] += (byte)((param.rta_pin1.direction & 0x01) << 6);
                    send_data[8] = (byte)((param.rta_pin1.bUsed == true) ? 0x01 : 0);
                    send_data[8] += (byte)(((param.rta_pin1.bRMS == true) ? 0x01 : 0) << 2);
                    send_data[7] = (byte)(param.rta_pin2.idx & 0x3f);
                    send_data[7] += (byte)((param.rta_pin2.direction & 0x01) << 6);
                    send_data[8] += (byte)(((param.rta_pin2.bUsed == true) ? 0x01 : 0) << 1);
                    send_data[8] += (byte)(((param.rta_pin2.bRMS == true) ? 0x01 : 0) << 3);
                }
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Fills the values of one band for the given EQ type. A band index at or past that type's
        /// band count gives a disabled band with zeros. An EQ type other than the four handled
        /// leaves every ref argument as the caller passed it.
        /// </summary>
        private static void ExtractDataFromEqStrucutre(Shared.EQChannelParams eq, EQType eqtype, int iBand,
                                                        ref bool enable, ref float gain, ref float freq, ref float q, ref int type, ref float ripple, ref float spk_freq, ref float spk_q)
        {
            if (eqtype == EQType.GEQ30)
            {
                if (iBand < CommonDef.NUMBAND_GEQ30)
                {
                    enable = true;
                    // The graphic EQ band gain is converted from dB to linear; for example, -6 dB
                    // gives about 0.501 and +6 dB about 1.995. The frequency comes from the fixed
                    // table freqC, Q is 0 and the filter type is Bell_Buttw.
                    gain = (float)Math.Pow(10, (double)eq.geq30[iBand].gain / 20.0);
                    freq = Shared.Defines.freqC[iBand];
                    q = 0;
                    type = (int)EQFilterType.Bell_Buttw;
                }
                else
                {
                    enable = false;
                    gain = 0;
                    freq = 0;
                    q = 0;
                    type = 0;
                }
                // The graphic EQ has no ripple or speaker values, so these are zeroed for valid
                // and out-of-range bands alike.
                ripple = 0;
                spk_freq = 0;
                spk_q = 0;
            }
            else if (eqtype == EQType.PEQ5p2)
            {
                if (iBand < CommonDef.NUMBAND_PEQ5)
                {
                    enable = eq.peq5[iBand].enable;
                    gain = (float)Math.Pow(10, (double)eq.peq5[iBand].gain / 20);
                    freq = eq.peq5[iBand].freq;
                    q = eq.peq5[iBand].Q;
                    type = (int)eq.peq5[iBand].type;
                    // For notch and Chebyshev filters the gain slot carries the linear ripple
                    // instead of the band gain. For the Linkwitz transform it carries speaker_freq
                    // unconverted.
                    if ((type == (int)EQFilterType.Notch)
                        || (type == (int)EQFilterType.LowPass_Cheb1_6dB)
                        || (type == (int)EQFilterType.HighPass_Cheb1_6dB)
                        || (type == (int)EQFilterType.LowPass_Cheb1_12dB)
                        || (type == (int)EQFilterType.HighPass_Cheb1_12dB))
                    {
                        gain = (float)Math.Pow(10, (double)eq.peq5[iBand].ripple / 20);
                    }
                    else if (type == (int)EQFilterType.LinkwitzTransform)
                    {
                        gain = eq.speaker_freq;
                    }
                    // Ripple is also returned as a linear value for every filter type; for
                    // example, 0 dB gives 1.0.
                    ripple = (float)Math.Pow(10, (double)eq.peq5[iBand].ripple / 20);
                    spk_freq = eq.speaker_freq;
                    spk_q = eq.speaker_q;
                }
                else
                {
                    enable = false;
                    gain = 0;
                    freq = 0;
                    q = 0;
                    type = 0;
                    ripple = 0;
                    spk_freq = 0;
                    spk_q = 0;

                }
            }
            else if (eqtype == EQType.PEQ10)
            {
                // The 10-band PEQ follows the same rules as the PEQ5 branch, reading from peq10.
                if (iBand < CommonDef.NUMBAND_PEQ10)
                {
                    enable = eq.peq10[iBand].enable;
                    gain = (float)Math.Pow(10, (double)eq.peq10[iBand].gain / 20);
                    freq = eq.peq10[iBand].freq;
                    q = eq.peq10[iBand].Q;
                    type = (int)eq.peq10[iBand].type;
                    if ((type == (int)EQFilterType.Notch)
                        || (type == (int)EQFilterType.LowPass_Cheb1_6dB)
                        || (type == (int)EQFilterType.HighPass_Cheb1_6dB)
                        || (type == (int)EQFilterType.LowPass_Cheb1_12dB)
                        || (type == (int)EQFilterType.HighPass_Cheb1_12dB))
                    {
                        gain = (float)Math.Pow(10, (double)eq.peq10[iBand].ripple / 20);
                    }
                    else if (type == (int)EQFilterType.LinkwitzTransform)
                    {
                        gain = eq.speaker_freq;
                    }

                    ripple = (float)Math.Pow(10, (double)eq.peq10[iBand].ripple / 20);
                    spk_freq = eq.speaker_freq;
                    spk_q = eq.speaker_q;
                }
                else
                {
                    enable = false;
                    gain = 0;
                    freq = 0;
                    q = 0;
                    type = 0;
                    ripple = 0;
                    spk_freq = 0;
                    spk_q = 0;

                }
            }
            else if (eqtype == EQType.PhEQ)
            {
                if (iBand < CommonDef.NUMBAND_PhEQ)
                {
                    enable = eq.pheq[iBand].enable;
                    // For the phase EQ the gain slot carries the angle unconverted. Ripple and the
                    // speaker values are zeroed after the band check.
                    gain = (float)eq.pheq[iBand].angle;
                    freq = (float)eq.pheq[iBand].freq;
                    q = (float)eq.pheq[iBand].Q;
                    type = (int)eq.pheq[iBand].type;
                }
                else
                {
                    enable = false;
                    gain = 0;
                    freq = 0;
                    q = 0;
                    type = 0;
                }
                ripple = 0;
                spk_freq = 0;
                spk_q = 0;
            }
        }
        /// <summary>
        /// Packs the feature locks into bytes 0 to 6, four 2-bit fields per byte from the low bits
        /// up. The one exception is limiterHW, a single bit at bit 4 of byte 0, which leaves bit 5
        /// zero. data must be at least 7 bytes; any later bytes are only zeroed. Each value is
        /// masked, so 5 is stored as 1.
        /// </summary>
        public static void SaveFeaturesInMemory(byte[] data, Shared.LockFeatures features)
        {
            // The fields are added with +=, so the buffer must start at zero or old bits would mix
            // into the new values.
            Array.Clear(data, 0, data.Length);

            data[0] += Convert.ToByte(((int)features.updateFW & 0x03));
            data[0] += Convert.ToByte(((int)features.pinEnable & 0x03) << 2);
            data[0] += Convert.ToByte(((int)features.limiterHW & 0x01) << 4);
            // For example, updateFW 1, pinEnable 2, limiterHW 1 and samplerateChange 3 give byte 0
            // = 0x01 + 0x08 + 0x10 + 0xC0 = 0xD9.
            data[0] += Convert.ToByte(((int)features.samplerateChange & 0x03) << 6);

            data[1] += Convert.ToByte(((int)features.mixerConnection & 0x03));
            data[1] += Convert.ToByte(((int)features.xoOutConnection & 0x03) << 2);
            data[1] += Convert.ToByte(((int)features.loadSavePreset & 0x03) << 4);
            data[1] += Convert.ToByte(((int)features.saveFileSetup & 0x03) << 6);

            data[2] += Convert.ToByte(((int)features.finalizeDSP & 0x03));
            data[2] += Convert.ToByte(((int)features.factoryRestore & 0x03) << 2);
            data[2] += Convert.ToByte(((int)features.muteCh & 0x03) << 4);
            data[2] += Convert.ToByte(((int)features.changeLive & 0x03) << 6);

            data[3] += Convert.ToByte(((int)features.ampliConfig & 0x03));
            data[3] += Convert.ToByte(((int)features.bypassLocked & 0x03) << 2);
            data[3] += Convert.ToByte(((int)features.xoInConnection & 0x03) << 4);
            data[3] += Convert.ToByte(((int)features.sourcesMan_create & 0x03) << 6);

            data[4] += Convert.ToByte(((int)features.sourcesMan_pinassign & 0x03));
            data[4] += Convert.ToByte(((int)features.speakerBlock_manager & 0x03) << 2);
            data[4] += Convert.ToByte(((int)features.splitOutConnection & 0x03) << 4);
            data[4] += Convert.ToByte(((int)features.gpioConfig & 0x03) << 6);

            data[5] += Convert.ToByte(((int)features.inCodec & 0x03));
            data[5] += Convert.ToByte(((int)features.outCodec & 0x03) << 2);
            data[5] += Convert.ToByte(((int)features.streaming & 0x03) << 4);
            data[5] += Convert.ToByte(((int)features.changeIP & 0x03) << 6);

            data[6] += Convert.ToByte(((int)features.speakerBlock_overlay & 0x03));
            data[6] += Convert.ToByte(((int)features.speakerBlock_loadpreset & 0x03) << 2);
            data[6] += Convert.ToByte(((int)features.zoneManager & 0x03) << 4);
            data[6] += Convert.ToByte(((int)features.app_connection & 0x03) << 6);
        }

        /// <summary>
        /// Packs 27 block locks into bytes 0 to 6, two bits each from the low bits up. Byte 6 holds
        /// only three fields, so its bits 6 and 7 stay zero. data must be at least 7 bytes long.
        /// </summary>
        public static void SaveLockBlocksInMemory(byte[] data, Shared.LockBlocks blocks)
        {
            Array.Clear(data, 0, data.Length);

            // For example, eqin1 3, xover 0, eqout1 1 and eqout2 2 give byte 0 = 0x03 + 0x00 +
            // 0x10 + 0x80 = 0x93.
            data[0] += Convert.ToByte(((int)blocks.eqin1 & 0x03));
            data[0] += Convert.ToByte(((int)blocks.xover & 0x03) << 2);
            data[0] += Convert.ToByte(((int)blocks.eqout1 & 0x03) << 4);
            data[0] += Convert.ToByte(((int)blocks.eqout2 & 0x03) << 6);

            data[1] += Convert.ToByte(((int)blocks.delayin & 0x03));
            data[1] += Convert.ToByte(((int)blocks.gainin & 0x03) << 2);
            data[1] += Convert.ToByte(((int)blocks.delayout & 0x03) << 4);
            data[1] += Convert.ToByte(((int)blocks.gainout & 0x03) << 6);

            data[2] += Convert.ToByte(((int)blocks.limiter & 0x03));
            data[2] += Convert.ToByte(((int)blocks.compressor & 0x03) << 2);
            data[2] += Convert.ToByte(((int)blocks.firout & 0x03) << 4);
            data[2] += Convert.ToByte(((int)blocks.mixer & 0x03) << 6);

            data[3] += Convert.ToByte(((int)blocks.vbass & 0x03));
            data[3] += Convert.ToByte(((int)blocks.nmasking & 0x03) << 2);
            data[3] += Convert.ToByte(((int)blocks.iir & 0x03) << 4);
            data[3] += Convert.ToByte(((int)blocks.anc & 0x03) << 6);

            data[4] += Convert.ToByte(((int)blocks.phaseinv & 0x03));
            data[4] += Convert.ToByte(((int)blocks.eqdyn & 0x03) << 2);
            data[4] += Convert.ToByte(((int)blocks.speakerblock & 0x03) << 4);
            data[4] += Convert.ToByte(((int)blocks.audio3D & 0x03) << 6);

            data[5] += Convert.ToByte(((int)blocks.delayoverlay & 0x03));
            data[5] += Convert.ToByte(((int)blocks.gainoverlay & 0x03) << 2);
            data[5] += Convert.ToByte(((int)blocks.multilim & 0x03) << 4);
            data[5] += Convert.ToByte(((int)blocks.firin & 0x03) << 6);

            data[6] += Convert.ToByte(((int)blocks.eqin2 & 0x03));
            data[6] += Convert.ToByte(((int)blocks.perceptout & 0x03) << 2);
            data[6] += Convert.ToByte(((int)blocks.perceptin & 0x03) << 4);
        }
    }
}
