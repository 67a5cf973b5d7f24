/*
 * GainTarget keeps the per-axis gain-tuning state of a servo driver: notch filter settings,
 * rigidity estimation values, related parameters and friction compensation parameters, all built
 * from GainConfig in PrimaryInit and SecondaryInit. Reads go through
 * AppService.ParameterTarget.ReadEEPValues or the driver's Communicator, and the EEP read event is
 * subscribed so that estimation SettingValues follow values read back. StartRubCompensate monitors
 * actual speed and q-axis current, starts the drive's friction routine, polls until data is ready,
 * and computes results into the axis's friction parameters' EEPValue. SendRubParameters then
 * writes those values to the drive. PrimaryInit must run before Refresh or RefreshBuildInParams,
 * and waveDatas exists only after StartRubCompensate has begun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Data;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Servo
{
	/// <summary>
    /// 增益调整模型
    /// </summary>
    [TargetDescription("Gain", "gain")]
    public class GainTarget : Target<GainConfig>
    {
        /// <summary>
        /// 启动调试频率数组
        /// </summary>
        public int[] GainVibFrequencys { get; }

        /// <summary>
        /// 摩擦补偿参数数组
        /// </summary>
        public List<short>[] RubCompensateParams { get; }

        /// <summary>
        /// 刚性参数集
        /// </summary>
        public List<GainEstimateParameter> EstimateParameters { get; } = new List<GainEstimateParameter>();
        /// <summary>
        /// 摩擦补偿参数集
        /// </summary>
        public List<Parameter> RubCompensateParameters { get; } = new List<Parameter>();
        /// <summary>
        /// 相关参数配置集
        /// </summary>
        public List<Parameter> RelatedParameters { get; } = new List<Parameter>();
        /// <summary>
        /// 陷波滤波器参数配置集合
        /// </summary> 
        public List<WaveFilterSetting> WaveFilterSettings { get; } = new List<WaveFilterSetting>();

        /// <summary>
        /// Keyed by axis number, with one entry added per servo axis in PrimaryInit; Dictionary.Add
        /// throws on a repeated key, so a second PrimaryInit call would fail here.
        /// </summary>
        public Dictionary<byte, GainInnerParams> GainInnerParams { get; } = new Dictionary<byte, GainInnerParams>();

        /// <summary>
        /// Null until StartRubCompensate runs, and replaced on each run; HaveEnoughData, CalcValue
        /// and the wave handler all read it.
        /// </summary>
        Dictionary<WaveFuncEnum, WaveDataRecord> waveDatas; // 当前诊断正在监听的波形及其记录蓄积

        public bool RubCompensateWaveDataOperateResult { get; set; } // 启动调试的波形数据监视过程是否已经完成，全局状态量

        /// <summary>
        /// 刚性调整专用的参数，全局变量
        /// </summary>
        public Dictionary<long, int> GainEstimateParams { get; }

        public GainTarget(Driver driver)
            : base(driver)
        {
            // Both arrays get a fixed length of ServoAxisNum at construction and are never resized
            // in this class.
            var cfg = this.Driver.DriveModel; int axisCount = cfg.ServoAxisNum;
            GainVibFrequencys = new int[axisCount];
            // Select builds a separate list for each slot, so the slots never share one list
            // instance.
            RubCompensateParams = Enumerable.Range(0, axisCount).Select(p => new List<short>()).ToArray();
        }

        public override void PrimaryInit()
        {
            //配置自适应滤波器
            foreach (var axis in this.Driver.ServoAxes)
            {
                GainInnerParams.Add(axis, new GainInnerParams() { Axis = axis });

                // The grouping sits inside the axis loop, so each axis gets one WaveFilterSetting
                // per distinct FilterName; for example, 2 axes and 3 filter names yield 6
                // settings.
                var settings = this.Config.WaveFilterConfigs.GroupBy(p => p.FilterName);
                foreach (var setting in settings)
                {
                    // LoadCharacter is matched case-insensitively through ToLower; a group lacking
                    // one of the three kinds passes null for it to the WaveFilterSetting
                    // constructor.
                    var freqConfig = setting.FirstOrDefault(p => p.LoadCharacter.ToLower() == "freq");
                    var widthConfig = setting.FirstOrDefault(p => p.LoadCharacter.ToLower() == "width");
                    var depthConfig = setting.FirstOrDefault(p => p.LoadCharacter.ToLower() == "depth");

                    WaveFilterSettings.Add(new WaveFilterSetting(freqConfig, widthConfig, depthConfig) { AxisNo = axis, Number = setting.Key.LS() });
                }
            }
            //读取启动调试陷波器频率参数及调节频率
            EstimateParameters.AddRange(this.Config.GainEstimateParams);
        }

        /// <summary>
        /// 第二次运行，时序不确定
        /// </summary>
        public override void SecondaryInit()
        {
            // FilterParameters turns the configured entries into the live parameter objects that
            // the later reads and writes act on.
            RelatedParameters.AddRange(AppService.ParameterTarget.FilterParameters(this.Config.RelatedParams));
            RubCompensateParameters.AddRange(AppService.ParameterTarget.FilterParameters(this.Config.RubCompensateParams));

            // From here on, every EEP read reported by ParameterTarget is joined against
            // EstimateParameters in Driver_OnEEPValueRead.
            AppService.ParameterTarget.OnEEPValueRead += Driver_OnEEPValueRead;
        }

        public override void Refresh()
        {
            // Periodic refresh is skipped for IEmgControl devices, for a closed driver, and
            // outside Normal mode.
            if (this.Driver.DeviceType == DeviceType.IEmgControl ||
                !this.Driver.IsOpen ||
                this.Driver.Mode != DriverMode.Normal) return;

            // The inner parameters of every axis are flattened into one batch so that a single
            // low-priority read covers them all.
            var parameters = GainInnerParams.Values.SelectMany(p => p.AllPrs).ToArray();
            AppService.ParameterTarget.ReadEEPValues(parameters, ExecuteMode.Low, false);
        }

        /// <summary>
        /// 填充各个频率调整参数
        /// </summary>
        /// <param name="axis"></param>
        public bool WriteEstimationParams(byte axis)
        {
            // Each matching estimation parameter writes its SettingValue to the live parameter;
            // the first one missing returns false, and any writes already made stay in place.
            foreach (var param in EstimateParameters.Where(p => p.Axis == axis))
            {
                var prm = AppService.ParameterTarget.GetParameter(axis, param.Index, param.SubIndex);
                if (prm == null) return false;
                prm.Write(param.SettingValue, false);
            }
            return true;
        }

        /// <summary>
        /// 根据刚性设定值获取刚性对应的速度响应参数
        /// </summary>
        /// <param name="rigidity"></param>
        /// <returns></returns>
        public string GetSpeedRate(int rigidity)
        {
            var gain = this.Config.GainFrequencyParams.Find(d => d.Rigidity == rigidity);
            // SpeedGain1 is scaled by 0.1 and shown to one decimal, so 235 becomes "23.5  [Hz]"; a
            // rigidity with no config entry gives an empty string.
            return gain == null ? string.Empty : (gain.SpeedGain1 * 0.1).ToString("0.0") + "  [Hz]";
        }

        /// <summary>
        /// 读取起停调试参数
        /// </summary>
        /// <param name="cycle"></param>
        public bool RefreshEstimationParameters(byte axis, ExecuteMode cycle)
        {
            var prs = EstimateParameters.FindAll(p => p.Axis == axis);
            bool aRet = AppService.ParameterTarget.ReadEEPValues(AppService.ParameterTarget.FilterParameters(
                prs.Select(p => (p.Axis, p.Index, p.SubIndex))
            ), cycle, false);

            // ToArray forces a Communicator read for every parameter before All is checked, so one
            // failure does not skip the remaining reads.
            bool[] bRets = prs.Select(p => this.Driver.Communicator.ReadGainEstimateParameter(p, cycle, out int _)).ToArray();

            return aRet && bRets.All(p => p);
        }

        /// <summary>
        /// 读取陷波滤波器设定参数
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="cycle"></param>
        public void ReadWaveFilterSettingParams(byte axis, ExecuteMode cycle)
        {
            var filters = WaveFilterSettings.FindAll(p => p.AxisNo == axis);
            // The frequency, width and depth parameters of all filters on the axis are read in a
            // single batch, and Notify is called on each filter only after that read returns.
            var pickParams = filters.SelectMany(p => new Parameter[] { p.FrequencyParam, p.WidthParam, p.DepthParam }).ToList();

            AppService.ParameterTarget.ReadEEPValues(pickParams, cycle, false);
            filters.ForEach(p => p.Notify());
        }

        /// <summary>
        /// 读取振动频率对应三档刚性
        /// </summary>
        /// <param name="cycle"></param>
        public bool ReadVibFrequency(byte axis, ExecuteMode cycle, out int result)
        {
            return Driver.Communicator.ReadGainVibFrequency(axis, cycle, out result);
        }

        /// <summary>
        /// 接收相关参数
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="cycle"></param>
        public bool ReceiveRelatedParams(byte axis, ExecuteMode cycle)
        {
            var prs = RelatedParameters.FindAll(p => p.Axis == axis);
            return AppService.ParameterTarget.ReadEEPValues(prs, cycle, false);
        }

        /// <summary>
        /// 读取摩擦补偿参数
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="cycle"></param>
        public bool ReadRubCompensateParams(byte axis, ExecuteMode cycle)
        {
            var prs = RubCompensateParameters.FindAll(p => p.Axis == axis);

            return AppService.ParameterTarget.ReadEEPValues(prs, cycle, false);
        }

        /// <summary>
        /// 发送设定陷波滤波器参数并读取
        /// </summary>
        /// <param name="axis"></param>
        public bool SendAndReceiveFilterSetting(byte axis)
        {
            // Each filter's three parameters are written and then read back one by one; the method
            // returns true whatever those calls do.
            var items = WaveFilterSettings.FindAll(p => p.AxisNo == axis);
            foreach (var item in items)
            {
                item.FrequencyParam.Write(null);
                item.WidthParam.Write(null);
                item.DepthParam.Write(null);

                //读取以保证参数保存成功
                item.FrequencyParam.ReadEEPValue();
                item.DepthParam.ReadEEPValue();
                item.WidthParam.ReadEEPValue();
            }
            return true;
        }

        /// <summary>
        /// Name must be exactly "Frequency", "Depth" or "Width" (case-sensitive); any other name
        /// returns false with min and max set to 0, while a known name always reports the
        /// parameter's own range.
        /// </summary>
        public bool WaveFilterParamCanEdit(string name, WaveFilterSetting model, int val, out long min, out long max)
        {
            bool result = false;
            Parameter param;
            switch (name)
            {
                case "Frequency":
                    param = model.FrequencyParam;
                    result = ParameterUtil.CanSetValue(param, val);
                    min = param.Min; max = param.Max;
                    break;
                case "Depth":
                    param = model.DepthParam;
                    result = ParameterUtil.CanSetValue(param, val);
                    min = param.Min; max = param.Max;
                    break;
                case "Width":
                    param = model.WidthParam;
                    result = ParameterUtil.CanSetValue(param, val);
                    min = param.Min; max = param.Max;
                    break;
                default:
                    min = 0;
                    max = 0;
                    break;
            }
            return result;
        }

        /// <summary>
        /// 刷新启动调试内部控制参数
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="cycle"></param>
        public void RefreshBuildInParams(byte axis, ExecuteMode cycle)
        {
            // The indexer throws KeyNotFoundException for an axis that has no GainInnerParams
            // entry.
            AppService.ParameterTarget.ReadEEPValues(GainInnerParams[axis].AllPrs, cycle, false);
        }

        /// <summary>
        /// 开始进行摩擦补偿调整
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="accuracy">0或者1刚度</param>
        /// <returns></returns>
        public async Task<(bool, string)> StartRubCompensate(byte axis, int accuracy)
        {
            var configs = AppService.WaveTarget.Config.WaveConfigItems;

            // Both wave channels must be configured for this axis before any monitoring starts.
            var actualSpeedItem = configs.FirstOrDefault(p => p.Axis == axis && p.Func == WaveFuncEnum.ActualSpeed);
            var qCurrentFeedbackItem = configs.FirstOrDefault(p => p.Axis == axis && p.Func == WaveFuncEnum.QCurrentFeedback);
            if (actualSpeedItem == null) return (false, "实际速度采集项配置错误！");
            if (qCurrentFeedbackItem == null) return (false, "q轴电流反馈采集项配置错误！");

            // Samples needed per channel: 1680 when accuracy is 0, otherwise 2400.
            int maxCount = accuracy == 0 ? 1680 : 2400;
            waveDatas = new Dictionary<WaveFuncEnum, WaveDataRecord>()
            {
                [WaveFuncEnum.ActualSpeed] = new WaveDataRecord(actualSpeedItem, maxCount),
                [WaveFuncEnum.QCurrentFeedback] = new WaveDataRecord(qCurrentFeedbackItem, maxCount),
            };
            WaveAddress[] items = new WaveAddress[] { actualSpeedItem.PickWaveItem.WaveAddress, qCurrentFeedbackItem.PickWaveItem.WaveAddress };
            byte mode = 16; /*数据释放模式*/
            // Any running monitor is ended first so that only the two friction channels are
            // captured.
            AppService.WaveTarget.EndMonitor(); //监听全过程都要避免常驻监听

            // Removing the handler before adding it keeps repeated runs from attaching it twice.
            AppService.WaveTarget.OnWaveDataReading -= Driver_OnWaveDataReading;
            AppService.WaveTarget.OnWaveDataReading += Driver_OnWaveDataReading;
            // On failure, the monitor's own message is returned as the reason.
            if (!AppService.WaveTarget.BeginMonitor(mode, items, null, 512 * 1000, out string message)) return (false, message);

            //启动摩擦补偿
            if (!this.Driver.Communicator.RubCompensateOperate(axis, (byte)(accuracy == 0 ? 2 : 3), ExecuteMode.Sync)) return (false, "摩擦补偿开启失败");

            // Two polling stages run in sequence, each up to 5000 ms at 500 ms intervals: first
            // until the drive reports wave data ready (argument 0), then until enough samples have
            // accumulated; only then is CalcValue run.
            bool result = false;
            Func<bool> action = () => this.Driver.Communicator.RubCompensateWaveData(axis, 0, ExecuteMode.Sync);
            if (!await LoopMethod(action, 5000, 500)) message = "摩擦补偿数据采集错误！";
            else
            {
                action = () => HaveEnoughData();
                if (!await LoopMethod(action, 5000, 500)) message = "波形数据采集失败！";
                else result = CalcValue(axis, accuracy, out message); //立即
            }

            //释放引用防止驱动器将数据发走的时候报错
            AppService.WaveTarget.OnWaveDataReading -= Driver_OnWaveDataReading;

            // After the handler is detached and monitoring ends, argument 1 tells the drive that
            // reading is finished.
            AppService.WaveTarget.EndMonitor();
            this.Driver.Communicator.RubCompensateWaveData(axis, 1, ExecuteMode.Sync); /*读取完毕发送释放指令*/

            return (result, message);
        }

        /// <summary>
        /// 处理循环异步读取并回调的方法
        /// </summary>
        /// <param name="func"></param>
        /// <param name="timeout"></param>
        /// <param name="timespan"></param>
        /// <returns></returns>
        private async Task<bool> LoopMethod(Func<bool> func, int timeout, int timespan)
        {
            // The deadline uses the wall clock; func is tried before each delay, so 5000 ms with a
            // 500 ms interval gives about ten attempts before returning false.
            DateTime dueTime = DateTime.Now.AddMilliseconds(timeout);
            while (DateTime.Now < dueTime)
            {
                if (func()) return true;
                await Task.Delay(timespan);
            }
            return false;
        }

        /// <summary>
        /// Each delivered wave item is drained from its ring buffer and appended to the record
        /// whose monitor item matches it.
        /// </summary>
        private void Driver_OnWaveDataReading(WaveItem[] waveItems)
        {
            foreach (var waveItem in waveItems)
            {
                if (AppService.WaveTarget.WaveData.TryGetValue(waveItem, out var ringBuffer))
                    if (ringBuffer.ReadAll(out List<double> buffer))
                    {
                        var record = waveDatas.Values.FirstOrDefault(p => p.Item.PickWaveItem == waveItem);
                        record.Item.ReceiveData(buffer);
                    }
            }
        }

        /// <summary>
        /// 主动停止摩擦补偿
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="accuracy"></param>
        public bool StopRubCompensate(byte axis, int accuracy)
        {
            // Stop uses command 0 or 1, while start uses 2 or 3 for the same accuracy values.
            int cmd = accuracy == 0 ? 0 : 1;
            return this.Driver.Communicator.RubCompensateOperate(axis, (byte)cmd, ExecuteMode.Sync);
        }

        /// <summary>
        /// 读取摩擦补偿目标计算参数
        /// </summary>
        private GainRubCompensateInfo ReadRubCalcParameters(byte axis)
        {
            // Returns null when the axis is not a servo axis or the Communicator read fails.
            if (this.Driver.ServoAxes.Contains(axis) && this.Driver.Communicator.RubCompensateParam(axis, ExecuteMode.Sync, out var item))
                return item; return null;
        }

        private bool HaveEnoughData()
        {
            if (waveDatas.Count > 0)
            {
                // The index is the latest first-nonzero position across channels, and each buffer
                // must hold more than index plus MaxCount samples; for example, first nonzero
                // samples at 40 and 55 with MaxCount 1680 need more than 1735 samples in every
                // buffer.
                int index = waveDatas.Values.Max(p => p.Item.Buffer.FindIndex(q => q != 0));
                return waveDatas.Values.All(p => index + p.MaxCount < p.Item.Buffer.Count);
            }
            return false;
        }

        private bool CalcValue(byte axis, int accuracy, out string message)
        {
            Dictionary<WaveFuncEnum, List<double>> dic = new Dictionary<WaveFuncEnum, List<double>>();

            foreach (var item in waveDatas)
            {
                //乘以采集间隔
                var rate = item.Value.Item.PickRate;
                // Each channel drops its own leading zeros, keeps MaxCount samples and multiplies
                // them by PickRate; a channel with no nonzero sample or too few samples fails the
                // whole calculation.
                int index = item.Value.Item.Buffer.FindIndex(p => p != 0);
                var buffer = item.Value.Item.Buffer.Skip(index).Take(item.Value.MaxCount).Select(p => p * (double)rate).ToList();

                if (index < 0 || buffer.Count < item.Value.MaxCount)
                {
                    message = $"{item.Key.GetDescription()}波形数据读取失败或数据无效！";
                    return false;
                }
                dic[item.Key] = buffer;
            }

            var calctor = new RubCompensateCalctor(accuracy);
            var param = ReadRubCalcParameters(axis);
            if (param == null) { message = "摩擦补偿参数读取失败！"; return false; }

            // The axis constants and both traces are set on the calculator before any Fric_
            // calculation runs, with q-axis current passed first and speed second.
            calctor.SetAxisPara(param.Resistance, param.RatedCurrent, param.RatedTorque, param.Inertia);
            calctor.SetWaveData(dic[WaveFuncEnum.QCurrentFeedback], dic[WaveFuncEnum.ActualSpeed]);

            calctor.Fric_SpdDlyCal();
            var result = calctor.Fric_CofCal();
            double vis = result.VisFricGain;
            double cou = result.CoulFricPer;
            double inertiaRatio = calctor.Fric_InertiaRatioCal();
            double torqueAdd = calctor.Fric_TorqAddValCal();

            // At least five friction parameters must exist for the axis in config order (inertia
            // ratio, torque add, Coulomb, negative Coulomb, viscous); results are truncated by the
            // int cast, so a Coulomb value of 12.7 stores 12 and -12.
            var target = RubCompensateParameters.FindAll(p => p.Axis == axis);
            target[0].EEPValue = (int)inertiaRatio;
            target[1].EEPValue = (int)torqueAdd;
            target[2].EEPValue = (int)cou;
            target[3].EEPValue = (int)(-cou);
            target[4].EEPValue = (int)vis;

            // The message shows the raw doubles from before truncation.
            message = $"计算结果：{vis}  {cou} {inertiaRatio} {torqueAdd}";
            return true;
        }

        /// <summary>
        /// 强制写入读取后发送过来的参数
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="msg"></param>
        public bool SendRubParameters(byte axis, out string msg)
        {
            // Each computed EEPValue is range-checked against the live parameter before it is
            // written; the first value out of range stops the loop, and values already written
            // stay on the drive.
            var prms = RubCompensateParameters.FindAll(p => p.Axis == axis);
            foreach (var prm in prms)
            {
                var prm2 = AppService.ParameterTarget.GetParameter(axis, prm.Index, prm.SubIndex);
                if (!ParameterUtil.CanSetValue(prm2, prm.EEPValue))
                {
                    msg = "发送失败，参数值超出范围。请确认工况后重新学习。"; return false;
                }
                prm2.Write(prm.EEPValue);
            }
            msg = "发送成功";
            return true;
        }

        private void Driver_OnEEPValueRead(object sender, ParameterEventArgs<ParameterInfo[]> e)
        {
            // Only entries with Status 0 are matched to EstimateParameters on (Axis, Index,
            // SubIndex), and each EEPValue is converted as INTEGER32 into SettingValue.
            var result = e.Data.Where(p => p.Status == 0)
                .Join(EstimateParameters, p => (p.Axis, p.Index, p.SubIndex), p => (p.Axis, p.Index, p.SubIndex), (p, q) => (p, q))
                .ToArray();

            foreach (var item in result)
            {
                var src = item.p;
                var target = item.q;
                target.SettingValue = (int)EC_Utils.GetValue(EC_DataType.INTEGER32, src.EEPValue);
            }
        }

        /// <summary>
        /// Pairs a wave monitor item, which collects the samples, with the number of samples the
        /// calculation needs from it.
        /// </summary>
        private class WaveDataRecord
        {
            /// <summary>
            /// 监听数据项目
            /// </summary>
            public WaveMonitorItem Item { get; private set; }
            /// <summary>
            /// 该波形需要获取波形数据的数目
            /// </summary>
            public int MaxCount { get; private set; }

            public WaveDataRecord(WaveConfigItem item, int maxCount)
            {
                Item = new WaveMonitorItem(item);
                MaxCount = maxCount;
            }
        }
    }
}
