/*
 * Holds a motor's serial data (model, year, month and number) and its ratings as fixed-width
 * integers. The config constructor fills only Model, taken from the item's WiseModel, and leaves
 * every numeric field at 0. A null config leaves Model null.
 */
using Bravevia.IMotion.Config;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 电机序列号与电机参数
    /// </summary>
    public class MotorSn
    {
        public string Model { get; set; }

        public byte Year { get; set; }

        public byte Month { get; set; }

        public ushort Number { get; set; }

        public ushort MaxSpeedx1_2 { get; set; }

        public ushort Current { get; set; }

        public ushort Torque { get; set; }

        public ushort MaxTorque { get; set; }

        public ushort Inertia { get; set; }

        public ushort Bemf { get; set; }

        public ushort Resistance { get; set; }

        public ushort Inductance { get; set; }

        public byte PolsePairs { get; set; }

        public ushort Angle { get; set; }

        public ushort SetSpeed { get; set; }

        public ushort HotTimeConstant { get; set; }


        public MotorSn() { }

        public MotorSn(MotorConfigItem motorConfig)
        {
            Model = motorConfig?.WiseModel;
        }
    }
}
