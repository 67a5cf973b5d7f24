namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 通讯设备类型
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// 无设备
        /// </summary>
        None,

        /// <summary>
        /// 模拟设备
        /// </summary>
        Simu,

        /// <summary>
        /// 串口
        /// </summary>
        SerialPort,

        /// <summary>
        /// 以太控
        /// </summary>
        EtherCAT,

        /// <summary>
        /// L_EC 系列
        /// </summary>
        L_EC,

        /// <summary>
        /// 运动控制器
        /// </summary>
        DMC,

        /// <summary>
        /// 急停控制器
        /// </summary>
        IEmgControl,
    }
}
