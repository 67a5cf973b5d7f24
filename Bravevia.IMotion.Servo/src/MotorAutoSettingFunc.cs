/*
 * Runs automatic motor phase-order/CS setting as a motor function. Start first passes the base
 * checks, then sends code 1 and widens CostTime from the drive's reported time. Monitor polls with
 * code 2 and Stop sends code 0. These calls share only CostTime.
 */
using System;
using System.Collections.Generic;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    public class MotorAutoSettingFunc : MotorFunc
    {
        public override List<MotorFuncConfig.VerificationItem> OriginalItems
        {
            get { return motorTarget.Config.AutoSettingItems; }
        }
        public override MotorFuncType FuncType
        {
            get { return MotorFuncType.MotorAutoSetting; }
        }

        public override string Name
        {
            get
            {
                return "电机相序/CS自动设置";
            }
        }

        public int CostTime { get; private set; } = 35;

        public override MotorFuncPrepareStatus Start(byte axis)
        {
            // The base checks must pass before any request goes to the drive; their status is
            // returned unchanged.
            MotorFuncPrepareStatus status = base.Start(axis);
            if (status != MotorFuncPrepareStatus.Success)
            {
                return status;
            }

            MotorAutoSettingResult result;
            bool res = this.Driver.Communicator.MotorAutoSetting(axis, 1, out result);
            if (res)
            {
                switch (result.Status)
                {
                    case MotorFuncExecuteStatus.Success:
                    case MotorFuncExecuteStatus.Executing:
                        // CostTime never falls below 35 and keeps the largest time seen. A report
                        // of 20 leaves 35, and a report of 50 raises it to 50, which later starts
                        // keep.
                        CostTime = Math.Max(CostTime, result.CostTime);
                        return MotorFuncPrepareStatus.Success;
                }
            }

            // A failed call or any status other than Success or Executing makes the start fail.
            return MotorFuncPrepareStatus.Failed;
        }

        public override MotorFuncExecuteStatus Monitor(byte axis)
        {
            MotorAutoSettingResult result;
            return this.Driver.Communicator.MotorAutoSetting(axis, 2, out result) ? result.Status : MotorFuncExecuteStatus.Detected;
        }

        public override bool Stop(byte axis)
        {
            MotorAutoSettingResult result;
            // The non-short-circuit & runs base.Stop even when the drive call fails. The result is
            // true only if both calls succeed.
            return this.Driver.Communicator.MotorAutoSetting(axis, 0, out result) & base.Stop(axis);
        }
    }
}
