namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// The wire values are not in declaration order: End is 0, Begin is 1, Reset is 2.
    /// </summary>
    public enum WaveActionEnum : byte
    {
        /// <summary>
        /// 启动
        /// </summary>
        Begin = 0x01,
        
        /// <summary>
        /// 停止
        /// </summary>
        End = 0x00,
        
        /// <summary>
        /// 重置
        /// </summary>
        Reset = 0x02,
    }
}
