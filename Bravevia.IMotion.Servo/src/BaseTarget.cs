/*
 * Exposes one servo driver's base functions: each public read or write forwards its arguments to
 * Driver.Communicator and returns that call's success flag. AdjustAnalog narrows operate to a byte
 * on the way, so 300 arrives as 44. Refresh strings several of these reads together in a fixed
 * order and takes the axes for its address reads from Config.
 */
using System.Collections.ObjectModel;
using Bravevia.IMotion.Data;

namespace Bravevia.IMotion.Servo
{
    [TargetDescription("Base", "base", "analogadjust", "printmessage")]
    public class BaseTarget : Target<BaseConfig>
    {
        #region 配置属性
        /// <summary>
        /// One slot per servo axis; the constructor fills it with Driver.ServoAxisNum null names.
        /// </summary>
        public ObservableCollection<string> AxisNames { get; internal set; }
        /// <summary>
        /// Sized like AxisNames, with one default-valued entry per servo axis.
        /// </summary>
        public ObservableCollection<AxisAddress> AxisAddress { get; internal set; }
        #endregion 配置属性

        #region 构造函数
        /// <summary>
        /// Both collections are sized from Driver.ServoAxisNum, so their length is fixed by the
        /// axis count known at construction; a count of 0 gives empty collections.
        /// </summary>
        public BaseTarget(Driver driver) : base(driver)
        {
            AxisNames = new ObservableCollection<string>(new string[Driver.ServoAxisNum]);
            AxisAddress = new ObservableCollection<Data.AxisAddress>(new Data.AxisAddress[Driver.ServoAxisNum]);
        }
        #endregion 构造函数

        #region 公共方法
        /// <summary>
        /// Queries the connected driver in stages. The driver version is read whenever a device is
        /// present and open. In Normal mode only, it then reads the driver model, each servo axis's
        /// name and motor model, and finally the address of each configured axis, all with
        /// ExecuteMode.Medium.
        /// </summary>
        public override void Refresh()
        {
            // Nothing is sent when no device type is selected or the connection is closed.
            if (Driver.DeviceType == DeviceType.None || !Driver.IsOpen) { return; }
            Driver.Communicator.ReadDriverVersion(ExecuteMode.Medium, out var version);
            // 非正常模式下无需读取轴名称、驱动器型号、电机型号
            if (Driver.Mode != DriverMode.Normal) { return; }
            // 获取在线驱动器型号
            Driver.Communicator.ReadDriverModel(ExecuteMode.Medium, out var driverModel);
            // 获取驱动器可运行轴名称
            foreach (var axis in Driver.ServoAxes)
            {
                // Name and motor model are read back to back for each axis, in Driver.ServoAxes
                // order.
                ReadAxisName(axis, ExecuteMode.Medium, out string name);
                Driver.Communicator.ReadMotorModel(axis, ExecuteMode.Medium, out var model);
            }
            // 获取在线驱动器轴地址
            foreach (var axis in Config.AxisAddressItem.Axes)
            {
                // These axes come from the first row of the AxisAddress table, not from
                // Driver.ServoAxes, so they can differ from the axes read above.
                ReadAxisAddress(axis, ExecuteMode.Medium, out var result);
            }
        }

        /// <summary>读驱动器状态信息</summary>
        public bool ReadPrintMessage(ExecuteMode mode, out string result)
            => Driver.Communicator.ReadPrintMessage(mode, out result);
        /// <summary>获取轴地址</summary>
        public bool ReadAxisAddress(byte axis, ExecuteMode mode, out AxisAddress result)
            => Driver.Communicator.ReadAxisAddress(axis, mode, out result);
        /// <summary>写入轴地址</summary>
        public bool WriteAxisAddress(byte axis, uint address, ExecuteMode mode) =>
            Driver.Communicator.WriteAxisAddress(axis, address, mode);
        /// <summary>读当前机械角度</summary>
        public bool ReadAbsoluteEncoder(byte axis, ExecuteMode mode, out AbsoluteEncoder result)
            => Driver.Communicator.ReadAbsoluteEncoder(axis, mode, out result);
        /// <summary>读取电机转速</summary>
        public bool ReadSpeed(byte axis, ExecuteMode mode, out short result)
            => Driver.Communicator.ReadSpeed(axis, mode, out result);
        /// <summary>读取电机转矩</summary>
        public bool ReadTorque(byte axis, ExecuteMode mode, out short result)
            => Driver.Communicator.ReadTorque(axis, mode, out result);
        /// <summary>读取驱动器LVT</summary>
        public bool ReadDriverLVT(byte axis, ExecuteMode mode, out DriverLVT result)
            => Driver.Communicator.ReadDriverLVT(axis, mode, out result);
        /// <summary>读取驱动器偏差</summary>
        public bool ReadDeviation(byte axis, ExecuteMode mode, out DriverDeviation result)
            => Driver.Communicator.ReadDeviation(axis, mode, out result);
        /// <summary>读取指令累积脉冲</summary>
        public bool ReadCmdPulse(byte axis, ExecuteMode mode, out int result)
            => Driver.Communicator.ReadCmdPulse(axis, mode, out result);
        /// <summary>读取反馈累积脉冲</summary>
        public bool ReadFeedbackPulseCounter(byte axis, ExecuteMode mode, out int result)
            => Driver.Communicator.ReadFeedbackPulseCounter(axis, mode, out result);
        /// <summary>读外部光栅数据</summary>
        public bool ReadExternalGrating(byte axis, ExecuteMode mode, out ExternalGrating result)
            => Driver.Communicator.ReadExternalGrating(axis, mode, out result);
        /// <summary>读模拟输入电压</summary>
        public bool ReadAnalogInputVoltage(byte axis, ExecuteMode mode, out AnalogInputVoltage result)
            => Driver.Communicator.ReadAnalogInputVoltage(axis, mode, out result);
        /// <summary>读DS内部监控数据</summary>
        public bool ReadInnerMonitorDataDS(byte axis, ExecuteMode mode, out InnerDataDS result)
            => Driver.Communicator.ReadInnerMonitorDataDS(axis, mode, out result);
        /// <summary>执行模拟量调整</summary>
        public bool AdjustAnalog(byte axis, int operate, ExecuteMode mode, out int code)
            => Driver.Communicator.AdjustAnalog(axis, (byte)operate, mode, out code);
        /// <summary>读轴名称</summary>
        public bool ReadAxisName(byte axis, ExecuteMode mode, out string name)
            => Driver.Communicator.ReadAxisName(axis, mode, out name);
        /// <summary>写轴名称</summary>
        public bool WriteAxisName(byte axis, string name, ExecuteMode mode)
            => Driver.Communicator.WriteAxisName(axis, name, mode);
        #endregion 公共方法
    }
}
