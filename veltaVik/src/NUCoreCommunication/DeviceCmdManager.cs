/*
 * Runs one device's TCP command channel on a background thread of its own. The thread takes posted
 * requests from a queue one at a time, in posting order, and after each wait of up to
 * KEEPALIVE_TICK ms it drains what the device sent on its own and, when due, sends the keepalive.
 * Connect, SendRequest, KeepAlive and SendRecords share the one socket and the protocol field, and
 * the last three go through Transact, which frames the request, sends it and reads the reply with
 * ReadPacket and Read. Results go back through the owner's Raise, mostly as the request message
 * itself with its type turned into the matching Return_ type. Stop must be the last call, because
 * it ends the thread and joins it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommonDefLibrary;
using Shared;
using veltaVik;

namespace NUCoreCommunication
{
    /// <summary>
    /// One device's command channel: its TCP connection, the requests posted for it, served one at a
    /// time in order, and its keepalive, polled between them. A request is framed by
    /// MsgFactory.CreateCompleteMessagePacket (in packets of PKG_MAXLEN payload bytes with the Standard
    /// header) and its reply is unframed here, the packets of a long reply joined again.
    /// </summary>
    internal class DeviceCmdManager
    {
        /// <summary>
        /// A received packet carries its payload length minus one in one header byte, so 256 bytes
        /// is the most one Standard packet holds; a longer Standard request is split into packets
        /// and a longer reply is joined.
        /// </summary>
        public const int PKG_MAXLEN = 256;          // payload bytes in one Standard packet (8-bit length)
        public const int CONNECT_TIMEOUT = 3000;    // ms for one connection attempt
        public const int KEEPALIVE_TIMEOUT = 1000;  // ms for a keepalive reply
        public const int KEEPALIVE_TICK = 10;       // ms between two looks at the queue and the keepalive
        /// <summary>
        /// Length of one Socket.Poll slice in Read, so bStop and the deadline are checked at least
        /// this often.
        /// </summary>
        public const int WAIT_SLICE = 100;          // ms

        private NUCoreCommClass owner;
        private int handle;
        /// <summary>
        /// Filled by Post from the owner's worker thread and emptied only by Loop; it is unbounded,
        /// so Post never blocks.
        /// </summary>
        private BlockingCollection<GUIMessage> queue = new BlockingCollection<GUIMessage>();
        private Thread thread;
        /// <summary>
        /// Null while not connected; Transact checks it to answer DSPDISCONNECTED, and Close,
        /// Connect and the error paths reset it.
        /// </summary>
        private Socket socket;
        /// <summary>
        /// Protocol of the last request or firmware update. It stays in force for later keepalives
        /// and async reads, and decides how requests are split and how ReadPacket reads the length.
        /// </summary>
        private ProtocolTypeMan protocol = ProtocolTypeMan.Standard;
        /// <summary>
        /// Null until KeepAlive_SetParams arrives and again after Request_DisconnectDevice; while
        /// it is null no keepalive is sent.
        /// </summary>
        private KeepAliveMessageParams keepalive;
        private bool bKeepAlivePaused;
        private DateTime next_keepalive;
        /// <summary>
        /// Counts only detailed (not short-info) keepalives, and decides from that count which ones
        /// ask for the amplifier or the CPU load.
        /// </summary>
        private int keepalive_count;
        /// <summary>
        /// Running id of keepalive requests; it wraps around as a uint.
        /// </summary>
        private uint id_msg;
        /// <summary>
        /// Written by Stop on the caller's thread and read by Read on this one, hence volatile.
        /// </summary>
        private volatile bool bStop;

        /// <summary>
        /// The thread starts at once, so Post may be called right after construction; it is a
        /// background thread, so it does not keep the process alive.
        /// </summary>
        public DeviceCmdManager(NUCoreCommClass _owner, int _handle)
        {
            owner = _owner;
            handle = _handle;
            thread = new Thread(Loop);
            thread.IsBackground = true;
            thread.Name = "NUCoreComm device " + handle;
            thread.Start();
        }

        public void Post(GUIMessage msg)
        {
            queue.Add(msg);
        }

        /// <summary>
        /// ThreadDeath is queued behind any pending requests, and those are still handled. bStop
        /// makes each of their reply reads give up within one WAIT_SLICE with ACKTIMEOUT instead of
        /// running its full timeout. The caller blocks until the thread has closed the socket.
        /// </summary>
        public void Stop()
        {
            bStop = true;
            GUIMessage msg = new GUIMessage();
            msg.type = GUIEventTypeEnum.ThreadDeath;
            Post(msg);
            thread.Join();
        }

        /// <summary>
        /// An exception in one step is reported as a CoreDebugStringMan and the loop goes on; only
        /// ThreadDeath ends it. A request runs to its end before async reads or the keepalive get
        /// their turn.
        /// </summary>
        private void Loop()
        {
            while (true)
            {
                GUIMessage msg;
                try
                {
                    if (queue.TryTake(out msg, KEEPALIVE_TICK))
                    {
                        if (msg.type == GUIEventTypeEnum.ThreadDeath)
                        {
                            break;
                        }
                        Handle(msg);
                    }
                    ReadAsyncMessages();
                    KeepAlive();
                }
                catch (Exception ex)
                {
                    owner.Raise(new CoreDebugStringMan(ex.ToString()));
                }
            }
            Close();
        }

        /// <summary>
        /// Message types not listed here are ignored.
        /// </summary>
        private void Handle(GUIMessage msg)
        {
            switch (msg.type)
            {
                case GUIEventTypeEnum.Request_Connect_toIP:
                case GUIEventTypeEnum.Request_RestartTCP:
                    Connect((ConnectionInfoMessage)msg);
                    break;

                case GUIEventTypeEnum.Request_SendMsg:
                    SendRequest((BlockingMessage)msg);
                    break;

                case GUIEventTypeEnum.KeepAlive_SetParams:
                    keepalive = (KeepAliveMessageParams)msg;
                    // Makes the first keepalive go out on the loop's next pass instead of after a
                    // full period.
                    next_keepalive = DateTime.UtcNow;
                    break;

                case GUIEventTypeEnum.KeepAlive_Pause:
                    bKeepAlivePaused = true;
                    break;

                case GUIEventTypeEnum.KeepAlive_Resume:
                    bKeepAlivePaused = false;
                    break;

                case GUIEventTypeEnum.Request_DisconnectDevice:
                    // Cleared before closing, because otherwise KeepAlive would go on raising a
                    // DSPDISCONNECTED result every period.
                    keepalive = null;
                    Close();
                    break;

                case GUIEventTypeEnum.Request_UpdateFW:
                    SendRecords((UpdateFWParamsMessage)msg);
                    break;
            }
        }

        /// <summary>
        /// Any earlier connection is dropped first. With nAttempt 0 or less one attempt is still
        /// made. Each attempt waits up to CONNECT_TIMEOUT, so three failing attempts take about 9
        /// s, and a socket that did not connect is closed before the next try.
        /// </summary>
        private void Connect(ConnectionInfoMessage msg)
        {
            Close();
            int port = (msg.port == 0) ? CommonDef.DEFAULT_DEVPORT_COMM : msg.port;
            IPAddress ip = new IPAddress(new byte[] { msg.dstIP[0], msg.dstIP[1], msg.dstIP[2], msg.dstIP[3] });
            for (int i = 0; i < Math.Max(1, msg.nAttempt) && socket == null; i++)
            {
                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    IAsyncResult res = s.BeginConnect(ip, port, null, null);
                    if (res.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT))
                    {
                        s.EndConnect(res);
                        // Disables Nagle's algorithm, so small request frames are sent at once and
                        // not held back to be merged.
                        s.NoDelay = true;
                        socket = s;
                    }
                }
                catch (SocketException)
                {
                }
                if (socket == null)
                {
                    s.Close();
                }
            }
            msg.err = (int)((socket != null) ? ErrorLog.SUCCESS : ErrorLog.DSPOFFLINE);
            msg.handle_ret = (socket != null) ? new UIntPtr((ulong)socket.Handle.ToInt64()) : UIntPtr.Zero;
            msg.type = GUIEventTypeEnum.Return_Connect_toIP;
            owner.Raise(msg);
        }

        private void Close()
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
        }

        /// <summary>
        /// The expected reply length is read from the length of rcvmsg's buffer on entry. On return
        /// that buffer is replaced by the reply, which is empty when none came, and len is set to
        /// what arrived.
        /// </summary>
        private void SendRequest(BlockingMessage msg)
        {
            // Stored in the field and not only passed on, because later keepalives and async reads
            // use this protocol too.
            protocol = msg.sndmsg.protocol_type;
            byte[] reply;
            ErrorLog err = Transact(msg.sndmsg.addr, msg.sndmsg.msg.data, msg.sndmsg.msg.len, msg.rcvmsg.msg.len, msg.sndmsg.timeout, out reply);
            msg.rcvmsg.msg.data = reply ?? new byte[0];
            msg.rcvmsg.msg.len = msg.rcvmsg.msg.data.Length;
            msg.rcvmsg.err = (int)err;
            msg.rcvmsg.protocol_type = protocol;
            msg.type = GUIEventTypeEnum.Return_SendMsg;
            owner.Raise(msg);
        }

        // Sends one request and waits for its reply: ACKTIMEOUT when it does not come in time,
        // ACKERROR when the device answers 0 (failure), DSPDISCONNECTED without a connection.
        private ErrorLog Transact(byte addr, byte[] data, int len, int len_rcvd, uint timeout, out byte[] reply)
        {
            reply = null;
            if (socket == null)
            {
                return ErrorLog.DSPDISCONNECTED;
            }
            try
            {
                // Frames the device sent on its own before this request are drained now, so they
                // are not taken for its reply.
                ReadAsyncMessages();
                // Example: a 600-byte Standard request goes out as 256, 256 and 88 bytes with
                // packet indexes 0, 1 and 2, and only the first is marked as first. Any other
                // protocol sends all of it in one frame.
                int max = (protocol == ProtocolTypeMan.Standard) ? PKG_MAXLEN : len;
                for (int off = 0, iPkg = 0; off < len; off += max, iPkg++)
                {
                    int size = Math.Min(max, len - off);
                    byte[] chunk = new byte[size];
                    Array.Copy(data, off, chunk, 0, size);
                    byte[] frame = null;
                    int frame_len = MsgFactory.CreateCompleteMessagePacket(addr, (byte)CommonDef.PC_ADDR, chunk, size, iPkg, iPkg == 0, protocol, ref frame);
                    socket.Send(frame, frame_len, SocketFlags.None);
                }

                // One stopwatch serves all packets, so timeout bounds the whole reply and not each
                // packet.
                Stopwatch sw = Stopwatch.StartNew();
                List<byte> payload = new List<byte>();
                while (true)
                {
                    byte[] pkg;
                    bool bFirst;
                    ErrorLog err = ReadPacket(timeout, sw, out pkg, out bFirst);
                    if (err != ErrorLog.SUCCESS)
                    {
                        return err;
                    }
                    // A packet marked first starts the reply over and drops anything joined before
                    // it.
                    if (bFirst)
                    {
                        payload.Clear();
                    }
                    payload.AddRange(pkg);
                    // A Standard reply ends with a packet shorter than 256 bytes: 300 bytes arrive
                    // as 256 and then 44. A reply that is an exact multiple of 256 bytes ends only
                    // once len_rcvd bytes have arrived.
                    if (pkg.Length < PKG_MAXLEN || protocol != ProtocolTypeMan.Standard || payload.Count >= len_rcvd)
                    {
                        break;
                    }
                }
                reply = payload.ToArray();
                return (reply.Length > 0 && reply[0] == 0) ? ErrorLog.ACKERROR : ErrorLog.SUCCESS;
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is IOException)
            {
                // The failed socket is dropped, so later requests get DSPDISCONNECTED at once
                // until a new Connect.
                Close();
                return ErrorLog.DSPDISCONNECTED;
            }
        }

        // One packet: 5-byte header (see MsgFactory.CreateCompleteMessagePacket), payload, payload sum.
        private ErrorLog ReadPacket(uint timeout, Stopwatch sw, out byte[] pkg, out bool bFirst)
        {
            pkg = null;
            bFirst = false;
            byte[] header = new byte[CommonDef.SIZEOFHEADER];
            if (!Read(header, timeout, sw))
            {
                return ErrorLog.ACKTIMEOUT;
            }
            // The low nibbles of all five header bytes plus the high nibbles of the first four,
            // modulo 16, must equal the high nibble of the fifth. Example: 12 00 03 00 E8 gives
            // 2+0+3+0+8 plus 1, which is 14 or 0xE, matching E8's high nibble; the 0x08 bit of E8
            // marks the packet as first.
            int parity = 0;
            for (int i = 0; i < CommonDef.SIZEOFHEADER; i++)
            {
                parity += header[i] & 0x0F;
                if (i < CommonDef.SIZEOFHEADER - 1)
                {
                    parity += (header[i] >> 4) & 0x0F;
                }
            }
            if ((parity & 0x0F) != (header[4] >> 4))
            {
                return ErrorLog.INVALIDHEADER;
            }
            // Example: header[2] of 0x10 gives 17 payload bytes; outside Standard, a header[3] of
            // 0x02 adds 512, for 529.
            int size = header[2] + 1;
            if (protocol != ProtocolTypeMan.Standard)
            {
                size += (header[3] & 0x07) << 8;
            }
            // One byte more for the checksum, which is the payload's byte sum modulo 256.
            byte[] body = new byte[size + 1];
            if (!Read(body, timeout, sw))
            {
                return ErrorLog.ACKTIMEOUT;
            }
            byte sum = 0;
            for (int i = 0; i < size; i++)
            {
                sum += body[i];
            }
            if (sum != body[size])
            {
                return ErrorLog.CHECKSUM;
            }
            bFirst = (header[4] & 0x08) != 0;
            pkg = new byte[size];
            Array.Copy(body, pkg, size);
            return ErrorLog.SUCCESS;
        }

        // Waits in slices of WAIT_SLICE ms, so that Stop is not held up by a long or infinite timeout.
        private bool Read(byte[] buf, uint timeout, Stopwatch sw)
        {
            int off = 0;
            while (off < buf.Length)
            {
                // INFINITE_TIMEOUT skips the deadline, but bStop still ends the wait.
                if (bStop || (timeout != CommonDef.INFINITE_TIMEOUT && sw.ElapsedMilliseconds >= timeout))
                {
                    return false;
                }
                if (!socket.Poll(WAIT_SLICE * 1000, SelectMode.SelectRead))
                {
                    continue;
                }
                // Receive may return fewer bytes than asked, hence the loop until the buffer is
                // full.
                int n = socket.Receive(buf, off, buf.Length - off, SocketFlags.None);
                // Zero bytes after a readable poll means the peer closed. The exception makes
                // Transact close the socket and report DSPDISCONNECTED.
                if (n <= 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                off += n;
            }
            return true;
        }

        // What the device sends while nothing waits for it is its own asynchronous message.
        private void ReadAsyncMessages()
        {
            // Loops while bytes are waiting. A packet with a bad header or sum, or one that does
            // not complete within KEEPALIVE_TIMEOUT, is dropped, and the next read starts at the
            // bytes that follow it.
            while (socket != null && socket.Available > 0)
            {
                byte[] pkg;
                bool bFirst;
                try
                {
                    if (ReadPacket(KEEPALIVE_TIMEOUT, Stopwatch.StartNew(), out pkg, out bFirst) != ErrorLog.SUCCESS)
                    {
                        continue;
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    Close();
                    return;
                }
                // sndmsg carries only the device handle, which tells the receiver which device
                // sent the message.
                SendMsg sndmsg = new SendMsg();
                sndmsg.href = handle;
                RcvdMsg rcvmsg = new RcvdMsg();
                rcvmsg.msg.data = pkg;
                rcvmsg.msg.len = pkg.Length;
                rcvmsg.protocol_type = protocol;
                owner.Raise(new BlockingMessage(GUIEventTypeEnum.NTF_AsyncMsg, sndmsg, rcvmsg));
            }
        }

        // Every timer ms (the device page shows 20 ms for the device on view): the status alone (short
        // info), or for the device on view the VU meters, every amplimonitor_freq-th time the amplifier
        // and every cpumonitor_freq-th the CPU load.
        private void KeepAlive()
        {
            if (keepalive == null || bKeepAlivePaused || DateTime.UtcNow < next_keepalive)
            {
                return;
            }
            // The next period is counted from the start of this one, so the time the request takes
            // does not delay it.
            next_keepalive = DateTime.UtcNow.AddMilliseconds(keepalive.timer);

            KeepAliveParamsMan param = keepalive.uiparams;
            GetRTInfoMan info_type = GetRTInfoMan.KeepAlive;
            // Example with amplimonitor_freq 5 and cpumonitor_freq 3: counts 1 and 2 ask for the
            // VU meters, 3 and 6 for the CPU load, 5 for the amplifier, and 15 for the amplifier
            // too, because that test comes first. A frequency of 0 turns that reading off.
            if (!param.bShortInfo)
            {
                keepalive_count++;
                info_type = GetRTInfoMan.VUMeter;
                if (param.amplimonitor_freq > 0 && keepalive_count % param.amplimonitor_freq == 0)
                {
                    info_type = GetRTInfoMan.AmpliMonitor;
                }
                else if (param.cpumonitor_freq > 0 && keepalive_count % param.cpumonitor_freq == 0)
                {
                    info_type = GetRTInfoMan.CPULoad;
                }
            }

            byte[] data = null;
            int len_send = 0, len_rcvd = 0;
            MsgFactory.Create_GetStreamingStatus(keepalive.FWrev, id_msg++, info_type, param, ref data, ref len_send, ref len_rcvd);

            RealTimeInfoMessage ntf = new RealTimeInfoMessage();
            ntf.info.hRef = (uint)keepalive.hRef;
            ntf.info.info_type = info_type;
            ntf.info.block_ref = param.block_ref;
            ntf.info.ch_ref = param.ch0_meter;
            byte[] reply;
            ErrorLog err = Transact((byte)keepalive.addr, data, len_send, len_rcvd, KEEPALIVE_TIMEOUT, out reply);
            // Only a successful transaction is parsed, so reply is not null here; on any error,
            // info goes out unparsed with the error in err.
            if (err == ErrorLog.SUCCESS)
            {
                err = MsgParser.Parse_GetStreamingStatus(keepalive.FWrev, info_type, param.block_ref, param.ch0_meter, reply, reply.Length, ref ntf.info);
            }
            ntf.info.err = (int)err;
            owner.Raise(ntf);
        }

        // The records of a firmware image one by one, each acknowledged; progress in percent meanwhile,
        // then Return_UpdateFW with the result.
        private void SendRecords(UpdateFWParamsMessage msg)
        {
            protocol = msg.protocol_type;
            ErrorLog err = ErrorLog.SUCCESS;
            int count = msg.record_list.Count, percent = -1;
            // Stops at the first error, and only the first record is flagged as first. With no
            // records nothing is sent and SUCCESS comes back without progress events.
            for (int i = 0; i < count && err == ErrorLog.SUCCESS; i++)
            {
                FWRecordMan record = msg.record_list[i];
                byte[] data = null;
                int len_send = 0, len_rcvd = 0;
                MsgFactory.Create_SendRecordFirmware(protocol, msg.idxFW, record.address, msg.bDSP ? SendRecordType.for_DSP : SendRecordType.for_Micro,
                                                     record.type, i == 0, record.data, record.len, ref data, ref len_send, ref len_rcvd);
                byte[] reply;
                err = Transact(msg.addr, data, len_send, len_rcvd, Defines.STANDARDMSG_TIMEOUT, out reply);
                // A one-byte reply must be the MISC_RCVD_ACKOK opcode; longer replies are not
                // checked here.
                if (err == ErrorLog.SUCCESS && reply.Length == 1 && reply[0] != DevOpcode.MISC_RCVD_ACKOK)
                {
                    err = ErrorLog.ACKERROR;
                }
                // Percent is an integer and is raised only when it changes. With 300 records it is
                // 0 after the first, 1 after the third and 100 after the last.
                if ((i + 1) * 100 / count != percent)
                {
                    percent = (i + 1) * 100 / count;
                    owner.Raise(new ProcEventMessage(handle, percent));
                }
            }
            msg.err = (int)err;
            msg.type = GUIEventTypeEnum.Return_UpdateFW;
            owner.Raise(msg);
        }
    }
}
