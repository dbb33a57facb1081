/*
 * Builds the requests that read FIR filters, custom FIR data, EQ parameters and live memory from
 * input and output modules. dir selects input (0) or output, and the level is masked to three bits
 * in the older packed layouts. The revision decides the frame length and where the fields sit. The
 * EQ request also maps the application tab to three request flags before encoding them.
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
        // Input/Output Module
        //


        public static ErrorLog Create_GetFIRFIlterCustom(uint rev, int dir, int lv, int iCh, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.IOMOD_GET_FIRCUSTOM;
            len_rcvd = LenRcvd.IOMOD_ACK_FIRCUSTOM;
            // Before HWPRESET the request is 2 bytes, with channel and level packed in byte 1 and
            // no direction bit.
            if (rev < CommonDef.GetFWRevChange(RevChange.HWPRESET))
            {
                len_send = 2;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.IOMOD_GET_FIRCUSTOM;
            if (rev < CommonDef.GetFWRevChange(RevChange.HWPRESET))
            {
                send_data[1] = (byte)((iCh & 0x0f) + ((lv & 0x07) << 4));
            }
            else
            {
                send_data[1] = (byte)iCh;
                // From HWPRESET on, the channel gets a whole byte and byte 2 carries the level in
                // bits 4-6 and the direction in bit 7. For example, dir=0 with lv=2 gives 0xA0.
                send_data[2] = (byte)((lv & 0x07) << 4);
                send_data[2] += (byte)(dir == 0 ? 0x80 : 0x00);
            }

            return ErrorLog.SUCCESS;
        }


        public static ErrorLog Create_GetFIRFIlterCustom_HL(uint rev, int idMsg, bool bPerceptBlock, int dir, int lv, int iCh, int iPg, int iPkg, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.IOMOD_GET_FIRCUSTOM_HL;
            len_rcvd = LenRcvd.IOMOD_ACK_FIRCUSTOM_HL;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.IOMOD_GET_FIRCUSTOM;
            // This high-level variant always uses the message-ID layout, with the page at byte 6,
            // the channel at byte 7 and the level at byte 8.
            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            send_data[6] = (byte)iPg;
            send_data[7] = (byte)iCh;
            send_data[8] = (byte)lv;
            // Byte 11 packs the package index (bits 0-4), an option flag set on GETFIRCUSTOM_OPT
            // firmware (bit 6) and the direction (bit 7). With iPkg=2, dir=0 and newer firmware
            // the result is 0xC2.
            send_data[11] = (byte)(iPkg & 0x1f);
            send_data[11] += (byte)(dir == 0 ? 0x80 : 0x00);
            if (rev >= CommonDef.GetFWRevChange(RevChange.GETFIRCUSTOM_OPT))
            {
                send_data[11] += (byte)0x40;
            }
            if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR))
            {
                send_data[12] += (byte)(bPerceptBlock == true ? 0x80 : 0x00);
            }

            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_GetFIRFilter(uint rev, int dir, int lv, int iCh, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.IOMOD_GET_FIRFILTER;
            len_rcvd = LenRcvd.IOMOD_ACK_FIRFILTER;
            // Only the expected reply length depends on the revision; the 33-byte reply belongs to
            // firmware before FIR_UPDATING.
            if (rev < CommonDef.GetFWRevChange(RevChange.FIR_UPDATING))
            {
                len_rcvd = 33;
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.IOMOD_GET_FIRFILTER;
            send_data[1] = (byte)iCh;
            send_data[2] = (byte)((lv & 0x07) << 4);
            send_data[2] += (byte)(dir == 0 ? 0x80 : 0x00);

            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_GetEQParams(uint rev, int idMsg, ApplicationTab tab, bool bAPpercept, int lv, int iCh, out byte[] send_data, out int len_send, out int len_rcvd, out PayloadVerMan msg_ver)
        {
            len_send = LenSend.IOMOD_GET_EQ;
            len_rcvd = LenRcvd.IOMOD_ACK_EQ;
            msg_ver = PayloadVerMan.wMsgID;
            if (rev < CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR))
            {
                len_send = 9;
                len_rcvd = 493;
                msg_ver = PayloadVerMan.Standard;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.IOMOD_GET_EQ;

            // The flags start as 'EQ request, input scope, no AP'. The second EQ tabs clear
            // reqForEQ, and the output tabs set eqScope to 1.
            int reqForAP = 0;
            int reqForEQ = 1;
            if (tab == ApplicationTab.eqin2 || tab == ApplicationTab.eqout2)
            {
                reqForEQ = 0;
            }
            int eqScope = 0;
            if (tab == ApplicationTab.eqout1 || tab == ApplicationTab.eqout2)
            {
                eqScope = 1;
            }

            // The percept tabs override the flags: reqForAP is 1 when bAPpercept is true and 2
            // otherwise, and scope is forced to 0. perceptin clears the EQ flag and perceptout
            // sets it.
            if (tab == ApplicationTab.perceptin)
            {
                reqForAP = bAPpercept == true ? 0x01 : 0x02;
                reqForEQ = 0;
                eqScope = 0;
            }
            else if (tab == ApplicationTab.perceptout)
            {
                reqForAP = bAPpercept == true ? 0x01 : 0x02;
                reqForEQ = 1;
                eqScope = 0;
            }

            if (rev < CommonDef.GetFWRevChange(RevChange.PERCEPTBLOCKwFIR))
            {
                // The older frame has no AP field, so reqForAP is dropped for revisions before
                // PERCEPTBLOCKwFIR.
                send_data[1] = (byte)iCh;
                send_data[2] = (byte)((lv & 0x07) << 4);
                send_data[2] += (byte)((reqForEQ & 0x01) << 7);
                send_data[2] += (byte)((eqScope & 0x01) << 3);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((Int16)iCh), 0, send_data, 7, 2);
                send_data[9] = (byte)lv;
                // Byte 10 packs scope in bit 3, AP in bits 5-6 and EQ in bit 7. perceptout with
                // bAPpercept=true gives 0x20+0x80=0xA0.
                send_data[10] += (byte)((eqScope & 0x01) << 3);
                send_data[10] += (byte)((reqForAP & 0x03) << 5);
                send_data[10] += (byte)((reqForEQ & 0x01) << 7);
            }

            return ErrorLog.SUCCESS;
        }


        public static ErrorLog Create_GetLiveMemParams(uint rev, FWType fw_type, int lv, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.LIVEMEM_GET_DATA;
            len_rcvd = LenRcvd.LIVEMEM_ACK_DATA;
            // ANC firmware returns a different live-memory reply length; rev is not used by this
            // method.
            if (fw_type == FWType.ANC)
            {
                len_rcvd = LenRcvd.LIVEMEM_ACK_DATA_NANC;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.LIVEMEM_GET_DATA;
            send_data[1] = (byte)(lv & 0x07);

            return ErrorLog.SUCCESS;
        }
    }
}
