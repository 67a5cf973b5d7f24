/*
 * A packed 7-byte object dictionary value: 2-byte index, 1-byte subindex, then the value as 4 raw
 * bytes.
 */
using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 对象字典值
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 7, Pack = 1)]
    public struct ObjectValue
    {
        public short Index;
        public byte SubIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] Value;
    }
}
