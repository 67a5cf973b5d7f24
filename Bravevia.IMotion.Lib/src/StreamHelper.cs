/*
 * Writes unsigned 16-bit and signed 32-bit values to a stream in the byte order the caller
 * chooses. Both public methods convert each value to bytes, then pass them to one shared writer
 * that reverses them when needed.
 */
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

        private static void Write(Stream stream, bool bigEndian, byte[] bytes)
        {
            // BitConverter yields machine order, so the bytes are reversed exactly when the
            // requested order differs. For example, big-endian 0x1234 on a little-endian host
            // turns 34 12 into 12 34.
            if (bigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
