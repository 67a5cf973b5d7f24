namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 通讯错误码：应答帧中的错误字节
    /// </summary>
    public enum ErrorCode : byte
    {
        /// <summary>
        /// 正常
        /// </summary>
        EC_OK = 0x00,

        /// <summary>
        /// 控制参数保护中，稍后重试
        /// </summary>
        PROTECTION_CONTROL_PARAM = 0x01,

        /// <summary>
        /// 数据读取失败
        /// </summary>
        DataReadFailed = 0xFD,

        /// <summary>
        /// 非期望的数据包（按有符号字节为 -2）
        /// </summary>
        EC_NOT_EXCEPTION_PACKAGE = 0xFE,
    }
}
