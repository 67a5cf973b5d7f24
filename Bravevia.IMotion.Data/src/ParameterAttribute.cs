namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// Bit flags that may be ORed together, so test them with a mask, not by equality. For example,
    /// 0x108 means Shared and Readonly together.
    /// </summary>
    public enum ParameterAttribute
    {
        // 面板操作保护
        FrontPanelProtection = 0x01,

        // 增益切换禁止
        GainInhibit = 0x02,

        // 不可恢复
        Unrecoverable = 0x04,
        
        /// <summary>
        /// 共享的
        /// </summary>
        Shared = 0x08,
        
        /// <summary>
        /// 重启生效
        /// </summary>
        RebootEffect= 0x10,

        /// <summary>
        /// 调试用
        /// </summary>
        Research= 0x20,
        /// <summary>
        /// 可见的|不可见的
        /// </summary>
        Invisible= 0x40,
        
        // 无用的
        Useless= 0x80,
        
        /// <summary>
        /// 只读的
        /// </summary>
        Readonly = 0x100,

        /// <summary>
        /// 不可存储的
        /// </summary>
        Unsaveable = 0x200,

        /// <summary>
        /// RPDO映射
        /// </summary>
        RPDOMapped= 0x400,

        /// <summary>
        /// TPDO映射
        /// </summary>
        TPDOMapped= 0x800
    }
}
