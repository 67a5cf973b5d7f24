using System;
using System.IO;

namespace Bravevia.IMotion.Lib
{
    /// <summary>
    /// Reads and writes integers on a stream in the byte order the caller names.
    /// </summary>
    public static class StreamHelper
    {
        public static void WriteUInt16(this Stream stream, bool bigEndian, params ushort[] values)
        {
            foreach (var value in values)
            {
                Write(stream, bigEndian, BitConverter.GetBytes(value));
            }
        }

        public static void WriteInt32(this Stream stream, bool bigEndian, params int[] values)
        {
            foreach (var value in values)
            {
                Write(stream, bigEndian, BitConverter.GetBytes(value));
            }
        }

        /// <summary>
        /// Throws EndOfStreamException when fewer than four bytes are left.
        /// </summary>
        public static int ReadInt32(this Stream stream, bool bigEndian)
        {
            var bytes = new byte[4];
            if (stream.Read(bytes, 0, 4) < 4)
            {
                throw new EndOfStreamException();
            }
            if (bigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToInt32(bytes, 0);
        }

        private static void Write(Stream stream, bool bigEndian, byte[] bytes)
        {
            if (bigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
