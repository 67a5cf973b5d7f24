/*
 * Shows a drive-test speed log CSV in a read-only grid. When a target rpm can be taken from the
 * file name, it also runs the speed-run analysis on the parsed speeds and writes the verdict into
 * the label above the grid. The constructor builds the controls and then calls LoadCsvAndAnalyze,
 * which fills grid rows and the speed list in the same order, so indices returned by the analysis
 * address grid rows directly. HighlightPlateauRows then tints that range and scrolls to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// 测试记录 CSV 查看/分析窗口
    /// </summary>
    internal sealed class DriveTestSpeedLogViewerForm : CanOffice2007FormBase
    {
        public DriveTestSpeedLogViewerForm(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException(Ican.T("ICAN.DriveTest.SpeedLog.Err.InvalidPath"), "filePath");
            }

            // Must run before loading, because LoadCsvAndAnalyze writes into grid and lblAnalysis.
            InitializeComponent();
            Text = Ican.F("ICAN.DriveTest.SpeedLog.TitleFmt", Path.GetFileName(filePath));
            int row = LoadCsvAndAnalyze(filePath);
            // Only a missing file gives -1. A file in which no line parses returns 0 and shows no
            // warning.
            if (row < 0)
            {
                MessageBox.Show(this, Ican.T("ICAN.DriveTest.SpeedLog.Err.ReadParseFail"), Ican.T("ICAN.DriveTest.Msg.TestRecordCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Returns the count of rows added, or -1 if the file does not exist. Lines that are blank
        /// or malformed, or whose fields fail to parse, are dropped silently.
        /// </summary>
        private int LoadCsvAndAnalyze(string filePath)
        {
            grid.Rows.Clear();
            if (!File.Exists(filePath))
            {
                return -1;
            }

            var speeds = new List<short>();
            int dataRows = 0;
            using (var sr = new StreamReader(filePath, new UTF8Encoding(true)))
            {
                string line;
                bool headerSkipped = false;
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    // Only the first line starting with "Index," is skipped as a header. A
                    // repeated header later fails the integer parse and is dropped anyway.
                    if (!headerSkipped && line.StartsWith("Index,", StringComparison.OrdinalIgnoreCase))
                    {
                        headerSkipped = true;
                        continue;
                    }

                    string[] parts = line.Split(',');
                    // Fields after the third are ignored.
                    if (parts.Length < 3)
                    {
                        continue;
                    }

                    int idx;
                    if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out idx))
                    {
                        continue;
                    }

                    long elapsed;
                    if (!long.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out elapsed))
                    {
                        continue;
                    }

                    short spd;
                    // The speed must fit Int16 (-32768..32767). A value such as "40000" fails here
                    // and the whole line is dropped.
                    if (!short.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out spd))
                    {
                        continue;
                    }

                    // The grid row and the speed entry are added together, keeping list index i
                    // equal to grid row i.
                    grid.Rows.Add(idx, elapsed, spd);
                    speeds.Add(spd);
                    dataRows++;
                }
            }

            int? target = DriveTestSpeedRunAnalysis.TryParseTargetRpmFromDriveTestFileName(filePath);
            // With no target or no rows, the grid still shows whatever was parsed and only the
            // analysis is skipped.
            if (!target.HasValue || speeds.Count == 0)
            {
                lblAnalysis.Text = Ican.T("ICAN.DriveTest.SpeedLog.NoTargetFromFileName");
                return dataRows;
            }

            int a;
            int b;
            double plateauAvg;
            DriveTestSpeedRunAnalysis.SpeedRunVerdictFailReason failReason;
            string summary;
            string reason;
            // On a failed verdict the plateau-average line is added only when the average is not
            // NaN. Rows are highlighted only when a..b is a valid grid range.
            if (!DriveTestSpeedRunAnalysis.TryAnalyzeSpeedRun(speeds, target.Value, out failReason, out summary, out reason, out a, out b, out plateauAvg, null))
            {
                lblAnalysis.Text = summary + (string.IsNullOrEmpty(reason) ? string.Empty : Environment.NewLine + reason)
                    + (double.IsNaN(plateauAvg) ? string.Empty : Environment.NewLine + DriveTestSpeedRunAnalysis.FormatPlateauAverageSpeedLine(plateauAvg));
                if (a >= 0 && b >= a && a < grid.Rows.Count && b < grid.Rows.Count)
                {
                    HighlightPlateauRows(a, b);
                }

                return dataRows;
            }

            // a and b are zero-based and the elapsed value comes from grid column 1. For example,
            // a=4 and b=19 are shown as rows 5 and 20 with those rows' elapsed times.
            string elA = a < grid.Rows.Count ? Convert.ToString(grid.Rows[a].Cells[1].Value, CultureInfo.InvariantCulture) : "-";
            string elB = b < grid.Rows.Count ? Convert.ToString(grid.Rows[b].Cells[1].Value, CultureInfo.InvariantCulture) : "-";
            lblAnalysis.Text = summary + Environment.NewLine + reason + Environment.NewLine + DriveTestSpeedRunAnalysis.FormatPlateauAverageSpeedLine(plateauAvg) + Environment.NewLine
                               + Ican.F("ICAN.DriveTest.SpeedLog.ValidRangeFmt", a + 1, elA, b + 1, elB);

            HighlightPlateauRows(a, b);
            return dataRows;
        }

        private void HighlightPlateauRows(int first, int last)
        {
            // 浅黄高亮判定区间，并让视口滚动到判定起点上方两行
            Color hi = Color.FromArgb(255, 255, 220);
            int n = grid.Rows.Count;
            if (first < 0 || last < first || first >= n || last >= n)
            {
                return;
            }

            for (int i = first; i <= last; i++)
            {
                grid.Rows[i].DefaultCellStyle.BackColor = hi;
            }

            // Keeps two rows of context above the range. For example, first=10 scrolls to row 8
            // and first=1 scrolls to row 0.
            int scrollTo = Math.Max(0, first - 2);
            if (scrollTo < n)
            {
                grid.FirstDisplayedScrollingRowIndex = scrollTo;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Two-row layout: the label takes its size at the top and the grid fills the rest. The
        /// grid column order (index, elapsed ms, speed) must match the values passed to
        /// grid.Rows.Add and the column 1 lookup.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableMain = new System.Windows.Forms.TableLayoutPanel();
            this.lblAnalysis = new DevComponents.DotNetBar.LabelX();
            this.grid = new DevComponents.DotNetBar.Controls.DataGridViewX();
            this.tableMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.SuspendLayout();
            //
            // tableMain
            //
            this.tableMain.ColumnCount = 1;
            this.tableMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableMain.Controls.Add(this.lblAnalysis, 0, 0);
            this.tableMain.Controls.Add(this.grid, 0, 1);
            this.tableMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableMain.Location = new System.Drawing.Point(0, 0);
            this.tableMain.Margin = new System.Windows.Forms.Padding(0);
            this.tableMain.Name = "tableMain";
            this.tableMain.Padding = new System.Windows.Forms.Padding(3);
            this.tableMain.RowCount = 2;
            this.tableMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableMain.Size = new System.Drawing.Size(634, 394);
            this.tableMain.TabIndex = 0;
            //
            // lblAnalysis
            //
            this.lblAnalysis.AutoSize = false;
            this.lblAnalysis.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblAnalysis.Location = new System.Drawing.Point(6, 6);
            this.lblAnalysis.Margin = new System.Windows.Forms.Padding(3);
            this.lblAnalysis.Name = "lblAnalysis";
            this.lblAnalysis.Padding = new System.Windows.Forms.Padding(3);
            this.lblAnalysis.Size = new System.Drawing.Size(622, 48);
            this.lblAnalysis.TabIndex = 0;
            this.lblAnalysis.TextLineAlignment = System.Drawing.StringAlignment.Near;
            this.lblAnalysis.TextAlignment = System.Drawing.StringAlignment.Near;
            //
            // grid
            //
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Location = new System.Drawing.Point(6, 60);
            this.grid.MultiSelect = false;
            this.grid.Name = "grid";
            this.grid.ReadOnly = true;
            this.grid.RowHeadersVisible = false;
            this.grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grid.Size = new System.Drawing.Size(622, 328);
            this.grid.TabIndex = 1;
            this.grid.Columns.Add("Index", "序号");
            this.grid.Columns.Add("ElapsedMs", "相对起点(ms)");
            this.grid.Columns.Add("SpeedFeedback", "速度反馈(INT16)");
            this.grid.Columns[0].FillWeight = 20F;
            this.grid.Columns[1].FillWeight = 40F;
            this.grid.Columns[2].FillWeight = 40F;
            //
            // DriveTestSpeedLogViewerForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 400);
            this.Controls.Add(this.tableMain);
            this.Font = new System.Drawing.Font("宋体", 9F);
            this.MinimumSize = new System.Drawing.Size(440, 320);
            this.Name = "DriveTestSpeedLogViewerForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "测试记录";
            this.tableMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableMain;
        private DevComponents.DotNetBar.LabelX lblAnalysis;
        private DevComponents.DotNetBar.Controls.DataGridViewX grid;
        private System.ComponentModel.IContainer components = null;
    }
}
