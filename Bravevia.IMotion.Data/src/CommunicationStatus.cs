namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 参数读写状态：应答中的错误字节（按有符号数），0为成功
    /// </summary>
    public enum CommunicationStatus
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0x00,

        /// <summary>
        /// 驱动器中已废弃（不存在）的参数
        /// </summary>
        Disposed = 0x02,
    }
}
