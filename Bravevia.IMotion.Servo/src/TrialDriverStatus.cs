/*
 * Driver state during a trial run, held in one byte; Normal is 0, so an unset value reads as
 * Normal.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// I2 -> DriverStatus
    /// </summary>
    public enum TrialDriverStatus : byte
    {
        [Description("Normal")]
        Normal=0,
        [Description("Running")]
        Running = 1,
        [Description("Pause")]
        Pause = 2,
        [Description("Idle")]
        Idle = 3,
        [Description("Alarm")]
        Alarm = 4,
    }
}
