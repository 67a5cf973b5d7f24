/*
 * Runs sine/cosine encoder calibration as a motor function on the driver's communicator, with its
 * verification items taken from the motor target's config. Start and Monitor both send the same
 * code, 1, to the communicator, and Stop is inherited.
 */
using System.Collections.Generic;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 正余弦编码校准
    /// </summary>
    public class InstSincalibFunc : MotorFunc
    {
        public override List<MotorFuncConfig.VerificationItem> OriginalItems { get { return motorTarget.Config.InstSincalibItems; } }

        public override MotorFuncType FuncType { get { return MotorFuncType.InstSincalibFunc; } }

        public override string Name
        {
            get
            {
                return "正余弦编码器校准";
            }
        }
        public override MotorFuncPrepareStatus Start(byte axis)
        {
            InstSincalibResult result;
            // Does not run base.Start first, and succeeds whenever the communicator call returns
            // true, whatever the result status.
            return this.Driver.Communicator.InstSincalib(axis, 1, out result) ? MotorFuncPrepareStatus.Success : MotorFuncPrepareStatus.Failed;
        }
        public override MotorFuncExecuteStatus Monitor(byte axis)
        {
            InstSincalibResult result;

            // A failed call reports Detected, so a communication error is not read as Success or
            // Executing.
            return this.Driver.Communicator.InstSincalib(axis, 1, out result) ? result.Status : MotorFuncExecuteStatus.Detected;
        }
    }
}
