/*
 * A packed 16-byte parameter description: byte index and subindex, then 32-bit value, minimum and
 * maximum, then a 16-bit attribute, with no padding.
 */
using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    [StructLayout(LayoutKind.Sequential, Size = 16, Pack = 1)]
    public struct ParameterProperty
    {
        //参数编号
        public byte Index;

        public byte SubIndex;

        /// <summary>
        /// 值
        /// </summary>
        public int Value;

        /// <summary>
        /// 最小值
        /// </summary>
        public int Min;

        public int Max;

        //属性
        public ushort Attribute;
    }
}
