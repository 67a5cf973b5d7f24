using System.ComponentModel;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// Single-bit values, so one source may combine several of them, for example drive plus file as
    /// 0x05.
    /// </summary>
    public enum ParameterSource
    {
        /// <summary>
        /// 不存在
        /// </summary>
        [Description("None")]
        None = 0x00,

        /// <summary>
        /// 驱动器
        /// </summary>
        [Description("Drive")]
        ServoDriver = 0x01,

        /// <summary>
        /// 出厂设置
        /// </summary>
        [Description("Factory Settings")]
        FactorySetting = 0x02,

        /// <summary>
        /// 文件
        /// </summary>
        [Description("File")]
        FileSetting = 0x04,
        
        /// <summary>
        /// 窗体参数
        /// </summary>
        [Description("Form")]
        Form = 0x08
    }
}
