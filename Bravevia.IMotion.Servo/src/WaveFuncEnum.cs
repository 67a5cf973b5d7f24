/*
 * Signal choices for the wave function; both enums begin with Default at 0, and WaveFuncEnum2 adds
 * only Current.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 波形功能
    /// </summary>
    public enum WaveFuncEnum : int
    {
        Default = 0,
        [Description("Acutal Speed")]
        ActualSpeed = 1,
        [Description("Torque Command")]
        TorqueCommand = 2,
        [Description("Feedback QCurrent")]
        QCurrentFeedback = 3
    }

    public enum WaveFuncEnum2 : int
    {
        Default = 0,
        Current = 1
    }
}
