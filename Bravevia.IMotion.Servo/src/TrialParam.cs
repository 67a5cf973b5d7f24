/*
 * Two byte-sized indexes for trial-run parameters. TrialParam numbers sixteen parameters from 0 to
 * 15, each with a display label. TrialParamLM numbers a subset of eight from 0 to 7 in a different
 * order.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 试调运转参数
    /// </summary>
    public enum TrialParam : byte
    {
        [Description("Speed Range")]
        SpeedRange = 0,
        [Description("Acc Time Range")]
        AccTimeRange = 1,
        [Description("Step Distance")]
        StepDistance = 2,
        [Description("Step Wait Time")]
        StepWaitTime = 3,
        [Description("Jog Speed")]
        SpeedJog = 4,
        /// <summary>
        /// Increment-named members carry Step labels: SpeedInc is "Step Speed" and AccTimeInc is
        /// "Acc Step Time".
        /// </summary>
        [Description("Step Speed")]
        SpeedInc = 5,
        [Description("Zero Speed")]
        SpeedToRef = 6,
        [Description("Acc Jog Time")]
        AccTimeJog = 7,
        [Description("Acc Step Time")]
        AccTimeInc = 8,
        [Description("Acc Zero Time")]
        AccTimeToRef = 9,
        [Description("Over Speed Level")]
        OverSpeedLevel = 10,
        [Description("Over Load Level")]
        OverLoadLevel = 11,
        [Description("Movable Range")]
        RangeSet = 12,
        [Description("Exceed Warp")]
        ExceedWarp = 13,
        [Description("Min Position")]
        PositionMin = 14,
        [Description("Max Position")]
        PositionMax = 15,
    }

    /// <summary>
    /// 试调运转参数顺序需重排,以解决通讯字节问题
    /// </summary>
    public enum TrialParamLM : byte
    {
        /// <summary>
        /// Same-named members mostly have different numbers: SpeedJog is 4 in TrialParam but 0
        /// here, and PositionMax is 15 against 7. Only StepDistance (2) and StepWaitTime (3) agree,
        /// so a numeric cast between the two enums lands on a different member for the rest;
        /// convert by name.
        /// </summary>
        SpeedJog = 0,
        AccTimeJog = 1,
        StepDistance = 2,
        StepWaitTime = 3,
        OverSpeedLevel = 4,
        OverLoadLevel = 5,
        PositionMin = 6,
        PositionMax = 7,
    }
}
