/*
 * Target named "MotorFunc" that serves the motor operations. It exposes their configuration and
 * reads the stored values of the configured parameters on refresh. It also passes encoder reset
 * and zeroing commands to the communicator for servo axes.
 */
using System.Collections.Generic;
using System.Linq;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    [TargetDescription("MotorFunc", "motorsetupwizard", "motoranalyze", "motorstudy", "instsincalib", "instclear", "instreset")]
    public class MotorFuncTarget : Target<MotorFuncConfig>
    {
        public MotorFuncTarget(Driver driver) : base(driver)
        {
        }

        public override void Refresh()
        {
            // Reads only for a real, open driver in Normal mode, so simulated and boot sessions
            // skip it.
            if ((Driver.DeviceType != DeviceType.Simu) && Driver.IsOpen && (Driver.Mode == DriverMode.Normal))
            {
                List<Parameter> parameters = AppService.ParameterTarget.FilterParameters(Config.ParameterIndexes);
                AppService.ParameterTarget.ReadEEPValues(parameters, ExecuteMode.Medium, true);
            }
        }
        public bool ResetEncoder(byte axis)
        {
            // An axis that is not a servo axis returns false without sending anything; the same
            // holds for zeroing below.
            return Driver.ServoAxes.Contains(axis) && Driver.Communicator.ResetEncoder(axis);
        }
        public bool ZeroingEncoder(byte axis)
        {
            return Driver.ServoAxes.Contains(axis) && Driver.Communicator.ZeroingEncoder(axis);
        }
    }
}
