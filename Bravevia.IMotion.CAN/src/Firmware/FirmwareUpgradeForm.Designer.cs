using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;

namespace Bravevia.IMotion.CAN.Firmware
{
    partial class FirmwareUpgradeForm
    {
        private System.ComponentModel.IContainer components = null;

        private TableLayoutPanel tableRoot;
        private CheckBoxX chkSoftRebootBoot;
        private ButtonX btnBrowse;
        private Panel panelProgress;
        private ButtonX btnSoftReboot;
        private ButtonX btnStart;
        private ButtonX btnCancel;
        private RichTextBox txtFirmwarePath;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableRoot = new System.Windows.Forms.TableLayoutPanel();
            this.chkSoftRebootBoot = new CheckBoxX();
            this.btnBrowse = new ButtonX();
            this.panelProgress = new System.Windows.Forms.Panel();
            this.btnSoftReboot = new ButtonX();
            this.btnStart = new ButtonX();
            this.btnCancel = new ButtonX();
            this.txtFirmwarePath = new System.Windows.Forms.RichTextBox();

            this.tableRoot.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableRoot
            // 
            this.tableRoot.ColumnCount = 2;
            this.tableRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.Controls.Add(this.txtFirmwarePath, 0, 1);
            this.tableRoot.Controls.Add(this.btnCancel, 1, 3);
            this.tableRoot.Controls.Add(this.btnSoftReboot, 1, 0);
            this.tableRoot.Controls.Add(this.btnBrowse, 1, 1);
            this.tableRoot.Controls.Add(this.chkSoftRebootBoot, 0, 0);
            this.tableRoot.Controls.Add(this.panelProgress, 0, 2);
            this.tableRoot.Controls.Add(this.btnStart, 0, 3);
            this.tableRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableRoot.Location = new System.Drawing.Point(3, 3);
            this.tableRoot.Name = "tableRoot";
            this.tableRoot.Padding = new System.Windows.Forms.Padding(3);
            this.tableRoot.RowCount = 4;
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableRoot.Size = new System.Drawing.Size(368, 159);
            this.tableRoot.TabIndex = 0;
            // 
            // chkSoftRebootBoot
            // 
            this.chkSoftRebootBoot.BackgroundStyle.CornerType = eCornerType.Square;
            this.chkSoftRebootBoot.Checked = true;
            this.chkSoftRebootBoot.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.chkSoftRebootBoot.AutoSize = true;
            this.chkSoftRebootBoot.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSoftRebootBoot.Location = new System.Drawing.Point(6, 13);
            this.chkSoftRebootBoot.Name = "chkSoftRebootBoot";
            this.chkSoftRebootBoot.Size = new System.Drawing.Size(264, 16);
            this.chkSoftRebootBoot.Style = eDotNetBarStyle.StyleManagerControlled;
            this.chkSoftRebootBoot.TabIndex = 0;
            this.chkSoftRebootBoot.Text = "升级前先软重启并进入 BOOT 模式（模式 1）";
            // 
            // btnBrowse
            // 
            this.btnBrowse.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnBrowse.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btnBrowse.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnBrowse.Location = new System.Drawing.Point(287, 42);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(75, 30);
            this.btnBrowse.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Text = "浏览…";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // panelProgress
            // 
            this.tableRoot.SetColumnSpan(this.panelProgress, 2);
            this.panelProgress.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelProgress.Location = new System.Drawing.Point(6, 78);
            this.panelProgress.Name = "panelProgress";
            this.panelProgress.Size = new System.Drawing.Size(356, 30);
            this.panelProgress.TabIndex = 2;
            // 
            // btnSoftReboot
            // 
            this.btnSoftReboot.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnSoftReboot.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btnSoftReboot.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnSoftReboot.Location = new System.Drawing.Point(287, 6);
            this.btnSoftReboot.Name = "btnSoftReboot";
            this.btnSoftReboot.Size = new System.Drawing.Size(75, 30);
            this.btnSoftReboot.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnSoftReboot.TabIndex = 0;
            this.btnSoftReboot.Text = "软重启";
            this.btnSoftReboot.Click += new System.EventHandler(this.btnSoftReboot_Click);
            // 
            // txtFirmwarePath
            // 
            this.txtFirmwarePath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtFirmwarePath.Location = new System.Drawing.Point(6, 42);
            this.txtFirmwarePath.Name = "txtFirmwarePath";
            this.txtFirmwarePath.Size = new System.Drawing.Size(275, 30);
            this.txtFirmwarePath.TabIndex = 2;
            this.txtFirmwarePath.Text = "";
            // 
            // btnStart
            // 
            this.btnStart.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnStart.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnStart.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnStart.Location = new System.Drawing.Point(206, 123);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(75, 30);
            this.btnStart.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "升级";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(287, 123);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 30);
            this.btnCancel.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "取消";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FirmwareUpgradeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(374, 165);
            this.Controls.Add(this.tableRoot);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FirmwareUpgradeForm";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "固件升级";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FirmwareUpgradeForm_FormClosing);
            this.Load += new System.EventHandler(this.FirmwareUpgradeForm_Load);
            this.tableRoot.ResumeLayout(false);
            this.tableRoot.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
