namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// 通道状态
    /// </summary>
    public enum ChannelStatus
    {
        /// <summary>
        /// 关闭
        /// </summary>
        Close,

        /// <summary>
        /// 打开
        /// </summary>
        Open,

        /// <summary>
        /// 打开但长时间无通讯
        /// </summary>
        Busy,
    }
}
