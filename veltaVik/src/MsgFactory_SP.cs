/*
 * Builds request frames for a device, one Create_ method per request. Each method sizes a zeroed
 * send_data buffer from a LenSend constant, puts a DevOpcode value in byte 0 and packs its fields
 * at fixed offsets. It also sets len_rcvd to the reply length to wait for, which for most requests
 * is the high-level acknowledgement length when protocol is HighLevel and the plain one otherwise.
 * Comparing rev against CommonDef.GetFWRevChange thresholds switches to older layouts for older
 * firmware. Multi-byte values go through BitConverter, so they use host byte order. The methods
 * share no state, return results only through their ref or out parameters, and each returns
 * (ErrorLog)0.
 */
using System;
using CommonDefLibrary;
using Shared;

namespace veltaVik {
    public partial class MsgFactory {
        /// <summary>
        /// Writes one page of the advanced board info. When all_data is given, its bytes from 2
        /// onward are copied first, so fields this page does not set keep the values all_data
        /// carries; without it they stay zero. A non-null all_data must hold at least len_send
        /// bytes, or Array.Copy throws. Byte 1 carries the low three bits of page_info.
        /// </summary>
        public static ErrorLog Create_SetDeviceAdvancedBoardInfo(ProtocolTypeMan protocol, uint rev,
                                                                            DeviceInfo info, byte[] all_data, int page_info,
                                                                                ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            len_send = LenSend.DEVINFO_SET_ADVBOARDINFO;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.DEVINFO_SET_ADVBOARDINFO;
            send_data[1] = (byte)(page_info & 0x7);

            if (all_data != null) Array.Copy(all_data, 2, send_data, 2, (len_send - 2));

            // Page 0 puts the firmware revision in the last two bytes and the three aux counts in
            // bytes 2 to 4, followed by per-pin tables of up to 16 entries. Longer arrays are cut
            // to 16, and a null array leaves its region as all_data or zero filled it.
            if (page_info == 0) {
                Array.Copy(BitConverter.GetBytes((ushort)rev), 0, send_data, (len_send - 2), 2);
                send_data[2] = (byte)(info.boardInfo.num_aux_in);
                send_data[3] = (byte)(info.boardInfo.num_aux_ad);
                send_data[4] = (byte)(info.boardInfo.num_aux_out);

                if (info.boardInfo.pin_aux_ad != null) {
                    // Aux AD pins: IDtype bytes start at 38 and ch bytes at 54, one byte per pin.
                    int len_local = Math.Min(16, info.boardInfo.pin_aux_ad.Length);
                    for (int k = 0; k < len_local; k++) { 
                        send_data[38 + k] = (byte)info.boardInfo.pin_aux_ad[k].IDtype;
                        send_data[54 + k] = (byte)info.boardInfo.pin_aux_ad[k].ch;
                    }
                }
                if (info.boardInfo.pin_aux_in != null) {
                    // Aux input pins: IDtype bytes start at 6 and ch bytes at 22.
                    int len_local = Math.Min(16, info.boardInfo.pin_aux_in.Length);
                    for (int k = 0; k < len_local; k++) {
                        send_data[6 + k] = (byte)info.boardInfo.pin_aux_in[k].IDtype;
                        send_data[22 + k] = (byte)info.boardInfo.pin_aux_in[k].ch;
                    }
                }
                // Aux output ch takes four bytes per pin, so pin k lands at 86 + 4k. For pin 15
                // that ends at byte 149, just before the daughter serial at 150.
                if (info.boardInfo.pin_aux_out != null) {
                    int len_local = Math.Min(16, info.boardInfo.pin_aux_out.Length);
                    for (int k = 0; k < len_local; k++) {
                        send_data[70 + k] = (byte)info.boardInfo.pin_aux_out[k].IDtype;
                        Array.Copy(BitConverter.GetBytes(info.boardInfo.pin_aux_out[k].ch), 0, send_data, 86 + 4 * k, 4);
                    }
                }

                Array.Copy(BitConverter.GetBytes(info.boardInfo.daughterSN), 0, send_data, 150, 8);
            } else if (page_info == 1) {
                // Page 1 also ends with the revision and puts the six MAC bytes at 2 to 7.
                Array.Copy(BitConverter.GetBytes((ushort)rev), 0, send_data, (len_send - 2), 2);
                Array.Copy(new byte[]{info.comm_info.macaddress[0], info.comm_info.macaddress[1], info.comm_info.macaddress[2],
                                      info.comm_info.macaddress[3], info.comm_info.macaddress[4], info.comm_info.macaddress[5]},
                                        0, send_data, 2, 6);
                // Premic table of up to 16 entries: IDtype from byte 8, idx from byte 40, ch from
                // byte 72.
                int len_local = Math.Min(16, info.boardInfo.pin_premic.Length);
                for (int k = 0; k < len_local; k++) {
                    send_data[8 + k] = (byte)info.boardInfo.pin_premic[k].IDtype;
                    send_data[40 + k] = (byte)info.boardInfo.pin_premic[k].idx;
                    send_data[72 + k] = (byte)info.boardInfo.pin_premic[k].ch;
                }

                // SaveLockBlocksInMemory and SaveFeaturesInMemory fill 20- and 10-byte scratch
                // buffers that are then copied to 104 and 124. The helpers work from offset 0 and
                // never see send_data positions.
                byte[] local_data = new byte[20];
                SaveLockBlocksInMemory(local_data, info.security.lock_functions_manlvl.blocks);
                Array.Copy(local_data, 0, send_data, 104, 20);

                local_data = new byte[10];
                SaveFeaturesInMemory(local_data, info.security.lock_functions_manlvl.features);
                Array.Copy(local_data, 0, send_data, 124, 10);

                // Bytes 134 to 143 are zeroed even when all_data supplied values there.
                Array.Clear(send_data, 134, 10);

                Array.Copy(BitConverter.GetBytes(info.boardInfo.HWFix_Revision), 0, send_data, 154, 4);
            } else if (page_info == 2) {
                // Page 2 writes up to 32 amplifier mode bytes from byte 2 and 32 GPIO bytes from
                // byte 34.
                Array.Copy(BitConverter.GetBytes((ushort)rev), 0, send_data, (len_send - 2), 2);

                int len_local = Math.Min(32, info.boardInfo.pin_amplifier.Length);
                for (int k = 0; k < len_local; k++) {
                    send_data[2 + k] = (byte)(info.boardInfo.pin_amplifier[k].mode);
                }

                // Reads exactly 32 pin_gpio entries with no length clamp, so pin_gpio must hold at
                // least 32.
                for (int k = 0; k < 32; k++) {
                    send_data[34 + k] = (byte)(info.boardInfo.pin_gpio[k]);
                }
            }
            // Any other page value gets only the two header bytes and the all_data copy; no
            // revision is written.
            return (ErrorLog)0;
        }

        /// <summary>
        /// Uses the same opcode and length as the advanced board info, but byte 1 is fixed at 0x80
        /// instead of a page number in the low three bits. The all_data rule is the same: when
        /// non-null it must hold len_send bytes. The revision goes at 94 to 95, BoardVer at 2,
        /// manufacturer_id cut to 16 bits at 4 to 5, and SN as eight bytes at 6 to 13. Byte 3 keeps
        /// whatever all_data held.
        /// </summary>
        public static ErrorLog Create_SetDaughterBoardInfo(ProtocolTypeMan protocol, uint rev, DaughterBoardInfo info, byte[] all_data,
                                                            ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            len_send = LenSend.DEVINFO_SET_ADVBOARDINFO;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.DEVINFO_SET_ADVBOARDINFO;
            send_data[1] = (byte)(0x80);

            if (all_data != null) Array.Copy(all_data, 2, send_data, 2, (len_send - 2));

            Array.Copy(BitConverter.GetBytes((ushort)rev), 0, send_data, 94, 2);
            send_data[2] = info.BoardVer;
            Array.Copy(BitConverter.GetBytes((Int16)info.manufacturer_id), 0, send_data, 4, 2);
            Array.Copy(BitConverter.GetBytes(info.SN), 0, send_data, 6, 8  );

            return (ErrorLog)0;
        }

        /// <summary>
        /// Low-level IO info for one page of channels: page iPg covers the NUMCHDSP_MAX entries
        /// starting at iPg * NUMCHDSP_MAX in each of the amplifier, ADC and DAC arrays. Each k_end
        /// clamps to the entries that remain. When offset is at or past an array's end, k_end is
        /// zero or negative and that loop is skipped, which leaves zeros.
        /// </summary>
        public static ErrorLog Create_SetDeviceIOInfo(BoardInfo info, int iPg,
                                                        ref byte[] send_data, ref int len_send, ref int len_rcvd) {

            len_send = LenSend.DEVINFO_SET_IOINFO;
            len_rcvd = LenRcvd.DEVINFO_SET_IOINFO;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.DEVINFO_SET_IOINFO;

            int offset = iPg * CommonDef.NUMCHDSP_MAX;
            int k_end = Math.Min(CommonDef.NUMCHDSP_MAX, (info.pin_amplifier.Length - offset));
            for (int k = 0; k < k_end; k++) {
                // IDtype is written as two bytes. ch and idx are split into nibbles: low nibbles
                // share one byte and high nibbles another. Example: ch 0x23 and idx 0x45 give
                // send_data[17+k] = 0x53 and send_data[73+k] = 0x42. The += onto a zeroed byte
                // acts as OR, because the nibbles do not overlap.
                Array.Copy(BitConverter.GetBytes((UInt16)info.pin_amplifier[offset + k].IDtype), 0, send_data, 1 + 2 * k, 2);
                send_data[17 + k] = (byte)(info.pin_amplifier[offset + k].ch & 0x0F);
                send_data[17 + k] += (byte)((info.pin_amplifier[offset + k].idx & 0x0F) << 0x04);
                send_data[73 + k] = (byte)((info.pin_amplifier[offset + k].ch & 0xF0) >> 0x04);
                send_data[73 + k] += (byte)(info.pin_amplifier[offset + k].idx & 0xF0);
            }
            // ADC entries: IDtype from byte 25, low nibbles from 41, high nibbles from 81.
            k_end = Math.Min(CommonDef.NUMCHDSP_MAX, (info.pin_adc.Length - offset));
            for (int k = 0; k < k_end; k++) {
                Array.Copy(BitConverter.GetBytes((UInt16)info.pin_adc[offset + k].IDtype), 0, send_data, 25 + 2 * k, 2);
                send_data[41 + k] = (byte)(info.pin_adc[offset + k].ch & 0x0F);
                send_data[41 + k] += (byte)((info.pin_adc[offset + k].idx & 0x0F) << 0x04);
                send_data[81 + k] = (byte)((info.pin_adc[offset + k].ch & 0xF0) >> 0x04);
                send_data[81 + k] += (byte)(info.pin_adc[offset + k].idx & 0xF0);
            }
            // DAC entries: IDtype from byte 49, low nibbles from 65, high nibbles from 89.
            k_end = Math.Min(CommonDef.NUMCHDSP_MAX, (info.pin_dac.Length - offset));
            for (int k = 0; k < k_end; k++) {
                Array.Copy(BitConverter.GetBytes((UInt16)info.pin_dac[offset + k].IDtype), 0, send_data, 49 + 2 * k, 2);
                send_data[65 + k] = (byte)(info.pin_dac[offset + k].ch & 0x0F);
                send_data[65 + k] += (byte)((info.pin_dac[offset + k].idx & 0x0F) << 0x04);
                send_data[89 + k] = (byte)((info.pin_dac[offset + k].ch & 0xF0) >> 0x04);
                send_data[89 + k] += (byte)(info.pin_dac[offset + k].idx & 0xF0);
            }

            return (ErrorLog)0;
        }

        /// <summary>
        /// High-level IO info: idMsg at bytes 2 to 5 and the page at byte 6. After those comes one
        /// 10-byte record per channel slot from byte 13, for all NUMCHDSP_MAX slots. A slot past an
        /// array's length, or any slot of a null array, stays zero.
        /// </summary>
        public static ErrorLog Create_SetDeviceIOInfo_HL(int idMsg, BoardInfo info, int iPg,
                                                            ref byte[] send_data, ref int len_send, ref int len_rcvd) {

            len_send = LenSend.DEVINFO_SET_IOINFO_HL;
            len_rcvd = LenRcvd.DEVINFO_SET_IOINFO_HL;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.DEVINFO_SET_IOINFO;
            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            send_data[6] = (byte)iPg;

            for (int k = 0; k < CommonDef.NUMCHDSP_MAX; k++) {
                int nPointer = 13 + 10 * k;
                int nCh = iPg * CommonDef.NUMCHDSP_MAX + k;

                //Premic
                if (info.pin_premic != null && nCh < info.pin_premic.Length) {
                    // Each pin kind takes two bytes. The first holds IDtype's low six bits, with
                    // idx bits 0 to 1 in bits 6 to 7. The second holds ch's low five bits in bits
                    // 3 to 7 and idx bits 2 to 4 in bits 0 to 2. Example: IDtype 5, idx 6, ch 3
                    // give 5 + (2 << 6) = 133 and (3 << 3) + (4 >> 2) = 25. The += acts as OR
                    // because the fields are disjoint and the buffer starts zeroed.
                    send_data[nPointer + 0] += (byte)(((int)info.pin_premic[nCh].IDtype & 0x3F));
                    send_data[nPointer + 0] += (byte)((info.pin_premic[nCh].idx & 0x03) << 6);
                    send_data[nPointer + 1] += (byte)((info.pin_premic[nCh].ch & 0x1F) << 3);
                    send_data[nPointer + 1] += (byte)((info.pin_premic[nCh].idx & 0x1C) >> 2);
                }

                //ADC
                if (info.pin_adc != null && nCh < info.pin_adc.Length) {
                    // ADC uses bytes 2 and 3 of the record, packed as for premic.
                    send_data[nPointer + 2] += (byte)(((int)info.pin_adc[nCh].IDtype & 0x3F));
                    send_data[nPointer + 2] += (byte)((info.pin_adc[nCh].idx & 0x03) << 6);
                    send_data[nPointer + 3] += (byte)((info.pin_adc[nCh].ch & 0x1F) << 3);
                    send_data[nPointer + 3] += (byte)((info.pin_adc[nCh].idx & 0x1C) >> 2);
                }

                //DAC
                if (info.pin_dac != null && nCh < info.pin_dac.Length) {
                    // DAC uses bytes 4 and 5 of the record, packed as for premic.
                    send_data[nPointer + 4] += (byte)(((int)info.pin_dac[nCh].IDtype & 0x3F));
                    send_data[nPointer + 4] += (byte)((info.pin_dac[nCh].idx & 0x03) << 6);
                    send_data[nPointer + 5] += (byte)((info.pin_dac[nCh].ch & 0x1F) << 3);
                    send_data[nPointer + 5] += (byte)((info.pin_dac[nCh].idx & 0x1C) >> 2);
                }

                //AMPLIFIER
                if (info.pin_amplifier != null && nCh < info.pin_amplifier.Length) {
                    // The amplifier uses bytes 6 and 7 like the others and adds its mode's low
                    // four bits in byte 8.
                    send_data[nPointer + 6] += (byte)(((int)info.pin_amplifier[nCh].IDtype & 0x3F));
                    send_data[nPointer + 6] += (byte)((info.pin_amplifier[nCh].idx & 0x03) << 6);
                    send_data[nPointer + 7] += (byte)((info.pin_amplifier[nCh].ch & 0x1F) << 3);
                    send_data[nPointer + 7] += (byte)((info.pin_amplifier[nCh].idx & 0x1C) >> 2);
                    send_data[nPointer + 8] += (byte)(((int)info.pin_amplifier[nCh].mode & 0x0F));
                }
            }
            return (ErrorLog)0;
        }

        /**
         * Send licence array
         */
        public static ErrorLog Create_SendLicenceArray(ProtocolTypeMan protocol, UInt64 SN, UInt64[] lic_array, int len,
                                                        ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            // Sends up to 12 licences. Each passes through LicenceManager.CryptLicence with SN and
            // is written as eight bytes at 1 + 8k. Entries beyond 12 are ignored and unfilled
            // slots stay zero. lic_array must hold at least min(len, 12) entries.
            len_send = LenSend.LICENCE_SEND_ARRAY;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.LICENCE_SEND_ARRAY;

            int len_local = Math.Min(len, 12);
            for (int k = 0; k < len_local; k++) {
                Array.Copy(BitConverter.GetBytes((UInt64)LicenceManager.CryptLicence(SN, lic_array[k])), 0, send_data, 1 + k * 8, 8);
            }

            return (ErrorLog)0;
        }

        /**
         * Send factory reset quest
         */
        public static ErrorLog Create_SendFanctoryResetQuest(ProtocolTypeMan protocol, 
                                                                ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            len_send = LenSend.MISC_QUEST_FACTORYRESET;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            // Only the opcode is set; any further bytes of the buffer stay zero.
            send_data[0] = DevOpcode.MISC_QUEST_FACTORYRESET;

            return (ErrorLog)0;
        }

        public static ErrorLog Create_SendFanctoryReset(ProtocolTypeMan protocol, ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            len_send = LenSend.MISC_SEND_FACTORYRESET;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            // Opcode only, like the factory reset question above but with its own opcode and
            // length.
            send_data[0] = DevOpcode.MISC_SEND_FACTORYRESET;

            return (ErrorLog)0;
        }

        public static ErrorLog Create_SendMemDataFanctoryReset(ProtocolTypeMan protocol, bool bCurrent, ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            len_send = LenSend.MISC_SEND_CLEARPRESETS;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            // Sent as a secondary message. Byte 0 marks it as one, byte 1 carries the
            // clear-presets opcode, and byte 2 is 1 for the current data and 2 otherwise.
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.MISC_SEND_CLEARPRESETS;

            if (bCurrent) {
                send_data[2] = 1;
            } else {
                send_data[2] = 2;
            }

            return (ErrorLog)0;
        }

        public static ErrorLog Create_SendBoardIDName(ProtocolTypeMan protocol,
                                                        UInt64 SN, int id, char[] name,
                                                        ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            len_send = LenSend.MISC_SET_BOARDID;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.MISC_SET_BOARDID;
            // SN takes bytes 1 to 8 and the low byte of id goes at 9. The name starts at 10, and
            // casting each char to byte keeps only its low eight bits. Names longer than
            // DSPNAME_MAXLEN are cut; shorter ones leave the remaining bytes zero.
            Array.Copy(BitConverter.GetBytes((UInt64)SN), 0, send_data, 1, 8);
            send_data[9] = (byte)id;
            int len_local = Math.Min(CommonDef.DSPNAME_MAXLEN, name.Length);
            for (int k = 0; k < len_local; k++) {
                send_data[10 + k] = (byte)name[k];
            }

            return (ErrorLog)0;
        }

        /****************************************************
         * Security Get Functions
         */
        public static ErrorLog Create_GetLockMapFunctions(uint rev, bool bFWLock, ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            // Firmware older than CODECLOCK gets the opcode alone, with len_send forced to 1. From
            // CODECLOCK on, byte 1 carries bFWLock as 1 or 0. The rev test is repeated before that
            // write so it never lands in a one-byte buffer.
            len_send = LenSend.SECURITY_GET_LOCKFUNCT;
            len_rcvd = LenRcvd.SECURITY_ACK_LOCKFUNCT;

            if (rev < CommonDef.GetFWRevChange(RevChange.CODECLOCK)) {
                len_send = 1;
            }
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECURITY_GET_LOCKFUNCT;
            if (rev >= CommonDef.GetFWRevChange(RevChange.CODECLOCK)) send_data[1] = (byte)(bFWLock ? 1 : 0);

            return (ErrorLog)0;
        }

        public static ErrorLog Create_GetLockMapBlocks(uint rev, bool bFWLock, ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            // Same revision rule as the lock-function query: opcode only before CODECLOCK, then
            // the bFWLock byte.
            len_send = LenSend.SECURITY_GET_LOCKBLOCK;
            len_rcvd = LenRcvd.SECURITY_ACK_LOCKBLOCK;

            if (rev < CommonDef.GetFWRevChange(RevChange.CODECLOCK)) {
                len_send = 1;
            }

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECURITY_GET_LOCKBLOCK;
            if (rev >= CommonDef.GetFWRevChange(RevChange.CODECLOCK)) send_data[1] = (byte)(bFWLock ? 1 : 0);

            return (ErrorLog)0;
        }

        public static ErrorLog Create_SendFinalize(ProtocolTypeMan protocol, ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            len_send = LenSend.MISC_SEND_FINALIZE;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];
            // Opcode only; the rest of the buffer stays zero.
            send_data[0] = DevOpcode.MISC_SEND_FINALIZE;

            return (ErrorLog)0;
        }

        /****************************************************
         * Security Set Functions
         */
        public static ErrorLog Create_SendPassword(ProtocolTypeMan protocol, byte[] pswd, ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            len_send = LenSend.SECURITY_SEND_PASSWORD;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECURITY_SEND_PASSWORD;
            // The password is copied from byte 1, up to 32 bytes. Longer input is cut and shorter
            // input leaves zeros after it.
            int min_len = Math.Min(32, pswd.Length);
            Array.Copy(pswd, 0, send_data, 1, min_len);
            return (ErrorLog)0;
        }

        public static ErrorLog Create_SendLockMapBlocks(ProtocolTypeMan protocol, uint rev, LockStruct lock_params, LockType[] lock_block_deprecated,
                                                        ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            len_send = LenSend.SECURITY_SEND_LOCKBLOCK;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            // Before ARCHCUSTOM the frame is the opcode plus three bytes. Each byte packs the
            // lowest bit of four consecutive lock_block_deprecated entries into bits 0, 2, 4 and
            // 6, reading entries 0 to 11. Example: entries 1, 0, 1, 1 give 1 + 0 + 16 + 64 = 81.
            // Newer firmware instead gets lock_params.blocks serialised into 20 bytes at offset 1.
            // Each path reads only its own argument.
            if (rev < CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM)) {
                len_send = 1 + 3;
            }

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECURITY_SEND_LOCKBLOCK;

            if (rev < CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM)) {
                for (int k = 0; k < 3; k++) {
                    send_data[1 + k] += (byte)((int)(lock_block_deprecated[4 * k + 0]) & 1);
                    send_data[1 + k] += (byte)(((int)(lock_block_deprecated[4 * k + 1]) & 1) << 2);
                    send_data[1 + k] += (byte)(((int)(lock_block_deprecated[4 * k + 2]) & 1) << 4);
                    send_data[1 + k] += (byte)(((int)(lock_block_deprecated[4 * k + 3]) & 1) << 6);
                }
            } else {
                byte[] local_data = new byte[20];
                SaveLockBlocksInMemory(local_data, lock_params.blocks);
                Array.Copy(local_data, 0, send_data, 1, 20);
            }

            return (ErrorLog)0;
        }


        public static ErrorLog Create_SendLockMapFunctions(ProtocolTypeMan protocol, LockStruct lock_funct,
                                                            ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            len_send = LenSend.SECURITY_SEND_LOCKFUNCT;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.SECURITY_SEND_LOCKFUNCT;

            // The features are serialised into a 10-byte scratch buffer and copied to offset 1.
            byte[] local_data = new byte[10];
            SaveFeaturesInMemory(local_data, lock_funct.features);
            Array.Copy(local_data, 0, send_data, 1, 10);

            return (ErrorLog)0;
        }

        /// <summary>
        /// Builds a signal generator request for one channel, with rev choosing between an older
        /// and a newer layout. ch == -1 selects channel 0 and flags the request as harmonic. The
        /// buffer allocated here is never resized; len_send reports how many of its bytes form the
        /// message.
        /// </summary>
        public static ErrorLog Create_SendGenerateParams(ProtocolTypeMan protocol, uint rev, int idMsg, int dir, int iCh, int ch,
                                                         Shared.GenerateParams param, double gain_overlay, bool bHoldType, int SampleRate,
                                                            out byte[] send_data, out int len_send, out int len_rcvd) {

            byte generate_msg;
            GenerateType generate_type = GenerateType.Silence;
            bool bIsHarmonic = false;

            len_send = LenSend.GENERATE_PINIO_SETDATA;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];

            if (ch == -1) {
                ch = 0;
                iCh = 0;
                bIsHarmonic = true;
            }

            // Before NMIDENT every request is flagged harmonic, and len_send ends up at the PININ
            // length.
            if (rev < CommonDef.GetFWRevChange(RevChange.NMIDENT)) {
                generate_msg = DevOpcode.GENERATE_PININ_SETDATA;
                len_send = LenSend.GENERATE_PININ_SETDATA;

                generate_type = param.type;
                if (generate_type == GenerateType.ADC) generate_type = GenerateType.Silence;

                bIsHarmonic = true;
            }

            // The older layout picks its opcode by direction: dir 0 gives PININ, and any other
            // value gives PINOUT. The type comes from typech[ch]: Codec maps to ADC, TestSign to
            // param.type, and anything else to Silence.
            if (rev < CommonDef.GetFWRevChange(RevChange.NEWGENERATEMSG)) {
                if (dir == 0) generate_msg = DevOpcode.GENERATE_PININ_SETDATA;
                else generate_msg = DevOpcode.GENERATE_PINOUT_SETDATA;

                len_send = LenSend.GENERATE_PININ_SETDATA;

                if (param.typech[ch] == GenerateChannelType.Codec) {
                    generate_type = GenerateType.ADC;
                } else if (param.typech[ch] == GenerateChannelType.TestSign) {
                    generate_type = param.type;
                } else {
                    generate_type = GenerateType.Silence;
                }
            } else {
                // The newer layout uses the single PINIO opcode and carries the direction in byte
                // 11 instead.
                generate_msg = DevOpcode.GENERATE_PINIO_SETDATA;

                if (param.typech[ch] == GenerateChannelType.Codec) {
                    generate_type = GenerateType.ADC;
                } else if (param.typech[ch] == GenerateChannelType.TestSign) {
                    generate_type = param.type;
                } else {
                    generate_type = GenerateType.Silence;
                }
            }

            // From GENERATE_HOLDTYPE on, a true bHoldType replaces whatever type was chosen above.
            if (rev >= CommonDef.GetFWRevChange(RevChange.GENERATE_HOLDTYPE)) {
                if (bHoldType) {
                    generate_type = GenerateType.HoldType;
                }
            }

            send_data[0] = generate_msg;

            if (rev < CommonDef.GetFWRevChange(RevChange.NEWGENERATEMSG)) {
                // Byte 1 holds the harmonic flag in bit 7, the type's low three bits in bits 4 to
                // 6, and iCh's low nibble. Example: harmonic, type value 2 and iCh 5 give 0x80 +
                // 0x20 + 0x05 = 0xA5.
                send_data[1] = (byte)(((bIsHarmonic ? 1 : 0) & 0x01) << 7);
                send_data[1] += (byte)(((int)(generate_type) & 0x07) << 4);
                send_data[1] += (byte)(iCh & 0x0F);

                float local_float = 0.0f;
                // The frequency float goes at byte 2. A Pulse on firmware from
                // PHASE_CHECKENV_etALT uses SampleRate / pulse_len, so 48000 / 480 gives 100;
                // every other case uses freq_tone. The gain at byte 6 is turned from dB into a
                // linear factor, so -6 gives about 0.501. gain_overlay is not applied in this
                // layout.
                if (param.type == GenerateType.Pulse && rev >= CommonDef.GetFWRevChange(RevChange.PHASE_CHECKENV_etALT)) {
                    local_float = (float)SampleRate / (float)param.pulse_len;

                } else {
                    local_float = (float)param.freq_tone;
                }
                Array.Copy(BitConverter.GetBytes(local_float), 0, send_data, 2, 4);
                local_float = (float)Math.Pow(10, (param.gain) / 20.0);
                Array.Copy(BitConverter.GetBytes(local_float), 0, send_data, 6, 4);
            } else {
                // idMsg goes at bytes 2 to 5 and the channel group at byte 6. A one-hot bit for
                // the channel within the group starts at byte 7, and the iCh parameter is
                // overwritten by ch's position in the group. Example: ch = 2 * NUMCHDSP_MAX_HL +
                // 11 gives group 2 and iCh 11, so byte_ is 1 and bit_ is 3, and send_data[8]
                // becomes 0x08.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                int group = ch / CommonDef.NUMCHDSP_MAX_HL;
                send_data[6] = (byte)(group);

                iCh = ch % CommonDef.NUMCHDSP_MAX_HL;
                int byte_ = iCh / 8;
                int bit_ = iCh % 8;

                send_data[7 + byte_] = (byte)((1 << bit_) & 0xFF);

                // Bit 7 is set when dir is 1 and bit 6 carries the harmonic flag.
                send_data[11] = (byte)(((dir == 1) ? 0x80 : 0x00) + (((bIsHarmonic ? 1 : 0) & 0x01) << 6));

                // The type goes at byte 14 and the frequency at 15 to 18; a Pulse uses SampleRate
                // / pulse_len here at every revision. The gain at 19 to 22 includes gain_overlay:
                // gain -10 with overlay 4 gives -6 dB, about 0.501.
                send_data[14] = (byte)(generate_type);
                float local_float = 0.0f;
                if (param.type == GenerateType.Pulse) {
                    local_float = (float)SampleRate / (float)param.pulse_len;
                    
                } else {
                    local_float = (float)param.freq_tone;
                }
                Array.Copy(BitConverter.GetBytes(local_float), 0, send_data, 15, 4);
                
                local_float = (float)Math.Pow(10, (param.gain + gain_overlay) / 20);
                Array.Copy(BitConverter.GetBytes(local_float), 0, send_data, 19, 4);
            }

            return (ErrorLog)0;
        }

        public static ErrorLog Create_SendPresetInfo(ProtocolTypeMan protocol, int pr, PresetInfo info,
                                                        out byte[] send_data, out int len_send, out int len_rcvd) {
            // The preset number goes at byte 1. The label's chars, each cut to its low eight bits,
            // go from byte 2, up to DSPNAME_MAXLEN of them. info.id takes four bytes at 14.
            len_send = LenSend.PRESET_SET_DATA;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.PRESET_SET_DATA;
            send_data[1] = (byte)pr;

            char[] name = info.label.ToCharArray();

            int len_local = Math.Min(CommonDef.DSPNAME_MAXLEN, name.Length);
            for (int k = 0; k < len_local; k++) {
                send_data[2 + k] = (byte)name[k];
            }

            Array.Copy(BitConverter.GetBytes(info.id), 0, send_data, 14, 4);

            return (ErrorLog)0;
        }

        public static ErrorLog Create_SendLoadSavePreset(ProtocolTypeMan protocol, uint rev, bool bLoad, int lv, int pr, bool bCheckConf, 
                                                        ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            // bLoad picks both the opcode and the length. Byte 1 takes lv's low three bits and
            // byte 2 the preset number.
            byte generate_msg;
            if (bLoad) {
                generate_msg = DevOpcode.PRESET_SEND_LOAD;
                len_send = LenSend.PRESET_SEND_LOAD;
            } else {
                generate_msg = DevOpcode.PRESET_SEND_SAVE;
                len_send = LenSend.PRESET_SEND_SAVE;
            }

            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];
            send_data[0] = generate_msg;
            send_data[1] = (byte)(lv & 0x07);
            send_data[2] = (byte)pr;

            // From HLMSG on, a load sets bit 7 of byte 1 when bCheckConf is true; a save never
            // sets it.
            if ((rev >= CommonDef.GetFWRevChange(RevChange.HLMSG)) & bLoad) {
                send_data[1] += (byte)(bCheckConf ? 0x80 : 0x00);
            }

            return (ErrorLog)0;
        }

        public static ErrorLog Create_SendPresetClear(uint rev, int pr, 
                                                        ref byte[] send_data, ref int len_send, ref int len_rcvd) {
            len_send = LenSend.PRESET_SEND_CLEAR;
            len_rcvd = LenRcvd.PRESET_SEND_CLEAR;

            // Before WIZARDVALIDFLAG the expected reply is a single byte; the request itself is
            // unchanged.
            if (rev < CommonDef.GetFWRevChange(RevChange.WIZARDVALIDFLAG)) {
                len_rcvd = 1;
            }

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.PRESET_SEND_CLEAR;
            send_data[1] = (byte)pr;

            return (ErrorLog)0;
        }

    }
}
