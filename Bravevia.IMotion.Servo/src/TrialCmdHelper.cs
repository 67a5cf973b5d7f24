/*
 * Extension methods that classify a TrialCmd for the trial-run logic: its direction sign, whether
 * it is a jog, the driver status it implies, whether it keeps the servo enabled, and whether it
 * counts as moving or paused. Each method is a switch with a fallback for every unlisted command,
 * so a new TrialCmd member gets the fallback answer until it is added to a case.
 */
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 测试运转命令帮助类
    /// </summary>
    public static class TrialCmdHelper
    {
        /// <summary>
        /// 获取测试运转命令方向
        /// </summary>
        /// <param name="cmd">测试运转命令</param>
        /// <returns>返回方向</returns>
        public static int GetDirection(this TrialCmd cmd)
        {
            // Range, plain and keep forms share one sign, so StepNegativeKeep and JogNegativeRange
            // both give -1.
            switch (cmd)
            {
                case TrialCmd.JogPositiveRange:
                case TrialCmd.JogPositive:
                case TrialCmd.JogPositiveKeep:
                case TrialCmd.StepPositive:
                case TrialCmd.StepPositiveKeep:
                    return 1;
                case TrialCmd.JogNegativeRange:
                case TrialCmd.JogNegative:
                case TrialCmd.JogNegativeKeep:
                case TrialCmd.StepNegative:
                case TrialCmd.StepNegativeKeep:
                    return -1;
            }
            // ServoOn, ServoOff, Stop, Pause, Continue and any unlisted command give 0.
            return 0;
        }

        /// <summary>
        /// 获取测试运转命令是否是点动
        /// </summary>
        /// <param name="cmd">要获取的测试运转命令</param>
        /// <returns>是点动返回真，否则返回false</returns>
        public static bool IsJog(this TrialCmd cmd)
        {
            // Step commands, keep forms included, return false, which separates jogging from
            // stepping among the commands IsRunning treats as moving.
            switch (cmd)
            {
                case TrialCmd.JogPositiveRange:
                case TrialCmd.JogNegativeRange:
                case TrialCmd.JogPositive:
                case TrialCmd.JogNegative:
                case TrialCmd.JogPositiveKeep:
                case TrialCmd.JogNegativeKeep:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 获取指定命令的单轴测试运转状态
        /// </summary>
        /// <param name="cmd">测试运转命令</param>
        /// <returns>返回运转状态</returns>
        public static TrialDriverStatus GetTrialRunStatus(this TrialCmd cmd)
        {
            switch (cmd)
            {
                case TrialCmd.ServoOff:
                    return TrialDriverStatus.Normal;
                case TrialCmd.ServoOn:
                case TrialCmd.Stop:
                    return TrialDriverStatus.Idle;
                case TrialCmd.Pause:
                    return TrialDriverStatus.Pause;
            }
            // Every command not listed, including Continue and each jog or step variant, is
            // reported as Running.
            return TrialDriverStatus.Running;
        }

        /// <summary>
        /// 获取当前命令是否是使电机使能
        /// </summary>
        /// <param name="cmd">要检测的运转命令</param>
        /// <returns>若使能返回true，否则返回false</returns>
        public static bool IsServoOn(this TrialCmd cmd)
        {
            // Only ServoOff gives false; Stop, Pause and every motion command leave the servo
            // enabled. IsInternalServoOn in TrialRunTarget relies on this when it reads the last
            // accepted command of each axis.
            switch (cmd)
            {
                case TrialCmd.ServoOff:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// 判断指定的命令是不是属于运动状态
        /// </summary>
        /// <param name="cmd">要检测的命令</param>
        /// <returns>属于运动状态返回true，否则返回false</returns>
        public static bool IsRunning(this TrialCmd cmd)
        {
            // Covers every jog and step variant plus Continue; ServoOn, ServoOff, Stop and Pause
            // return false.
            switch (cmd)
            {
                case TrialCmd.JogPositiveRange:
                case TrialCmd.JogNegativeRange:
                case TrialCmd.JogPositive:
                case TrialCmd.JogNegative:
                case TrialCmd.JogPositiveKeep:
                case TrialCmd.JogNegativeKeep:
                case TrialCmd.StepPositive:
                case TrialCmd.StepNegative:
                case TrialCmd.StepPositiveKeep:
                case TrialCmd.StepNegativeKeep:
                case TrialCmd.Continue:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 判断指定的命令是不是属于暂停状态
        /// </summary>
        /// <param name="cmd">要检测的命令</param>
        /// <returns>属于暂停状态返回true，否则返回false</returns>
        public static bool IsPause(this TrialCmd cmd)
        {
            // Only Pause counts; Stop does not.
            switch (cmd)
            {
                case TrialCmd.Pause:
                    return true;
            }
            return false;
        }
    }
}
