/*
 * Stand-in for the amplifier: what the device holds and how it answers (see Program.cs).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using CommonDefLibrary;

namespace DeviceStandIn
{
    class Device
    {
        public const int PKG_MAXLEN = 256;      // payload bytes in one packet (8-bit length field)
        public const byte FW_TYPE = 1;          // firmware type code of the discovery reply and of FWINFO
        public const byte FW_TYPE_BOOT = 0x3F;  // the same in the bootloader (Utility.GetFirmwareType)
        public const byte FWINFO_TYPE = (byte)FWType.NOS;   // FWINFO's firmware type, of FWType (the discovery code is another table)

        // Request opcodes that travel in byte [1] after SECONDARY_MSG_SET (DevOpcode's second space).
        static readonly string[] SECONDARY = {
            "DEVICE_GET_ANALOGVALTEST", "DEVICE_GET_AVAILABLEGPIO", "DEVICE_GET_BOARDCURRSTATUS", "DEVICE_GET_BOARDGAIN",
            "DEVICE_GET_DEBUGDATA", "DEVICE_GET_DIAGNOSTICSREC", "DEVICE_GET_DSPREADY", "DEVICE_GET_FLASHMEMORY",
            "DEVICE_GET_GPIOPARAMS", "DEVICE_GET_REPORTTEST", "DEVICE_GET_RGBLEDCOLOR", "DEVICE_GET_STATISTICS",
            "DEVICE_GET_SWMEMORY", "DEVICE_SET_AMPLIMODETEST", "DEVICE_SET_AUTOPOWERONTEST", "DEVICE_SET_BOARDGAIN",
            "DEVICE_SET_CUSTOMDEFCONF", "DEVICE_SET_DEBUGDATA", "DEVICE_SET_FANSPEED", "DEVICE_SET_FLASHMEMORY",
            "DEVICE_SET_GPIOPARAMS", "DEVICE_SET_GPIOTEST", "DEVICE_SET_GPOFIXED", "DEVICE_SET_PEAKEVALTEST",
            "DEVICE_SET_POTENTIOMETERTEST", "DEVICE_SET_RGBLEDCOLOR", "DEVICE_SET_STARTDIAGNOSTICS", "DEVICE_SET_SWLOG",
            "DEVICE_SET_SWMEMORY", "DEVICE_STARTTEST", "DEVINFO_GET_INREFLVL", "DEVINFO_GET_OUTREFLVL",
            "EXTSERVER_GET_INMODDATA", "EXTSERVER_GET_OUTMODDATA", "IDENT_SEND_PHASECHECKSTART", "INMOD_SET_RACE",
            "INMOD_SET_SPATIALIZER", "INMOD_SET_UPMIXER", "IOMOD_SET_BYPASSALL", "MISC_GET_LIVEMASTERGAIN",
            "MISC_SEND_BTRECORDFW", "MISC_SEND_CLEARPRESETS", "MISC_SEND_CONNFLAG", "MISC_SEND_POWERMANAGER",
            "OUTMOD_GET_SPKBLOCK", "OUTMOD_SET_LIMITER_BYPASS", "OUTMOD_SET_SPKBLOCK", "PININ_SET_MUTE",
            "PINOUT_SET_MUTE", "PRESETHW_GET_BLOCKINFO", "PRESETHW_GET_CURRSEL", "PRESETHW_GET_POTSEL",
            "PRESETHW_SAVE_CURRDATA", "PRESETHW_SET_CURRSEL", "PRESETHW_SET_POTSEL", "PRESET_SEND_COPY",
            "SECURITY_GET_BLUETOOTH", "SECURITY_SEND_BLUETOOTH", "SOURCE_GET_PARAMS", "SOURCE_GET_SELSOURCE",
            "SOURCE_SET_LIVEPARAMS", "SOURCE_SET_PARAMS", "ZONE_GET_EQ", "ZONE_GET_IDLIST",
            "ZONE_GET_PARAMS", "ZONE_SEND_REMOVEALL", "ZONE_SET_EQ", "ZONE_SET_PARAMS" };

        public ulong sn = 1;
        public string name = "STANDIN";
        public int man_id = MANID.SOLNEREX;
        public int tcp_port;
        public byte num_ch = 2;                 // input and output pins, input and output modules (--ch)
        public byte mcu = 1;                    // its microcontroller's model in the board info, 0 for none (--mcu)
        byte id = 1;
        readonly byte[] ip = { 127, 0, 0, 1 }, mask = { 255, 0, 0, 0 };
        readonly ushort revision = (ushort)typeof(RevChange).GetFields().Max(f => (int)f.GetValue(null));
        bool bStreaming, bIdentify, bBootloader, bDHCP;
        int connections;
        readonly Dictionary<string, byte[]> held = new Dictionary<string, byte[]>();
        readonly Dictionary<int, byte[]> swmemory = new Dictionary<int, byte[]>();
        readonly Dictionary<int, float> gain_in = new Dictionary<int, float>();    // linear gain of each input module
        readonly object sync = new object();

        static byte Opcode(string name)
        {
            FieldInfo f = typeof(DevOpcode).GetField(name);
            return (f == null) ? (byte)0 : (byte)f.GetValue(null);
        }

        static int Length(string name)
        {
            FieldInfo f = typeof(LenRcvd).GetField(name);
            return (f == null) ? 0 : (int)f.GetValue(null);
        }

        static string RequestName(bool bSecondary, byte code)
        {
            foreach (FieldInfo f in typeof(DevOpcode).GetFields())
            {
                if ((byte)f.GetValue(null) == code && (Array.IndexOf(SECONDARY, f.Name) >= 0) == bSecondary &&
                    !f.Name.Contains("_ACK_") && !f.Name.StartsWith("MISC_RCVD_") && !f.Name.StartsWith("SECONDARY_"))
                {
                    return f.Name;
                }
            }
            return null;
        }

        byte[] Mac()
        {
            byte[] mac = { 0x02, 0x00, 0, 0, 0, 0 };
            Array.Copy(BitConverter.GetBytes((uint)sn), 0, mac, 2, 4);
            return mac;
        }

        #region transport

        public void ServeUdp(UdpClient udp)
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] frame;
                try
                {
                    frame = udp.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                if (frame.Length < CommonDef.SIZEOFHEADER + 2 || frame.Length < CommonDef.SIZEOFHEADER + frame[2] + 1)
                {
                    continue;
                }
                byte[] p = new byte[frame[2] + 1];
                Array.Copy(frame, CommonDef.SIZEOFHEADER, p, 0, p.Length);
                byte[] reply = null;
                int port = 0;
                lock (sync)
                {
                    if (p[0] == DevOpcode.BROADCAST_SEND_WHOISTHERE && p.Length >= 7)
                    {
                        reply = WhoIsThere();
                        port = BitConverter.ToUInt16(p, 5);
                    }
                    else if (p[0] == DevOpcode.BROADCAST_SET_ETHINFO && p.Length >= 28 && BitConverter.ToUInt64(p, 1) == sn)
                    {
                        reply = new byte[LenRcvd.BROADCAST_ACK_ETHINFO];
                        reply[0] = DevOpcode.BROADCAST_ACK_ETHINFO;
                        Array.Copy(BitConverter.GetBytes(sn), 0, reply, 1, 8);
                        Array.Copy(ip, 0, reply, 9, 4);
                        reply[13] = (byte)((p[9] == ip[0] && p[10] == ip[1] && p[11] == ip[2] && p[12] == ip[3]) ? 1 : 0);
                        port = BitConverter.ToUInt16(p, 26);
                        bDHCP = (p[21] & 0x01) == 1;     // kept and reported; it stays on 127.0.0.1
                    }
                }
                if (reply != null)
                {
                    byte[] f = Frame(reply, 0, reply.Length, 0);
                    udp.Send(f, f.Length, new IPEndPoint(from.Address, port));
                }
            }
        }

        // Packets of one request are joined: a packet of PKG_MAXLEN bytes may be followed by more, the
        // packet flagged first starts a new request.
        public void ServeTcp(Socket s)
        {
            lock (sync) connections++;
            try
            {
                List<byte> pending = null;
                while (true)
                {
                    if (pending != null && !s.Poll(200000, SelectMode.SelectRead))
                    {
                        Reply(s, pending.ToArray());
                        pending = null;
                        continue;
                    }
                    byte[] header = ReadExact(s, CommonDef.SIZEOFHEADER);
                    if (header == null) break;
                    bool gen3 = (header[4] & 0x07) == 0x04;
                    int size = header[2] + 1 + (gen3 ? (header[3] & 0x07) << 8 : 0);
                    byte[] body = ReadExact(s, size + 1);
                    if (body == null) break;
                    if ((header[4] & 0x08) != 0 && pending != null)
                    {
                        Reply(s, pending.ToArray());
                        pending = null;
                    }
                    if (pending == null) pending = new List<byte>();
                    pending.AddRange(body.Take(size));
                    if (gen3 || size < PKG_MAXLEN)
                    {
                        Reply(s, pending.ToArray());
                        pending = null;
                    }
                }
            }
            catch (SocketException)
            {
            }
            finally
            {
                s.Close();
                lock (sync) connections--;
            }
        }

        static byte[] ReadExact(Socket s, int n)
        {
            byte[] buf = new byte[n];
            for (int off = 0; off < n; )
            {
                int r = s.Receive(buf, off, n - off, SocketFlags.None);
                if (r <= 0) return null;
                off += r;
            }
            return buf;
        }

        void Reply(Socket s, byte[] request)
        {
            byte[] reply;
            lock (sync)
            {
                try
                {
                    reply = Answer(request);
                }
                catch (Exception)
                {
                    reply = new byte[] { 0 };   // device failure
                }
            }
            for (int off = 0, iPkg = 0; off < reply.Length; off += PKG_MAXLEN, iPkg++)
            {
                s.Send(Frame(reply, off, Math.Min(PKG_MAXLEN, reply.Length - off), iPkg));
            }
        }

        // Header as MsgFactory.CreateCompleteMessagePacket builds it, to the PC, bit 3 on the first packet.
        byte[] Frame(byte[] data, int off, int n, int iPkg)
        {
            byte[] f = new byte[CommonDef.SIZEOFHEADER + n + 1];
            f[0] = (byte)CommonDef.PC_ADDR;
            f[1] = id;
            f[2] = (byte)(n - 1);
            f[3] = (byte)(iPkg & 0xFF);
            f[4] = (byte)(((iPkg >> 8) & 0x07) | (iPkg == 0 ? 0x08 : 0));
            int parity = 0;
            for (int i = 0; i < CommonDef.SIZEOFHEADER; i++)
            {
                parity += f[i] & 0x0F;
                if (i < CommonDef.SIZEOFHEADER - 1) parity += f[i] >> 4;
            }
            f[4] |= (byte)((parity & 0x0F) << 4);
            byte sum = 0;
            for (int i = 0; i < n; i++)
            {
                f[CommonDef.SIZEOFHEADER + i] = data[off + i];
                sum += data[off + i];
            }
            f[CommonDef.SIZEOFHEADER + n] = sum;
            return f;
        }

        #endregion

        #region answers

        byte[] WhoIsThere()
        {
            byte[] r = new byte[LenRcvd.BROADCAST_SEND_WHOISTHERE];
            r[0] = DevOpcode.BROADCAST_ACK_WHOISTHERE;
            Array.Copy(BitConverter.GetBytes(sn), 0, r, 1, 8);
            Array.Copy(ip, 0, r, 9, 4);
            // a software mock (port in [37]) only off the default port: the program simulates a mock's update
            r[13] = (byte)((tcp_port != CommonDef.DEFAULT_DEVPORT_COMM ? 0x80 : 0) | (connections > 0 ? 0x03 : 0) | (bDHCP ? 0x04 : 0));   // busy, by this machine; DHCP
            Array.Copy(BitConverter.GetBytes(revision), 0, r, 14, 2);
            r[16] = bBootloader ? FW_TYPE_BOOT : FW_TYPE;
            Array.Copy(BitConverter.GetBytes((ushort)man_id), 0, r, 17, 2);
            byte[] text = Encoding.ASCII.GetBytes(name);
            Array.Copy(text, 0, r, 19, Math.Min(text.Length, CommonDef.DSPNAME_MAXLEN));
            Array.Copy(Mac(), 0, r, 31, 6);
            Array.Copy(BitConverter.GetBytes((ushort)tcp_port), 0, r, 37, 2);
            return r;
        }

        byte[] Answer(byte[] p)
        {
            bool sec = p[0] == DevOpcode.SECONDARY_MSG_SET && p.Length > 1;
            string request = RequestName(sec, sec ? p[1] : p[0]);
            if (request == null)
            {
                return Ack(p, sec);
            }
            switch (request)
            {
                case "MISC_GET_REALTIMEINFO": return RealTimeInfo(p);
                case "MISC_SEND_STARTSTREAMING": bStreaming = true; break;
                case "MISC_SEND_STOPSTREAMING": bStreaming = false; break;
                case "MISC_SEND_STARTIDENTIFY": bIdentify = true; break;
                case "MISC_SEND_STOPIDENTIFY": bIdentify = false; break;
                case "MISC_SET_FWMODE": bBootloader = (p[1] & 0x07) == 0x06; break;    // mode 6 goes to the bootloader, the others to the firmware
                case "MISC_SET_BOARDID":
                    sn = BitConverter.ToUInt64(p, 1);
                    id = p[9];
                    name = Encoding.ASCII.GetString(p, 10, CommonDef.DSPNAME_MAXLEN).TrimEnd('\0');
                    break;
                case "INMOD_SET_GAINDELAY":
                    // [1] the modules, [2] bit 0 gain (else delay), [3..6] the value
                    for (int i = 0; i < 8 && (p[2] & 1) == 1; i++)
                    {
                        if (((p[1] >> i) & 1) == 1) gain_in[i] = BitConverter.ToSingle(p, 3);
                    }
                    break;
                case "DEVICE_SET_SWMEMORY":
                    int n = Math.Min(BitConverter.ToInt16(p, 11), p.Length - 20);
                    Array.Copy(p, 20, Memory(p[7]), BitConverter.ToUInt16(p, 8), Math.Max(0, n));
                    return Ack(p, sec);
            }

            string ack = (request == "IDENT_SET_ANCPATH") ? "IDENT_ACK_SETANCPATH" : request.Replace("_GET_", "_ACK_").Replace("_SET_", "_ACK_").Replace("_SEND_", "_ACK_");
            if (Length(ack) > 0 && (request.Contains("_GET_") || request.EndsWith("TEST") || request == "IDENT_SET_ANCPATH"))
            {
                return Read(p, sec, ack);
            }
            if (!request.StartsWith("LICENCE_"))
            {
                held[ack] = p;
            }
            return Ack(p, sec);
        }

        // Requests of the layout with a message id (parameters from [13]) get the 12-byte ACK that
        // echoes it, the others the one-byte ACK.
        static byte[] Ack(byte[] p, bool sec)
        {
            if (p.Length < 13)
            {
                return new byte[] { DevOpcode.MISC_RCVD_ACKOK };
            }
            byte[] r = new byte[LenRcvd.MISC_SEND_ACKOK_HL];
            r[0] = DevOpcode.MISC_RCVD_ACKOK;
            Array.Copy(p, 2, r, 2, 4);
            r[7] = p[0];
            r[8] = sec ? p[1] : (byte)0;
            return r;
        }

        byte[] Read(byte[] p, bool sec, string ack)
        {
            int len = (p.Length >= 13 && Length(ack + "_HL") > 0) ? Length(ack + "_HL") : Length(ack);
            byte[] r = new byte[len];
            int start = sec ? 2 : 1;
            byte[] set;
            if (held.TryGetValue(ack, out set) && Math.Min(set.Length, len) > start)
            {
                Array.Copy(set, start, r, start, Math.Min(set.Length, len) - start);
            }
            if (ack != "DEVINFO_ACK_BOARDINFO" && p.Length > 2)
            {
                Array.Copy(p, 2, r, 2, Math.Min(Math.Min(p.Length, 13), len) - 2);     // message id, page, channel, level, index
            }
            r[0] = sec ? DevOpcode.SECONDARY_MSG_ACK : Opcode(ack);
            if (sec)
            {
                r[1] = Opcode(ack);
            }

            switch (ack)
            {
                case "DEVINFO_ACK_FWINFO":
                    Array.Copy(BitConverter.GetBytes(revision), 0, r, 1, 2);
                    r[3] = 1;       // build
                    r[7] = 1;       // major
                    r[9] = bBootloader ? FW_TYPE_BOOT : FWINFO_TYPE;
                    r[14] = r[15] = num_ch;     // input and output modules
                    r[31] = r[32] = num_ch;     // input and output pins
                    break;
                case "DEVINFO_ACK_BOARDINFO":
                    r[3] = r[4] = num_ch;       // hardware inputs and outputs
                    Array.Copy(BitConverter.GetBytes(sn), 0, r, 11, 8);
                    Array.Copy(BitConverter.GetBytes((ushort)man_id), 0, r, 19, 2);   // as the discovery reply
                    Array.Clear(r, 153, 8);     // no licence word
                    if (set == null)
                    {
                        r[6] = mcu;     // its microcontroller and Ethernet (interfaces, bit 2) until a board info set names others
                        r[9] = 4;
                    }
                    break;
                case "DEVINFO_ACK_IDNAME":
                    r[9] = id;
                    byte[] text = Encoding.ASCII.GetBytes(name);
                    Array.Copy(text, 0, r, 10, Math.Min(text.Length, CommonDef.DSPNAME_MAXLEN));
                    break;
                case "GROUP_ACK_DEVLIST":
                    // the set carries the module in [1], its ids and labels one byte further on; none at first
                    for (int i = 1; i < len; i++)
                    {
                        r[i] = (set != null && i + 1 < set.Length) ? set[i + 1] : (byte)(i <= CommonDef.NUMDEVGROUP_MAX ? 0xFF : 0);
                    }
                    break;
                case "MISC_ACK_ETHINFO":
                    Array.Copy(ip, 0, r, 1, 4);
                    Array.Copy(mask, 0, r, 5, 4);
                    Array.Copy(Mac(), 0, r, 13, 6);
                    r[21] = (byte)(bDHCP ? 1 : 0);
                    break;
                case "DEVICE_ACK_DSPREADY":
                    r[2] = 0x01;    // ready, not in standby
                    r[3] = r[4] = r[5] = 0;
                    break;
                case "PRESETHW_ACK_CURRSEL":
                    // [2..9] count the positions of each selector, [10..17] hold the current ones: one
                    // selector of three, in position 2 (the asterisk check's) until a set ([2]) moves it
                    Array.Clear(r, 2, len - 2);
                    r[2] = 3;
                    r[10] = (set != null) ? set[2] : (byte)2;
                    break;
                case "PRESETHW_ACK_POTSEL":
                    if (held.TryGetValue(ack, out set))
                    {
                        Array.Copy(set, 55, r, 46, len - 46);   // the set carries positions and volume 9 bytes further on
                    }
                    break;
                case "INMOD_ACK_DATA":
                    // the module's gain where the parser reads it: as set, else unity
                    float gain;
                    Array.Copy(BitConverter.GetBytes(gain_in.TryGetValue((p.Length > 8) ? BitConverter.ToInt16(p, 7) : p[1] & 0x0F, out gain) ? gain : 1f), 0, r, 13, 4);
                    break;
                case "IOMOD_ACK_FIRFILTER":
                    r[1] = p[1];    // the channel asked
                    break;
                case "DEVICE_ACK_SWMEMORY":
                    int addr = BitConverter.ToUInt16(p, 8), n = Math.Min(BitConverter.ToInt16(p, 11), len - 22);
                    r[10] = (byte)n;
                    Array.Copy(Memory(p[7]), addr, r, 22, Math.Max(0, n));
                    break;
            }
            return r;
        }

        byte[] Memory(int type)
        {
            byte[] mem;
            if (!swmemory.TryGetValue(type, out mem))
            {
                mem = new byte[0x10000 + PKG_MAXLEN * 2];
                swmemory.Add(type, mem);
            }
            return mem;
        }

        // Keepalive (newest layout): [17] bit 7 asks the status alone, else [7] bits 0-2 name the info.
        byte[] RealTimeInfo(byte[] p)
        {
            string ack = "MISC_ACK_STREAMINGST";
            if (p.Length > 17 && (p[17] & 0x80) == 0 && (p[7] & 0x07) < 3)
            {
                ack = new[] { "MISC_ACK_REALTIMEVU", "MISC_ACK_REALTIMECPU", "MISC_ACK_REALTIMEAMPLI" }[p[7] & 0x07];
            }
            byte[] r = new byte[Length(ack)];
            r[0] = Opcode(ack);
            Array.Copy(p, 2, r, 2, Math.Min(4, p.Length - 2));
            r[13] = (byte)((bStreaming ? 0x01 : 0) | (bIdentify ? 0x04 : 0));
            r[14] = 35;     // temperature
            return r;
        }

        #endregion
    }
}
