/*
 * Motor setup wizard operation, running the base steps over the wizard items of the motor target's
 * config.
 */
using System.Collections.Generic;
using Bravevia.IMotion.Config;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 电机操作向导
    /// </summary>
    public class MotorSetupWizardFunc : MotorFunc
    {
        public override MotorFuncType FuncType => MotorFuncType.MotorSetupWizard;

        public override string Name => "电机设置向导";

        public override List<MotorFuncConfig.VerificationItem> OriginalItems => motorTarget.Config.SetupWizardItems;
    }
}
