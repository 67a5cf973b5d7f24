/*
 * Shows a block of text in a modal, read-only, monospaced dialog with one close button; the static
 * entry point builds the form, shows it over the owner and disposes it once the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.Parameter
{
    /// <summary>
    /// 只读文本查看窗（参数说明、读写诊断、CAN 报文数据）。
    /// </summary>
    internal sealed class ParameterCatalogValueReviewForm : CanOffice2007FormBase
    {
        private ParameterCatalogValueReviewForm(string title, string text)
        {
            InitializeComponent();
            Text = title ?? string.Empty;
            // Null becomes empty, and CRLF is first folded to LF so that each LF then turns into
            // exactly one platform newline. For example, "a\r\nb\nc" ends as a, b and c on three
            // separate lines.
            txtDetails.Text = (text ?? string.Empty).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            txtDetails.Select(0, 0);
        }

        /// <summary>以模态方式显示只读文本。</summary>
        public static void ShowReadOnlyDetails(IWin32Window owner, string title, string text)
        {
            using (var form = new ParameterCatalogValueReviewForm(title, text))
            {
                form.ShowDialog(owner);
            }
        }

        protected override void ApplyIcanLocalizedResources()
        {
            btnClose.Text = Ican.T("ICAN.Common.Btn.Ok");
        }

        #region Designer-style layout

        private TextBox txtDetails;
        private FlowLayoutPanel flowButtons;
        private ButtonX btnClose;

        private void InitializeComponent()
        {
            txtDetails = new TextBox();
            flowButtons = new FlowLayoutPanel();
            btnClose = new ButtonX();
            flowButtons.SuspendLayout();
            SuspendLayout();
            // 
            // txtDetails
            // 
            txtDetails.Dock = DockStyle.Fill;
            txtDetails.Font = new Font(FontFamily.GenericMonospace, 9F);
            txtDetails.Multiline = true;
            txtDetails.Name = "txtDetails";
            txtDetails.ReadOnly = true;
            txtDetails.BackColor = SystemColors.Window;
            txtDetails.ScrollBars = ScrollBars.Both;
            txtDetails.WordWrap = false;
            txtDetails.TabIndex = 0;
            // 
            // flowButtons
            // 
            flowButtons.AutoSize = true;
            flowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowButtons.Dock = DockStyle.Bottom;
            flowButtons.FlowDirection = FlowDirection.RightToLeft;
            flowButtons.Name = "flowButtons";
            flowButtons.Padding = new Padding(3);
            flowButtons.Controls.Add(btnClose);
            // 
            // btnClose
            // 
            btnClose.AccessibleRole = AccessibleRole.PushButton;
            btnClose.ColorTable = eButtonColor.OrangeWithBackground;
            btnClose.DialogResult = DialogResult.OK;
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(75, 30);
            btnClose.Style = eDotNetBarStyle.Office2007;
            btnClose.TabIndex = 1;
            btnClose.Text = "确定";
            // 
            // ParameterCatalogValueReviewForm
            // 
            AcceptButton = btnClose;
            CancelButton = btnClose;
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(560, 360);
            Controls.Add(txtDetails);
            Controls.Add(flowButtons);
            MinimizeBox = false;
            Name = "ParameterCatalogValueReviewForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            flowButtons.ResumeLayout(false);
            flowButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
