/*
 * Manages the I/O pin configuration of every servo axis. For each axis, PrimaryInit builds the
 * selectable pin functions (logical infos), the physical pins, the Pin objects tied to their
 * configuration parameters, and the input and output function lists, each collection indexed by
 * axis number. SubmitPinInfos encodes each physical pin's chosen function and logic into its
 * parameter, writes and flushes it, then reads it back. RefreshPinInfos reads those parameters and
 * the port states. Driver_OnEEPValueRead, which SecondaryInit subscribes to the parameter target's
 * EEP read event, decodes read results into the physical pins, and ValidatePinInfos reports
 * functions assigned to more than one pin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;
using System.Text;

namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// IO引脚管理
    /// </summary>
    [TargetDescription("IOFunc", "pin")]
    public class PinTarget : Target<PinConfig>
    {
        /// <summary>
        /// 每个轴的引脚配置信息
        /// </summary>
        public ObservableCollection<PinPhysicalInfo[]> PhysicalInfos { get; } = new ObservableCollection<PinPhysicalInfo[]>();
        /// <summary>
        /// 每个轴的逻辑配置项
        /// </summary>
        public ObservableCollection<PinLogicalInfo[]> LogicalInfos { get; } = new ObservableCollection<PinLogicalInfo[]>();
        /// <summary>
        /// 每个轴输入引脚的监视
        /// </summary>
        public ObservableCollection<List<Function>> FunctionIn { get; } = new ObservableCollection<List<Function>>();
        /// <summary>
        /// 每个轴输出引脚的监视
        /// </summary>
        public ObservableCollection<List<Function>> FunctionOut { get; } = new ObservableCollection<List<Function>>();
        /// <summary>
        /// 每个轴的配置
        /// </summary>
        public ObservableCollection<List<Pin>> Pins { get; } = new ObservableCollection<List<Pin>>();

        public PinTarget(Driver driver) : base(driver) { }

        /// <summary>
        /// 初始化引脚信息
        /// </summary>
        public override void PrimaryInit()
        {
            for (int i = 0; i < Driver.ServoAxisNum; i++)
            {
                // A fresh set of logical infos is made for each axis, so selections and grouping
                // never share objects across axes.
                var logicalInfos = Config.SupportPinFuncs.Select(p =>
                    new PinLogicalInfo
                    {
                        Index = p.Index,
                        Direction = p.Direction,
                        Name = p.Name,
                        Token = p.Token,
                        Code = p.Code,
                        Logics = p.SupportedConnectLogics
                    }).ToArray();
                LogicalInfos.Add(logicalInfos);
                // Every physical pin starts with the code-0 function of its own direction, or null
                // when the configuration has none.
                PhysicalInfos.Add(Config.PinSettings.Select(p => new PinPhysicalInfo
                {
                    Index = p.Index,
                    Direction = p.Dir,
                    Name = p.Name,
                    Sign = p.Sign,
                    Assortment = p.Assortment,
                    No = p.No,
                    //默认为禁用
                    LogicalInfo = logicalInfos.FirstOrDefault((q) => q.Code == 0 && q.Direction == p.Dir)
                }).ToArray());
                // Copied into a local so the lambdas below capture this axis number rather than
                // the loop variable.
                var axis = (byte)i;
                // Each Pin is bound to the parameter addressed by the pin's Assortment and No.
                this.Pins.Add(PhysicalInfos[i].Select(p => new Pin { Axis = axis, Name = p.Name, Direction = p.Direction, Sign = p.Sign, Index = p.Index, Driver = Driver, AssociatedParameter = AppService.ParameterTarget.GetParameter(axis, p.Assortment, p.No) }).ToList());
                // Lists every function of one direction for monitoring, resolving each PinFunc
                // through GetFuncCode.
                Func<Direction, List<Function>> functions = dir => logicalInfos.Where(p => p.Direction == dir).Select(p => new Function { Axis = axis, Dir = dir, FuncCode = GetFuncCode(dir, p.Code), Index = p.Index }).ToList();
                this.FunctionIn.Add(functions(Direction.In));
                this.FunctionOut.Add(functions(Direction.Out));
            }
        }
        /// <summary>
        /// 监听eep值读取事件
        /// </summary>
        public override void SecondaryInit()
        {
            // From here on, each EEP read result the parameter target reports is offered to
            // Driver_OnEEPValueRead.
            AppService.ParameterTarget.OnEEPValueRead += Driver_OnEEPValueRead;
        }
        /// <summary>
        /// 刷新已知引脚信息
        /// </summary>
        public override void Refresh()
        {
            // Skipped for L_EC devices, for a closed driver and for any mode other than Normal.
            if (Driver.DeviceType != DeviceType.L_EC && Driver.IsOpen && Driver.Mode == DriverMode.Normal)
            {
                RefreshPinInfos(ExecuteMode.Low);
            }
        }

        #region 功能方法
        /// <summary>
        /// 匹配功能码
        /// </summary>
        public PinFunc GetFuncCode(Direction dir, int code) => Config.PinFuncs.FirstOrDefault(p => p.Code == code && p.Direction == dir);

        /// <summary>
        /// 输出引脚强制
        /// </summary>
        public bool PortOutputForced(byte axis, IEnumerable<int> ports, bool enable)
        {
            return Driver.Communicator.PortOutputForced(axis, enable, ports);
        }


        /// <summary>
        /// 刷新引脚信息
        /// </summary>
        public void RefreshPinInfos(ExecuteMode cycle)
        {
            // PhysicalInfos is indexed by axis number, so the axes in ServoAxes must lie within 0
            // to ServoAxisNum-1, as built in PrimaryInit.
            foreach (byte axis in Driver.ServoAxes)
            {
                //读取功能配置
                IEnumerable<ParameterInfo> infos = PhysicalInfos[axis].Select(info => new ParameterInfo
                {
                    Axis = axis,
                    Index = info.Assortment,
                    SubIndex = info.No,
                });
                // The values read are not consumed in this method; PhysicalInfos is updated in
                // Driver_OnEEPValueRead.
                Driver.Communicator.ReadParametersEEPValue(infos, cycle);//读取EEP值
                PortInfo inPort;
                Driver.Communicator.ReadInPort(axis, cycle, out inPort);//刷新输入引脚
                PortInfo outPort;
                Driver.Communicator.ReadOutPort(axis, cycle, out outPort);//刷新输出引脚
            }
        }
        /// <summary>
        /// 配置引脚
        /// </summary>
        public void SubmitPinInfos(ExecuteMode mode)
        {
            foreach (byte axis in Driver.ServoAxes)
            {
                //配置
                List<ParameterInfo> list = new List<ParameterInfo>();
                foreach (PinPhysicalInfo info in PhysicalInfos[axis])
                {
                    // The effective level occupies bits 6-7 of the byte, so level 1 gives 64.
                    var v1 = (byte)info.EffectiveLevel << 6;
                    int? v2 = info.LogicalInfo?.Code;
                    // | binds tighter than ??, so with no function chosen the lifted OR is null.
                    // The whole value then becomes 0, and the level is lost with it.
                    int value = v1 | v2 ?? default(int);
                    // These two steps copy the byte into bytes 1 and 2, giving all three modes the
                    // same setting: 0x45 becomes 0x4545, then 0x454545.
                    value = (value << 8) | value;
                    value = (value << 8) | value;
                    list.Add(new ParameterInfo
                    {
                        Axis = axis,
                        Index = (byte)info.Assortment,
                        SubIndex = (byte)info.No,
                        EEPValue = value,//目前不支持位置与速度组合的模式，三种模式都写同一个值
                    });
                }
                //写入EEP值
                Driver.Communicator.WriteParametersValue(list.ToArray(), mode);
                //保存到EEP
                Driver.Communicator.FlushParametersValueToEEP(axis, mode);
                //重新读取以刷新逻辑
                var infos = list.Select(info => new ParameterInfo
                {
                    Axis = axis,
                    Index = info.Index,
                    SubIndex = info.SubIndex,
                });
                Driver.Communicator.ReadParametersEEPValue(infos, mode);//读取EEP值

            }
        }
        /// <summary>
        /// 检验输入输出引脚数据的正确性（功能码重复性）
        /// </summary>
        public bool ValidatePinInfos(out string message)
        {
            StringBuilder sb = new StringBuilder();
            for (int axis = 0; axis < PhysicalInfos.Count; axis++)
            {
                // Grouping uses reference equality, since PinLogicalInfo does not override Equals,
                // so pins collide only when they point at the same entry of this axis. Null and
                // code 0, meaning no function, are excluded.
                var groups = PhysicalInfos[axis].GroupBy(p => p.LogicalInfo)
                    .Where(p => p.Key != null && p.Key.Code != 0 && p.Count() > 1);
                foreach (var group in groups)
                {
                    // For example, two input pins set to one function give one line naming the
                    // axis, the function token and both pin names.
                    sb.AppendLine($"{((byte)axis).GetAxisName()}逻辑配置重复：{group.Key.Token}（{string.Join(",", group.Select(p => p.Name))}）");
                }

            }
            message = sb.ToString();
            // True only when no duplicate was found, in which case message is empty.
            return sb.Length == 0;
        }

        #endregion
        /// <summary>
        /// 监听参数读取事件，更新引脚
        /// </summary>
        void Driver_OnEEPValueRead(object sender, ParameterEventArgs<ParameterInfo[]> e)
        {
            // Only normal parameter results with a successful status are applied; other results
            // leave the pins unchanged.
            if (e.Type == ParameterType.Normal)
            {
                foreach (var item in e.Data.Where(p => (CommunicationStatus)p.Status == CommunicationStatus.Success))
                {
                    // Results for parameters that are not pin settings of that axis find no match
                    // and are ignored.
                    var info = PhysicalInfos[item.Axis].FirstOrDefault(p => p.Assortment == item.Index && p.No == item.SubIndex);
                    if (info != null)
                    {
                        // Only the low byte, the position-mode setting, is decoded; SubmitPinInfos
                        // writes that same byte to all three modes.
                        var v = (int)EC_Utils.GetValue(EC_DataType.UNSIGNED32, item.EEPValue) & 0xff;
                        // For a stored 0x454545, v is 0x45 = 69, so the level is 69 >> 6 = 1 and
                        // the code below is 69 & 63 = 5.
                        info.EffectiveLevel = (ConnectLogic)(v >> 6);
                        // A code that matches no function of the pin's direction sets LogicalInfo
                        // to null.
                        info.LogicalInfo = LogicalInfos[item.Axis].FirstOrDefault(p => p.Direction == info.Direction && p.Code == (v & 0b111111));
                    }
                }
            }
        }
        /// <summary>
        /// 物理信息
        /// </summary>
        public class PinPhysicalInfo
        {
            /// <summary>
            /// 引脚索引
            /// </summary>
            public int Index { get; set; }
            /// <summary>
            /// 输入还是输出
            /// </summary>
            public Direction Direction { get; set; }
            /// <summary>
            /// 引脚名称
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// 容错机制（正负触发）
            /// </summary>
            public string Sign { get; set; }
            /// <summary>
            /// 分类号
            /// </summary>
            public int Assortment { get; set; }
            /// <summary>
            /// 号
            /// </summary>  
            public int No { get; set; }
            /// <summary>
            /// 是否启用
            /// </summary>
            public bool Enabled { get; set; }
            /// <summary>
            /// 应用的逻辑信息
            /// </summary>
            public PinLogicalInfo LogicalInfo { get; set; }
            /// <summary>
            /// 实际生效的逻辑
            /// </summary>
            public ConnectLogic EffectiveLevel { get; set; }
            /// <summary>
            /// 字符串
            /// </summary>
            public override string ToString() => LogicalInfo != null ? $"{LogicalInfo.Token}（{LogicalInfo.Name}）" : null;
        }

        /// <summary>
        /// 逻辑配置项
        /// </summary>
        public class PinLogicalInfo
        {
            /// <summary>
            /// 索引
            /// </summary>
            public int Index { get; set; }
            /// <summary>
            /// 输入或输出
            /// </summary>
            public Direction Direction { get; set; }
            /// <summary>
            /// 功能名称
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// 功能标识
            /// </summary>
            public string Token { get; set; }
            /// <summary>
            /// 功能代码
            /// </summary>
            public int Code { get; set; }
            /// <summary>
            /// 可选更改的逻辑
            /// </summary>
            public Dictionary<ConnectLogic, bool> Logics { get; set; }
            /// <summary>
            /// 是否可用
            /// </summary>
            public bool Enabled { get; set; }
        }
    }
}
