/*
 * Runs NUCoreCommClass end to end against DeviceStandIn.exe processes on loopback. StandInFixture
 * starts one process for the whole class and reads the TCP port it prints, and each test gets its
 * own layer whose CoreEvent fills a blocking queue that WaitFor reads from. Requests are built
 * with MsgFactory and their replies are checked with MsgParser, so each test shows that the
 * request, the device's answer and the parser agree. Connect has to come before any Request,
 * because requests go out under HREF over the connection Connect makes. Tests that need a peer
 * which never answers use a TcpListener that is never read or written, and tests that need a
 * second device start another fixture with their own arguments.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using CommonDefLibrary;
using NUCoreCommunication;
using Shared;
using Xunit;

namespace veltaVik.Tests
{
    // The device stand-in (stubs/DeviceStandIn), started once for the tests of the communication layer:
    // TCP on 127.0.0.1 on a port the system chooses, discovery on its default UDP port. A test starts
    // another device beside it with its own arguments.
    public class StandInFixture : IDisposable
    {
        /// <summary>
        /// The serial and name passed to the fixture's device on its command line; the discovery
        /// and board-info tests expect the device to report exactly these back.
        /// </summary>
        public const ulong SN = 20240917;
        public const string NAME = "STANDIN7";
        /// <summary>
        /// The port comes from the device's first line of output. With --tcp 0 the system picks it,
        /// so this field is the only way to know it.
        /// </summary>
        public readonly int port;
        private readonly Process proc;

        public StandInFixture() : this("--sn " + SN + " --name " + NAME + " --tcp 0")
        {
        }

        /// <summary>
        /// The constructor blocks until the process writes its first line. If the process exits
        /// first, ReadLine returns null and the Split below throws, which fails the fixture.
        /// </summary>
        internal StandInFixture(string args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStandIn.exe");
            // Under Mono the exe is launched through the mono runner, and its path is quoted so
            // that a path with spaces stays one argument.
            ProcessStartInfo psi = (Type.GetType("Mono.Runtime") != null) ? new ProcessStartInfo("mono", "\"" + exe + "\" " + args) : new ProcessStartInfo(exe, args);
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            proc = Process.Start(psi);
            string ready = proc.StandardOutput.ReadLine();     // "ready tcp=<port> udp=<port>"
            // Split(' ')[1] is the second word, "tcp=<port>", and the prefix is cut off: "ready
            // tcp=50123 udp=..." gives 50123.
            port = int.Parse(ready.Split(' ')[1].Substring("tcp=".Length));
        }

        public void Dispose()
        {
            // Closes the device's standard input, waits up to five seconds for it to exit, and
            // kills it otherwise, so no device process outlives the fixture.
            proc.StandardInput.Close();
            if (!proc.WaitForExit(5000))
            {
                proc.Kill();
            }
        }
    }

    public class CommTests : IClassFixture<StandInFixture>, IDisposable
    {
        /// <summary>
        /// Every request in these tests carries HREF and SM_REF; Request asserts that both come
        /// back unchanged in the reply.
        /// </summary>
        const int HREF = 4711;
        const uint SM_REF = 0xE001;
        static readonly byte[] LOOPBACK = { 127, 0, 0, 1 };

        readonly StandInFixture standin;
        /// <summary>
        /// xUnit builds this class once per test, so each test has a fresh layer and an empty event
        /// queue.
        /// </summary>
        readonly NUCoreCommClass comm = new NUCoreCommClass();
        readonly BlockingCollection<GUIMessage> events = new BlockingCollection<GUIMessage>();

        public CommTests(StandInFixture fixture)
        {
            standin = fixture;
            // The handler is subscribed before Start, so events raised while the layer starts are
            // queued as well.
            comm.CoreEvent += events.Add;
            comm.Start();
        }

        public void Dispose()
        {
            comm.Stop();
        }

        T WaitFor<T>(GUIEventTypeEnum type) where T : GUIMessage
        {
            GUIMessage msg;
            // Events of other types are taken and dropped until one of the wanted type arrives.
            // The ten-second wait restarts after each dropped event, and a dropped event cannot be
            // seen by a later WaitFor.
            while (events.TryTake(out msg, 10000))
            {
                if (msg.type == type) return (T)msg;
            }
            throw new TimeoutException(type.ToString());
        }

        void Connect(int port)
        {
            ConnectionInfoMessage con = new ConnectionInfoMessage(GUIEventTypeEnum.Request_Connect_toIP, HREF);
            con.dstIP = LOOPBACK;
            con.port = port;
            con.nAttempt = 1;
            comm.Post(con);
            ConnectionInfoMessage ret = WaitFor<ConnectionInfoMessage>(GUIEventTypeEnum.Return_Connect_toIP);
            Assert.Equal((int)ErrorLog.SUCCESS, ret.err);
            Assert.NotEqual(UIntPtr.Zero, ret.handle_ret);
        }

        // As NUCoreApp.EnqueueMsg posts a request; the result comes back with the request's ids.
        BlockingMessage Request(byte[] data, int len_send, int len_rcvd, uint timeout = 5000)
        {
            // The reply buffer is allocated at len_rcvd bytes and its length is set, so the layer
            // returns this same message with err and the reply data filled in.
            SendMsg sndmsg = new SendMsg();
            sndmsg.msg.data = data;
            sndmsg.msg.len = len_send;
            sndmsg.href = HREF;
            sndmsg.statemachineref = SM_REF;
            sndmsg.timeout = timeout;
            sndmsg.addr = (byte)CommonDef.DEV_BROADCAST_ADDRESS;
            RcvdMsg rcvmsg = new RcvdMsg();
            rcvmsg.msg.data = new byte[len_rcvd];
            rcvmsg.msg.len = len_rcvd;
            comm.Post(new BlockingMessage(GUIEventTypeEnum.Request_SendMsg, sndmsg, rcvmsg));
            // Tests post one request at a time, so the first Return_SendMsg is taken to be the
            // reply to this request.
            BlockingMessage ret = WaitFor<BlockingMessage>(GUIEventTypeEnum.Return_SendMsg);
            Assert.Equal(HREF, ret.sndmsg.href);
            Assert.Equal(SM_REF, ret.sndmsg.statemachineref);
            return ret;
        }

        [Fact]
        public void DiscoveryByIPFindsTheDeviceWithItsIdentityAndPort()
        {
            // Expects a start notice, then a list with exactly one device (Single throws on none
            // or several), then a stop notice.
            comm.Post(new DiscoveryMessage(DiscoveryMode.byIP, MANID.SOLNEREX, LOOPBACK, LOOPBACK, false, false, false));

            WaitFor<GUIMessage>(GUIEventTypeEnum.NTF_DiscoveryStart);
            DiscoverdDeviceInfoMsgMan dev = WaitFor<DiscoveredIPMessage>(GUIEventTypeEnum.NTF_DiscoveryIPList).list.Single();
            Assert.Equal(StandInFixture.SN, dev.SN);
            Assert.Equal(StandInFixture.NAME, dev.name);
            Assert.Equal(LOOPBACK, dev.address);
            Assert.True(dev.isSWMock);
            Assert.Equal(standin.port, dev.port);
            Assert.Equal(MANID.SOLNEREX, dev.man_id);
            // Reads every public RevChange field as an int, maps it through GetFWRevChange, and
            // requires the reported fw_rev to reach each of those revisions.
            Assert.True(typeof(RevChange).GetFields().All(f => dev.fw_rev >= CommonDef.GetFWRevChange((int)f.GetValue(null))));
            WaitFor<GUIMessage>(GUIEventTypeEnum.NTF_DiscoveryStopped);
        }

        [Fact]
        public void RequestGetsTheReplyTheParserAccepts()
        {
            Connect(standin.port);
            byte[] data = null;
            int len_send = 0, len_rcvd = 0;
            // The factory fills data and both lengths through its ref arguments; len_rcvd then
            // sizes the reply buffer in Request.
            MsgFactory.Create_GetDeviceFWInfo(ref data, ref len_send, ref len_rcvd);

            BlockingMessage ret = Request(data, len_send, len_rcvd);

            Assert.Equal((int)ErrorLog.SUCCESS, ret.rcvmsg.err);
            // The reply must be exactly the size of the firmware-info acknowledgement, not just a
            // successful one.
            Assert.Equal(LenRcvd.DEVINFO_ACK_FWINFO, ret.rcvmsg.msg.len);
            FirmwareInfo info = new FirmwareInfo();
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDeviceFWInfo(ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, ref info));
            Assert.Equal(CommonDef.GetFWRevChange(RevChange.DIGITALPRESENCE_fromCHANNEL), (int)info.version.Revision);
        }

        // The software memory write (276 bytes) and read (278) each take two packets.
        [Fact]
        public void SetThenGetReturnsTheValueSet()
        {
            Connect(standin.port);
            byte[] data = null;
            int len_send = 0, len_rcvd = 0;
            MsgFactory.Create_SetManufacturerModel(1, 5, ref data, ref len_send, ref len_rcvd);
            Assert.Equal((int)ErrorLog.SUCCESS, Request(data, len_send, len_rcvd).rcvmsg.err);

            MsgFactory.Create_GetManufacturerModel(2, ref data, ref len_send, ref len_rcvd);
            BlockingMessage ret = Request(data, len_send, len_rcvd);

            int model = -1;
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetManufacturerModel(ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, ref model));
            // The model read back must be the 5 written just before.
            Assert.Equal(5, model);
        }

        // Nothing but the layer's answer ends a waiting state machine: a silent device gives the timeout
        // error, no connection the disconnected one, each with the request's ids.
        [Fact]
        public void RequestToASilentDeviceEndsWithTheTimeoutError()
        {
            // Port 0 lets the system pick a free port. The listener completes the TCP handshake
            // but never answers, so Connect succeeds while requests wait in vain.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                Connect(((IPEndPoint)silent.LocalEndpoint).Port);
                byte[] data = null;
                int len_send = 0, len_rcvd = 0;
                MsgFactory.Create_GetDeviceFWInfo(ref data, ref len_send, ref len_rcvd);

                // A 300 ms timeout keeps the test short; the layer must still answer the request,
                // with ACKTIMEOUT.
                Assert.Equal((int)ErrorLog.ACKTIMEOUT, Request(data, len_send, len_rcvd, 300).rcvmsg.err);

                comm.Post(new DeviceCmdMananagerInfoMan(GUIEventTypeEnum.Request_DisconnectDevice, HREF));
                // After the disconnect, the same request must come back at once with
                // DSPDISCONNECTED instead of waiting for the device.
                Assert.Equal((int)ErrorLog.DSPDISCONNECTED, Request(data, len_send, len_rcvd, 300).rcvmsg.err);
            }
            finally
            {
                // The listener is stopped in finally, so its port is freed even when an assert
                // fails.
                silent.Stop();
            }
        }

        [Fact]
        public void KeepAliveReportsRealTimeInfo()
        {
            Connect(standin.port);
            KeepAliveMessageParams ka = new KeepAliveMessageParams();
            ka.hRef = HREF;
            ka.timer = 5;
            ka.FWrev = (uint)CommonDef.GetFWRevChange(RevChange.DIGITALPRESENCE_fromCHANNEL);
            ka.uiparams.bShortInfo = true;
            comm.Post(ka);

            // The keepalive answer must carry SUCCESS, the HREF it was posted with, and the
            // device's temperature of exactly 35.
            RealTimeInfoMessage rt = WaitFor<RealTimeInfoMessage>(GUIEventTypeEnum.KeepAlive_ReturnParams);
            Assert.Equal((int)ErrorLog.SUCCESS, rt.info.err);
            Assert.Equal((uint)HREF, rt.info.hRef);
            Assert.Equal(35, rt.info.curr_temp);
        }

        // A device that stops answering: its keepalive reports the error with its handle, which
        // counts the attempts before the connection is given up as lost.
        [Fact]
        public void KeepAliveOfASilentDeviceReportsTheError()
        {
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                Connect(((IPEndPoint)silent.LocalEndpoint).Port);
                KeepAliveMessageParams ka = new KeepAliveMessageParams();
                ka.hRef = HREF;
                ka.timer = 20;
                ka.uiparams.bShortInfo = true;
                comm.Post(ka);

                // Even with no device answering, the keepalive still produces a
                // RealTimeInfoMessage, carrying ACKTIMEOUT and the HREF.
                RealTimeInfoMessage rt = WaitFor<RealTimeInfoMessage>(GUIEventTypeEnum.KeepAlive_ReturnParams);
                Assert.Equal((int)ErrorLog.ACKTIMEOUT, rt.info.err);
                Assert.Equal((uint)HREF, rt.info.hRef);
            }
            finally
            {
                silent.Stop();
            }
        }

        /// <summary>
        /// This matches the MsgFactory builders that take data and both lengths by ref. Builders
        /// with more arguments are wrapped in lambdas that fix those arguments.
        /// </summary>
        delegate ErrorLog CreateRead(ref byte[] data, ref int len_send, ref int len_rcvd);

        /// <summary>
        /// Builds a request, sends it, and asserts that the device answered with SUCCESS; the
        /// builder's own return value is not checked.
        /// </summary>
        BlockingMessage Read(CreateRead create)
        {
            byte[] data = null;
            int len_send = 0, len_rcvd = 0;
            create(ref data, ref len_send, ref len_rcvd);
            BlockingMessage ret = Request(data, len_send, len_rcvd);
            Assert.Equal((int)ErrorLog.SUCCESS, ret.rcvmsg.err);
            return ret;
        }

        // The reads of StateMachine_GetInitInfo, in its order, for a device just found: each is answered
        // (an error would end the machine), the board has the serial found, there are pins and modules
        // (it reads the first of each) and no group yet.
        [Fact]
        public void InitInfoReadsOfAFoundDeviceAreAnswered()
        {
            Connect(standin.port);
            DeviceInfo info = new DeviceInfo();
            // The firmware info is read first, because its revision and its pin and module counts
            // drive the reads that follow.
            BlockingMessage ret = Read(MsgFactory.Create_GetDeviceFWInfo);
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDeviceFWInfo(ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, ref info.fwInfo));
            uint rev = info.fwInfo.version.Revision;
            Assert.InRange(info.fwInfo.num_pinout, 1, 8);
            Assert.InRange(info.fwInfo.num_inmod, 1, 8);

            // Uses CreateGetBoardInfo below instead of the factory's builder.
            ret = Read(CreateGetBoardInfo);
            ulong lic = 0;
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDeviceBoardInfo(rev, ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, ref info.boardInfo, ref lic));
            Assert.Equal(StandInFixture.SN, info.boardInfo.SN);

            Read(MsgFactory.Create_GetDeviceNameAndID);
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetManufacturerModel(1, ref d, ref ls, ref lr));
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetVirtualCB_ExtraData(2, ref d, ref ls, ref lr));
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetVirtualCB_Flag(3, ref d, ref ls, ref lr));
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetVirtualCB_Volume(4, ref d, ref ls, ref lr));
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetConfigDataID(5, ref d, ref ls, ref lr));
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetDeviceAdvancedBoardInfo(0, ref d, ref ls, ref lr));
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetDeviceAdvancedBoardInfo(1, ref d, ref ls, ref lr));
            Read(MsgFactory.Create_GetEthernetInfo);

            ret = Read(MsgFactory.Create_GetDevicePowerStatus);
            bool bReady = false, bShutdown = true;
            int clock = 0, lockout = 0;
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDevicePowerStatus(rev, ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, ref bReady, ref bShutdown, ref clock, ref lockout));
            Assert.True(bReady);

            PayloadVerMan ver;
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetAudioDataInfo(rev, ref d, ref ls, ref lr));
            // This builder has out parameters; the lambda's ref parameters can be passed to them
            // as out.
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetOutModuleExternalChange(rev, 6, 0, out d, out ls, out lr, out ver));
            for (int ch = 0; ch < info.fwInfo.num_pinout; ch++)
                Read((ref byte[] d, ref int ls, ref int lr) => { ver = PayloadVerMan.Standard; return MsgFactory.Create_GetPinOutputDataFromDSP(rev, 7, 0, ch, ch, ref d, ref ls, ref lr, ref ver); });
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_SetAsteriskCBPos(8, true, ref d, ref ls, ref lr));
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetAsteriskPotSel(rev, 9, false, ref d, ref ls, ref lr));
            Read(MsgFactory.Create_GetDeviceMasterGain);
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetEQParams(rev, 10, ApplicationTab.eqin1, false, 0, 0, out d, out ls, out lr, out ver));
            for (int ch = 0; ch < info.fwInfo.num_inmod; ch++)
                Read((ref byte[] d, ref int ls, ref int lr) => { ver = PayloadVerMan.Standard; return MsgFactory.Create_GetInModuleDataFromDSP(rev, 11, 0, ch, ch, info.fwInfo.type, ref d, ref ls, ref lr, ref ver); });
            Read((ref byte[] d, ref int ls, ref int lr) => { ver = PayloadVerMan.Standard; return MsgFactory.Create_GetInModuleMixerXoMap(rev, 12, 0, 0, 0, false, ref d, ref ls, ref lr, ref ver); });

            ret = Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetGroupList(0, 0, ref d, ref ls, ref lr));
            // The buffers are sized at NUMDEVGROUP_MAX; an id of -1 in every slot means the device
            // has no group.
            int[] ids = new int[CommonDef.NUMDEVGROUP_MAX];
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetGroupList(ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, ids, new string[CommonDef.NUMDEVGROUP_MAX]));
            Assert.All(ids, id => Assert.Equal(-1, id));

            Read(MsgFactory.Create_GetCurrSelHWPreset);
            Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetBlockInfoHWPreset(rev, ref d, ref ls, ref lr));
        }

        // The device -> PC sync (StateMachine_SyncDevPc) takes an input module's gain from its module
        // data: the gain set on one module is read back there for that module, the other stays at unity.
        [Fact]
        public void InputModuleGainIsReadBackAsTheSyncReadsIt()
        {
            Connect(standin.port);
            uint rev = (uint)CommonDef.GetFWRevChange(RevChange.DIGITALPRESENCE_fromCHANNEL);
            byte[] data;
            int len_send, len_rcvd;
            // The flags {false, true} pick the second module only, and 0.5 is the linear gain sent
            // to it.
            MsgFactory.Create_SendGainDelay(ProtocolTypeMan.Standard, new[] { false, true }, 2, 0.5, true, 0, out data, out len_send, out len_rcvd);
            Assert.Equal((int)ErrorLog.SUCCESS, Request(data, len_send, len_rcvd).rcvmsg.err);

            double[] gain = new double[2];
            for (int ch = 0; ch < 2; ch++)
            {
                PayloadVerMan ver = PayloadVerMan.Standard;
                BlockingMessage ret = Read((ref byte[] d, ref int ls, ref int lr) => MsgFactory.Create_GetInModuleDataFromDSP(rev, 13, 0, ch, ch, FWType.NOS, ref d, ref ls, ref lr, ref ver));
                // A fresh buffer for each channel, so one module's parse cannot carry into the
                // other.
                ParseInMod_TmpData tmp = new ParseInMod_TmpData(48000, 2, 2);
                Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetInModuleDataFromDSP(rev, FWType.NOS, 0, ch, ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, ref tmp));
                gain[ch] = tmp.gain.param.gain;
            }
            Assert.Equal(0.0, gain[0], 3);
            // A gain of 0.5 is read back in dB as 20·log10(0.5) ≈ -6.021, and the untouched module
            // as 0 dB; both are compared to three decimals.
            Assert.Equal(20 * Math.Log10(0.5), gain[1], 3);
        }

        // As Create_GetDeviceBoardInfo builds it (it reads the admin file, which needs an entry assembly).
        static ErrorLog CreateGetBoardInfo(ref byte[] d, ref int ls, ref int lr)
        {
            ls = LenSend.DEVINFO_GET_BOARDINFO;
            lr = LenRcvd.DEVINFO_ACK_BOARDINFO;
            // Only the opcode byte is set; the rest of the request stays zero.
            d = new byte[ls];
            d[0] = DevOpcode.DEVINFO_GET_BOARDINFO;
            return ErrorLog.SUCCESS;
        }

        // The board info carries the manufacturer StateMachine_GetInitInfo checks against the program's:
        // a device of the program's manufacturer passes, one of another is refused.
        [Fact]
        public void BoardInfoCarriesTheManufacturerTheInitInfoChecks()
        {
            // The second device gets serial 7 and a different manufacturer id, plus --udp 0,
            // unlike the fixture's device, which keeps the default discovery port.
            using (StandInFixture other = new StandInFixture("--sn 7 --man " + MANID.NORBERIA + " --tcp 0 --udp 0"))
            {
                // The fixture's device reports the program's manufacturer and passes; the other
                // reports its own manufacturer and is refused.
                Assert.True(BoardOfManufacturerPasses(standin.port, MANID.SOLNEREX));
                Assert.False(BoardOfManufacturerPasses(other.port, MANID.NORBERIA));
            }
        }

        bool BoardOfManufacturerPasses(int port, int man_id)
        {
            Connect(port);
            DeviceInfo info = new DeviceInfo();
            BlockingMessage ret = Read(MsgFactory.Create_GetDeviceFWInfo);
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDeviceFWInfo(ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, ref info.fwInfo));
            ret = Read(CreateGetBoardInfo);
            ulong lic = 0;
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDeviceBoardInfo(info.fwInfo.version.Revision, ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, ref info.boardInfo, ref lic));
            Assert.Equal(man_id, info.boardInfo.manufacturer_id);
            // The check is asked for compatibility with the program's manufacturer, whichever
            // device was read.
            return Shared.Utility.IsDeviceIDCompatible(info.fwInfo.type, info.boardInfo.manufacturer_id, MANID.SOLNEREX, false);
        }

        // Two devices on one bus ID: StateMachine_ResolvesConflicts sends the later one a free ID with its
        // serial and name, which it reports from then on; the first keeps its own.
        [Fact]
        public void BusIDClashIsResolvedOnTheLaterDevice()
        {
            using (StandInFixture later = new StandInFixture("--sn 7 --tcp 0 --udp 0"))
            {
                // Both devices start on the same bus ID, which the next assert confirms.
                int id = ReadBusID(standin.port);
                Assert.Equal(id, ReadBusID(later.port));
                byte[] data = null;
                int len_send = 0, len_rcvd = 0;
                // The last Connect was to the later device, so this request goes to it, naming its
                // serial 7, the free ID id + 1 and the name LATER.
                MsgFactory.Create_SendBoardIDName(ProtocolTypeMan.Standard, 7, id + 1, "LATER".ToCharArray(), ref data, ref len_send, ref len_rcvd);
                Assert.Equal((int)ErrorLog.SUCCESS, Request(data, len_send, len_rcvd).rcvmsg.err);

                Assert.Equal(id + 1, ReadBusID(later.port));
                // Reconnecting to the first device shows that it kept its original ID.
                Assert.Equal(id, ReadBusID(standin.port));
            }
        }

        int ReadBusID(int port)
        {
            Connect(port);
            DeviceInfo info = new DeviceInfo();
            BlockingMessage ret = Read(MsgFactory.Create_GetDeviceNameAndID);
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDeviceNameAndID(ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, info));
            return info.comm_info.ID;
        }

        // A switch to the bootloader, as StateMachine_SwitchFirmware sends it, is read back as the
        // bootloader type it waits for; the switch back as the firmware's own type again.
        [Fact]
        public void SwitchToTheBootloaderIsReadBackAsTheBootloaderType()
        {
            Connect(standin.port);
            // Switches the firmware mode and then reads the firmware type back over the same
            // connection. The MULTIFW revision is used to build the switch request.
            FWType SwitchAndRead(FWSwitch mode)
            {
                byte[] data = null;
                int len_send = 0, len_rcvd = 0;
                MsgFactory.Create_SendSwitchFWMode(ProtocolTypeMan.Standard, (uint)CommonDef.GetFWRevChange(RevChange.MULTIFW), mode, 0, false, ref data, ref len_send, ref len_rcvd);
                Assert.Equal((int)ErrorLog.SUCCESS, Request(data, len_send, len_rcvd).rcvmsg.err);
                FirmwareInfo info = new FirmwareInfo();
                BlockingMessage ret = Read(MsgFactory.Create_GetDeviceFWInfo);
                Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetDeviceFWInfo(ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, ref info));
                return info.type;
            }

            // In the bootloader the device reports INVALID_FWTYPE; back in the target firmware it
            // reports a real type again.
            Assert.Equal(CommonDef.INVALID_FWTYPE, SwitchAndRead(FWSwitch.gotoBootloader));
            Assert.NotEqual(CommonDef.INVALID_FWTYPE, SwitchAndRead(FWSwitch.gotoTarget));
        }

        [Fact]
        public void FirmwareRecordsAreSentWithProgress()
        {
            Connect(standin.port);
            UpdateFWParamsMessage fw = new UpdateFWParamsMessage(GUIEventTypeEnum.Request_UpdateFW, HREF, SM_REF);
            for (int i = 0; i < 4; i++)
            {
                FWRecordMan record = new FWRecordMan();
                record.len = 16;
                // Four records of 16 bytes at addresses 0, 16, 32 and 48.
                record.address = (ushort)(i * 16);
                fw.record_list.Add(record);
            }
            comm.Post(fw);

            List<double> progress = new List<double>();
            GUIMessage msg;
            // Collects the progress values until Return_UpdateFW arrives or ten seconds pass with
            // no event; the assert below tells those two endings apart.
            while (events.TryTake(out msg, 10000) && msg.type != GUIEventTypeEnum.Return_UpdateFW)
            {
                if (msg.type == GUIEventTypeEnum.NTF_ProcEvent) progress.Add(((ProcEventMessage)msg).value);
            }
            Assert.Equal(GUIEventTypeEnum.Return_UpdateFW, msg.type);
            Assert.Equal((int)ErrorLog.SUCCESS, ((UpdateFWParamsMessage)msg).err);
            Assert.Equal(SM_REF, ((UpdateFWParamsMessage)msg).statemachineref);
            // Each record adds 100 / 4 = 25 percent, so the progress runs 25, 50, 75, 100 with
            // nothing before or between.
            Assert.Equal(new double[] { 25, 50, 75, 100 }, progress);
        }

        // Identify: the LED test the identify machine sends is answered as it waits for.
        [Fact]
        public void IdentifyRequestIsAnswered()
        {
            Connect(standin.port);
            byte[] data = null;
            int len_send = 0, len_rcvd = 0;
            MsgFactory.Create_StartLEDwGPIOTest(3000, ref data, ref len_send, ref len_rcvd);

            BlockingMessage ret = Request(data, len_send, len_rcvd);

            Assert.Equal((int)ErrorLog.SUCCESS, ret.rcvmsg.err);
            // The test result is parsed into a 32-entry buffer; only the parse's success is
            // checked.
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetGPIOTestResult(ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, new int[32]));
        }

        // The control board positions and volume sent are those the device reports back.
        [Fact]
        public void ControlBoardPositionsSentAreReadBack()
        {
            Connect(standin.port);
            uint rev = (uint)CommonDef.GetFWRevChange(RevChange.HEDDVOLUME_FLOAT);
            int[] pos = { 13, 2, 1, 5, 7, 3, 2, 1, 4 };
            byte[] data = null;
            int len_send = 0, len_rcvd = 0;
            MsgFactory.Create_SendAsteriskPotSel(rev, 1, pos, -6.0, ref data, ref len_send, ref len_rcvd);
            Assert.Equal((int)ErrorLog.SUCCESS, Request(data, len_send, len_rcvd).rcvmsg.err);

            MsgFactory.Create_GetAsteriskPotSel(rev, 2, false, ref data, ref len_send, ref len_rcvd);
            BlockingMessage ret = Request(data, len_send, len_rcvd);

            int[] pot = new int[9];
            double? vol = null;
            bool bAsteriskOn = false;
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetAsteriskPotSel(rev, ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, pot, ref vol, ref bAsteriskOn, null));
            // The first position is left out of the comparison; the other eight must match what
            // was sent.
            Assert.Equal(pos.Skip(1), pot.Skip(1));
            Assert.Equal(-6.0, vol.Value, 3);
        }

        // A change of address goes by UDP to the device of that serial, which answers with its address;
        // one no device answers comes back with the request's reply buffer zeroed (read as no answer).
        [Fact]
        public void ChangeOfAddressIsAnsweredByTheDeviceOfThatSerial()
        {
            BlockingMessage ret = SendNewIP(StandInFixture.SN, false, 5000);
            Assert.Equal((int)ErrorLog.SUCCESS, ret.rcvmsg.err);
            byte[] ip = new byte[4];
            bool bOK = false;
            Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_SendNewIP(true, StandInFixture.SN, ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, ip, ref bOK));
            Assert.Equal(LOOPBACK, ip);
            Assert.True(bOK);

            // No device has serial SN + 1. The 500 ms timeout ends the wait, and the reply comes
            // back at its full allocated size but all zero.
            ret = SendNewIP(StandInFixture.SN + 1, false, 500);
            Assert.Equal((int)ErrorLog.ACKTIMEOUT, ret.rcvmsg.err);
            Assert.Equal(CommonDef.SIZEOFHEADER + LenRcvd.BROADCAST_ACK_ETHINFO + 1, ret.rcvmsg.msg.len);
            Assert.All(ret.rcvmsg.msg.data, b => Assert.Equal(0, b));
        }

        // The address dialog switches a device to DHCP with its address unchanged: the identification
        // after the reconnection reads the choice in the device's Ethernet info, static once switched back.
        [Fact]
        public void DHCPChoiceSentIsReadBackInTheEthernetInfo()
        {
            Connect(standin.port);
            foreach (bool bDHCP in new[] { true, false })
            {
                // DHCP is switched on and then off again; after each switch the Ethernet info read
                // over the existing TCP connection must show that choice.
                Assert.Equal((int)ErrorLog.SUCCESS, SendNewIP(StandInFixture.SN, bDHCP, 5000).rcvmsg.err);
                BlockingMessage ret = Read(MsgFactory.Create_GetEthernetInfo);
                DeviceCommInfo info = new DeviceCommInfo();
                Assert.Equal(ErrorLog.SUCCESS, MsgParser.Parse_GetEthernetInfo(ret.rcvmsg.msg.data, ret.rcvmsg.msg.len, info));
                Assert.Equal(bDHCP, info.bUseDHCP);
            }
        }

        // As NUCoreApp.EnqueueMulticastMsg posts a blocking request to one address.
        BlockingMessage SendNewIP(ulong sn, bool bDHCP, uint timeout)
        {
            byte[] data = null;
            int len_send = 0, len_rcvd = 0;
            MsgFactory.Create_SendNewIP(sn, LOOPBACK, new byte[] { 255, 0, 0, 0 }, new byte[4], bDHCP, false, ref data, ref len_send, ref len_rcvd);
            SendMsg sndmsg = new SendMsg();
            sndmsg.msg.data = data;
            sndmsg.msg.len = len_send;
            sndmsg.href = HREF;
            sndmsg.unicast_addr = BitConverter.ToUInt32(LOOPBACK, 0);
            sndmsg.coderef = DevOpcode.BROADCAST_SET_ETHINFO;
            sndmsg.timeout = timeout;
            RcvdMsg rcvmsg = new RcvdMsg();
            // The reply buffer holds a header, the acknowledgement and one more byte; the test
            // above expects exactly this length back on timeout.
            rcvmsg.msg.len = CommonDef.SIZEOFHEADER + len_rcvd + 1;
            rcvmsg.msg.data = new byte[rcvmsg.msg.len];
            comm.Post(new BlockingMessage(GUIEventTypeEnum.Request_SendMulticastBlockingMsg, sndmsg, rcvmsg));
            return WaitFor<BlockingMessage>(GUIEventTypeEnum.Return_SendMulticastBlockingMsg);
        }

        // Each address is reported in turn, by itself when it answered, as 0.0.0.0 when not.
        [Fact]
        public void PingOfAListReportsWhichAddressesAnswered()
        {
            PingIPsMessage ping = new PingIPsMessage(GUIEventTypeEnum.Request_PingIPs_Start);
            ping.IPlist.Add(LOOPBACK);
            ping.IPlist.Add(new byte[] { 0, 0, 0, 1 });
            comm.Post(ping);

            PingIPsMessage first = WaitFor<PingIPsMessage>(GUIEventTypeEnum.NTF_PingIPs);
            PingIPsMessage second = WaitFor<PingIPsMessage>(GUIEventTypeEnum.NTF_PingIPs);
            Assert.Equal(LOOPBACK, first.curr_IP);
            // waitbarval is the share of the list done: 1 of 2 gives 0.5, and 2 of 2 gives 1.0.
            Assert.Equal(0.5, first.waitbarval);
            Assert.Equal(new byte[4], second.curr_IP);
            Assert.Equal(1.0, second.waitbarval);
        }
    }
}
