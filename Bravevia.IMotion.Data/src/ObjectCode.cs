namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// Byte codes for the kind of object a dictionary entry holds, as reported by the drive.
    /// </summary>
    public enum ObjectCode : byte
    {
        /// <summary>
        /// 变量
        /// </summary>
        OTYPE_VAR = 0x07,

        /// <summary>
        /// 数组
        /// </summary>
        OTYPE_ARRAY = 0x08,

        /// <summary>
        /// 记录类型
        /// </summary>
        OTYPE_RECORD = 0x09
    }
}
