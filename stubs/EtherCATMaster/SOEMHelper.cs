// Stand-in for the EtherCAT master binding, written from the project's calls: SDO reads and writes on a
// slave's object dictionary, its object list, and the slave's mailbox. Writing 0x1010 (store parameters)
// leaves 1 there, which is what the caller polls for; an entry in ReadOnly refuses the write.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    public static class SOEMHelper
    {
        public static bool SDOread(EC_Slave slave, ushort index, byte subIndex, bool completeAccess, int size, byte[] data)
        {
            if (!slave.Objects.TryGetValue((index, subIndex), out var value))
                return false;
            Array.Copy(value, data, Math.Min(size, value.Length));
            return true;
        }

        public static bool SDOwrite(EC_Slave slave, ushort index, byte subIndex, bool completeAccess, int size, byte[] data)
        {
            if (slave.ReadOnly.Contains((index, subIndex)))
                return false;
            slave.Objects[(index, subIndex)] = index == 0x1010 ? BitConverter.GetBytes(1) : data.Take(size).ToArray();
            return true;
        }

        /// <summary>
        /// The slave's objects in the native object-list layout (capacity and count, then 1024 indexes,
        /// data types, object codes, highest sub-indexes and 41-byte names), marshalled into the caller's
        /// struct as the native binding hands it over.
        /// </summary>
        public static bool ReadODlist<T>(EC_Slave slave, ref T list) where T : struct
        {
            var objects = slave.Objects.Keys.GroupBy(p => p.Index).OrderBy(p => p.Key).ToArray();
            var raw = new byte[Marshal.SizeOf(typeof(T))];
            var w = new BinaryWriter(new MemoryStream(raw));
            w.Write((ushort)1024);
            w.Write((ushort)objects.Length);
            for (int i = 0; i < objects.Length; i++)
            {
                var maxSub = objects[i].Max(p => p.SubIndex);
                w.Seek(4 + 2 * i, SeekOrigin.Begin);
                w.Write((ushort)objects[i].Key);
                w.Seek(4 + 4096 + i, SeekOrigin.Begin);
                w.Write((byte)(maxSub == 0 ? 0x07 : 0x09));
                w.Seek(4 + 5120 + i, SeekOrigin.Begin);
                w.Write((byte)maxSub);
            }
            var ptr = Marshal.AllocHGlobal(raw.Length);
            try
            {
                Marshal.Copy(raw, 0, ptr, raw.Length);
                list = (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return true;
        }

        public static bool MailboxWrite(EC_Slave slave, byte[] data)
        {
            if (slave.Drive == null)
                return false;
            slave.Mailbox = slave.Drive(data);
            return true;
        }

        public static bool MailboxRead(EC_Slave slave, out byte[] data)
        {
            data = slave.Mailbox;
            slave.Mailbox = null;
            return data != null;
        }
    }
}
