/*
 * A packed 3-byte key for one object dictionary entry: a 16-bit index, then an 8-bit subindex,
 * with no padding between them.
 */
using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 对象字典结构：索引+子索引
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 3, Pack = 1)]
    public struct ObjectIndex
    {
        public short Index;
        public byte SubIndex;
    }
}
