namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 可设置波特率的通讯管理器
    /// </summary>
    public interface IBaudRateTransmitter : ITransmitter
    {
        /// <summary>
        /// 当前波特率
        /// </summary>
        uint BaudRate { get; }

        /// <summary>
        /// 支持的波特率
        /// </summary>
        uint[] BaudRates { get; }

        /// <summary>
        /// 设置波特率，成功返回true
        /// </summary>
        bool SetBaudRate(uint baudRate);
    }
}
