/*
 * Checks a firmware image header against the connected board's description in devinfo.boardInfo,
 * and merges a new board description and licence words into that same shared state. VerifyHeader
 * reads a byte array from a starting offset that it advances like a cursor. Which fields exist
 * depends on the header revision swrev compared with RevChange thresholds. It returns the
 * ErrorUpdateFW code of the first mismatch, or SUCCESS. Most header fields have a wildcard value
 * (0xFF, 0xFFFF, 0, all ones, or a 2-bit value of 2 or 3) that skips the comparison but still uses
 * up its bytes, so later fields stay aligned. CreateNewBoardInfo copies every field of a BoardInfo
 * that is not at its unset marker, rebuilds the pin arrays when counts change, and then merges
 * per-pin values into them.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using Shared;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Model.DataSeries;
using System.Runtime.CompilerServices;
using CommonDefLibrary;

namespace veltaVik
{
    public partial class DeviceParams : INotifyPropertyChanged
    {
        /// <summary>
        /// Reads the header at data[offset] one field at a time, moving offset forward after each
        /// field, and stops at the first field whose value differs from the local board. swrev
        /// decides which optional blocks are present, and maxch sets the size of the pin tables in
        /// older headers. If the header runs past the end of data, an exception comes from the
        /// array indexer or from BitConverter; no error code is returned in that case.
        /// </summary>
        public ErrorUpdateFW VerifyHeader(int swrev, int maxch, byte[] data, int offset)
        {
            // These counts are taken from the header and stay -1 when the header byte is the 0xFF
            // wildcard. They set the size of the per-pin tables later on, so on newer revisions a
            // -1 makes those loops run zero times.
            int hw_in = -1, hw_out = -1, aux_in = -1, aux_ad = -1, aux_out = -1;

            // Headers at or above the licence revision begin with 13 licence words. Reading them
            // moves the cursor 26 bytes forward, to the start of the board fields.
            if (swrev >= RevChange.LICENCE)
            {
                ushort[] licarray = new ushort[13];

                for (int i = 0; i < 13; i++)
                {
                    licarray[i] = BitConverter.ToUInt16(data, offset);
                    offset += 2;
                }
            }

            // Core version byte: 255 accepts any core, 254 introduces a list of accepted versions,
            // and any other value must equal CoreVer exactly.
            byte board_ver = data[offset];

            if ((board_ver != 255) && (board_ver != 254) && (board_ver != devinfo.boardInfo.CoreVer))
            {
                return ErrorUpdateFW.PCBCORE;
            }

            // The cursor moves past the version byte before the list is read, so a list's count
            // byte starts right after the 254.
            offset++;

            // List form: a count byte followed by that many version bytes. Example: FE 03 05 07 09
            // with CoreVer 7 passes and leaves the cursor five bytes past the FE. The loop keeps
            // reading after a match so that every listed byte is used up; stopping early would
            // misalign every field that follows.
            if (board_ver == 254)
            {
                int num = data[offset];
                offset++;
                bool flag = false;
                for (int i = 0; i < num; i++)
                {
                    board_ver = data[offset];
                    offset++;
                    if (board_ver == devinfo.boardInfo.CoreVer)
                    {
                        flag = true;
                    }
                }
                // A count of zero leaves flag false, so an empty list rejects every core.
                if (!flag)
                    return ErrorUpdateFW.PCBCORE;
            }

            // The board version uses the same 255/254 scheme as the core version, compared against
            // BoardVer, and returns PCBBOARD on a mismatch.
            board_ver = data[offset];

            if ((board_ver != 255) && (board_ver != 254) && (board_ver != devinfo.boardInfo.BoardVer))
            {
                return ErrorUpdateFW.PCBBOARD;
            }

            offset++;

            if (board_ver == 254)
            {
                int num = data[offset];
                offset++;
                bool flag = false;
                for (int i = 0; i < num; i++)
                {
                    board_ver = data[offset];
                    offset++;
                    if (board_ver == devinfo.boardInfo.BoardVer)
                    {
                        flag = true;
                    }
                }
                if (!flag)
                    return ErrorUpdateFW.PCBBOARD;
            }

            // The board family byte exists only from the BOARD_FAMILY revision on. It has a 255
            // wildcard but no list form, so 254 here is compared like any other value.
            if (swrev >= RevChange.BOARD_FAMILY)
            {
                board_ver = data[offset];

                if ((board_ver != 255) && (board_ver != devinfo.boardInfo.BoardFamily))
                {
                    return ErrorUpdateFW.BOARDFAMILY;
                }

                offset++;
            }

            // The DSP, MCU, flash and clock bytes follow in this fixed order. Each is one byte
            // with 255 as the wildcard, and each failure has its own error code.
            board_ver = data[offset];

            if ((board_ver != 255) && (board_ver != devinfo.boardInfo.DSPModel))
            {
                return ErrorUpdateFW.DSPMODEL;
            }

            offset++;

            board_ver = data[offset];

            if ((board_ver != 255) && (board_ver != devinfo.boardInfo.MCUModel))
            {
                return ErrorUpdateFW.MCUMODEL;
            }

            offset++;

            board_ver = data[offset];

            if ((board_ver != 255) && (board_ver != devinfo.boardInfo.FlashModel))
            {
                return ErrorUpdateFW.FLASH;
            }

            offset++;


            board_ver = data[offset];

            if ((board_ver != 255) && (board_ver != devinfo.boardInfo.clock))
            {
                return ErrorUpdateFW.CLOCK;
            }

            offset++;

            // The BT model byte is present only from the BTMODEL revision on. On older headers the
            // cursor goes straight to the manufacturer id.
            if (swrev >= RevChange.BTMODEL)
            {
                board_ver = data[offset];

                if ((board_ver != 255) && (board_ver != devinfo.boardInfo.BTModel))
                {
                    return ErrorUpdateFW.BTMODEL;
                }

                offset++;
            }

            // Two-byte manufacturer id, read by BitConverter in the machine's byte order. 0xFFFF
            // skips the check, but the two bytes are still used up.
            ushort manufacturer_id = BitConverter.ToUInt16(data, offset);

            if ((manufacturer_id != 0xFFFF) && (manufacturer_id != devinfo.boardInfo.manufacturer_id))
            {
                return ErrorUpdateFW.MANID;
            }

            offset += 2;

            byte tmp = data[offset];
            // The raw count is stored in hw_in before the comparison, because it later sets the
            // size of the ADC and pre-mic tables. On a mismatch the method returns before that
            // use.
            hw_in = (tmp != 0xFF) ? tmp : -1;
            if ((tmp != 0xFF) && (tmp != devinfo.boardInfo.num_HW_in))
            {
                return ErrorUpdateFW.NUMIN;
            }

            offset++;

            tmp = data[offset];
            // The output count sets the size of both the DAC tables and the amplifier tables
            // further down.
            hw_out = (tmp != 0xFF) ? tmp : -1;
            if ((tmp != 0xFF) && (tmp != devinfo.boardInfo.num_HW_out))
            {
                return ErrorUpdateFW.NUMOUT;
            }

            offset++;

            // The fix revision is four bytes. Both 0 and 0xFFFFFFFF mean no requirement; any other
            // value must equal HWFix_Revision.
            if (swrev >= RevChange.FIXHWREVISION)
            {
                uint fixrev = BitConverter.ToUInt32(data, offset);

                if (fixrev != 0x00 && fixrev != 0xFFFFFFFF && fixrev != devinfo.boardInfo.HWFix_Revision)
                {
                    return ErrorUpdateFW.FIXHWREVISION;
                }

                offset += 4;
            }

            // From AMPLI_PINAUX on, the header carries three aux counts in the order AD, in, out.
            // Each is captured like hw_in so it can set the size of the matching aux tables later.
            if (swrev >= RevChange.AMPLI_PINAUX)
            {
                tmp = data[offset];
                aux_ad = (tmp != 0xFF) ? tmp : -1;
                if ((tmp != 0xFF) && (tmp != devinfo.boardInfo.num_aux_ad))
                {
                    return ErrorUpdateFW.NUMAUXAD;
                }

                offset++;

                tmp = data[offset];
                aux_in = (tmp != 0xFF) ? tmp : -1;
                if ((tmp != 0xFF) && (tmp != devinfo.boardInfo.num_aux_in))
                {
                    return ErrorUpdateFW.NUMAUXIN;
                }

                offset++;

                tmp = data[offset];
                aux_out = (tmp != 0xFF) ? tmp : -1;
                if ((tmp != 0xFF) && (tmp != devinfo.boardInfo.num_aux_out))
                {
                    return ErrorUpdateFW.NUMAUXOUT;
                }

                offset++;
            }

            // Eight-byte serial number, present from SERIAL_CHECKHEADER on. 0 and ulong.MaxValue
            // accept any board; any other value ties the header to the board whose SN matches.
            if (swrev >= RevChange.SERIAL_CHECKHEADER)
            {
                ulong sn = BitConverter.ToUInt64(data, offset);

                if (sn != 0 && sn != ulong.MaxValue && sn != devinfo.boardInfo.SN)
                {
                    return ErrorUpdateFW.SN;
                }

                offset += 8;
            }

            // The daughter serial follows the same 0 / MaxValue wildcard rule and is compared
            // against daughterSN.
            if (swrev >= RevChange.DAUGHTERSN)
            {
                ulong sn = BitConverter.ToUInt64(data, offset);

                if (sn != 0 && sn != ulong.MaxValue && sn != devinfo.boardInfo.daughterSN)
                {
                    return ErrorUpdateFW.BOARDSN;
                }

                offset += 8;
            }

            // The communication flags hold one 2-bit field per interface: bits 0-1 RS232, 2-3
            // RS485, 4-5 USB, 6-7 Ethernet, 8-9 Bluetooth. A field of 0 or 1 must equal the local
            // flag as converted by Bool2Int; a field of 2 or 3 leaves that interface unchecked.
            // Example: 0x1D gives RS232 1, RS485 3 (skipped), USB 1 and Ethernet 0.
            uint comm_flags = BitConverter.ToUInt32(data, offset);
            byte tmpcom = (byte)(comm_flags & 0x03);



            if ((tmpcom < 2) && (tmpcom != Utility.Bool2Int(devinfo.boardInfo.comm_interface.bRS232)))
            {
                return ErrorUpdateFW.RS232;
            }

            // Each later field is taken by shifting the same 32-bit word two more bits to the
            // right and masking with 0x03.
            tmpcom = (byte)((comm_flags >> 2) & 0x03);
            if ((tmpcom < 2) && (tmpcom != Utility.Bool2Int(devinfo.boardInfo.comm_interface.bRS485)))
            {
                return ErrorUpdateFW.RS485;
            }

            tmpcom = (byte)((comm_flags >> 4) & 0x03);
            if ((tmpcom < 2) && (tmpcom != Utility.Bool2Int(devinfo.boardInfo.comm_interface.bUSB)))
            {
                return ErrorUpdateFW.RSUSB;
            }

            tmpcom = (byte)((comm_flags >> 6) & 0x03);

            if ((tmpcom < 2) && (tmpcom != Utility.Bool2Int(devinfo.boardInfo.comm_interface.bEthernet)))
            {
                return ErrorUpdateFW.ETHERNET;
            }

            // The Bluetooth field is tested only from BLUETOOTH_CHECKHEADER on. On older revisions
            // bits 8-9 are not looked at.
            if (swrev >= RevChange.BLUETOOTH_CHECKHEADER)
            {
                tmpcom = (byte)((comm_flags >> 8) & 0x03);

                if ((tmpcom < 2) && (tmpcom != Utility.Bool2Int(devinfo.boardInfo.comm_interface.bBluetooth)))
                {
                    return ErrorUpdateFW.BLUETOOTH;
                }
            }

            // The flags word is skipped only after all interface checks, because every shift above
            // reads the same four bytes.
            offset += 4;

            // In newer headers each pin table's size comes from the count in the header. Headers
            // below NUMCHSW_MAX_OPT always reserve maxch entries. Example: an older header with
            // maxch 16 holds 16 two-byte ADC types, then 16 index bytes, then 16 channel bytes,
            // whatever hw_in says.
            int num_ch = hw_in;
            if (swrev < RevChange.NUMCHSW_MAX_OPT)
                num_ch = maxch;
            for (int i = 0; i < num_ch; i++)
            {
                // An ADC type entry is checked only when it is not 0xFFFF and the local pin_adc
                // has an entry at this index. Otherwise it is skipped, but its two bytes still
                // move the cursor.
                ushort tmp1 = BitConverter.ToUInt16(data, offset);
                if ((tmp1 != 0xFFFF) && ((devinfo.boardInfo.pin_adc != null && i < devinfo.boardInfo.pin_adc.Length)) && (tmp1 != devinfo.boardInfo.pin_adc[i].IDtype))
                {
                    return ErrorUpdateFW.ADCTYPE;
                }

                offset += 2;
            }

            // ADC index bytes and then ADC channel bytes follow as two separate byte arrays, not
            // mixed in with the types. Each is compared under the same wildcard and bounds rules.
            for (int i = 0; i < num_ch; i++)
            {
                byte tmp1 = data[offset];
                if ((tmp1 != 0xFF) && ((devinfo.boardInfo.pin_adc != null && i < devinfo.boardInfo.pin_adc.Length)) && (tmp1 != devinfo.boardInfo.pin_adc[i].idx))
                {
                    return ErrorUpdateFW.ADCIDX;
                }

                offset++;
            }

            for (int i = 0; i < num_ch; i++)
            {
                byte tmp1 = data[offset];
                if ((tmp1 != 0xFF) && ((devinfo.boardInfo.pin_adc != null && i < devinfo.boardInfo.pin_adc.Length)) && (tmp1 != devinfo.boardInfo.pin_adc[i].ch))
                {
                    return ErrorUpdateFW.ADCCH;
                }

                offset++;
            }

            // Pre-mic tables exist from PREMIC_LIB on and are sized like the ADC tables, from
            // hw_in or maxch.
            if (swrev >= RevChange.PREMIC_LIB)
            {
                int num_premic = hw_in;
                if (swrev < RevChange.NUMCHSW_MAX_OPT)
                    num_premic = maxch;

                for (int i = 0; i < num_premic; i++)
                {
                    ushort tmp1 = BitConverter.ToUInt16(data, offset);
                    if ((tmp1 != 0xFFFF) && ((devinfo.boardInfo.pin_premic != null && i < devinfo.boardInfo.pin_premic.Length)) && (tmp1 != devinfo.boardInfo.pin_premic[i].IDtype))
                    {
                        return ErrorUpdateFW.PREMICTYPE;
                    }

                    offset += 2;
                }

                // Index and channel bytes are compared only for local pre-mic pins with a positive
                // IDtype, so an unfitted local pin accepts any byte. The byte is used up either
                // way, which keeps the layout fixed whatever the local board has.
                for (int i = 0; i < num_premic; i++)
                {
                    if (((devinfo.boardInfo.pin_premic != null && i < devinfo.boardInfo.pin_premic.Length)) && devinfo.boardInfo.pin_premic[i].IDtype > 0)
                    {
                        byte tmp1 = data[offset];
                        if ((tmp1 != 0xFF) && (tmp1 != devinfo.boardInfo.pin_premic[i].idx))
                        {
                            return ErrorUpdateFW.PREMICIDX;
                        }
                    }

                    offset++;
                }

                for (int i = 0; i < num_premic; i++)
                {
                    if (((devinfo.boardInfo.pin_premic != null && i < devinfo.boardInfo.pin_premic.Length)) && devinfo.boardInfo.pin_premic[i].IDtype > 0)
                    {
                        byte tmp1 = data[offset];
                        if ((tmp1 != 0xFF) && (tmp1 != devinfo.boardInfo.pin_premic[i].ch))
                        {
                            return ErrorUpdateFW.PREMICCH;
                        }
                    }
                    offset++;
                }
            }

            // DAC tables are sized from hw_out, or maxch on older revisions. They follow the
            // pre-mic layout: types, then index bytes, then channel bytes. The last two are
            // checked only where the local DAC pin has a positive IDtype.
            int num_out = hw_out;
            if (swrev < RevChange.NUMCHSW_MAX_OPT)
                num_out = maxch;
            for (int i = 0; i < num_out; i++)
            {
                ushort tmp1 = BitConverter.ToUInt16(data, offset);
                if ((tmp1 != 0xFFFF) && ((devinfo.boardInfo.pin_dac != null && i < devinfo.boardInfo.pin_dac.Length)) && (tmp1 != devinfo.boardInfo.pin_dac[i].IDtype))
                {
                    return ErrorUpdateFW.DACTYPE;
                }

                offset += 2;
            }

            for (int i = 0; i < num_out; i++)
            {
                if ((devinfo.boardInfo.pin_dac != null && i < devinfo.boardInfo.pin_dac.Length) && devinfo.boardInfo.pin_dac[i].IDtype > 0)
                {
                    byte tmp1 = data[offset];
                    if ((tmp1 != 0xFF) && (tmp1 != devinfo.boardInfo.pin_dac[i].idx))
                    {
                        return ErrorUpdateFW.DACIDX;
                    }
                }
                offset++;
            }

            for (int i = 0; i < num_out; i++)
            {
                if ((devinfo.boardInfo.pin_dac != null && i < devinfo.boardInfo.pin_dac.Length) && devinfo.boardInfo.pin_dac[i].IDtype > 0)
                {
                    byte tmp1 = data[offset];
                    if ((tmp1 != 0xFF) && (tmp1 != devinfo.boardInfo.pin_dac[i].ch))
                    {
                        return ErrorUpdateFW.DACCH;
                    }
                }
                offset++;
            }


            // Amplifier tables share the output count with the DAC tables, so the same hw_out or
            // maxch sizing is worked out again here.
            num_out = hw_out;
            if (swrev < RevChange.NUMCHSW_MAX_OPT)
                num_out = maxch;
            for (int i = 0; i < num_out; i++)
            {
                ushort tmp1 = BitConverter.ToUInt16(data, offset);
                if ((tmp1 != 0xFFFF) && ((devinfo.boardInfo.pin_amplifier != null && i < devinfo.boardInfo.pin_amplifier.Length)) && (tmp1 != devinfo.boardInfo.pin_amplifier[i].IDtype))
                {
                    return ErrorUpdateFW.AMPLITYPE;
                }

                offset += 2;
            }

            // As with the DAC, an amplifier index or channel byte counts only for local pins with
            // a positive IDtype, and each entry moves the cursor one byte.
            for (int i = 0; i < num_out; i++)
            {
                if ((devinfo.boardInfo.pin_amplifier != null && i < devinfo.boardInfo.pin_amplifier.Length) && devinfo.boardInfo.pin_amplifier[i].IDtype > 0)
                {
                    byte tmp1 = data[offset];
                    if ((tmp1 != 0xFF) && (tmp1 != devinfo.boardInfo.pin_amplifier[i].idx))
                    {
                        return ErrorUpdateFW.AMPLIIDX;
                    }
                }
                offset++;
            }

            for (int i = 0; i < num_out; i++)
            {
                if ((devinfo.boardInfo.pin_amplifier != null && i < devinfo.boardInfo.pin_amplifier.Length) && devinfo.boardInfo.pin_amplifier[i].IDtype > 0)
                {
                    byte tmp1 = data[offset];
                    if ((tmp1 != 0xFF) && (tmp1 != devinfo.boardInfo.pin_amplifier[i].ch))
                    {
                        return ErrorUpdateFW.AMPLICH;
                    }
                }
                offset++;
            }

            // Aux tables exist from AMPLI_PINAUX on. Headers below NUMCHSW_MAX_OPT reserve 16
            // entries per aux table instead of using the aux counts. Aux AD and aux in each have a
            // type array and a channel array but no index array.
            if (swrev >= RevChange.AMPLI_PINAUX)
            {
                num_ch = aux_ad;
                if (swrev < RevChange.NUMCHSW_MAX_OPT)
                    num_ch = 16;
                for (int i = 0; i < num_ch; i++)
                {
                    ushort tmp1 = BitConverter.ToUInt16(data, offset);
                    if ((tmp1 != 0xFFFF) && ((devinfo.boardInfo.pin_aux_ad != null && i < devinfo.boardInfo.pin_aux_ad.Length)) && (tmp1 != devinfo.boardInfo.pin_aux_ad[i].IDtype))
                    {
                        return ErrorUpdateFW.AUXADTYPE;
                    }

                    offset += 2;
                }

                // The aux AD channel bytes are checked only where the local aux AD pin has a
                // positive IDtype.
                for (int i = 0; i < num_ch; i++)
                {
                    if ((devinfo.boardInfo.pin_aux_ad != null && i < devinfo.boardInfo.pin_aux_ad.Length) && devinfo.boardInfo.pin_aux_ad[i].IDtype > 0)
                    {
                        byte tmp1 = data[offset];
                        if ((tmp1 != 0xFF) && (tmp1 != devinfo.boardInfo.pin_aux_ad[i].ch))
                        {
                            return ErrorUpdateFW.AUXADCH;
                        }
                    }
                    offset++;
                }

                // The aux in tables repeat the aux AD layout, with the size taken from aux_in, or
                // 16 on older revisions.
                num_ch = aux_in;
                if (swrev < RevChange.NUMCHSW_MAX_OPT)
                    num_ch = 16;

                for (int i = 0; i < num_ch; i++)
                {
                    ushort tmp1 = BitConverter.ToUInt16(data, offset);
                    if ((tmp1 != 0xFFFF) && ((devinfo.boardInfo.pin_aux_in != null && i < devinfo.boardInfo.pin_aux_in.Length)) && (tmp1 != devinfo.boardInfo.pin_aux_in[i].IDtype))
                    {
                        return ErrorUpdateFW.AUXINTYPE;
                    }

                    offset += 2;
                }

                for (int i = 0; i < num_ch; i++)
                {
                    if ((devinfo.boardInfo.pin_aux_in != null && i < devinfo.boardInfo.pin_aux_in.Length) && devinfo.boardInfo.pin_aux_in[i].IDtype > 0)
                    {
                        byte tmp1 = data[offset];
                        if ((tmp1 != 0xFF) && (tmp1 != devinfo.boardInfo.pin_aux_in[i].ch))
                        {
                            return ErrorUpdateFW.AUXINCH;
                        }
                    }
                    offset++;
                }

                // The aux out types use the same rules, with the size taken from aux_out, or 16 on
                // older revisions.
                num_ch = aux_out;
                if (swrev < RevChange.NUMCHSW_MAX_OPT)
                    num_ch = 16;
                for (int i = 0; i < num_ch; i++)
                {
                    ushort tmp1 = BitConverter.ToUInt16(data, offset);
                    if ((tmp1 != 0xFFFF) && ((devinfo.boardInfo.pin_aux_out != null && i < devinfo.boardInfo.pin_aux_out.Length)) && (tmp1 != devinfo.boardInfo.pin_aux_out[i].IDtype))
                    {
                        return ErrorUpdateFW.AUXOUTTYPE;
                    }

                    offset += 2;
                }

                // Aux output channels are four bytes each, with 0xFFFFFFFF as the wildcard, unlike
                // the one-byte channels of the other tables. The cursor moves four bytes per entry
                // even when the local pin is skipped.
                for (int i = 0; i < num_ch; i++)
                {
                    if ((devinfo.boardInfo.pin_aux_out != null && i < devinfo.boardInfo.pin_aux_out.Length) && devinfo.boardInfo.pin_aux_out[i].IDtype > 0)
                    {
                        uint tmp1 = BitConverter.ToUInt32(data, offset);
                        if ((tmp1 != 0xFFFFFFFF) && (tmp1 != devinfo.boardInfo.pin_aux_out[i].ch))
                        {
                            return ErrorUpdateFW.AUXOUTCH;
                        }
                    }
                    offset += 4;
                }
            }

            // From GPIO_CONFIG on, 32 GPIO bytes follow. Each is compared with the matching
            // pin_gpio entry cast to byte, and 0xFF skips that pin.
            if (swrev >= RevChange.GPIO_CONFIG)
            {
                for (int i = 0; i < 32; i++)
                {
                    if ((0xFF != data[offset])
                        && data[offset] != (byte)devinfo.boardInfo.pin_gpio[i])
                        return ErrorUpdateFW.GPIOTYPE;
                    
                    offset++;
                }
            }

            // Every field present for this revision either matched or was a wildcard. Any bytes
            // after the last field read are not examined.
            return ErrorUpdateFW.SUCCESS;
        }

        #region Set config
        /// <summary>
        /// Copies new_info into devinfo.boardInfo field by field, treating marker values as unset:
        /// 255 for one-byte fields, ulong.MaxValue for SN, -1 for counts and pin values, and
        /// string.Empty for model_name. Fields at their marker keep the board's current value.
        /// Returns true when at least one field, pin value or licence change was applied.
        /// </summary>
        public bool CreateNewBoardInfo(int maxch, BoardInfo new_info, ushort[] new_licarray)
        {
            int tmp;

            // Every block that copies a value sets result. One applied field is enough for the
            // method to report a change.
            bool result = false;

            // The one-byte fields each use 255 as their unset marker, the same value VerifyHeader
            // treats as a wildcard.
            if (new_info.CoreVer != 255)
            {
                devinfo.boardInfo.CoreVer = new_info.CoreVer;
                result = true;
            }

            if (new_info.BoardVer != 255)
            {
                devinfo.boardInfo.BoardVer = new_info.BoardVer;
                result = true;
            }

            if (new_info.BoardFamily != 255)
            {
                devinfo.boardInfo.BoardFamily = new_info.BoardFamily;
                result = true;
            }

            if (new_info.DSPModel != 255)
            {
                devinfo.boardInfo.DSPModel = new_info.DSPModel;
                result = true;
            }

            if (new_info.MCUModel != 255)
            {
                devinfo.boardInfo.MCUModel = new_info.MCUModel;
                result = true;
            }

            if (new_info.FlashModel != 255)
            {
                devinfo.boardInfo.FlashModel = new_info.FlashModel;
                result = true;
            }

            if (new_info.clock != 255)
            {
                devinfo.boardInfo.clock = new_info.clock;
                result = true;
            }

            if (new_info.BTModel != 255)
            {
                devinfo.boardInfo.BTModel = new_info.BTModel;
                result = true;
            }


            // SN uses ulong.MaxValue as its unset marker. A zero serial is copied like any other
            // value.
            if (new_info.SN != ulong.MaxValue)
            {
                devinfo.boardInfo.SN = new_info.SN;
                result = true;
            }

            // Count and id fields go through tmp as an int, with -1 as the unset marker.
            tmp = new_info.manufacturer_id;
            if (tmp != -1)
            {
                devinfo.boardInfo.manufacturer_id = new_info.manufacturer_id;
                result = true;
            }

            // An empty model name means unset. Any other string replaces the current one.
            if (new_info.model_name != string.Empty)
            {
                devinfo.boardInfo.model_name = new_info.model_name;
                result = true;
            }

            // When the input count changes, pin_adc and pin_premic are replaced by new arrays of
            // default LibraryElemInfo at the new length, which drops all earlier per-pin values.
            // The per-pin merge further down then fills them from new_info, so the resize has to
            // run first. Example: going from 4 to 8 inputs gives eight default entries in each
            // array. If the count is unchanged, the existing arrays are kept.
            tmp = new_info.num_HW_in;
            if (tmp != -1)
            {
                if ((devinfo.boardInfo.num_HW_in != new_info.num_HW_in))
                {
                    devinfo.boardInfo.num_HW_in = new_info.num_HW_in;
                    devinfo.boardInfo.pin_adc = new LibraryElemInfo[devinfo.boardInfo.num_HW_in];
                    devinfo.boardInfo.pin_premic = new LibraryElemInfo[devinfo.boardInfo.num_HW_in];
                    for (int i = 0; i < devinfo.boardInfo.num_HW_in; i++)
                    {
                        devinfo.boardInfo.pin_adc[i] = new LibraryElemInfo();
                        devinfo.boardInfo.pin_premic[i] = new LibraryElemInfo();
                    }
                }

                result = true;
            }

            tmp = new_info.num_HW_out;
            // Output arrays are also rebuilt when pin_amplifier or pin_dac is null. A board that
            // never had them therefore gets num_HW_out entries even if the count is unchanged.
            if (tmp != -1)
            {
                if (devinfo.boardInfo.num_HW_out != new_info.num_HW_out || devinfo.boardInfo.pin_amplifier == null || devinfo.boardInfo.pin_dac == null)
                {
                    devinfo.boardInfo.num_HW_out = new_info.num_HW_out;
                    devinfo.boardInfo.pin_amplifier = new LibraryElemInfo[devinfo.boardInfo.num_HW_out];
                    devinfo.boardInfo.pin_dac = new LibraryElemInfo[devinfo.boardInfo.num_HW_out];
                    for (int i = 0; i < devinfo.boardInfo.num_HW_out; i++)
                    {
                        devinfo.boardInfo.pin_amplifier[i] = new LibraryElemInfo();
                        devinfo.boardInfo.pin_dac[i] = new LibraryElemInfo();
                    }
                }

                result = true;
            }

            // The fix revision is copied unless it equals the -1 marker.
            tmp = new_info.HWFix_Revision;
            if (tmp != -1)
            {
                devinfo.boardInfo.HWFix_Revision = new_info.HWFix_Revision;
                result = true;
            }

            // Aux arrays follow the output rule: they are rebuilt with default PinAuxInfo entries
            // when the count changes or the array is null. Earlier aux pin values are lost on a
            // rebuild.
            tmp = new_info.num_aux_ad;
            if (tmp != -1)
            {
                if (devinfo.boardInfo.num_aux_ad != new_info.num_aux_ad || devinfo.boardInfo.pin_aux_ad == null)
                {
                    devinfo.boardInfo.num_aux_ad = new_info.num_aux_ad;

                    devinfo.boardInfo.pin_aux_ad = new PinAuxInfo[devinfo.boardInfo.num_aux_ad];
                    for (int i = 0; i < devinfo.boardInfo.num_aux_ad; i++)
                    {
                        devinfo.boardInfo.pin_aux_ad[i] = new PinAuxInfo();
                    }
                }

                result = true;
            }

            tmp = new_info.num_aux_in;
            if (tmp != -1)
            {
                if (devinfo.boardInfo.num_aux_in != new_info.num_aux_in || devinfo.boardInfo.pin_aux_in == null)
                {
                    devinfo.boardInfo.num_aux_in = new_info.num_aux_in;
                    devinfo.boardInfo.pin_aux_in = new PinAuxInfo[devinfo.boardInfo.num_aux_in];
                    for (int i = 0; i < devinfo.boardInfo.num_aux_in; i++)
                    {
                        devinfo.boardInfo.pin_aux_in[i] = new PinAuxInfo();
                    }
                }

                result = true;
            }

            tmp = new_info.num_aux_out;
            if (tmp != -1)
            {
                if (devinfo.boardInfo.num_aux_out != new_info.num_aux_out || devinfo.boardInfo.pin_aux_out == null)
                {
                    devinfo.boardInfo.num_aux_out = new_info.num_aux_out;
                    devinfo.boardInfo.pin_aux_out = new PinAuxInfo[devinfo.boardInfo.num_aux_out];
                    for (int i = 0; i < devinfo.boardInfo.num_aux_out; i++)
                    {
                        devinfo.boardInfo.pin_aux_out[i] = new PinAuxInfo();
                    }
                }

                result = true;
            }

            // Each communication flag is copied when Bool2Int gives 0 or 1 for the new value,
            // matching the 0/1 range that VerifyHeader compares.
            tmp = Utility.Bool2Int(new_info.comm_interface.bRS232);
            if (tmp == 0 || tmp == 1)
            {
                devinfo.boardInfo.comm_interface.bRS232 = new_info.comm_interface.bRS232;
                result = true;
            }

            tmp = Utility.Bool2Int(new_info.comm_interface.bRS485);
            if (tmp == 0 || tmp == 1)
            {
                devinfo.boardInfo.comm_interface.bRS485 = new_info.comm_interface.bRS485;
                result = true;
            }

            tmp = Utility.Bool2Int(new_info.comm_interface.bUSB);
            if (tmp == 0 || tmp == 1)
            {
                devinfo.boardInfo.comm_interface.bUSB = new_info.comm_interface.bUSB;
                result = true;
            }

            tmp = Utility.Bool2Int(new_info.comm_interface.bEthernet);
            if (tmp == 0 || tmp == 1)
            {
                devinfo.boardInfo.comm_interface.bEthernet = new_info.comm_interface.bEthernet;
                result = true;
            }

            tmp = Utility.Bool2Int(new_info.comm_interface.bBluetooth);
            if (tmp == 0 || tmp == 1)
            {
                devinfo.boardInfo.comm_interface.bBluetooth = new_info.comm_interface.bBluetooth;
                result = true;
            }

            // Per-pin values are merged only when both sides have the array, and only up to the
            // shorter length. Extra entries in new_info are ignored, and local pins past its end
            // stay unchanged. IDtype, idx and ch are each copied in their own pass, so a pin can
            // take a new type while keeping its index.
            if (new_info.pin_adc != null && devinfo.boardInfo.pin_adc != null)
            {
                for (int i = 0; i < new_info.pin_adc.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_adc.Length)
                    {
                        tmp = 0;
                        tmp = new_info.pin_adc[i].IDtype;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_adc[i].IDtype = new_info.pin_adc[i].IDtype;
                            result = true;
                        }
                    }
                }

                for (int i = 0; i < new_info.pin_adc.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_adc.Length)
                    {
                        tmp = new_info.pin_adc[i].idx;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_adc[i].idx = new_info.pin_adc[i].idx;
                            result = true;
                        }
                    }
                }

                for (int i = 0; i < new_info.pin_adc.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_adc.Length)
                    {
                        tmp = new_info.pin_adc[i].ch;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_adc[i].ch = new_info.pin_adc[i].ch;
                            result = true;
                        }
                    }
                }
            }

            // Pre-mic pins use the same three-pass merge as the ADC pins, into the arrays that may
            // have just been rebuilt from num_HW_in.
            if (new_info.pin_premic != null && devinfo.boardInfo.pin_premic != null)
            {
                for (int i = 0; i < new_info.pin_premic.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_premic.Length)
                    {
                        tmp = new_info.pin_premic[i].IDtype;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_premic[i].IDtype = new_info.pin_premic[i].IDtype;
                            result = true;
                        }
                    }
                }

                for (int i = 0; i < new_info.pin_premic.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_premic.Length)
                    {
                        tmp = new_info.pin_premic[i].idx;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_premic[i].idx = new_info.pin_premic[i].idx;
                            result = true;
                        }
                    }
                }

                for (int i = 0; i < new_info.pin_premic.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_premic.Length)
                    {
                        tmp = new_info.pin_premic[i].ch;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_premic[i].ch = new_info.pin_premic[i].ch;
                            result = true;
                        }
                    }
                }
            }

            // DAC pins are merged in the same three passes, bounded by the pin_dac length set in
            // the output-count block.
            if (new_info.pin_dac != null && devinfo.boardInfo.pin_dac != null)
            {
                for (int i = 0; i < new_info.pin_dac.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_dac.Length)
                    {
                        tmp = new_info.pin_dac[i].IDtype;

                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_dac[i].IDtype = new_info.pin_dac[i].IDtype;
                            result = true;
                        }
                    }
                }

                for (int i = 0; i < new_info.pin_dac.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_dac.Length)
                    {
                        tmp = new_info.pin_dac[i].idx;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_dac[i].idx = new_info.pin_dac[i].idx;
                            result = true;
                        }
                    }
                }

                for (int i = 0; i < new_info.pin_dac.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_dac.Length)
                    {
                        tmp = new_info.pin_dac[i].ch;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_dac[i].ch = new_info.pin_dac[i].ch;
                            result = true;
                        }
                    }
                }
            }

            // Amplifier pins use the same three-pass merge. Their array length also comes from
            // num_HW_out.
            if (new_info.pin_amplifier != null && devinfo.boardInfo.pin_amplifier != null)
            {
                for (int i = 0; i < new_info.pin_amplifier.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_amplifier.Length)
                    {
                        tmp = new_info.pin_amplifier[i].IDtype;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_amplifier[i].IDtype = new_info.pin_amplifier[i].IDtype;
                            result = true;
                        }
                    }
                }

                for (int i = 0; i < new_info.pin_amplifier.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_amplifier.Length)
                    {
                        tmp = new_info.pin_amplifier[i].idx;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_amplifier[i].idx = new_info.pin_amplifier[i].idx;
                            result = true;
                        }
                    }
                }

                for (int i = 0; i < new_info.pin_amplifier.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_amplifier.Length)
                    {
                        tmp = new_info.pin_amplifier[i].ch;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_amplifier[i].ch = new_info.pin_amplifier[i].ch;
                            result = true;
                        }
                    }
                }
            }

            // Aux AD pins have only IDtype and ch, so two passes are enough. The same holds for
            // aux in and aux out below.
            if (new_info.pin_aux_ad != null && devinfo.boardInfo.pin_aux_ad != null)
            {
                for (int i = 0; i < new_info.pin_aux_ad.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_aux_ad.Length)
                    {
                        tmp = new_info.pin_aux_ad[i].IDtype;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_aux_ad[i].IDtype = new_info.pin_aux_ad[i].IDtype;
                            result = true;
                        }
                    }
                }

                for (int i = 0; i < new_info.pin_aux_ad.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_aux_ad.Length)
                    {
                        tmp = new_info.pin_aux_ad[i].ch;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_aux_ad[i].ch = new_info.pin_aux_ad[i].ch;
                            result = true;
                        }
                    }
                }
            }
            if (new_info.pin_aux_in != null && devinfo.boardInfo.pin_aux_in != null)
            {
                for (int i = 0; i < new_info.pin_aux_in.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_aux_in.Length)
                    {
                        tmp = new_info.pin_aux_in[i].IDtype;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_aux_in[i].IDtype = new_info.pin_aux_in[i].IDtype;
                            result = true;
                        }
                    }
                }

                for (int i = 0; i < new_info.pin_aux_in.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_aux_in.Length)
                    {
                        tmp = new_info.pin_aux_in[i].ch;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_aux_in[i].ch = new_info.pin_aux_in[i].ch;
                            result = true;
                        }
                    }
                }
            }

            if (new_info.pin_aux_out != null && devinfo.boardInfo.pin_aux_out != null)
            {
                for (int i = 0; i < new_info.pin_aux_out.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_aux_out.Length)
                    {
                        tmp = new_info.pin_aux_out[i].IDtype;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_aux_out[i].IDtype = new_info.pin_aux_out[i].IDtype;
                            result = true;
                        }
                    }
                }

                for (int i = 0; i < new_info.pin_aux_out.Length; i++)
                {
                    if (i < devinfo.boardInfo.pin_aux_out.Length)
                    {
                        tmp = new_info.pin_aux_out[i].ch;
                        if (tmp != -1)
                        {
                            devinfo.boardInfo.pin_aux_out[i].ch = new_info.pin_aux_out[i].ch;
                            result = true;
                        }
                    }
                }
            }

            // new_licarray holds 13 words of eight 2-bit fields each, 104 fields in all, and must
            // have at least 13 entries. A field of 0 or 1 is a set value and marks the licence as
            // changed; 2 or 3 means unset.
            ulong[] test = new ulong[13];
            bool lic_changed = false;
            for (int i = 0; i < 13; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Field j of word i sits at bits 2j and 2j+1. Example: the word 0xFFFD has low
                    // field 1, so lic_changed becomes true.
                    byte lic_2bit = (byte)((new_licarray[i] >> 2 * j) & 0x3);
                    if (lic_2bit < 2)
                    {
                        lic_changed = true;
                    }
                }
            }
            // On a change, 13 entries from test are copied into devinfo.lic_array, which must hold
            // at least 13 elements, and the call counts as a change.
            if (lic_changed)
            {
                Array.Copy(test, devinfo.lic_array, 13);
                result = true;
            }

            return result;
        }

        #endregion
    }
}
