/*
 * Builds the request for an output pin's amplifier configuration. The reply length grows in steps
 * with the firmware revision (5, 9, 161, then the default), and only firmware from HLMSG on gets
 * the message-ID layout.
 */
using System;
using System.Text;
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public partial class MsgFactory
    {
        //
        // Output
        //




        public static ErrorLog Create_GetPinAmpliConfig(uint rev, int idMsg, int iCh, int ch, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_rev)
        {
            len_send = LenSend.PINOUT_GET_AMPLICONFIG;
            len_rcvd = LenRcvd.PINOUT_ACK_AMPLICONFIG;
            msg_rev = PayloadVerMan.wMsgID;
            // The branches must stay in revision order, because the first threshold the revision
            // falls below decides the expected reply.
            if (rev < CommonDef.GetFWRevChange(RevChange.AMPLAVAILABLELIST))
            {
                len_send = 2;
                len_rcvd = 5;
                msg_rev = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.NEW_AMPLIMANAGER))
            {
                len_send = 2;
                len_rcvd = 9;
                msg_rev = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 2;
                len_rcvd = 161;
                msg_rev = PayloadVerMan.Standard;
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.PINOUT_GET_AMPLICONFIG;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                // The old layout keeps only the low four bits of iCh, so channel 17 becomes 1. The
                // new layout sends ch as a 16-bit value at bytes 7-8.
                send_data[1] = (byte)(iCh & 0x0f);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((Int16)ch), 0, send_data, 7, 2);
            }

            return ErrorLog.SUCCESS;
        }

    }
}
