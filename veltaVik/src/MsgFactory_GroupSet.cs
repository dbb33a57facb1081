/*
 * Builds the frames that read and write device groups: the group list, group labels, per-band EQ,
 * gain or delay, and the group data dump. Write requests expect either the high-level or the plain
 * acknowledgement length, chosen by the protocol argument. Firmware revision decides whether older
 * and shorter layouts are used and whether extra fields such as ripple or a message ID are
 * present. Every method returns SUCCESS and passes its result back only through the buffer and
 * length outputs.
 */
using System;
using System.Linq;
using System.Text;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public partial class MsgFactory
    {

        //
        // Group
        //


        public static ErrorLog Create_GetGroupList(int lv, int iCh, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.GROUP_GET_DEVLIST;
            len_rcvd = LenRcvd.GROUP_ACK_DEVLIST;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.GROUP_GET_DEVLIST;
            // The level goes in bits 4-6 and the channel in bits 0-3, so lv=3 and iCh=2 give 0x32.
            send_data[1] = (byte)(((lv & 0x07) << 4) + (iCh & 0x0f));

            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_SendGroupList(ProtocolTypeMan protocol, int ch, object[] grouplist, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.GROUP_SET_DEVLIST;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.GROUP_SET_DEVLIST;
            send_data[1] = (byte)(ch & 0x0f);
            // Byte 2+iGr holds each group's ID. Labels start at byte 10 with DSPNAME_MAXLEN bytes
            // reserved per group, so group 1's label begins at 10+DSPNAME_MAXLEN. grouplist must
            // hold at least NUMDEVGROUP_MAX entries when it is not null.
            for (int iGr = 0; iGr < CommonDef.NUMDEVGROUP_MAX; iGr++)
            {
                if (grouplist != null && grouplist[iGr] != null)
                {
                    // An entry that is not a GroupParams makes the 'as' cast return null, and
                    // reading ID from it then throws.
                    send_data[2 + iGr] = (byte)(grouplist[iGr] as GroupParams).ID;

                    char[] labelchs = (grouplist[iGr] as GroupParams).label.ToCharArray();
                    int len = Math.Min(CommonDef.DSPNAME_MAXLEN, labelchs.Length);
                    for (int i = 0; i < len; i++)
                    {
                        // Each char is cut to its low byte, so non-Latin-1 characters are not
                        // kept. A label shorter than the slot leaves zero bytes, and a longer one
                        // is truncated.
                        send_data[10 + (iGr * CommonDef.DSPNAME_MAXLEN) + i] = (byte)labelchs[i];
                    }
                }
                else
                {
                    // 0xff marks an empty group slot; a null list marks every slot empty and
                    // writes no label bytes.
                    send_data[2 + iGr] = 0xff;
                }

            }

            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_SendGroupLabel(ProtocolTypeMan protocol, int idx_group, string label, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.GROUP_SET_LABEL;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.GROUP_SET_LABEL;
            send_data[1] = (byte)idx_group;

            // A null label throws here. The label is copied byte by byte after the index and
            // truncated to DSPNAME_MAXLEN characters.
            char[] labelchs = label.ToCharArray();
            int len = Math.Min(CommonDef.DSPNAME_MAXLEN, labelchs.Length);
            for (int i = 0; i < len; i++)
            {
                send_data[2 + i] = (byte)labelchs[i];
            }

            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_SendGroupEQ(ProtocolTypeMan protocol, uint rev, bool bUDPMsg, int idx, int iBand, PEQFilterParams param, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.GROUP_SET_PEQ;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);
            // Only serial (non-UDP) traffic to pre-PROTnRIPPLE firmware uses the 16-byte frame.
            // UDP traffic to those revisions keeps the default length but gets no ripple field,
            // because that field is written only on newer firmware.
            if (rev < CommonDef.GetFWRevChange(RevChange.PROTnRIPPLE) && !bUDPMsg)
            {
                len_send = 16;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.GROUP_SET_PEQ;
            send_data[1] = (byte)idx;
            send_data[2] = (byte)(iBand & 0x3f);

            // Bit 6 holds the enable flag and bits 0-5 hold the filter type, so an enabled filter
            // of type 5 gives 0x45.
            send_data[3] = (byte)(((param.enable ? 0x01 : 0x00) << 6) + ((int)param.type & 0x3f));

            // Notch and Chebyshev filters send their ripple instead of their gain in this slot.
            // Either value is turned from dB to a linear factor with 10^(dB/20), so -6 dB becomes
            // about 0.501.
            float a = (param.type == EQFilterType.Notch ||
                       param.type == EQFilterType.HighPass_Cheb1_6dB ||
                       param.type == EQFilterType.HighPass_Cheb1_12dB ||
                       param.type == EQFilterType.LowPass_Cheb1_6dB ||
                       param.type == EQFilterType.LowPass_Cheb1_12dB)
                ? (float)Math.Pow(10, param.ripple / 20.0)
                : (float)Math.Pow(10, param.gain / 20.0);
            Array.Copy(BitConverter.GetBytes(a), 0, send_data, 4, 4);

            a = param.Q;
            Array.Copy(BitConverter.GetBytes(a), 0, send_data, 8, 4);

            a = param.freq;
            Array.Copy(BitConverter.GetBytes(a), 0, send_data, 12, 4);

            // Newer firmware also gets the linear ripple at bytes 17-20, for every filter type.
            // Byte 16 stays zero.
            if (rev >= CommonDef.GetFWRevChange(RevChange.PROTnRIPPLE))
            {
                a = (float)Math.Pow(10, param.ripple / 20.0);
                Array.Copy(BitConverter.GetBytes(a), 0, send_data, 17, 4);
            }

            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_SendGroupGainDelay(ProtocolTypeMan protocol, uint rev, bool bUDPMsg, int idx, double val, bool bGain, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.GROUP_SET_GAINDELAY;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK);
            if (rev < CommonDef.GetFWRevChange(RevChange.PROTnRIPPLE) && !bUDPMsg)
            {
                len_send = 7;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.GROUP_SET_GAINDELAY;
            send_data[1] = (byte)idx;
            // Byte 2 says whether the float in bytes 3-6 is a gain (1) or a delay (0). The double
            // is narrowed to a 4-byte float, so the short 7-byte frame ends exactly with it.
            send_data[2] = (byte)(bGain == true ? 0x01 : 0x00);
            Array.Copy(BitConverter.GetBytes((float)val), 0, send_data, 3, 4);

            return ErrorLog.SUCCESS;
        }


        public static ErrorLog Create_GetGroupDataFromDSP(uint rev, int idMsg, int lv, int idx_group, int idx_firstband, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.GROUP_GET_DATA;
            len_rcvd = LenRcvd.GROUP_ACK_DATA;
            // Reply lengths step from 76 to 80 across PROTnRIPPLE and to the default at
            // SOLNEREX_VCB. Only the last of these revision steps switches to the message-ID
            // layout.
            if (rev < CommonDef.GetFWRevChange(RevChange.PROTnRIPPLE))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 3;
                len_rcvd = 76;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 3;
                len_rcvd = 80;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.GROUP_GET_DATA;
            if (rev < CommonDef.GetFWRevChange(RevChange.SOLNEREX_VCB))
            {
                send_data[1] = (byte)idx_group;
                send_data[2] = (byte)(lv & 0x07);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                send_data[7] = (byte)idx_group;
                send_data[8] = (byte)lv;
                // idx_firstband is sent only in the message-ID layout, and the level is stored
                // unmasked there.
                send_data[9] = (byte)idx_firstband;
            }

            return ErrorLog.SUCCESS;
        }
    }
}
