/*
 * Decodes device reply buffers into board, pin-map, name, security, licence and network structures
 * by copying fields from fixed byte offsets. Each parser first compares byte 0 with the
 * acknowledgement opcode it expects. On a mismatch it returns DSPNOTSUPPORTED and writes nothing;
 * otherwise it fills the caller's object and returns SUCCESS. Decoded pin descriptors go through
 * CheckLibrary_NOTDEF_Val and later CheckSignedIntData. In Parse_GetDeviceBoardInfo and
 * Parse_GetDeviceAdvancedBoardInfo page 0, the pin arrays are written only after InitAllocPINVect
 * or InitAllocAUXVect has run on the counts just read. Apart from the `len - 2` validity word,
 * offsets are absolute, so ret_data must reach the highest offset a parser reads.
 */
using System;
using System.Windows;
using CommonDefLibrary;

 
using System.Net.Sockets;
 


using Shared;

using System.Windows.Controls;
using System.Linq;
using DSPComponent;

namespace veltaVik
{
    public partial class MsgParser
    {

        /// <summary>
        /// Reads offsets 0 through 162 of the reply. It fills info in place and returns the
        /// decrypted first licence through firstlic. rev is the firmware revision; it decides
        /// whether the extended channel-number bytes at 113–136 are added in.
        /// </summary>
        public static ErrorLog Parse_GetDeviceBoardInfo(uint rev, byte[] ret_data, int len, ref BoardInfo info, ref ulong firstlic)
        {
            ErrorLog ret_value = ErrorLog.SUCCESS;

            // A null info returns SUCCESS without reading the buffer, and firstlic keeps whatever
            // value the caller passed in.
            if (info == null)
                return ret_value;

            if (ret_data[0] != DevOpcode.DEVINFO_ACK_BOARDINFO)
            {
                ret_value = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {
                info.CoreVer = ret_data[1];
                info.BoardVer = ret_data[2];
                // BoardFamily comes from byte 162, after the licence and Bluetooth fields, not
                // from the header bytes 1–8.
                info.BoardFamily = ret_data[162];

                info.num_HW_in = ret_data[3];
                info.num_HW_out = ret_data[4];

               

                // A raw count of 255 is treated as "none" and becomes 0; any other byte value,
                // such as 8, is kept as read.
                if (info.num_HW_in == 255) info.num_HW_in = 0;
                if (info.num_HW_out == 255) info.num_HW_out = 0;

                #region board vect

                // Called after the HW counts are read and normalised, and before any pin array is
                // indexed; the pin loops below take their bounds from the array lengths.
                info.InitAllocPINVect();
                #endregion



                info.DSPModel = ret_data[5];
                info.MCUModel = ret_data[6];
                info.FlashModel = ret_data[7];
                info.clock = ret_data[8];

                info.BTModel = ret_data[161];

                // Byte 9 is a bitmask: bit 0 RS232, bit 1 RS485, bit 2 Ethernet, bit 3 USB, bit 4
                // Bluetooth. For example, 0x0C sets only Ethernet and USB.
                info.comm_interface.bRS232 = Utility.Int2Bool(ret_data[9] & 0x1);
                info.comm_interface.bRS485 = Utility.Int2Bool(ret_data[9] >> 1 & 0x1);
                info.comm_interface.bEthernet = Utility.Int2Bool(ret_data[9] >> 2 & 0x1);
                info.comm_interface.bUSB = Utility.Int2Bool(ret_data[9] >> 3 & 0x1);
                info.comm_interface.bBluetooth = Utility.Int2Bool(ret_data[9] >> 4 & 0x1);

                // bluetooth check

                if (info.comm_interface.bBluetooth == true && info.BTModel == 0)
                    info.BTModel = 1;

                // SN takes bytes 11–18 and the manufacturer ID takes bytes 19–20, both in
                // BitConverter's host byte order. SN must be read before the licence at byte 153,
                // because the licence is decrypted with it.
                info.SN = System.BitConverter.ToUInt64(ret_data, 11);
                UInt16 temp16 = System.BitConverter.ToUInt16(ret_data, 19);

                info.manufacturer_id = (ushort)temp16;

                // The name occupies at most 20 bytes from offset 21. Copying stops at the first
                // zero byte, and the 21st array slot stays '\0'. Trim('\0') then strips the
                // padding, so the bytes 'D','S','P','\0',… give "DSP". Each byte becomes a char by
                // direct cast.
                char[] name_temp = new char[21];
                for (int i = 0; i < 20; i++)
                {
                    name_temp[i] = (char)(ret_data[21 + i]);

                    if (name_temp[i] == 0)
                        break;
                }

                info.model_name = (new string(name_temp));
                info.model_name = info.model_name.Trim('\0');


                int qt, qt2;

                // Capping at both NUMCHDSP_MAX and the array length keeps a short array from being
                // overrun. It also stops the loop from reading past the NUMCHDSP_MAX channel slots
                // this reply carries.
                qt = Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_amplifier.Length);
                for (int ch = 0; ch < qt; ch++)
                {
                    // Amplifier IDtype is a 16-bit value at 41 + 2·ch.
                    temp16 = (System.BitConverter.ToUInt16(ret_data, 41 + 2 * ch));

                    info.pin_amplifier[ch].IDtype = temp16;



                    // Byte 57 + ch packs two nibbles: the high nibble is idx and the low nibble is
                    // ch. For example, 0x23 gives idx 2 and ch 3.
                    info.pin_amplifier[ch].idx = (ret_data[57 + ch] >> 4) & 0xf;
                    info.pin_amplifier[ch].ch = (ret_data[57 + ch]) & 0xf;

                    // On firmware at or after the _16CHANNEL revision, byte 113 + ch supplies the
                    // upper nibbles, each shifted left by 4. For example, 0x23 at 57 and 0x10 at
                    // 113 give idx 2 + 16 = 18 and ch 3. Older firmware stays limited to 0–15.
                    if (rev >= CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                    {
                        info.pin_amplifier[ch].idx += ((ret_data[113 + ch] >> 4) & 0xf) << 4;
                        info.pin_amplifier[ch].ch += ((ret_data[113 + ch]) & 0xf) << 4;
                    }

                    // Applied to each amplifier pin once idx and ch are complete, including any
                    // upper nibbles.
                    CheckLibrary_NOTDEF_Val(ref info.pin_amplifier[ch]);
                }


                // ADC pins use the same layout as amplifier pins: IDtype at 65 + 2·ch, nibble byte
                // at 81 + ch, extended byte at 121 + ch.
                qt = Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_adc.Length);
                for (int ch = 0; ch < qt; ch++)
                {
                    temp16 = (System.BitConverter.ToUInt16(ret_data, 65 + 2 * ch));
                    info.pin_adc[ch].IDtype = temp16;
                    info.pin_adc[ch].idx = (ret_data[81 + ch] >> 4) & 0xf;
                    info.pin_adc[ch].ch = (ret_data[81 + ch]) & 0xf;

                    if (rev >= CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                    {
                        info.pin_adc[ch].idx += ((ret_data[121 + ch] >> 4) & 0xf) << 4;
                        info.pin_adc[ch].ch += ((ret_data[121 + ch]) & 0xf) << 4;
                    }

                    CheckLibrary_NOTDEF_Val(ref info.pin_adc[ch]);
                }

                // DAC pins use the same layout again: IDtype at 89 + 2·ch, nibble byte at 105 +
                // ch, extended byte at 129 + ch.
                qt = Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_dac.Length);
                for (int ch = 0; ch < qt; ch++)
                {
                    temp16 = (System.BitConverter.ToUInt16(ret_data, 89 + 2 * ch));
                    info.pin_dac[ch].IDtype = temp16;
                    info.pin_dac[ch].idx = (ret_data[105 + ch] >> 4) & 0xf;
                    info.pin_dac[ch].ch = (ret_data[105 + ch]) & 0xf;

                    if (rev >= CommonDef.GetFWRevChange(RevChange._16CHANNEL))
                    {
                        info.pin_dac[ch].idx += ((ret_data[129 + ch] >> 4) & 0xf) << 4;
                        info.pin_dac[ch].ch += ((ret_data[129 + ch]) & 0xf) << 4;
                    }

                    CheckLibrary_NOTDEF_Val(ref info.pin_dac[ch]);
                }

                // The first licence occupies bytes 153–160. A zero value is passed through
                // unchanged, and any other value is decrypted with the SN read above.
                ulong firstlic_crypt = System.BitConverter.ToUInt64(ret_data, 153);

                if (firstlic_crypt == 0)
                {
                    firstlic = firstlic_crypt;
                }
                else
                {
                    firstlic = LicenceManager.DeCryptLicence(info.SN, firstlic_crypt);
                }



                // CheckSignedIntData runs only after every field has been decoded, tagged with the
                // request opcode. It covers the two counts and then idx, ch and IDtype of each
                // ADC, amplifier and DAC pin, over the same bounds as the decode loops.
                CheckSignedIntData(ref info.num_HW_in, DevOpcode.DEVINFO_GET_BOARDINFO);
                CheckSignedIntData(ref info.num_HW_out, DevOpcode.DEVINFO_GET_BOARDINFO);


                qt = Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_adc.Length);
                for (int ch = 0; ch < qt; ch++)
                {
                    CheckSignedIntData(ref info.pin_adc[ch].IDtype, DevOpcode.DEVINFO_GET_BOARDINFO);
                    CheckSignedIntData(ref info.pin_adc[ch].idx, DevOpcode.DEVINFO_GET_BOARDINFO);
                    CheckSignedIntData(ref info.pin_adc[ch].ch, DevOpcode.DEVINFO_GET_BOARDINFO);

                }

                qt2 = Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_amplifier.Length);
                for (int ch = 0; ch < qt2; ch++)
                {
                    CheckSignedIntData(ref info.pin_amplifier[ch].IDtype, DevOpcode.DEVINFO_GET_BOARDINFO);
                    CheckSignedIntData(ref info.pin_amplifier[ch].idx, DevOpcode.DEVINFO_GET_BOARDINFO);
                    CheckSignedIntData(ref info.pin_amplifier[ch].ch, DevOpcode.DEVINFO_GET_BOARDINFO);
                }

                qt = Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_dac.Length);
                for (int ch = 0; ch < qt; ch++)
                {
                    CheckSignedIntData(ref info.pin_dac[ch].IDtype, DevOpcode.DEVINFO_GET_BOARDINFO);
                    CheckSignedIntData(ref info.pin_dac[ch].idx, DevOpcode.DEVINFO_GET_BOARDINFO);
                    CheckSignedIntData(ref info.pin_dac[ch].ch, DevOpcode.DEVINFO_GET_BOARDINFO);
                }
            }

            return ret_value;

        }



        /// <summary>
        /// Fills the device ID from byte 9 and the name from up to DSPNAME_MAXLEN bytes starting at
        /// offset 10. On a mismatched opcode, info is left unchanged.
        /// </summary>
        public static ErrorLog Parse_GetDeviceNameAndID(byte[] ret_data, int len, DeviceInfo info)
        {
            ErrorLog ret_value = ErrorLog.SUCCESS;


            if (ret_data[0] != DevOpcode.DEVINFO_ACK_IDNAME)
            {
                ret_value = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {
                info.comm_info.ID = ret_data[9];


                // The extra slot keeps the buffer zero-terminated when the name fills all
                // DSPNAME_MAXLEN bytes. Copying stops at the first zero byte, and Trim('\0')
                // removes the padding.
                char[] name_temp = new char[CommonDef.DSPNAME_MAXLEN + 1];
                for (int i = 0; i < CommonDef.DSPNAME_MAXLEN; i++)
                {
                    name_temp[i] = (char)(ret_data[10 + i]);
                    if (name_temp[i] == 0)
                        break;
                }

                string temp = (new string(name_temp));
                temp = temp.Trim('\0');
                info.Name = temp;


                // The ID is normalised only after it has been stored.
                CheckSignedIntData(ref info.comm_info.ID, DevOpcode.DEVINFO_GET_IDNAME);
            }

            return ret_value;

        }

        /// <summary>
        /// Decodes one page of the pin map. With N = NUMCHDSP_MAX, page iPg writes array slots
        /// iPg·N up to iPg·N + N − 1 of each pin array. Unlike the board-info reply, the upper
        /// nibbles are always added here, without a revision check.
        /// </summary>
        public static ErrorLog Parse_GetDeviceIOInfo(byte[] ret_data, int len, int iPg, ref BoardInfo info)
        {
            ErrorLog ret_value = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.DEVINFO_ACK_IOINFO)
            {
                ret_value = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {
                UInt16 temp16;
                int idx = iPg * CommonDef.NUMCHDSP_MAX;

                int qtMin, qt2, qtMax;

                // Subtracting idx from Length bounds the loop to the slots that remain. When the
                // page starts at or past the end of an array, the result is zero or negative and
                // that loop does not run.
                qtMin = Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_amplifier.Length - idx);
                for (int ch = 0; ch < qtMin; ch++)
                {

                    // Amplifier IDtype is 16 bits at 1 + 2·ch. The low nibbles sit at 17 + ch and
                    // the high nibbles at 73 + ch.
                    temp16 = (System.BitConverter.ToUInt16(ret_data, 1 + 2 * ch));

                    info.pin_amplifier[idx + ch].IDtype = temp16;



                    // Each value combines two bytes: the high nibble comes from byte 73 + ch
                    // shifted left by 4, plus the nibble from byte 17 + ch. For example, 0x10 at
                    // 73 and 0x23 at 17 give idx 16 + 2 = 18 and ch 0 + 3 = 3.
                    info.pin_amplifier[idx + ch].idx = (((ret_data[73 + ch] >> 4) & 0xf) << 4) + ((ret_data[17 + ch]) >> 4 & 0xf);
                    info.pin_amplifier[idx + ch].ch = (((ret_data[73 + ch]) & 0xf) << 4) + (ret_data[17 + ch] & 0xf);

                    CheckLibrary_NOTDEF_Val(ref info.pin_amplifier[idx + ch]);
                }


                qt2 = Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_adc.Length - idx);
                for (int ch = 0; ch < qt2; ch++)
                {

                    // ADC layout: IDtype at 25 + 2·ch, low nibbles at 41 + ch, high nibbles at 81
                    // + ch.
                    temp16 = (System.BitConverter.ToUInt16(ret_data, 25 + 2 * ch));
                    info.pin_adc[idx + ch].IDtype = temp16;
                    info.pin_adc[idx + ch].idx = (((ret_data[81 + ch] >> 4) & 0xf) << 4) + ((ret_data[41 + ch]) >> 4 & 0xf);
                    info.pin_adc[idx + ch].ch = (((ret_data[81 + ch]) & 0xf) << 4) + (ret_data[41 + ch] & 0xf);

                    CheckLibrary_NOTDEF_Val(ref info.pin_adc[idx + ch]);
                }

                qtMax = Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_dac.Length - idx);
                for (int ch = 0; ch < qtMax; ch++)
                {
                    // DAC layout: IDtype at 49 + 2·ch, low nibbles at 65 + ch, high nibbles at 89
                    // + ch.
                    temp16 = (System.BitConverter.ToUInt16(ret_data, 49 + 2 * ch));
                    info.pin_dac[idx + ch].IDtype = temp16;
                    info.pin_dac[idx + ch].idx = (((ret_data[89 + ch] >> 4) & 0xf) << 4) + ((ret_data[65 + ch]) >> 4 & 0xf);
                    info.pin_dac[idx + ch].ch = (((ret_data[89 + ch]) & 0xf) << 4) + (ret_data[65 + ch] & 0xf);

                    CheckLibrary_NOTDEF_Val(ref info.pin_dac[idx + ch]);
                }

                // The sign-check pass reuses the decode bounds (qt2 for ADC, qtMin for amplifier,
                // qtMax for DAC), so it touches exactly the slots just written.
                for (int ch = 0; ch < qt2; ch++)
                {

                    CheckSignedIntData(ref info.pin_adc[idx + ch].IDtype, DevOpcode.DEVINFO_GET_IOINFO);
                    CheckSignedIntData(ref info.pin_adc[idx + ch].idx, DevOpcode.DEVINFO_GET_IOINFO);
                    CheckSignedIntData(ref info.pin_adc[idx + ch].ch, DevOpcode.DEVINFO_GET_IOINFO);


                }


                for (int ch = 0; ch < qtMin; ch++)
                {
                    CheckSignedIntData(ref info.pin_amplifier[idx + ch].IDtype, DevOpcode.DEVINFO_GET_IOINFO);
                    CheckSignedIntData(ref info.pin_amplifier[idx + ch].idx, DevOpcode.DEVINFO_GET_IOINFO);
                    CheckSignedIntData(ref info.pin_amplifier[idx + ch].ch, DevOpcode.DEVINFO_GET_IOINFO);
                }



                for (int ch = 0; ch < qtMax; ch++)
                {
                    CheckSignedIntData(ref info.pin_dac[idx + ch].IDtype, DevOpcode.DEVINFO_GET_IOINFO);
                    CheckSignedIntData(ref info.pin_dac[idx + ch].idx, DevOpcode.DEVINFO_GET_IOINFO);
                    CheckSignedIntData(ref info.pin_dac[idx + ch].ch, DevOpcode.DEVINFO_GET_IOINFO);
                }

            }

            return ret_value;
        }



        /// <summary>
        /// Handles a second IO reply format. The page number is read from byte 6, and each channel
        /// is a 10-byte record starting at offset 13. All NUMCHDSP_MAX channels are visited. Each
        /// pin array is written only when it is non-null and has the target slot, so arrays of
        /// different lengths or missing arrays are skipped rather than overrun.
        /// </summary>
        public static ErrorLog Parse_GetDeviceIOInfo_HL(byte[] ret_data, int len, ref BoardInfo info)
        {
            ErrorLog ret_value = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.DEVINFO_ACK_IOINFO)
            {
                ret_value = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {

                int pg = ret_data[6];

                for (int ch = 0; ch < CommonDef.NUMCHDSP_MAX; ch++)
                {
                    // Channel ch's record starts at byte 13 + 10·ch, and idx is its slot in the
                    // flat arrays. Record bytes 0–1 hold premic, 2–3 ADC, 4–5 DAC, and 6–8 the
                    // amplifier including its mode.
                    int st = 13 + ch * 10;
                    int idx = pg * CommonDef.NUMCHDSP_MAX + ch;


                    if (info.pin_premic != null && idx < info.pin_premic.Length)
                    {
                        // Each pin is packed into two bytes. IDtype is the low 6 bits of the first
                        // byte. idx is the top 2 bits of the first byte plus the low 3 bits of the
                        // second shifted left by 2, giving a range of 0–31. ch is the top 5 bits
                        // of the second byte. For example, 0xC5 and 0x2B give IDtype 5, idx 3 + 12
                        // = 15 and ch 5.
                        info.pin_premic[idx].IDtype = ret_data[st] & 0x3f;
                        info.pin_premic[idx].idx = (ret_data[st] >> 6 & 0x3) + ((ret_data[st + 1] & 0x7) << 2);
                        info.pin_premic[idx].ch = (ret_data[st + 1] >> 3 & 0x1f);
                        CheckLibrary_NOTDEF_Val(ref info.pin_premic[idx]);

                        CheckSignedIntData(ref info.pin_premic[idx].IDtype, DevOpcode.DEVINFO_GET_IOINFO);
                        CheckSignedIntData(ref info.pin_premic[idx].idx, DevOpcode.DEVINFO_GET_IOINFO);
                        CheckSignedIntData(ref info.pin_premic[idx].ch, DevOpcode.DEVINFO_GET_IOINFO);
                    }

                    if (info.pin_adc != null && idx < info.pin_adc.Length)
                    {
                        info.pin_adc[idx].IDtype = ret_data[st + 2] & 0x3f;
                        info.pin_adc[idx].idx = (ret_data[st + 2] >> 6 & 0x3) + ((ret_data[st + 3] & 0x7) << 2);
                        info.pin_adc[idx].ch = (ret_data[st + 3] >> 3 & 0x1f);
                        CheckLibrary_NOTDEF_Val(ref info.pin_adc[idx]);

                        CheckSignedIntData(ref info.pin_adc[idx].IDtype, DevOpcode.DEVINFO_GET_IOINFO);
                        CheckSignedIntData(ref info.pin_adc[idx].idx, DevOpcode.DEVINFO_GET_IOINFO);
                        CheckSignedIntData(ref info.pin_adc[idx].ch, DevOpcode.DEVINFO_GET_IOINFO);

                    }

                    if (info.pin_dac != null && idx < info.pin_dac.Length)
                    {
                        info.pin_dac[idx].IDtype = ret_data[st + 4] & 0x3f;
                        info.pin_dac[idx].idx = (ret_data[st + 4] >> 6 & 0x3) + ((ret_data[st + 5] & 0x7) << 2);
                        info.pin_dac[idx].ch = (ret_data[st + 5] >> 3 & 0x1f);
                        CheckLibrary_NOTDEF_Val(ref info.pin_dac[idx]);

                        CheckSignedIntData(ref info.pin_dac[idx].IDtype, DevOpcode.DEVINFO_GET_IOINFO);
                        CheckSignedIntData(ref info.pin_dac[idx].idx, DevOpcode.DEVINFO_GET_IOINFO);
                        CheckSignedIntData(ref info.pin_dac[idx].ch, DevOpcode.DEVINFO_GET_IOINFO);

                    }


                    if (info.pin_amplifier != null && idx < info.pin_amplifier.Length)
                    {
                        info.pin_amplifier[idx].IDtype = ret_data[st + 6] & 0x3f;
                        info.pin_amplifier[idx].idx = (ret_data[st + 6] >> 6 & 0x3) + ((ret_data[st + 7] & 0x7) << 2);
                        info.pin_amplifier[idx].ch = (ret_data[st + 7] >> 3 & 0x1f);
                        // Mode is the low nibble of record byte 8, so only the value 15 reaches
                        // the ≥ 15 test and becomes -1. This happens before the sign checks run on
                        // mode.
                        info.pin_amplifier[idx].mode = (ret_data[st + 8] & 0xf);
                        if (info.pin_amplifier[idx].mode >= 15)
                            info.pin_amplifier[idx].mode = -1;

                        CheckLibrary_NOTDEF_Val(ref info.pin_amplifier[idx]);

                        CheckSignedIntData(ref info.pin_amplifier[idx].IDtype, DevOpcode.DEVINFO_GET_IOINFO);
                        CheckSignedIntData(ref info.pin_amplifier[idx].idx, DevOpcode.DEVINFO_GET_IOINFO);
                        CheckSignedIntData(ref info.pin_amplifier[idx].ch, DevOpcode.DEVINFO_GET_IOINFO);
                        CheckSignedIntData(ref info.pin_amplifier[idx].mode, DevOpcode.DEVINFO_GET_IOINFO);
                    }
                }



            }

            return ret_value;

        }

        /// <summary>
        /// page_info selects which of the pages 0, 1, 2 and 4 is decoded; any other value leaves
        /// info unchanged but still returns SUCCESS. The last two bytes of the reply form a
        /// validity word. 0xFFFF marks the page as empty and skips it, and pages 1 and 2 also
        /// compare the word with RevChange thresholds to gate optional fields.
        /// </summary>
        public static ErrorLog Parse_GetDeviceAdvancedBoardInfo(uint rev, byte[] ret_data, int len, int page_info, DeviceInfo info)
        {
            ErrorLog ret_value = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.DEVINFO_ACK_ADVBOARDINFO)
            {
                ret_value = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {
                UInt16 validity = 0;
                // This is the only offset in the file that is taken from len, so len must be the
                // real reply length and at least 2.
                validity = BitConverter.ToUInt16(ret_data, len - 2);

                if (page_info == 0 && validity != 0xffff)
                {
                    #region auxiliary

                    // Page 0: the aux input, aux AD and aux output counts are bytes 2, 3 and 4.
                    // Each value of 255 becomes 0, as with the HW counts.
                    info.boardInfo.num_aux_in = ret_data[2];
                    if (info.boardInfo.num_aux_in == 255) info.boardInfo.num_aux_in = 0;
                    info.boardInfo.num_aux_ad = ret_data[3];
                    if (info.boardInfo.num_aux_ad == 255) info.boardInfo.num_aux_ad = 0;
                    info.boardInfo.num_aux_out = ret_data[4];
                    if (info.boardInfo.num_aux_out == 255) info.boardInfo.num_aux_out = 0;

                    #region VECTOR

                    // Runs after the three aux counts are final. The loops below then cap each aux
                    // array at 16 entries.
                    info.boardInfo.InitAllocAUXVect();
                    #endregion
                    int qt1, qt2, qt3;

                    qt1 = Math.Min(16, info.boardInfo.pin_aux_ad.Length);
                    for (int i = 0; i < qt1; i++)
                    {
                        // Aux AD pins store IDtype at 38 + i and ch at 54 + i. Aux inputs use 6 +
                        // i and 22 + i. Both pass false as the second argument of
                        // CheckLibrary_NOTDEF_Val, while aux outputs pass true.
                        info.boardInfo.pin_aux_ad[i].IDtype = ret_data[38 + i];

                        info.boardInfo.pin_aux_ad[i].ch = ret_data[54 + i];
                        CheckLibrary_NOTDEF_Val(ref info.boardInfo.pin_aux_ad[i], false);
                    }

                    qt2 = Math.Min(16, info.boardInfo.pin_aux_in.Length);
                    for (int i = 0; i < qt2; i++)
                    {
                        info.boardInfo.pin_aux_in[i].IDtype = ret_data[6 + i];

                        info.boardInfo.pin_aux_in[i].ch = ret_data[22 + i];
                        CheckLibrary_NOTDEF_Val(ref info.boardInfo.pin_aux_in[i], false);
                    }

                    qt3 = Math.Min(16, info.boardInfo.pin_aux_out.Length);
                    for (int i = 0; i < qt3; i++)
                    {
                        info.boardInfo.pin_aux_out[i].IDtype = ret_data[70 + i];

                        // Aux output ch is a 32-bit value at 86 + 4·i, covering bytes 86–149 for
                        // 16 outputs, while IDtype is a single byte at 70 + i.
                        Int32 val = BitConverter.ToInt32(ret_data, 86 + 4 * i);
                        info.boardInfo.pin_aux_out[i].ch = val;
                        CheckLibrary_NOTDEF_Val(ref info.boardInfo.pin_aux_out[i], true);
                    }

                    // The daughter-board SN occupies bytes 150–157. A zero value is stored as all
                    // ones (0xFFFFFFFFFFFFFFFF), the same substitution Parse_GetDaughterBoardInfo
                    // makes.
                    ulong val2 = BitConverter.ToUInt64(ret_data, 150);
                    if (val2 == 0)
                        val2 = 0xffffffffffffffff;
                    info.boardInfo.daughterSN = val2;




                    // On this page, aux pins have only IDtype sign-checked; their ch values are
                    // not passed to CheckSignedIntData.
                    CheckSignedIntData(ref info.boardInfo.num_aux_ad, DevOpcode.DEVINFO_GET_ADVBOARDINFO);
                    CheckSignedIntData(ref info.boardInfo.num_aux_in, DevOpcode.DEVINFO_GET_ADVBOARDINFO);
                    CheckSignedIntData(ref info.boardInfo.num_aux_out, DevOpcode.DEVINFO_GET_ADVBOARDINFO);

                    for (int i = 0; i < qt1; i++)
                    {
                        CheckSignedIntData(ref info.boardInfo.pin_aux_ad[i].IDtype, DevOpcode.DEVINFO_GET_ADVBOARDINFO);
                    }

                    for (int i = 0; i < qt2; i++)
                    {
                        CheckSignedIntData(ref info.boardInfo.pin_aux_in[i].IDtype, DevOpcode.DEVINFO_GET_ADVBOARDINFO);
                    }

                    for (int i = 0; i < qt3; i++)
                    {
                        CheckSignedIntData(ref info.boardInfo.pin_aux_out[i].IDtype, DevOpcode.DEVINFO_GET_ADVBOARDINFO);
                    }

                    #endregion
                }
                else if (page_info == 1 && validity != 0xffff)
                {
                    // mac address
                    info.comm_info.macaddress[0] = ret_data[2];
                    // Page 1 carries the MAC address in bytes 2–7, in the order they are stored.
                    info.comm_info.macaddress[1] = ret_data[3];
                    info.comm_info.macaddress[2] = ret_data[4];
                    info.comm_info.macaddress[3] = ret_data[5];
                    info.comm_info.macaddress[4] = ret_data[6];
                    info.comm_info.macaddress[5] = ret_data[7];

                    #region mic ID info

                    // qt1 stays 0 when pin_premic is null, so the sign-check loop at the end of
                    // this page does nothing in that case.
                    int qt1 = 0;

                    if (info.boardInfo.pin_premic != null)
                    {
                        qt1 = Math.Min(16, info.boardInfo.pin_premic.Length);
                        for (int i = 0; i < qt1; i++)
                        {
                            // Premic pins are stored as three parallel 32-byte tables: IDtype at 8
                            // + i, idx at 40 + i and ch at 72 + i. At most 16 entries are taken.
                            info.boardInfo.pin_premic[i].IDtype = ret_data[8 + i];
                            info.boardInfo.pin_premic[i].idx = ret_data[40 + i];

                            info.boardInfo.pin_premic[i].ch = ret_data[72 + i];
                            CheckLibrary_NOTDEF_Val(ref info.boardInfo.pin_premic[i]);
                        }
                    }

                    #endregion

                    // The validity word doubles as a revision here. Only at or above ARCHCUSTOM
                    // are lock blocks read from offset 104 and features from offset 124.
                    if (validity >= (uint)RevChange.ARCHCUSTOM)
                    {
                        InitLockBlocksFromMemory(info.security.lock_functions_manlvl.blocks, ret_data, 104);
                        InitFeaturesFromMemory(info.security.lock_functions_manlvl.features, ret_data, 124);
                    }

                    int val = 0;

                    // The hardware fix revision is a 32-bit value at 154, present from
                    // FIXHWREVISION on; -1 is stored as 0. On older replies val stays 0, so
                    // HWFix_Revision is overwritten with 0 on every valid page-1 reply.
                    if (validity >= (uint)RevChange.FIXHWREVISION)
                    {
                        val = BitConverter.ToInt32(ret_data, 154);
                        if (val == -1) val = 0;
                    }
                    info.boardInfo.HWFix_Revision = val;


                    for (int i = 0; i < qt1; i++)
                    {
                        CheckSignedIntData(ref info.boardInfo.pin_premic[i].IDtype, DevOpcode.DEVINFO_GET_ADVBOARDINFO);
                        CheckSignedIntData(ref info.boardInfo.pin_premic[i].idx, DevOpcode.DEVINFO_GET_ADVBOARDINFO);
                        CheckSignedIntData(ref info.boardInfo.pin_premic[i].ch, DevOpcode.DEVINFO_GET_ADVBOARDINFO);
                    }
                }
                else if (page_info == 2 && validity != 0xffff)
                {
                    // Page 2 holds up to 32 amplifier mode bytes from offset 2, read only when
                    // validity is at or above AMPLIMODEonBRDINFO. Any byte from 15 to 255 becomes
                    // -1.
                    if (validity >= (uint)RevChange.AMPLIMODEonBRDINFO && info.boardInfo.pin_amplifier != null)
                    {
                        int qt1 = Math.Min(32, info.boardInfo.pin_amplifier.Length);
                        for (int i = 0; i < qt1; i++)
                        {
                            info.boardInfo.pin_amplifier[i].mode = ret_data[2 + i];
                            if (info.boardInfo.pin_amplifier[i].mode >= 15)
                                info.boardInfo.pin_amplifier[i].mode = -1;
                        }
                    }

                    if (info.boardInfo.pin_gpio != null)
                    {
                        int qt1 = Math.Min(32, info.boardInfo.pin_gpio.Length);
                        for (int i = 0; i < qt1; i++)
                        {
                            // Up to 32 GPIO type bytes start at offset 34 and are cast straight to
                            // GPIOType without any range check.
                            info.boardInfo.pin_gpio[i] = (GPIOType)(ret_data[34 + i]);
                        }
                    }
                }

                else if (page_info == 4 && validity != 0xffff)
                {


                    // Page 4 refreshes only aux output ch, as 32-bit values from offset 2 + 4·i.
                    // IDtype is left as it was.
                    int qt3 = Math.Min(16, info.boardInfo.pin_aux_out.Length);
                    for (int i = 0; i < qt3; i++)
                    {


                        Int32 val = BitConverter.ToInt32(ret_data, 2 + 4 * i);
                        info.boardInfo.pin_aux_out[i].ch = val;
                        CheckLibrary_NOTDEF_Val(ref info.boardInfo.pin_aux_out[i], true);
                    }
                }
            }
            return ret_value;
        }

        /// <summary>
        /// Checks the validity word at fixed offset 94 rather than at the end of the buffer. When
        /// it is 0xFFFF, nothing is written and SUCCESS is still returned.
        /// </summary>
        public static ErrorLog Parse_GetDaughterBoardInfo(uint rev, byte[] ret_data, int len, DaughterBoardInfo info)
        {
            ErrorLog ret_value = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.DEVINFO_ACK_ADVBOARDINFO)
            {
                ret_value = ErrorLog.DSPNOTSUPPORTED;
            }
            else if (BitConverter.ToUInt16(ret_data, 94) != 0xffff)
            {
                // The board counts as valid when bit 6 of byte 1 is clear. For example, 0x40 gives
                // false and 0x00 gives true.
                info.bValid = ((ret_data[1] >> 6) & 0x1) == 0;

                // The SN occupies bytes 6–13, and zero is stored as all ones. BoardVer is byte 2
                // and manufacturer_id is bytes 4–5.
                ulong val2 = BitConverter.ToUInt64(ret_data, 6);
                if (val2 == 0)
                    val2 = 0xffffffffffffffff;
                info.SN = val2;

                info.BoardVer = ret_data[2];
                info.manufacturer_id = System.BitConverter.ToUInt16(ret_data, 4);


            }

            return ret_value;
        }



        /// <summary>
        /// Copies exactly 32 bytes from offset 1 into pswd, which must hold at least 32 bytes. A
        /// null pswd skips the copy but still returns SUCCESS.
        /// </summary>
        public static ErrorLog Parse_GetPassword(byte[] ret_data, int len, byte[] pswd)
        {
            ErrorLog ret_value = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECURITY_ACK_PASSWORD)
            {
                ret_value = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {
                if (pswd != null)
                {
                    Array.Copy(ret_data, 1, pswd, 0, 32);
                }
            }

            return ret_value;
        }
        public static ErrorLog Parse_GetLCDPassword(byte[] ret_data, int len, ref int pswd)
        {
            ErrorLog ret_value = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.SECURITY_ACK_LCDPASSWORD)
            {
                ret_value = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {

                // The LCD password is a signed 32-bit value in bytes 1–4, in host byte order.
                pswd = System.BitConverter.ToInt32(ret_data, 1);
            }

            return ret_value;
        }


        /// <summary>
        /// Decrypts up to 12 licences, each 8 bytes starting at 1 + 8·i, using the device SN.
        /// len_array caps the count, so lic_array must hold at least min(len_array, 12) entries. A
        /// non-positive len_array writes nothing.
        /// </summary>
        public static ErrorLog Parse_GetLicenceArray(byte[] ret_data, int len, ulong SN, ulong[] lic_array, int len_array)
        {
            ErrorLog ret_value = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.LICENCE_ACK_ARRAY)
            {
                ret_value = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {
                int lenmax = Math.Min(len_array, 12);
                for (int i = 0; i < lenmax; i++)
                {
                    ulong val = System.BitConverter.ToUInt64(ret_data, 1 + i * 8);
                    lic_array[i] = LicenceManager.DeCryptLicence(SN, val);
                }
            }

            return ret_value;
        }



        public static ErrorLog Parse_GetEthernetInfo(byte[] ret_data, int len, DeviceCommInfo info)
        {
            ErrorLog ret_value = ErrorLog.SUCCESS;

            if (ret_data[0] != DevOpcode.MISC_ACK_ETHINFO)
            {
                ret_value = ErrorLog.DSPNOTSUPPORTED;
            }
            else
            {
                // A new 4-byte array from bytes 1–4 replaces Address. Subnet mask (5–8), gateway
                // (9–12) and MAC (13–18) are copied into the arrays info already holds, so those
                // arrays must exist and be long enough.
                byte[] ip = new byte[4];
                ip[0] = ret_data[1];
                ip[1] = ret_data[2];
                ip[2] = ret_data[3];
                ip[3] = ret_data[4];

                info.Address = ip;

                info.subnetmask[0] = ret_data[5];
                info.subnetmask[1] = ret_data[6];
                info.subnetmask[2] = ret_data[7];
                info.subnetmask[3] = ret_data[8];

                info.gateway[0] = ret_data[9];
                info.gateway[1] = ret_data[10];
                info.gateway[2] = ret_data[11];
                info.gateway[3] = ret_data[12];

                info.macaddress[0] = ret_data[13];
                info.macaddress[1] = ret_data[14];
                info.macaddress[2] = ret_data[15];
                info.macaddress[3] = ret_data[16];
                info.macaddress[4] = ret_data[17];
                info.macaddress[5] = ret_data[18];

                UInt16 val = BitConverter.ToUInt16(ret_data, 19);

                // DHCP is enabled when bit 0 of byte 21 is set; the other bits of that byte are
                // ignored.
                info.bUseDHCP = (((ret_data[21] & 1) == 1) ? true : false);
            }

            return ret_value;
        }





    }


}
