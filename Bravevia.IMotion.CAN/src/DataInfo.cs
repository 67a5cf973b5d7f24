/*
 * Holds one entry addressed by an index byte and a sub-index byte, with a declared length and byte
 * buffers, and turns it into outgoing bytes. ToSimpleBytes sends only the address, while
 * ToCompleteBytes also sends the length and the value.
 */
using System;

namespace Bravevia.IMotion.CAN
{
    public class DataInfo
    {
        public virtual byte Index { get; set; }

        public virtual byte SubIndex { get; set; }

        public virtual byte DataLength { get; set; }

        public virtual byte[] BufValue { get; set; }

        public virtual byte[] BufMinValue { get; set; }

        public virtual byte[] BufMaxValue { get; set; }

        public virtual byte[] BufDefValue { get; set; }

        public virtual byte[] BufAttribute { get; set; }

        /// <summary>
        /// Leaves BufValue null, so BufValue must be assigned before ToCompleteBytes is called.
        /// </summary>
        public DataInfo()
        {
        }

        public DataInfo(byte index, byte subIndex, byte length)
        {
            Index = index;
            SubIndex = subIndex;
            DataLength = length;
            BufValue = new byte[0];
        }

        public DataInfo(byte index, byte subIndex, byte length, long data) : this(index, subIndex, length)
        {
            BufValue = new byte[length];
            // Packs the value low byte first. For example, length 2 and data 0x1234 give BufValue
            // {0x34, 0x12}.
            for (int i = 0; i < DataLength; i++)
            {
                BufValue[i] = (byte)((data >> (i * 8)) & 0xFF);
            }
        }

        public byte[] ToSimpleBytes()
        {
            return new byte[] { Index, SubIndex };
        }

        public byte[] ToCompleteBytes()
        {
            // The output size follows BufValue, not DataLength. Index 0x10, sub-index 1 and the
            // value above give {0x10, 0x01, 0x02, 0x34, 0x12}. The three-argument constructor
            // gives just 3 bytes.
            byte[] bytes = new byte[3 + BufValue.Length];
            bytes[0] = Index;
            bytes[1] = SubIndex;
            bytes[2] = DataLength;
            if (BufValue.Length != 0)
            {
                Array.Copy(BufValue, 0, bytes, 3, BufValue.Length);
            }
            return bytes;
        }
    }
}
