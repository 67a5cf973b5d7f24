/*
 * Drives the trial-run mode of the servo axes: it turns servos on and off, issues jog, step,
 * pause, continue and stop commands, and writes the trial-run position range as drive parameters.
 * Every servo or motion command goes through Operate, which sends it synchronously and records it
 * in CurTrialCmd only on success. IsInternalServoOn and SetPositionRange read that record instead
 * of querying the drive. PrimaryInit must run before these methods, since it creates CurTrialCmd
 * and the per-axis Parameters that SetParameter searches. The status words held in ServoStatus
 * decide ServoON, ServoEn and CanTurnOnServo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 测试运转功能目标类
    /// </summary>
    [TargetDescription("TrialRun", new[] { "trialrun" })]
    public class TrialRunTarget : Target<TrialRunConfig>
    {
        /// <summary>
        /// 默认最小脉冲
        /// </summary>
        public const int DefaultMinPulse = -1073741824 + 1;
        /// <summary>
        /// 默认最大脉冲
        /// </summary>
        public const int DefaultMaxPulse = 1073741824 - 1;

        // Holds one TrialRunParameter2 per servo axis per configured item, with the SetZone items
        // before the Motion items for each axis; for example, two axes with 3 SetZone and 5 Motion
        // items give 16 entries.
        public TrialRunParameter2[] Parameters { get; private set; }

        // Last command the drive accepted for each servo axis, keyed by axis number. It is only a
        // local record: PrimaryInit and Refresh reset it to ServoOff without contacting the drive.
        public Dictionary<byte, TrialCmd> CurTrialCmd { get; private set; }
        /// <summary>
        /// 获取或设置当前各个轴的伺服状态
        /// </summary>
        public ServoStatus[] ServoStatus { get; internal set; }

        /// <summary>
        /// 获取是否处于伺服输入状态
        /// </summary>
        public bool[] ServoON => ServoStatus.Select(p => p != null && (((p.Status >> 7) & 1) == 1) && (((p.Status >> 1) & 1) == 1)).ToArray();

        /// <summary>
        /// 获取是否处于伺服使能状态
        /// </summary>
        public bool[] ServoEn => ServoStatus.Select(p => p != null && ((p.Status & 1) == 1)).ToArray();

        /// <summary>
        /// 获取或设置测试是否在运动
        /// </summary>
        public bool[] IsMoving { get; set; }

        /// <summary>
        /// 获取或设置测试运转正向的位置值
        /// </summary>
        public int[] TrialPositionUpper { get; set; }

        /// <summary>
        /// 获取或设置测试运转负向的位置值
        /// </summary>
        public int[] TrialPositionLower { get; set; }

        /// <summary>
        /// 获取或设置测试运转的位置值
        /// </summary>
        public int[] TrialPosition { get; set; }

        /// <summary>
        /// 初始化测试目标类实例
        /// </summary>
        /// <param name="driver">当前的驱动器</param>
        public TrialRunTarget(Driver driver) : base(driver)
        {
            var model = Driver.DriveModel;
            var axisNum = model.ServoAxisNum;
            // Every per-axis array is sized by the model's ServoAxisNum and indexed by axis
            // number, so axis numbers must lie between 0 and ServoAxisNum - 1.
            ServoStatus = Enumerable.Range(0, axisNum).Select(p => new ServoStatus()).ToArray();
            IsMoving = new bool[axisNum];
            TrialPositionLower = new int[axisNum];
            TrialPosition = new int[axisNum];
            TrialPositionUpper = new int[axisNum];
        }

        /// <summary>
        /// 伺服驱动器的主初始化，注意函数内不能进行收发数据操作
        /// </summary>
        public override void PrimaryInit()
        {
            // Both structures are built from configuration alone, which keeps PrimaryInit free of
            // any data transfer.
            CurTrialCmd = Driver.ServoAxes.ToDictionary(axis => axis, axis => TrialCmd.ServoOff);
            // Each parameter is bound to its axis and to this driver, so SetParameter can write it
            // directly.
            Parameters = Driver.ServoAxes
                .SelectMany(axis => Config.SetZoneConfigs.Concat(Config.MotionConfigs)
                .Select(p => new TrialRunParameter2(p) { Axis = axis, Driver = Driver }))
                .ToArray();
        }

        /// <summary>
        /// 刷新伺服驱动器
        /// </summary>
        public override void Refresh()
        {
            // Only the cached commands are reset here; Parameters and the position arrays keep
            // their values.
            CurTrialCmd = Driver.ServoAxes.ToDictionary(axis => axis, axis => TrialCmd.ServoOff);
        }

        /// <summary>
        /// 指定轴的伺服是否可以被打开
        /// </summary>
        /// <param name="axis">指定的站号轴</param>
        /// <returns>是则返回true，否则返回false</returns>
        public bool CanTurnOnServo(byte axis)
        {
            // ServoEn reads bit 0 of each status word, so a Status of 0x82 allows turning the
            // servo on while 0x83 does not. A missing status also returns false.
            return ServoStatus != null && ServoStatus[axis] != null && !ServoEn[axis];
        }

        /// <summary>
        /// 判断任一轴是否处于内部使能或是外部使能
        /// </summary>
        /// <returns>使能返回true，否则返回false</returns>
        public bool AnyServoOn()
        {
            // The checks run from cheapest to costliest. The external and internal checks use
            // cached state only, while the simulated-input check makes a synchronous ReadEEPValues
            // call, so that read happens only when both earlier checks find nothing.
            var axes = Driver.ServoAxes.ToArray();
            if (IsExternalServoOn()) return true;
            if (IsInternalServoOn(axes)) return true;
            if (IsSimuServoOn(axes)) return true;
            return false;
        }

        /// <summary>
        /// 读取是否有伺服到伺服外部使能
        /// </summary>
        /// <returns>有则返回true，否则返回false</returns>
        public bool IsExternalServoOn()
        {
            return ServoStatus.Any(p => p != null && p.IsExternalServoOn);
        }

        /// <summary>
        /// 判断指定轴数是否有内部使能
        /// </summary>
        /// <param name="axes">指定的轴</param>
        /// <returns>有则返回true，否则返回false</returns>
        public bool IsInternalServoOn(params byte[] axes)
        {
            // A null or empty list means every servo axis; TurnOnServo and TurnOffServo use the
            // same fallback.
            axes = axes != null && axes.Length > 0 ? axes : Driver.ServoAxes.ToArray();
            // Any axis whose last accepted command is not ServoOff counts as enabled. An axis
            // missing from CurTrialCmd throws KeyNotFoundException.
            return axes.Any(axis => CurTrialCmd[axis].IsServoOn());
        }

        /// <summary>
        /// 判断指定轴数是否有模拟信号使能
        /// </summary>
        /// <param name="axes">指定的轴</param>
        /// <returns>有则返回true，否则返回false</returns>
        public bool IsSimuServoOn(params byte[] axes)
        {
            axes = axes != null && axes.Length > 0 ? axes : Driver.ServoAxes.ToArray();
            var index = Config.SimuConfig.assortment;
            var subIndex = Config.SimuConfig.no;
            // Selects the effective parameters of the requested axes at the configured
            // simulated-input index and sub-index. When none match, the method returns false
            // without contacting the drive.
            var parameters = AppService.ParameterTarget.EffectiveParameters
                .Where(p => Array.IndexOf(axes, p.Axis) >= 0 && p.PrIndex == index && p.PrSubIndex == subIndex)
                .ToArray();
            if (parameters.Length == 0) return false;
            AppService.ParameterTarget.ReadEEPValues(parameters, ExecuteMode.Sync, false);
            // A value that does not parse as an int counts as off; any nonzero value on any listed
            // axis counts as enabled.
            return parameters.Any(p => int.TryParse(p.EEPValue.ToString(), out var value) && value != 0);
        }

        /// <summary>
        /// 开启或关闭测试运转
        /// </summary>
        /// <param name="enabled">标志开启或关闭，true为开启，false为关闭</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool EnableTrialRun(bool enabled)
        {
            return Driver.Communicator.EnableTrialRun(enabled, ExecuteMode.Sync);
        }
        /// <summary>
        /// 读取当前测试运转的状态
        /// </summary>
        /// <param name="axis">指定的轴号</param>
        /// <param name="mode">执行模式</param>
        /// <param name="result">返回的状态结构数据</param>
        public void ReadTrialRunState(byte axis, ExecuteMode mode, out TrialRunState result)
        {
            Driver.Communicator.ReadTrialRunState(axis, mode, out result);
        }

        /// <summary>
        /// 读取伺服的状态
        /// </summary>
        /// <param name="axis">伺服轴号</param>
        /// <param name="mode">执行模式</param>
        /// <param name="result">返回的伺服状态</param>
        /// <returns>成功返回true，否则返回false</returns>
        public bool ReadServoStatus(byte axis, ExecuteMode mode, out ServoStatus result)
        {
            return Driver.Communicator.ReadServoStatus(axis, mode, out result);
        }

        /// <summary>
        /// 使能指定的轴伺服
        /// </summary>
        /// <param name="axes">指定的轴</param>
        /// <returns>成功返回true，否则返回false</returns>
        public bool TurnOnServo(params byte[] axes)
        {
            axes = axes != null && axes.Length > 0 ? axes : Driver.ServoAxes.ToArray();
            // All stops at the first axis whose command fails, so later axes are not sent ServoOn
            // and the result is false.
            return axes.All(axis => Operate(axis, TrialCmd.ServoOn));
        }

        /// <summary>
        /// 关闭指定轴的伺服
        /// </summary>
        /// <param name="axes">指定的轴</param>
        /// <returns>成功返回true，否则返回false</returns>
        public bool TurnOffServo(params byte[] axes)
        {
            axes = axes != null && axes.Length > 0 ? axes : Driver.ServoAxes.ToArray();
            return axes.All(axis => Operate(axis, TrialCmd.ServoOff));
        }

        /// <summary>
        /// 开始或停止指定轴的正向或负向的测试运转
        /// </summary>
        /// <param name="axis">轴轴号</param>
        /// <param name="direction">运转方向，true为正向，false为负向</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool JogTrialRunRange(byte axis, bool direction)
        {
            return Operate(axis, direction ? TrialCmd.JogPositiveRange : TrialCmd.JogNegativeRange);
        }

        /// <summary>
        /// 开始或停止指定轴的正向或负向的测试运转
        /// </summary>
        /// <param name="axis">轴轴号</param>
        /// <param name="direction">运转方向，true为正向，false为负向</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool JogTrialRun(byte axis, bool direction)
        {
            return Operate(axis, direction ? TrialCmd.JogPositive : TrialCmd.JogNegative);
        }

        /// <summary>
        /// 按脉冲数步进测试运转
        /// </summary>
        /// <param name="axis">轴轴号</param>
        /// <param name="direction">运转方向，true为正向，false为负向</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool StepTrialRun(byte axis, bool direction)
        {
            return Operate(axis, direction ? TrialCmd.StepPositive : TrialCmd.StepNegative);
        }

        /// <summary>
        /// 按指定脉冲数持续步进测试运转
        /// </summary>
        /// <param name="axis">轴轴号</param>
        /// <param name="direction">运转方向，true为正向，false为负向</param>
        /// <returns>成功则返回true，否则返回false</returns>
        public bool StepKeepTrialRun(byte axis, bool direction)
        {
            return Operate(axis, direction ? TrialCmd.StepPositiveKeep : TrialCmd.StepNegativeKeep);
        }

        /// <summary>
        /// 暂停测试运转（当DS402接口时，可暂停点动和步进状态）
        /// </summary>
        /// <param name="axis">轴号</param>
        public bool PauseTrialRun(byte axis)
        {
            return Operate(axis, TrialCmd.Pause);
        }

        /// <summary>
        /// 继续测试运转（暂停后继续测试运转）
        /// </summary>
        /// <param name="axis">轴号</param>
        public bool ContinueTrialRun(byte axis)
        {
            return Operate(axis, TrialCmd.Continue);
        }

        /// <summary>
        /// 停止测试运转
        /// </summary>
        /// <param name="axis">轴号</param>
        public bool StopTrialRun(byte axis)
        {
            return Operate(axis, TrialCmd.Stop);
        }

        /// <summary>
        /// 设置测试运转指令
        /// </summary>
        /// <param name="axis">轴号</param>
        /// <param name="trialCmd">测试运转指令</param>
        public bool Operate(byte axis, TrialCmd trialCmd)
        {
            // CurTrialCmd changes only after the drive accepts the command, so a failed send
            // leaves the previous command recorded.
            if (!Driver.Communicator.TrialRunning(axis, trialCmd, ExecuteMode.Sync)) return false;
            CurTrialCmd[axis] = trialCmd;
            return true;
        }

        /// <summary>
        /// 设置测试运转位置范围
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public bool SetPositionRange(byte axis, int min, int max)
        {
            // The && stops after a failed minimum write, so the maximum is then not written.
            return SetParameter(axis, TrialRunUse.Motion, TrialParam.PositionMin, min) &&
                SetParameter(axis, TrialRunUse.Motion, TrialParam.PositionMax, max);
        }

        /// <summary>
        /// 设置测试运转位置范围及测试运转位置
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        public bool SetPositionRange(byte axis)
        {
            // While the axis is internally enabled, the stored lower and upper positions are
            // written. Otherwise the servo is turned off and the range is set to the defaults of
            // plus or minus 1073741823 pulses.
            return IsInternalServoOn(axis)
                ? SetPositionRange(axis, TrialPositionLower[axis], TrialPositionUpper[axis])
                : ResetPositionRange(axis);
        }

        /// <summary>
        /// 重置测试运转位置范围
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        public bool ResetPositionRange(byte axis)
        {
            // TurnOffServo runs first; if it fails, the default range is not written.
            return TurnOffServo(axis) && SetPositionRange(axis, DefaultMinPulse, DefaultMaxPulse);
        }

        /// <summary>
        /// 设置指定的参数值
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="trialRunUse"></param>
        /// <param name="trialParam"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetParameter(byte axis, TrialRunUse trialRunUse, TrialParam trialParam, int value)
        {
            // Resolves the (use, parameter) pair to an index pair through the configuration, then
            // looks for the matching entry of this axis in Parameters. False means the pair is
            // unknown or the axis has no such entry, and in both cases nothing is written.
            if (!Config.GetParameterIndex(trialRunUse, trialParam, out var index, out var subIndex)) return false;
            var parameter = Parameters.FirstOrDefault(p => p.Axis == axis && p.PrIndex == index && p.PrSubIndex == subIndex);
            if (parameter == null) return false;
            parameter.WriteSync(value);
            return true;
        }
    }
}
