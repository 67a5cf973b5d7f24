/*
 * Exposes reading and writing of the gantry (dual-axis) configuration on a driver target. Each
 * method passes the execute mode to the driver's communicator and returns its success flag.
 */
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    [TargetDescription("GantryAxis", "gantryaxis")]
    public class GantryAxisTarget : Target
    {
        public GantryAxisTarget(Driver driver)
            : base(driver) { }

        /// <summary>
        /// 读取双轴配置
        /// </summary>
        public bool ReadGantryConfig(ExecuteMode mode, out GantryConfig result)
        {
            return Driver.Communicator.ReadGantryConfig(mode, out result);
        }

        /// <summary>
        /// 写入双轴配置
        /// </summary>
        public bool WriteGantryConfig(ExecuteMode mode, GantryConfig gantry)
        {
            // The communicator's write call takes the configuration before the mode, the reverse
            // of the read call.
            return Driver.Communicator.WriteGantryConfig(gantry, mode);
        }
    }
}
