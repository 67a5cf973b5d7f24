/*
 * Drives waveform capture on a servo driver through its Communicator and collects the samples that
 * come back. Starting a capture validates the addresses, stops any running capture, writes an
 * optional trigger and starts sampling. A looping read then delivers batches to InitWaveData,
 * which appends them to a 4096-sample ring buffer per wave item and raises events. EndMonitor
 * revokes the read, stops the device and clears the buffers. Per-axis base values are read at init
 * and passed to the config on Refresh, and equality comparers for triggers sit beside gain-related
 * data classes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;
using System.Diagnostics;
using Bravevia.IMotion.Config;


namespace Bravevia.IMotion.Servo
{
    /// <summary>
    /// 工况波形采集目标（速度响应波形数据采集、速度响应工况数据采集）
    /// </summary>
    [TargetDescription("WaveMonitor", new[] { "wave", "speedcompensation" })]
    public class WaveMonitorTarget : Target<WaveConfig>
    {
        // Raised after each batch with the wave items that batch contained, even an empty batch;
        // handlers can then read WaveData for those items.
        public event Action<WaveItem[]> OnWaveDataReading;
        // Raised after OnWaveDataReading, and only for a batch marked complete.
        public event Action OnWaveDataReadingComplete;
        /// <summary>
        /// 暂时用来保存波形的基础值
        /// </summary>
        public BaseValue[] BaseValue { get; internal set; }

        /// <summary>
        /// 波形数据缓存
        /// </summary>
        public Dictionary<WaveItem, RingBuffer<Double>> WaveData { get; }

        /// <summary>
        /// 构造一个波形监视目标
        /// </summary>
        /// <param name="driver"></param>
        public WaveMonitorTarget(Driver driver) : base(driver)
        {
            var driveModel = this.Driver.DriveModel;
            // One slot per servo axis, indexed by axis number; Refresh walks it to hand each
            // axis's base value to the config.
            BaseValue = new BaseValue[driveModel.ServoAxisNum];
            this.WaveData = new Dictionary<WaveItem, RingBuffer<Double>>();
        }

        public override void PrimaryInit()
        {
            // Base values are requested only from a present, open device in normal mode; otherwise
            // BaseValue keeps what it already holds.
            if (this.Driver.DeviceType != DeviceType.None && this.Driver.IsOpen && this.Driver.Mode == DriverMode.Normal)
            {
                for (int i = 0; i < this.Driver.DriveModel.ServoAxisNum; i++)
                {
                    BaseValue bv;
                    // The read stops at the first axis that fails. The upload handler stores each
                    // value read in BaseValue.
                    if (!this.Driver.Communicator.ReadBaseValue((byte)i, ExecuteMode.Sync, out bv))
                        break;
                }
            }
        }

        /// <summary>
        /// 更新刷新基础值
        /// </summary>
        public override void Refresh()
        {
            // Same device condition as PrimaryInit; with no device at all the capture is ended,
            // which also empties WaveData.
            if (this.Driver.DeviceType != DeviceType.None && this.Driver.IsOpen && this.Driver.Mode == DriverMode.Normal)
            {
                for (int i = 0; i < BaseValue.Length; i++)
                    this.Config.InitBaseValue((byte)i, BaseValue[i]);
            }
            else if (this.Driver.DeviceType == DeviceType.None)
            {
                EndMonitor();
            }
        }
        /// <summary>
        /// 启动波形采集
        /// </summary>
        public Boolean BeginMonitor(Byte period, WaveAddress[] addresses, WaveTrigger trigger, Int32 count, out String message)
        {
            // Wraps each address in a single signed wave item covering its full width, so an
            // address with DataBit 16 becomes one item at Position 0 with Length 16.
            var items = addresses.Select(p => (p, new[] { new WaveItem { Address = p.Address, DataBits = p.DataBit, Position = 0, Length = p.DataBit, Signed = true } })).ToArray();
            return BeginMonitor(period, items, trigger, count, out message);
        }

        public Boolean BeginMonitor(Byte period, (WaveAddress address, WaveItem[] items)[] items, WaveTrigger trigger, Int32 count, out String message)
        {
            // Several items may share an address; the addresses reduced by Distinct are what gets
            // validated and sent to the device, while the full item list goes to the read loop.
            var address = items.Select(p => p.address).Distinct().ToArray();
            if (!this.ValidateMonitorItems(address, out message))
                return false;
            String msg;
            // Stops any earlier capture first so the trigger and start commands are not sent while
            // it is still active; if stopping fails, nothing further is sent.
            if (!this.EndMonitor())
            {
                message = msg = "停止波形数据采集失败";
                LogHelper.Error(msg, LogLevel.Fatal);
                return false;
            }
            // A null trigger skips the trigger write entirely.
            if (trigger != null)
            {
                if (!this.Driver.Communicator.WriteWaveTrigger(trigger))
                {
                    message = msg = "设置触发条件失败";
                    LogHelper.Error(msg, LogLevel.Fatal);
                    return false;
                }
            }
            if (!this.Driver.Communicator.WaveOperate(1, period, address))
            {
                message = msg = "启动波形数据采集失败";
                LogHelper.Error(msg, LogLevel.Fatal);
                return false;
            }
            // The looping read starts only after the device accepted the start command, and its
            // result is not checked, so a true return means only that the commands before it
            // succeeded.
            this.Driver.Communicator.ReadWaveData(ExecuteMode.Loop, items, count);
            return true;
        }

        public Boolean EndMonitor()
        {
            try
            {
                // The looping read is revoked first, then two device commands are sent; because of
                // &&, the second is skipped when the first fails and false is returned.
                this.Driver.Communicator.ReadWaveData(ExecuteMode.Revoke, null, 512000);
                return this.Driver.Communicator.WaveOperate(0, 255, null) && this.Driver.Communicator.WaveOperate(2, 255, null);
            }
            finally
            {
                // Runs even when a command fails or throws, so samples of the old capture never
                // outlive a stop.
                this.WaveData.Clear();
            }
        }

        // Checks run in order and the first failure sets message: null or empty, then repeated
        // Address values, then total width. For example 32+16 bits pass, while 32+32+16 = 80 bits
        // are rejected. On success message is an empty string.
        public Boolean ValidateMonitorItems(WaveAddress[] items, out String message)
        {
            message = String.Empty;
            if (items == null || items.Length == 0)
            {
                message = "未选择波形项";
                return false;
            }
            if (items.Select(p => p.Address).Distinct().Count() != items.Count())
            {
                message = "所选波形项地址重复";
                return false;
            }
            if (items.Sum(p => p.DataBit) > 64)
            {
                message = "所选波形项总数据位数超过64";
                return false;
            }
            return true;
        }

        public void InitWaveData(Dictionary<WaveItem, List<Int64>> data, Boolean isComplete)
        {
            foreach (var item in data)
            {
                RingBuffer<Double> dest;
                if (!this.WaveData.TryGetValue(item.Key, out dest))
                {
                    // A 4096-sample buffer is created the first time an item appears and reused by
                    // later batches until EndMonitor clears WaveData.
                    this.WaveData[item.Key] = new RingBuffer<Double>(4096);
                }
                dest = this.WaveData[item.Key];
                // Each raw Int64 sample is converted to Double as it is written.
                item.Value.ForEach(val => dest.Write(val));
            }
            OnWaveDataReading?.Invoke(data.Keys.ToArray());
            if (isComplete)
            {
                OnWaveDataReadingComplete?.Invoke();
            }
        }
    }

    /// <summary>
    /// Treats a null trigger and one with Condition 0 as the same "no trigger" value. Two such
    /// values are equal, but a no-trigger against a real trigger is not: null against Condition 0
    /// is equal, while Condition 0 against Condition 1 is not. Otherwise Position, Single and
    /// Condition must match before the trigger items are compared.
    /// </summary>
    public class WaveTriggerEqualityComparer : IEqualityComparer<WaveTrigger>
    {
        public Boolean Equals(WaveTrigger x, WaveTrigger y)
        {
            if ((x == null || x.Condition == 0) && (y == null || y.Condition == 0))
            {
                return true;
            }
            if ((x == null || x.Condition == 0) && (y != null && y.Condition != 0))
            {
                return false;
            }
            if (x != null && x.Condition != 0 && y == null)
            {
                return false;
            }
            // At this point x and y are both non-null with nonzero Condition, since every other
            // combination has already returned.
            if (!(x.Position == y.Position && x.Single == y.Single))
            {
                return false;
            }
            if (x.Condition != y.Condition)
            {
                return false;
            }
            // Condition 1 compares only TriggerA and condition 2 only TriggerB. Condition 3 needs
            // both to match, and so does condition 4. Any other condition
            // value is never equal.
            switch (x.Condition)
            {
                case 1:
                    return new WaveTriggerItemEqualityComparer().Equals(x.TriggerA, y.TriggerA);
                case 2:
                    return new WaveTriggerItemEqualityComparer().Equals(x.TriggerB, y.TriggerB);
                case 3:
                case 4:
                    return new WaveTriggerItemEqualityComparer().Equals(x.TriggerA, y.TriggerA) && new WaveTriggerItemEqualityComparer().Equals(x.TriggerB, y.TriggerB);
                default: return false;
            }
        }
        /// <summary>
        /// A constant hash stays consistent with Equals, which counts null and Condition 0 alike
        /// and ignores the trigger item that Conditions 1 and 2 skip; hashed collections then
        /// decide every match through Equals.
        /// </summary>
        public Int32 GetHashCode(WaveTrigger obj)
        {
            return 1;
        }
    }

    /// <summary>
    /// Two nulls are equal and a single null is unequal; otherwise address, data bits, filter,
    /// level and slope must all match.
    /// </summary>
    public class WaveTriggerItemEqualityComparer : IEqualityComparer<WaveTriggerItem>
    {
        public Boolean Equals(WaveTriggerItem x, WaveTriggerItem y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null ^ y == null)
            {
                return false;
            }
            return x.Address == y.Address && x.DataBits == y.DataBits && x.Filter == y.Filter && x.Level == y.Level && x.Slope == y.Slope;
        }
        public Int32 GetHashCode(WaveTriggerItem obj)
        {
            // Returning one value for every item means hashed collections tell items apart only
            // through Equals.
            return 1;
        }
    }

    /// <summary>
    /// 接口滤波器设定
    /// </summary>
    public class WaveFilterSettingConfig
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 接口滤波Name
        /// </summary>
        public string FilterName { get; set; }
        /// <summary>
        /// 接口滤波种类
        /// </summary>
        public int Assortment { get; set; }
        /// <summary>
        /// 接口滤波编号
        /// </summary>
        public int No { get; set; }
        /// <summary>
        /// 接口滤波品名
        /// </summary>
        public string LoadCharacter { get; set; }
    }

    public class GainFrequencyParam
    {
        public int Rigidity;
        public int PositionGain1;
        public int SpeedGain1;
        public int SpeedIntegralTime;
        public int TorqueFilter1;

        public int PositionGain2;
        public int SpeedGain2;
        public int SpeedIntegralTime2;
        public int TorqueFilter2;

        /// <summary>
        /// Uses func on SpeedGain1 when one is given; otherwise the value is scaled by 0.1 and
        /// shown with one decimal in the current culture, followed by two spaces and [Hz], so 250
        /// becomes "25.0  [Hz]".
        /// </summary>
        public String GetSpeedRate(Func<int, String> func = null)
        {
            if (func != null)
            {
                return func.Invoke(SpeedGain1);
            }
            return (SpeedGain1 * 0.1).ToString("0.0") + "  [Hz]";
        }
    }

    public class GainInnerParams
    {
        public Byte Axis { get; set; }

        /// <summary>
        /// Each Pr property looks up the parameter for the current Axis on every read, so changing
        /// Axis switches all of them; AllPrs builds a new list in this fixed order each time it is
        /// read.
        /// </summary>
        public Parameter PrAdjustMode => AppService.ParameterTarget.GetParameter(Axis, 0, 2);
        public Parameter PrRigidity => AppService.ParameterTarget.GetParameter(Axis, 0, 3);
        public Parameter PrInertia => AppService.ParameterTarget.GetParameter(Axis, 0, 4);

        public Parameter PrFilterMode => AppService.ParameterTarget.GetParameter(Axis, 2, 0);

        public Parameter PrEstimateSpeed => AppService.ParameterTarget.GetParameter(Axis, 6, 31);
        public Parameter PrGainCustom => AppService.ParameterTarget.GetParameter(Axis, 6, 32);

        public List<Parameter> AllPrs => new List<Parameter>
        {
            PrAdjustMode,
            PrRigidity,
            PrInertia,
            PrFilterMode,
            PrEstimateSpeed,
            PrGainCustom
        };
    }

    /// <summary>
    /// Every setter returns early when the value is unchanged, so change notifications fire only on
    /// real changes, and strings are compared ordinally.
    /// </summary>
    public class GainEstimateParameter : Parameter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String loadCharacter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 settingValue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Single pushFlag;

        public String LoadCharacter
        {
            get => this.loadCharacter;
            set
            {
                if (String.Equals(loadCharacter, value, StringComparison.Ordinal)) return;
                loadCharacter = value;
                this.RaisePropertyChanged(nameof(LoadCharacter));
            }
        }

        public Int32 SettingValue
        {
            get => this.settingValue;
            set
            {
                if (settingValue == value) return;
                settingValue = value;
                this.RaisePropertyChanged(nameof(SettingValue));
            }
        }
        public Single PushFlag
        {
            get => this.pushFlag;
            set
            {
                if (pushFlag == value) return;
                pushFlag = value;
                this.RaisePropertyChanged(nameof(PushFlag));
            }
        }

        /// <summary>
        /// Starts as "0" rather than null, so reads before any estimate is set return "0".
        /// </summary>
        private String estimateValue = "0";
        public String EstimateValue
        {
            get => this.estimateValue;
            set
            {
                if (String.Equals(estimateValue, value, StringComparison.Ordinal)) return;
                estimateValue = value;
                this.RaisePropertyChanged(nameof(EstimateValue));
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean isExternal = true;
        public override Boolean IsExternal
        {
            get => this.isExternal;
            set
            {
                if (this.isExternal == value) return;
                isExternal = value;
                this.RaisePropertyChanged(nameof(IsExternal));
            }
        }
    }
}
