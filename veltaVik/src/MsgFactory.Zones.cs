/*
 * Builds device request frames for zones, automatic EQ identification sweeps, noise-masking
 * identification, impulse-response reads, phase checks, fan speeds and the wizard identification
 * read. Each method allocates a zeroed buffer, writes opcodes, packs values at fixed offsets and
 * sets the send and expected reply lengths. Most methods compare the firmware revision with
 * CommonDef.GetFWRevChange thresholds, both to choose between the legacy fixed layout and the
 * message-ID layout and to add fields that only newer firmware reads. Levels given in dB are sent
 * as linear amplitude floats computed as 10^(dB/20).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public partial class MsgFactory
    {
        #region ZONE

        //----------------------------------------------------------------------
        //ゾーンの設定・取得
        //----------------------------------------------------------------------
        public static ErrorLog Create_SendZoneParam(uint rev, uint ID, bool bNew, bool bRemove, int lv, ZoneParams param, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            // Sends one zone's settings using fixed lengths for every revision. bNew decides where
            // the ID goes, and bRemove reduces the frame to the ID plus a removal flag.
            len_send = LenSend.ZONE_SET_PARAMS;
            len_rcvd = LenRcvd.ZONE_SET_PARAMS;
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.ZONE_SET_PARAMS;

            // A new zone's ID goes to bytes 6..9 and an existing zone's ID to bytes 2..5; the
            // other four bytes stay zero.
            if (bNew == true)
            {
                //ID
                Array.Copy(BitConverter.GetBytes(ID), 0, send_data, 6, 4);
            }
            else
            {
                //ID
                Array.Copy(BitConverter.GetBytes(ID), 0, send_data, 2, 4);
            }

            //2013/06/17
            //ゾーン削除
            if (bRemove == true)
            {
                // Removal sets byte 11 to 0x80 and skips every other field, so gain, name and
                // flags all stay zero.
                send_data[11] = 0x80;
            }
            else
            {
                //Gain
                double gain = param.data.zone_gain.gain;
                // Gain is clamped to -96..0 dB and stored in half-dB steps offset by 192: 0 dB
                // gives 192, -10 dB gives 172 and -96 dB gives 0. The byte cast truncates
                // fractions of a half step, so -10.3 dB gives 171.
                if (gain > 0) gain = 0;
                if (gain < -96) gain = -96;
                send_data[10] = (byte)(gain * 2 + 192);

                //ミュートリンク
                send_data[11] = (byte)((param.data.bMute == true) ? 1 : 0);
                // Bit 0 of byte 11 is mute and bit 1 is bLinkLR.
                send_data[11] += (byte)(((param.data.bLinkLR == true) ? 1 : 0) << 1);

                //2016/02/01
                int namelen = Math.Min(CommonDef.DSPNAME_MAXLEN, param.label.Length);
                // The label is cut to DSPNAME_MAXLEN characters starting at byte 12. Each char is
                // cast to a byte, which keeps only its low 8 bits.
                for (int i = 0; i < namelen; i++)
                {
                    send_data[12 + i] = (byte)param.label[i];
                }

                //Color
                Array.Copy(BitConverter.GetBytes(param.data.color), 0, send_data, 24, 4);

                //2021/02/01 PerceptSoundMask
                if (rev >= CommonDef.GetFWRevChange(RevChange.TABPERCEPT))
                {
                    //2021/09/15 Move FileId to Zone
                    Array.Copy(BitConverter.GetBytes(param.file_id), 0, send_data, 28, 4);
                }

                //アクティブマイク
                send_data[32] = (byte)((param.data.bCheckMic == true) ? 1 : 0);
                //騒音補正
                send_data[32] += (byte)(((param.data.bCheckNoisyEnv == true) ? 1 : 0) << 1);
                // With the two flags above, byte 32 packs eight flags, from microphone check in
                // bit 0 to home-theater zone in bit 7, in the order they are written.
                send_data[32] += (byte)(((param.data.isMinimized == true) ? 1 : 0) << 2);
                send_data[32] += (byte)(((param.data.bSrcMultiSel == true) ? 1 : 0) << 3);
                send_data[32] += (byte)(((param.data.bSrcAutoSel == true) ? 1 : 0) << 4);
                send_data[32] += (byte)(((param.data.bManualOutLvl == true) ? 1 : 0) << 5);
                send_data[32] += (byte)(((param.data.bUseLight == true) ? 1 : 0) << 6);
                send_data[32] += (byte)(((param.data.isHomeTheaterZone == true) ? 1 : 0) << 7);
                //2016/02/01
                if (param.data.bManualOutLvl)
                {
                    // Byte 33 is shared: with manual output level on, it holds the negated level
                    // (-20 becomes 20); otherwise it holds the microphone threshold.
                    send_data[33] = (byte)(-param.data.outLvl);
                }
                else
                {
                    send_data[33] = (byte)param.data.thMic;
                }
                send_data[34] = (byte)param.data.gainmax;

                // Byte 35 packs percept_preset in the low nibble and percept_range in the high
                // nibble, each masked to 4 bits. The microphone index goes whole to byte 36 and
                // the low nibble of the mode to byte 37.
                send_data[35] = (byte)(param.data.percept_preset & 0x0f);
                send_data[35] += (byte)(((int)param.data.percept_range & 0x0f) << 4);
                int midx = param.data.mic_idx;
                send_data[36] = (byte)midx;
                send_data[37] = (byte)((int)param.data.percept_mode & 0x0f);
                //2020/12/10 混合ゾーン
                send_data[42] = (byte)param.data.micLvl;
            }


            return ErrorLog.SUCCESS;
        }
        //----------------------------------------------------------------------
        public static ErrorLog Create_GetZoneList(uint rev, int idMsg, int first_idx, int lv, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            // Legacy firmware takes a three-byte request with lv in its low 3 bits. Newer firmware
            // takes the message ID, a first index as Int16 at 7..8 and lv unmasked at byte 9.
            len_send = LenSend.ZONE_GET_IDLIST;
            len_rcvd = LenRcvd.ZONE_ACK_IDLIST;
            msg_ver = PayloadVerMan.wMsgID;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 3;       // 0x04 0x41 0x0X
                len_rcvd = 130;     // 0x04 0x42 0x0X PH ZONEID*32
                msg_ver = PayloadVerMan.Standard;
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.ZONE_GET_IDLIST;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                send_data[2] = (byte)(lv & 7);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((Int16)first_idx), 0, send_data, 7, 2);
                send_data[9] = (byte)lv;
            }


            return ErrorLog.SUCCESS;
        }
        //----------------------------------------------------------------------
        public static ErrorLog Create_GetZoneParam(uint rev, int idMsg, uint ID, int lv, int first_idx, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            // Legacy layout: lv at byte 2 and the zone ID at bytes 3..6. Message-ID layout:
            // message ID at 2..5, first index at 10..11 and zone ID at 13..16, with lv not sent.
            len_send = LenSend.ZONE_GET_PARAMS;
            len_rcvd = LenRcvd.ZONE_ACK_PARAMS;
            msg_ver = PayloadVerMan.wMsgID;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 7;       // 0x04 0x43 0x?0 ID*4
                len_rcvd = 121;     // 0x04 0x44 0x?0 PH NAME*12
                msg_ver = PayloadVerMan.Standard;
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.ZONE_GET_PARAMS;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {                
                send_data[2] = (byte)(lv & 7);
                Array.Copy(BitConverter.GetBytes(ID), 0, send_data, 3, 4);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((Int16)first_idx), 0, send_data, 10, 2);
                Array.Copy(BitConverter.GetBytes(ID), 0, send_data, 13, 4);
            }

            return ErrorLog.SUCCESS;
        }
        //----------------------------------------------------------------------
        public static ErrorLog Create_SendZoneEQ(int idMsg, uint ID, ZoneParams param, out byte[] send_data, out int len_send, out int len_rcvd)
        {
            // Sends three parametric EQ bands for one zone; the reply length is always the
            // high-level ACK size.
            len_send = LenSend.ZONE_SET_EQ;
            len_rcvd = LenRcvd.MISC_SEND_ACKOK_HL;
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.ZONE_SET_EQ;

            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            Array.Copy(BitConverter.GetBytes(ID), 0, send_data, 7, 4);

            // Bit 0 of byte 13 is set when the EQ is not bypassed, and bits 3..5 mark bands 0..2
            // as enabled.
            send_data[13] = (byte)((param.data.bBypassEQ == true) ? 0 : 1);
            // For each band i: filter type masked to 6 bits at byte 14+i, linear gain at 19+4i, Q
            // at 39+4i and frequency at 59+4i, four bytes each. A band gain of 6 dB goes out as
            // about 1.995.
            for (int i = 0; i < 3; i++)
            {
                send_data[13] += (byte)(((param.data.peq[i].enable == true) ? 1 : 0) << (3 + i));
                send_data[14 + i] = (byte)((int)param.data.peq[i].type & 0x3f);
                Array.Copy(BitConverter.GetBytes((Single)Math.Pow(10.0, (double)param.data.peq[i].gain / 20.0)), 0, send_data, 19 + (i * 4), 4);
                Array.Copy(BitConverter.GetBytes(param.data.peq[i].Q), 0, send_data, 39 + (i * 4), 4);
                Array.Copy(BitConverter.GetBytes(param.data.peq[i].freq), 0, send_data, 59 + (i * 4), 4);
            }

            return ErrorLog.SUCCESS;
        }
        //----------------------------------------------------------------------
        public static ErrorLog Create_GetZoneEQ(int idMsg, uint ID, int lv, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            // Reads one zone's EQ using the message ID, the zone ID at bytes 7..10 and lv whole at
            // byte 11.
            len_send = LenSend.ZONE_GET_EQ;
            len_rcvd = LenRcvd.ZONE_ACK_EQ;
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = DevOpcode.ZONE_GET_EQ;

            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            Array.Copy(BitConverter.GetBytes(ID), 0, send_data, 7, 4);

            send_data[11] = (byte)lv;

            return ErrorLog.SUCCESS;
        }
        #endregion

        //----------------------------------------------------------------------
        //AEQ計測
        //----------------------------------------------------------------------
        public static ErrorLog Create_SendAEQIdentificationStart(ProtocolTypeMan protocol, uint rev, int idMsg, bool bGetSweep, bool bUseXO, bool bUsePerceptGain, ZonePresetParams zone_param, Single sweep_freq_low, Single sweep_freq_high, int sweep_len, Nullable<Single> level,
            bool bLevelCheck, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            // Has three layouts by revision: 30 bytes before IDENT_NEWPARAM, 81 bytes before
            // HLMSG, and the full message-ID frame after that. Byte 0 is the identification opcode
            // itself, not SECONDARY_MSG_SET.
            len_send = LenSend.IDENT_SEND_AEQSTART;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            msg_ver = PayloadVerMan.wMsgID;
            if (rev < CommonDef.GetFWRevChange(RevChange.IDENT_NEWPARAM))
            {
                len_send = 30;
                msg_ver = PayloadVerMan.Standard;
            }
            else if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 81;
                msg_ver = PayloadVerMan.Standard;
            }

            send_data = new byte[len_send];
            send_data[0] = DevOpcode.IDENT_SEND_AEQSTART;

            // A microphone index of 128 or more has 128 subtracted before use, so 130 is sent as
            // 2.
            int mic_idx = (zone_param.mic_idx >= 128) ? (zone_param.mic_idx - 128) : zone_param.mic_idx;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                // Legacy byte 1 holds the microphone index (first reduced modulo NUMCHDSP_MAX) in
                // its low 4 bits, microphone check in bit 4 and the noisy-environment check in bit
                // 5. Bit 6 carries bUseXO on newer firmware, and bit 7 is set when a negative
                // level is supplied.
                mic_idx = mic_idx % CommonDef.NUMCHDSP_MAX;

                send_data[1] = Convert.ToByte((((zone_param.bCheckNoisyEnv) ? 1 : 0) << 5) + (((zone_param.bCheckMic ? 1 : 0) & 1) << 4) + ((mic_idx & 15) << 0));
                if (rev >= CommonDef.GetFWRevChange(RevChange.IDENT_LOADFROMBOARD))
                {
                    send_data[1] += Convert.ToByte((((bUseXO) ? 1 : 0) & 1) << 6);
                }

                if (rev >= CommonDef.GetFWRevChange(RevChange.IDENT_NEWPARAM))
                {
                    // Byte 30 collects option bits: bit 0 bUseXO, bit 2 bUsePerceptGain, bit 4
                    // bLevelCheck and bits 5..6 the sweep-length code. Each is added only from its
                    // own firmware revision.
                    send_data[30] += Convert.ToByte((((bUseXO) ? 1 : 0) & 1) << 0);
                    if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPT_SUBSWEEP))
                    {
                        send_data[30] += Convert.ToByte((((bUsePerceptGain) ? 1 : 0) & 1) << 2);
                    }

                    // Only a negative level is sent: zero, positive or null leaves the flag clear
                    // and bytes 31..34 zero. For example, -6 dB is sent as about 0.501.
                    if (level != null && level < 0.0)
                    {
                        send_data[1] += 128;
                        Array.Copy(BitConverter.GetBytes((Single)Math.Pow(10.0, level.Value / 20.0)), 0, send_data, 31, 4);
                    }
                }
                if (rev >= CommonDef.GetFWRevChange(RevChange.IRperLEVELCHECK))
                {
                    send_data[30] += (byte)((bLevelCheck) ? 0x10 : 0);
                }


                int i;
                int bank;
                int pos;
                int pos2;
                // Each output, and every pin in its repetition list, sets one bit in one of three
                // 4-byte bitmaps chosen by GetPerceptSide: side 0 from byte 2, side 1 from byte 6
                // and side 2 from byte 10. The byte is picked by pin / NUMCHDSP_MAX and the bit by
                // pin % NUMCHDSP_MAX. Repetition pins reuse their output's side, because the
                // lookup uses the output's type and xotype.
                foreach (OutputZonePresetParams opp in zone_param.output_list)
                {
                    i = opp.pin_idx;
                    bank = i / CommonDef.NUMCHDSP_MAX;
                    pos = i % CommonDef.NUMCHDSP_MAX;
                    pos2 = Utility.GetPerceptSide(opp.type, opp.xotype, true);
                    if (pos2 == 2)
                    {
                        send_data[2 + 8 + bank] += (byte)(1 << pos);
                    }
                    else if (pos2 == 1)
                    {
                        send_data[2 + 4 + bank] += (byte)(1 << pos);
                    }
                    else
                    {
                        send_data[2 + bank] += (byte)(1 << pos);
                    }
                    foreach (int rep in opp.repetition_list)
                    {
                        bank = rep / CommonDef.NUMCHDSP_MAX;
                        pos = rep % CommonDef.NUMCHDSP_MAX;
                        pos2 = Utility.GetPerceptSide(opp.type, opp.xotype, true);
                        if (pos2 == 2)
                        {
                            send_data[2 + 8 + bank] += (byte)(1 << pos);
                        }
                        else if (pos2 == 1)
                        {
                            send_data[2 + 4 + bank] += (byte)(1 << pos);
                        }
                        else
                        {
                            send_data[2 + bank] += (byte)(1 << pos);
                        }
                    }
                }

                // Writes the sweep range, then the microphone and noisy-environment thresholds
                // converted from dB to linear, as floats at bytes 14, 18, 22 and 26.
                Array.Copy(BitConverter.GetBytes((Single)sweep_freq_low), 0, send_data, 2 + 12, 4);
                Array.Copy(BitConverter.GetBytes((Single)sweep_freq_high), 0, send_data, 2 + 12 + 4, 4);
                Array.Copy(BitConverter.GetBytes((Single)(Math.Pow(10.0, ((double)zone_param.thMic / 20.0)))), 0, send_data, 2 + 12 + 8, 4);
                Array.Copy(BitConverter.GetBytes((Single)(Math.Pow(10.0, ((double)zone_param.thNoisyEnv / 20.0)))), 0, send_data, 2 + 12 + 12, 4);

                if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPT_SUBSWEEP))
                {
                    int swl = 0;
                    // Sweep-length code: 4096 gives 1, 8192 gives 2, 16384 gives 0 and 32768 gives
                    // 3. Any other length also gives 0, the same as 16384.
                    switch (sweep_len)
                    {
                        case 4096: swl = 1; break;
                        case 8192: swl = 2; break;
                        case 16384: swl = 0; break;
                        case 32768: swl = 3; break;
                    }
                    send_data[30] += (byte)(swl << 5);
                }

            }
            else
            {
                // Message-ID layout: microphone index as Int16 at 7..8, then flag byte 13 with
                // microphone check in bit 4, noisy environment in bit 5, bUseXO in bit 6 and bit 7
                // for a negative level.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((Int16)mic_idx), 0, send_data, 7, 2);
                send_data[13] = (byte)((zone_param.bCheckNoisyEnv ? 1 : 0) << 5);
                send_data[13] += (byte)(((zone_param.bCheckMic ? 1 : 0) & 1) << 4);
                send_data[13] += (byte)(((bUseXO ? 1 : 0) & 1) << 6);
                // level is nullable, so a null level compares false here and adds nothing.
                send_data[13] += (byte)((level < 0.0) ? 128 : 0);
                //2021/03/08
                if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPT_WEIGHTCHOERENCEPROTO))
                {
                    // From PERCEPT_WEIGHTCHOERENCEPROTO on, bGetSweep adds bits 1 and 2 to byte
                    // 13, and byte 551 is always set to 1, so for that firmware the frame must be
                    // at least 552 bytes.
                    if (bGetSweep) send_data[13] += 0x06; // 4 + 2
                    send_data[551] = 1;
                }
                Array.Copy(BitConverter.GetBytes((Single)sweep_freq_low), 0, send_data, 14, 4);
                Array.Copy(BitConverter.GetBytes((Single)sweep_freq_high), 0, send_data, 18, 4);
                Array.Copy(BitConverter.GetBytes((Single)(Math.Pow(10.0, ((double)zone_param.thMic / 20.0)))), 0, send_data, 22, 4);
                Array.Copy(BitConverter.GetBytes((Single)(Math.Pow(10.0, ((double)zone_param.thNoisyEnv / 20.0)))), 0, send_data, 26, 4);
                send_data[30] += (byte)((bUseXO ? 1 : 0) << 0);
                send_data[30] += (byte)((bUsePerceptGain ? 1 : 0) << 2);
                //2020/09/03
                if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPT_BMMIXER))
                {
                    // Firmware at or after PERCEPT_BMMIXER always gets bit 3 of byte 30 set.
                    send_data[30] += 0x08;
                }
                send_data[30] += (byte)((bLevelCheck ? 1 : 0) << 4);
                int swl = 0;
                switch (sweep_len)
                {
                    case 4096: swl = 1; break;
                    case 8192: swl = 2; break;
                    case 16384: swl = 0; break;
                    case 32768: swl = 3; break;
                }
                send_data[30] += (byte)(swl << 5);
                if (level != null && level < 0.0)
                {
                    Array.Copy(BitConverter.GetBytes((Single)Math.Pow(10.0, level.Value / 20.0)), 0, send_data, 31, 4);
                }

                //2021/09/30 rearrange number
                for (int i = 37; i < 549; i++)
                {
                    send_data[i] = 0xff;
                }
                #region 2021/08/30
                int ch = 37; // 1 + 16 + 4 * 5;
                // Home-theater zones write each output's pin into the group chosen by
                // GetHomeTheaterIndentGroup, at 37 + group*64 + 2*slot. The per-group counter
                // stops at 31, so a 33rd or later output in one group overwrites slot 31.
                // Repetition pins are not written in this mode.
                if (zone_param.isHomeTheaterZone)
                {
                    int[] numL = new int[8] { 0, 0, 0, 0, 0, 0, 0, 0, };
                    foreach (OutputZonePresetParams opp in zone_param.output_list)
                    {
                        PerceptIdentSpkGroup pisg = PerceptIdentSpkGroup.All;
                        int targetGroupA = 0;
                        Utility.GetHomeTheaterIndentGroup(opp.type, ref pisg, ref targetGroupA);
                        int idx = ch + targetGroupA * 64 + numL[targetGroupA] * 2;
                        Array.Copy(BitConverter.GetBytes((Int16)(opp.pin_idx)), 0, send_data, idx, sizeof(Int16));
                        numL[targetGroupA]++;
                        if (numL[targetGroupA] >= 32)
                        {
                            numL[targetGroupA] = 31;
                        }
                    }
                }
                else
                {
                    // Other zones use six groups from GetPerceptSide, starting at bytes 37, 101,
                    // 165, 229, 293 and 357, each filled in list order. Repetition pins follow
                    // their output into the same group. Each group has 32 slots, and the counters
                    // are not capped, so further entries run into the next group's bytes.
                    int num0 = 0;
                    int num1 = 0;
                    int num2 = 0;
                    int num3 = 0;
                    int num4 = 0;
                    int num5 = 0;
                    foreach (OutputZonePresetParams opp in zone_param.output_list)
                    {
                        int idx = 0;
                        int group = Utility.GetPerceptSide(opp.type, opp.xotype, false);
                        if (group == 5)
                        {
                            idx = 357 + 2 * num5;
                            num5++;
                        }
                        else if (group == 4)
                        {
                            idx = 293 + 2 * num4;
                            num4++;
                        }
                        else if (group == 3)
                        {
                            idx = 229 + 2 * num3;
                            num3++;
                        }
                        else if (group == 2)
                        {
                            idx = 165 + 2 * num2;
                            num2++;
                        }
                        else if (group == 1)
                        {
                            idx = 101 + 2 * num1;
                            num1++;
                        }
                        else
                        {
                            idx = 37 + 2 * num0;
                            num0++;
                        }
                        Array.Copy(BitConverter.GetBytes((Int16)(opp.pin_idx)), 0, send_data, idx, sizeof(Int16));
                        foreach (int rep in opp.repetition_list)
                        {
                            group = Utility.GetPerceptSide(opp.type, opp.xotype, false);
                            if (group == 5)
                            {
                                idx = 357 + 2 * num5;
                                num5++;
                            }
                            else if (group == 4)
                            {
                                idx = 293 + 2 * num4;
                                num4++;
                            }
                            else if (group == 3)
                            {
                                idx = 229 + 2 * num3;
                                num3++;
                            }
                            else if (group == 2)
                            {
                                idx = 165 + 2 * num2;
                                num2++;
                            }
                            else if (group == 1)
                            {
                                idx = 101 + 2 * num1;
                                num1++;
                            }
                            else
                            {
                                idx = 37 + 2 * num0;
                                num0++;
                            }
                            Array.Copy(BitConverter.GetBytes((Int16)(rep)), 0, send_data, idx, sizeof(Int16));
                        }
                    }
                }
                #endregion
            }


            return ErrorLog.SUCCESS;
        }
        //----------------------------------------------------------------------
        public static ErrorLog Create_SendNMIdentificationStart(ProtocolTypeMan protocol, uint rev, bool bUseXO, ZonePresetParams zone_param, Single sweep_freq_low, Single sweep_freq_high, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            // Always uses the legacy-style layout with no message ID. Byte 1 is built as in the
            // AEQ legacy branch, followed by the sweep range and the linear thresholds as floats
            // at bytes 2, 6, 10 and 14.
            len_send = LenSend.IDENT_SEND_NMSTART;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];
            send_data[0] = DevOpcode.IDENT_SEND_NMSTART;

            int mic_idx = (zone_param.mic_idx >= 128) ? (zone_param.mic_idx - 128) : zone_param.mic_idx;
            mic_idx = mic_idx % CommonDef.NUMCHDSP_MAX;

            send_data[1] = Convert.ToByte((((zone_param.bCheckNoisyEnv) ? 1 : 0) << 5) + (((zone_param.bCheckMic ? 1 : 0) & 1) << 4) + ((mic_idx & 15) << 0));
            if (rev >= CommonDef.GetFWRevChange(RevChange.IDENT_LOADFROMBOARD))
            {
                send_data[1] += Convert.ToByte((((bUseXO) ? 1 : 0) & 1) << 6);
            }

            Array.Copy(BitConverter.GetBytes((Single)sweep_freq_low), 0, send_data, 2, 4);
            Array.Copy(BitConverter.GetBytes((Single)sweep_freq_high), 0, send_data, 6, 4);
            Array.Copy(BitConverter.GetBytes((Single)(Math.Pow(10.0, ((double)zone_param.thMic / 20.0)))), 0, send_data, 10, 4);
            Array.Copy(BitConverter.GetBytes((Single)(Math.Pow(10.0, ((double)zone_param.thNoisyEnv / 20.0)))), 0, send_data, 14, 4);


            return ErrorLog.SUCCESS;
        }
        //----------------------------------------------------------------------
        public static ErrorLog Create_GetAEqIdentIR_deprecated(uint rev, int side, int ipkg, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            // A fixed three-byte request. The reply is 4112 bytes, or 4098 for firmware before
            // IDENT_GETIRINFO.
            len_send = 3;
            len_rcvd = 4112;
            if (rev < CommonDef.GetFWRevChange(RevChange.IDENT_GETIRINFO))
            {
                len_rcvd = 4098;
            }
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.IDENT_GET_IR;
            send_data[1] = (byte)(side & 15);
            send_data[2] = (byte)ipkg;
            return ErrorLog.SUCCESS;
        }
        //----------------------------------------------------------------------
        public static ErrorLog Create_GetAEqIdentIR(uint rev, int idMsg, int side, bool bGetSweep, int ipkg, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.IDENT_GET_IR;
            len_rcvd = LenRcvd.IDENT_ACK_IR;
            send_data = new byte[len_send];

            send_data[0] = DevOpcode.IDENT_GET_IR;
            Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
            // The side goes in the low 4 bits of byte 10, with bit 7 set for bGetSweep on newer
            // firmware.
            send_data[10] = (byte)(side & 15);

            if (rev >= CommonDef.GetFWRevChange(RevChange.PERCEPT_WEIGHTCHOERENCEPROTO))
            {
                send_data[10] += (byte)((bGetSweep) ? 128 : 0);
            }

            // The package index is a single byte before PERCEPT_WEIGHTCHOERENCEPROTO and an
            // unsigned 16-bit value at 11..12 from then on, so only the newer layout can carry
            // indexes above 255.
            if (rev < CommonDef.GetFWRevChange(RevChange.PERCEPT_WEIGHTCHOERENCEPROTO))
            {
                send_data[11] = (byte)ipkg;
            }
            else
            {
                Array.Copy(BitConverter.GetBytes((UInt16)ipkg), 0, send_data, 11, 2);
            }

            return ErrorLog.SUCCESS;
        }

        //----------------------------------------------------------------------
        //[en]無音確認（ゾーン登録されているマイクで計測するように変更）
        //[ja-JP]無音確認（ゾーン登録されているマイクで計測するように変更）
        //----------------------------------------------------------------------
        public static ErrorLog Create_SendPhaseCheckStart(ProtocolTypeMan protocol, uint rev, int idMsg, bool bStart, bool bEnableEval, bool bEnableMicCheck, int mic_idx, bool bCheckNoisyEnv, double snrNoisyEnv, List<int> outlist, double gain, ref byte[] send_data, ref int len_send, ref int len_rcvd, ref PayloadVerMan msg_ver)
        {
            // Starts or stops a phase check. In both layouts the top two bits of the mode byte
            // select the action: 01 starts with evaluation, 00 starts without it, and 11 stops.
            len_send = LenSend.IDENT_SEND_PHASECHECKSTART;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            msg_ver = PayloadVerMan.wMsgID;
            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                len_send = 21;
                msg_ver = PayloadVerMan.Standard;
            }


            send_data = new byte[len_send];
            send_data[0] = CommonDefLibrary.DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = CommonDefLibrary.DevOpcode.IDENT_SEND_PHASECHECKSTART;

            // As in the AEQ request, an index of 128 or more loses the 128 offset.
            if (mic_idx >= 128) mic_idx -= 128;

            if (rev < CommonDef.GetFWRevChange(RevChange.HLMSG))
            {
                mic_idx = mic_idx % CommonDef.NUMCHDSP_MAX;
                // Legacy byte 2 holds the microphone index in its low 6 bits, below the two mode
                // bits.
                send_data[2] = (byte)((mic_idx & 63) >> 0);

                if (bStart == true)
                {
                    if (bEnableEval == true)
                    {
                        send_data[2] += (byte)(0x01 << 6);
                    }
                    else
                    {
                        send_data[2] += (byte)(0x00 << 6);
                    }
                }
                else
                {
                    send_data[2] += (byte)(0x03 << 6);
                }

                // Each output pin sets bit pin % NUMCHDSP_MAX of byte 3 + pin / NUMCHDSP_MAX.
                foreach (int o in outlist)
                {
                    int bank = o / CommonDef.NUMCHDSP_MAX;
                    int pos = o % CommonDef.NUMCHDSP_MAX;

                    send_data[3 + bank] += (byte)(1 << pos);
                }

                // The gain goes to bytes 7..10 as linear amplitude. Byte 11 is 0 when microphone
                // checking is enabled and 1 when it is not.
                Array.Copy(BitConverter.GetBytes((Single)Math.Pow(10.0, (double)gain / 20.0)), 0, send_data, 3 + 4, 4);
                send_data[3 + 8] = (byte)((bEnableMicCheck == true) ? 0 : 1);
            }
            else
            {
                // Message-ID layout: microphone index as Int16 at 7..8, mode in bits 6..7 of byte
                // 13, linear gain at 14..17 and the inverted microphone-check flag at byte 18.
                // Newer firmware also puts the noisy-environment check in bit 1 of byte 18.
                Array.Copy(BitConverter.GetBytes(idMsg), 0, send_data, 2, 4);
                Array.Copy(BitConverter.GetBytes((Int16)mic_idx), 0, send_data, 7, 2);

                if (bStart == true)
                {
                    if (bEnableEval == true)
                    {
                        send_data[13] += (byte)(0x01 << 6);
                    }
                    else
                    {
                        send_data[13] += (byte)(0x00 << 6);
                    }
                }
                else
                {
                    send_data[13] += (byte)(0x03 << 6);
                }
                Array.Copy(BitConverter.GetBytes((Single)Math.Pow(10.0, (double)gain / 20.0)), 0, send_data, 14, 4);
                send_data[16 + 2] = (byte)((bEnableMicCheck == true) ? 0 : 1);

                if (rev >= CommonDef.GetFWRevChange(RevChange.PHASE_CHECKENV_etALT))
                {
                    send_data[16 + 2] += (byte)(((bCheckNoisyEnv == true) ? 1 : 0) << 1);
                }

                // Up to NUMCHDSP_MAX_HL output pins are written as Int16 from byte 19. Remaining
                // slots are set to 0xFFFF, and any further list entries are dropped.
                int num = Math.Min(CommonDef.NUMCHDSP_MAX_HL, outlist.Count);
                for (int i = 0; i < num; i++)
                {
                    System.Array.Copy(BitConverter.GetBytes((Int16)(outlist[i])), 0, send_data, 19 + 2 * i, sizeof(Int16));
                }
                for (int i = num; i < CommonDef.NUMCHDSP_MAX_HL; i++)
                {
                    send_data[19 + 2 * i] = 0xff;
                    send_data[19 + 2 * i + 1] = 0xff;
                }
                if (rev >= CommonDef.GetFWRevChange(RevChange.PHASE_CHECKENV_etALT))
                {
                    // The noisy-environment SNR threshold is sent as a linear float at bytes
                    // 83..86.
                    System.Array.Copy(BitConverter.GetBytes((Single)Math.Pow(10.0, (double)snrNoisyEnv / 20.0)), 0, send_data, 19 + 64, 4);
                }
            }

            return ErrorLog.SUCCESS;
        }

        //----------------------------------------------------------------------
        //ファンスピードの設定
        //----------------------------------------------------------------------
        public static ErrorLog Create_SendFanValue(CommonDefLibrary.ProtocolTypeMan protocol, byte[] fanval, ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            len_send = LenSend.DEVICE_SET_FANSPEED;
            len_rcvd = (protocol == ProtocolTypeMan.HighLevel) ? LenRcvd.MISC_SEND_ACKOK_HL : LenRcvd.MISC_SEND_ACKOK;
            send_data = new byte[len_send];

            send_data[0] = CommonDefLibrary.DevOpcode.SECONDARY_MSG_SET;
            send_data[1] = CommonDefLibrary.DevOpcode.DEVICE_SET_FANSPEED;

            // Handles at most eight fans. A value of 0xFF sets bit i of byte 2 and leaves byte 3+i
            // at zero; any other value is written to byte 3+i. For example, values {0xFF, 40} give
            // byte 2 = 0x01 and byte 4 = 40.
            for (int i = 0, num = Math.Min(8, fanval.Length); i < num; i++)
            {
                if (fanval[i] == 0xff)
                {
                    send_data[2] += (byte)(1 << i);
                }
                else
                {
                    send_data[3 + i] = fanval[i];
                }
            }


            return ErrorLog.SUCCESS;
        }

        //----------------------------------------------------------------------
        //ウィザードIDENTパラメータの取得
        //----------------------------------------------------------------------
        public static ErrorLog Create_GetWizardIdentParams(ref byte[] send_data, ref int len_send, ref int len_rcvd)
        {
            // A primary-opcode request with no arguments; every byte after byte 0 is zero.
            len_send = LenSend.DEPRECATED_GET_IDENTINFO;
            len_rcvd = LenRcvd.DEPRECATED_ACK_IDENTINFO;
            send_data = new byte[len_send];

            send_data[0] = CommonDefLibrary.DevOpcode.DEPRECATED_GET_IDENTINFO;
            return ErrorLog.SUCCESS;
        }

    }
}
