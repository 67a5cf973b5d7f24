/*
 * Stores an axis name as a fixed 16-byte ASCII field laid out for marshalling, and converts it to
 * and from strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 轴名称：16字节定长ASCII，不足补0
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16, Pack = 1)]
    public class AxisName
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] Name = new byte[16];

        public AxisName() { }

        /// <summary>
        /// Text past 16 bytes is cut off.
        /// </summary>
        public AxisName(string name)
        {
            var bytes = Encoding.ASCII.GetBytes(name ?? string.Empty);
            // A shorter name leaves the remaining bytes zero. Non-ASCII characters become '?'.
            Array.Copy(bytes, Name, Math.Min(bytes.Length, Name.Length));
        }

        /// <summary>
        /// Zero padding is trimmed from both ends.
        /// </summary>
        public string GetName() => Encoding.ASCII.GetString(Name ?? new byte[0]).Trim('\0');
    }
}
