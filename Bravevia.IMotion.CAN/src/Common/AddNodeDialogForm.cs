/*
 * Modal dialog that collects a node number or an auto-assign choice and returns them to the caller
 * through NodeId and AutoAssign. Typing in the text box is limited to digits. The OK handler
 * parses and range-checks the text before closing with DialogResult.OK, and any bad input shows
 * one message while the dialog stays open. AutoAssign is read straight from the check box, but OK
 * still demands a valid number even when it is ticked.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.Common
{
    internal sealed class AddNodeDialogForm : CanOffice2007FormBase
    {
        /// <summary>
        /// Inclusive bounds used by btnOk_Click and inserted into its error message.
        /// </summary>
        private const byte MinNodeId = 1;
        private const byte MaxNodeId = 254;

        public AddNodeDialogForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the fixed captions set in InitializeComponent with strings looked up by key.
        /// </summary>
        protected override void ApplyIcanLocalizedResourcesCore()
        {
            Text = Ican.T("ICAN.Main.Action.AddNode");
            lblNodeId.Text = Ican.T("ICAN.Main.Lbl.NodeId");
            chkAutoAssign.Text = Ican.T("ICAN.Main.Chk.AutoAssignNode");
            btnOk.Text = Ican.T("ICAN.Common.Btn.Ok");
            btnCancel.Text = Ican.T("ICAN.Common.Btn.Cancel");
        }

        /// <summary>
        /// Stays 0 unless OK passed validation, so read it only after DialogResult.OK.
        /// </summary>
        public byte NodeId { get; private set; }

        public bool AutoAssign
        {
            get { return chkAutoAssign.Checked; }
        }

        private void txtNodeId_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace and Ctrl+V get through, and pasted text is not
            // filtered here, so btnOk_Click must still reject non-digits.
            if (char.IsControl(e.KeyChar)) return;
            if (!char.IsDigit(e.KeyChar))
                e.Handled = true;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string s = txtNodeId.Text != null ? txtNodeId.Text.Trim() : string.Empty;
            if (string.IsNullOrEmpty(s))
            {
                MessageBox.Show(
                    this,
                    Ican.F("ICAN.Main.Msg.NodeIdRangeFmt", MinNodeId, MaxNodeId),
                    Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                txtNodeId.Focus();
                return;
            }
            int v;
            // NumberStyles.None rejects signs, inner spaces and separators, and overlong input
            // fails TryParse instead of overflowing. For example, "007" gives 7, while "0" or
            // "255" fails the range test.
            if (!int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out v) ||
                v < MinNodeId ||
                v > MaxNodeId)
            {
                MessageBox.Show(
                    this,
                    Ican.F("ICAN.Main.Msg.NodeIdRangeFmt", MinNodeId, MaxNodeId),
                    Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                txtNodeId.Focus();
                return;
            }
            // The range check above makes this cast lossless.
            NodeId = (byte)v;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #region Designer-style layout

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private DevComponents.DotNetBar.LabelX lblNodeId;
        private TextBox txtNodeId;
        private DevComponents.DotNetBar.Controls.CheckBoxX chkAutoAssign;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private DevComponents.DotNetBar.ButtonX btnOk;
        private DevComponents.DotNetBar.ButtonX btnCancel;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Row 0 holds the label, text box and check box, and row 1 holds the buttons spanning all
        /// three columns. AcceptButton maps Enter to the validating OK handler, and CancelButton
        /// maps Esc to Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            lblNodeId = new DevComponents.DotNetBar.LabelX();
            txtNodeId = new System.Windows.Forms.TextBox();
            chkAutoAssign = new DevComponents.DotNetBar.Controls.CheckBoxX();
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            btnOk = new DevComponents.DotNetBar.ButtonX();
            btnCancel = new DevComponents.DotNetBar.ButtonX();
            tableLayoutPanel1.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoSize = false;
            tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel1.Controls.Add(lblNodeId, 0, 0);
            tableLayoutPanel1.Controls.Add(txtNodeId, 1, 0);
            tableLayoutPanel1.Controls.Add(chkAutoAssign, 2, 0);
            tableLayoutPanel1.Controls.Add(flowLayoutPanel1, 0, 1);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(3);
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.Size = new System.Drawing.Size(274, 72);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // lblNodeId
            // 
            lblNodeId.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblNodeId.AutoSize = true;
            lblNodeId.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            lblNodeId.Location = new System.Drawing.Point(6, 8);
            lblNodeId.Margin = new System.Windows.Forms.Padding(3);
            lblNodeId.Name = "lblNodeId";
            lblNodeId.Size = new System.Drawing.Size(50, 18);
            lblNodeId.TabIndex = 0;
            lblNodeId.Text = "节点号:";
            txtNodeId.Dock = System.Windows.Forms.DockStyle.Fill;
            txtNodeId.ImeMode = System.Windows.Forms.ImeMode.Disable;
            txtNodeId.Location = new System.Drawing.Point(62, 6);
            txtNodeId.Margin = new System.Windows.Forms.Padding(3);
            txtNodeId.Name = "txtNodeId";
            txtNodeId.Size = new System.Drawing.Size(128, 21);
            txtNodeId.TabIndex = 1;
            txtNodeId.KeyPress += new System.Windows.Forms.KeyPressEventHandler(txtNodeId_KeyPress);
            // 
            // chkAutoAssign
            // 
            chkAutoAssign.Anchor = System.Windows.Forms.AnchorStyles.Left;
            chkAutoAssign.AutoSize = true;
            chkAutoAssign.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            chkAutoAssign.Location = new System.Drawing.Point(128, 8);
            chkAutoAssign.Margin = new System.Windows.Forms.Padding(3);
            chkAutoAssign.Name = "chkAutoAssign";
            chkAutoAssign.Size = new System.Drawing.Size(72, 18);
            chkAutoAssign.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2010;
            chkAutoAssign.TabIndex = 2;
            chkAutoAssign.Text = "自动分配";
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            flowLayoutPanel1.AutoSize = true;
            flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            flowLayoutPanel1.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
            tableLayoutPanel1.SetColumnSpan(flowLayoutPanel1, 3);
            flowLayoutPanel1.Controls.Add(btnOk);
            flowLayoutPanel1.Controls.Add(btnCancel);
            flowLayoutPanel1.Location = new System.Drawing.Point(88, 31);
            flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(3);
            flowLayoutPanel1.Size = new System.Drawing.Size(180, 38);
            flowLayoutPanel1.TabIndex = 3;
            // 
            // btnOk
            // 
            btnOk.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            btnOk.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            btnOk.Location = new System.Drawing.Point(6, 6);
            btnOk.Margin = new System.Windows.Forms.Padding(3);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(75, 30);
            btnOk.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2010;
            btnOk.TabIndex = 0;
            btnOk.Text = "确定";
            btnOk.Click += new System.EventHandler(btnOk_Click);
            // 
            // btnCancel
            // 
            btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            btnCancel.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(87, 6);
            btnCancel.Margin = new System.Windows.Forms.Padding(3);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 30);
            btnCancel.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2010;
            btnCancel.TabIndex = 1;
            btnCancel.Text = "取消";
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            // 
            // AddNodeDialogForm
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(280, 78);
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AddNodeDialogForm";
            Padding = new System.Windows.Forms.Padding(3);
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "新增节点";
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            flowLayoutPanel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
