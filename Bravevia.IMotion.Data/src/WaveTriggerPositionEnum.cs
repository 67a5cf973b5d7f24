/*
 * A one-byte trigger position n from 0 to 7 that means n/8 of the capture range; for example, A5 =
 * 4 gives 4/8, half the range, so member names run one ahead of n.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 触发位置，用采集量程的比例表示
    /// </summary>
    public enum WaveTriggerPositionEnum : byte
    {
        [Description("0")]
        A1 = 0x00,
        [Description("1/8")]
        A2 = 0x01,
        [Description("2/8(=1/4)")]
        A3 = 0x02,
        [Description("3/8")]
        A4 = 0x03,
        [Description("4/8(=1/2)")]
        A5 = 0x04,
        [Description("5/8")]
        A6 = 0x05,
        [Description("6/8(=3/4)")]
        A7 = 0x06,
        [Description("7/8")]
        A8 = 0x07,
    }
}
