namespace Bravevia.IMotion.CAN.Common
{
    /// <summary>
    /// 主窗体中托管显示的面板。
    /// </summary>
    public interface IMainFormHostedPanel
    {
        /// <summary>
        /// <see langword="true"/> 表示面板当前处于活动显示状态；
        /// false 表示面板已不在活动显示，应暂停后台动作。
        /// </summary>
        void SetHostedActive(bool active);
    }
}
