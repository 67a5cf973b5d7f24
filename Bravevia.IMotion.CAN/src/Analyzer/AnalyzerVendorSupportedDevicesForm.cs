/*
 * Builds a dialog that lists one vendor's supported device models in a two-column table, with the
 * model name on the left and a picture on the right. The constructor rejects a null list and sets
 * the title. It then rebuilds the table from the rows, which replaces the sample row placed by the
 * designer. Each picture is loaded from a relative path under the AnalyzerVendorSupport folder in
 * the program directory. Images that load are kept by the form and disposed when it closes, and
 * rows without a usable image show a placeholder label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Bravevia.IMotion.CAN.Common;

namespace Bravevia.IMotion.CAN.Analyzer
{
    /// <summary>
    /// 分析仪厂家「支持设备」列表（表格布局）。
    /// </summary>
    public sealed class AnalyzerVendorSupportedDevicesForm : CanOffice2007FormBase
    {
        /// <summary>
        /// Starting height in pixels of each row's picture box; Zoom mode scales the image to fit
        /// it.
        /// </summary>
        private const int PictureMaxHeight = 200;

        private TableLayoutPanel tableRoot;
        private Panel scrollHost;
        private TableLayoutPanel tableDevices;
        private DevComponents.DotNetBar.LabelX lblDeviceModelSample;
        private PictureBox picDeviceSample;
        private DevComponents.DotNetBar.LabelX lblPicPlaceholderSample;
        private FlowLayoutPanel flowBottom;
        private ButtonX btnClose;
        /// <summary>
        /// Images created by PopulateDeviceRows; the FormClosed handler disposes them, because
        /// neither the picture boxes nor Dispose release them here.
        /// </summary>
        private readonly List<Image> _ownedImages = new List<Image>();
        private System.ComponentModel.IContainer components = null;

        public AnalyzerVendorSupportedDevicesForm(string vendorDisplayName, IReadOnlyList<VendorSupportedDeviceInfo> rows)
        {
            if (rows == null)
            {
                throw new ArgumentNullException(nameof(rows));
            }

            InitializeComponent();
            // A null or blank vendor name gives the bare title; otherwise the trimmed name is
            // appended, e.g. "  X " gives "支持设备 — X".
            Text = string.IsNullOrWhiteSpace(vendorDisplayName)
                ? "支持设备"
                : $"支持设备 — {vendorDisplayName.Trim()}";

            ApplyStandardButtonX(btnClose);
            PopulateDeviceRows(rows);
        }

        /// <summary>
        /// Clearing first removes the designer's sample row, so the table holds only one AutoSize
        /// row per entry, or the single empty-list row.
        /// </summary>
        private void PopulateDeviceRows(IReadOnlyList<VendorSupportedDeviceInfo> rows)
        {
            ClearDeviceTable();
            var rowIndex = 0;
            foreach (var row in rows)
            {
                tableDevices.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                var modelLabel = new DevComponents.DotNetBar.LabelX
                {
                    AutoSize = true,
                    Margin = new Padding(3),
                    Padding = new Padding(3),
                    Text = row.ModelName,
                    MaximumSize = new Size(360, 0)
                };

                var pic = new PictureBox
                {
                    Margin = new Padding(3),
                    Padding = new Padding(3),
                    SizeMode = PictureBoxSizeMode.Zoom,
                    BorderStyle = BorderStyle.FixedSingle,
                    MinimumSize = new Size(120, 80),
                    Height = PictureMaxHeight,
                    Dock = DockStyle.Top
                };

                // Null when the row has no path or the file does not exist.
                var resolved = TryResolveSupportImagePath(row.ImageRelativeUnderAnalyzerVendorSupport);
                if (resolved != null)
                {
                    try
                    {
                        var img = Image.FromFile(resolved);
                        _ownedImages.Add(img);
                        pic.Image = img;
                    }
                    catch
                    {
                        pic.Image = null;
                    }
                }

                // Reached both when no file was found and when loading failed.
                if (pic.Image == null)
                {
                    var ph = new DevComponents.DotNetBar.LabelX
                    {
                        AutoSize = false,
                        Text = "（无示意图：可将图片放到程序目录 AnalyzerVendorSupport 下对应路径）",
                        TextAlignment = StringAlignment.Center,
                        TextLineAlignment = StringAlignment.Center,
                        Dock = DockStyle.Fill,
                        BackColor = SystemColors.ControlLight
                    };
                    pic.Controls.Add(ph);
                }

                tableDevices.Controls.Add(modelLabel, 0, rowIndex);
                tableDevices.Controls.Add(pic, 1, rowIndex);
                rowIndex++;
            }

            // With no rows, one label spanning both columns reports that no models are configured.
            if (rowIndex == 0)
            {
                tableDevices.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                var empty = new DevComponents.DotNetBar.LabelX
                {
                    Margin = new Padding(3),
                    Padding = new Padding(3),
                    AutoSize = true,
                    Text = "（未配置支持设备型号）"
                };

                tableDevices.SetColumnSpan(empty, 2);
                tableDevices.Controls.Add(empty, 0, 0);
            }

            // Keeps RowCount at least 1, so the empty-list message row is counted.
            tableDevices.RowCount = Math.Max(1, rowIndex);
        }

        private void ClearDeviceTable()
        {
            tableDevices.Controls.Clear();
            tableDevices.RowStyles.Clear();
            tableDevices.RowCount = 0;
        }

        private void AnalyzerVendorSupportedDevicesForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            foreach (var img in _ownedImages)
            {
                img.Dispose();
            }

            _ownedImages.Clear();
        }

        /// <summary>
        /// Returns the full path under BaseDirectory\AnalyzerVendorSupport, or null. Leading
        /// separators are trimmed because Path.Combine drops the earlier parts when a later part is
        /// rooted. For example, "\hh\a.png" becomes Base\AnalyzerVendorSupport\hh\a.png.
        /// </summary>
        private static string TryResolveSupportImagePath(string relativeOrNull)
        {
            if (string.IsNullOrWhiteSpace(relativeOrNull))
            {
                return null;
            }

            var trimmed = relativeOrNull.Trim().TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var combined = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "AnalyzerVendorSupport",
                trimmed);
            return File.Exists(combined) ? combined : null;
        }

        /// <summary>
        /// Only designer components are released here; loaded images are released by the FormClosed
        /// handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The root table holds a scrolling area that fills the remaining space and an auto-sized
        /// bottom bar. The Close button in that bar is also the CancelButton, so Esc closes the
        /// dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableRoot = new System.Windows.Forms.TableLayoutPanel();
            this.scrollHost = new System.Windows.Forms.Panel();
            this.tableDevices = new System.Windows.Forms.TableLayoutPanel();
            this.lblDeviceModelSample = new DevComponents.DotNetBar.LabelX();
            this.picDeviceSample = new System.Windows.Forms.PictureBox();
            this.lblPicPlaceholderSample = new DevComponents.DotNetBar.LabelX();
            this.flowBottom = new System.Windows.Forms.FlowLayoutPanel();
            this.btnClose = new DevComponents.DotNetBar.ButtonX();
            this.tableRoot.SuspendLayout();
            this.scrollHost.SuspendLayout();
            this.tableDevices.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picDeviceSample)).BeginInit();
            this.picDeviceSample.SuspendLayout();
            this.flowBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableRoot
            // 
            this.tableRoot.ColumnCount = 1;
            this.tableRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableRoot.Controls.Add(this.scrollHost, 0, 0);
            this.tableRoot.Controls.Add(this.flowBottom, 0, 1);
            this.tableRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableRoot.Location = new System.Drawing.Point(3, 3);
            this.tableRoot.Margin = new System.Windows.Forms.Padding(3);
            this.tableRoot.Name = "tableRoot";
            this.tableRoot.Padding = new System.Windows.Forms.Padding(3);
            this.tableRoot.RowCount = 2;
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableRoot.Size = new System.Drawing.Size(514, 354);
            this.tableRoot.TabIndex = 0;
            // 
            // scrollHost
            // 
            this.scrollHost.AutoScroll = true;
            this.scrollHost.Controls.Add(this.tableDevices);
            this.scrollHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scrollHost.Location = new System.Drawing.Point(6, 6);
            this.scrollHost.Margin = new System.Windows.Forms.Padding(3);
            this.scrollHost.Name = "scrollHost";
            this.scrollHost.Size = new System.Drawing.Size(502, 306);
            this.scrollHost.TabIndex = 0;
            // 
            // tableDevices
            // 
            this.tableDevices.AutoSize = true;
            this.tableDevices.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableDevices.ColumnCount = 2;
            this.tableDevices.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 42F));
            this.tableDevices.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 58F));
            this.tableDevices.Controls.Add(this.lblDeviceModelSample, 0, 0);
            this.tableDevices.Controls.Add(this.picDeviceSample, 1, 0);
            this.tableDevices.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableDevices.Location = new System.Drawing.Point(0, 0);
            this.tableDevices.Margin = new System.Windows.Forms.Padding(3);
            this.tableDevices.Name = "tableDevices";
            this.tableDevices.Padding = new System.Windows.Forms.Padding(3);
            this.tableDevices.RowCount = 1;
            this.tableDevices.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableDevices.Size = new System.Drawing.Size(502, 206);
            this.tableDevices.TabIndex = 0;
            // 
            // lblDeviceModelSample
            // 
            this.lblDeviceModelSample.AutoSize = true;
            this.lblDeviceModelSample.Location = new System.Drawing.Point(6, 6);
            this.lblDeviceModelSample.Margin = new System.Windows.Forms.Padding(3);
            this.lblDeviceModelSample.MaximumSize = new System.Drawing.Size(360, 0);
            this.lblDeviceModelSample.Name = "lblDeviceModelSample";
            this.lblDeviceModelSample.Padding = new System.Windows.Forms.Padding(3);
            this.lblDeviceModelSample.Size = new System.Drawing.Size(155, 24);
            this.lblDeviceModelSample.TabIndex = 0;
            this.lblDeviceModelSample.Text = "（示例型号 HHSCAN-FD）";
            // 
            // picDeviceSample
            // 
            this.picDeviceSample.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picDeviceSample.Controls.Add(this.lblPicPlaceholderSample);
            this.picDeviceSample.Dock = System.Windows.Forms.DockStyle.Top;
            this.picDeviceSample.Location = new System.Drawing.Point(215, 6);
            this.picDeviceSample.Margin = new System.Windows.Forms.Padding(3);
            this.picDeviceSample.MinimumSize = new System.Drawing.Size(120, 80);
            this.picDeviceSample.Name = "picDeviceSample";
            this.picDeviceSample.Padding = new System.Windows.Forms.Padding(3);
            this.picDeviceSample.Size = new System.Drawing.Size(278, 200);
            this.picDeviceSample.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picDeviceSample.TabIndex = 1;
            this.picDeviceSample.TabStop = false;
            // 
            // lblPicPlaceholderSample
            // 
            this.lblPicPlaceholderSample.BackColor = System.Drawing.SystemColors.ControlLight;
            this.lblPicPlaceholderSample.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPicPlaceholderSample.Location = new System.Drawing.Point(3, 3);
            this.lblPicPlaceholderSample.Name = "lblPicPlaceholderSample";
            this.lblPicPlaceholderSample.Size = new System.Drawing.Size(272, 194);
            this.lblPicPlaceholderSample.TabIndex = 0;
            this.lblPicPlaceholderSample.Text = "（设计时示例占位）";
            this.lblPicPlaceholderSample.TextAlignment = System.Drawing.StringAlignment.Center;
            this.lblPicPlaceholderSample.TextLineAlignment = System.Drawing.StringAlignment.Center;
            // 
            // flowBottom
            // 
            this.flowBottom.AutoSize = true;
            this.flowBottom.Controls.Add(this.btnClose);
            this.flowBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowBottom.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowBottom.Location = new System.Drawing.Point(6, 315);
            this.flowBottom.Margin = new System.Windows.Forms.Padding(3);
            this.flowBottom.Name = "flowBottom";
            this.flowBottom.Padding = new System.Windows.Forms.Padding(3);
            this.flowBottom.Size = new System.Drawing.Size(502, 36);
            this.flowBottom.TabIndex = 1;
            this.flowBottom.WrapContents = false;
            // 
            // btnClose
            // 
            this.btnClose.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnClose.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(424, 6);
            this.btnClose.Margin = new System.Windows.Forms.Padding(3);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 30);
            this.btnClose.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "关闭";
            // 
            // AnalyzerVendorSupportedDevicesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(520, 360);
            this.Controls.Add(this.tableRoot);
            this.Font = new System.Drawing.Font("宋体", 9F);
            this.MaximizeBox = true;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(520, 360);
            this.Name = "AnalyzerVendorSupportedDevicesForm";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "支持设备";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AnalyzerVendorSupportedDevicesForm_FormClosed);
            this.tableRoot.ResumeLayout(false);
            this.tableRoot.PerformLayout();
            this.scrollHost.ResumeLayout(false);
            this.scrollHost.PerformLayout();
            this.tableDevices.ResumeLayout(false);
            this.tableDevices.PerformLayout();
            this.picDeviceSample.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picDeviceSample)).EndInit();
            this.flowBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
