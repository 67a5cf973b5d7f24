/*
 * Runs motor parameter self-learning as a motor function. Start passes the base checks and then
 * sends code 1, accepting Success or Executing. Monitor polls with code 2, mapping a failed call
 * to Detected. Stop sends code 0 and also runs the base stop.
 */
using System.Collections.Generic;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    public class MotorStudyFunc : MotorFunc
    {
        public override List<MotorFuncConfig.VerificationItem> OriginalItems
        {
            get { return motorTarget.Config.MotorStudyItems; }
        }
        public override MotorFuncType FuncType
        {
            get { return MotorFuncType.MotorStudy; }
        }

        public override string Name
        {
            get
            {
                return "电机参数自学习";
            }
        }

        public override MotorFuncPrepareStatus Start(byte axis)
        {
            // A status other than Success from the base checks is returned before the drive is
            // contacted.
            MotorFuncPrepareStatus status = base.Start(axis);
            if (status != MotorFuncPrepareStatus.Success)
            {
                return status;
            }

            MotorStudyResult result;
            bool res = this.Driver.Communicator.MotorParamStudy(axis, 1, out result);

            if (res)
            {
                // Any other reported status falls through to Failed, as does a failed call.
                switch (result.Status)
                {
                    case MotorFuncExecuteStatus.Success:
                    case MotorFuncExecuteStatus.Executing:
                        return MotorFuncPrepareStatus.Success;
                }
            }

            return MotorFuncPrepareStatus.Failed;
        }

        public override MotorFuncExecuteStatus Monitor(byte axis)
        {
            MotorStudyResult result;
            return this.Driver.Communicator.MotorParamStudy(axis, 2, out result) ? result.Status : MotorFuncExecuteStatus.Detected;
        }

        public override bool Stop(byte axis)
        {
            MotorStudyResult result;
            // The & evaluates both sides, so base.Stop runs even if the drive call fails.
            return this.Driver.Communicator.MotorParamStudy(axis, 0, out result) & base.Stop(axis);
        }
    }
}
