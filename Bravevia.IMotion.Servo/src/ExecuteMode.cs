/*
 * Priority and scheduling bits for running a command; Revoke (0x60) contains Sync's 0x20 bit, so a
 * bit test for Sync also matches Revoke.
 */
namespace Bravevia.IMotion.Servo
{
    public enum ExecuteMode : int
    {
        High = 0x01,
        Medium  = 0x02,
        Low = 0x04,
        Loop =0x08,
        Unique=0x10,
        Sync = 0x20,
        /// <summary>
        /// 纠正（优化位置或原点）
        /// </summary>
        Revoke = 0x60,
        /// <summary>
        /// 读写进度上报（无优先级位）
        /// </summary>
        ReadWrite = 0x80,
    }
}
