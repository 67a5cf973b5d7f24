// Stand-in for a CAN-FD servo drive: one simulated drive that keeps its own state (node, bit timing,
// model/production number, parameters with EEPROM copy, motion, alarm, wave capture, boot loader) and
// computes every reply of the node protocol from it (layouts as HostComputer.cs builds and parses them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DriveSim
{
    sealed class Drive
    {
        public const double CountsPerRev = 10000;     // position unit: encoder counts, 10000 per turn
        public const double RatedCurrentA = 2.8;      // 400 W class
        const ushort AlarmBadCommand = 0x0031, AlarmOverSpeedCmd = 0x0032, AlarmOverTorqueCmd = 0x0033;
        const double J = 2.0, B = 0.0015, C = 1.5;    // torque % = J*dv/dt(rpm/ms) + B*v + C*sign(v)

        public byte AppNode = 1;
        public bool Boot;
        public byte Node => Boot ? (byte)1 : AppNode;
        public uint NomBps = 1000000, DatBps = 5000000;
        public double TickMs = 10;
        public double SpeedCap = double.PositiveInfinity;   // a faulty drive: the motor never turns faster
        public byte[] Version = { 1, 2, 3 };
        static readonly byte[] BootVersion = { 0, 9, 1 };
        public byte RxErr, TxErr;
        public readonly List<Param> Params;

        byte month = 1, year = 25;
        ushort order = 1, serial = 1;
        byte[] model = new byte[24];

        int mode;                    // 0 idle, 1 position, 2 speed, 3 torque
        bool enabled;
        ushort alarm;
        double t, pos, posCmd, spd, spdCmd, torque, temp = 25;
        double tgtPos, profSpd, tgtSpd, acc = 10, dec = 10, tgtTorque, torqueSpdLimit;

        sealed class Op { public double Left; public Action Done; public byte Status = 1; }
        readonly Dictionary<uint, Op> ops = new Dictionary<uint, Op>();

        bool waveOn;
        byte waveCycle;
        uint[] waveAddr = new uint[0];
        byte[] waveWidth = new byte[0];
        byte[] waveTrigger = new byte[0];

        bool fwErased;
        int fwTotal, fwNext, fwBytes;
        uint fwCrc = 0xFFFFFFFF, fwInstalledCrc, fwInstalledBytes;
        uint? pendNom, pendDat;
        int pendReboot = -1;

        public Drive(List<Param> table, string modelText)
        {
            Params = table;
            Encoding.ASCII.GetBytes(modelText ?? "").Take(24).ToArray().CopyTo(model, 0);
        }

        Param P(byte i, byte s) => Params.FirstOrDefault(p => p.Idx == i && p.Sub == s);
        double PV(byte i, byte s, double dflt) => P(i, s)?.Val ?? dflt;

        static byte[] Frame(byte[] body)
        {
            var d = new byte[64];
            d[0] = (byte)body.Length;
            body.CopyTo(d, 1);
            return d;
        }

        public void CountRxError() { if (RxErr < 255) RxErr++; }

        /// <summary>One request frame in; the replies it causes out (none when not addressed or not understood).</summary>
        public List<KeyValuePair<uint, byte[]>> Handle(uint canId, byte[] data)
        {
            var replies = new List<KeyValuePair<uint, byte[]>>();
            uint func = (canId >> 8) & 0xFFFFF;
            byte node = (byte)canId;
            if ((node != Node && node != 0xFF) || data == null || data.Length < 1 || data[0] > 63) return replies;
            var b = new byte[data[0]];
            Array.Copy(data, 1, b, 0, b.Length);
            // Simulated time moves only when a frame addressed to this drive arrives: TickMs per
            // request, or, for a wave poll with an empty body, one capture cycle per sample row. A
            // real drive's motion, timers and temperature run on wall-clock time whether or not it
            // is polled.
            if (!(func == 0x1A7 && b.Length == 0 && waveOn)) Advance(TickMs);
            byte[] body = Boot ? HandleBoot(func, b) : HandleApp(func, b);
            if (body != null)
                replies.Add(new KeyValuePair<uint, byte[]>((((func + 0x100) & 0xFFFFF) << 8) | Node, Frame(body)));
            return replies;
        }

        /// <summary>Changes that take effect after the reply went out (bit timing, reboot).</summary>
        public void Commit()
        {
            if (pendNom.HasValue) { NomBps = pendNom.Value; DatBps = pendDat.Value; pendNom = pendDat = null; }
            if (pendReboot >= 0) { Reboot(pendReboot == 1); pendReboot = -1; }
        }

        byte[] HandleApp(uint func, byte[] b)
        {
            switch (func)
            {
                case 0x100:
                    if (b.Length < 1 || b[0] == 0 || b[0] == 0xFF) return new byte[] { 2 };
                    AppNode = b[0];
                    return new byte[] { 0 };
                case 0x101: return new[] { ModifyBaud(b) };
                case 0x110: case 0x111: case 0x112: return new[] { Motion(func, b) };
                case 0x113: return new[] { OtherMode(b) };
                case 0x120: return Status1();
                case 0x121: alarm = 0; return new byte[] { 0 };
                case 0x1A0: return WriteParams(b);
                case 0x1A1: case 0x1A2: case 0x1A3: case 0x1A4: case 0x1A5: return ReadParams(func, b);
                case 0x1A6: return new[] { WaveConfig(b) };
                case 0x1A7: return b.Length == 0 ? WavePoll() : new[] { WaveConfig(b) };
                case 0x1A8: waveTrigger = b; return new byte[] { 0 };
                case 0x1A9: return new[] { TwoStep(func, b, 150, () => { foreach (var p in Params) p.Val = p.Eep = p.Def; }) };
                case 0x1AA: return new[] { TwoStep(func, b, 100, () => { foreach (var p in Params) p.Eep = p.Val; }) };
                case 0x1AB:
                    if (b.Length >= 1 && b[0] == 1 && (b.Length != 31 || b[1] < 1 || b[1] > 12 || b[2] > 99)) return new byte[] { 2 };
                    return new[] { TwoStep(func, b, 50, () =>
                    {
                        month = b[1]; year = b[2];
                        order = (ushort)(b[3] | b[4] << 8); serial = (ushort)(b[5] | b[6] << 8);
                        Array.Copy(b, 7, model, 0, 24);
                    }) };
                case 0x1AC:
                    {
                        var r = new byte[30];
                        r[0] = month; r[1] = year;
                        r[2] = (byte)order; r[3] = (byte)(order >> 8); r[4] = (byte)serial; r[5] = (byte)(serial >> 8);
                        model.CopyTo(r, 6);
                        return r;
                    }
                case 0x1B0: return SoftReboot(b);
                case 0x1B1: Reboot(true); return new[] { Erase() };
                case 0x1B3: return Version.Concat(BitConverter.GetBytes(fwInstalledBytes)).Concat(BitConverter.GetBytes(fwInstalledCrc)).ToArray();   // + last upgrade: size, CRC-32
            }
            return null;
        }

        byte[] HandleBoot(uint func, byte[] b)
        {
            switch (func)
            {
                case 0x1B0: return SoftReboot(b);
                case 0x1B1: return new[] { Erase() };
                case 0x1B2: return FirmwarePacket(b);
                case 0x1B3: return BootVersion.ToArray();
            }
            return null;
        }

        byte[] SoftReboot(byte[] b)
        {
            byte m = b.Length > 0 ? b[0] : (byte)0xFF;
            if (m > 1) return new byte[] { m, 2 };
            pendReboot = m;
            return new byte[] { m, 0 };
        }

        void Reboot(bool toBoot)
        {
            if (Boot == toBoot && toBoot) return;    // already in the boot loader
            mode = 0; enabled = false; spd = spdCmd = torque = 0; posCmd = pos;
            alarm = 0; waveOn = false; ops.Clear();
            foreach (var p in Params) p.Val = p.Eep;
            Boot = toBoot;
            fwErased = false; fwNext = 0;
        }

        byte ModifyBaud(byte[] b)
        {
            if (b.Length < 1) return 2;
            uint nom, dat;
            switch (b[0])
            {
                case 0: nom = 1000000; dat = 5000000; break;
                case 1:
                    if (b.Length < 3 || b[1] > 1 || !new byte[] { 1, 2, 4, 5 }.Contains(b[2])) return 2;
                    nom = b[1] == 0 ? 500000u : 1000000u; dat = b[2] * 1000000u; break;
                case 2:
                    {
                        if (b.Length < 13) return 2;
                        int nb = b[1] | b[2] << 8, ns = b[3] | b[4] << 8, n1 = b[5] | b[6] << 8, n2 = b[7] | b[8] << 8;
                        int db = b[9], ds = b[10], d1 = b[11], d2 = b[12];
                        if (nb < 1 || nb > 512 || ns < 1 || ns > 128 || n1 < 1 || n1 > 256 || n2 < 1 || n2 > 128
                            || db < 1 || db > 32 || ds < 1 || ds > 16 || d1 < 1 || d1 > 32 || d2 < 1 || d2 > 16) return 2;
                        nom = (uint)Math.Round(80e6 / (nb * (1 + n1 + n2)));
                        dat = (uint)Math.Round(80e6 / (db * (1 + d1 + d2)));
                        break;
                    }
                default: return 2;
            }
            pendNom = nom; pendDat = dat;
            return 0;
        }

        byte Motion(uint func, byte[] b)
        {
            int n = func == 0x110 ? 5 : func == 0x111 ? 3 : 2;
            if (b.Length != 1 + 4 * n || b[0] > 1) { alarm = AlarmBadCommand; enabled = false; return 3; }
            var v = new int[n];
            for (int i = 0; i < n; i++) v[i] = BitConverter.ToInt32(b, 1 + 4 * i);
            if (b[0] == 0) { enabled = false; mode = 0; return 0; }
            if (alarm != 0) return 2;
            double maxSpd = PV(2, 0, 6000), maxTrq = PV(2, 1, 300);
            if ((func == 0x110 && Math.Abs((long)v[2]) > maxSpd) || (func == 0x111 && Math.Abs((long)v[0]) > maxSpd))
            { alarm = AlarmOverSpeedCmd; enabled = false; mode = 0; return 3; }
            if (func == 0x112 && Math.Abs((long)v[0]) > maxTrq) { alarm = AlarmOverTorqueCmd; enabled = false; mode = 0; return 3; }
            int newMode = func == 0x110 ? 1 : func == 0x111 ? 2 : 3;
            if (!enabled || mode != newMode) { posCmd = pos; spdCmd = spd; }
            mode = newMode; enabled = true;
            if (func == 0x110) { tgtPos = v[0]; profSpd = Math.Abs((double)v[2]) + Math.Abs((double)v[1]); acc = v[3]; dec = v[4]; }
            else if (func == 0x111) { tgtSpd = v[0]; acc = v[1]; dec = v[2]; }
            else { tgtTorque = v[0]; torqueSpdLimit = v[1] != 0 ? Math.Min(Math.Abs((double)v[1]), maxSpd) : maxSpd; }
            return 0;
        }

        byte OtherMode(byte[] b)
        {
            if (b.Length >= 1 && b[0] == 2) return ops.TryGetValue(0x113, out var op) ? op.Status : (byte)2;
            if (b.Length < 3 || b[0] != 1 || b[2] != 7) return 2;
            if (b[1] == 0) { ops.Remove(0x113); return 0; }
            if (alarm != 0 || Math.Abs(spd) > 10) return 2;
            ops[0x113] = new Op { Left = 300, Done = () => { pos = posCmd = tgtPos = 0; } };
            return 1;
        }

        byte TwoStep(uint func, byte[] b, double ms, Action done)
        {
            if (b.Length >= 1 && b[0] == 2) return ops.TryGetValue(func, out var op) ? op.Status : (byte)2;
            if (b.Length < 1 || b[0] != 1) return 2;
            ops[func] = new Op { Left = ms, Done = done };
            return 1;
        }

        byte Erase()
        {
            if (!ops.TryGetValue(0x1B1, out var op))
                ops[0x1B1] = op = new Op { Left = 100, Done = () => { fwErased = true; fwNext = 0; } };
            return op.Status;
        }

        byte[] FirmwarePacket(byte[] b)
        {
            if (b.Length < 4) return null;
            int cur = b[0] | b[1] << 8, tot = b[2] | b[3] << 8;
            byte st = 0;
            if (!fwErased) st = 2;
            else
            {
                if (cur == 1) { fwTotal = tot; fwNext = 1; fwBytes = 0; fwCrc = 0xFFFFFFFF; }
                if (cur != fwNext || tot != fwTotal || tot == 0 || b.Length == 4) st = 3;
                else
                {
                    for (int i = 4; i < b.Length; i++)
                    {
                        fwCrc ^= b[i];
                        for (int k = 0; k < 8; k++) fwCrc = (fwCrc >> 1) ^ (0xEDB88320u & (uint)-(int)(fwCrc & 1));
                    }
                    fwBytes += b.Length - 4;
                    fwNext++;
                    if (cur == tot) { fwInstalledCrc = ~fwCrc; fwInstalledBytes = (uint)fwBytes; pendReboot = 0; }
                }
            }
            return new[] { b[0], b[1], b[2], b[3], st };
        }

        byte[] Status1()
        {
            var r = new byte[21];
            r[0] = (byte)(enabled ? mode : 0);
            BitConverter.GetBytes(alarm).CopyTo(r, 1);
            BitConverter.GetBytes((int)Math.Round(pos)).CopyTo(r, 3);
            BitConverter.GetBytes((int)Math.Round(SpeedFeedback())).CopyTo(r, 7);
            BitConverter.GetBytes((short)Math.Round(torque)).CopyTo(r, 11);
            BitConverter.GetBytes((short)Math.Round(temp)).CopyTo(r, 13);
            r[15] = RxErr; r[16] = TxErr;
            BitConverter.GetBytes((int)Math.Round(posCmd)).CopyTo(r, 17);
            return r;
        }

        byte[] WriteParams(byte[] b)
        {
            var r = new List<byte>();
            for (int o = 0; o + 6 <= b.Length; o += 6)
            {
                var p = P(b[o], b[o + 1]);
                uint u = BitConverter.ToUInt32(b, o + 2);
                long v = p != null && p.Signed ? (int)u : (long)u;
                byte st = p == null ? (byte)2 : p.ReadOnly ? (byte)3 : v < p.Min || v > p.Max ? (byte)4 : (byte)0;
                if (st == 0) p.Val = v;
                r.Add(b[o]); r.Add(b[o + 1]); r.Add(st);
            }
            return r.ToArray();
        }

        byte[] ReadParams(uint func, byte[] b)
        {
            var r = new List<byte>();
            for (int o = 0; o + 2 <= b.Length; o += 2)
            {
                var p = P(b[o], b[o + 1]);
                if (p == null) continue;      // unknown address: left out of the reply
                long v = func == 0x1A1 ? p.Val : func == 0x1A2 ? p.Def : func == 0x1A3 ? p.Min : func == 0x1A4 ? p.Max : p.Attr;
                r.Add(b[o]); r.Add(b[o + 1]);
                r.AddRange(BitConverter.GetBytes((uint)v));
            }
            return r.ToArray();
        }

        static readonly uint[] WaveAddresses = { 0xFF000005, 0xFF000007, 0xFF00000A };

        byte WaveConfig(byte[] b)
        {
            if (b.Length >= 1 && b[0] == 0) { waveOn = false; return 0; }
            if (b.Length < 7 || b[0] != 1 || b[1] == 0 || (b.Length - 2) % 5 != 0) return 2;
            int n = (b.Length - 2) / 5;
            var a = new uint[n];
            var w = new byte[n];
            for (int i = 0; i < n; i++)
            {
                a[i] = BitConverter.ToUInt32(b, 2 + 5 * i);
                w[i] = b[6 + 5 * i];
                if (!WaveAddresses.Contains(a[i]) || (w[i] != 1 && w[i] != 2 && w[i] != 4)) return 2;
            }
            if (w.Sum(x => x) > 63) return 2;
            waveAddr = a; waveWidth = w; waveCycle = b[1]; waveOn = true;
            return 0;
        }

        /// <summary>One poll = as many sample rows as fit in a frame; each row advances the simulation by one cycle (cycle x 50 us).</summary>
        byte[] WavePoll()
        {
            if (!waveOn) return new byte[0];
            int rowWidth = waveWidth.Sum(x => x), rows = 63 / rowWidth;
            var r = new List<byte>(rows * rowWidth);
            for (int k = 0; k < rows; k++)
            {
                Advance(waveCycle * 0.05);
                for (int i = 0; i < waveAddr.Length; i++)
                {
                    double v = waveAddr[i] == 0xFF000005 ? SpeedFeedback()
                        : waveAddr[i] == 0xFF000007 ? torque
                        : torque / 100.0 * RatedCurrentA * 32768.0;
                    long lim = (1L << (8 * waveWidth[i] - 1)) - 1;
                    long x = Math.Max(-lim - 1, Math.Min(lim, (long)Math.Round(v)));
                    for (int k2 = 0; k2 < waveWidth[i]; k2++) r.Add((byte)(x >> (8 * k2)));
                }
            }
            return r.ToArray();
        }

        double SpeedFeedback()
        {
            if (!enabled && Math.Abs(spd) < 0.5) return spd;
            return spd + (0.5 + 0.002 * Math.Abs(spd)) * Math.Sin(2 * Math.PI * t / 20.0);   // small ripple
        }

        static double Toward(double x, double target, double step) =>
            x < target ? Math.Min(target, x + step) : Math.Max(target, x - step);

        static double Rate(double a) => a > 0 ? a : 10;   // rpm per ms; 0 or less: 10

        /// <summary>Simulated time moves only here, in steps of at most 1 ms.</summary>
        public void Advance(double ms)
        {
            while (ms > 1e-9)
            {
                double h = Math.Min(1.0, ms);
                ms -= h;
                Step(h);
            }
        }

        void Step(double h)
        {
            t += h;
            double prev = spd, maxSpd = PV(2, 0, 6000), maxTrq = PV(2, 1, 300);
            double tau = 1000.0 / (2 * Math.PI * Math.Max(1, PV(1, 1, 270)) / 10.0);   // speed loop gain, 0.1 Hz
            if (enabled && mode == 3)
            {
                double a = (tgtTorque - B * spd - C * Math.Sign(spd)) / J;
                spd = Math.Max(-torqueSpdLimit, Math.Min(torqueSpdLimit, spd + a * h));
                spdCmd = spd;
            }
            else if (enabled)
            {
                double reference;
                if (mode == 1)
                {
                    double vc = spdCmd / 6.0, d = tgtPos - posCmd, vmax = profSpd / 6.0;   // counts per ms
                    double a = Rate(acc) / 6.0, dc = Rate(dec) / 6.0;
                    if (Math.Abs(d) < 0.5 && Math.Abs(vc) <= dc * h) { posCmd = tgtPos; vc = 0; }
                    else
                    {
                        double dir = Math.Sign(d);
                        if (vc * dir < 0 || Math.Abs(d) <= vc * vc / (2 * dc) + Math.Abs(vc) * h) vc = Toward(vc, 0, dc * h);
                        else vc = Toward(vc, dir * vmax, a * h);
                        if (vc == 0 && vmax > 0) vc = dir * Math.Min(Math.Abs(d) / h, a * h);
                        posCmd += vc * h;
                        if (Math.Sign(tgtPos - posCmd) != dir) { posCmd = tgtPos; vc = 0; }
                    }
                    spdCmd = vc * 6.0;
                    reference = spdCmd + (posCmd - pos) * PV(1, 0, 480) / 10.0 * 60.0 / CountsPerRev;
                }
                else
                {
                    bool speedingUp = Math.Abs(tgtSpd) > Math.Abs(spdCmd) && tgtSpd * spdCmd >= 0;
                    spdCmd = Toward(spdCmd, tgtSpd, (speedingUp ? Rate(acc) : Rate(dec)) * h);
                    reference = spdCmd;
                }
                spd += (reference - spd) * (1 - Math.Exp(-h / tau));
                spd = Math.Max(-maxSpd * 1.1, Math.Min(maxSpd * 1.1, spd));
            }
            else
            {
                spd = Toward(spd, 0, 0.5 * h);   // coasting
                spdCmd = spd;
            }
            spd = Math.Max(-SpeedCap, Math.Min(SpeedCap, spd));
            pos += spd / 60000.0 * CountsPerRev * h;
            if (!(enabled && mode == 1)) posCmd = pos;
            double tq = !enabled ? 0 : mode == 3 ? tgtTorque : J * (spd - prev) / h + B * spd + (Math.Abs(spd) > 1 ? C * Math.Sign(spd) : 0);
            torque = Math.Max(-maxTrq, Math.Min(maxTrq, tq));
            temp += (25 + 0.15 * Math.Abs(torque) - temp) * h / 30000.0;
            foreach (var op in ops.Values.ToList())
            {
                if (op.Status != 1) continue;
                op.Left -= h;
                if (op.Left <= 0) { op.Done(); op.Status = 0; }
            }
        }
    }
}
