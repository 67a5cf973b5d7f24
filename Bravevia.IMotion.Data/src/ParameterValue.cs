/*
 * A packed 6-byte parameter value: byte index, byte subindex, then a 32-bit value.
 */
using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    [StructLayout(LayoutKind.Sequential, Size = 6, Pack = 1)]
    public struct ParameterValue
    {
        public byte Index;
        public byte SubIndex;
        public int Value;
    }
}
