/*
 * Speed ripple compensation operation, running the base steps over the compensation items of the
 * motor target's config.
 */
using System.Collections.Generic;
using Bravevia.IMotion.Config;

namespace Bravevia.IMotion.Servo
{
    public class SpeedCompensationFunc : MotorFunc
    {
        public override MotorFuncType FuncType => MotorFuncType.SpeedCompensation;

        public override string Name => "速度脉动补偿";

        public override List<MotorFuncConfig.VerificationItem> OriginalItems => motorTarget.Config.SpeedCompensationItems;
    }
}
