namespace Bravevia.IMotion.CAN.Common
{
    /// <summary>
    /// 工作台 DocumentForm 在 <see cref="System.Windows.Forms.Form.Show"/> 前可选校验。
    /// </summary>
    public interface IWorkspaceDocumentPreShowValidation
    {
        /// <summary>
        /// 在窗体显示前调用；返回 <see langword="false"/> 时不显示工作台窗体。
        /// </summary>
        bool TryValidateBeforeWorkspaceShow(out string? unsupportedMessage);
    }
}
