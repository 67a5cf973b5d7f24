/*
 * Builds the request bodies for the power-supply channel. Each Serialize returns only the bytes
 * after the address and function code, which the base class frames. The read body is the register
 * offset and count; the write body is the offset, register count, byte count and values.
 */
using System;
using Bravevia.IMotion.Lib;
using System.IO;

namespace Bravevia.IMotion.Data
{
    public class HSPYReadRequestModel : ModbusCommunicationRequestModel
    {
        public int Offset { get; }
        public int Count { get; }

        public HSPYReadRequestModel(byte address, int offset, int count)
            : base(address, HSPYChannel.READREGISTERDATA)
        {
            this.Offset = offset;
            this.Count = count;
        }

        /// <summary>
        /// Both fields are written high byte first and cut to 16 bits: offset 0x1000 and count 2
        /// give 10 00 00 02.
        /// </summary>
        public override byte[] Serialize()
        {
            return new byte[]
            {
                (byte)(Offset >> 8 ), (byte)(Offset ),
                (byte)(Count >> 8 ), (byte)(Count )
            };
        }
    }

    public class HSPYWriteRequestModel : ModbusCommunicationRequestModel
    {
        public ushort Offset { get; }
        public ushort[] Values { get; }

        public HSPYWriteRequestModel(byte address, ushort offset, ushort[] values)
            : base(address, HSPYChannel.WRITEMULTIREGISTERDATA)
        {
            this.Offset = offset;
            // Null values are refused here because Serialize needs their length.
            this.Values = values ?? throw new ArgumentNullException("values");
        }

        public override byte[] Serialize()
        {
            using (var m = new MemoryStream())
            {
                m.WriteUInt16(true, Offset);
                m.WriteUInt16(true, (ushort)this.Values.Length);
                // The byte count is two per 16-bit register, so two values give 4.
                m.WriteByte((byte)(this.Values.Length * 2));
                m.WriteUInt16(true, Values);

                var d = new byte[m.Length];
                // Writing leaves the position at the end, so the stream is rewound before it is
                // copied into d.
                m.Position = 0;
                m.Read(d, 0, d.Length);
                return d;
            }
        }
    }
}
