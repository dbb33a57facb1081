/*
 * Builds command payloads for preset copy and swap, identify, bypass, power state, log and
 * reference-level queries, live-memory clear and copy, MISC_SEND_BTRECORDFW data blocks, speaker
 * blocks, the spatializer, race and upmixer modules, board status, master gain and zone removal.
 * Every method here allocates send_data, sets len_send and len_rcvd, and returns SUCCESS. Most
 * begin with the SECONDARY_MSG_SET marker and place the opcode at byte 1. Send and Set commands
 * take the protocol and expect the matching acknowledgement length. Get queries instead take a
 * reply length from LenRcvd, or a literal one on older firmware. Where rev is passed, it selects
 * older, shorter layouts by comparison with CommonDef.GetFWRevChange thresholds.
 */
using System;
using System.Linq;
using System.Text;
using Shared;
using CommonDefLibrary;

namespace veltaVik
{
    public partial class MsgFactory
    {
        //
        // --- PRESET SERVICES -------------------------------------------------
        //
        #region PRESET SERVICES
        public static CommonDefLibrary.ErrorLog Create_SendPresetCopy(CommonDefLibrary.ProtocolTypeMan protocol, int prsrc, int prdst, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            // Both preset numbers go out one-based, so prsrc 0 and prdst 2 are sent as 1 and 3.
            // The command follows the SECONDARY_MSG_SET marker.
            len_send = LenSend.PRESET_SEND_COPY;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.PRESET_SEND_COPY;
            send_data[2] = (byte)(prsrc + 1);
            send_data[3] = (byte)(prdst + 1);

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Unlike copy, swap puts its opcode directly at byte 0; both presets are again sent
        /// one-based.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendPresetSwap(CommonDefLibrary.ProtocolTypeMan protocol, int pr1, int pr2, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.PRESET_SEND_SWAP;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.PRESET_SEND_SWAP;
            send_data[1] = (byte)(pr1 + 1);
            send_data[2] = (byte)(pr2 + 1);

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }
        #endregion

        //
        // --- MISC SERVICES ---------------------------------------------------
        //

        #region MISC
        public static CommonDefLibrary.ErrorLog Create_SendIdentify(CommonDefLibrary.ProtocolTypeMan protocol, bool bStop, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            // A single opcode byte selects start or stop; bStop true sends the stop opcode.
            len_send = LenSend.MISC_SEND_STARTIDENTIFY;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = bStop ? DevOpcode.MISC_SEND_STOPIDENTIFY : DevOpcode.MISC_SEND_STARTIDENTIFY;

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Fills every bypass mask byte with 0xFF and, depending on rev, adds the bypass state and
        /// a per-protection mask. Below ARCHCUSTOM2 the message is ten bytes: the prefix and two
        /// groups of four mask bytes.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendBypassAll(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, bool[] bProtMask, bool bBypass, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.IOMOD_SET_BYPASSALL;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            if (rev < CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM2))
            {
                len_send = 10;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.IOMOD_SET_BYPASSALL;

            // --- bypass mask
            for (int i = 0; i < 4; i++)
            {
                // Bytes 2 to 9 are always fully set; from ARCHCUSTOM2 a third group of four fills
                // bytes 10 to 13.
                send_data[2 + i] = 0xFF;
            }
            for (int i = 0; i < 4; i++)
            {
                send_data[6 + i] = 0xFF;
            }

            if (rev >= CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM2))
            {
                for (int i = 0; i < 4; i++)
                {
                    send_data[10 + i] = 0xFF;
                }
            }

            // Between ACTIVATEALL and MICFRONTREAR, byte 14 carries the inverted bypass flag: 0 to
            // bypass, 1 otherwise.
            if ((rev >= CommonDef.GetFWRevChange(RevChange.ACTIVATEALL)) && 
                (rev < CommonDef.GetFWRevChange(RevChange.MICFRONTREAR)))
            {
                send_data[14] = (byte)(bBypass ? 0 : 1);
            }

            if (rev >= CommonDef.GetFWRevChange(RevChange.MICFRONTREAR))
            {
                // From MICFRONTREAR on, bProtMask is packed eight entries per byte from byte 14,
                // so entry 10 sets bit 2 of byte 15. The inverted bypass flag moves to byte 17,
                // which leaves bytes 14 to 16, room for 24 mask entries.
                for (int i = 0; i < bProtMask.Length; i++)
                {
                    int id = (int)(i / 8);
                    int pin = i % 8;

                    send_data[14 + id] += (byte)((bProtMask[i] ? 1 : 0) << pin);
                }
                send_data[17] = (byte)(bBypass ? 0 : 1);
            }

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Reuses the IOMOD_SET_BYPASSALL opcode to bypass or restore one channel. Only that
        /// channel's mask bit is set; every other mask bit stays zero.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendGainInBypass(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, int iCh, bool bBypass, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.IOMOD_SET_BYPASSALL;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            if (rev < CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM2))
            {
                len_send = 10;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.IOMOD_SET_BYPASSALL;

            //
            // --- Bypass mask
            //
            int id = (int)(iCh / CommonDef.NUMCHDSP_MAX);
            int pin = iCh % CommonDef.NUMCHDSP_MAX;
            // Channel iCh sets bit iCh % NUMCHDSP_MAX of mask byte 2 + iCh / NUMCHDSP_MAX. The
            // byte is assigned, not added to.
            send_data[2 + id] = (byte)(1 << pin);

            //
            // --- Event
            //
            if (rev >= CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM2))
            {
                // From ARCHCUSTOM2 on, byte 14 holds the literal event value 4, and byte 17 below
                // carries the inverted bypass flag, 0 to bypass and 1 otherwise. The older
                // ten-byte message has neither.
                send_data[14] = 4;
            }

            //
            // --- Bypass
            //
            if (rev >= CommonDef.GetFWRevChange(RevChange.ARCHCUSTOM2))
            {
                send_data[17] = (byte)(bBypass ? 0 : 1);
            }

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Packs standby, low RT info, streaming and hardware-mute state into one byte. Below
        /// POWERMANMSG_HL it is the third byte of a three-byte Standard message. Otherwise it sits
        /// at byte 13, after idMsg, in the LenSend.MISC_SEND_POWERMANAGER form.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SetPowerStateManager(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, int idMsg, bool bStandBy, bool bLowRTInfo, bool bStreaming, bool bMuteHW,  
                                                                            ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;

            len_send= LenSend.MISC_SEND_POWERMANAGER;
            len_rcvd= (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            if (rev < CommonDef.GetFWRevChange(RevChange.POWERMANMSG_HL))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 3;
            }
            
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.MISC_SEND_POWERMANAGER;

            if (rev < CommonDef.GetFWRevChange(RevChange.POWERMANMSG_HL))
            {
                // Bit 0 is standby and bit 1 low RT info. Bit 2 is set when NOT streaming (from
                // MATRIX_MOD), and hardware mute adds 24, setting bits 3 and 4 together (from
                // MUTEHW). Standby, not streaming and muted gives 1 + 4 + 24 = 29.
                send_data[2] = (byte)(bStandBy?1:0);
                send_data[2] += (byte)((bLowRTInfo?1:0) << 1);
                if (rev >= CommonDef.GetFWRevChange(RevChange.MATRIX_MOD))
                {
                    send_data[2] += (byte)((bStreaming ? 0 : 1) << 2);
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.MUTEHW))
                {
                    send_data[2] += (byte)(bMuteHW ? 24 : 0);
                }
            }
            else
            {
                // The newer layout sends the same bits with no revision gating.
                System.Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                send_data[13] = (byte)(bStandBy ? 1 : 0);
                send_data[13] += (byte)((bLowRTInfo?1:0) << 1);
                send_data[13] += (byte)((bStreaming ? 0 : 1)  << 2);
                send_data[13] += (byte)(bMuteHW ? 24 : 0);
            }

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Sends the low 24 bits of ID in bytes 1 to 3, lowest first, so 0x012345 gives 0x45, 0x23,
        /// 0x01; higher bits are dropped. len_rcvd is the log-entry reply length whatever the
        /// protocol.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_GetLogEntry(int ID, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.DEVICE_GET_LOGENTRY;
            len_rcvd = LenRcvd.DEVICE_ACK_LOGENTRY;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.DEVICE_GET_LOGENTRY;
            send_data[1] = (byte)(ID & 0xFF);
            send_data[2] = (byte)((ID & 0xFF00) >> 8);
            send_data[3] = (byte)((ID & 0xFF0000) >> 16);

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Only the low three bits of lv are sent, so values 0 to 7 can be addressed.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendClearLiveMem(CommonDefLibrary.ProtocolTypeMan protocol, int lv, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.LIVEMEM_SEND_CLEAR;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.LIVEMEM_SEND_CLEAR;
            send_data[1] = (byte)(lv & 0x07);

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Builds a five-byte header followed by len_data bytes. The header holds mem_addr cut to
        /// 16 bits and written by BitConverter at bytes 2 and 3, and type in the low three bits of
        /// byte 4. When data is null, the payload bytes stay zero, since len_send still counts
        /// len_data.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendBTRecordFirmware(CommonDefLibrary.ProtocolTypeMan protocol, int mem_addr, byte type, byte[] data, int len_data, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = 5 + len_data;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.MISC_SEND_BTRECORDFW;

            byte[] arr = BitConverter.GetBytes(((ushort)(mem_addr)));
            Array.Copy(arr, 0, send_data, 2, arr.Length);

            send_data[4] = (byte)(type & 0x07);

            if (data != null)
            {
                if (len_data > 0)
                {
                    Array.Copy(data, 0, send_data, 5, len_data);
                }
            }

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Byte 1 packs source in bits 0 to 2 and destination in bits 3 to 5, so source 1 to
        /// destination 4 gives (4 &lt;&lt; 3) + 1 = 33.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendCopyLiveMem(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, int srclv, int dstlv, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.LIVEMEM_SEND_COPY;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.LIVEMEM_SEND_COPY;
            // Firmware below MASTERGAIN expects a literal opcode byte instead of
            // LIVEMEM_SEND_COPY.
            if (rev < CommonDef.GetFWRevChange(RevChange.MASTERGAIN))
            {
                send_data[0] = 0xEF;
            }

            send_data[1] = (byte)(((dstlv & 0x07) << 3) + (srclv & 0x07));

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Below CODEC_REFfromDEVICE the query is just the two-byte prefix, with a literal 161-byte
        /// reply length. From then on it also names a channel, six bits at byte 2, and takes the
        /// reply length from LenRcvd.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_GetInputHWRefLevel(uint rev, int ch, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.DEVINFO_GET_INREFLVL;
            len_rcvd = LenRcvd.DEVINFO_ACK_INREFLVL;

            if (rev < CommonDef.GetFWRevChange(RevChange.CODEC_REFfromDEVICE))
            {
                len_send = 2;
                len_rcvd = 161;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVINFO_GET_INREFLVL;
            if (rev >= CommonDef.GetFWRevChange(RevChange.CODEC_REFfromDEVICE))
            {
                send_data[2] = (byte)(ch & 0x3F);
            }
            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        /// <summary>
        /// There are three tiers. Below CODEC_VOLTREF it is a two-byte query with a 162-byte reply,
        /// and below CODEC_REFfromDEVICE a two-byte query with a 321-byte reply. Afterwards it uses
        /// the LenSend length with a six-bit channel at byte 2 and the LenRcvd reply.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_GetOutputHWRefLevel(uint rev, int ch, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.DEVINFO_GET_OUTREFLVL;
            len_rcvd = LenRcvd.DEVINFO_ACK_OUTREFLVL;

            if (rev < CommonDef.GetFWRevChange(RevChange.CODEC_VOLTREF))
            {
                len_send = 2;
                len_rcvd = 162;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.CODEC_REFfromDEVICE))
            {
                len_send = 2;
                len_rcvd = 321;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVINFO_GET_OUTREFLVL;
            if (rev >= CommonDef.GetFWRevChange(RevChange.CODEC_REFfromDEVICE))
            {
                send_data[2] = (byte)(ch & 0x3F);
            }
            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        #endregion

        //
        // --- OUTPUT SERVICES -------------------------------------------------
        //
        #region OUTPUTS
        public static CommonDefLibrary.ErrorLog Create_SendSpeakerBlockParams(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, bool[] vch, int lench, Shared.SpeakerBlockChannelParams param, bool bShortList, ref byte[] send_data, ref  int len_send, ref int len_rcvd)
        {

            // Sends speaker block settings for the channels selected in vch, with one gain, delay
            // and speaker ID shared by all of them. Mask bytes start at 2, flags are at 6 and
            // speaker ID starts at 7. Gain is at 11, delay at 15, speaker way at 19 and the
            // short-list flag at 20.
            len_send = LenSend.OUTMOD_SET_SPKBLOCK;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.OUTMOD_SET_SPKBLOCK;

            // At most 32 channels are read, and vch must hold at least min(lench, 32) entries.
            // Channel i sets bit i % NUMCHDSP_MAX of byte 2 + i / NUMCHDSP_MAX.
            int _len = Math.Min(lench, 32);

            for (int i = 0; i <  _len; i++)
            {
                int id = (int)(i / CommonDef.NUMCHDSP_MAX);
                int pin = i % CommonDef.NUMCHDSP_MAX;
                send_data[2 + id] += (byte)(((vch[i] ? 1 : 0) & 0x1) << pin);
            }
            // Byte 6 carries gain enable in bit 0 and delay enable in bit 1; bit 2 is then added
            // unconditionally.
            send_data[6] = (byte)(((param.bEnableGAIN ? 1 : 0) & 0x01) + (((param.bEnableDELAY ? 1 : 0) & 0x01) << 1));
            send_data[6] += 4;      // <- Set vem_on is always true

            byte[] tempdata = BitConverter.GetBytes(param.speakerID);
            Array.Copy(tempdata, 0, send_data, 7, tempdata.Length);

            // Gain goes as a linear float, 10^(dB/20), and phase inversion negates it, so -6 dB
            // inverted is about -0.501.
            float tempf = (float)(Math.Pow(10, (param.gain.gain / 20.0)));
            if (param.gain.bPhaseInv) tempf *= -1.0f;
            tempdata = BitConverter.GetBytes(tempf);
            Array.Copy(tempdata, 0, send_data, 11, tempdata.Length);

            tempf = (float)(param.delay.delay_time);
            tempdata = BitConverter.GetBytes(tempf);
            Array.Copy(tempdata, 0, send_data, 15, tempdata.Length);

            // speakerWay (byte 19) is only sent from SPEAKERBLOCK_UPD on, and bShortList (byte 20)
            // from SPEAKERBLOCK_VARIBLOCK; earlier firmware sees zeros there.
            if (rev >= CommonDef.GetFWRevChange(RevChange.SPEAKERBLOCK_UPD))
            {
                send_data[19] = (byte)(param.speakerWay);
            }

            if (rev >= CommonDef.GetFWRevChange(RevChange.SPEAKERBLOCK_VARIBLOCK))
            {
                send_data[20] = (byte)(bShortList ? 1 : 0);
            }

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        /// <summary>
        /// Requests one channel's speaker block, with the channel in six bits of byte 2 and lv in
        /// bits 4 to 6 of byte 3, so lv 2 gives 0x20.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_GetSpeakerBlockParams(int lv, int ch, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
                len_send = CommonDefLibrary.LenSend.OUTMOD_GET_SPKBLOCK;
                len_rcvd = CommonDefLibrary.LenRcvd.OUTMOD_ACK_SPKBLOCK;

                send_data = new byte[len_send];

                send_data[0] = DevOpcode.SECONDARY_MSG_SET;
                send_data[1] = DevOpcode.OUTMOD_GET_SPKBLOCK;

                send_data[2] = (byte)(ch & 0x3F);
                send_data[3] = (byte)((lv & 0x07) << 4);

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }
        #endregion

        //
        // --- INPUT SERVICES --------------------------------------------------
        //
        #region INPUTS
        public static CommonDefLibrary.ErrorLog Create_SendSpatializerParams(CommonDefLibrary.ProtocolTypeMan protocol, int iPair, SpatializerChannelParams params_left, SpatializerChannelParams params_right, bool bEnable, bool bypass, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            // Sets one spatializer pair. Byte 2 selects the pair as a single bit, 1 << iPair, so
            // pair 3 gives 0x08. Byte 3 has bit 0 set when NOT bypassed and bit 1 for enable.
            // Delay, alpha and beta then follow as 32-bit floats, left then right for each, from
            // byte 4 to byte 27.
            len_send = LenSend.INMOD_SET_SPATIALIZER;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.INMOD_SET_SPATIALIZER;
            send_data[2] = (byte)(1 << iPair);
            send_data[3] = (byte)(((bypass ? 0 : 1) & 0x01) + (((bEnable ? 1 : 0) & 0x01) << 1));

            byte[] tempdata = BitConverter.GetBytes((float)(params_left.delay));
            Array.Copy(tempdata, 0, send_data, 4, tempdata.Length);

            tempdata = BitConverter.GetBytes((float)(params_right.delay));
            Array.Copy(tempdata, 0, send_data, 8, tempdata.Length);

            tempdata = BitConverter.GetBytes((float)(params_left.alpha));
            Array.Copy(tempdata, 0, send_data, 12, tempdata.Length);

            tempdata = BitConverter.GetBytes((float)(params_right.alpha));
            Array.Copy(tempdata, 0, send_data, 16, tempdata.Length);

            tempdata = BitConverter.GetBytes((float)(params_left.beta));
            Array.Copy(tempdata, 0, send_data, 20, tempdata.Length);

            tempdata = BitConverter.GetBytes((float)(params_right.beta));
            Array.Copy(tempdata, 0, send_data, 24, tempdata.Length);

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }



        /// <summary>
        /// Sets one race pair. Below AUDIO3D_RACEXO the message is forty bytes and carries no
        /// crossover fields.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendRaceParams(CommonDefLibrary.ProtocolTypeMan protocol, uint rev, int iPair, RaceChannelParams param, bool bEnable, bool bypass, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.INMOD_SET_RACE;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            if (rev < CommonDef.GetFWRevChange(RevChange.AUDIO3D_RACEXO))
            {
                len_send = 40;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.INMOD_SET_RACE;
            send_data[2] = (byte)(1 << iPair);

            // <-- INISTIALIZE WITH FRAMEWORK IN BYPASS
            send_data[3] = (byte)(((bypass ? 0 : 1) & 0x01) + (((bEnable ? 1 : 0) & 0x01) << 1));
            // Byte 3 holds bit 0 set when NOT bypassed, bit 1 enable and bit 2 head shadow. From
            // AUDIO3D_RACEXO on, bit 3 is crossover enable.
            send_data[3] += (byte)(((param.bEnableHeadShadow ? 1 : 0) & 0x01) << 2);
            if (rev >= CommonDef.GetFWRevChange(RevChange.AUDIO3D_RACEXO))
            {
                send_data[3] += (byte)(((param.bEnableXo ? 1 : 0) & 0x01) << 3);
                // Bits 4 and 5 code the crossover shape: half wave 16, quarter wave 32, medium
                // wave 48. Any other shape leaves both clear.
                if (param.xo.shape == FilterShape.XO_ORD1_QUARTER_WAVE)
                {
                    send_data[3] += 32;
                }
                else if (param.xo.shape == FilterShape.XO_ORD1_HALF_WAVE)
                {
                    send_data[3] += 16;
                }
                else if (param.xo.shape == FilterShape.XO_ORD2_MEDIUM_WAVE)
                {
                    send_data[3] += 48;
                }
            }

            // Six floats follow from byte 4: delay, angle, attenuation, headradius, gain and wet.
            // Attenuation and gain are converted from decibels to linear with 10^(dB/20).
            byte[] tempdata = BitConverter.GetBytes((float)(param.delay));
            Array.Copy(tempdata, 0, send_data, 4, tempdata.Length);

            tempdata = BitConverter.GetBytes((float)(param.angle));
            Array.Copy(tempdata, 0, send_data, 8, tempdata.Length);

            tempdata = BitConverter.GetBytes((float)(Math.Pow(10, (param.attenuation / 20.0))));
            Array.Copy(tempdata, 0, send_data, 12, tempdata.Length);

            tempdata = BitConverter.GetBytes((float)(param.headradius));
            Array.Copy(tempdata, 0, send_data, 16, tempdata.Length);

            tempdata = BitConverter.GetBytes((float)(Math.Pow(10, (param.gain / 20.0))));
            Array.Copy(tempdata, 0, send_data, 20, tempdata.Length);

            tempdata = BitConverter.GetBytes((float)(param.wet));
            Array.Copy(tempdata, 0, send_data, 24, tempdata.Length);

            if (rev >= CommonDef.GetFWRevChange(RevChange.AUDIO3D_RACEXO))
            {
                // Byte 28 packs each slope as slope / 6 - 1, with slope2 in the high nibble and
                // slope1 in the low; slope1 12 and slope2 24 give (3 << 4) + 1 = 0x31. The two
                // crossover frequencies follow as floats at 29 and 33.
                send_data[28] = (byte)(((((int)param.xo.slope2 / 6)-1) & 0x0F) << 4);
                send_data[28] += (byte)((((int)param.xo.slope1 / 6) - 1) & 0x0F);
            
                tempdata = BitConverter.GetBytes((float)(param.xo.freq1));
                Array.Copy(tempdata, 0, send_data, 29, tempdata.Length);

                tempdata = BitConverter.GetBytes((float)(param.xo.freq2));
                Array.Copy(tempdata, 0, send_data, 33, tempdata.Length);
            }


            return CommonDefLibrary.ErrorLog.SUCCESS;
        }
        #endregion
        /// <summary>
        /// Sets one upmixer pair, using the same pair bit at byte 2 and the same bypass and enable
        /// bits in byte 3 as the spatializer and race builders.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendUpmixerParams(CommonDefLibrary.ProtocolTypeMan protocol, int iPair, UpmixerChannelParams param, bool bEnable, bool bypass, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.INMOD_SET_UPMIXER;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.INMOD_SET_UPMIXER;
            send_data[2] = (byte)(1 << iPair);

            // <-- INISTIALIZE WITH FRAMEWORK IN BYPASS
            send_data[3] = (byte)(((bypass ? 0 : 1) & 0x01) + (((bEnable ? 1 : 0) & 0x01) << 1));
            // Byte 3 also carries surround enable (bit 2), rear out of phase (bit 3) and the
            // upmixer type in bits 4 to 7.
            send_data[3] += (byte)(((param.surround.bEnable ? 1 : 0) & 0x01) << 2);
            send_data[3] += (byte)(((param.surround.bRearOutOfPhase ? 1 : 0) & 0x01) << 3);
            send_data[3] += (byte)(((int)param.type & 0x0F) << 4);

            // Bytes 4 to 23 hold, as floats, surround gain (decibels converted to linear),
            // surround delay and frequency, fixed-upmix angle and circular speed.
            Array.Copy(BitConverter.GetBytes((float)(Math.Pow(10, (param.surround.gain / 20.0)))), 0, send_data, 4, sizeof(float));
            Array.Copy(BitConverter.GetBytes((float)(param.surround.delay)), 0, send_data, 8, sizeof(float));
            Array.Copy(BitConverter.GetBytes((float)(param.surround.freq)), 0, send_data, 12, sizeof(float));
            Array.Copy(BitConverter.GetBytes((float)(param.fixedupmix.angle)), 0, send_data, 16, sizeof(float));
            Array.Copy(BitConverter.GetBytes((float)(param.circular.speed)), 0, send_data, 20, sizeof(float));
            // Byte 24 packs counterclockwise in bit 0, the random position count code in bits 1 to
            // 3 and the moving signal in bits 6 and 7.
            send_data[24] = (byte)((param.circular.bCounterClockwise) ? 1 : 0);
            send_data[24] += (byte)(((int)param.moving_signal & 0x03) << 6);
            byte _val = 0;
            // numpos 2, 4, 8, 16 or 32 maps to codes 0 to 4. Any other count leaves 0, the same
            // code as 2.
            switch (param.random.numpos)
            {
                case 2:
                    _val = 0;
                    break;
                case 4:
                    _val = 1;
                    break;
                case 8:
                    _val = 2;
                    break;
                case 16:
                    _val = 3;
                    break;
                case 32:
                    _val = 4;
                    break;
            }
            send_data[24] += (byte)(_val << 1);

            // Geometry width and length, center gain (decibels converted to linear) and the random
            // lock position follow as floats from byte 25. Byte 41 takes the three low bits of the
            // geometry config.
            Array.Copy(BitConverter.GetBytes((float)(param.geometry.width)), 0, send_data, 25, sizeof(float));
            Array.Copy(BitConverter.GetBytes((float)(param.geometry.length)), 0, send_data, 29, sizeof(float));
            Array.Copy(BitConverter.GetBytes((float)(Math.Pow(10, (param.center.gain / 20.0)))), 0, send_data, 33, sizeof(float));
            Array.Copy(BitConverter.GetBytes((float)(param.random.lockpos)), 0, send_data, 37, sizeof(float));
            send_data[41] = (byte)((int)param.geometry.config & 0x7);

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        #region DEVICE
        /// <summary>
        /// Requests board status. Below HLMSG it is a two-byte Standard query expecting a literal
        /// 242-byte reply. Otherwise idMsg goes to bytes 2 to 5 and page iPg to byte 6, and the
        /// reply length comes from LenRcvd.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_GetBoardStatus(uint rev, int idMsg, int iPg, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            msg_ver = PayloadVerMan.wMsgID;
            len_send = LenSend.DEVICE_GET_BOARDCURRSTATUS;
            len_rcvd = LenRcvd.DEVICE_ACK_BOARDCURRSTATUS;

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                msg_ver = PayloadVerMan.Standard;
                len_send = 2;
                len_rcvd = 242;
            }

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.DEVICE_GET_BOARDCURRSTATUS;
            if (rev >= CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                send_data[6] = (byte)iPg;
            }

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }
        #endregion

        #region MASTER GAIN BLOCK
        /// <summary>
        /// A two-byte query with no parameters; the reply length is the live master gain reply.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_GetMasterParams(ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = CommonDefLibrary.LenSend.MISC_GET_LIVEMASTERGAIN;
            len_rcvd = CommonDefLibrary.LenRcvd.MISC_ACK_LIVEMASTERGAIN;

            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.MISC_GET_LIVEMASTERGAIN;

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }

        #endregion

        #region ZONES
        /// <summary>
        /// A two-byte command with no parameters; only an acknowledgement is expected.
        /// </summary>
        public static CommonDefLibrary.ErrorLog Create_SendRemoveAllZones(CommonDefLibrary.ProtocolTypeMan protocol, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            len_send = LenSend.ZONE_SEND_REMOVEALL;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.ZONE_SEND_REMOVEALL;

            return CommonDefLibrary.ErrorLog.SUCCESS;
        }
        #endregion
    }
}
