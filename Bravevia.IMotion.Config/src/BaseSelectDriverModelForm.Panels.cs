/*
 * Virtual hooks the model selection form calls to build option rows, read a row's selection and
 * narrow the model list. The base versions place nothing, report no selection and remove no model,
 * so a derived form must override all three for options to appear and for the list to shrink.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Bravevia.IMotion.Config
{
    public partial class BaseSelectDriverModelForm
    {
        /// <summary>
        /// 在面板的第index行放置一组可选项；派生窗体决定控件形式
        /// </summary>
        protected virtual void InitPanel<T>(TableLayoutPanel tablePanelLayout, int index, string name, IEnumerable<T> items, Func<ModelConfigItem, BaseConfigItem, bool> selector, Func<T, string> textFunc = null) where T : BaseConfigItem
        {
        }

        /// <summary>
        /// 读取面板第row行的选中项
        /// </summary>
        protected virtual bool GetSelectedValue<T>(TableLayoutPanel panel, int row, out T value)
        {
            // Reporting false makes GetSelectedModel treat the drive type or axis group row as
            // empty and call InitPanel for it again.
            value = default(T);
            return false;
        }

        /// <summary>
        /// 按面板中的选中项过滤型号
        /// </summary>
        protected virtual void FilterSelectedModels(TableLayoutPanel panel, List<ModelConfigItem> items)
        {
        }
    }
}
