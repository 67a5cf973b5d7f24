/*
 * A packed 19-byte record of one object dictionary entry: 2-byte index, 1-byte subindex, three
 * 4-byte raw fields for default, minimum and maximum, and a 4-byte attribute.
 */
using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 对象属性
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 19, Pack = 1)]
    public struct ObjectProperty
    {
        public short Index;
        public byte SubIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] DEFValue;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] MinValue;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] MaxValue;
        public uint Attribute;
    }
}
