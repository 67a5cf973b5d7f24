/*
 * Groups four short axis values used for friction compensation: resistance, rated current, rated
 * torque and inertia.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 摩擦补偿所需的轴参数
    /// </summary>
    public class GainRubCompensateInfo
    {
        public short Resistance { get; set; }

        public short RatedCurrent { get; set; }

        public short RatedTorque { get; set; }

        public short Inertia { get; set; }
    }
}
