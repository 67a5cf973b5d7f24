/*
 * Base for motor operations that check and set driver parameters in steps before, during and after
 * a run. At construction it takes the parameter and motor targets from AppService and groups the
 * subclass's configured items by MotorFuncStep and by servo axis. Prepare and Start compare each
 * item's RAM value with its expected values, may write a value, and report whether a reboot is
 * needed. Monitor checks the stored values of the monitor items. Stop resets and rereads the stop
 * items. Subclasses supply OriginalItems, Name and FuncType, and may add driver commands around
 * these steps.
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
    /// 表示电机相关验证
    /// </summary>
    public abstract class MotorFunc
    {
        /// <summary>
        /// 返回当前验证的类型
        /// </summary>
        public virtual MotorFuncType FuncType => MotorFuncType.None;
        /// <summary>
        /// 返回当前验证的名称
        /// </summary>
        public virtual string Name => "电机操作";
        /// <summary>
        /// 获取相关的驱动器
        /// </summary>
        public Driver Driver => motorTarget.Driver;
        /// <summary>
        /// 获取原始的验证项
        /// </summary>
        public virtual List<MotorFuncConfig.VerificationItem> OriginalItems { get; }
        /// <summary>
        /// 获取具体验证项目
        /// </summary>
        public Dictionary<MotorFuncStep, Dictionary<byte, List<FuncParamItem>>> TotalItems { get; }
        /// <summary>
        /// 参数配置
        /// </summary>
        public readonly ParameterTarget paramTarget = AppService.ParameterTarget;
        /// <summary>
        /// Both targets are field initializers, so they are fetched, and created if needed, before
        /// the constructor body runs.
        /// </summary>
        public readonly MotorFuncTarget motorTarget = AppService.MotorTarget;
        public MotorFunc()
        {
            // Construction needs a driver with working parameter and motor targets; without them
            // it throws.
            if (paramTarget == null)
            {
                throw new ArgumentNullException(nameof(paramTarget));
            }
            if (motorTarget == null)
            {
                throw new ArgumentNullException(nameof(motorTarget));
            }
            // OriginalItems is virtual, and subclasses read it from motorTarget.Config, which is
            // already set at this point.
            if (OriginalItems == null)
            {
                throw new ArgumentNullException(nameof(OriginalItems));
            }
            var steps = Enum.GetValues(typeof(MotorFuncStep)).OfType<MotorFuncStep>().ToArray();
            // TotalItems gets one entry for every step and every servo axis, built once here. An
            // empty list means the step has no items for that axis.
            TotalItems = steps.ToDictionary(step => step, step => Driver.ServoAxes.ToDictionary(axis => axis, axis => BuildItems(axis, step)));
        }
        /// <summary>
        /// 准备该项操作，此过程会对参数进行校验与赋值
        /// </summary>
        public virtual MotorFuncPrepareStatus Prepare(byte axis) => ValidateParams(axis, TotalItems[MotorFuncStep.Prepare][axis]);
        /// <summary>
        /// 启动，此过程为启动开始
        /// </summary>
        public virtual MotorFuncPrepareStatus Start(byte axis) => ValidateParams(axis, TotalItems[MotorFuncStep.Prepare][axis].Concat(TotalItems[MotorFuncStep.Start][axis]));
        /// <summary>
        /// 监控执行状态
        /// </summary>
        public virtual MotorFuncExecuteStatus Monitor(byte axis)
        {
            (Parameter Parameter, long[] Expect)[] parameters = TotalItems[MotorFuncStep.Monitor][axis].Select(p => (p.Parameter(), p.Expect)).ToArray();
            // Stored values of the monitor parameters are read synchronously before they are
            // checked.
            AppService.ParameterTarget.ReadEEPValues(parameters.Select(p => p.Parameter), ExecuteMode.Sync, false);
            foreach (var item in parameters)
            {
                var (parameter, expect) = item;
                // A parameter whose stored value could not be read fails the whole check.
                if (parameter.EEPValue == null)
                {
                    return MotorFuncExecuteStatus.Failed;
                }
                // Returns ParamDirty when an item lists expected values and the value matches none
                // of them. Items without Expect only need to be readable.
                if (expect != null && expect.Length > 0 && expect.All(p => p != parameter.GetLongValue()))
                {
                    return MotorFuncExecuteStatus.ParamDirty;
                }
            }
            return MotorFuncExecuteStatus.Success;
        }
        private MotorFuncPrepareStatus ValidateParams(byte axis, IEnumerable<FuncParamItem> items)
        {
            try
            {
                // Records whether any written or checked parameter takes effect only after a
                // reboot.
                bool reboot = false;
                foreach (FuncParamItem item in items)
                {
                    Parameter parameter = item.Parameter();
                    // The RAM value of each parameter is read fresh; a failed read fails
                    // validation.
                    if (parameter.ReadRam() == null)
                    {
                        return MotorFuncPrepareStatus.Failed;
                    }
                    long value = Convert.ToInt64(parameter.RAMValue);
                    if (item.Expect != null && item.Expect.Length > 0)
                    {
                        if (item.Expect.Any(p => p == value))
                        {
                            continue;
                        }
                        // With several allowed values and none present there is no single value to
                        // write, so the check fails. For example, Expect [3,4] with RAM 1 returns
                        // Failed.
                        if (item.Expect.Length > 1)
                        {
                            return MotorFuncPrepareStatus.Failed;
                        }
                        // A single expected value outside Min..Max is not written, so it fails.
                        if (item.Expect[0] >= parameter.Min && item.Expect[0] <= parameter.Max)
                        {
                            // Example: Expect [3], RAM 1 and range 0..5 writes 3 synchronously and
                            // continues.
                            parameter.WriteSync(item.Expect[0]);
                            reboot |= parameter.IsRebootEffect();
                            continue;
                        }
                        return MotorFuncPrepareStatus.Failed;
                    }
                    // Items without Expect are left alone. A reboot-effect parameter still asks
                    // for a reboot when its RAM value differs from its stored value, or when the
                    // stored value does not parse as a whole number.
                    reboot |= parameter.IsRebootEffect() && (!long.TryParse(parameter.EEPValue.ToString(), out long eepValue) || value != eepValue);
                }
                if (reboot)
                {
                    // When a reboot is needed, the axis parameters are flushed to storage before
                    // Reboot is returned.
                    paramTarget.FlushToEEP(axis, ExecuteMode.Sync);
                    return MotorFuncPrepareStatus.Reboot;
                }
                return MotorFuncPrepareStatus.Success;
            }
            catch (Exception)
            {
                // Any exception, such as a failed write, is reported as Failed.
                return MotorFuncPrepareStatus.Failed;
            }
        }
        /// <summary>
        /// 停止执行
        /// </summary>
        public virtual bool Stop(byte axis)
        {
            (Parameter Parameter, long[] Expect)[] parameters = TotalItems[MotorFuncStep.Stop][axis].Select(p => (p.Parameter(), p.Expect)).ToArray();
            // For stop items with exactly one expected value, EEPValue is set to that value. RAM
            // and stored values are then reread at low priority, and the method returns true in
            // every case.
            foreach (var (Parameter, Expect) in parameters.Where(p => p.Expect != null && p.Expect.Length == 1))
            {
                Parameter.EEPValue = Expect[0];
            }
            paramTarget.ReadRAMValues(parameters.Select(p => p.Parameter), ExecuteMode.Low);
            paramTarget.ReadEEPValues(parameters.Select(p => p.Parameter), ExecuteMode.Low, true);
            return (true);
        }


        private List<FuncParamItem> BuildItems(byte axis, MotorFuncStep step)
        {
            // Only items whose Step equals the step's integer value are kept.
            return OriginalItems.Where(p => p.Step == (int)step).Select(p =>
            {
                // The parameter is looked up through AppService's current ParameterTarget each
                // time the delegate runs.
                Func<int, int, Parameter> parameter = (index, subIndex) => AppService.ParameterTarget.GetParameter(axis, index, subIndex);
                return new FuncParamItem
                {
                    Axis = axis,
                    Order = p.Index,
                    Expect = p.Expect,
                    Default = p.Default,
                    Display = p.Display,
                    Parameter = () => parameter(p.Assortment, p.No),
                    VisibleAssertions = p.VisibleExpression.Parse(parameter),
                    EnabledAssertions = p.EnabledExpression.Parse(parameter)
                };
            }).ToList();
        }

        /// <summary>
        /// 验证参数项
        /// </summary>
        public class FuncParamItem
        {
            public byte Axis { get; internal set; }
            public int Order { get; internal set; }
            public long[] Expect { get; internal set; }
            public long? Default { get; internal set; }
            public int Display { get; internal set; }
            public IAssertion[] VisibleAssertions { get; internal set; }
            public IAssertion[] EnabledAssertions { get; internal set; }
            public Func<Parameter> Parameter { get; internal set; }

            /// <summary>
            /// Collects the distinct parameters behind the visibility and enabled assertions.
            /// </summary>
            public Parameter[] RelatedParameters() => VisibleAssertions.Concat(EnabledAssertions).OfType<Assertion<Parameter>>().Select(p => p.Parameter()).Distinct().ToArray();
            public bool Visible() => AssertionHelper.Validate(VisibleAssertions);
            public bool Enabled() => AssertionHelper.Validate(EnabledAssertions);
        }
    }
}
