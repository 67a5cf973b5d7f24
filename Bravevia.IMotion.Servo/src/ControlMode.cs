/*
 * Servo control mode held in one byte: position 0, speed 1, torque 2, each carrying its English
 * label in a Description attribute.
 */
using System.ComponentModel;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// I2 -> ControlMode
    /// </summary>
    public enum ControlMode : byte
    {
        [Description("Position Mode")]
        Position =0,
        [Description("Speed Mode")]
        Speed = 1,
        [Description("Torque Mode")]
        Torque = 2,
    }
}
