/*
 * Builds the request that reads input-module data. It picks the reply length through a cascade of
 * revision thresholds that differs by firmware type. NMA firmware and ANC firmware before its
 * protocol update have their own length tables. All other firmware follows the general table,
 * where revisions from HLMSG on keep the defaults and the message-ID format.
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

        public static ErrorLog Create_GetInModuleDataFromDSP(uint rev, int idMsg, int lv, int ch, int iCh, FWType fw_type, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.INMOD_GET_DATA;
            len_rcvd = LenRcvd.INMOD_ACK_DATA;
            // Revisions before _16CHANNEL take this branch first, whatever fw_type is.
            if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
            {
                len_send = 2;
                len_rcvd = 412;
                msg_ver = PayloadVerMan.Standard;
            }
            else if (fw_type == FWType.NMA)
            {
                len_send = 2;
                len_rcvd = LenRcvd.INMOD_ACK_DATA_NMA;
                msg_ver = PayloadVerMan.Standard;
                if (rev < CommonDef.GetFWRevChange(RevChange.MIXOVER))
                {
                    len_rcvd = 504;
                }
                else if (rev < CommonDef.GetFWRevChange(RevChange.PROTnRIPPLE))
                {
                    len_rcvd = 545;
                }
                else if (rev < CommonDef.GetFWRevChange(RevChange.SOURCESnMORE))
                {
                    len_rcvd = 550;
                }
            }
            else if (fw_type == FWType.ANC && rev < CommonDef.GetFWRevChange(RevChange.FWANC_UPDATEPROTOCOL))
            {
                len_send = 2;
                len_rcvd = LenRcvd.INMOD_ACK_DATA_NANC;
                msg_ver = PayloadVerMan.Standard;
                if (rev < CommonDef.GetFWRevChange(RevChange.MIXOVER))
                {
                    len_rcvd = 461;
                }
                else if (rev < CommonDef.GetFWRevChange(RevChange.PROTnRIPPLE))
                {
                    len_rcvd = 502;
                }
                else if (rev < CommonDef.GetFWRevChange(RevChange.SOURCESnMORE))
                {
                    len_rcvd = 507;
                }
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.MIXOVER))
            {
                len_send = 2;
                len_rcvd = 436;
                msg_ver = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.PROTnRIPPLE))
            {
                len_send = 2;
                len_rcvd = 477;
                msg_ver = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.SOURCESnMORE))
            {
                len_send = 2;
                len_rcvd = 482;
                msg_ver = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
            {
                len_send = 2;
                len_rcvd = 519;
                msg_ver = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 2;
                len_rcvd = 601;
                msg_ver = PayloadVerMan.Standard;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.INMOD_GET_DATA;
            // The packed 1-byte layout covers NMA at any revision and anything before HLMSG. Only
            // other firmware at HLMSG or later gets the message ID and the 16-bit channel.
            if ((fw_type == FWType.ANC && rev < CommonDef.GetFWRevChange(RevChange.FWANC_UPDATEPROTOCOL)) || (fw_type == FWType.NMA || rev < (uint)CommonDef.GetFWRevChange(RevChange.HLMSG)))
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
