/*
 * Trial-run commands for a servo, stored as int values 0 to 15, each carrying an English label in
 * a Description attribute that differs from its field name in several cases.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Servo
{
    public enum TrialCmd : int
    {
        [Description("Servo Off")]
        ServoOff = 0,
        [Description("Servo On")]
        ServoOn = 1,
        /// <summary>
        /// From 2 through 11 the commands come in pairs: even values move in the positive
        /// direction, odd values in the negative, e.g. JogPositive 4 and JogNegative 5.
        /// </summary>
        [Description("Positive Jog (Range)")]
        JogPositiveRange = 2,
        [Description("Negative Jog (Range)")]
        JogNegativeRange = 3,
        [Description("Positive Jog")]
        JogPositive = 4,
        [Description("Negative Jog")]
        JogNegative = 5,
        [Description("Keep Positive Jog")]
        JogPositiveKeep = 6,
        [Description("Keep Negative Jog")]
        JogNegativeKeep = 7,
        [Description("Positive Step")]
        StepPositive = 8,
        [Description("Negative Step")]
        StepNegative = 9,
        [Description("Keep Positive Step")]
        StepPositiveKeep = 10,
        [Description("Keep Negative Step")]
        StepNegativeKeep = 11,
        [Description("Pause")]
        Pause = 12,
        /// <summary>
        /// The field ToRef is labelled "Zeroing", so a lookup by label text will not find the field
        /// name.
        /// </summary>
        [Description("Zeroing")]
        ToRef = 13,
        [Description("Continue")]
        Continue = 14,
        [Description("Stop")]
        Stop = 15,
    }
}
