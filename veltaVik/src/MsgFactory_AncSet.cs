/*
 * Builds the request frames for ANC path identification, ANC adaptive-filter reads and
 * output-module data reads. Each method first picks the request length, the expected reply length
 * and the payload format from the firmware revision. It then allocates a zero-filled buffer of
 * len_send bytes, puts the opcode at byte 0 and writes the fields. Older revisions pack the level
 * and channel indices into nibbles; newer ones put a 4-byte message ID at offset 2 and give each
 * field its own byte.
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
        // Input/Output
        //


        public static ErrorLog Create_GetANCIdentPath(uint rev, int idMsg, int lv, int idxMic, int idxSpk, bool bWFilter, int iPkg, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.IDENT_GET_ANCPATH;
            len_rcvd = LenRcvd.IDENT_ACK_ANCPATH;
            // Firmware older than the ANC protocol update takes a fixed 3-byte request and sends a
            // 4102-byte reply without a message ID. The same revision test is repeated below to
            // choose the byte layout, so the two tests must stay identical.
            if (rev < CommonDef.GetFWRevChange(RevChange.FWANC_UPDATEPROTOCOL))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 3;
                len_rcvd = 4102;
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.IDENT_GET_ANCPATH;
            if (rev < CommonDef.GetFWRevChange(RevChange.FWANC_UPDATEPROTOCOL))
            {
                // The level goes in bits 4-6 of byte 1. The mic and speaker indices share byte 2
                // as low and high nibble, so idxMic=3 and idxSpk=1 give 0x13; indices above 15
                // lose their upper bits.
                send_data[1] = (byte)((lv & 0x07) << 4);
                send_data[2] = (byte)((idxMic & 0x0f) + ((idxSpk & 0x0f) << 4));
            }
            else
            {
                // idMsg fills bytes 2-5 in the machine's byte order; byte 1 and byte 10 stay zero
                // from the allocation.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                send_data[7] = (byte)idxMic;
                send_data[8] = (byte)idxSpk;
                send_data[9] = (byte)lv;
                // Bit 7 holds the filter flag and bits 0-4 hold the package index, so
                // bWFilter=true with iPkg=3 gives 0x83. Adding with += is safe because the two
                // masks never overlap.
                send_data[11] = (byte)(bWFilter == true ? 0x80 : 0x00);
                send_data[11] += (byte)(iPkg & 0x1f);
            }

            return ErrorLog.SUCCESS;
        }

        /// <summary>
        /// This request is always 3 bytes and expects a 2050-byte reply, whatever the revision.
        /// Unlike the method above, the level goes into byte 1 unshifted.
        /// </summary>
        public static ErrorLog Create_GetANCAdaptFilter_deprecated(int lv, int idxMic, int idxSpk, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = 3;
            len_rcvd = 2050;

            send_data = new byte[len_send];

            send_data[0] = 0x9f;
            send_data[1] = (byte)lv;
            send_data[2] = (byte)((idxMic & 0x0f) + ((idxSpk & 0x0f) << 4));

            return ErrorLog.SUCCESS;
        }


        public static ErrorLog Create_GetOutModuleDataFromDSP(uint rev, int idMsg, int lv, int ch, int iCh, FWType fw_type, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            len_send = LenSend.OUTMOD_GET_DATA;
            len_rcvd = LenRcvd.OUTMOD_ACK_DATA;
            msg_ver = PayloadVerMan.wMsgID;
            // The revision thresholds are checked from oldest to newest, so the first one the
            // revision falls below sets the legacy reply length (948, 952, 961, 1105 or 1181).
            // Revisions at or past HLMSG keep the defaults and the message-ID format.
            if (rev < CommonDef.GetFWRevChange(RevChange.ATTACKTIME))
            {
                len_send = 2;
                len_rcvd = 948;
                msg_ver = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.PROTnRIPPLE))
            {
                len_send = 2;
                len_rcvd = 952;
                msg_ver = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.EQDYN))
            {
                len_send = 2;
                len_rcvd = 961;
                msg_ver = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.ZONEDATA_onMODULE))
            {
                len_send = 2;
                len_rcvd = 1105;
                msg_ver = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 2;
                len_rcvd = 1181;
                msg_ver = PayloadVerMan.Standard;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.OUTMOD_GET_DATA;
            // A pre-HLMSG request is 2 bytes: lv=1 and iCh=10 give 0x1A in byte 1. This layout
            // uses iCh, while the newer layout uses ch, and fw_type is read by neither.
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                send_data[1] = (byte)(((lv & 0x07) << 4) + (iCh & 0x0f));
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((Int16)ch), 0, send_data, 7, 2);
                send_data[9] = (byte)lv;
            }

            return ErrorLog.SUCCESS;
        }

    }
}
