/*
 * Stand-in for the amplifier on the network (the device itself is not rebuilt here): a console program
 * that speaks the program's device protocol with the tables of CommonDefLibrary (DevOpcode, LenRcvd,
 * RevChange), over TCP on 127.0.0.1 only and over UDP on all of this machine's addresses (so that a
 * broadcast discovery reaches it too).
 *  - UDP: answers the discovery request with its identity (serial, name, MAC, manufacturer id,
 *    firmware type, a revision at or above every RevChange threshold), its address 127.0.0.1 and, as a
 *    software mock when its TCP port is not the default, that port in bytes 37-38 (the program takes a
 *    mock for a demo device, whose jobs it simulates); answers the set-address request for its serial (it
 *    stays on 127.0.0.1) and keeps the DHCP choice it carries, reported in the discovery reply and
 *    the Ethernet info.
 *  - TCP: answers each read with its acknowledge opcode and exactly the LenRcvd bytes, acknowledges each
 *    set and keeps what it is sent (one value per kind of message, the software memory by address,
 *    the gain of each input module, read back in the module's data),
 *    answers reads with what it holds, answers keepalive with real-time info, accepts firmware records,
 *    switches to its bootloader and back as asked (its firmware type tells which runs). Its board info
 *    carries its manufacturer id, a microcontroller and Ethernet, its hardware selector starts in the asterisk
 *    position. It holds no licence words.
 * Usage: DeviceStandIn.exe [--sn N] [--name NAME] [--man ID] [--ch N] [--mcu N] [--tcp PORT] [--udp PORT]
 *   (under Mono: mono DeviceStandIn.exe ...). --ch sets its input and output pins and modules (2 each
 *   by default), --mcu its microcontroller's model (1 by default, 0 for a board without one). Both
 *   ports default to CommonDef.DEFAULT_DEVPORT_COMM;
 *   --tcp 0 lets the system choose. Once listening it prints "ready tcp=<port> udp=<port>"; it ends
 *   when its standard input ends (Ctrl+D).
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommonDefLibrary;

namespace DeviceStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            Device dev = new Device();
            int tcp_port = CommonDef.DEFAULT_DEVPORT_COMM, udp_port = CommonDef.DEFAULT_DEVPORT_COMM;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--sn": dev.sn = ulong.Parse(args[i + 1]); break;
                    case "--name": dev.name = args[i + 1]; break;
                    case "--man": dev.man_id = int.Parse(args[i + 1]); break;
                    case "--ch": dev.num_ch = byte.Parse(args[i + 1]); break;
                    case "--mcu": dev.mcu = byte.Parse(args[i + 1]); break;
                    case "--tcp": tcp_port = int.Parse(args[i + 1]); break;
                    case "--udp": udp_port = int.Parse(args[i + 1]); break;
                }
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, tcp_port);
            listener.Start();
            dev.tcp_port = ((IPEndPoint)listener.LocalEndpoint).Port;
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, udp_port));

            Run(() => dev.ServeUdp(udp));
            Run(() =>
            {
                while (true)
                {
                    Socket client = listener.AcceptSocket();
                    Run(() => dev.ServeTcp(client));
                }
            });
            Console.WriteLine("ready tcp=" + dev.tcp_port + " udp=" + ((IPEndPoint)udp.Client.LocalEndPoint).Port);
            Console.In.ReadToEnd();
        }

        static void Run(ThreadStart job)
        {
            Thread th = new Thread(job);
            th.IsBackground = true;
            th.Start();
        }
    }
}
