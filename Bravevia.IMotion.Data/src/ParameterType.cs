using System;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// Single-bit values, so several parameter kinds can be selected with one mask.
    /// </summary>
    public enum ParameterType
    {
        /// <summary>
        /// 常规参数
        /// </summary>
        Normal = 0x01,

        /// <summary>
        /// 物理参数
        /// </summary>
        Object = 0x02,

        /// <summary>
        /// 试运行参数
        /// </summary>
        TrialRun = 0x04
    }
}
