/*
 * A packed 13-byte trial run state: a signed moving byte, then the minimum, current and maximum
 * pulse counts.
 */
using System.Runtime.InteropServices;

namespace Bravevia.IMotion.Data
{
    [StructLayout(LayoutKind.Sequential, Size = 13, Pack = 1)]
    public struct TrialRunState
    {
        public sbyte Moving;
        public int MinPulse;
        public int CurPulse;
        public int MaxPulse;
    }
}
