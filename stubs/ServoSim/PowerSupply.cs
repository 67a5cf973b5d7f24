// The HSPY bench power supply as HSPYChannel speaks to it: Modbus RTU, function 0x03 (read holding registers)
// and 0x10 (write multiple registers), CRC-16 low byte first. Registers: 0x1000 set voltage (0.1 V),
// 0x1001 set current (mA), 0x1004 output switch, 0x1005 slave address.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServoSim
{
    public sealed class PowerSupply
    {
        public Action<byte[]> Output = _ => { };
        public byte Address = 1;
        public readonly Dictionary<int, ushort> Registers = new Dictionary<int, ushort> { [0x1000] = 120, [0x1001] = 1000, [0x1004] = 0 };
        readonly List<byte> rx = new List<byte>();

        public void Input(byte[] data, int count)
        {
            lock (this)
            {
                rx.AddRange(data.Take(count));
                while (rx.Count >= 8)
                {
                    int need = rx[1] == 0x10 ? 9 + rx[6] : 8;
                    if (rx.Count < need) return;
                    var f = rx.Take(need).ToArray();
                    rx.RemoveRange(0, need);
                    if (Crc(f, need - 2) != (f[need - 2] | f[need - 1] << 8)) { rx.Clear(); return; }   // a broken frame: wait for the next
                    if (f[0] == Address) Reply(f);
                }
            }
        }

        void Reply(byte[] f)
        {
            int offset = f[2] << 8 | f[3], count = f[4] << 8 | f[5];
            var r = new List<byte> { f[0], f[1] };
            if (f[1] == 0x03)
            {
                r.Add((byte)(count * 2));
                for (int i = 0; i < count; i++) { var v = Registers.TryGetValue(offset + i, out var x) ? x : (ushort)0; r.Add((byte)(v >> 8)); r.Add((byte)v); }
            }
            else if (f[1] == 0x10)
            {
                for (int i = 0; i < count; i++) Registers[offset + i] = (ushort)(f[7 + 2 * i] << 8 | f[8 + 2 * i]);
                r.AddRange(f.Skip(2).Take(4));
                if (Registers.TryGetValue(0x1005, out var a) && a != 0) Address = (byte)a;
            }
            else { r[1] |= 0x80; r.Add(0x01); }
            var crc = Crc(r.ToArray(), r.Count);
            r.Add((byte)crc); r.Add((byte)(crc >> 8));
            Output(r.ToArray());
        }

        static int Crc(byte[] b, int n)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < n; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }
    }
}
