/*
 * Decodes reply packets from a DSP device into caller-supplied ref values and info objects,
 * reporting problems through ErrorLog codes instead of exceptions. Before indexing, the parsers
 * check the real array length through HasPacketBytes. Most also check the reported len, and most
 * return MSGLEN on a short reply, leaving any fields already written in place.
 * Parse_GetStreamingStatus picks one of three byte layouts by firmware revision, decodes the
 * status bytes, then hands the meter payload to Parse_GetStreamingStatus_IOData,
 * Parse_GetStreamingStatus_AmpliData or Parse_GetStreamingStatus_CPULoad. Many fields exist only
 * from a revision found through CommonDef.GetFWRevChange; below it the code clears them or leaves
 * them untouched. Multi-byte values are read with BitConverter, so they follow the host's byte
 * order.
 */
using System;
using CommonDefLibrary;

namespace veltaVik
{
    public partial class MsgParser
    {

        //----------ACK OPCODE + ERROR -------------//
        public static ErrorLog Parse_ACK_HL(byte[] ret_data, int len, ref byte opcode, ref byte sec_opcode, ref bool bAutoACK, ref bool bFromDSP)
        {
            // The result is SUCCESS in every case. When len is below 9, or the array holds fewer
            // than 9 bytes, opcode and sec_opcode keep the values the caller passed in.
            ErrorLog err = ErrorLog.SUCCESS;
            if (len >= 9 && HasPacketBytes(ret_data, 9))
            {
                // The opcode and the secondary opcode sit at fixed bytes 7 and 8 of the reply.
                opcode = ret_data[7];
                sec_opcode = ret_data[8];
                // Byte 9 is optional. Bit 0 sets bFromDSP and bit 1 sets bAutoACK, so 0x03 sets
                // both and 0x02 sets only bAutoACK. When byte 9 is absent, both flags keep the
                // caller's values.
                if (HasPacketBytes(ret_data, 10))
                {
                    bFromDSP = ((ret_data[9] & 1) == 1);
                    bAutoACK = ((ret_data[9] >> 1) & 1) == 1;
                }
            }
            return err;
        }

        /// <summary>
        /// Reads the 32-bit ID from bytes 2..5 in host byte order. On a little-endian machine the
        /// bytes 0x01,0x00,0x00,0x00 give 1.
        /// </summary>
        public static ErrorLog Parse_GetIDMsg(byte[] ret_data, int len, ref uint idMsg)
        {
            // The reported len must reach 12, while the array only needs the 6 bytes actually
            // read. Failing either check leaves idMsg unchanged.
            if (len < 12 || !HasPacketBytes(ret_data, 6))
            {
                return ErrorLog.MSGLEN;
            }
            idMsg = (uint)BitConverter.ToUInt32(ret_data, 2);
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Fills a discovery record from a broadcast reply. info.address and info.mac must already
        /// be arrays of at least 4 and 6 bytes, because the code copies into them rather than
        /// allocating them.
        /// </summary>
        public static ErrorLog Parse_WhoIsThere(byte[] ret_data, int len, DiscoverdDeviceInfoMsgMan info)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            // Header validation is delegated to ParseReceivedPkg with the expected length and ACK
            // opcode. Any result other than SUCCESS is returned as is, and no field of info is
            // touched.
            err = ParseReceivedPkg(ret_data, len, LenRcvd.BROADCAST_SEND_WHOISTHERE, DevOpcode.BROADCAST_ACK_WHOISTHERE);
            if (err == ErrorLog.SUCCESS)
            {
                // The base record needs 13 bytes past the header: the 8-byte SN at header+1 and
                // the 4-byte address at header+9.
                if (!HasPacketBytes(ret_data, CommonDef.SIZEOFHEADER + 13))
                {
                    return ErrorLog.MSGLEN;
                }
                info.SN = BitConverter.ToUInt64(ret_data, CommonDef.SIZEOFHEADER + 1);
                Array.Copy(ret_data, CommonDef.SIZEOFHEADER + 9, info.address, 0, 4);
                // The port starts at the default and is replaced further down only when the device
                // reports itself as a software mock.
                info.port = CommonDef.DEFAULT_DEVPORT_COMM;
                // The extended block is read only when len exceeds 19. Shorter replies leave busy,
                // revision, type, name, MAC and DHCP fields holding whatever info already had.
                if (len > 19)
                {//follow 3.5.3 R.792(중간 패킷길이는 21) 
                    if (!HasPacketBytes(ret_data, CommonDef.SIZEOFHEADER + 19))
                    {
                        return ErrorLog.MSGLEN;
                    }
                    // Byte header+13 is a shared flag byte. Bit 0 is busy and bit 7 marks a
                    // software mock; bit 1 (bBusy_byMe) and bit 2 (DHCP) are read further down,
                    // and only above their revision thresholds.
                    info.bBusy = (ret_data[CommonDef.SIZEOFHEADER + 13] & 0x01) == 1;
                    // This 16-bit revision at header+14..15 is stored first because every later
                    // revision check compares against info.fw_rev.
                    UInt16 rev = BitConverter.ToUInt16(ret_data, CommonDef.SIZEOFHEADER + 14);
                    info.fw_rev = rev;
                    info.isSWMock = ((ret_data[CommonDef.SIZEOFHEADER + 13] >> 7) & 0x01) == 1;

                    // The low 6 bits select the firmware type, and codes 12 to 63 fall back to the
                    // same type as code 1. The top two bits go separately to multifw, so 0x85
                    // gives type code 5 and multifw 2.
                    switch (ret_data[CommonDef.SIZEOFHEADER + 16] & 0x3F)
                    {
                        case 0: info.fw_type = FWType.Unknown; break;
                        case 1: info.fw_type = FWType.SOLNEREX12RS12; break;
                        case 2: info.fw_type = FWType.SOLNEREX8RS8; break;
                        case 3: info.fw_type = FWType.SOLNEREX4AS4AS; break;
                        case 4: info.fw_type = FWType.HECTOR; break;
                        case 5: info.fw_type = FWType.HECTOR_BGB; break;
                        case 6: info.fw_type = FWType.HAKIM300; break;
                        case 7: info.fw_type = FWType.HAKIM800; break;
                        case 8: info.fw_type = FWType.SOLNEREX16_BGB; break;
                        case 9: info.fw_type = FWType.SOLNEREX8_BGB; break;
                        case 10: info.fw_type = FWType.RAD4; break;
                        case 11: info.fw_type = FWType.SOLNEREX16_BGBQ; break;
                        default: info.fw_type = FWType.SOLNEREX12RS12; break;
                    }
                    info.multifw = ((ret_data[CommonDef.SIZEOFHEADER + 16] >> 6) & 0x03);
                    // The man_id is a 16-bit value at header+17..18, read through the same
                    // temporary as the revision.
                    rev = BitConverter.ToUInt16(ret_data, CommonDef.SIZEOFHEADER + 17);
                    info.man_id = rev;
                    if (info.fw_rev >= CommonDef.GetFWRevChange(RevChange.NAMEonDISCOVERY))
                    {
                        info.bBusy_byMe = (((ret_data[CommonDef.SIZEOFHEADER + 13] >> 1) & 0x01) == 1);
                        char[] name = new char[CommonDef.DSPNAME_MAXLEN + 1];// 0x0042-0x004D DSP Name[§3.2.52.0](12)[default : capital "SOLNEREX"(100); used by capital letters, underbars/hyphens and numbers.]
                        // The name is read one byte per character from header+19, at most
                        // DSPNAME_MAXLEN bytes, stopping at the first zero byte or the end of the
                        // array. The extra slot and unused slots stay '\0' and are trimmed, so the
                        // bytes 'A','B',0 give "AB".
                        int start = CommonDef.SIZEOFHEADER + 19;
                        for (int i = 0; i < CommonDef.DSPNAME_MAXLEN && start + i < ret_data.Length; i++)
                        {
                            name[i] = (char)ret_data[start + i];
                            if (name[i] == 0x0) break;
                        }
                        info.name = new string(name);
                        info.name = info.name.Trim('\0');
                        if (info.name.Length > CommonDef.DSPNAME_MAXLEN)
                            info.name = info.name.Substring(0, CommonDef.DSPNAME_MAXLEN);
                    }
                    else
                    {
                        // Older revisions carry no name or bBusy_byMe bit, so both are reset
                        // rather than left from an earlier reply.
                        info.bBusy_byMe = false;
                        info.name = string.Empty;
                    }
                    if (info.fw_rev >= CommonDef.GetFWRevChange(RevChange.MAConDISCOVERY))
                    {
                        // The MAC is six bytes at header+31, so header+37 bytes must exist. Below
                        // the revision threshold, the array is zeroed in place instead of being
                        // replaced.
                        if (!HasPacketBytes(ret_data, CommonDef.SIZEOFHEADER + 37))
                        {
                            return ErrorLog.MSGLEN;
                        }
                        Array.Copy(ret_data, CommonDef.SIZEOFHEADER + 31, info.mac, 0, 6);
                    }
                    else
                    {
                        Array.Clear(info.mac, 0, info.mac.Length);
                    }
                    if (info.fw_rev >= CommonDef.GetFWRevChange(RevChange.DHCPINFO_onDISCOVERY))
                    {
                        // Bit 2 of the shared flag byte holds the DHCP state. Older revisions
                        // report false rather than keeping a stale value.
                        info.bDHCP = (((ret_data[CommonDef.SIZEOFHEADER + 13] >> 2) & 0x01) == 1);
                    }
                    else
                    {
                        info.bDHCP = false;
                    }
                    // Only a software mock reports its own port, as a 16-bit value at
                    // header+37..38 that replaces the default set earlier.
                    if (info.isSWMock)
                    {
                        if (!HasPacketBytes(ret_data, CommonDef.SIZEOFHEADER + 39))
                        {
                            return ErrorLog.MSGLEN;
                        }
                        rev = BitConverter.ToUInt16(ret_data, CommonDef.SIZEOFHEADER + 37);
                        info.port = rev;
                    }
                    err = ErrorLog.SUCCESS;
                }
            }
            return err;
        }

        /// <summary>
        /// Routes by rev. Revisions below _32CHANNEL go to the rev612 parser, which receives only a
        /// CPU-load flag from info_type. Revisions below DIGITALPRESENCE_fromCHANNEL go to the
        /// rev1064 parser. Later ones are decoded here, with status bytes starting at offset 13.
        /// </summary>
        public static ErrorLog Parse_GetStreamingStatus(uint rev, GetRTInfoMan info_type, GetRTBlockInfoMan block_ref, int ch_ref, byte[] ret_data, int len, ref RealTimeInfoMan rt_info)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (rev < CommonDef.GetFWRevChange(RevChange._32CHANNEL))
            {
                return Parse_GetStreamingStatus_rev612(rev, info_type == GetRTInfoMan.CPULoad, block_ref, ch_ref, ret_data, len, ref rt_info);
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.DIGITALPRESENCE_fromCHANNEL))
            {
                return Parse_GetStreamingStatus_rev1064(rev, info_type, block_ref, ch_ref, ret_data, len, ref rt_info);
            }

            if (!HasPacketBytes(ret_data, 1))
            {
                return ErrorLog.MSGLEN;
            }
            // A zero first byte is reported as ACKNULL and leaves rt_info unchanged. Otherwise
            // only the four realtime or streaming ACK opcodes are accepted, and anything else
            // gives DSPNOTSUPPORTED.
            if (ret_data[0] == 0)
            {
                err = ErrorLog.ACKNULL;
            }
            else
            {
                if (ret_data[0] != DevOpcode.MISC_ACK_REALTIMEAMPLI
                            && ret_data[0] != DevOpcode.MISC_ACK_REALTIMECPU
                            && ret_data[0] != DevOpcode.MISC_ACK_REALTIMEVU
                            && ret_data[0] != DevOpcode.MISC_ACK_STREAMINGST)
                {
                    err = ErrorLog.DSPNOTSUPPORTED;
                    return err;
                }
                // The status bytes follow a 12-byte prefix, so idx+1..idx+7 are bytes 13..19. All
                // eight bytes from idx must be present before any field is written.
                int idx = 12;
                if (!HasPacketBytes(ret_data, idx + 8))
                {
                    return ErrorLog.MSGLEN;
                }
                // Byte idx+1 packs one flag per bit: 0 streaming, 2 identify, 3 identify end, 4
                // ext change, 5 standby, 6 source change, 7 high power. Bit 1 is not read in this
                // layout, so bSPDIF_datapresent keeps its previous value.
                rt_info.bStreaming = (ret_data[idx + 1] & 0x01) == 1;
                rt_info.bIdentify = (((ret_data[idx + 1] >> 2) & 0x01) == 1);
                rt_info.bIdentEnd_DSPNotify = (((ret_data[idx + 1] >> 3) & 0x01) == 1);
                rt_info.bExtChange.status = (((ret_data[idx + 1] >> 4) & 0x01) == 1);
                rt_info.bStandBy = (((ret_data[idx + 1] >> 5) & 0x01) == 1);
                rt_info.bSourceChange.status = (((ret_data[idx + 1] >> 6) & 0x01) == 1);
                rt_info.bHighPowerState = (((ret_data[idx + 1] >> 7) & 0x01) == 1);
                rt_info.curr_temp = ret_data[idx + 2];
                // In byte idx+3, bits 0..3 are the input and output delay range warnings, and bits
                // 4..7 carry overload, ext connected, need restart and low power.
                rt_info.warning_delay.delay_in.bMaxOutRange = (((ret_data[idx + 3] >> 0) & 0x01) == 1);
                rt_info.warning_delay.delay_in.bMinOutRange = (((ret_data[idx + 3] >> 1) & 0x01) == 1);
                rt_info.warning_delay.delay_out.bMaxOutRange = (((ret_data[idx + 3] >> 2) & 0x01) == 1);
                rt_info.warning_delay.delay_out.bMinOutRange = (((ret_data[idx + 3] >> 3) & 0x01) == 1);
                rt_info.bCPUOverload = (((ret_data[idx + 3] >> 4) & 0x01) == 1);
                rt_info.bExtConnected = (((ret_data[idx + 3] >> 5) & 0x01) == 1);
                rt_info.bNeedRestart = (((ret_data[idx + 3] >> 6) & 0x01) == 1);
                rt_info.bRTInfo_LowPower = (((ret_data[idx + 3] >> 7) & 0x01) == 1);

                // Bits 3..7 of idx+7 hold the instability warnings only from PHASE_CHECKENV_etALT
                // on. Older replies clear them so warnings from an earlier decode do not persist.
                if (rev >= CommonDef.GetFWRevChange(RevChange.PHASE_CHECKENV_etALT))
                {
                    rt_info.warning_unstable.eq1_in = (((ret_data[idx + 7] >> 3) & 0x01) == 1);
                    rt_info.warning_unstable.eq2_in = (((ret_data[idx + 7] >> 4) & 0x01) == 1);
                    rt_info.warning_unstable.eq1_out = (((ret_data[idx + 7] >> 5) & 0x01) == 1);
                    rt_info.warning_unstable.eq2_out = (((ret_data[idx + 7] >> 6) & 0x01) == 1);
                    rt_info.warning_unstable.percept_out = (((ret_data[idx + 7] >> 7) & 0x01) == 1);
                }
                else
                {
                    rt_info.warning_unstable.eq1_in = false;
                    rt_info.warning_unstable.eq2_in = false;
                    rt_info.warning_unstable.eq1_out = false;
                    rt_info.warning_unstable.eq2_out = false;
                    rt_info.warning_unstable.percept_out = false;
                }
                // The CPU load is a little-endian 16-bit value: bytes 0x2C,0x01 give 44 + 256 =
                // 300.
                rt_info.cpu_load = ret_data[idx + 4] + (ret_data[idx + 5] << 8);

                // The low nibble of idx+6 carries four flags, and the high nibble is the
                // sample-rate code decoded below.
                rt_info.bWatchdogRestart = (((ret_data[idx + 6] >> 0) & 0x01) == 1);
                rt_info.bSpeakerPhase = (((ret_data[idx + 6] >> 1) & 0x01) == 1);
                rt_info.bDeviceEvent.status = (((ret_data[idx + 6] >> 2) & 0x01) == 1);
                rt_info.bDiagnosticsRecEnd = (((ret_data[idx + 6] >> 3) & 0x01) == 1);

                rt_info.bSpeakerPhase_Error = (((ret_data[idx + 7] >> 0) & 0x01) == 1);

                rt_info.bSOLNEREXAsteriskPos = (((ret_data[idx + 7] >> 1) & 0x01) == 1);

                // Codes not listed, such as 7 or 15, fall back to 48000 like code 0. A byte 0x85
                // at idx+6 yields 44100 and also sets the watchdog and device-event flags above.
                byte extSampleRate = (byte)((ret_data[idx + 6] >> 4) & (0x0F));
                switch (extSampleRate)
                {
                    case 5: rt_info.dante_sample_rate = 4000; break;
                    case 4: rt_info.dante_sample_rate = 8000; break;
                    case 3: rt_info.dante_sample_rate = 16000 ; break;
                    case 2: rt_info.dante_sample_rate = 32000 ; break;
                    case 0: rt_info.dante_sample_rate = 48000 ; break;
                    case 1: rt_info.dante_sample_rate = 96000 ; break;
                    case 6: rt_info.dante_sample_rate = 192000 ; break;
                    case 8: rt_info.dante_sample_rate = 44100 ; break;
                    case 9: rt_info.dante_sample_rate = 88200 ; break;
                    case 14: rt_info.dante_sample_rate = 176400 ; break;
                    default: rt_info.dante_sample_rate = 48000; break;
                }

                // The meter payload is parsed only when len exceeds the plain streaming-status
                // length. A reply of that length or shorter fills only the status fields.
                int check_len = LenRcvd.MISC_ACK_STREAMINGST;
                if (len > check_len)
                {
                    // The opcode, not info_type, decides which payload parser runs.
                    // rt_info.info_type is overwritten only when the reply kind differs from the
                    // request; when they match, it keeps the caller's value.
                    if (ret_data[0] == DevOpcode.MISC_ACK_REALTIMEVU)
                    {
                        if (info_type != GetRTInfoMan.VUMeter) rt_info.info_type = GetRTInfoMan.VUMeter;
                        Parse_GetStreamingStatus_IOData(rev, ret_data, len, ref rt_info);
                    }
                    else if (ret_data[0] == DevOpcode.MISC_ACK_REALTIMEAMPLI)
                    {
                        if (info_type != GetRTInfoMan.AmpliMonitor) rt_info.info_type = GetRTInfoMan.AmpliMonitor;
                        Parse_GetStreamingStatus_AmpliData(rev, ret_data, len, ref rt_info);
                    }
                    else if (ret_data[0] == DevOpcode.MISC_ACK_REALTIMECPU)
                    {
                        if (info_type != GetRTInfoMan.CPULoad) rt_info.info_type = GetRTInfoMan.CPULoad;
                        Parse_GetStreamingStatus_CPULoad(rev, ret_data, len, ref rt_info);
                    }
                }
            }
            return err;
        }


        /// <summary>
        /// Applies the same status decoding as the current layout, but the status bytes start at
        /// byte 1 and the opcodes are compared as literals. 105 feeds the IO parser, 114 the
        /// amplifier parser and 103 the CPU-load parser, while 70 fills status only.
        /// </summary>
        public static ErrorLog Parse_GetStreamingStatus_rev1064(uint rev, GetRTInfoMan info_type, GetRTBlockInfoMan block_ref, int ch_ref, byte[] ret_data, int len, ref RealTimeInfoMan rt_info)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (!HasPacketBytes(ret_data, 1))
            {
                return ErrorLog.MSGLEN;
            }

            if (ret_data[0] == 0)
            {
                err = ErrorLog.ACKNULL;
            }
            else
            {
                if (ret_data[0] != 114
                            && ret_data[0] != 103
                            && ret_data[0] != 105
                            && ret_data[0] != 70)
                {
                    err = ErrorLog.DSPNOTSUPPORTED;
                    return err;
                }
                // Bytes 1..7 carry the status, so eight bytes are needed before anything is
                // written.
                if (!HasPacketBytes(ret_data, 8))
                {
                    return ErrorLog.MSGLEN;
                }
                rt_info.bStreaming = (ret_data[0 + 1] & 0x01) == 1;
                // The bit is inverted: a clear bit 1 means data present. A byte of 0x01 gives
                // streaming with data present, and 0x03 gives streaming without.
                rt_info.bSPDIF_datapresent = (((ret_data[0 + 1] >> 1) & 0x01) == 0);   // spdif status refers to digital presence for all solnerex fw
                rt_info.bIdentify = (((ret_data[0 + 1] >> 2) & 0x01) == 1);
                rt_info.bIdentEnd_DSPNotify = (((ret_data[0 + 1] >> 3) & 0x01) == 1);
                rt_info.bExtChange.status = (((ret_data[0 + 1] >> 4) & 0x01) == 1);
                rt_info.bStandBy = (((ret_data[0 + 1] >> 5) & 0x01) == 1);
                rt_info.bSourceChange.status = (((ret_data[0 + 1] >> 6) & 0x01) == 1);
                rt_info.bHighPowerState = (((ret_data[0 + 1] >> 7) & 0x01) == 1);
                rt_info.curr_temp = ret_data[0 + 2];
                rt_info.warning_delay.delay_in.bMaxOutRange = (((ret_data[0 + 3] >> 0) & 0x01) == 1);
                rt_info.warning_delay.delay_in.bMinOutRange = (((ret_data[0 + 3] >> 1) & 0x01) == 1);
                rt_info.warning_delay.delay_out.bMaxOutRange = (((ret_data[0 + 3] >> 2) & 0x01) == 1);
                rt_info.warning_delay.delay_out.bMinOutRange = (((ret_data[0 + 3] >> 3) & 0x01) == 1);
                rt_info.bCPUOverload = (((ret_data[0 + 3] >> 4) & 0x01) == 1);
                rt_info.bExtConnected = (((ret_data[0 + 3] >> 5) & 0x01) == 1);
                rt_info.bNeedRestart = (((ret_data[0 + 3] >> 6) & 0x01) == 1);
                rt_info.bRTInfo_LowPower = (((ret_data[0 + 3] >> 7) & 0x01) == 1);

                rt_info.cpu_load = ret_data[0 + 4] + (ret_data[0 + 5] << 8);

                rt_info.bWatchdogRestart = (((ret_data[0 + 6] >> 0) & 0x01) == 1);
                rt_info.bSpeakerPhase = (((ret_data[0 + 6] >> 1) & 0x01) == 1);
                // Only bit 0 of byte 7 is read in this layout; the asterisk position and
                // instability bits are left unchanged.
                rt_info.bSpeakerPhase_Error = (((ret_data[0 + 7] >> 0) & 0x01) == 1);
                rt_info.bDeviceEvent.status = (((ret_data[0 + 6] >> 2) & 0x01) == 1);
                rt_info.bDiagnosticsRecEnd = (((ret_data[0 + 6] >> 3) & 0x01) == 1);

                byte extSampleRate = (byte)((ret_data[0 + 6] >> 4) & (0x0F));
                switch (extSampleRate)
                {
                    case 5: rt_info.dante_sample_rate = 4000; break;
                    case 4: rt_info.dante_sample_rate = 8000; break;
                    case 3: rt_info.dante_sample_rate = 16000; break;
                    case 2: rt_info.dante_sample_rate = 32000; break;
                    case 0: rt_info.dante_sample_rate = 48000; break;
                    case 1: rt_info.dante_sample_rate = 96000; break;
                    case 6: rt_info.dante_sample_rate = 192000; break;
                    case 8: rt_info.dante_sample_rate = 44100; break;
                    case 9: rt_info.dante_sample_rate = 88200; break;
                    case 14: rt_info.dante_sample_rate = 176400; break;
                    default: rt_info.dante_sample_rate = 48000; break;
                }
                // The payload threshold here is the literal 31 rather than the LenRcvd constant.
                // For these revisions the IO parser starts its meter data at offset 8.
                int check_len = 31;
                if (len > check_len)
                {
                    if (ret_data[0] == 105)
                    {
                        if (info_type != GetRTInfoMan.VUMeter) rt_info.info_type = GetRTInfoMan.VUMeter;
                        Parse_GetStreamingStatus_IOData(rev, ret_data, len, ref rt_info);
                    }
                    else if (ret_data[0] == 114)
                    {
                        if (info_type != GetRTInfoMan.AmpliMonitor) rt_info.info_type = GetRTInfoMan.AmpliMonitor;
                        Parse_GetStreamingStatus_AmpliData(rev, ret_data, len, ref rt_info);
                    }
                    else if (ret_data[0] == 103)
                    {
                        if (info_type != GetRTInfoMan.CPULoad) rt_info.info_type = GetRTInfoMan.CPULoad;
                        Parse_GetStreamingStatus_CPULoad(rev, ret_data, len, ref rt_info);
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Oldest layout, accepting opcodes 103, 105 and 70. ch_ref is the first slot of an
        /// eight-channel window in the vu arrays and selects flag byte ch_ref/8. bCPULoad and
        /// block_ref decide whether the custom eight-channel block is read.
        /// </summary>
        public static ErrorLog Parse_GetStreamingStatus_rev612(uint rev, bool bCPULoad, GetRTBlockInfoMan block_ref, int ch_ref, byte[] ret_data, int len, ref RealTimeInfoMan rt_info)
        {
            ErrorLog err = ErrorLog.SUCCESS;

            if (!HasPacketBytes(ret_data, 1))
            {
                return ErrorLog.MSGLEN;
            }


            if (ret_data[0] == 0)
            {
                err = ErrorLog.ACKNULL;
            }
            else
            {
                if (ret_data[0] != 103
                            && ret_data[0] != 105
                            && ret_data[0] != 70)
                {
                    err = ErrorLog.DSPNOTSUPPORTED;
                    return err;
                }
                if (!HasPacketBytes(ret_data, 3))
                {
                    return ErrorLog.MSGLEN;
                }
                rt_info.bStreaming = (ret_data[1] & 0x01) == 1;
                // As in the rev1064 layout, a clear bit 1 means digital data is present.
                rt_info.bSPDIF_datapresent = (((ret_data[1] >> 1) & 0x01) == 0);
                rt_info.bIdentify = (((ret_data[1] >> 2) & 0x01) == 1);
                rt_info.bIdentEnd_DSPNotify = (((ret_data[1] >> 3) & 0x01) == 1);
                rt_info.bExtChange.status = (((ret_data[1] >> 4) & 0x01) == 1);
                rt_info.bStandBy = (((ret_data[1] >> 5) & 0x01) == 1);
                rt_info.bSourceChange.status = (((ret_data[1] >> 6) & 0x01) == 1);
                rt_info.bHighPowerState = (((ret_data[1] >> 7) & 0x01) == 1);
                rt_info.curr_temp = ret_data[2];
                // read_off is 8 for layouts with the warning byte and 3 for older ones. It only
                // decides whether any channel data is read at all.
                int read_off = 8;

                // Byte 3 holds warnings only from WARNINGDELAY_OUTOFRANGE on. Older replies get a
                // fresh WarningDelayFlagMan, and their low-power flag is left as it was.
                if (rev >= CommonDef.GetFWRevChange(RevChange.WARNINGDELAY_OUTOFRANGE))
                {
                    if (!HasPacketBytes(ret_data, 4))
                    {
                        return ErrorLog.MSGLEN;
                    }
                    rt_info.warning_delay.delay_in.bMaxOutRange = (((ret_data[3] >> 0) & 0x01) == 1);
                    rt_info.warning_delay.delay_in.bMinOutRange = (((ret_data[3] >> 1) & 0x01) == 1);
                    rt_info.warning_delay.delay_out.bMaxOutRange = (((ret_data[3] >> 2) & 0x01) == 1);
                    rt_info.warning_delay.delay_out.bMinOutRange = (((ret_data[3] >> 3) & 0x01) == 1);

                    rt_info.bRTInfo_LowPower = (((ret_data[3] >> 7) & 0x01) == 1);
                }
                else
                {
                    read_off = 3;
                    rt_info.warning_delay = new WarningDelayFlagMan();
                }

                // Everything below runs only when len exceeds read_off, so a reply of exactly
                // read_off bytes fills the status fields alone.
                if (len > read_off)
                {
                    // Before the STANDBY revision, the three flags reuse bits 5..7 of byte 1, the
                    // same bits decoded above as standby, source change and high power. Later
                    // revisions move them to byte 34 and add flag4 on bit 4 from OUTCHLEVEL.
                    if (rev < CommonDef.GetFWRevChange(RevChange.STANDBY))
                    {
                        rt_info.flag3[ch_ref] = (byte)((ret_data[1] >> 5) & 0x01);
                        rt_info.flag2[ch_ref] = (byte)((ret_data[1] >> 6) & 0x01);
                        rt_info.flag1[ch_ref] = (byte)((ret_data[1] >> 7) & 0x01);
                        rt_info.flag4[ch_ref] = 0;
                    }
                    else
                    {
                        if (!HasPacketBytes(ret_data, 35))
                        {
                            return ErrorLog.MSGLEN;
                        }
                        rt_info.flag3[ch_ref] = (byte)((ret_data[34] >> 5) & 0x01);
                        rt_info.flag2[ch_ref] = (byte)((ret_data[34] >> 6) & 0x01);
                        rt_info.flag1[ch_ref] = (byte)((ret_data[34] >> 7) & 0x01);

                        if (rev >= CommonDef.GetFWRevChange(RevChange.OUTCHLEVEL))
                        {
                            rt_info.flag4[ch_ref] = (byte)((ret_data[34] >> 4) & 0x01);
                        }
                        else
                        {
                            rt_info.flag4[ch_ref] = 0;
                        }
                    }

                    // Bluetooth state is bits 0 and 1 of byte 43. Older revisions clear both
                    // flags.
                    if (rev >= CommonDef.GetFWRevChange(RevChange.BLUETOOTHPARAMS))
                    {
                        if (!HasPacketBytes(ret_data, 44))
                        {
                            return ErrorLog.MSGLEN;
                        }
                        rt_info.bBTConnected = (((ret_data[43] >> 0) & 0x01) == 1);
                        rt_info.bBTVisible = (((ret_data[43] >> 1) & 0x01) == 1);
                    }
                    else
                    {
                        rt_info.bBTConnected = false;
                        rt_info.bBTVisible = false;
                    }

                    UInt16 val;
                    int idx_num, idx_pos;

                    // The vu3/vu4 block spans bytes 49..53, or 3..7 before
                    // WARNINGDELAY_OUTOFRANGE. All five bytes must exist whichever branch follows.
                    int start_idx_voffset = 49;
                    if (rev < CommonDef.GetFWRevChange(RevChange.WARNINGDELAY_OUTOFRANGE))
                        start_idx_voffset = 3;



                    if (!HasPacketBytes(ret_data, start_idx_voffset + 5))
                    {
                        return ErrorLog.MSGLEN;
                    }
                    // DynEQ fills eight vu3 slots from index 0 regardless of ch_ref: four from the
                    // block above, and four from bytes 44..47 with their top bits in byte 48.
                    if (block_ref == GetRTBlockInfoMan.DynEQ && rev >= CommonDef.GetFWRevChange(RevChange.EQDYN))
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // Each value has 10 bits: the low byte plus bits 2i and 2i+1 of the
                            // shared fifth byte. With low byte 0x34 and fifth byte 0x08, value 1
                            // gets (0x08>>2)&3 = 2, giving 2*256 + 0x34 = 564.
                            val = (UInt16)(ret_data[start_idx_voffset + i] + (((ret_data[start_idx_voffset + 4] >> (2 * i)) & 0x03) << 8));
                            rt_info.vu3[i] = val;
                        }
                        if (!HasPacketBytes(ret_data, 49))
                        {
                            return ErrorLog.MSGLEN;
                        }
                        for (int i = 0; i < 4; i++)
                        {
                            val = (UInt16)(ret_data[44 + i] + (((ret_data[48] >> (2 * i)) & 0x03) << 8));
                            rt_info.vu3[4 + i] = val;
                        }
                    }
                    else
                    {
                        // Otherwise the block holds two interleaved vu3/vu4 pairs, for ch_ref and
                        // ch_ref+1. The second pair is skipped when ch_ref is 31 or more.
                        val = (UInt16)(ret_data[start_idx_voffset] + (((ret_data[start_idx_voffset + 4] >> 0) & 0x03) << 8));
                        rt_info.vu3[ch_ref] = val;
                        val = (UInt16)(ret_data[start_idx_voffset + 1] + (((ret_data[start_idx_voffset + 4] >> 2) & 0x03) << 8));
                        rt_info.vu4[ch_ref] = val;
                        if (ch_ref < 31)
                        {
                            val = (UInt16)(ret_data[start_idx_voffset + 2] + (((ret_data[start_idx_voffset + 4] >> 4) & 0x03) << 8));
                            rt_info.vu3[ch_ref + 1] = val;
                            val = (UInt16)(ret_data[start_idx_voffset + 3] + (((ret_data[start_idx_voffset + 4] >> 6) & 0x03) << 8));
                            rt_info.vu4[ch_ref + 1] = val;
                        }
                    }



                    // vu1 and vu2 always take eight slots from ch_ref, so ch_ref must leave room
                    // for eight entries. Low bytes are 8..15 and 18..25, with high bits packed
                    // four per byte in 16..17 and 26..27; i=5 reads byte 13 and bits 2..3 of byte
                    // 17.
                    if (!HasPacketBytes(ret_data, 28))
                    {
                        return ErrorLog.MSGLEN;
                    }
                    for (int i = 0; i < 8; i++)
                    {
                        idx_num = i / 4;
                        idx_pos = i % 4;
                        val = (UInt16)(ret_data[8 + i] + (((ret_data[16 + idx_num] >> (2 * idx_pos)) & 0x03) << 8));
                        rt_info.vu1[ch_ref + i] = val;
                    }
                    for (int i = 0; i < 8; i++)
                    {
                        idx_num = i / 4;
                        idx_pos = i % 4;
                        val = (UInt16)(ret_data[18 + i] + (((ret_data[26 + idx_num] >> (2 * idx_pos)) & 0x03) << 8));
                        rt_info.vu2[ch_ref + i] = val;
                    }

                    if (rev >= CommonDef.GetFWRevChange(RevChange.CLIPPINIO))
                    {
                        if (!HasPacketBytes(ret_data, 30))
                        {
                            return ErrorLog.MSGLEN;
                        }
                        // Each loop ORs byte 28 or 29 into the flag byte for ch_ref's group of
                        // eight, bit by bit, with the same effect as ORing the whole byte; ch_ref
                        // 16 updates index 2. Bits already set stay set, because nothing here
                        // clears them.
                        for (int i = 0; i < 8; i++)
                        {
                            rt_info.flag1[ch_ref / 8] |= (byte)(((ret_data[28] >> i) & 0x01) << i);
                        }
                        for (int i = 0; i < 8; i++)
                        {
                            rt_info.flag2[ch_ref / 8] |= (byte)(((ret_data[29] >> i) & 0x01) << i);
                        }
                    }

                    if (rev >= CommonDef.GetFWRevChange(RevChange.DEBUGVAR))
                    {
                        if (!HasPacketBytes(ret_data, 43))
                        {
                            return ErrorLog.MSGLEN;
                        }
                        // Two debug words are read from bytes 35..38 and 39..42 in host byte
                        // order.
                        uint val_u32 = 0;
                        val_u32 = (uint)BitConverter.ToUInt32(ret_data, 35);
                        rt_info.debugvar[0] = val_u32;
                        val_u32 = (uint)BitConverter.ToUInt32(ret_data, 39);
                        rt_info.debugvar[1] = val_u32;
                    }

                    // The custom eight-channel block is read only when CPU load was not requested,
                    // the revision reaches ARCHCUSTOM and block_ref is CHBLOCK_8CH. It writes
                    // vu1..vu4 slots 0..7 regardless of ch_ref, replacing what the earlier loops
                    // wrote when ch_ref is 0.
                    if (bCPULoad == false)
                    {
                        if (rev >= CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM))
                        {
                            if (block_ref == GetRTBlockInfoMan.CHBLOCK_8CH)
                            {
                                if (!HasPacketBytes(ret_data, 114))
                                {
                                    return ErrorLog.MSGLEN;
                                }
                                for (int i = 0; i < 8; i++)
                                {
                                    idx_num = i / 4;
                                    idx_pos = i % 4;
                                    // Bytes 110..113 are ORed whole into the flag bytes on each
                                    // pass, so repeating this eight times gives the same result as
                                    // doing it once.
                                    rt_info.flag3[ch_ref / 8] |= (byte)(((ret_data[112] >> i) & 0x01) << i);
                                    rt_info.flag2[ch_ref / 8] |= (byte)(((ret_data[111] >> i) & 0x01) << i);
                                    rt_info.flag1[ch_ref / 8] |= (byte)(((ret_data[110] >> i) & 0x01) << i);
                                    rt_info.flag4[ch_ref / 8] |= (byte)(((ret_data[113] >> i) & 0x01) << i);

                                    val = (UInt16)(ret_data[70 + i] + (((ret_data[78 + idx_num] >> (2 * idx_pos)) & 0x03) << 8));
                                    rt_info.vu1[i] = val;
                                    val = (UInt16)(ret_data[80 + i] + (((ret_data[88 + idx_num] >> (2 * idx_pos)) & 0x03) << 8));
                                    rt_info.vu2[i] = val;
                                    val = (UInt16)(ret_data[90 + i] + (((ret_data[98 + idx_num] >> (2 * idx_pos)) & 0x03) << 8));
                                    rt_info.vu3[i] = val;
                                    val = (UInt16)(ret_data[100 + i] + (((ret_data[108 + idx_num] >> (2 * idx_pos)) & 0x03) << 8));
                                    rt_info.vu4[i] = val;
                                }
                            }
                        }
                    }
                }
            }
            return err;
        }

        /// <summary>
        /// Decodes the meter payload for the two newer layouts. Nothing is written unless start+179
        /// bytes exist. Later revision-gated sections return early when their bytes are missing,
        /// keeping everything already written.
        /// </summary>
        static void Parse_GetStreamingStatus_IOData(uint rev, byte[] ret_data, int len, ref RealTimeInfoMan rt_info)
        {
            UInt16 val;
            int idx_num, idx_pos;


            // The payload base is 31 in the current layout and 8 in the rev1064 layout, matching
            // where each one's status bytes end.
            int start_idx_voffset = 31;
            if (rev < CommonDef.GetFWRevChange(RevChange.DIGITALPRESENCE_fromCHANNEL))
                start_idx_voffset = 8;

            if (!HasPacketBytes(ret_data, start_idx_voffset + 179))
                return;

            // Each meter block uses low bytes from its start and packed high bits from start+32,
            // four channels per byte. vu1 is at +0, vu2 at +40, vu3 at +96 and vu4 at +136.
            for (int i = 0; i < CommonDef.NUMCHDSP_MAX_HL; i++)
            {
                idx_num = i / 4;
                idx_pos = i % 4;
                val = (UInt16)(ret_data[start_idx_voffset + i] + (((ret_data[start_idx_voffset + 32 + idx_num] >> (2 * idx_pos)) & 0x03) << 8));
                rt_info.vu1[i] = val;
            }
            for (int i = 0; i < CommonDef.NUMCHDSP_MAX_HL; i++)
            {
                idx_num = i / 4;
                idx_pos = i % 4;
                val = (UInt16)(ret_data[start_idx_voffset + 40 + i] + (((ret_data[start_idx_voffset + 72 + idx_num] >> (2 * idx_pos)) & 0x03) << 8));
                rt_info.vu2[i] = val;
            }
            // Flags are one bit per channel, so flagnum bytes cover all channels. flag1 sits at
            // +80 and flag2 at +84.
            int flagnum = CommonDef.NUMCHDSP_MAX_HL / 8;
            for (int i = 0; i < flagnum; i++)
            {
                rt_info.flag1[i] = ret_data[start_idx_voffset + 80 + i];
            }
            for (int i = 0; i < flagnum; i++)
            {
                rt_info.flag2[i] = ret_data[start_idx_voffset + 84 + i];
            }
            // Two debug words follow at +88..+91 and +92..+95, read in host byte order.
            uint val_u32 = 0;
            val_u32 = BitConverter.ToUInt32(ret_data, start_idx_voffset + 88);
            rt_info.debugvar[0] = val_u32;
            val_u32 = BitConverter.ToUInt32(ret_data, start_idx_voffset + 92);
            rt_info.debugvar[1] = val_u32;
            for (int i = 0; i < CommonDef.NUMCHDSP_MAX_HL; i++)
            {
                idx_num = i / 4;
                idx_pos = i % 4;
                val = (UInt16)(ret_data[start_idx_voffset + 96 + i] + (((ret_data[start_idx_voffset + 128 + idx_num] >> (2 * idx_pos)) & 0x03) << 8));
                rt_info.vu3[i] = val;
            }
            for (int i = 0; i < CommonDef.NUMCHDSP_MAX_HL; i++)
            {
                idx_num = i / 4;
                idx_pos = i % 4;
                val = (UInt16)(ret_data[start_idx_voffset + 136 + i] + (((ret_data[start_idx_voffset + 168 + idx_num] >> (2 * idx_pos)) & 0x03) << 8));
                rt_info.vu4[i] = val;
            }

            // In byte +176, bits 0 and 1 hold the Bluetooth state. Bits 6 and 7 are read further
            // down, only from RTA31BnDEBUGMESSAGE on.
            rt_info.bBTConnected = (((ret_data[start_idx_voffset + 176] >> 0) & 0x01) == 1);
            rt_info.bBTVisible = (((ret_data[start_idx_voffset + 176] >> 1) & 0x01) == 1);
            // Reference levels are stored in half steps: a raw 13 gives 6.5.
            rt_info.input_ref = ret_data[start_idx_voffset + 177] / 2.0d;
            rt_info.output_ref = ret_data[start_idx_voffset + 178] / 2.0d;

            // flag3 is at +179 and flag4 at +183, so the check covers flag4's full span.
            if (rev >= CommonDef.GetFWRevChange(RevChange.REFCHANGE_NOTIFY))
            {
                flagnum = CommonDef.NUMCHDSP_MAX_HL / 8;
                if (!HasPacketBytes(ret_data, start_idx_voffset + 183 + flagnum))
                    return;
                for (int i = 0; i < flagnum; i++)
                {
                    rt_info.flag3[i] = ret_data[start_idx_voffset + 179 + i];
                }
                for (int i = 0; i < flagnum; i++)
                {
                    rt_info.flag4[i] = ret_data[start_idx_voffset + 183 + i];
                }
            }

            if (rev >= CommonDef.GetFWRevChange(RevChange.RTA31BnDEBUGMESSAGE))
            {
                rt_info.bRTA1_DCneg = ((ret_data[start_idx_voffset + 176] >> 6) & 0x01) == 1;
                rt_info.bRTA2_DCneg = ((ret_data[start_idx_voffset + 176] >> 7) & 0x01) == 1;
            }

            // This block runs only at revisions where the base is 31, because lower revisions use
            // base 8 and fail this same threshold. flag5 follows at +187.
            if (rev >= CommonDef.GetFWRevChange(RevChange.DIGITALPRESENCE_fromCHANNEL))
            {
                flagnum = CommonDef.NUMCHDSP_MAX_HL / 8;
                if (!HasPacketBytes(ret_data, start_idx_voffset + 187 + flagnum))
                    return;
                for (int i = 0; i < flagnum; i++)
                {
                    rt_info.flag5[i] = ret_data[start_idx_voffset + 187 + i];
                }
            }
        }//parse get status

        /// <summary>
        /// Checks the array itself rather than the reported len, which is what makes it a guard for
        /// indexing. It is true only for a non-null array holding at least count bytes; a negative
        /// count gives false, and zero with any array gives true.
        /// </summary>
        private static bool HasPacketBytes(byte[] data, int count)
        {
            return data != null && count >= 0 && data.Length >= count;
        }
    }//class
}//namespace
