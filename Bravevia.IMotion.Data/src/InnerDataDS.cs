/*
 * Holds motor temperature and current angle as doubles, and single-circle data and sign state as
 * ints.
 */
namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 内部数据结构DS
    /// </summary>
    public class InnerDataDS
    {
        public double MotorTemperature { get; set; }

        public double CurrentAngle { get; set; }

        public int SingleCircleData { get; set; }

        public int SignState { get; set; }
    }
}
