/*
 * Checks the device protocol from both ends: MsgFactory builds a request payload, a reply buffer
 * is filled by hand or copied from that request, and MsgParser is asked to read it back, once with
 * matching arguments and then with a wrong ack, channel, level, length or check byte. Frame wraps
 * a bare payload into a full packet, Reply lays out the message-ID reply header, and PutFloat
 * writes the single-precision values the replies carry. Most parsers are called with REV; tests
 * for older firmware pass a change constant minus one, the last revision before that layout
 * changed. Where a reply is built from a request's bytes, the test relies on the set message and
 * the device's answer sharing the same offsets.
 */
using System;
using System.Text;
using CommonDefLibrary;
using Shared;
using Xunit;

namespace veltaVik.Tests
{
    // The device protocol: requests built by MsgFactory, replies read by MsgParser, with a firmware
    // at the newest revision (the layouts with message ID).
    public class ProtocolTests
    {
        /// <summary>
        /// Passed wherever a factory or parser asks for a firmware revision, so the message-ID
        /// layouts are the ones chosen and checked.
        /// </summary>
        const uint REV = RevChange.DIGITALPRESENCE_fromCHANNEL;

        /// <summary>
        /// Builds the complete packet for a payload, sent from PC_ADDR. Only ParseReceivedPkg and
        /// Parse_WhoIsThere are given framed data here; every other parser takes the bare payload.
        /// </summary>
        static byte[] Frame(byte[] payload)
        {
            byte[] frame = null;
            // The factory allocates the frame through the ref argument, so frame starts as null.
            MsgFactory.CreateCompleteMessagePacket((byte)CommonDef.PC_ADDR, 1, payload, payload.Length, 0, true, ProtocolTypeMan.Standard, ref frame);
            return frame;
        }

        // a reply with message ID: [0] ack, [7..8] channel, [9] level
        static byte[] Reply(int len, byte ack, int ch, int lv)
        {
            byte[] r = new byte[len];
            r[0] = ack;
            // Bytes 1 to 6 stay zero, and the channel is written as a two-byte short in
            // BitConverter order. The tests pass level 1 for input-module replies and 0 for
            // output-module ones.
            Array.Copy(BitConverter.GetBytes((short)ch), 0, r, 7, 2);
            r[9] = (byte)lv;
            return r;
        }

        static void PutFloat(byte[] r, int pos, double v)
        {
            // The double is narrowed to float, so values read back are compared to a few decimal
            // places rather than exactly.
            Array.Copy(BitConverter.GetBytes((float)v), 0, r, pos, 4);
        }

        [Fact]
        public void FramedPacketIsBuiltAndCheckedBack()
        {
            byte[] payload = { DevOpcode.MISC_ACK_ETHINFO, 10, 20, 30, 40 };
            byte[] frame = Frame(payload);

            // The frame is the header, the payload and one trailing byte: for this five-byte
            // payload, SIZEOFHEADER + 6 bytes.
            Assert.Equal(CommonDef.SIZEOFHEADER + payload.Length + 1, frame.Length);
            // Byte 2 of the header holds the payload length minus one, here 4.
            Assert.Equal(payload.Length - 1, frame[2]);
            Assert.Equal(0x08, frame[4] & 0x0F);
            // The trailing byte equals the opcode plus 10 + 20 + 30 + 40, which here is the byte
            // sum of the payload.
            Assert.Equal((byte)(DevOpcode.MISC_ACK_ETHINFO + 100), frame[frame.Length - 1]);
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.ParseReceivedPkg(frame, frame.Length, payload.Length, payload[0]));

            byte[] bad = (byte[])frame.Clone();
            // A one-bit change in header byte 1 is reported as CHECKSUM, so the header is covered
            // by a check as well as the payload.
            bad[1] ^= 0x01;
            Assert.Equal(ErrorLog.CHECKSUM, MsgParser.ParseReceivedPkg(bad, bad.Length, payload.Length, payload[0]));
            bad = (byte[])frame.Clone();
            // This flips a bit in the third payload byte (the value 20), which also fails with
            // CHECKSUM.
            bad[CommonDef.SIZEOFHEADER + 2] ^= 0x10;
            Assert.Equal(ErrorLog.CHECKSUM, MsgParser.ParseReceivedPkg(bad, bad.Length, payload.Length, payload[0]));
            // An expected length one byte longer than the payload, or a received length of zero on
            // the next line, is refused.
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.ParseReceivedPkg(frame, frame.Length, payload.Length + 1, payload[0]));
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.ParseReceivedPkg(frame, 0, payload.Length, payload[0]));
        }

        [Fact]
        public void DiscoveryRequestAndReply()
        {
            byte[] req = null; int len_send = 0, len_rcvd = 0;
            MsgFactory.Create_WhoIsThere(ref req, ref len_send, ref len_rcvd);
            Assert.Equal(DevOpcode.BROADCAST_SEND_WHOISTHERE, req[0]);
            // Bytes 5 and 6 of the discovery request carry the default discovery port.
            Assert.Equal(Defines.DEFAULT_SWPORT_DISCOVERY, BitConverter.ToUInt16(req, 5));

            // Reply layout read by Parse_WhoIsThere: serial number at bytes 1 to 8, address at 9
            // to 12, flags at 13, firmware revision at 14 and 15, manufacturer at 17 and 18, name
            // from 19, MAC at 31 to 36 and port at 37 and 38.
            byte[] p = new byte[len_rcvd];
            p[0] = DevOpcode.BROADCAST_ACK_WHOISTHERE;
            Array.Copy(BitConverter.GetBytes(0x0102030405060708UL), 0, p, 1, 8);
            Array.Copy(new byte[] { 127, 0, 0, 1 }, 0, p, 9, 4);
            p[13] = 0x80 | 0x04;                                // software mock, DHCP
            Array.Copy(BitConverter.GetBytes((ushort)REV), 0, p, 14, 2);
            Array.Copy(BitConverter.GetBytes((ushort)MANID.SOLNEREX), 0, p, 17, 2);
            // The rest of the name field up to byte 30 stays zero, and the parsed name is "AMP-1"
            // without those bytes.
            Encoding.ASCII.GetBytes("AMP-1", 0, 5, p, 19);
            Array.Copy(new byte[] { 2, 0, 0, 0, 0, 9 }, 0, p, 31, 6);
            Array.Copy(BitConverter.GetBytes((ushort)40123), 0, p, 37, 2);
            byte[] frame = Frame(p);

            DiscoverdDeviceInfoMsgMan info = new DiscoverdDeviceInfoMsgMan();
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_WhoIsThere(frame, frame.Length, info));
            Assert.Equal(0x0102030405060708UL, info.SN);
            Assert.Equal(new byte[] { 127, 0, 0, 1 }, info.address);
            Assert.Equal((int)REV, info.fw_rev);
            Assert.Equal(MANID.SOLNEREX, info.man_id);
            Assert.Equal("AMP-1", info.name);
            Assert.Equal(new byte[] { 2, 0, 0, 0, 0, 9 }, info.mac);
            Assert.True(info.bDHCP);
            Assert.True(info.isSWMock);
            Assert.Equal(40123, info.port);

            // Raising the trailing byte by one breaks the frame's check, so the discovery reply is
            // refused.
            frame[frame.Length - 1]++;
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.Parse_WhoIsThere(frame, frame.Length, new DiscoverdDeviceInfoMsgMan()));
        }

        [Fact]
        public void InitInfoRepliesAreRead()
        {
            // board info as written to the device reads back the same, licence word included
            BoardInfo bi = new BoardInfo();
            bi.SN = 0x00A1B2C3D4E5F607UL;
            bi.manufacturer_id = (ushort)MANID.SOLNEREX;
            bi.num_HW_in = 4;
            bi.num_HW_out = 8;
            // Called only after the channel counts are set on the board info.
            bi.InitAllocPINVect();
            ulong lic = 1UL << (int)LicenceEnum.NoiseMasking;
            byte[] d = null; int len_send = 0, len_rcvd = 0;
            MsgFactory.Create_SetDeviceBoardInfo(ProtocolTypeMan.Standard, bi, lic, ref d, ref len_send, ref len_rcvd);
            Assert.Equal(DevOpcode.DEVINFO_SET_BOARDINFO, d[0]);
            // The licence word at byte 153 of the set message is not stored as the plain value,
            // yet the parser hands the plain word back in firstlic.
            Assert.NotEqual(lic, BitConverter.ToUInt64(d, 153));
            // The set message is reused as the device's answer by swapping only the opcode, so
            // both share one layout.
            d[0] = DevOpcode.DEVINFO_ACK_BOARDINFO;
            BoardInfo got = new BoardInfo();
            ulong firstlic = 0;
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDeviceBoardInfo(REV, d, d.Length, ref got, ref firstlic));
            Assert.Equal(bi.SN, got.SN);
            Assert.Equal(bi.manufacturer_id, got.manufacturer_id);
            Assert.Equal(4, got.num_HW_in);
            Assert.Equal(8, got.num_HW_out);
            Assert.Equal(lic, firstlic);

            // ethernet info
            byte[] r = new byte[LenRcvd.MISC_ACK_ETHINFO];
            r[0] = DevOpcode.MISC_ACK_ETHINFO;
            // Address at bytes 1 to 4, mask at 5 to 8, four more bytes at 9 to 12 that are not
            // checked, then the MAC at 13 to 18; byte 21 set to 1 gives bUseDHCP.
            Array.Copy(new byte[] { 127, 0, 0, 1, 255, 255, 255, 0, 127, 0, 0, 254, 2, 0, 0, 0, 0, 9 }, 0, r, 1, 18);
            r[21] = 1;
            DeviceCommInfo comm = new DeviceCommInfo();
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetEthernetInfo(r, r.Length, comm));
            Assert.Equal(new byte[] { 127, 0, 0, 1 }, comm.Address);
            Assert.Equal(new byte[] { 255, 255, 255, 0 }, comm.subnetmask);
            Assert.Equal(new byte[] { 2, 0, 0, 0, 0, 9 }, comm.macaddress);
            Assert.True(comm.bUseDHCP);

            // DSP ready
            r = new byte[LenRcvd.DEVICE_ACK_DSPREADY];
            r[0] = DevOpcode.SECONDARY_MSG_ACK;
            r[1] = DevOpcode.DEVICE_ACK_DSPREADY;
            // Flag byte 0x01 gives ready and not in standby; the clock value 300 sits in bytes 3
            // and 4.
            r[2] = 0x01;
            Array.Copy(BitConverter.GetBytes((short)300), 0, r, 3, 2);
            // The starting values (standby true, restart -1) show that the parser overwrites them;
            // restart comes back as 0 from the zero bytes.
            bool bReady = false, bStandby = true; int clock = 0, restart = -1;
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDevicePowerStatus(REV, r, r.Length, ref bReady, ref bStandby, ref clock, ref restart));
            Assert.True(bReady);
            Assert.False(bStandby);
            Assert.Equal(300, clock);
            Assert.Equal(0, restart);
        }

        [Fact]
        public void KeepAliveStatusRequestAndReply()
        {
            KeepAliveParamsMan ka = new KeepAliveParamsMan();
            byte[] req = null; int len_send = 0, len_rcvd = 0;
            MsgFactory.Create_GetStreamingStatus(REV, 77, GetRTInfoMan.KeepAlive, ka, ref req, ref len_send, ref len_rcvd);
            Assert.Equal(DevOpcode.MISC_GET_REALTIMEINFO, req[0]);
            // Bytes 2 to 5 carry the message ID 77, and bit 7 of byte 17 is set for a keep-alive
            // request.
            Assert.Equal(77u, BitConverter.ToUInt32(req, 2));
            Assert.Equal(0x80, req[17] & 0x80);
            Assert.Equal(LenRcvd.MISC_ACK_STREAMINGST, len_rcvd);

            byte[] r = new byte[len_rcvd];
            r[0] = DevOpcode.MISC_ACK_STREAMINGST;
            r[13] = 0x01 | 0x20;                               // streaming, standby
            r[14] = 45;                                        // temperature
            // The CPU load is a short at bytes 16 and 17, read back as 612.
            Array.Copy(BitConverter.GetBytes((short)612), 0, r, 16, 2);
            r[18] = 1 << 4;                                    // 96 kHz
            RealTimeInfoMan rt = new RealTimeInfoMan();
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetStreamingStatus(REV, GetRTInfoMan.KeepAlive, GetRTBlockInfoMan.NONE, 0, r, r.Length, ref rt));
            Assert.True(rt.bStreaming);
            Assert.True(rt.bStandBy);
            Assert.Equal(45, rt.curr_temp);
            Assert.Equal(612, rt.cpu_load);
            Assert.Equal(96000, rt.dante_sample_rate);

            // With the opcode cleared, the same buffer is refused.
            r[0] = 0;
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.Parse_GetStreamingStatus(REV, GetRTInfoMan.KeepAlive, GetRTBlockInfoMan.NONE, 0, r, r.Length, ref rt));

            // older firmware: the meters are 10 bits, low byte and 2 high bits
            r = new byte[28];
            r[0] = DevOpcode.MISC_ACK_STREAMINGST;
            r[3] = 10; r[7] = 0x03;                            // vu3[0] = 10 + 3 * 256
            r[8] = 44; r[16] = 0x01;                           // vu1[0] = 44 + 256
            // Worked example: vu3[0] takes low byte 10 from byte 3 and high bits 3 from byte 7,
            // giving 778; vu1[0] takes 44 from byte 8 and 1 from byte 16, giving 300.
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetStreamingStatus(612, GetRTInfoMan.KeepAlive, GetRTBlockInfoMan.NONE, 0, r, r.Length, ref rt));
            Assert.Equal(778, rt.vu3[0]);
            Assert.Equal(300, rt.vu1[0]);

            // clip flags, one bit a channel, and the 10-bit meters of the 8-channel custom block
            r = new byte[114];
            r[0] = DevOpcode.MISC_ACK_STREAMINGST;
            r[28] = 0x7F;                                      // channels 0 to 6 clip
            r[112] = 0x03;
            r[70] = 10; r[78] = 0x02;                          // vu1[0] = 10 + 2 * 256
            // A new RealTimeInfoMan, so every checked field comes from this parse alone.
            rt = new RealTimeInfoMan();
            // The rev612 reader is called directly with the CLIPPINIO revision and the 8-channel
            // block; flag1 comes from byte 28 and flag3 from byte 112, and vu1[0] is 10 + 2 × 256
            // = 522.
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetStreamingStatus_rev612(RevChange.CLIPPINIO, false, GetRTBlockInfoMan.CHBLOCK_8CH, 0, r, r.Length, ref rt));
            Assert.Equal(0x7F, rt.flag1[0]);
            Assert.Equal(0x03, rt.flag3[0]);
            Assert.Equal(522, rt.vu1[0]);
        }

        [Fact]
        public void GainDelaySetAndGet()
        {
            bool[] vch = new bool[8];
            vch[2] = true;
            byte[] req; int len_send, len_rcvd;
            // Byte 1 is the channel mask (only channel 2 set, so 0x04), byte 2 is 1 for this call,
            // and bytes 3 to 6 hold 0.5 as a float.
            MsgFactory.Create_SendGainDelay(ProtocolTypeMan.Standard, vch, vch.Length, 0.5, true, 0, out req, out len_send, out len_rcvd);
            Assert.Equal(DevOpcode.INMOD_SET_GAINDELAY, req[0]);
            Assert.Equal(0x04, req[1]);
            Assert.Equal(1, req[2]);
            Assert.Equal(0.5f, BitConverter.ToSingle(req, 3));
            // The second call, with false and 1, uses the output-module opcode and puts 0 in byte
            // 2.
            MsgFactory.Create_SendGainDelay(ProtocolTypeMan.Standard, vch, vch.Length, 2.5, false, 1, out req, out len_send, out len_rcvd);
            Assert.Equal(DevOpcode.OUTMOD_SET_GAINDELAY, req[0]);
            Assert.Equal(0, req[2]);

            // the input module data carries gain and delay
            byte[] r = Reply(LenRcvd.INMOD_ACK_DATA, DevOpcode.INMOD_ACK_DATA, 2, 1);
            r[(int)DevGWIdx.GATE_WINDOW] = 1 << 3;              // gain on, delay bypassed
            // A linear gain of -0.5 reads back as -6.02 dB (20·log10 0.5) with phase inverted, so
            // the sign carries the polarity.
            PutFloat(r, (int)DevGWIdx.PARAM_GAIN, -0.5);
            PutFloat(r, (int)DevGWIdx.PARAM_DELAY, 2.5);
            // An int of -1 in the zone field reads back as uint.MaxValue.
            Array.Copy(BitConverter.GetBytes(-1), 0, r, (int)DevGWIdx.IN_ZONE_ID, 4);
            ParseInMod_TmpData tmp = new ParseInMod_TmpData(48000, 8, 8);
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetInModuleDataFromDSP(REV, FWType.NOS, 1, 2, r, r.Length, ref tmp));
            Assert.Equal(-6.02, tmp.gain.param.gain, 2);
            Assert.True(tmp.gain.param.bPhaseInv);
            Assert.False(tmp.gain.bBypass);
            Assert.Equal(2.5, tmp.delay.param.delay_time, 5);
            Assert.True(tmp.delay.bBypass);
            Assert.Equal(uint.MaxValue, tmp.module_param.param.zone_id);

            // The parser is given (level, channel): channel 3 against a reply for channel 2, or
            // level 0 against level 1, is refused.
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.Parse_GetInModuleDataFromDSP(REV, FWType.NOS, 1, 3, r, r.Length, ref tmp));
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.Parse_GetInModuleDataFromDSP(REV, FWType.NOS, 0, 2, r, r.Length, ref tmp));
        }

        [Fact]
        public void MixerSetAndGet()
        {
            MixerMap map = new MixerMap(16);
            map.mixer_val[0] = 50;
            map.mixer_val[9] = 12.5;
            map.input[9] = true;
            map.mixer_sub[1] = true;
            byte[] req; int len_send, len_rcvd; PayloadVerMan ver;
            // Message ID 5 goes in bytes 2 to 5 and channel 3 in bytes 7 and 8, the same places as
            // in the replies.
            MsgFactory.Create_SendInModuleMixerXoMap(ProtocolTypeMan.Standard, REV, 5, 3, 0, false, map, out req, out len_send, out len_rcvd, out ver);
            Assert.Equal(DevOpcode.INMOD_SET_MIXERXOMAP, req[0]);
            Assert.Equal(5, BitConverter.ToInt32(req, 2));
            Assert.Equal(3, BitConverter.ToInt16(req, 7));

            // the device answers a get with the same layout
            byte[] r = new byte[LenRcvd.INMOD_ACK_MIXERXOMAP];
            // The answer is built from the request's bytes; byte 9 is then set to 0 so that it
            // matches the level 0 given to the parser.
            Array.Copy(req, r, Math.Min(req.Length, r.Length));
            r[0] = DevOpcode.INMOD_ACK_MIXERXOMAP;
            r[9] = 0;
            ParseInMod_TmpData tmp = new ParseInMod_TmpData(48000, 16, 16);
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetInModuleMixerXoMap(REV, FWType.NOS, 0, 3, r, r.Length, ref tmp, new MixerMap[0]));
            Assert.Equal(50, tmp.mixer.param.map.mixer_val[0]);
            Assert.Equal(12.5, tmp.mixer.param.map.mixer_val[9]);
            Assert.True(tmp.mixer.param.map.input[9]);
            Assert.False(tmp.mixer.param.map.input[0]);
            Assert.True(tmp.mixer.param.map.mixer_sub[1]);

            // The same reply asked for as channel 4 is refused.
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.Parse_GetInModuleMixerXoMap(REV, FWType.NOS, 0, 4, r, r.Length, ref tmp, new MixerMap[0]));

            // firmware before the 16-channel change answers the input module with 8 mixer values
            uint rev8 = RevChange._16CHANNEL - 1;
            int len8 = 0;
            // The get request is built only to learn len8, the reply length this older revision
            // expects.
            MsgFactory.Create_GetInModuleDataFromDSP(rev8, 0, 0, 3, 1, FWType.NOS, ref req, ref len_send, ref len8, ref ver);
            r = new byte[len8];
            // Every byte is 2 except the opcode and the last byte, whose 50 comes back as
            // mixer_val[7] = 25.
            for (int i = 0; i < len8; i++) r[i] = 2;
            r[0] = DevOpcode.INMOD_ACK_DATA;
            r[len8 - 1] = 50;
            tmp = new ParseInMod_TmpData(48000, 16, 16);
            MixerMap[] xo = new MixerMap[16];
            for (int i = 0; i < xo.Length; i++) xo[i] = new MixerMap(16);
            // The return value of the deprecated reader is not checked; only the mixer value is.
            MsgParser.Parse_GetInModuleDataFromDSP_deprecated(rev8, FWType.NOS, 0, 3, r, r.Length, ref tmp, xo);
            Assert.Equal(25, tmp.mixer.param.map.mixer_val[7]);
        }

        [Fact]
        public void EQGetAndSet()
        {
            byte[] req; int len_send, len_rcvd; PayloadVerMan ver;
            // Message ID 9 at bytes 2 to 5, channel 3 at 7 and 8, level 1 at byte 9; byte 10 is
            // 0x80 for the plain EQ and 0x40 for the percept EQ, as the request at the end of this
            // test shows.
            MsgFactory.Create_GetEQParams(REV, 9, ApplicationTab.eqin1, false, 1, 3, out req, out len_send, out len_rcvd, out ver);
            Assert.Equal(DevOpcode.IOMOD_GET_EQ, req[0]);
            Assert.Equal(9, BitConverter.ToInt32(req, 2));
            Assert.Equal(3, BitConverter.ToInt16(req, 7));
            Assert.Equal(1, req[9]);
            Assert.Equal(0x80, req[10]);
            Assert.Equal(PayloadVerMan.wMsgID, ver);

            // a PEQ5 reply for the input side: band 0 on, bell +6 dB, Q 1.4 at 1 kHz
            byte[] r = Reply(len_rcvd, DevOpcode.IOMOD_ACK_EQ, 3, 1);
            r[10] = 0x80;
            r[13] = 0x08 | 1;
            // Byte 14 is the band-enable mask: only band 0 is on, so peq5[1] stays disabled.
            r[14] = 0x01;
            r[18] = (byte)EQFilterType.Bell_Buttw;
            // Per-band floats start at offset 13: linear gains from +35, Q values from +155 and
            // frequencies from +275, four bytes a band. Bands other than 0 get gain 1 (0 dB), Q
            // 0.7 and 100, 200 … Hz.
            for (int i = 0; i < CommonDef.NUMBAND_PEQ5; i++)
            {
                PutFloat(r, 13 + 35 + i * 4, 1);
                PutFloat(r, 13 + 155 + i * 4, 0.7);
                PutFloat(r, 13 + 275 + i * 4, 100 * (i + 1));
            }
            // 10^(6/20) ≈ 1.995 linear, read back as 6 dB.
            PutFloat(r, 13 + 35, Math.Pow(10, 6 / 20.0));
            PutFloat(r, 13 + 155, 1.4);
            PutFloat(r, 13 + 275, 1000);
            EQChannelParams eq_in = new EQChannelParams(48000, EQType.PEQ5p2);
            EQChannelParams eq_out = null;
            bool bypass = true;
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetEQParams(REV, 1, 3, 48000, r, r.Length, ref eq_in, ref eq_out, ref bypass));
            Assert.False(bypass);
            Assert.Equal(EQType.PEQ5p2, eq_in.curr_eq);
            Assert.True(eq_in.peq5[0].enable);
            Assert.False(eq_in.peq5[1].enable);
            Assert.Equal(6.0, eq_in.peq5[0].gain, 3);
            Assert.Equal(1.4, eq_in.peq5[0].Q, 3);
            Assert.Equal(1000.0, eq_in.peq5[0].freq, 3);
            // The same reply read as level 0 is refused.
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.Parse_GetEQParams(REV, 0, 3, 48000, r, r.Length, ref eq_in, ref eq_out, ref bypass));

            // set band 0 of channel 1: gain, Q and frequency of the band follow the header
            bool[] vch = new bool[8];
            vch[1] = true;
            bool[] vBand = new bool[CommonDef.NUMBAND_PEQ5];
            vBand[0] = true;
            MsgFactory.Create_SendMultiEQFilter(ProtocolTypeMan.Standard, REV, vch, vch.Length, vBand, vBand.Length, ApplicationTab.eqin1, EQType.PEQ5p2, eq_in, out req, out len_send, out len_rcvd);
            // The set is one header plus one block of taps for the single band selected.
            Assert.Equal(LenSend.IOMOD_SET_EQMULTI_HEADER + LenSend.IOMOD_SET_EQMULTI_TAPS, len_send);
            Assert.Equal(DevOpcode.IOMOD_SET_EQMULTI, req[0]);
            // Byte 1 is the channel mask (channel 1 gives 0x02) and byte 2 the band mask (band 0
            // gives 0x01).
            Assert.Equal(0x02, req[1]);
            Assert.Equal(0x01, req[2]);
            int pos = LenSend.IOMOD_SET_EQMULTI_HEADER;
            // A band starts with one byte, bit 6 plus the filter type, then the gain as linear
            // float at +1, Q at +5 and frequency at +9.
            Assert.Equal((1 << 6) | (int)EQFilterType.Bell_Buttw, req[pos]);
            Assert.Equal(Math.Pow(10, 6 / 20.0), BitConverter.ToSingle(req, pos + 1), 4);
            Assert.Equal(1.4, BitConverter.ToSingle(req, pos + 5), 4);
            Assert.Equal(1000.0, BitConverter.ToSingle(req, pos + 9), 2);

            // before the ripple change the bands follow a 7-byte header
            MsgFactory.Create_SendMultiEQFilter(ProtocolTypeMan.Standard, RevChange.PROTnRIPPLE - 1, vch, vch.Length, vBand, vBand.Length, ApplicationTab.eqin1, EQType.PEQ5p2, eq_in, out req, out len_send, out len_rcvd);
            Assert.Equal(7 + LenSend.IOMOD_SET_EQMULTI_TAPS, len_send);
            Assert.Equal(1000.0, BitConverter.ToSingle(req, 7 + 9), 2);

            // the percept EQ is asked for apart from the plain EQ
            MsgFactory.Create_GetEQParams(REV, 9, ApplicationTab.perceptin, false, 1, 3, out req, out len_send, out len_rcvd, out ver);
            Assert.Equal(0x40, req[10]);
        }

        [Fact]
        public void OutputModuleFirLengthReadAsSent()
        {
            // firmware before the hardware presets reports the FIR length of an output in its module data
            foreach (uint rev in new uint[] { RevChange._16CHANNEL - 1, RevChange.HWPRESET - 1 })
            {
                FIRChannelParams fir = new FIRChannelParams(0, 48000);
                fir.system.len = FIRFilterLen._512;
                byte[] req; int len_send, len_rcvd;
                // Bytes 2 and 3 of the FIR set request carry the length code; they are copied into
                // bytes 802 and 803 of a 1024-byte reply filled with 1s, and the reader must give
                // back _512.
                MsgFactory.Create_SendFIRFilter(ProtocolTypeMan.Standard, rev, 1, new bool[8], 8, fir, out req, out len_send, out len_rcvd);
                byte[] r = new byte[1024];
                for (int i = 0; i < r.Length; i++) r[i] = 1;
                r[0] = DevOpcode.OUTMOD_ACK_DATA;
                r[802] = req[2];
                r[803] = req[3];
                ParseOutMod_TmpData tmp = new ParseOutMod_TmpData(48000);
                XOVERBandParams xo = new XOVERBandParams();
                bool bypass = false;
                MsgParser.Parse_GetOutModuleDataFromDSP_deprecated(rev, FWType.NOS, 0, 0, r, r.Length, ref tmp, ref xo, ref bypass);
                Assert.Equal(FIRFilterLen._512, tmp.fir.param.system.len);
            }
        }

        [Fact]
        public void CrossoverSetAndGet()
        {
            XOVERBandParams xo = new XOVERBandParams();
            xo.shape = FilterShape.BP;
            xo.prot1 = XoverProt.Linkwitz;
            xo.prot2 = XoverProt.Butterworth;
            xo.slope1 = FilterSlope._24dBoct;
            xo.slope2 = FilterSlope._12dBoct;
            xo.freq1 = 80;
            xo.freq2 = 2000;
            xo.phase_inv = true;
            byte[] req = null; int len_send = 0, len_rcvd = 0;
            MsgFactory.Create_SendXOVERFilter(ProtocolTypeMan.Standard, 2, xo, ref req, ref len_send, ref len_rcvd);
            Assert.Equal(DevOpcode.OUTMOD_SET_XOVER, req[0]);
            // Byte 1 is the output-channel mask, 0x04 for channel 2; a channel of -1 makes the
            // factory return an error.
            Assert.Equal(0x04, req[1]);
            Assert.NotEqual(ErrorLog.SUCCESS, MsgFactory.Create_SendXOVERFilter(ProtocolTypeMan.Standard, -1, xo, ref req, ref len_send, ref len_rcvd));

            // the output module data carries the crossover as it was set, from byte 15
            byte[] r = Reply(LenRcvd.OUTMOD_ACK_DATA, DevOpcode.OUTMOD_ACK_DATA, 2, 0);
            r[13] = 0x01;
            // Request bytes 2 to 11, the crossover as it was set, are placed at bytes 15 to 24 of
            // the module data.
            Array.Copy(req, 2, r, 15, 10);
            ParseOutMod_TmpData tmp = new ParseOutMod_TmpData(48000);
            XOVERBandParams got = new XOVERBandParams();
            bool bypass = true;
            MsgParser.Parse_GetOutModuleDataFromDSP(REV, FWType.NOS, 0, 2, r, r.Length, ref tmp, ref got, ref bypass);
            Assert.False(bypass);
            Assert.Equal(FilterShape.BP, got.shape);
            Assert.Equal(XoverProt.Linkwitz, got.prot1);
            Assert.Equal(XoverProt.Butterworth, got.prot2);
            Assert.Equal(FilterSlope._24dBoct, got.slope1);
            Assert.Equal(FilterSlope._12dBoct, got.slope2);
            Assert.Equal(80.0, got.freq1, 3);
            Assert.Equal(2000.0, got.freq2, 3);
            Assert.True(got.phase_inv);
            // Reading the same reply as channel 1 is refused.
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.Parse_GetOutModuleDataFromDSP(REV, FWType.NOS, 0, 1, r, r.Length, ref tmp, ref got, ref bypass));

            // a low-pass and a high-pass read back as they were sent, each with its own prototype
            foreach (FilterShape shape in new[] { FilterShape.LP, FilterShape.HP })
            {
                xo.shape = shape;
                MsgFactory.Create_SendXOVERFilter(ProtocolTypeMan.Standard, 2, xo, ref req, ref len_send, ref len_rcvd);
                Array.Copy(req, 2, r, 15, 10);
                MsgParser.Parse_GetOutModuleDataFromDSP(REV, FWType.NOS, 0, 2, r, r.Length, ref tmp, ref got, ref bypass);
                Assert.Equal(shape, got.shape);
                // For a high-pass, the prototype sent is prot2, and it comes back in prot1.
                Assert.Equal(shape == FilterShape.LP ? xo.prot1 : xo.prot2, got.prot1);
            }

            // so does the dynamic EQ's side-chain filter, from the flags byte of its set message
            EQDynamicChannelParams eqdyn = new EQDynamicChannelParams(48000);
            PayloadVerMan ver = PayloadVerMan.Standard;
            foreach (FilterShape shape in new[] { FilterShape.LP, FilterShape.HP, FilterShape.BP })
            {
                eqdyn.sidech.shape = shape;
                MsgFactory.Create_SendEQDynamic(ProtocolTypeMan.Standard, REV, 1, 0, new bool[8], false, eqdyn, ref req, ref len_send, ref len_rcvd, ref ver);
                // Byte 14 of the dynamic EQ set message, which holds the side-chain shape, is
                // copied to byte 175 of the module data.
                r[175] = req[14];
                MsgParser.Parse_GetOutModuleDataFromDSP(REV, FWType.NOS, 0, 2, r, r.Length, ref tmp, ref got, ref bypass);
                Assert.Equal(shape, tmp.eqdyn.param.sidech.shape);
            }
        }

        [Fact]
        public void ReplyWithWrongAckIsRefused()
        {
            byte[] r = new byte[LenRcvd.DEVINFO_ACK_IDNAME];
            r[0] = DevOpcode.DEVINFO_ACK_IDNAME;
            // The ID is read from byte 9 and the name from byte 10 on.
            r[9] = 7;
            Encoding.ASCII.GetBytes("ROOM", 0, 4, r, 10);
            DeviceInfo info = new DeviceInfo();
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDeviceNameAndID(r, r.Length, info));
            Assert.Equal(7, info.comm_info.ID);
            Assert.Equal("ROOM", info.Name);

            r[0] = DevOpcode.DEVINFO_ACK_BOARDINFO;
            info = new DeviceInfo();
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.Parse_GetDeviceNameAndID(r, r.Length, info));
            // When the ack is wrong, the name is not filled from the buffer.
            Assert.NotEqual("ROOM", info.Name);

            // a secondary reply with another secondary ack
            r = new byte[LenRcvd.DEVICE_ACK_DSPREADY];
            r[0] = DevOpcode.SECONDARY_MSG_ACK;
            // The secondary frame is right but the secondary opcode belongs to another reply, so
            // it is refused.
            r[1] = DevOpcode.DEVICE_ACK_BOARDGAIN;
            bool bReady = false, bStandby = false; int clock = 0, restart = 0;
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.Parse_GetDevicePowerStatus(REV, r, r.Length, ref bReady, ref bStandby, ref clock, ref restart));

            // an EQ reply of another kind, and a custom EQ where a standard one was asked
            r = Reply(LenRcvd.IOMOD_ACK_EQ, DevOpcode.IOMOD_ACK_FIRFILTER, 0, 0);
            EQChannelParams eq_in = null, eq_out = null; bool bypass = false;
            Assert.NotEqual(ErrorLog.SUCCESS, MsgParser.Parse_GetEQParams(REV, 0, 0, 48000, r, r.Length, ref eq_in, ref eq_out, ref bypass));
            r[0] = DevOpcode.IOMOD_ACK_EQCUSTOM;
            // A custom-EQ ack gets its own result code, not a generic failure, so the caller can
            // tell the two cases apart.
            Assert.Equal(ErrorLog.GETPARAMS_ISEQCUSTOM, MsgParser.Parse_GetEQParams(REV, 0, 0, 48000, r, r.Length, ref eq_in, ref eq_out, ref bypass));
        }

        [Fact]
        public void FirmwareRecord()
        {
            byte[] data = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] req = null; int len_send = 0, len_rcvd = 0;
            MsgFactory.Create_SendRecordFirmware(ProtocolTypeMan.Standard, 1, 0x12345, SendRecordType.for_DSP, 3, true, data, data.Length, ref req, ref len_send, ref len_rcvd);
            // A 4-byte header comes before the record data.
            Assert.Equal(4 + data.Length, len_send);
            Assert.Equal(DevOpcode.MISC_SEND_RECORDFW, req[0]);
            // Only the low 16 bits of the address 0x12345 are stored, giving 0x2345.
            Assert.Equal(0x2345, BitConverter.ToUInt16(req, 1));
            Assert.Equal((1 << 6) | (1 << 4) | 0x08 | 3, req[3]);       // FW 1, clear flash, DSP record, type 3
            Assert.Equal(data, new ArraySegment<byte>(req, 4, data.Length));
            Assert.Equal(LenRcvd.MISC_SEND_ACKOK, len_rcvd);
        }

        [Fact]
        public void AdvancedBoardInfoIsWrittenOverThePageRead()
        {
            // the hardware-fix revision is set on the page read from the device: what the set
            // does not write stays as the device sent it
            byte[] r = new byte[LenRcvd.DEVINFO_ACK_ADVBOARDINFO];
            r[0] = DevOpcode.DEVINFO_ACK_ADVBOARDINFO;
            // Byte 1 is the page index, the same 1 that is passed to the parser and to the factory
            // below.
            r[1] = 1;
            // A marker at byte 146 that no field is set from; the hardware-fix revision is an int
            // at bytes 154 to 157, and the last two bytes hold the revision.
            r[146] = 0x5A;
            Array.Copy(BitConverter.GetBytes(3), 0, r, 154, 4);
            Array.Copy(BitConverter.GetBytes((ushort)REV), 0, r, r.Length - 2, 2);
            DeviceInfo info = new DeviceInfo();
            info.boardInfo.num_HW_in = info.boardInfo.num_HW_out = 2;
            // Vectors are allocated after the channel counts are set, before the page is parsed
            // into them.
            info.boardInfo.InitAllocVect();
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDeviceAdvancedBoardInfo(REV, r, r.Length, 1, info));
            Assert.Equal(3, info.boardInfo.HWFix_Revision);

            info.boardInfo.HWFix_Revision = 5;
            byte[] req = null; int len_send = 0, len_rcvd = 0;
            // The page read from the device is given as the base of the set message, so byte 146
            // is carried over and only the fields written change.
            MsgFactory.Create_SetDeviceAdvancedBoardInfo(ProtocolTypeMan.Standard, REV, info, r, 1, ref req, ref len_send, ref len_rcvd);
            Assert.Equal(DevOpcode.DEVINFO_SET_ADVBOARDINFO, req[0]);
            Assert.Equal(1, req[1]);
            Assert.Equal(0x5A, req[146]);
            Assert.Equal(5, BitConverter.ToInt32(req, 154));
            // The page passed in still holds its marker after the set is built.
            Assert.Equal(0x5A, r[146]);
        }

        [Fact]
        public void LicenceWordIsKeyedBySerialNumber()
        {
            ulong sn = 0x00A1B2C3D4E5F607UL;
            ulong lic = (1UL << (int)LicenceEnum.NoiseMasking) | (1UL << (int)LicenceEnum.Bluetooth);
            ulong crypt = LicenceManager.CryptLicence(sn, lic);
            // The encoded word differs from the plain one, and only the same serial number decodes
            // it; with sn + 1 the result is 0.
            Assert.NotEqual(lic, crypt);
            Assert.Equal(lic, LicenceManager.DeCryptLicence(sn, crypt));
            Assert.Equal(0UL, LicenceManager.DeCryptLicence(sn + 1, crypt));
            // Zero maps to zero in both directions, so an empty licence stays empty.
            Assert.Equal(0UL, LicenceManager.CryptLicence(sn, 0));
            Assert.Equal(0UL, LicenceManager.DeCryptLicence(sn, 0));

            // the configuration wizard is refused without its licence: an empty array (a device
            // without licence) and words made for another serial number
            LicenceManager licence = new LicenceManager();
            ulong[] lic_array = new ulong[Defines.LICENCE_MAXARRAY];
            Assert.False(licence.IsConfWizardActivated(lic_array, true));
            // Slot 0 gets a word decoded from all ones, and slot 1 gets the plain word not encoded
            // for this serial number; the wizard is still refused.
            lic_array[0] = LicenceManager.DeCryptLicence(sn, ulong.MaxValue);
            lic_array[1] = lic;
            Assert.False(licence.IsConfWizardActivated(lic_array, true));
        }
    }
}
