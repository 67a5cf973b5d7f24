/*
 * Magnetic pole position estimation. It validates the configured parameters through the base
 * steps, then drives the estimation through MotorPolarPos calls: Start passes 1, Monitor passes 2
 * and reads the status, and Stop passes 0.
 */
using System.Collections.Generic;
using System.Threading;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    public class MotorPolarPosFunc : MotorFunc
    {
        public override List<MotorFuncConfig.VerificationItem> OriginalItems => motorTarget.Config.PolarPosItems;

        public override MotorFuncType FuncType => MotorFuncType.MotorPolarPos;

        public override string Name => "磁极位置推定";

        public override MotorFuncPrepareStatus Start(byte axis)
        {
            MotorFuncPrepareStatus result = base.Start(axis);
            if (result != MotorFuncPrepareStatus.Success)
            {
                return result;
            }
            // A successful start command is reported as Success.
            return Driver.Communicator.MotorPolarPos(axis, 1, out _) ? MotorFuncPrepareStatus.Success : MotorFuncPrepareStatus.Failed;
        }
        public override MotorFuncExecuteStatus Monitor(byte axis)
        {
            // Each poll blocks the calling thread for one second before the status is queried.
            Thread.Sleep(1000);
            return Driver.Communicator.MotorPolarPos(axis, 2, out MotorPolarPosResult result) ? result.Status : MotorFuncExecuteStatus.Failed;
        }
        public override bool Stop(byte axis)
        {
            // The non-short-circuit & makes base.Stop run even when the stop command fails.
            return Driver.Communicator.MotorPolarPos(axis, 0, out _) & base.Stop(axis);
        }
    }
}
