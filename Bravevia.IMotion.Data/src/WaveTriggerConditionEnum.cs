/*
 * A one-byte waveform capture trigger condition from 0 to 4, where member Cn matches ACn in the
 * summary above and each Description gives readable text.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 触发条件类型
    /// AC1：无触发模式
    /// AC2：触发A触发
    /// AC3：触发B触发
    /// AC4：触发A与B触发
    /// AC5：触发A或B触发
    /// </summary>
    public enum WaveTriggerConditionEnum : byte
    {
        [Description("No Trigger")]
        C1 = 0x00,

        [Description("Trigger A")]
        C2 = 0x01,

        [Description("Trigger B")]
        C3 = 0x02,

        [Description("Trigger A and B")]
        C4 = 0x03,

        [Description("Trigger A or B")]
        C5 = 0x04,
    }
}
