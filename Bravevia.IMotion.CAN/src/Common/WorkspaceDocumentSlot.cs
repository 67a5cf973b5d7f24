/*
 * Holds the parts of one workspace document in mutable fields; IsOpen is its only logic.
 */
using System;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Bravevia.IMotion.CAN.Common
{
    /// <summary>
    /// 工作区单个文档槽位：所属 Pane、标签按钮、<see cref="SuperTabItem"/> 标签页、
    /// 对应的内容面板及其所属的标签控件，以及内嵌的 Form。
    /// </summary>
    internal sealed class WorkspaceDocumentSlot
    {
        public string Key;
        public WorkspacePane Pane;
        public ButtonX TabButton;
        public SuperTabItem TabItem;
        public SuperTabControlPanel Panel;
        public SuperTabControl Owner;
        public Form EmbeddedForm;

        public bool IsOpen
        {
            get
            {
                // True only while the tab item and its undisposed panel exist and the owner still
                // lists the tab. Removing the tab closes the slot even though its fields stay set.
                return TabItem != null && Panel != null && !Panel.IsDisposed && Owner != null && Owner.Tabs.Contains(TabItem);
            }
        }
    }
}
