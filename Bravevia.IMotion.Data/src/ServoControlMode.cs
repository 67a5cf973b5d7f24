namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 伺服工作模式
    /// </summary>
    public enum ServoControlMode : byte
    {
        /// <summary>
        /// 空闲状态
        /// </summary>
        Idle = 0x00, //（电机不工作，可加载快速参数辨识、惯量辨识、谐振频率测试、摩擦补偿、电机极性自调谐、电机參数自调谐）

        /// <summary>
        /// 位置控制模式
        /// </summary>
        Pos = 0x01, //（可通过脉冲输入、通信输入

        /// <summary>
        /// 速度控制模式
        /// </summary>
        Speed = 0x02, //（可通过模拟量输入、脉冲序列输入、通信输入、内部速度指令输入等方式控制电机速度）

        /// <summary>
        /// 扭矩控制模式
        /// </summary>
        Torque = 0x03, // （可通过模拟量输入、通信输入）

        /// <summary>
        /// 全闭环运动控制模式
        /// </summary>
        FullClosed = 0x04 //（可通过模拟量输入、内部速度指令输入方式控制电机运动）
    }
}
