/*
 * Motor parameter identification, giving only its items, type and name; start, monitor and stop
 * come from MotorFunc.
 */
using System.Collections.Generic;

namespace Bravevia.IMotion.Servo
{
    public class MotorAnalyzeFunc : MotorFunc
    {
        public override List<MotorFuncConfig.VerificationItem> OriginalItems { get { return motorTarget.Config.MotorAnalyzeItems; } }

        public override MotorFuncType FuncType { get { return MotorFuncType.MotorAnalyze; } }

        public override string Name { get { return "电机参数辨识"; } }
    }
}
