using System.ComponentModel;

namespace Bravevia.IMotion.Data
{
    /// <summary>
    /// Prepare, Erasing and Sending are progress stages, while Success and Failed are the terminal
    /// results.
    /// </summary>
    public enum UpgradeStatus
    {
        /// <summary>
        /// 准备
        /// </summary>
        [Description("Prepare")]
        Prepare,

        /// <summary>
        /// 擦出
        /// </summary>
        [Description("Erase")]
        Erasing,

        /// <summary>
        /// 投送
        /// </summary>
        [Description("Send")]
        Sending,

        /// <summary>
        /// 成功
        /// </summary>
        [Description("Success")]
        Success,

        /// <summary>
        /// 失败
        /// </summary>
        [Description("Fail")]
        Failed
    }
}
