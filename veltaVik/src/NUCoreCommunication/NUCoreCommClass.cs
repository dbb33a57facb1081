/*
 * The communication layer between NUCoreApp and the devices. Post hands one of Shared's messages to a
 * worker thread and returns at once; every result comes back through CoreEvent, raised on the layer's
 * own threads (NUCoreApp.OnCoreEvent moves it to the UI thread).
 * Discovery and multicast requests travel by UDP: the PC listens on CommonDef.DEFAULT_SWPORT_DISC, the
 * devices on CommonDef.DEFAULT_DEVPORT_COMM. Commands travel over one TCP connection per device, each
 * served in order by its DeviceCmdManager, which also polls the device's keepalive between them.
 * What a request carries:
 *   DiscoveryMessage.data  byIP: the addresses to ask, 4 bytes each; bySN: the serial (8 bytes);
 *                          other modes ask the broadcast address of the PC's network (Init_NetworkInfo).
 *   BlockingMessage        Request_SendMsg: sndmsg.href names the device; the reply payload (unframed)
 *                          or ErrorLog's error (ACKTIMEOUT when no reply came in sndmsg.timeout ms,
 *                          DSPDISCONNECTED without a connection) comes back as Return_SendMsg.
 *                          Multicast ones go to sndmsg.unicast_addr, or the broadcast address when 0;
 *                          a blocking one comes back as Return_SendMulticastBlockingMsg with the
 *                          framed reply.
 *   ConnectionInfoMessage  Request_Connect_toIP / Request_RestartTCP: href, dstIP, port (0 for
 *                          CommonDef.DEFAULT_DEVPORT_COMM), nAttempt; comes back as Return_Connect_toIP
 *                          with err and handle_ret (not zero once connected).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using CommonDefLibrary;
using Shared;
using veltaVik;

namespace NUCoreCommunication
{
    /// <summary>
    /// Invoked on whichever layer thread produced the message, not on the thread that posted the
    /// request.
    /// </summary>
    public delegate void CoreEventHandler(GUIMessage msg);

    /// <summary>
    /// devices is read and changed only by the worker thread, and by Stop after the worker has been
    /// joined, so it has no lock. network_info is written only by the worker and read by the job
    /// threads. Discovery, multicast and ping jobs each run on a thread of their own and share the
    /// UDP fields with the UDP receive thread.
    /// </summary>
    public class NUCoreCommClass
    {
        public const int PING_TIMEOUT = 1000;       // ms for one echo

        public event CoreEventHandler CoreEvent;

        /// <summary>
        /// Unbounded, and read only by WorkerLoop, in posting order.
        /// </summary>
        private BlockingCollection<GUIMessage> queue = new BlockingCollection<GUIMessage>();
        private Thread worker;
        private Dictionary<int, DeviceCmdManager> devices = new Dictionary<int, DeviceCmdManager>();
        private NetworkInfoMessage network_info;
        /// <summary>
        /// Null while UDP is closed. Job threads and the receive thread copy it to a local before
        /// use, because the worker can close it meanwhile.
        /// </summary>
        private UdpClient udp;
        private BlockingCollection<byte[]> discovery_replies;   // set while a discovery collects replies
        private BlockingCollection<byte[]> multicast_replies;   // set while a multicast request waits
        /// <summary>
        /// Lets only one blocking multicast request wait at a time, so multicast_replies belongs to
        /// a single request.
        /// </summary>
        private object multicast_lock = new object();
        /// <summary>
        /// One flag covers all discoveries and one all ping lists: a stop ends every one running,
        /// and a new start clears the flag again.
        /// </summary>
        private volatile bool bStopDiscovery;
        private volatile bool bStopPing;

        /// <summary>
        /// A second call while running does nothing; after Stop, a call starts a fresh worker.
        /// </summary>
        public void Start()
        {
            if (worker != null)
            {
                return;
            }
            worker = new Thread(WorkerLoop);
            worker.IsBackground = true;
            worker.Name = "NUCoreComm";
            worker.Start();
        }

        /// <summary>
        /// ThreadDeath is queued behind any pending messages, so those are dispatched first. Only
        /// then are the running discovery and ping jobs told to stop, each device manager stopped
        /// and joined in turn, and the UDP socket closed, which ends its receive thread.
        /// </summary>
        public void Stop()
        {
            if (worker == null)
            {
                return;
            }
            GUIMessage msg = new GUIMessage();
            msg.type = GUIEventTypeEnum.ThreadDeath;
            Post(msg);
            worker.Join();
            worker = null;

            bStopDiscovery = true;
            bStopPing = true;
            foreach (DeviceCmdManager dev in devices.Values)
            {
                dev.Stop();
            }
            devices.Clear();
            CloseUDP();
        }

        /// <summary>
        /// Never blocks; the result comes back only through CoreEvent.
        /// </summary>
        public void Post(GUIMessage msg)
        {
            queue.Add(msg);
        }

        /// <summary>
        /// True when the address answers an echo request; with bRetry it is asked up to
        /// CommonDef.CONNECTSOCKET_MAXATTEMPT times.
        /// </summary>
        public static bool PingIP_wrapper(byte[] ip, bool bRetry)
        {
            // Each attempt waits up to PING_TIMEOUT, so a silent address costs attempts times one
            // second. A PingException counts as a failed attempt, and only the first four bytes of
            // ip are used.
            int attempts = bRetry ? CommonDef.CONNECTSOCKET_MAXATTEMPT : 1;
            using (Ping ping = new Ping())
            {
                for (int i = 0; i < attempts; i++)
                {
                    try
                    {
                        if (ping.Send(new IPAddress(new byte[] { ip[0], ip[1], ip[2], ip[3] }), PING_TIMEOUT).Status == IPStatus.Success)
                        {
                            return true;
                        }
                    }
                    catch (PingException)
                    {
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only at the first count entries, stopping at the end of the array when count is
        /// larger, and gives false when count is 0 or less. Example: 7 in {3, 7, 9} is found with
        /// count 2 but not with count 1.
        /// </summary>
        public static bool FindDataInVect_wrapper(int value, int[] vect, int count)
        {
            for (int i = 0; i < count && i < vect.Length; i++)
            {
                if (vect[i] == value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The delegate is copied first, so a handler removed between the test and the call cannot
        /// leave a null to invoke. The handler runs on the raising thread: the worker, a device
        /// thread, the UDP thread or a job thread.
        /// </summary>
        internal void Raise(GUIMessage msg)
        {
            CoreEventHandler handler = CoreEvent;
            if (handler != null)
            {
                handler(msg);
            }
        }

        /// <summary>
        /// An exception from one message is reported as a CoreDebugStringMan and the next message
        /// is still handled.
        /// </summary>
        private void WorkerLoop()
        {
            foreach (GUIMessage msg in queue.GetConsumingEnumerable())
            {
                if (msg.type == GUIEventTypeEnum.ThreadDeath)
                {
                    break;
                }
                try
                {
                    Dispatch(msg);
                }
                catch (Exception ex)
                {
                    Raise(new CoreDebugStringMan(ex.ToString()));
                }
            }
        }

        /// <summary>
        /// Device requests are routed by handle to that device's manager, and messages of unlisted
        /// types are dropped without notice.
        /// </summary>
        private void Dispatch(GUIMessage msg)
        {
            switch (msg.type)
            {
                case GUIEventTypeEnum.Init_NetworkInfo:
                    network_info = (NetworkInfoMessage)msg;
                    break;

                case GUIEventTypeEnum.Request_StartBroadcasters:
                    OpenUDP();
                    break;

                case GUIEventTypeEnum.Request_StopBroadcasters:
                    CloseUDP();
                    break;

                case GUIEventTypeEnum.Request_StartDiscovery:
                    OpenUDP();
                    bStopDiscovery = false;
                    // Runs on its own thread so the worker stays free, for example to take
                    // Request_StopDiscovery while the discovery is waiting for replies.
                    RunInThread(() => Discover((DiscoveryMessage)msg));
                    break;

                case GUIEventTypeEnum.Request_StopDiscovery:
                    bStopDiscovery = true;
                    break;

                case GUIEventTypeEnum.Request_SendMulticastMsg:
                case GUIEventTypeEnum.Request_SendMulticastBlockingMsg:
                    // UDP is opened here on the worker, before the job starts, so the socket
                    // exists when SendUDP reads it.
                    OpenUDP();
                    RunInThread(() => SendMulticast((BlockingMessage)msg));
                    break;

                case GUIEventTypeEnum.Request_PingIPs_Start:
                    bStopPing = false;
                    RunInThread(() => PingList((PingIPsMessage)msg));
                    break;

                case GUIEventTypeEnum.Request_PingIPs_Stop:
                    bStopPing = true;
                    break;

                case GUIEventTypeEnum.Create_DeviceCmdManager:
                    GetDevice(((DeviceCmdMananagerInfoMan)msg).handle);
                    break;

                case GUIEventTypeEnum.Delete_DeviceCmdManager:
                    DeviceCmdManager dev;
                    // Removed before stopping. Stop joins the device thread, so the worker waits
                    // here until that device's current request has ended.
                    if (devices.TryGetValue(((DeviceCmdMananagerInfoMan)msg).handle, out dev))
                    {
                        devices.Remove(((DeviceCmdMananagerInfoMan)msg).handle);
                        dev.Stop();
                    }
                    break;

                case GUIEventTypeEnum.Request_Connect_toIP:
                case GUIEventTypeEnum.Request_RestartTCP:
                    // Connect, send, keepalive and firmware requests create the manager when it is
                    // missing, so Create_DeviceCmdManager is not needed before them.
                    GetDevice(((ConnectionInfoMessage)msg).href).Post(msg);
                    break;

                case GUIEventTypeEnum.Request_SendMsg:
                    GetDevice(((BlockingMessage)msg).sndmsg.href).Post(msg);
                    break;

                case GUIEventTypeEnum.KeepAlive_SetParams:
                    GetDevice(((KeepAliveMessageParams)msg).hRef).Post(msg);
                    break;

                case GUIEventTypeEnum.KeepAlive_Pause:
                case GUIEventTypeEnum.KeepAlive_Resume:
                case GUIEventTypeEnum.Request_DisconnectDevice:
                    GetDevice(((DeviceCmdMananagerInfoMan)msg).handle).Post(msg);
                    break;

                case GUIEventTypeEnum.Request_UpdateFW:
                    GetDevice(((UpdateFWParamsMessage)msg).handle).Post(msg);
                    break;
            }
        }

        private DeviceCmdManager GetDevice(int handle)
        {
            DeviceCmdManager dev;
            if (!devices.TryGetValue(handle, out dev))
            {
                dev = new DeviceCmdManager(this, handle);
                devices.Add(handle, dev);
            }
            return dev;
        }

        /// <summary>
        /// Starts an unnamed background thread; an exception in the job is reported as a
        /// CoreDebugStringMan and does not end the process.
        /// </summary>
        private void RunInThread(ThreadStart job)
        {
            Thread th = new Thread(() =>
            {
                try
                {
                    job();
                }
                catch (Exception ex)
                {
                    Raise(new CoreDebugStringMan(ex.ToString()));
                }
            });
            th.IsBackground = true;
            th.Start();
        }

        #region UDP: discovery and multicast

        private void OpenUDP()
        {
            if (udp != null)
            {
                return;
            }
            udp = new UdpClient();
            // ReuseAddress lets the bind succeed while another socket still holds the discovery
            // port.
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Any, CommonDef.DEFAULT_SWPORT_DISC));
            udp.EnableBroadcast = true;
            // The receive thread keeps its own reference, so it can tell when CloseUDP has
            // replaced or cleared udp.
            UdpClient client = udp;
            Thread th = new Thread(() => UdpLoop(client));
            th.IsBackground = true;
            th.Name = "NUCoreComm UDP";
            th.Start();
        }

        /// <summary>
        /// Closing the client makes the pending Receive in UdpLoop throw, which ends that thread.
        /// </summary>
        private void CloseUDP()
        {
            if (udp != null)
            {
                udp.Close();
                udp = null;
            }
        }

        // Replies to the discovery go to the discovery that waits, any other frame to the multicast
        // request that waits, else it is a device's own multicast message.
        private void UdpLoop(UdpClient client)
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] frame;
                try
                {
                    frame = client.Receive(ref from);
                }
                catch (SocketException)
                {
                    // While this client is still the current one, a socket error is skipped and
                    // reading goes on; once udp has changed the thread ends.
                    if (udp != client) break;
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                // The opcode is the first byte after the header, so frames without it are dropped.
                if (frame.Length <= CommonDef.SIZEOFHEADER)
                {
                    continue;
                }
                // Read once into locals, so a job clearing a field at the same moment cannot leave
                // a null between the test and the Add.
                BlockingCollection<byte[]> discovery = discovery_replies;
                BlockingCollection<byte[]> multicast = multicast_replies;
                // A discovery reply with no discovery waiting is dropped, and is never passed on
                // as a multicast reply or message.
                if (frame[CommonDef.SIZEOFHEADER] == DevOpcode.BROADCAST_ACK_WHOISTHERE)
                {
                    if (discovery != null) discovery.Add(frame);
                }
                else if (multicast != null)
                {
                    multicast.Add(frame);
                }
                else
                {
                    RcvdMsg rcvmsg = new RcvdMsg();
                    rcvmsg.msg.data = frame;
                    rcvmsg.msg.len = frame.Length;
                    Raise(new BlockingMessage(GUIEventTypeEnum.NTF_MulticastAsyncMsg, null, rcvmsg));
                }
            }
        }

        /// <summary>
        /// The frame is built once, addressed to the device broadcast address, and sent to every
        /// target, unicast ones included. A failed send is reported and the other targets are still
        /// tried; with UDP closed nothing is sent.
        /// </summary>
        private void SendUDP(byte[] payload, int len, List<IPAddress> targets)
        {
            byte[] frame = null;
            int size = MsgFactory.CreateCompleteMessagePacket((byte)CommonDef.DEV_BROADCAST_ADDRESS, (byte)CommonDef.PC_ADDR, payload, len, 0, true, ProtocolTypeMan.Standard, ref frame);
            UdpClient client = udp;
            if (client == null)
            {
                return;
            }
            foreach (IPAddress ip in targets)
            {
                try
                {
                    client.Send(frame, size, new IPEndPoint(ip, CommonDef.DEFAULT_DEVPORT_COMM));
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    Raise(new CoreDebugStringMan(ip + ": " + ex.Message));
                }
            }
        }

        // The broadcast address of the PC's network, from Init_NetworkInfo.
        private IPAddress BroadcastAddress()
        {
            NetworkInfoMessage info = network_info;
            if (info == null || (info.IP[0] == 0 && info.IP[1] == 0 && info.IP[2] == 0 && info.IP[3] == 0))
            {
                return IPAddress.Broadcast;
            }
            byte[] addr = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                addr[i] = (byte)(info.IP[i] | ~info.Submask[i]);
            }
            return new IPAddress(addr);
        }

        private void Discover(DiscoveryMessage msg)
        {
            GUIMessage start = new GUIMessage();
            start.type = GUIEventTypeEnum.NTF_DiscoveryStart;
            Raise(start);

            List<IPAddress> targets = new List<IPAddress>();
            if (msg.mode == DiscoveryMode.byIP && msg.data != null)
            {
                // Bytes beyond a multiple of four are ignored: 10 bytes give two addresses.
                for (int i = 0; i + 4 <= msg.data.Length; i += 4)
                {
                    targets.Add(new IPAddress(new byte[] { msg.data[i], msg.data[i + 1], msg.data[i + 2], msg.data[i + 3] }));
                }
            }
            else
            {
                targets.Add(BroadcastAddress());
            }

            byte[] request = null;
            int len_send = 0, len_rcvd = 0;
            MsgFactory.Create_WhoIsThere(ref request, ref len_send, ref len_rcvd);

            BlockingCollection<byte[]> replies = new BlockingCollection<byte[]>();
            // Set before sending, because a discovery reply that arrives while the field is null
            // is dropped.
            discovery_replies = replies;
            SendUDP(request, len_send, targets);

            DiscoveredIPMessage found = new DiscoveredIPMessage();
            DateTime end = DateTime.UtcNow.AddMilliseconds(CommonDef.MULTICASTREQ_TIMEOUT);
            byte[] frame;
            // The wait is counted from sending, up to MULTICASTREQ_TIMEOUT. Once the deadline has
            // passed TryTake gets 0 and returns at once, which ends the loop; a stop is noticed
            // only after the next reply or the timeout.
            while (!bStopDiscovery && replies.TryTake(out frame, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
            {
                DiscoverdDeviceInfoMsgMan info = new DiscoverdDeviceInfoMsgMan();
                if (MsgParser.Parse_WhoIsThere(frame, frame.Length, info) != ErrorLog.SUCCESS)
                {
                    continue;
                }
                // The serial is read from the first eight bytes of data in BitConverter's byte
                // order.
                if (msg.mode == DiscoveryMode.bySN && msg.data != null && info.SN != BitConverter.ToUInt64(msg.data, 0))
                {
                    continue;
                }
                // A device that answers twice, for instance through two of the asked addresses, is
                // listed once by serial.
                if (!found.list.Exists(d => d.SN == info.SN))
                {
                    found.list.Add(info);
                }
            }
            // From here on, late discovery replies are dropped. The list, possibly empty, is
            // raised before NTF_DiscoveryStopped.
            discovery_replies = null;

            Raise(found);
            GUIMessage stop = new GUIMessage();
            stop.type = GUIEventTypeEnum.NTF_DiscoveryStopped;
            Raise(stop);
        }

        private void SendMulticast(BlockingMessage msg)
        {
            List<IPAddress> targets = new List<IPAddress>();
            // The uint's bytes, in BitConverter's order, become the address octets; 0 selects the
            // broadcast address.
            targets.Add(msg.sndmsg.unicast_addr != 0 ? new IPAddress(BitConverter.GetBytes(msg.sndmsg.unicast_addr)) : BroadcastAddress());

            if (msg.type == GUIEventTypeEnum.Request_SendMulticastMsg)
            {
                SendUDP(msg.sndmsg.msg.data, msg.sndmsg.msg.len, targets);
                return;
            }

            // A second blocking request waits here until the first has its reply or has timed out;
            // a non-blocking send does not take the lock.
            lock (multicast_lock)
            {
                BlockingCollection<byte[]> replies = new BlockingCollection<byte[]>();
                multicast_replies = replies;
                SendUDP(msg.sndmsg.msg.data, msg.sndmsg.msg.len, targets);

                byte[] frame;
                // CommonDef.INFINITE_TIMEOUT maps to Timeout.Infinite; any other value is cast to
                // int milliseconds.
                int timeout = (msg.sndmsg.timeout == CommonDef.INFINITE_TIMEOUT) ? Timeout.Infinite : (int)msg.sndmsg.timeout;
                // Only the first frame is taken; any others that arrive meanwhile are discarded
                // with this collection.
                if (replies.TryTake(out frame, timeout))
                {
                    msg.rcvmsg.msg.data = frame;
                    msg.rcvmsg.msg.len = frame.Length;
                    msg.rcvmsg.err = (int)ErrorLog.SUCCESS;
                }
                else
                {
                    // the request's zeroed reply buffer comes back: the callers read no answer in it
                    msg.rcvmsg.err = (int)ErrorLog.ACKTIMEOUT;
                }
                multicast_replies = null;
            }
            // Only blocking requests get here; the non-blocking kind returned above without
            // raising anything.
            msg.type = GUIEventTypeEnum.Return_SendMulticastBlockingMsg;
            Raise(msg);
        }

        #endregion

        // Each address of the list is asked in turn: NTF_PingIPs carries it in curr_IP when it answered
        // (0.0.0.0 otherwise) and the part of the list done in waitbarval (1 at the end).
        private void PingList(PingIPsMessage msg)
        {
            // Example: four addresses give 0.25, 0.5, 0.75 and 1.0. A stop is checked before each
            // address and leaves out the rest, with no final 1.0, while an empty list still
            // reports 1.0. With no retry, each address takes at most PING_TIMEOUT.
            int count = msg.IPlist.Count;
            for (int i = 0; i < count && !bStopPing; i++)
            {
                PingIPsMessage ntf = new PingIPsMessage(GUIEventTypeEnum.NTF_PingIPs);
                if (PingIP_wrapper(msg.IPlist[i], false))
                {
                    Array.Copy(msg.IPlist[i], ntf.curr_IP, 4);
                }
                ntf.waitbarval = (double)(i + 1) / count;
                Raise(ntf);
            }
            if (count == 0)
            {
                PingIPsMessage ntf = new PingIPsMessage(GUIEventTypeEnum.NTF_PingIPs);
                ntf.waitbarval = 1.0;
                Raise(ntf);
            }
        }
    }
}
