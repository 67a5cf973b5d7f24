// Stand-in for the CAN-FD bus between the simulated drive and the two adapter stand-ins:
// SLCAN (CANable-2 text dialect on a pseudo-terminal linked as a serial port) and the CX adapter
// (libControlCANFD.so stand-in, one loopback TCP connection per started channel).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ServoSim;

namespace DriveSim
{
    abstract class Port
    {
        public uint Nom, Dat;
        public volatile bool Open;
        public string Name;
        public abstract void Send(uint id, byte[] data64);
    }

    sealed class Bus
    {
        readonly object gate = new object();
        readonly List<Port> ports = new List<Port>();
        readonly Drive drive;
        public bool Verbose;

        public Bus(Drive drive) { this.drive = drive; }

        public void Attach(Port p) { lock (gate) ports.Add(p); }
        public void Detach(Port p) { lock (gate) ports.Remove(p); }

        /// <summary>A frame sent by an adapter: other adapters at the same bit rate see it; the drive answers if it can hear it.</summary>
        public void Deliver(Port src, uint id, byte[] data64, bool brs)
        {
            lock (gate)
            {
                if (Verbose) Log(src.Name + " >", id, data64);
                foreach (var p in ports)
                    if (p != src && p.Open && p.Nom == src.Nom && (!brs || p.Dat == src.Dat)) p.Send(id, data64);
                // A frame at a bit rate the drive does not use is dropped for the drive and counts
                // one in RxErr, while the sender sees nothing. On a real CAN bus, such a mismatch
                // disturbs every node with error frames, and the sender gets no acknowledgement.
                if (src.Nom != drive.NomBps || (brs && src.Dat != drive.DatBps)) { drive.CountRxError(); return; }
                foreach (var r in drive.Handle(id, data64))
                {
                    if (Verbose) Log("drive <", r.Key, r.Value);
                    foreach (var p in ports)
                        if (p.Open && p.Nom == drive.NomBps) p.Send(r.Key, r.Value);
                }
                drive.Commit();
            }
        }

        static void Log(string who, uint id, byte[] d) =>
            Console.WriteLine("{0} {1:X8} {2}", who, id, BitConverter.ToString(d, 0, Math.Min(64, 1 + d[0])));
    }

    /// <summary>SLCAN adapter: a pty whose slave is linked as a serial port; speaks V/C/S/Y/O and D-frames.</summary>
    sealed class SlcanPty : Port
    {
        static readonly uint[] NominalTable = { 10000, 20000, 50000, 100000, 125000, 250000, 500000, 750000, 1000000, 83333 };

        readonly Bus bus;
        readonly Pty pty;
        readonly StringBuilder line = new StringBuilder();
        public string SlavePath => pty.SlavePath;

        public SlcanPty(Bus bus, string linkPath)
        {
            this.bus = bus;
            Name = "slcan";
            pty = new Pty(linkPath, Input, nonBlocking: true);
        }

        public void RemoveLink() => pty.RemoveLink();

        void Reply(string s) => pty.Output(Encoding.ASCII.GetBytes(s));   // non-blocking: dropped when nobody reads

        public override void Send(uint id, byte[] d)
        {
            // Every frame goes out as an extended-id FD frame with no bit-rate switch, DLC F and
            // all 64 data bytes, whatever the frame's real id type, length and BRS flag were. A
            // real slcan adapter reports each received frame with its own type letter and length.
            var sb = new StringBuilder(140).Append('D').Append((id & 0x1FFFFFFF).ToString("X8")).Append('F');
            for (int i = 0; i < 64; i++) sb.Append(d[i].ToString("X2"));
            Reply(sb.Append('\r').ToString());
        }

        void Input(byte[] buf, int n)
        {
            for (int i = 0; i < n; i++)
            {
                char c = (char)buf[i];
                if (c == '\r' || c == '\n') { if (line.Length > 0) Command(line.ToString()); line.Clear(); }
                else if (line.Length < 1024) line.Append(c);
            }
        }

        void Command(string s)
        {
            char k = s[0];
            switch (k)
            {
                case 'V': Reply("canable2 drive-sim stand-in\r"); return;
                case 'C': Open = false; Reply("\r"); return;
                case 'O': Open = Nom != 0; Reply(Open ? "\r" : "\a"); return;
                case 'S':
                    if (!Open && s.Length == 2 && char.IsDigit(s[1])) { Nom = NominalTable[s[1] - '0']; Reply("\r"); }
                    else Reply("\a");
                    return;
                case 'Y':
                    if (!Open && s.Length == 2 && s[1] >= '1' && s[1] <= '8') { Dat = (uint)(s[1] - '0') * 1000000u; Reply("\r"); }
                    else Reply("\a");
                    return;
                case 'D': case 'B': case 'd': case 'b':
                    {
                        bool ext = k == 'D' || k == 'B';
                        int idLen = ext ? 8 : 3;
                        if (!Open || s.Length < 2 + idLen) { Reply("\a"); return; }
                        uint id = uint.Parse(s.Substring(1, idLen), NumberStyles.HexNumber);
                        int dlc = Convert.ToInt32(s.Substring(1 + idLen, 1), 16);
                        int len = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64 }[dlc];
                        string hex = s.Substring(2 + idLen);
                        if (hex.Length < 2 * len) { Reply("\a"); return; }
                        var d = new byte[64];
                        for (int i = 0; i < len; i++) d[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
                        bus.Deliver(this, id, d, k == 'B' || k == 'b');
                        return;
                    }
                // Classic frames ('t', 'T') and remote frames ('r', 'R') get a bell here like any
                // unknown command. slcan adapters normally accept them.
                default: Reply("\a"); return;
            }
        }
    }

    /// <summary>CX adapter channels: the stand-in libControlCANFD.so connects one TCP socket per started channel.
    /// Record (76 bytes, little-endian): [0] type 'C' config / 'F' frame, [1] flags (bit0 BRS), [2] len, [3] 0,
    /// [4..7] 'C': nominal bps, 'F': CAN id; [8..11] 'C': data bps; [12..75] data.</summary>
    sealed class CxServer
    {
        public const int RecordSize = 76;
        readonly Bus bus;
        readonly TcpListener listener;
        public string Endpoint => listener.LocalEndpoint.ToString();   // port 0 in the address = a free port

        public CxServer(Bus bus, string addr)
        {
            this.bus = bus;
            int colon = addr.LastIndexOf(':');
            listener = new TcpListener(IPAddress.Parse(addr.Substring(0, colon)), int.Parse(addr.Substring(colon + 1)));
            listener.Start();
            new Thread(() => { while (true) { var c = listener.AcceptTcpClient(); new Thread(() => Serve(c)) { IsBackground = true }.Start(); } })
            { IsBackground = true, Name = "cx-accept" }.Start();
        }

        sealed class Conn : Port
        {
            public NetworkStream S;
            public override void Send(uint id, byte[] d)
            {
                var r = new byte[RecordSize];
                r[0] = (byte)'F'; r[2] = 64;
                BitConverter.GetBytes(id | 0x80000000u).CopyTo(r, 4);
                Array.Copy(d, 0, r, 12, 64);
                try { lock (this) S.Write(r, 0, r.Length); } catch { Open = false; }
            }
        }

        void Serve(TcpClient c)
        {
            var conn = new Conn { S = c.GetStream(), Name = "cx" };
            c.NoDelay = true;
            bus.Attach(conn);
            try
            {
                var r = new byte[RecordSize];
                while (true)
                {
                    for (int got = 0; got < RecordSize;)
                    {
                        int n = conn.S.Read(r, got, RecordSize - got);
                        if (n <= 0) return;
                        got += n;
                    }
                    if (r[0] == 'C') { conn.Nom = BitConverter.ToUInt32(r, 4); conn.Dat = BitConverter.ToUInt32(r, 8); conn.Open = true; }
                    else if (r[0] == 'F')
                    {
                        uint raw = BitConverter.ToUInt32(r, 4);
                        if ((raw & 0x60000000u) != 0) continue;   // remote / error frames: not for the drive
                        var d = new byte[64];
                        Array.Copy(r, 12, d, 0, Math.Min(64, (int)r[2]));
                        bus.Deliver(conn, (raw & 0x80000000u) != 0 ? raw & 0x1FFFFFFF : raw & 0x7FF, d, (r[1] & 1) != 0);
                    }
                }
            }
            catch (IOException) { }
            finally { conn.Open = false; bus.Detach(conn); c.Close(); }
        }
    }
}
