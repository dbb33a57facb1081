/*
 * Builds the requests for Bluetooth parameters and preset information. Only the expected reply
 * length changes with the firmware revision; the request bytes stay the same.
 */
using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public partial class MsgFactory
    {

        //
        // Preset
        //


        public static ErrorLog Create_GetBluetoothParams(uint rev, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.SECURITY_GET_BLUETOOTH;
            len_rcvd = LenRcvd.SECURITY_ACK_BLUETOOTH;
            if (rev < CommonDef.GetFWRevChange(RevChange.BLUETOOTHPARAMS))
            {
                len_rcvd = 4;
            }

            send_data = new byte[len_send];

            // The Bluetooth query goes through the secondary opcode set, with the set marker in
            // byte 0 and the real opcode in byte 1.
            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.SECURITY_GET_BLUETOOTH;

            return ErrorLog.SUCCESS;
        }

        public static ErrorLog Create_GetPresetInfo(uint rev, int pr, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.PRESET_GET_DATA;
            len_rcvd = LenRcvd.PRESET_ACK_DATA;
            // Preset info replies grow from 30 to 58 bytes and then to the default at the
            // _16CHANNEL and MIXOVER thresholds. pr is cast directly to one byte.
            if (rev < CommonDef.GetFWRevChange(RevChange._16CHANNEL))
            {
                len_rcvd = 30;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.MIXOVER))
            {
                len_rcvd = 58;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.PRESET_GET_DATA;
            send_data[1] = (byte)pr;

            return ErrorLog.SUCCESS;
        }
    }
}
