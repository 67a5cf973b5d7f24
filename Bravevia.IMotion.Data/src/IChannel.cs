using System;
using System.Collections.Generic;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// Contract for one drive link: every command returns false when the exchange fails, and out
    /// values are then not meaningful to the caller.
    /// </summary>
    public interface IChannel
    {
        /// <summary>
        /// Read this before issuing commands, since every command below goes over the same link.
        /// </summary>
        ChannelStatus Status { get; }

        #region 固件更新

        /// <summary>
        /// 功能码：读取框架软件版本
        /// </summary>
        /// <param name="softwareVersion"></param>
        /// <param name="bootVersion"></param>
        /// <returns></returns>
        bool ReadSoftwareVersion(out DriverVersion softwareVersion, out BootVersion bootVersion);

        /// <summary>
        /// 发送固件升级协议帧
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        bool SendFirmwareFrame(byte type, byte[] data, int length, out int errorCode);

        /// <summary>
        /// 更新固件程序
        /// </summary>
        /// <param name="firmware"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        bool UpgradeFirmware(Firmware firmware, Action<UpgradeProgress> action = null, object sender = null);

        /// <summary>
        /// 功能码：重启固件
        /// </summary>
        /// <param name="isBootMode"></param>
        /// <param name="waitTime"></param>
        /// <returns></returns>
        bool ResetSoftware(bool isBootMode, int waitTime = 5000);

        #endregion

        /// <summary>
        /// 功能码：读取轴地址
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadAxisAddress(byte axis, out AxisAddress result);

        /// <summary>
        /// 功能码：读取驱动器型号
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadDriverModel(out DriverModel result);

        /// <summary>
        /// 功能码：读取配装电机型号
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadMotorModel(byte axis, out MotorModel result);

        /// <summary>
        /// 功能码：读取寄存器信息
        /// </summary>
        /// <param name="driverModel"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadRegisterInfo(string driverModel, out RegisterInfo result);

        /// <summary>
        /// 功能码：读取龙门轴配置
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadGantryAxisConfig(out GantryConfig result);

        /// <summary>
        /// 功能码：读取基础值信息
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadBaseValue(byte axis, out BaseValue result);

        /// <summary>
        /// 功能码：设置波特率
        /// </summary>
        /// <param name="baudRate"></param>
        /// <returns></returns>
        bool SetBaudRate(int baudRate);

        /// <summary>
        /// 功能码：读取轴名
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        bool ReadAxisName(byte axis, out string name);

        /// <summary>
        /// 功能码：写入轴名
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        bool WriteAxisName(byte axis, string name);

        /// <summary>
        /// 功能码：设置告警屏蔽
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        bool WriteAlarmMasks(byte axis, byte[] data);

        /// <summary>
        /// 功能码：设置告警屏蔽
        /// </summary>
        /// <param name="maskCodes"></param>
        /// <returns></returns>
        bool WriteAlarmMask(byte axis, params int[] maskCodes);

        /// <summary>
        /// 功能码：读取告警屏蔽
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadAlarmMasks(byte axis, out int[] result);

        /// <summary>
        /// 功能码：写入电机序列号
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="motorSn"></param>
        /// <returns></returns>
        bool WriteMotorSerialNo(byte axis, MotorSn motorSn);

        /// <summary>
        /// 功能码：写入驱动器序列号
        /// </summary>
        /// <param name="driverSn"></param>
        /// <returns></returns>
        bool WriteDriverSerialNo(DriverSn driverSn, out ErrorCode result);

        /// <summary>
        /// 写入寄存器信息
        /// </summary>
        /// <param name="code">激活码，4个字节</param>
        /// <param name="step">步骤码</param>
        /// <param name="result">校验结果</param>
        bool WriteRegisterInfo(byte[] code, byte step, out int result);

        /// <summary>
        /// 功能码：写入轴地址
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        bool WriteAxisAddress(byte axis, uint address);

        /// <summary>
        /// 功能码：写入龙门轴配置
        /// </summary>
        /// <param name="gantry"></param>
        /// <returns></returns>
        bool WriteGantryAxisConfig(GantryConfig gantry);

        #region 运行监控

        /// <summary>
        /// 功能码：读取伺服状态
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadServoStatus(byte axis, out ServoStatus result);

        /// <summary>
        /// 功能码：读取指令脉冲数
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadCmdPulse(byte axis, out int result);

        /// <summary>
        /// 功能码：读取反馈脉冲数
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadFeedbackPulse(byte axis, out int result);

        /// <summary>
        /// 功能码：读取控制器直流电压
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadDriverLVT(byte axis, out DriverLVT result);

        /// <summary>
        /// 功能码：读取速度
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadSpeed(byte axis, out Int16 result);

        /// <summary>
        /// 功能码：读取扭矩
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadTorque(byte axis, out Int16 result);

        /// <summary>
        /// 功能码：读取脉冲偏差量
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadDeviation(byte axis, out DriverDeviation result);

        /// <summary>
        /// 功能码：读取输入端口
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadInPort(byte axis, out PortInfo result);

        /// <summary>
        /// 功能码：读取输出端口
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadOutPort(byte axis, out PortInfo result);

        /// <summary>
        /// 功能码：强制端口输出
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="forceOutPut"></param>
        /// <param name="portValue"></param>
        /// <returns></returns>
        bool ForcePinOutput(byte axis, bool forceOutPut, short portValue);

        /// <summary>
        /// 功能码：读取输出状态
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadStatusInputOutput(byte axis, out StatusInputOutput result);

        /// <summary>
        /// 功能码：读取模拟电压信息
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadAnalogInputVoltage(byte axis, out AnalogInputVoltage result);

        /// <summary>
        /// 功能码：读取外置光栅信息
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadExternalGrating(byte axis, out ExternalGrating result);

        /// <summary>
        /// 功能码：读取绝对值编码器信息
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadAbsoluteEncoder(byte axis, out AbsoluteEncoder result);

        /// <summary>
        /// 功能码：读取内部数据结构DS
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadInnerDataDS(byte axis, out InnerDataDS result);

        #endregion

        /// <summary>
        /// 功能码：设置试运行参数
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="number"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool SetTrialRunParam(byte axis, byte number, int value);

        /// <summary>
        /// 功能码：读取试运行负载状态
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadTrialRunState(byte axis, out TrialRunState result);

        /// <summary>
        /// 功能码：操作试运行功能
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        bool TrialRunOperate(byte axis, byte command);

        /// <summary>
        /// 功能码：设置试运行控制窗口
        /// </summary>
        /// <param name="open"></param>
        /// <returns></returns>
        bool SetTrialRunFormState(bool open);

        #region 自适应功能
        /// <summary>
        /// 功能码：读取自整定模型惯量等估计参数
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="assortment"></param>
        /// <param name="no"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadGainEstimateParameter(byte axis, byte assortment, byte no, out int result);

        /// <summary>
        /// 功能码：读取机械共振频率
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadGainVibFrequency(byte axis, out int result);
        #endregion

        /// <summary>
        /// 功能码：读取FFT脉冲数据
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadFFTData(byte axis, byte dataType, short offset, out int[] result);

        /// <summary>
        /// 功能码：操作扭矩扰动抑制
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="operate"></param>
        /// <returns></returns>
        bool RubCompensateOperate(byte axis, byte operate);

        /// <summary>
        /// 功能码：操作摩擦补偿波形
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="operate"></param>
        /// <returns></returns>
        bool RubCompensateWaveData(byte axis, byte operate);

        /// <summary>
        /// 功能码：操作摩擦补偿参数
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool RubCompensateParam(byte axis, out GainRubCompensateInfo result);

        /// <summary>
        /// 功能码：读取共振分析数据
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="index"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        bool ReadMechanicalAnalysisData(byte axis, ushort index, ushort length, out byte[] data);

        /// <summary>
        /// 功能码：写入共振分析数据
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="index"></param>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        bool WriteMechanicalAnalysisData(byte axis, ushort index, ushort length, byte[] data);

        /// <summary>
        /// 功能码：机械性能分析
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="run"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        bool MechanicalAnalysis(byte axis, bool run, bool direction);

        /// <summary>
        /// 功能码：设置机械分析配置
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="mode"></param>
        /// <param name="amplitude"></param>
        /// <param name="count"></param>
        /// <param name="circle"></param>
        /// <param name="pickTime"></param>
        /// <returns></returns>
        bool MechanicalAnalysisSetting(byte axis, byte mode, ushort amplitude, byte count, ushort circle,
            byte pickTime);

        /// <summary>
        /// 功能码：重置编码器
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        bool ResetEncoder(byte axis);

        /// <summary>
        /// 功能码：编码器清零
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        bool ZeroingEncoder(byte axis, out int code);

        /// <summary>
        /// 功能码：电机参数自适应
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="operate"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool MotorAutoSetting(byte axis, byte operate, out MotorAutoSettingResult result);

        /// <summary>
        /// 功能码：电机极性自调整
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="operate"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool MotorPolarPos(byte axis, byte operate, out MotorPolarPosResult result);

        /// <summary>
        /// 功能码：电机参数自学习
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="operate"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool MotorParamStudy(byte axis, byte operate, out MotorStudyResult result);

        /// <summary>
        /// 功能码：INST精细校准
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="operate"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool InstSincalib(byte axis, byte operate, out InstSincalibResult result);

        /// <summary>
        /// 功能码：模拟量运行参数调整
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="operate"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool AnalogAdjustOperate(byte axis, byte operate, out int result);

        #region 参数功能

        /// <summary>
        /// 功能码：读取参数值
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="assortment"></param>
        /// <param name="no"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadParamterRAMValue(byte axis, byte assortment, byte no, out int result);

        /// <summary>
        /// 功能码：批量读取参数值
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="infos"></param>
        /// <returns></returns>
        bool ReadParametersRAMValue(byte axis, ParameterInfo[] infos);

        /// <summary>
        /// 功能码：写入参数值
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="assortment"></param>
        /// <param name="no"></param>
        /// <param name="val"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        bool WriteParameterValue(byte axis, byte assortment, byte no, int val, out int errorCode);

        /// <summary>
        /// 功能码：暂存参数值更新到EEP
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        bool FlushParametersValueToEEP(byte axis);

        /// <summary>
        /// 功能码：读取参数值
        /// </summary>
        /// <param name="type"></param>
        /// <param name="address"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadParameterValueFromAddress(byte type, uint address, out int result);

        /// <summary>
        /// 功能码：写入参数值
        /// </summary>
        /// <param name="type"></param>
        /// <param name="address"></param>
        /// <param name="value">写入值</param>
        /// <returns></returns>
        bool WriteParameterValueToAddress(byte type, uint address, int value);

        /// <summary>
        /// 功能码：读取参数EEP值
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="assortment"></param>
        /// <param name="no"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadParameterEEPValue(byte axis, byte assortment, byte no, out int result);

        /// <summary>
        /// 功能码：读取参数属性
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="assortment"></param>
        /// <param name="no"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadParameterProperty(byte axis, byte assortment, byte no, out ParameterProperty result);

        /// <summary>
        /// 功能码：批量读取参数属性
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="infos"></param>
        /// <returns></returns>
        bool ReadParametersProperty(byte axis, IEnumerable<ParameterInfo> infos);

        /// <summary>
        /// 功能码：批量写入参数值
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="infos"></param>
        /// <returns></returns>
        bool WriteParametersValue(byte axis, IEnumerable<ParameterInfo> infos);

        /// <summary>
        /// 功能码：重置参数值
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        bool ResetParametersValue(byte axis, out int errorCode);

        /// <summary>
        /// 功能码：重置参数值（兼容）
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        bool _ResetParametersValue(byte axis, out int errorCode);

        /// <summary>
        /// 功能码：批量读取EEP参数值
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="infos"></param>
        /// <returns></returns>
        bool ReadParametersEEPValue(byte axis, ParameterInfo[] infos);

        /// <summary>
        /// 功能码：批量读取参数DEF值
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="infos"></param>
        /// <returns></returns>
        bool ReadParametersDEFValue(byte axis, IEnumerable<ParameterInfo> infos);

        #endregion

        #region 波形采集

        /// <summary>
        /// 功能码：波形采集操作
        /// </summary>
        /// <param name="action"></param>
        /// <param name="period"></param>
        /// <param name="addresses"></param>
        /// <returns></returns>
        bool WaveOperate(byte action, byte period, WaveAddress[] addresses = null);

        /// <summary>
        /// 功能码：读取波形数据
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadWaveData(out WaveData result);

        /// <summary>
        /// 功能码：设置波形采集触发条件
        /// </summary>
        /// <param name="triggerCondition"></param>
        /// <returns></returns>
        bool WriteWaveTrigger(WaveTrigger triggerCondition);

        #endregion

        /// <summary>
        /// 功能码：读取报警代码
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadAlarms(byte axis, out int[] result);

        /// <summary>
        /// 功能码：读取报警代码（历史）
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadHistoryAlarms(byte axis, out int[] result);

        /// <summary>
        /// 功能码：清除报警（历史）
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        bool ClearHistoryAlarms(byte axis);

        /// <summary>
        /// 功能码：清除报警
        /// </summary>
        /// <param name="axis"></param>
        bool ClearAlarms(byte axis);

        #region 对象字典功能

        /// <summary>
        /// 功能码：读取对象字典
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="assortment"></param>
        /// <param name="no"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadObjectValue(byte axis, Int16 assortment, byte no, out byte[] result, out ErrorCode errorCode);


        /// <summary>
        /// 功能码：写入对象字典
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="assortment"></param>
        /// <param name="no"></param>
        /// <param name="val">写入值</param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        bool WriteObjectValue(byte axis, Int16 assortment, byte no, int val, out int errorCode);

        /// <summary>
        /// 功能码：批量写入对象字典
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="infos">寄存器信息</param>
        /// <returns></returns>
        bool WriteObjectsValue(byte axis, IEnumerable<ParameterInfo> infos);

        /// <summary>
        /// 功能码：暂存对象字典值更新到EEP
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        bool FlushObjectsValueToEEP(byte axis);

        /// <summary>
        /// 功能码：重置对象字典
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ResetObjectsValue(byte axis, out int result);

        /// <summary>
        /// 功能码：批量读取对象字典属性
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="infos"></param>
        /// <returns></returns>
        bool ReadObjectsProperty(byte axis, ParameterInfo[] infos);

        /// <summary>
        /// 功能码：批量读取对象字典值
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="infos"></param>
        /// <returns></returns>
        bool ReadObjectsValue(byte axis, ParameterInfo[] infos);

        #endregion

        /// <summary>
        /// 读取打印消息
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        bool ReadPrintMessage(out string result);

        /// <summary>
        /// 获取通讯通道设备信息
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        DeviceInfo GetDeviceInfo(DeviceInfo deviceInfo = null);
    }
}
