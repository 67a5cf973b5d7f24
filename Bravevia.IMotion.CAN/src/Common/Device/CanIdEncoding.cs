/*
 * Bit-flag and mask constants for raw CAN IDs: ToLogicalId keeps only the low 29 bits, and HasBrs
 * tests bit 0 of the CAN-FD flag byte.
 */
namespace Bravevia.IMotion.CAN.Common.Device
{
    /// <summary>CAN ID 标志位与 29 位逻辑 ID 掩码。</summary>
    internal static class CanIdEncoding
    {
        public const uint EffFlag = 0x80000000u;
        public const uint RtrFlag = 0x40000000u;
        public const uint ErrFlag = 0x20000000u;
        public const uint IdMask = 0x1FFFFFFFu;
        public const byte CanFdFlagBrs = 1;

        /// <summary>
        /// Example: 0x80000123 &amp; 0x1FFFFFFF gives 0x00000123, so the three flag bits above bit
        /// 28 are dropped.
        /// </summary>
        public static uint ToLogicalId(uint rawCanId) => rawCanId & IdMask;

        public static bool HasBrs(byte canFdFlags) => (canFdFlags & CanFdFlagBrs) != 0;
    }
}
