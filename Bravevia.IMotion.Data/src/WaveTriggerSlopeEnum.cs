/*
 * A one-byte trigger mode from 0 to 5, where member En has value n−1 and matches AEn in the
 * summary above; for example, E5 = 4 triggers on absolute value above the level and E6 = 5 on
 * absolute value below it.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 触发模式类型
    /// AE1：指定变量的上升沿触发
    /// AE2：指定变量的下降沿触发
    /// AE3：变量同时触发
    /// AE4：任一变量触发
    /// AE5: 指定变量的绝对值触发（大于Level）
    /// AE6: 指定变量的绝对值触发（小于Level）
    /// </summary>
    public enum WaveTriggerSlopeEnum : byte
    {
        [Description("Rising Edge")]
        E1 = 0x00,
        [Description("Descending Edge")]
        E2 = 0x01,
        [Description("Unanimous")]
        E3 = 0x02,
        [Description("Inconsistent")]
        E4 = 0x03,
        [Description("Level Above")]
        E5 = 0x04,
        [Description("Level Below")]
        E6 = 0x05,
    }
}
