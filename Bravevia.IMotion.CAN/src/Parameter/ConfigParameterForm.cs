/*
 * Parameter management page for one drive model. The constructor loads the catalog for the model
 * id, keeps any load error for TryValidateBeforeWorkspaceShow, and fills the grid. Without a host,
 * or with a negative drive index, the page is offline: rows are marked as read so every column
 * shows, and only import and export are enabled. Online, OnLoad reads all attributes and values,
 * and the read, write, EEPROM-save and factory-reset actions run host calls off the UI thread,
 * toggling UpdateButtons around them and checking IsDisposed afterwards. Each grid row carries its
 * ParameterCatalogRow in Tag, and value-column edits update that row's StagingValue.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Protocol;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.Parameter
{
    /// <summary>
    /// 参数管理页：按型号加载参数目录；连接驱动器时可读、写、保存 EEPROM、恢复出厂，
    /// 脱机（<c>host == null</c>）时只显示目录，可导入/导出参数文件。
    /// </summary>
    internal sealed class ConfigParameterForm : CanOffice2007FormBase, IWorkspaceDocumentPreShowValidation
    {
        private readonly HostComputer host;
        private readonly int driveIndex;
        /// <summary>
        /// Catalog rows for the model, left empty when loading fails. Grid rows point at these same
        /// objects through Tag.
        /// </summary>
        private List<ParameterCatalogRow> rows = new List<ParameterCatalogRow>();
        /// <summary>
        /// Message of the catalog load exception, or null. When set, every button is disabled and
        /// workspace validation fails.
        /// </summary>
        private string loadError;

        public ConfigParameterForm(string modelId, HostComputer host, int driveIndex)
        {
            CatalogModelId = modelId;
            this.host = host;
            this.driveIndex = driveIndex;
            InitializeComponent();
            try
            {
                // A load failure is caught so the form still builds; the error surfaces later
                // through TryValidateBeforeWorkspaceShow.
                rows = DriveParameterCatalogLoader.Load(modelId).Rows;
            }
            catch (Exception ex)
            {
                loadError = ex.Message;
            }

            if (!IsOnline)
            {
                foreach (var r in rows)
                {
                    // Offline there is no drive read, so each row is flagged as read; otherwise
                    // FormatValue would show "--" in every numeric column.
                    r.MarkAllColumnsReadedForOfflineDisplay();
                }
            }

            FillGrid();
            // Starts in the idle button state; for an online page the first read is deferred to
            // OnLoad.
            UpdateButtons(false);
        }

        /// <summary>参数目录键（配置库 <c>OriginalModel</c>）。</summary>
        public string CatalogModelId { get; }

        /// <summary>
        /// Online requires both a host and a nonnegative drive index.
        /// </summary>
        private bool IsOnline => host != null && driveIndex >= 0;

        public bool TryValidateBeforeWorkspaceShow(out string unsupportedMessage)
        {
            // The message combines the model id and the load error, and is null when loading
            // succeeded.
            unsupportedMessage = loadError == null ? null : Ican.F("ICAN.Param.Msg.LoadFailedFmt", CatalogModelId, loadError);
            return loadError == null;
        }

        protected override void ApplyIcanLocalizedResources()
        {
            Text = Ican.T("ICAN.Main.Action.Parameter");
            btnRead.Text = Ican.T("ICAN.Param.Btn.Read");
            btnWrite.Text = Ican.T("ICAN.Param.Btn.Write");
            btnSaveEeprom.Text = Ican.T("ICAN.Param.Btn.SaveEeprom");
            btnFactoryReset.Text = Ican.T("ICAN.Param.Btn.FactoryReset");
            btnImport.Text = Ican.T("ICAN.Param.Btn.Import");
            btnExport.Text = Ican.T("ICAN.Param.Btn.Export");
            colParamId.HeaderText = Ican.T("ICAN.Param.Col.Id");
            colName.HeaderText = Ican.T("ICAN.Param.Col.Name");
            colValue.HeaderText = Ican.T("ICAN.Param.Col.Value");
            colCurrent.HeaderText = Ican.T("ICAN.Param.Col.Current");
            colDefault.HeaderText = Ican.T("ICAN.Param.Col.Default");
            colMin.HeaderText = Ican.T("ICAN.Param.Col.Min");
            colMax.HeaderText = Ican.T("ICAN.Param.Col.Max");
            colUnit.HeaderText = Ican.T("ICAN.Param.Col.Unit");
            if (!IsOnline)
            {
                lblStatus.Text = Ican.F("ICAN.Param.Lbl.OfflineFmt", CatalogModelId);
            }
        }

        /// <summary>
        /// An async void override: the first read starts after base.OnLoad without blocking the
        /// form, and is skipped offline or after a load failure.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (IsOnline && loadError == null)
            {
                await ReadAllAsync();
            }
        }

        private void FillGrid()
        {
            dgvParameters.Rows.Clear();
            foreach (var r in rows)
            {
                // Rows hidden from the catalog grid get no grid row, so grid positions do not
                // match positions in rows.
                if (!r.ShouldAppearOnParameterCatalogGrid())
                {
                    continue;
                }

                int i = dgvParameters.Rows.Add();
                var gridRow = dgvParameters.Rows[i];
                gridRow.Tag = r;
                // The value cell is editable only for rows that are not read-only by attribute and
                // that support CAN bus access. Setting dgvParameters.ReadOnly while busy locks it
                // in any case.
                gridRow.Cells[colValue.Index].ReadOnly = r.IsAttributeReadOnly() || !r.SupportsCanBusAccess;
                RefreshGridRow(gridRow);
            }
        }

        private void RefreshGridValues()
        {
            foreach (DataGridViewRow gridRow in dgvParameters.Rows)
            {
                RefreshGridRow(gridRow);
            }
        }

        private void RefreshGridRow(DataGridViewRow gridRow)
        {
            var r = (ParameterCatalogRow)gridRow.Tag;
            gridRow.Cells[colParamId.Index].Value = r.ParamIdDisplay;
            gridRow.Cells[colName.Index].Value = r.Name;
            // The value column always formats StagingValue; the other numeric columns show "--"
            // until their read flag is set.
            gridRow.Cells[colValue.Index].Value = FormatValue(r.StagingValue, true, r);
            gridRow.Cells[colCurrent.Index].Value = FormatValue(r.EEPValue, r.IsCurrentValueColumnReaded, r);
            gridRow.Cells[colDefault.Index].Value = FormatValue(r.DEFValue, r.IsDefaultColumnReaded, r);
            gridRow.Cells[colMin.Index].Value = FormatValue(r.MinValue, r.IsMinColumnReaded, r);
            gridRow.Cells[colMax.Index].Value = FormatValue(r.MaxValue, r.IsMaxColumnReaded, r);
            gridRow.Cells[colUnit.Index].Value = r.Unit;
            // Light yellow marks a staged value that differs from the EEPValue shown in the
            // current column.
            gridRow.Cells[colValue.Index].Style.BackColor = IsModified(r) ? Color.LightYellow : Color.Empty;
        }

        private static string FormatValue(long? value, bool readed, ParameterCatalogRow r)
        {
            if (!readed)
            {
                return "--";
            }

            return ParameterCatalogValueFormat.FormatNumeric(value, r.DataLength, false, r);
        }

        private static bool IsModified(ParameterCatalogRow r)
        {
            // A null StagingValue counts as unmodified. Otherwise any difference from EEPValue
            // counts, including a null EEPValue, so staged 5 against an unread current value is
            // modified.
            return r.StagingValue.HasValue && r.StagingValue != r.EEPValue;
        }

        private void dgvParameters_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != colValue.Index)
            {
                return;
            }

            var gridRow = dgvParameters.Rows[e.RowIndex];
            var r = (ParameterCatalogRow)gridRow.Tag;
            // Text that fails TryParseNumeric leaves StagingValue unchanged, and RefreshGridRow
            // then rewrites the cell from the row, discarding the invalid text.
            var text = Convert.ToString(gridRow.Cells[e.ColumnIndex].Value);
            if (ParameterCatalogValueFormat.TryParseNumeric(text, r.DataLength, false, r, out var v))
            {
                r.StagingValue = v;
            }

            RefreshGridRow(gridRow);
        }

        private void dgvParameters_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != colName.Index)
            {
                return;
            }

            var r = (ParameterCatalogRow)dgvParameters.Rows[e.RowIndex].Tag;
            var text = r.Remark ?? string.Empty;
            // Option texts go one per line above the remark, separated from it by a blank line.
            if (r.Options != null && r.Options.Count > 0)
            {
                text = string.Join(Environment.NewLine, r.Options.Values) + Environment.NewLine + Environment.NewLine + text;
            }

            ParameterCatalogValueReviewForm.ShowReadOnlyDetails(this, r.ParamIdDisplay + " " + r.Name, text);
        }

        private async void btnRead_Click(object sender, EventArgs e)
        {
            await ReadAllAsync();
        }

        /// <summary>回读全部参数的默认/最小/最大/属性与当前值。</summary>
        private async Task ReadAllAsync()
        {
            // Only rows with CAN bus access are requested; the address dictionary lets each reply
            // be written back to its row.
            var target = ByAddress(rows.Where(r => r.SupportsCanBusAccess));
            var items = target.Values.ToList();
            var diag = new ParameterIoDiagnostics();
            ParameterCatalogRow.PrepareRowsForFullDriverRead(rows);
            UpdateButtons(true);
            try
            {
                bool ok = await Task.Run(() =>
                {
                    // Merge notifications stay suppressed across both reads and are restored in
                    // finally, even if a read throws.
                    ParameterCatalogRow.EnterBulkDriverMergeNotificationSuppress();
                    try
                    {
                        var okAttr = host.ReadAttributeInto(driveIndex, items, target, diag);
                        var okValue = host.ReadValueInto(driveIndex, items, target, diag);
                        // Both reads always run, even after the attribute read fails; the result
                        // is true only when both succeed.
                        return okAttr && okValue;
                    }
                    finally
                    {
                        ParameterCatalogRow.LeaveBulkDriverMergeNotificationSuppress();
                    }
                });
                // If the form closed during the read, nothing more is done; the finally still
                // calls UpdateButtons, which itself returns on a disposed form.
                if (IsDisposed)
                {
                    return;
                }

                // This step runs after the reads, and FillGrid then rebuilds every grid row
                // instead of refreshing the existing ones.
                ParameterCatalogRow.ApplySessionInitialFromDeviceForComparableRows(rows);
                FillGrid();
                lblStatus.Text = ok ? Ican.F("ICAN.Param.Msg.ReadDoneFmt", items.Count) : Ican.T("ICAN.Param.Msg.ReadFailed");
                // Details are shown only on failure, and only when the diagnostics collected
                // lines.
                if (!ok && diag.HasLines)
                {
                    ParameterCatalogValueReviewForm.ShowReadOnlyDetails(this, Ican.T("ICAN.Param.Msg.ReadFailed"), diag.BuildTextBody());
                }
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
            finally
            {
                UpdateButtons(false);
            }
        }

        /// <summary>按 (索引, 子索引) 索引的参数行，供回读结果写回。</summary>
        private static Dictionary<(byte index, byte subIndex), DataInfo> ByAddress(IEnumerable<ParameterCatalogRow> catalogRows)
        {
            var target = new Dictionary<(byte index, byte subIndex), DataInfo>();
            foreach (var r in catalogRows)
            {
                // A later row with the same (index, subindex) replaces an earlier one, so only one
                // row per address receives read results.
                target[(r.Index, r.SubIndex)] = r;
            }

            return target;
        }

        private async void btnWrite_Click(object sender, EventArgs e)
        {
            // Commits any cell still being edited, so its value reaches StagingValue before the
            // changed rows are collected.
            dgvParameters.EndEdit();
            var changed = rows.Where(r => r.SupportsCanBusAccess && IsModified(r)).ToList();
            if (changed.Count == 0)
            {
                lblStatus.Text = Ican.T("ICAN.Param.Msg.NothingToWrite");
                return;
            }

            var diag = new ParameterIoDiagnostics();
            UpdateButtons(true);
            try
            {
                // Set by the worker through the out argument and read after the await to report
                // how many rows were eligible.
                int eligible = 0;
                bool ok = await Task.Run(() =>
                {
                    var written = host.TryTransferCatalogParameterValues(driveIndex, changed, out eligible, diag);
                    // The changed rows are read back even when writing failed; the read-back
                    // result does not affect ok.
                    host.ReadValueInto(driveIndex, changed.Cast<DataInfo>().ToList(), ByAddress(changed), diag);
                    return written;
                });
                if (IsDisposed)
                {
                    return;
                }

                // Refreshes the grid in place, so the yellow marking clears for rows whose
                // read-back value now equals the staged value.
                RefreshGridValues();
                lblStatus.Text = ok ? Ican.F("ICAN.Param.Msg.WriteDoneFmt", eligible) : Ican.T("ICAN.Param.Msg.WriteFailed");
                if (!ok && diag.HasLines)
                {
                    ParameterCatalogValueReviewForm.ShowReadOnlyDetails(this, Ican.T("ICAN.Param.Msg.WriteFailed"), diag.BuildTextBody());
                }
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
            finally
            {
                UpdateButtons(false);
            }
        }

        private async void btnSaveEeprom_Click(object sender, EventArgs e)
        {
            UpdateButtons(true);
            try
            {
                // Awaited directly, without Task.Run; the result pairs a success flag with a
                // driver status that is shown on failure.
                var r = await host.DriverParamSaveToEepromAsync(driveIndex);
                if (IsDisposed)
                {
                    return;
                }

                lblStatus.Text = r.Item1
                    ? Ican.T("ICAN.DriveTest.Log.ParamEepromOk")
                    : Ican.F("ICAN.DriveTest.Log.ParamEepromFailFmt", DriverExecutionStatus.Format(r.Item2));
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
            finally
            {
                UpdateButtons(false);
            }
        }

        private async void btnFactoryReset_Click(object sender, EventArgs e)
        {
            // Nothing is sent unless the user confirms with OK.
            if (MessageBox.Show(this, Ican.T("ICAN.Param.Msg.FactoryResetConfirm"), Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
            {
                return;
            }

            UpdateButtons(true);
            bool ok = false;
            try
            {
                var r = await host.DriverFactoryResetAsync(driveIndex);
                if (IsDisposed)
                {
                    return;
                }

                ok = r.Item1;
                lblStatus.Text = ok
                    ? Ican.T("ICAN.DriveTest.Log.FactoryResetOk")
                    : Ican.F("ICAN.DriveTest.Log.FactoryResetIncompleteFmt", DriverExecutionStatus.Format(r.Item2));
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
            finally
            {
                UpdateButtons(false);
            }

            // After a successful reset, all parameters are read again; this happens after
            // UpdateButtons(false), and ReadAllAsync sets the busy state itself.
            if (ok)
            {
                await ReadAllAsync();
            }
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = Ican.T("ICAN.DriveTest.Msg.ParamFileFilter");
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // The file is applied to the in-memory rows and the grid is refreshed in place;
                // updated and notFound are shown as counts.
                if (!ParameterCatalogFileExchange.TryImport(dlg.FileName, rows, out var updated, out var notFound))
                {
                    ShowError(Ican.T("ICAN.DriveTest.Err.ParamImportFailed"));
                    return;
                }

                RefreshGridValues();
                lblStatus.Text = Ican.F("ICAN.Param.Msg.ImportDoneFmt", updated, notFound);
            }
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            dgvParameters.EndEdit();
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = Ican.T("ICAN.DriveTest.Msg.ParamFileFilter");
                // The model id is suggested as the file name.
                dlg.FileName = CatalogModelId;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // Only rows that appear on the grid are exported.
                if (!ParameterCatalogFileExchange.TryExport(dlg.FileName, CatalogModelId, rows.Where(r => r.ShouldAppearOnParameterCatalogGrid())))
                {
                    ShowError(Ican.T("ICAN.Param.Msg.ExportFailed"));
                    return;
                }

                lblStatus.Text = Ican.F("ICAN.Param.Msg.ExportDoneFmt", Path.GetFileName(dlg.FileName));
            }
        }

        private void UpdateButtons(bool busy)
        {
            if (IsDisposed)
            {
                return;
            }

            // Drive buttons need an online page, a loaded catalog and an idle state; import and
            // export need only the last two, so they also work offline.
            bool device = IsOnline && loadError == null && !busy;
            btnRead.Enabled = device;
            btnWrite.Enabled = device;
            btnSaveEeprom.Enabled = device;
            btnFactoryReset.Enabled = device;
            btnImport.Enabled = !busy && loadError == null;
            btnExport.Enabled = !busy && loadError == null;
            // The grid is locked while busy so edits cannot overlap a background read or write.
            dgvParameters.ReadOnly = busy;
            UseWaitCursor = busy;
        }

        private void ShowError(string message)
        {
            if (IsDisposed)
            {
                return;
            }

            lblStatus.Text = message;
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        #region Designer-style layout

        private FlowLayoutPanel flowButtons;
        private ButtonX btnRead;
        private ButtonX btnWrite;
        private ButtonX btnSaveEeprom;
        private ButtonX btnFactoryReset;
        private ButtonX btnImport;
        private ButtonX btnExport;
        private LabelX lblStatus;
        private DataGridViewX dgvParameters;
        private DataGridViewTextBoxColumn colParamId;
        private DataGridViewTextBoxColumn colName;
        private DataGridViewTextBoxColumn colValue;
        private DataGridViewTextBoxColumn colCurrent;
        private DataGridViewTextBoxColumn colDefault;
        private DataGridViewTextBoxColumn colMin;
        private DataGridViewTextBoxColumn colMax;
        private DataGridViewTextBoxColumn colUnit;

        /// <summary>
        /// Shared factory for the six toolbar buttons, each 90 by 30 and wired to its own click
        /// handler.
        /// </summary>
        private static ButtonX CreateButton(string name, string text, int tabIndex, EventHandler click)
        {
            var b = new ButtonX();
            b.AccessibleRole = AccessibleRole.PushButton;
            b.ColorTable = eButtonColor.OrangeWithBackground;
            b.Margin = new Padding(3);
            b.Name = name;
            b.Size = new Size(90, 30);
            b.Style = eDotNetBarStyle.Office2007;
            b.TabIndex = tabIndex;
            b.Text = text;
            b.Click += click;
            return b;
        }

        /// <summary>
        /// Columns are not sortable, so the grid keeps catalog order.
        /// </summary>
        private static DataGridViewTextBoxColumn CreateColumn(string name, string header, bool readOnly, float fillWeight)
        {
            return new DataGridViewTextBoxColumn
            {
                Name = name,
                HeaderText = header,
                ReadOnly = readOnly,
                FillWeight = fillWeight,
                SortMode = DataGridViewColumnSortMode.NotSortable
            };
        }

        /// <summary>
        /// Add order matters for docking: the grid is added first and fills the space left by the
        /// bottom status label and the top button panel added after it.
        /// </summary>
        private void InitializeComponent()
        {
            flowButtons = new FlowLayoutPanel();
            btnRead = CreateButton("btnRead", "读取", 0, btnRead_Click);
            btnWrite = CreateButton("btnWrite", "写入", 1, btnWrite_Click);
            btnSaveEeprom = CreateButton("btnSaveEeprom", "保存EEPROM", 2, btnSaveEeprom_Click);
            btnFactoryReset = CreateButton("btnFactoryReset", "恢复出厂", 3, btnFactoryReset_Click);
            btnImport = CreateButton("btnImport", "导入", 4, btnImport_Click);
            btnExport = CreateButton("btnExport", "导出", 5, btnExport_Click);
            lblStatus = new LabelX();
            dgvParameters = new DataGridViewX();
            colParamId = CreateColumn("colParamId", "编号", true, 60F);
            colName = CreateColumn("colName", "名称", true, 180F);
            colValue = CreateColumn("colValue", "设定值", false, 80F);
            colCurrent = CreateColumn("colCurrent", "当前值", true, 80F);
            colDefault = CreateColumn("colDefault", "默认值", true, 80F);
            colMin = CreateColumn("colMin", "最小值", true, 80F);
            colMax = CreateColumn("colMax", "最大值", true, 80F);
            colUnit = CreateColumn("colUnit", "单位", true, 60F);
            flowButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dgvParameters).BeginInit();
            SuspendLayout();
            // 
            // flowButtons
            // 
            flowButtons.AutoSize = true;
            flowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowButtons.Dock = DockStyle.Top;
            flowButtons.Name = "flowButtons";
            flowButtons.Padding = new Padding(3);
            flowButtons.Controls.Add(btnRead);
            flowButtons.Controls.Add(btnWrite);
            flowButtons.Controls.Add(btnSaveEeprom);
            flowButtons.Controls.Add(btnFactoryReset);
            flowButtons.Controls.Add(btnImport);
            flowButtons.Controls.Add(btnExport);
            // 
            // lblStatus
            // 
            lblStatus.BackgroundStyle.CornerType = eCornerType.Square;
            lblStatus.Dock = DockStyle.Bottom;
            lblStatus.Name = "lblStatus";
            lblStatus.Padding = new Padding(3, 0, 3, 0);
            lblStatus.Size = new Size(800, 22);
            lblStatus.Text = string.Empty;
            // 
            // dgvParameters
            // 
            dgvParameters.AllowUserToAddRows = false;
            dgvParameters.AllowUserToDeleteRows = false;
            dgvParameters.AllowUserToResizeRows = false;
            dgvParameters.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dgvParameters.BackgroundColor = SystemColors.Window;
            dgvParameters.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvParameters.Columns.AddRange(new DataGridViewColumn[] { colParamId, colName, colValue, colCurrent, colDefault, colMin, colMax, colUnit });
            dgvParameters.Dock = DockStyle.Fill;
            dgvParameters.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            dgvParameters.Name = "dgvParameters";
            dgvParameters.RowHeadersVisible = false;
            dgvParameters.SelectionMode = DataGridViewSelectionMode.CellSelect;
            dgvParameters.TabIndex = 6;
            dgvParameters.CellEndEdit += new DataGridViewCellEventHandler(dgvParameters_CellEndEdit);
            dgvParameters.CellDoubleClick += new DataGridViewCellEventHandler(dgvParameters_CellDoubleClick);
            // 
            // ConfigParameterForm
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(900, 560);
            Controls.Add(dgvParameters);
            Controls.Add(lblStatus);
            Controls.Add(flowButtons);
            Name = "ConfigParameterForm";
            Text = "参数";
            flowButtons.ResumeLayout(false);
            flowButtons.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dgvParameters).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
