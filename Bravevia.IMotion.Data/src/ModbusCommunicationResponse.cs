/*
 * Parses the power-supply module's replies from the body the base constructor passes in, after it
 * strips the address, function code and CRC. Read replies become a list of register values, and
 * write replies give back the offset and count.
 */
using Bravevia.IMotion.Lib;
using System.IO;

namespace Bravevia.IMotion.Data
{
    public class HSPYReadResponseModel : ModbusCommunicationResponseModel
    {
        public int[] Values { get; private set; }

        public HSPYReadResponseModel(byte[] buffer) : base(buffer) { }

        public override bool Deserialize(byte[] buffer)
        {
            // The first body byte is the byte count, and the buffer must hold that many bytes
            // after it.
            if (buffer != null && buffer.Length > 0 && buffer.Length >= buffer[0] + 1)
            {
                using (var m = new MemoryStream(buffer))
                {
                    // Body 04 00 78 05 DC gives count 4 and two values, 120 and 1500, each read
                    // high byte first; an odd count drops the last byte.
                    this.Values = new int[m.ReadByte() / 2];
                    for (var n = 0; n < this.Values.Length; n++)
                    {
                        this.Values[n] = (m.ReadByte() << 8) | m.ReadByte();
                    }
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Unlike the read parser, this one expects no length prefix, and any bytes after the first
    /// four are ignored.
    /// </summary>
    public class HSPYWriteResponseModel : ModbusCommunicationResponseModel
    {
        public int Offset { get; private set; }
        public int Count { get; private set; }

        public HSPYWriteResponseModel(byte[] buffer) : base(buffer) { }

        public override bool Deserialize(byte[] buffer)
        {
            // The body is the register offset and count, two big-endian 16-bit values.
            if (buffer != null && buffer.Length >= 4)
            {
                using (var m = new MemoryStream(buffer))
                {
                    this.Offset = (m.ReadByte() << 8) | m.ReadByte();
                    this.Count = (m.ReadByte() << 8) | m.ReadByte();
                    return true;
                }
            }
            return false;
        }
    }
}
