/*
 * Builds outgoing byte frames for device-setting commands: each Create_ method fills len_send,
 * len_rcvd and a fresh send_data buffer, and some report the payload version through msg_ver or
 * msg_rev. Frame length and layout are chosen by comparing the firmware revision rev with
 * CommonDef.GetFWRevChange thresholds, so older firmware gets shorter Standard frames and, for
 * several messages, newer firmware a layout carrying idMsg at offset 2. The reply length is the
 * HighLevel ack when protocol is HighLevel and the plain ack otherwise, except in the power-status
 * query. Buffers come zeroed from new, so bit fields are built with += as if OR'd. Every method
 * shown returns ErrorLog.SUCCESS.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public partial class MsgFactory
    {
        /// <summary>
        /// Amplifier pin settings for one channel. The frame is 6 bytes before AMPLAVAILABLELIST
        /// (opcode, channel, gain), 10 before NEW_AMPLIMANAGER (adds maxvolt) and 21 before HLMSG.
        /// From HLMSG on it takes the LenSend length and the layout with idMsg and a 16-bit
        /// channel.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendPinAmpliConfig(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, int idMsg, bool bOnlyRT, bool bUnderTest, int ch, int iCh, Shared.PinAmpliConfig param, byte mode, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref CommonDefLibrary.PayloadVerMan msg_ver)
        {
            // Stays wMsgID only for the HLMSG layout; the older branch switches it to Standard.
            msg_ver = CommonDefLibrary.PayloadVerMan.wMsgID;

            len_send = LenSend.PINOUT_SET_AMPLICONFIG;
            len_rcvd = (protocol == CommonDefLibrary.ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);
            if (rev < CommonDef.GetFWRevChange(RevChange.AMPLAVAILABLELIST))
            {
                len_send = 6;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.NEW_AMPLIMANAGER))
            {
                len_send = 10;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 21;
            }

            send_data = new Byte[len_send];

            send_data[0] = DevOpcode.PINOUT_SET_AMPLICONFIG;

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                msg_ver = CommonDefLibrary.PayloadVerMan.Standard; // used for differentiate frame send to DSP for PINOUT_OUT_OBJ; latest version will use HL frame version

                // Channel number in the low 4 bits, with flags added on top: 0x80 for bOnlyRT and
                // 0x20 for bUnderTest. For example iCh 3 with both flags gives 0xA3.
                send_data[1] = (Byte)(iCh & 0x0F);

                if (rev >= CommonDef.GetFWRevChange(RevChange.GENERATE_SWEEP))
                {
                    send_data[1] += (Byte)(bOnlyRT ? 0x80 : 0);
                    send_data[1] += (Byte)(bUnderTest ? 0x20 : 0);
                }

                // Gain in dB becomes a linear amplitude 10^(gain/20), stored as a 4-byte float at
                // bytes 2 to 5; -6 gives about 0.501 and 0 gives 1.0.
                Array.Copy(BitConverter.GetBytes((float)(Math.Pow(10, param.gain / 20.0))), 0, send_data, 2, 4);

                if (rev >= CommonDef.GetFWRevChange(RevChange.AMPLAVAILABLELIST))
                {
                    Array.Copy(BitConverter.GetBytes(((float)param.maxvolt)), 0, send_data, 6, 4);  		// maxvolt [float]
                }


                if (rev >= CommonDef.GetFWRevChange(RevChange.NEW_AMPLIMANAGER))
                {
                    // In this layout byte 12 stays zero; bytes 13 to 15 follow only for later
                    // revisions.
                    send_data[10] = mode;  		// mode

                    send_data[11] = (Byte)param.resistance;     // resistance

                }



                if (rev >= CommonDef.GetFWRevChange(RevChange.AMPLIENABLE_osLV))
                {
                    // Byte 13 starts at zero, so each += sets one bit; enable and powermute
                    // together give 0x03.
                    send_data[13] += (Byte)((Convert.ToInt32(param.powerdown) & 1) << 2); //[bit 2] - powerdown state override [0<-> state enabled by preset at SP2 reset - 1 <-> force power down state]
                    send_data[13] += (Byte)((Convert.ToInt32(param.enable) & 1) << 1);		// OUT ENABLE [bit 1] - [0 <-> amplifier disabled  - 1 <-> amplifier enabled by preset at SP2 reset]
                    send_data[13] += (Byte)((Convert.ToInt32(param.powermute) & 1));		// POWER MUTE [bit 0] - [0 <-> power mute mode normal - 1 <-> force power mute to stanby mode]
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.AMPLI_InIMPEDENCE))
                {
                    // Impedance times 10, rounded to nearest for positive values, as a 16-bit
                    // value: 8.0 gives 80 and 4.26 gives 43.1, truncated to 43.
                    Array.Copy(BitConverter.GetBytes((short)(0.5 + (param.impedance * 10))), 0, send_data, 14, 2);
                }
            }
            else
            {
                // HL layout: idMsg at bytes 2 to 5 and the channel as 16 bits at 7 to 8; bytes 6
                // and 9 to 11 stay zero.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((short)ch), 0, send_data, 7, 2);	// channel

                send_data[12] += (Byte)(bOnlyRT ? 0x80 : 0);	// 0x80 -> flag "ONLYINIT" if true
                send_data[12] += (Byte)(bUnderTest ? 0x20 : 0); // 0x20 -> flag "TESTUNDER" if true

                Array.Copy(BitConverter.GetBytes((float)(Math.Pow(10, param.gain / 20.0))), 0, send_data, 14, 4);	// gain (linear) [float]
                Array.Copy(BitConverter.GetBytes((float)(param.maxvolt)), 0, send_data, 18, 4);	// maxvolt [float]

                send_data[22] = mode;  		// mode
                // Adding 1 sets bit 0 of byte 12, as the flags there only use 0x80 and 0x20;
                // bOnlyRT plus a mode other than 0x80 gives 0x81.
                if (rev >= CommonDef.GetFWRevChange(RevChange.AMPLIMODE_newMAN) && mode != 0x80)
                {
                    send_data[12]++;		// biamping flag
                }
                send_data[23] = (Byte)param.resistance;     // resistance

                send_data[24] += (Byte)((Convert.ToInt32(param.powerdown) & 1) << 2); //[bit 2] - powerdown state override [0<-> state enabled by preset at SP2 reset - 1 <-> force power down state]
                send_data[24] += (Byte)((Convert.ToInt32(param.enable) & 1) << 1);		// OUT ENABLE [bit 1] - [0 <-> amplifier disabled  - 1 <-> amplifier enabled by preset at SP2 reset]
                send_data[24] += (Byte)((Convert.ToInt32(param.powermute) & 1));		// POWER MUTE [bit 0] - [0 <-> power mute mode normal - 1 <-> force power mute to stanby mode]

                Array.Copy(BitConverter.GetBytes((short)(0.5 + (param.impedance * 10))), 0, send_data, 25, 2);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Gain is clamped to -96..0 and sent in half-steps offset by 192: 0 gives 192, -96 gives 0
        /// and -10.5 gives 171. The byte cast truncates, so -10.3 gives 171.4 and becomes 171.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendDeviceMasterGain(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, float gain, bool bMute, out Byte[] send_data, out int len_send, out int len_rcvd)
        {

            len_send = LenSend.DEVICE_SET_BOARDGAIN;
            len_rcvd = (protocol == CommonDefLibrary.ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);

            send_data = new Byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_SET_BOARDGAIN;

            if (gain > 0)
            {
                gain = 0;
            }
            if (gain < -96)
            {
                gain = -96;
            }

            send_data[2] = (Byte)((gain) * 2.0 + 192.0);

            if (rev >= CommonDef.GetFWRevChange(RevChange.MASTERMUTE))
            {
                // The mute bit is written only from MASTERMUTE on; for older firmware bMute is
                // dropped and byte 3 stays zero.
                send_data[3] += bMute ? (Byte)1 : (Byte)0;
            }

            return ErrorLog.SUCCESS;
        }

        public static CommonDefLibrary.ErrorLog Create_SendLCDPassword(CommonDefLibrary.ProtocolTypeMan protocol, int pswd, out Byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.SECURITY_SEND_LCDPASSWORD;
            len_rcvd = (protocol == CommonDefLibrary.ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);
            send_data = new Byte[len_send];

            send_data[0] = DevOpcode.SECURITY_SEND_LCDPASSWORD;
            // The password is written as 4 bytes at offsets 1 to 4 in BitConverter byte order.
            Array.Copy(BitConverter.GetBytes(pswd), 0, send_data, 1, 4);

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Older firmware than BLUETOOTHPARAMS gets a 4-byte frame holding only the pincode, cast
        /// to 16 bits.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendBluetothParams(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, Shared.BluetoothInfo param, bool? bVisible, out Byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.SECURITY_SEND_BLUETOOTH;
            len_rcvd = (protocol == CommonDefLibrary.ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);

            if (rev < CommonDef.GetFWRevChange(RevChange.BLUETOOTHPARAMS))
            {
                len_send = 4;
            }

            send_data = new Byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.SECURITY_SEND_BLUETOOTH;

            Array.Copy(BitConverter.GetBytes((short)param.pincode), 0, send_data, 2, 2);

            if (rev >= CommonDef.GetFWRevChange(RevChange.BLUETOOTHPARAMS))
            {
                // Byte 4 bits: 0 enable, 1 auto-visible, 2 visible when bVisible is true, 3 when
                // it is false; null sets neither. Enabled, auto-visible and visible give 0x07.
                send_data[4] = (Byte)(param.bEnable ? 0x01 : 0);
                send_data[4] += (Byte)((Convert.ToInt32(param.bAutoVisible) & 1) << 1);

                if (bVisible == true)
                {
                    send_data[4] += 4;
                }
                else if (bVisible == false)
                {
                    send_data[4] += 8;
                }
            }


            return ErrorLog.SUCCESS;
        }

        public static CommonDefLibrary.ErrorLog Create_SendCurrentLiveMemInfo(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, int lv, Shared.LiveInfo info, out byte[] send_data, out int len_send, out int len_rcvd)
        {

            len_send = LenSend.LIVEMEM_SET_DATA;
            len_rcvd = (protocol == CommonDefLibrary.ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);

            send_data = new Byte[len_send];

            send_data[0] = DevOpcode.LIVEMEM_SET_DATA; // command code
            // lv keeps only its low 3 bits; bModified adds bit 3, so lv 2 with a modified state
            // gives 0x0A.
            send_data[1] = (Byte)(lv & 0x07); // flag byte
            send_data[1] += (Byte)((Convert.ToInt32(info.bModified) & 1) << 3); // [bit 3] flag is true if saved data on static RAM are different from the saved ones on Flash memory
            // The wizard flag (bit 4) is sent only for revisions from WIZARDVALIDFLAG up to, not
            // including, MATRIX_MOD.
            if (rev >= CommonDef.GetFWRevChange(RevChange.WIZARDVALIDFLAG) && rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
            {
                send_data[1] += (Byte)((Convert.ToInt32(info.IsWizardDataValid) & 1) << 4); // [bit 4] flag for wizard data - true if wizard data are valid
            }
            // The preset index is cast to a single byte, so only its low 8 bits are sent.
            send_data[2] = (Byte)info.preset; // current preset index

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// A null param or bRemove marks the source as absent; the name and other fields are then
        /// skipped, so param is not dereferenced. Before ZONEEQ_SOURCEGAIN the frame is 15 bytes
        /// with opcode 226 and Standard payload.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendSourceSettings(uint rev, CommonDefLibrary.ProtocolTypeMan protocol, int idMsg, int ID, Shared.SourceParams param, bool bRemove, out byte[] send_data, out int len_send, out int len_rcvd, ref CommonDefLibrary.PayloadVerMan msg_ver)
        {
            msg_ver = CommonDefLibrary.PayloadVerMan.wMsgID;

            len_send = LenSend.SOURCE_SET_PARAMS;
            len_rcvd = (protocol == CommonDefLibrary.ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);

            byte opcode = CommonDefLibrary.DevOpcode.SOURCE_SET_PARAMS;
            if (rev < CommonDef.GetFWRevChange(RevChange.ZONEEQ_SOURCEGAIN))
            {
                msg_ver = CommonDefLibrary.PayloadVerMan.Standard;

                opcode = 226;
                len_send = 15;
            }

            send_data = new byte[len_send];

            send_data[0] = CommonDefLibrary.DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = opcode;		// command code

            bool exists = true;
            if (param == null || bRemove)
            {
                exists = false;
            }

            if (rev < CommonDef.GetFWRevChange(RevChange.ZONEEQ_SOURCEGAIN))
            {
                //save zone source ID 
                send_data[2] = (byte)((ID & 0x1F) + ((exists ? 1 : 0) << 7));

                if (exists)
                { //send Name
                    char[] sname = param.label.ToCharArray();
                    int N_MAX = Math.Min(CommonDef.DSPNAME_MAXLEN, sname.Length);
                    for (int i = 0; i < N_MAX; i++)
                    {
                        // Each char is cast to a byte, keeping its low 8 bits; names are cut to
                        // DSPNAME_MAXLEN and shorter ones leave zeros after them.
                        send_data[3 + i] = (byte)sname[i];
                    }
                }
            }
            else
            {
                // for (uint32 host)
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);

                // for (uint16 messageid)
                Array.Copy(BitConverter.GetBytes((Int16)ID), 0, send_data, 2 + 5, 2);

                // Byte 13: bit 7 present, bit 6 mute, 32 added (bit 5), icon in the low 4 bits. A
                // muted source with icon 3 gives 0xE3.
                send_data[13] = (byte)((exists ? 1 : 0) << 7);
                if (exists)
                {
                    send_data[13] += (byte)((param.bMute ? 1 : 0) << 6); // mute flag
                    send_data[13] += 32; // optionBitfield.bIsBleed = true; and enabled = false

                    send_data[13] += (byte)(param.type_icon & 0x0F); // get icon

                    // msg
                    char[] sname = param.label.ToCharArray();
                    int N_MAX = Math.Min(CommonDef.DSPNAME_MAXLEN, sname.Length);
                    for (int i = 0; i < N_MAX; i++)
                    {
                        send_data[14 + i] = (Byte)sname[i];
                    }

                    // Source gain is sent in half-steps offset by 96 dB: 0 gives 192 and -6 gives
                    // 180, truncated by the byte cast.
                    send_data[26] = (Byte)(2.0 * (param.gain + 96));
                }
                else
                {
                    // An absent or removed source leaves byte 13 at zero and writes 30 into byte
                    // 12 instead of name and gain.
                    send_data[12] = 30;
                }

            }

            return ErrorLog.SUCCESS;
        }

        public static CommonDefLibrary.ErrorLog Create_SendSourceParam(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, int idMsg, uint zone_id, Shared.ZonePresetParams param, int iPg, out Byte[] send_data, out int len_send, out int len_rcvd, ref CommonDefLibrary.PayloadVerMan msg_ver)
        {
            // Source selection for one zone. Before HLMSG it uses a 65-byte Standard frame
            // covering every source id; from HLMSG one page of NUMCHDSP_MAX_HL sources chosen by
            // iPg.
            msg_ver = CommonDefLibrary.PayloadVerMan.wMsgID; // used for differentiate frame send to DSP for SOURCESELECTIONS_SET; latest version will use HL frame version

            len_send = LenSend.SOURCE_SET_LIVEPARAMS;
            len_rcvd = (protocol == CommonDefLibrary.ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                msg_ver = CommonDefLibrary.PayloadVerMan.Standard;
                len_send = 65;
            }

            send_data = new Byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.SOURCE_SET_LIVEPARAMS;

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                Array.Copy(BitConverter.GetBytes(zone_id), 0, send_data, 2, 4);
                // for (uint1 host)
                send_data[10] = (Byte)((Convert.ToInt32(param.bSrcAutoSel)) & 0x01);

                for (int i = 0; i < 32; i++)
                {
                    // Priority bytes 11 to 42 are preset to 0xff, so a source not in source_list
                    // keeps 0xff.
                    send_data[11 + i] = 0xff;
                }

                foreach (SourceZonePresetParams list in param.source_list)
                {
                    // A source id splits into a host byte (id / NUMCHDSP_MAX) starting at byte 6
                    // and a bit within it (id % NUMCHDSP_MAX); bON sets that bit.
                    int hostid = list.id / CommonDef.NUMCHDSP_MAX;
                    int v = list.id % CommonDef.NUMCHDSP_MAX;
                    send_data[6 + hostid] += (Byte)((Convert.ToInt32(list.bON)) << v);
                    send_data[(11 + list.id)] = (Byte)(list.priority);
                }
            }
            else
            {
                // for (uint32 host)
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);

                // for (uint16 messageid)
                Array.Copy(BitConverter.GetBytes((Int16)(iPg * CommonDef.NUMCHDSP_MAX_HL)), 0, send_data, 10, 2);

                // for (uint32 zoneid)
                Array.Copy(BitConverter.GetBytes(zone_id), 0, send_data, 13, 4);

                // for (uint1 host)
                send_data[21] = (Byte)((Convert.ToInt32(param.bSrcAutoSel)) & 0x01);

                // From byte 22, 64 bytes preset to 0xff hold 16-bit priorities, two bytes per
                // source of the page.
                for (int i = 0; i < 64; i++)
                {
                    send_data[22 + i] = 0xff;
                }

                foreach (SourceZonePresetParams list in param.source_list)
                {
                    // Ids are made relative to the page and those outside it are skipped, so a
                    // longer source list needs one call per iPg. Example: id NUMCHDSP_MAX_HL + 2
                    // on page 1 gives listID 2, with its priority at bytes 26 to 27.
                    int listID = list.id - iPg * CommonDef.NUMCHDSP_MAX_HL;
                    if (listID >= 0 && listID < CommonDef.NUMCHDSP_MAX_HL)
                    {
                        int hostid = listID / CommonDef.NUMCHDSP_MAX;
                        int v = listID % CommonDef.NUMCHDSP_MAX;
                        // The on bits per host start at byte 17 here, ahead of the auto-select
                        // byte 21.
                        send_data[17 + hostid] += (Byte)((Convert.ToInt32(list.bON)) << v);
                        Array.Copy(BitConverter.GetBytes((UInt16)list.priority), 0, send_data, 22 + 2 * listID, 2);
                    }
                }
            }
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Block enables for an output module. The frame is 3 bytes before MIXOVER, 5 before
        /// ZONEDATA_onMODULE and 41 before HLMSG, otherwise LenSend.OUTMOD_SET_ENABLE with the HL
        /// layout.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendOutModuleEnable(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, int idMsg, int iCh, int out_ch, bool[] bypass, bool bSolo, Shared.GenericModuleParam param, int xo_ch, int xo_band, List<int> link_list, List<bool> hidden_list, List<bool> apphidden_list, List<bool> overviewshown_list, out Byte[] send_data, out int len_send, out int len_rcvd, out CommonDefLibrary.PayloadVerMan msg_rev)
        {
            len_send = LenSend.OUTMOD_SET_ENABLE;
            len_rcvd = (protocol == CommonDefLibrary.ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);

            msg_rev = CommonDefLibrary.PayloadVerMan.wMsgID; // used for differentiate frame send to DSP for OUTMOD_SET_ENABLE; latest version will use HL frame version

            if (rev < CommonDef.GetFWRevChange(RevChange.MIXOVER))
            {
                len_send = 3;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.ZONEDATA_onMODULE))
            {
                len_send = 5;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 41;
            }

            // bypass needs at least 9 entries: each true entry means bypassed, so the enable bits
            // are its inverse.
            bool bEQ = !bypass[0];
            bool bPEAK = !bypass[1];
            bool bLOW = !bypass[2];
            bool bHIGH = !bypass[3];
            bool bREL = !bypass[4];
            bool bFIR = !bypass[5];
            bool bINV = !bypass[6];
            bool bTAP = !bypass[7];
            bool bLIM = !bypass[8];

            send_data = new Byte[len_send];
            send_data[0] = DevOpcode.OUTMOD_SET_ENABLE;

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                msg_rev = CommonDefLibrary.PayloadVerMan.Standard; ;

                // Byte 1: channel in the low 4 bits, invert at bit 6, solo at bit 7 only from
                // CHANNELSOLO_ONDSP up to MATRIX_MOD.
                send_data[1] = (Byte)(iCh & 0x0F);
                send_data[1] += (byte)((bINV ? 1 : 0) << 6);
                if (rev >= CommonDef.GetFWRevChange(RevChange.CHANNELSOLO_ONDSP) && rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                {
                    send_data[1] += (Byte)((Convert.ToInt32(bSolo) & 1) << 7); // [bit 7 - MSB] IS_SOLO flag
                }

                // Bit order differs from the bypass index order: EQ 0, PEAK 1, REL 2, HIGH 3, FIR
                // 4, TAP 5, LOW 6, LIM 7. Only EQ and the limiter active gives 0x81.
                send_data[2] = (Byte)((Convert.ToInt32(bEQ)) & 0x01);// GEQ
                send_data[2] += (Byte)((Convert.ToInt32(bPEAK) & 1) << 1);
                send_data[2] += (Byte)((Convert.ToInt32(bREL) & 1) << 2);
                send_data[2] += (Byte)((Convert.ToInt32(bHIGH) & 1) << 3);
                send_data[2] += (Byte)((Convert.ToInt32(bFIR) & 1) << 4);
                send_data[2] += (Byte)((Convert.ToInt32(bTAP) & 1) << 5);
                send_data[2] += (Byte)((Convert.ToInt32(bLOW) & 1) << 6);
                send_data[2] += (Byte)((Convert.ToInt32(bLIM) & 1) << 7); // [bit 7 - MSB] IS_LIMITER flag

                if (rev >= CommonDef.GetFWRevChange(RevChange.MIXOVER))
                {
                    // Byte 3: mute in bit 7, 0x40 always set, crossover channel in the low 6 bits;
                    // muted with xo_ch 5 gives 0xC5. xo_band keeps its low 6 bits.
                    send_data[3] = (Byte)((Convert.ToByte((param.bMute) ? 1 : 0) << 7) + 0x40 + ((Byte)xo_ch & 0x3F));		// crossover select [Byte:3]
                    send_data[4] = (Byte)(xo_band & 0x3F);		// crossover bands
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                {
                    Array.Copy(BitConverter.GetBytes(param.zone_id), 0, send_data, 5, 4);

                    send_data[9] = (Byte)((int)(param.zone_type) & 0x3F);
                    send_data[10] = (Byte)((int)(param.zone_xotype) & 0x0F);
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.LINKBLOCK))
                {
                    // Link numbers are packed two per byte from byte 11, even index in the low
                    // nibble; 16 entries fill 8 bytes. link_list[3] = 5 puts 0x50 into byte 12.
                    int poff = 11;
                    int M_MAX = Math.Min(16, link_list.Count);
                    for (int h = 0; h < M_MAX; h++)
                    {
                        int i1 = h / 2;
                        int i2 = h % 2;
                        send_data[poff + i1] += (Byte)((link_list[h] & 15) << i2 * 4);
                    }

                    if (rev >= CommonDef.GetFWRevChange(RevChange.HIDDENBLOCKS))
                    {
                        // Hidden flags take one bit per block from byte 19, so 16 blocks use 2
                        // bytes; h = 10 sets bit 2 of byte 20.
                        poff = poff + 8;
                        M_MAX = Math.Min(16, hidden_list.Count);
                        for (int h = 0; h < M_MAX; h++)
                        {
                            int i1 = h / 8;
                            int i2 = h % 8;
                            send_data[poff + i1] += (Byte)((hidden_list[h] ? 1 : 0) << i2);
                        }
                    }
                }

            }
            else
            {
                //for (uint32 host)
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);

                // for (uint32 moduleid)
                Array.Copy(BitConverter.GetBytes((short)out_ch), 0, send_data, 2 + 5, 2);

                // HL layout: idMsg at 2 to 5 and out_ch as 16 bits at 7 to 8; byte 13 carries only
                // the invert bit, with no channel nibble or solo bit.
                send_data[13] = (byte)((bINV ? 1 : 0) << 6); 	// invert flag

                send_data[14] = (byte)((Convert.ToInt32(bEQ)) & 0x01);// GEQ
                send_data[14] += (byte)((Convert.ToInt32(bPEAK) & 1) << 1);
                send_data[14] += (byte)((Convert.ToInt32(bREL) & 1) << 2);
                send_data[14] += (byte)((Convert.ToInt32(bHIGH) & 1) << 3);
                send_data[14] += (byte)((Convert.ToInt32(bFIR) & 1) << 4);
                send_data[14] += (byte)((Convert.ToInt32(bTAP) & 1) << 5);
                send_data[14] += (byte)((Convert.ToInt32(bLOW) & 1) << 6);
                send_data[14] += (byte)((Convert.ToInt32(bLIM) & 1) << 7); // [bit 7 - MSB] IS_LIMITER flag

                // Byte 15 holds mute plus 0x40 only; the crossover channel and band move to 16-bit
                // fields at 35 and 37.
                send_data[15] = (Byte)((Convert.ToByte((param.bMute) ? 1 : 0) << 7) + 0x40);		// 0x40 XO FLAG TRUE - md_mute_ch[byte 15]

                // for (uint32 zoneid,(uint8 zonetype[6bit], xotype[2bit])
                Array.Copy(BitConverter.GetBytes(param.zone_id), 0, send_data, 17, 4);

                send_data[21] = (Byte)((int)(param.zone_type) & 0x3F);
                send_data[22] = (Byte)((int)(param.zone_xotype) & 0x0F);

                // Link nibbles use bytes 23 to 30, hidden bits 31 to 32, app-hidden bits 33 to 34
                // when supported, and overview bits 39 to 40.
                int poff = 23;
                int M_MAX = Math.Min(16, link_list.Count);
                for (int h = 0; h < M_MAX; h++)
                {
                    int i1 = h / 2;
                    int i2 = h % 2;
                    send_data[poff + i1] += (Byte)((link_list[h] & 15) << i2 * 4);
                }

                //for (uint16 [16][uint8-1]) 8byte
                poff += 8;
                M_MAX = Math.Min(16, hidden_list.Count);
                for (int h = 0; h < M_MAX; h++)
                {
                    int i1 = h / 8;
                    int i2 = h % 8;
                    send_data[poff + i1] += (Byte)((hidden_list[h] ? 1 : 0) << i2);
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.HIDDENBLOCKS_inApp))
                {
                    poff += 2;
                    M_MAX = Math.Min(16, apphidden_list.Count);
                    for (int h = 0; h < M_MAX; h++)
                    {
                        int i1 = h / 8;
                        int i2 = h % 8;
                        send_data[poff + i1] += (Byte)((apphidden_list[h] ? 1 : 0) << i2);
                    }
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.CTRLinOVERVIEW))
                {
                    // Set as an absolute offset, so the overview bits land at 39 whether or not
                    // the app-hidden block was written.
                    poff = 39;
                    M_MAX = Math.Min(16, overviewshown_list.Count);
                    for (int h = 0; h < M_MAX; h++)
                    {
                        int i1 = h / 8;
                        int i2 = h % 8;
                        send_data[poff + i1] += (Byte)((overviewshown_list[h] ? 1 : 0) << i2);
                    }
                }

                Array.Copy(BitConverter.GetBytes((short)(xo_ch)), 0, send_data, 35, 2);
                Array.Copy(BitConverter.GetBytes((short)xo_band), 0, send_data, 37, 2);

            }


            return ErrorLog.SUCCESS;
        }

        public static CommonDefLibrary.ErrorLog Create_SendSwitchFWMode(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, Shared.FWSwitch fwmode, int idxfw_default, bool bStreamOff, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.MISC_SET_FWMODE;
            len_rcvd = (protocol == CommonDefLibrary.ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);

            send_data = new Byte[len_send];

            send_data[0] = DevOpcode.MISC_SET_FWMODE;

            if (fwmode == Shared.FWSwitch.SetBoot)
            {
                // Slot index uses its low 2 bits in bits 3 to 4, above 0x07 in bits 0 to 2; slot 2
                // gives 0x17.
                send_data[1] = (Byte)(((idxfw_default & 0x03) << 3) + 0x07); // boot on given slot
            }
            else if (fwmode == Shared.FWSwitch.FW_RECOVERY)
            {
                send_data[1] = 0x82;    // boot on flash recovery
            }
            else
            {
                // Any fwmode not matched below leaves mode 0.
                int mode = 0;
                if (fwmode == Shared.FWSwitch.gotoTarget)
                    mode = 0x01;
                if (fwmode == Shared.FWSwitch.FW_STAFF)
                    mode = 0x04;
                if (fwmode == Shared.FWSwitch.FW_WIZARD)
                    mode = 0x05;
                if (fwmode == Shared.FWSwitch.FW_TESTING)
                    mode = 0x02;
                if (fwmode == Shared.FWSwitch.gotoBootloader) // new mode !!!
                    mode = 0x06;
                send_data[1] = (Byte)(mode & 0x07);		// mode: [bit 0 ..2] 0x00 (unknown), 0x01 (software), 0x02 (testing), 0x04 (staff), 0x05 (wizard)

                if (rev >= CommonDef.GetFWRevChange(RevChange.MULTIFW))
                {
                    // A true bStreamOff converts to 1 and lands in bit 5 (0x20), added to the mode
                    // code.
                    send_data[1] += (Byte)(Convert.ToInt32(bStreamOff) << 5); // [bit 5] if flag is true no audio content is streamed to the DSP, only audio playlist is (useful for audio setter)
                }
            }
            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Power-status query: a two-byte opcode prefix and a fixed reply length that does not
        /// depend on the protocol.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_GetDevicePowerStatus(ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {

            len_send = LenSend.DEVICE_GET_DSPREADY;
            len_rcvd = LenRcvd.DEVICE_ACK_DSPREADY;

            send_data = new Byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_GET_DSPREADY;

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Board info at fixed offsets; bytes not written stay zero. The licence is encrypted with
        /// the board SN by LicenceManager.CryptLicence and written at bytes 153 to 160. A zero
        /// licence stays zero, and an encrypted word decrypts to nonzero only with the same SN.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SetDeviceBoardInfo(CommonDefLibrary.ProtocolTypeMan protocol, Shared.BoardInfo info, ulong lic, ref Byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.DEVINFO_SET_BOARDINFO;
            len_rcvd = (protocol == CommonDefLibrary.ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);

            send_data = new Byte[len_send];

            send_data[0] = DevOpcode.DEVINFO_SET_BOARDINFO;
            send_data[1] = info.CoreVer;		// typedef struct / 1 uint8  CoreVer; 
            send_data[2] = info.BoardVer;		// typedef uint8  BoardVer;
            send_data[3] = (byte)info.num_HW_in;		// typedef uint8  num_HW_in;
            send_data[4] = (byte)info.num_HW_out;		// typedef uint8 num_HW_out;
            send_data[5] = info.DSPModel;		// typedef uint8  DSPModel;
            send_data[6] = info.MCUModel;		// typedef uint8  MCUModel;
            send_data[7] = info.FlashModel;		// typedef uint8  FlashModel;
            send_data[8] = info.clock; 		// typedef uint8 clock;
            send_data[161] = info.BTModel;		// typedef uint8  BTModel;
            send_data[162] = info.BoardFamily;	// typedef uint8  BoardFamily;

            // static CommunInterface comm_interface; 	// typedef struct there are flags to enable available interface on the device (USB, ethernet, etc) in send_data[9];
            send_data[9] += (Byte)((Utility.Bool2Int(info.comm_interface.bRS232) & 1));
            // Interface flags: RS232 bit 0, RS485 bit 1, Ethernet bit 2, USB bit 3, Bluetooth bit
            // 4; Ethernet and USB together give 0x0C.
            send_data[9] += (Byte)((Utility.Bool2Int(info.comm_interface.bRS485) & 1) << 1);
            send_data[9] += (Byte)((Utility.Bool2Int(info.comm_interface.bEthernet) & 1) << 2);
            send_data[9] += (Byte)((Utility.Bool2Int(info.comm_interface.bUSB) & 1) << 3);
            send_data[9] += (Byte)((Utility.Bool2Int(info.comm_interface.bBluetooth) & 1) << 4);

            // SN fills bytes 11 to 18 and the manufacturer id 19 to 20; the model name takes at
            // most 20 chars from byte 21, with each char cut to its low 8 bits.
            Array.Copy(BitConverter.GetBytes(info.SN), 0, send_data, 11, 8);  	// 8 uint64 SN;
            Array.Copy(BitConverter.GetBytes(((UInt16)info.manufacturer_id)), 0, send_data, 19, 2);  	// 2 u1nt16 manufacturer_id;

            // 20 uint8 model_name[20];
            char[] sname = info.model_name.ToCharArray();
            int N_MAX = (int)Math.Min(sname.Length, 20);
            for (int i = 0; i < N_MAX; i++)
            {
                send_data[21 + i] = (Byte)(sname[i]);		// device name 
            }

            // static Pin pin_amplifier[MAX_CH_PER_PROCESSOR];
            N_MAX = (int)Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_amplifier.Length);
            for (int i = 0; i < N_MAX; i++)
            {
                // Each pin puts a 16-bit IDtype at 41 + 2i and a byte at 57 + i with ch in the low
                // nibble and idx in the high; ch 3 with idx 1 gives 0x13. ADC pins use 65 and 81,
                // DAC pins 89 and 105.
                Array.Copy(BitConverter.GetBytes((UInt16)info.pin_amplifier[i].IDtype), 0, send_data, 41 + 2 * i, 2);  	// 16 (8 x 2) - uint16 ID;
                send_data[57 + i] = (Byte)(info.pin_amplifier[i].ch & 0x0F);
                send_data[57 + i] += (Byte)((info.pin_amplifier[i].idx & 0x0F) << 4);		// 8 - uint8 ch;
            }

            // static Pin pin_adc[MAX_CH_PER_PROCESSOR];
            N_MAX = (int)Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_adc.Length);
            for (int i = 0; i < N_MAX; i++)
            {
                Array.Copy(BitConverter.GetBytes((UInt16)info.pin_adc[i].IDtype), 0, send_data, 65 + 2 * i, 2);  	// 16 (8 x 2) - uint16 ID;
                send_data[81 + i] = (Byte)(info.pin_adc[i].ch & 0x0F);
                send_data[81 + i] += (Byte)((info.pin_adc[i].idx & 0x0F) << 4);		// 8 - uint8 ch;
            }

            // static Pin pin_dac[MAX_CH_PER_PROCESSOR];
            N_MAX = (int)Math.Min(CommonDef.NUMCHDSP_MAX, info.pin_dac.Length);
            for (int i = 0; i < N_MAX; i++)
            {
                Array.Copy(BitConverter.GetBytes((UInt16)info.pin_dac[i].IDtype), 0, send_data, 89 + 2 * i, 2);  	// 16 (8 x 2) - uint16 ID;
                send_data[105 + i] = (Byte)(info.pin_dac[i].ch & 0x0F);
                send_data[105 + i] += (Byte)((info.pin_dac[i].idx & 0x0F) << 4);		// 8 - uint8 ch;
            }

            // uint64 licence;
            Array.Copy(BitConverter.GetBytes(LicenceManager.CryptLicence(info.SN, lic)), 0, send_data, 153, 8);  	// 8 uint64 licence;

            return ErrorLog.SUCCESS;
        }
    }
}
