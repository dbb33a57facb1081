/*
 * Builds the request for source settings through the secondary opcode set. Both the sub-opcode and
 * the layout depend on the revision. Firmware before ZONEEQ_SOURCEGAIN gets a different
 * sub-opcode, a 390-byte reply and the standard format; newer firmware gets the message-ID layout.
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
        // Source
        //

        public static ErrorLog Create_GetSourcesSettings(uint rev, int idMsg, int lv, int iPg, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_rev)
        {
            len_send = LenSend.SOURCE_GET_PARAMS;
            len_rcvd = LenRcvd.SOURCE_ACK_PARAMS;
            msg_rev = PayloadVerMan.wMsgID;

            byte opcode = DevOpcode.SOURCE_GET_PARAMS;
            // Before SOURCE_inPRESET the request is only the two opcode bytes. Between that change
            // and ZONEEQ_SOURCEGAIN a level byte follows the opcodes.
            if (rev < CommonDef.GetFWRevChange(RevChange.SOURCE_inPRESET))
            {
                len_send = 2;
                len_rcvd = 390;
                msg_rev = PayloadVerMan.Standard;
                opcode = 0xe3;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.ZONEEQ_SOURCEGAIN))
            {
                len_send = 3;
                len_rcvd = 390;
                msg_rev = PayloadVerMan.Standard;
                opcode = 0xe3;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = opcode;
            // The level is written only for revisions between the two thresholds, matching the
            // 3-byte length set above.
            if (rev < CommonDef.GetFWRevChange(RevChange.ZONEEQ_SOURCEGAIN))
            {
                if (rev >= CommonDef.GetFWRevChange(RevChange.SOURCE_inPRESET))
                {
                    send_data[2] = (byte)(lv & 0x07);
                }
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                // Byte 6 carries the page and byte 9 the unmasked level; bytes 7-8 stay zero.
                send_data[6] = (byte)iPg;
                send_data[9] = (byte)lv;
            }

            return ErrorLog.SUCCESS;
        }

    }
}
