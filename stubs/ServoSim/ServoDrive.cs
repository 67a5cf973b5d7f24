// The drive: the serial handshake of Channel.Transmit seen from the drive's side, and the drive's state.
// Host: ENQ -> drive: EOT; host: [len][code][axis][data len bytes][sum] -> drive: ACK ENQ (NAK on a bad sum);
// host: EOT -> drive: [len][code][axis][data][error][sum] -> host: ACK (NAK and a resend on a bad sum).
// The two's-complement sum makes the whole frame add up to 0. Integers are little-endian.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ServoSim
{
    public sealed class ServoDrive
    {
        const byte ENQ = 0x05, EOT = 0x04, ACK = 0x06, NAK = 0x15;
        const byte OK = 0x00, PROTECTED = 0x01, UNSUPPORTED = 0x03, BUSY = 0x04, NOT_BOOT = 0x20;

        public sealed class Param { public int Min, Max, Def, Eep, Ram; public ushort Attribute; }

        public Action<byte[]> Output = _ => { };
        public bool Verbose;

        // Faults, for the handshake's error paths: replies sent with a wrong sum, requests left unanswered.
        public int CorruptReplies, SilentRequests;
        // What the drive saw.
        public int NaksReceived, BadFrames, Requests;

        // State
        public bool Boot;
        public string Model = "CDA042", SeriesNo = "2024120001", MotorModel = "MSM-0401", Company = "Bravevia";
        public string AxisName = "X";
        public uint AxisAddress = 1;
        public int RegisterCount = 3, RegisterRemain = 0xFFFF;
        public bool RegisterPending;
        public readonly Dictionary<(int, int), Param> Parameters = new Dictionary<(int, int), Param>();
        public readonly Dictionary<(short, byte), int> Objects = new Dictionary<(short, byte), int>();
        // The object dictionary's rows (default, limits, size) and the values stored in EEPROM.
        public readonly Dictionary<(short, byte), (int Def, int Min, int Max, int Size)> ObjectInfo = new Dictionary<(short, byte), (int, int, int, int)>();
        public readonly Dictionary<(short, byte), int> StoredObjects = new Dictionary<(short, byte), int>();
        public bool EepFlushPending;
        public readonly Dictionary<int, int> TrialParams = new Dictionary<int, int>();
        public bool TrialWindow, ServoOn;
        public int JogDirection, Position, MinPulse = -1073741823, MaxPulse = 1073741823;
        public List<int> Alarms = new List<int> { 0x21 }, History = new List<int> { 0x10, 0x21 };
        public byte[] AlarmMasks = new byte[32];
        public bool WaveRunning;
        public uint[] WaveAddresses = new uint[0];
        public int WaveSample, WaveMode;
        public int FirmwareFrames, FirmwareBytes;
        public byte FirmwareType;
        public readonly Dictionary<(byte, uint), int> Memory = new Dictionary<(byte, uint), int>();
        public int ForcedOutputs = -1;   // -1: outputs not forced
        public short[] AnalogIn = { 250, -120 }, AnalogOffset = new short[2];
        // Motor data as written with the motor model: max speed, current, torque, max torque, inertia, bemf, resistance, inductance.
        public ushort[] MotorData = { 6000, 270, 130, 390, 25, 90, 120, 45 };
        public int Rub = -1;   // friction learning: strokes left, -1 idle
        public int RubFrom = -1, RubSegment;   // friction learning's run: its first wave sample, and the length of its twelve speed segments
        public bool EncoderResetArmed, Zeroing;
        public readonly Dictionary<byte, int> MotorFuncs = new Dictionary<byte, int>();   // code -> polls left, -1 failed

        enum State { Idle, Length, Frame, WaitEot, WaitAck }
        State state;
        int length;
        readonly List<byte> frame = new List<byte>();
        byte[] reply;

        public ServoDrive(string catalogSql = null)
        {
            var rows = DriveSim.Catalog.Load(catalogSql ?? "");
            if (rows.Count == 0)
                rows.Add(new DriveSim.Param { Idx = 1, Sub = 0, Min = 0, Max = 30000, Def = 480, Attr = 1u << 9 });
            foreach (var r in rows)
                Parameters[(r.Idx, r.Sub)] = new Param { Min = (int)r.Min, Max = (int)r.Max, Def = (int)r.Def, Eep = (int)r.Def, Ram = (int)r.Def, Attribute = (ushort)(r.Attr & 0x300) };
            foreach (var o in DriveSim.Catalog.LoadObjects(catalogSql ?? ""))
            {
                ObjectInfo[(o.Index, o.Sub)] = (o.Def, o.Min, o.Max, o.Size);
                Objects[(o.Index, o.Sub)] = StoredObjects[(o.Index, o.Sub)] = o.Def;
            }
        }

        public void Input(byte[] data, int count)
        {
            lock (this)
                for (int i = 0; i < count; i++) Feed(data[i]);
        }

        /// <summary>One request frame without the handshake (a field-bus mailbox): its reply frame, or null on a bad sum.</summary>
        public byte[] Exchange(byte[] request)
        {
            lock (this)
            {
                if ((byte)request.Sum(p => p) != 0) { BadFrames++; return null; }
                Requests++;
                return Handle(request[1], request[2], request.Skip(3).Take(request[0]).ToArray());
            }
        }

        void Send(params byte[] data)
        {
            if (Verbose) Console.WriteLine("> {0}", BitConverter.ToString(data));
            Output(data);
        }

        void Feed(byte b)
        {
            switch (state)
            {
                case State.Length:
                    length = b; frame.Clear(); state = State.Frame;
                    return;
                case State.Frame:
                    frame.Add(b);
                    if (frame.Count < length + 3) return;
                    state = State.Idle;
                    reply = Exchange(new[] { (byte)length }.Concat(frame).ToArray());
                    if (reply == null) { Send(NAK); return; }
                    if (Verbose) Console.WriteLine("< {0:X2}-{1}", length, BitConverter.ToString(frame.ToArray()));
                    Send(ACK, ENQ);
                    state = State.WaitEot;
                    return;
                case State.WaitEot when b == EOT:
                    var r = (byte[])reply.Clone();
                    if (CorruptReplies > 0) { CorruptReplies--; r[r.Length - 1] ^= 0x5A; }
                    Send(r);
                    state = State.WaitAck;
                    return;
                case State.WaitAck when b == ACK:
                    state = State.Idle;
                    return;
                case State.WaitAck when b == NAK:
                    NaksReceived++; state = State.Idle;
                    return;
            }
            if (b != ENQ) return;   // anything else out of turn is dropped; a new ENQ starts over
            if (SilentRequests > 0) { SilentRequests--; state = State.Idle; return; }
            Send(EOT);
            state = State.Length;
        }

        /// <summary>Runs one request; the reply frame carries the data and the error code last.</summary>
        byte[] Handle(byte code, byte axis, byte[] data)
        {
            var rd = new BinaryReader(new MemoryStream(data));
            var m = new MemoryStream();
            var w = new BinaryWriter(m);
            byte err = OK;
            try { err = Run(code, rd, w); }
            catch (EndOfStreamException) { err = UNSUPPORTED; }
            w.Flush();
            var body = m.ToArray();
            var f = new byte[body.Length + 5];
            f[0] = (byte)(body.Length + 1); f[1] = code; f[2] = axis;
            body.CopyTo(f, 3);
            f[f.Length - 2] = err;
            f[f.Length - 1] = (byte)-f.Take(f.Length - 1).Sum(p => p);
            return f;
        }

        static void Ascii(BinaryWriter w, string s, int n) { var b = new byte[n]; Encoding.ASCII.GetBytes(s).Take(n).ToArray().CopyTo(b, 0); w.Write(b); }
        static string Ascii(BinaryReader r, int n) => Encoding.ASCII.GetString(r.ReadBytes(n)).Trim('\0');

        void Property(BinaryWriter w, int a, int n, Param p)
        {
            w.Write((byte)a); w.Write((byte)n); w.Write(p.Ram); w.Write(p.Min); w.Write(p.Max); w.Write(p.Attribute);
        }

        /// <summary>Drive time advances one step per request: a jog moves the position, wave samples accrue.</summary>
        void Tick()
        {
            if (ServoOn && JogDirection != 0)
                Position = Math.Max(MinPulse, Math.Min(MaxPulse, Position + JogDirection * (TrialParams.TryGetValue(4, out var s) ? s : 100)));
            if (Rub > 0) Position += (Rub-- % 2 == 0 ? 100 : -100);   // friction learning runs the motor to and fro
        }

        /// <summary>The oscillation the drive simulates, 64 samples a period (125 Hz at 8 kHz): wave samples and the FFT.</summary>
        static int Wave(int n, int c) => (int)Math.Round(1000 * Math.Sin(n * 2 * Math.PI / 64 + c * Math.PI / 2));

        /// <summary>Amplitudes of the 512 bins (7.8125 Hz apart) of a 1024-point DFT of the oscillation, computed once.</summary>
        static readonly int[] Spectrum = Enumerable.Range(0, 512).Select(k =>
        {
            double re = 0, im = 0;
            for (int n = 0; n < 1024; n++) { re += Wave(n, 0) * Math.Cos(2 * Math.PI * k * n / 1024); im -= Wave(n, 0) * Math.Sin(2 * Math.PI * k * n / 1024); }
            return (int)Math.Round(2 * Math.Sqrt(re * re + im * im) / 1024);
        }).ToArray();

        /// <summary>A wave sample; in data release mode (16), from friction learning's start, the speed (0xFF000005) makes triangles of alternating sign
        /// and the q current (0xFF00000A) is what a friction of 20 + 0.05 x speed takes.</summary>
        int Sample(int n, int c)
        {
            if (WaveMode != 16 || WaveAddresses[c] != 0xFF000005 && WaveAddresses[c] != 0xFF00000A) return Wave(n, c);
            int m = n - RubFrom, j = m % (2 * RubSegment);
            var speed = m < 0 || m >= 12 * RubSegment ? 0 : (m / (2 * RubSegment) % 2 == 0 ? 10 : -10) * (Math.Min(j, 2 * RubSegment - 1 - j) + 1);
            return WaveAddresses[c] == 0xFF000005 ? speed : Math.Sign(speed) * 20 + speed / 20;
        }

        int Speed => ServoOn ? JogDirection * (TrialParams.TryGetValue(4, out var s) ? s : 100) : 0;

        byte Run(byte code, BinaryReader r, BinaryWriter w)
        {
            Tick();
            if (Boot && code != 0x01 && code != 0x02 && code != 0x03 && code != 0x05 && code != 0x06 && code != 0x20) return NOT_BOOT;
            switch (code)
            {
                case 0x01: if (Boot) w.Write(new byte[] { 1, 2 }); else w.Write(new byte[] { 1, 23, 4, 2, 5, 1 }); return OK;   // DSP 1.23.4, FPGA 2.05.1 / boot 1.2
                case 0x02: Boot = r.ReadBoolean(); WaveRunning = false; ServoOn = false; if (Boot) FirmwareFrames = FirmwareBytes = 0; return OK;
                case 0x03:
                    if (!Boot) return NOT_BOOT;
                    FirmwareType = r.ReadByte();
                    FirmwareFrames++; FirmwareBytes += r.ReadBytes(255).Length;
                    return OK;
                case 0x04: r.ReadInt32(); return OK;
                case 0x05: Ascii(w, Model, 32); Ascii(w, SeriesNo, 16); return OK;
                case 0x06:
                    var sn = r.ReadBytes(32); var month = r.ReadUInt16(); var make = r.ReadUInt16(); var number = r.ReadUInt16();
                    if (r.ReadByte() == 1) return PROTECTED;
                    Model = Encoding.ASCII.GetString(sn).Trim('\0'); SeriesNo = $"{month:D4}{make:D4}{number:D5}";
                    return OK;
                case 0x07: w.Write((ushort)RegisterCount); w.Write((ushort)RegisterRemain); Ascii(w, Company, 32); return OK;
                case 0x08:   // register code, 16 nibbles: step 0 checks and takes it (busy), step 1 completes it and counts the register
                    {
                        var valid = r.ReadBytes(16).All(p => p < 16);
                        if (r.ReadByte() == 0) { RegisterPending = valid; return valid ? BUSY : (byte)0x02; }
                        if (!RegisterPending) return 0x02;
                        RegisterPending = false; RegisterCount++;
                        return OK;
                    }
                case 0x09: Ascii(w, $"alarm history: {string.Join(",", History.Select(p => p.ToString("X2")))}", 48); return OK;
                case 0x10: w.Write(AxisAddress); return OK;
                case 0x11: AxisAddress = (ushort)r.ReadInt16(); return OK;
                case 0x12: Ascii(w, AxisName, 16); return OK;
                case 0x13: if (r.ReadByte() == 1) return PROTECTED; AxisName = Ascii(r, 16); return OK;
                case 0x16: return OK;
                case 0x17: Ascii(w, MotorModel, 32); return OK;
                case 0x18: MotorModel = Ascii(r, 32); r.ReadBytes(4); MotorData = Enumerable.Range(0, 8).Select(i => r.ReadUInt16()).ToArray(); return OK;
                case 0x20:
                    w.Write(ServoOn ? 0x83 : 0); w.Write((byte)((Boot ? 1 : 0) | 0));
                    return OK;
                case 0x21: w.Write(Position); return OK;
                case 0x22: w.Write(Position - Speed / 10); return OK;
                case 0x23: w.Write((short)(ServoOn ? 125 : 0)); w.Write((short)0); w.Write((short)3105); w.Write((short)352); return OK;
                case 0x24: w.Write((short)Speed); return OK;
                case 0x25: w.Write((short)(ServoOn ? 12 * JogDirection : 0)); return OK;
                case 0x26: w.Write(Speed / 10); w.Write(0); return OK;
                case 0x27: case 0x28:
                    {
                        // Physical: SI1 / SO1 follow the servo-on state, forced outputs override. Logical: the function that a set pin's parameter assigns (code in its low 6 bits).
                        var physical = code == 0x28 && ForcedOutputs >= 0 ? (uint)ForcedOutputs : ServoOn ? 1u : 0u;
                        var pins = code == 0x27 ? new[] { (4, 0), (4, 1) } : new[] { (4, 10) };
                        var logical = 0u;
                        for (int i = 0; i < pins.Length; i++)
                            if ((physical >> i & 1) != 0 && Parameters.TryGetValue(pins[i], out var p)) logical |= 1u << (p.Eep & 0x3F);
                        w.Write(physical); w.Write(logical);
                        return OK;
                    }
                case 0x29: ForcedOutputs = r.ReadBoolean() ? r.ReadUInt16() : -1; return OK;
                case 0x2A: return OK;
                case 0x2B: w.Write((short)(AnalogIn[0] - AnalogOffset[0])); w.Write((short)(AnalogIn[1] - AnalogOffset[1])); return OK;
                case 0x2D: w.Write(Position & 0x7FFFFF); w.Write(Position >> 23); w.Write((byte)0); return OK;
                case 0x2E: w.Write((short)356); w.Write((short)1800); w.Write(Position & 0x7FFFFF); w.Write((byte)0); return OK;
                case 0x30: TrialParams[r.ReadByte()] = r.ReadInt32(); MinPulse = TrialParams.TryGetValue(14, out var lo) ? lo : MinPulse; MaxPulse = TrialParams.TryGetValue(15, out var hi) ? hi : MaxPulse; return OK;
                case 0x31: w.Write((sbyte)JogDirection); w.Write(MinPulse); w.Write(Position); w.Write(MaxPulse); return OK;
                case 0x32:
                    if (!TrialWindow) return PROTECTED;
                    switch (r.ReadByte())
                    {
                        case 0: ServoOn = false; JogDirection = 0; break;
                        case 1: ServoOn = true; break;
                        case 2: case 4: case 6: JogDirection = ServoOn ? 1 : 0; break;
                        case 3: case 5: case 7: JogDirection = ServoOn ? -1 : 0; break;
                        default: JogDirection = 0; break;
                    }
                    return OK;
                case 0x33: TrialWindow = r.ReadBoolean(); if (!TrialWindow) { ServoOn = false; JogDirection = 0; } return OK;
                case 0x40:
                    {
                        if (!Parameters.TryGetValue((r.ReadByte(), r.ReadByte()), out var p)) return 0x02;
                        w.Write(p.Ram);
                        return OK;
                    }
                case 0x41: w.Write((int)(Enumerable.Range(1, 511).OrderBy(k => -Spectrum[k]).First() * 7.8125)); return OK;   // the strongest frequency
                case 0x42:
                    {
                        r.ReadByte(); int from = r.ReadInt16(), to = Math.Min(512, from + r.ReadInt16());
                        w.Write((byte)1); w.Write((short)from); w.Write((short)to);
                        for (int k = from; k < to; k++) w.Write(Spectrum[k]);
                        return OK;
                    }
                case 0x43:   // 2, 3 start learning (segments of 140 / 200 samples); 0, 1 stop
                    { var op = r.ReadByte(); Rub = op >= 2 ? 12 : -1; RubFrom = op >= 2 ? WaveSample : -1; RubSegment = op == 2 ? 140 : 200; return OK; }
                case 0x44: if (r.ReadByte() == 1) { Rub = RubFrom = -1; return OK; } return Rub < 0 ? (byte)0x02 : Rub > 0 ? BUSY : OK;   // 0 asks for the data, 1 releases it
                case 0x45: foreach (var i in new[] { 6, 1, 2, 4 }) w.Write(MotorData[i]); return OK;   // resistance, rated current, rated torque, inertia
                case 0x50:   // multi-turn clear: step 1 arms it, step 2 clears the turns
                    if (r.ReadByte() == 1) { EncoderResetArmed = true; w.Write((byte)1); return OK; }
                    w.Write(EncoderResetArmed); if (EncoderResetArmed) Position &= 0x7FFFFF; EncoderResetArmed = false;
                    return OK;
                case 0x51:   // zeroing: flag 1 starts it (0), the next poll finds the position zeroed (1); a poll without a start fails (2)
                    if (r.ReadByte() == 1) { Zeroing = true; w.Write((byte)0); return OK; }
                    w.Write((byte)(Zeroing ? 1 : 2)); if (Zeroing) Position = 0; Zeroing = false;
                    return OK;
                case 0x52: case 0x53: case 0x54: case 0x55:
                    {
                        // 1 starts (fails with the servo on), 2 polls, 0 stops; the status is 0 not run, 1 executing, 2 done, 3 failed.
                        // Sin/cos calibration polls with 1 too, so 1 restarts it only when it isn't running.
                        var op = r.ReadByte();
                        MotorFuncs.TryGetValue(code, out var left);
                        if (op == 0) MotorFuncs.Remove(code);
                        else if (op == 1 && !(code == 0x55 && left > 0)) MotorFuncs[code] = left = ServoOn ? -1 : 2;
                        else if (left > 0) MotorFuncs[code] = --left;
                        w.Write((byte)(!MotorFuncs.ContainsKey(code) ? 0 : left < 0 ? 3 : left > 0 ? 1 : 2));
                        if (code == 0x52) w.Write(Math.Max(0, left) * 20);   // seconds left
                        return OK;
                    }
                case 0x56:   // zero-offset adjust of analog input 1 or 2: the present input becomes its zero
                    {
                        var c = r.ReadByte() - 1;
                        if (c == 0 || c == 1) AnalogOffset[c] = AnalogIn[c];
                        w.Write(c == 0 || c == 1);
                        return OK;
                    }
                case 0x60: case 0x65: case 0x66:
                    {
                        int a = r.ReadByte(), n = r.ReadByte();
                        if (!Parameters.TryGetValue((a, n), out var p)) return 0x02;
                        if (code == 0x66) Property(w, a, n, p); else w.Write(code == 0x60 ? p.Ram : p.Eep);
                        return OK;
                    }
                case 0x61:
                    {
                        int a = r.ReadByte(), n = r.ReadByte(), value = r.ReadInt32();
                        if (!Parameters.TryGetValue((a, n), out var p) || value < p.Min || value > p.Max || (p.Attribute & 0x100) != 0) return 0x02;
                        p.Ram = value;
                        return OK;
                    }
                case 0x67: case 0x6A: case 0x6B:
                    {
                        var count = r.ReadByte();
                        for (int i = 0; i < count; i++)
                        {
                            int a = r.ReadByte(), n = r.ReadByte();
                            if (!Parameters.TryGetValue((a, n), out var p)) return 0x02;
                            if (code == 0x67) Property(w, a, n, p);
                            else { w.Write((byte)a); w.Write((byte)n); w.Write(code == 0x6A ? p.Eep : p.Def); }
                        }
                        return OK;
                    }
                case 0x68:
                    {
                        var count = r.ReadByte();
                        var items = Enumerable.Range(0, count).Select(i => (a: (int)r.ReadByte(), n: (int)r.ReadByte(), v: r.ReadInt32())).ToList();
                        if (items.Any(q => !Parameters.TryGetValue((q.a, q.n), out var p) || q.v < p.Min || q.v > p.Max)) return 0x02;
                        items.ForEach(q => Parameters[(q.a, q.n)].Ram = q.v);
                        return OK;
                    }
                case 0x63: { var t = r.ReadByte(); w.Write(Memory.TryGetValue((t, r.ReadUInt32()), out var v) ? v : 0); return OK; }
                case 0x64: { var t = r.ReadByte(); Memory[(t, r.ReadUInt32())] = r.ReadInt32(); return OK; }
                case 0x62: case 0x69: case 0x92: case 0x93:
                    // Long operations: the first request (operate 1) starts it and answers busy; a poll (operate 2) finds it done.
                    // 0x62 / 0x92 store the parameters / objects, 0x69 / 0x93 reset them to their defaults.
                    if (r.ReadByte() == 1) { EepFlushPending = true; return BUSY; }
                    if (!EepFlushPending) return OK;
                    EepFlushPending = false;
                    if (code == 0x92) foreach (var k in Objects.Keys) StoredObjects[k] = Objects[k];
                    else if (code == 0x93) foreach (var k in ObjectInfo.Keys) Objects[k] = StoredObjects[k] = ObjectInfo[k].Def;
                    else foreach (var p in Parameters.Values)
                        if (code == 0x62) p.Eep = p.Ram; else p.Eep = p.Ram = p.Def;
                    return OK;
                case 0x70:
                    {
                        var action = r.ReadByte(); WaveMode = r.ReadByte();
                        var addresses = Enumerable.Range(0, 4).Select(i => { var a = r.ReadUInt32(); r.ReadByte(); return a; }).Where(a => a != 0).ToArray();
                        if (action == 1) { WaveAddresses = addresses; WaveSample = 0; WaveRunning = true; }
                        else WaveRunning = false;
                        return OK;
                    }
                case 0x71:
                    {
                        var channels = WaveRunning ? WaveAddresses.Length : 0;
                        var perPoll = channels == 0 || WaveMode == 16 && RubFrom < 0 ? 0 : Math.Min(40, (250 - 1 - 2 * channels) / (4 * channels));   // a reply holds at most 255 bytes; mode 16 (data release) starts with friction learning
                        w.Write((byte)channels);
                        for (int c = 0; c < channels; c++) w.Write((ushort)(2 * perPoll));   // 16-bit words: two a sample
                        for (int c = 0; c < channels; c++)
                            for (int i = 0; i < perPoll; i++)
                                w.Write(Sample(WaveSample + i, c));
                        WaveSample += perPoll;
                        return OK;
                    }
                case 0x72: return OK;
                case 0x91: case 0x95:   // object dictionary: write / read [count]([index i16][sub][value i32])...; one write may come without the count
                    for (int i = 0, count = code == 0x91 && r.BaseStream.Length == 7 ? 1 : r.ReadByte(); i < count; i++)
                    {
                        var key = (r.ReadInt16(), r.ReadByte());
                        if (code == 0x91) Objects[key] = r.ReadInt32();
                        else { w.Write(key.Item1); w.Write(key.Item2); w.Write(Objects.TryGetValue(key, out var v) ? v : 0); }
                    }
                    return OK;
                case 0x90:   // one object: its value in the object's size
                    {
                        var key = (r.ReadInt16(), r.ReadByte());
                        if (!Objects.TryGetValue(key, out var v)) return 0x02;
                        w.Write(BitConverter.GetBytes(v).Take(ObjectInfo.TryGetValue(key, out var o) ? o.Size : 4).ToArray());
                        return OK;
                    }
                case 0x94:   // object properties: [count]([index i16][sub])... -> ([index][sub][default][min][max][attribute u32])...
                    for (int i = 0, count = r.ReadByte(); i < count; i++)
                    {
                        var key = (r.ReadInt16(), r.ReadByte());
                        if (!ObjectInfo.TryGetValue(key, out var o)) return 0x02;
                        w.Write(key.Item1); w.Write(key.Item2); w.Write(o.Def); w.Write(o.Min); w.Write(o.Max); w.Write(0u);
                    }
                    return OK;
                case 0x80: Alarms.ForEach(p => w.Write((ushort)p)); return OK;
                case 0x81: History.ForEach(p => w.Write((ushort)p)); return OK;
                case 0x82: History.Clear(); return OK;
                case 0x83: Alarms.Clear(); return OK;
                case 0x84: w.Write(AlarmMasks); return OK;
                case 0x85: AlarmMasks = r.ReadBytes(32); return OK;
                default: return UNSUPPORTED;
            }
        }
    }
}
