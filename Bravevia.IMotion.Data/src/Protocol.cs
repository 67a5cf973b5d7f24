/*
 * Builds and parses the drive's binary frames. Requests derive from ProtocolBaseTx, whose
 * Serialize writes the command code, the axis and then the subclass's data field through
 * BinaryWriter, which writes little-endian. A reply is either a packed class whose fields follow
 * the header or a PayloadRx, which reads the 3-byte header and passes the rest to Read. A payload
 * that is too short surfaces as EndOfStreamException, and Deserialize turns that into false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 发送帧：功能码、轴号，其后是各帧的数据域（小端）。Channel 在前面加长度字节（数据域长度），在后面加校验和。
    /// </summary>
    public abstract class ProtocolBaseTx : ISerialize
    {
        public CommandCode CommandCode { get; }

        public byte Axis { get; }

        protected ProtocolBaseTx(CommandCode commandCode, byte axis = 0)
        {
            CommandCode = commandCode;
            Axis = axis;
        }

        public byte[] Serialize()
        {
            using (var m = new MemoryStream())
            using (var w = new BinaryWriter(m))
            {
                w.Write((byte)CommandCode);
                w.Write(Axis);
                // The base Write adds nothing, so an EmptyProtocolTx serializes to exactly the two
                // header bytes.
                Write(w);
                // Flush runs before ToArray so that nothing still held by the writer is left out
                // of the frame.
                w.Flush();
                return m.ToArray();
            }
        }

        /// <summary>
        /// 写数据域
        /// </summary>
        protected virtual void Write(BinaryWriter w) { }

        /// <summary>
        /// 按值的类型写入：整数、布尔、字节数组，其余按其内存布局
        /// </summary>
        protected static void WriteValue(BinaryWriter w, object value)
        {
            // Each case writes the value at its natural width: byte, sbyte and bool take 1 byte,
            // short and ushort take 2, and int and uint take 4. A byte[] is written raw, with no
            // length prefix.
            switch (value)
            {
                case byte v: w.Write(v); break;
                case sbyte v: w.Write(v); break;
                case bool v: w.Write(v); break;
                case short v: w.Write(v); break;
                case ushort v: w.Write(v); break;
                case int v: w.Write(v); break;
                case uint v: w.Write(v); break;
                case byte[] v: w.Write(v); break;
                // Any other value is laid out by Marshal: SizeOf gives the unmanaged size and
                // StructureToPtr copies the value out. A NameStruct, for example, yields 41 bytes.
                default:
                    var buffer = new byte[Marshal.SizeOf(value)];
                    var ptr = Marshal.AllocHGlobal(buffer.Length);
                    try
                    {
                        Marshal.StructureToPtr(value, ptr, false);
                        Marshal.Copy(ptr, buffer, 0, buffer.Length);
                    }
                    finally
                    {
                        // FreeHGlobal sits in finally so the unmanaged buffer is released even if
                        // StructureToPtr throws.
                        Marshal.FreeHGlobal(ptr);
                    }
                    w.Write(buffer);
                    break;
            }
        }

        /// <summary>
        /// 定长ASCII字符串，不足补0
        /// </summary>
        protected static void WriteAscii(BinaryWriter w, string text, int length)
        {
            // Example: "AB" with length 4 writes 41 42 00 00. Longer text is cut at length, and
            // characters outside ASCII become '?'.
            var bytes = new byte[length];
            var src = Encoding.ASCII.GetBytes(text ?? string.Empty);
            Array.Copy(src, bytes, Math.Min(src.Length, length));
            w.Write(bytes);
        }
    }

    /// <summary>
    /// 接收帧：功能码、轴号、错误码，其后是数据域（小端）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ProtocolBaseRx
    {
        /// <summary>
        /// With Pack = 1 these header fields are laid out in frame order with no padding, so a
        /// subclass's value field follows the error byte directly.
        /// </summary>
        public CommandCode CommandCode;
        public byte Axis;
        public ErrorCode ErrorCode;
    }

    /// <summary>
    /// 数据域不是定长结构的接收帧：自行解析
    /// </summary>
    public abstract class PayloadRx : ProtocolBaseRx, IDeserialize
    {
        public bool Deserialize(byte[] array)
        {
            if (array == null || array.Length < 3)
            {
                return false;
            }
            CommandCode = (CommandCode)array[0];
            Axis = array[1];
            ErrorCode = (ErrorCode)array[2];
            // This stream view starts at array offset 3, so inside Read position 0 is the first
            // data byte and Length is the data length only.
            using (var r = new BinaryReader(new MemoryStream(array, 3, array.Length - 3)))
            {
                try
                {
                    Read(r);
                    return true;
                }
                catch (EndOfStreamException)
                {
                    // Only running past the end counts as failure; any other exception from Read
                    // reaches the caller. The header fields have already been assigned by this
                    // point either way.
                    return false;
                }
            }
        }

        protected abstract void Read(BinaryReader r);

        /// <summary>
        /// Works because the stream covers only the data field: for a 10-byte frame read from the
        /// start, it returns 7 bytes.
        /// </summary>
        protected static byte[] ReadRest(BinaryReader r) => r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));

        /// <summary>
        /// Trims NULs at both ends, so a zero-padded field written by WriteAscii reads back as its
        /// text.
        /// </summary>
        protected static string ReadAscii(BinaryReader r, int length) => Encoding.ASCII.GetString(r.ReadBytes(length)).Trim('\0');

        /// <summary>
        /// Expects at least SizeOf(T) bytes starting at offset; ObjectProtocolRx checks this before
        /// calling.
        /// </summary>
        protected static T ReadStruct<T>(byte[] bytes, int offset = 0)
        {
            var size = Marshal.SizeOf(typeof(T));
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, offset, ptr, size);
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }
    }

    public class EmptyProtocolTx : ProtocolBaseTx
    {
        public EmptyProtocolTx(CommandCode commandCode, byte axis = 0) : base(commandCode, axis) { }
    }

    public class ByteProtocolTx : ProtocolBaseTx
    {
        public byte Value;
        public ByteProtocolTx(CommandCode commandCode, byte axis = 0) : base(commandCode, axis) { }
        /// <summary>
        /// Adds one data byte, so the frame is command, axis and Value: three bytes in all.
        /// </summary>
        protected override void Write(BinaryWriter w) => w.Write(Value);
    }

    public class Int32ProtocolTx : ProtocolBaseTx
    {
        public int Value;
        public Int32ProtocolTx(CommandCode commandCode, int value, byte axis = 0) : base(commandCode, axis) => Value = value;
        /// <summary>
        /// Written as four little-endian bytes; for example, 0x12345678 goes out as 78 56 34 12.
        /// </summary>
        protected override void Write(BinaryWriter w) => w.Write(Value);
    }

    /// <summary>
    /// 数据域由各项按入队顺序组成
    /// </summary>
    public class ObjectProtocolTx : ProtocolBaseTx
    {
        /// <summary>
        /// Items keep their insertion order, and each is written by WriteValue according to its
        /// runtime type. The Enqueue methods return this, so calls can be chained.
        /// </summary>
        private readonly List<object> items = new List<object>();
        public ObjectProtocolTx(CommandCode commandCode, byte axis = 0) : base(commandCode, axis) { }
        public ObjectProtocolTx EnqueueByte(byte value) { items.Add(value); return this; }
        public ObjectProtocolTx EnqueueBool(bool value) { items.Add(value); return this; }
        public ObjectProtocolTx EnqueueShort(short value) { items.Add(value); return this; }
        public ObjectProtocolTx EnqueueObject(object value) { items.Add(value); return this; }
        protected override void Write(BinaryWriter w) => items.ForEach(p => WriteValue(w, p));
    }

    public class TimeConsumingParameterOperateTx : ProtocolBaseTx
    {
        /// <summary>
        /// 1：开始；2：查询
        /// </summary>
        public byte Operate;
        public TimeConsumingParameterOperateTx(CommandCode commandCode, byte axis) : base(commandCode, axis) { }
        protected override void Write(BinaryWriter w) => w.Write(Operate);
    }

    /// <summary>
    /// 批量读：个数，然后每项的索引、子索引
    /// </summary>
    public class ReadElementsTx<TIndex, TSubIndex> : ProtocolBaseTx
    {
        public int Capacity { get; }
        public (TIndex Index, TSubIndex SubIndex)[] Items { get; }
        public ReadElementsTx(CommandCode commandCode, int capacity, byte axis, (TIndex, TSubIndex)[] items) : base(commandCode, axis)
        {
            Capacity = capacity;
            Items = items;
        }
        protected override void Write(BinaryWriter w)
        {
            // The count is sent as a single byte, so 300 items would be announced as 44.
            w.Write((byte)Items.Length);
            foreach (var item in Items)
            {
                // Index and sub-index widths follow the generic types; with ushort and byte, each
                // entry takes 3 bytes.
                WriteValue(w, item.Index);
                WriteValue(w, item.SubIndex);
            }
        }
    }

    /// <summary>
    /// 批量写：个数，然后每项的索引、子索引、值（int）
    /// </summary>
    public class WriteElementsTx<TIndex, TSubIndex> : ProtocolBaseTx
    {
        public int Capacity { get; }
        public (TIndex Index, TSubIndex SubIndex, object Value)[] Items { get; }
        public WriteElementsTx(CommandCode commandCode, int capacity, byte axis, (TIndex, TSubIndex, object)[] items) : base(commandCode, axis)
        {
            Capacity = capacity;
            Items = items;
        }
        protected override void Write(BinaryWriter w)
        {
            w.Write((byte)Items.Length);
            foreach (var item in Items)
            {
                WriteValue(w, item.Index);
                WriteValue(w, item.SubIndex);
                // Every value is sent as a 4-byte int through Convert.ToInt32, so with ushort and
                // byte each entry takes 7 bytes. A value outside the int range throws
                // OverflowException.
                w.Write(Convert.ToInt32(item.Value));
            }
        }
    }

    /// <summary>
    /// Adds nothing to the header, so this reply carries only its error code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class EmptyProtocolRx : ProtocolBaseRx { }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class ByteProtocolRx : ProtocolBaseRx { public byte Value; }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Int16ProtocolRx : ProtocolBaseRx { public short Value; }

    /// <summary>
    /// The Value field follows the error byte with no padding because of Pack = 1; the Byte and
    /// Int16 variants are laid out the same way.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Int32ProtocolRx : ProtocolBaseRx { public int Value; }

    /// <summary>
    /// 数据域是一个定长结构
    /// </summary>
    public class ObjectProtocolRx<T> : PayloadRx
    {
        public T Value;
        protected override void Read(BinaryReader r)
        {
            var bytes = ReadRest(r);
            // A short payload is turned into EndOfStreamException, so Deserialize returns false
            // instead of Marshal reading past the data.
            if (bytes.Length < Marshal.SizeOf(typeof(T)))
            {
                throw new EndOfStreamException();
            }
            Value = ReadStruct<T>(bytes);
        }
    }

    /// <summary>
    /// 批量读应答：各项按请求顺序排列，每项为一个定长结构
    /// </summary>
    public class ReadElementsRx<TValue> : PayloadRx
    {
        public TValue[] Entries;
        protected override void Read(BinaryReader r)
        {
            var bytes = ReadRest(r);
            var size = Marshal.SizeOf(typeof(TValue));
            // The entry count is the payload length divided by the entry size, rounded down. For
            // example, 10 bytes of 4-byte entries give 2 entries and the last 2 bytes are ignored.
            // An empty payload gives an empty array.
            Entries = Enumerable.Range(0, bytes.Length / size).Select(n => ReadStruct<TValue>(bytes, n * size)).ToArray();
        }
    }
}
