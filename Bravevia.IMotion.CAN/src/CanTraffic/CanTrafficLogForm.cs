/*
 * Shows the CAN frames held by a CanTrafficRecorder in a virtual-mode grid, with direction,
 * protocol and frame-ID filters in a strip laid over the matching grid columns. While a capture
 * session is open, a 120 ms timer copies the recorder's snapshot into _snapshot, filters it into
 * _displayRows, sets RowCount and may scroll to the last row. The grid then pulls each cell from
 * _displayRows through CellValueNeeded. Sessions open on Load, Start or host calls and close on
 * Stop or FormClosed, with _captureSessionActive keeping begin and end calls paired. Grid column
 * width and order changes are mirrored into the filter strip, except during a border drag.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Device;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Ic = Bravevia.IMotion.CAN.Localization.Ican;

namespace Bravevia.IMotion.CAN.CanTraffic;

/// <summary>
/// CAN 原始报文：虚拟列表显示 <see cref="CanTrafficRecorder"/> 快照（旧版与 CAN-FD 等）。
/// 窗口关闭时结束本窗口的录制会话。
/// </summary>
public sealed class CanTrafficLogForm : CanOffice2007FormBase, Bravevia.IMotion.CAN.Common.IMainFormHostedPanel
{
    // 数据型列宽（等宽字体 + 表头）
    private const int WidthLengthColumn = 46;

    /// <summary>
    /// These widths serve as each column's MinimumWidth and initial Width. The analyzer column gets
    /// only a MinimumWidth. The filter strip's starting absolute widths repeat the same numbers.
    /// </summary>
    private const int WidthDirectionColumn = 66;

    private const int WidthProtocolColumn = 66;

    private const int WidthTimeColumn = 140;

    private const int WidthIdColumn = 72;

    private const int WidthAnalyzerColumn = 100;

    /// <summary>
    /// Height of the filter strip docked above the grid; the grid's designer Y position starts at
    /// this offset.
    /// </summary>
    private const int FilterStripRowHeight = 28;

    /// <summary>
    /// Also used as the fixed height of every grid row in Grid_RowHeightInfoNeeded, so data rows
    /// and filter controls share one height.
    /// </summary>
    private const int FilterStripControlHeight = 22;

    /// <summary>筛选项索引：全部（0）；方向 1=Rx，2=Tx；协议仅全部或具体项。</summary>
    private const int FilterIndexAll = 0;

    /// <summary>
    /// Set once by the constructor. Every Begin/End session, Clear and GetSnapshot call in this
    /// form goes to this recorder.
    /// </summary>
    private readonly CanTrafficRecorder _recorder;
    /// <summary>
    /// Latest full snapshot pulled by the timer; RebuildDisplayRows only reads it and never edits
    /// it.
    /// </summary>
    private CanTrafficLogRow[] _snapshot = new CanTrafficLogRow[0];
    /// <summary>按筛选条件得到的展示行（与虚拟列表 <c>RowCount</c> 一致）；<see cref="Grid_CellValueNeeded"/> 只认此数组。</summary>
    private CanTrafficLogRow[] _displayRows = new CanTrafficLogRow[0];
    /// <summary>本会话是否已向录制器挂接报文；关窗或停止时 <see cref="ApplyCaptureRunning(bool)"/>(false) 会调用 <see cref="CanTrafficRecorder.EndCaptureSession"/>。</summary>
    private bool _captureSessionActive;
    /// <summary>用户未处于「已滚到底」时不因新数据自动跳底。</summary>
    private bool _scrollStickToEnd = true;
    /// <summary>
    /// 在 <see cref="Form.OnResizeBegin"/>～<see cref="Form.OnResizeEnd"/> 之间为 true，暂停根据「宽度变更」去贴顶部筛选条，
    /// 避免拖边框时与 DataGridViewX 的 <see cref="System.Windows.Forms.DataGridView.ColumnWidthChanged"/> 相互反馈。
    /// </summary>
    private bool _suppressFilterStripAlign;

    /// <summary>
    /// At design time this creates a throwaway recorder; at run time
    /// ResolveRecorderForConstruction(null) throws ArgumentNullException.
    /// </summary>
    public CanTrafficLogForm()
        : this(ResolveRecorderForConstruction(null), _designerOverloadDummy: false)
    {
    }

    public CanTrafficLogForm(CanTrafficRecorder recorder)
        : this(ResolveRecorderForConstruction(recorder), _designerOverloadDummy: false)
    {
    }

    /// <param name="_designerOverloadDummy">仅用于与 <see cref="CanTrafficLogForm()"/> / <see cref="CanTrafficLogForm(CanTrafficRecorder)"/> 区分重载签名。</param>
    private CanTrafficLogForm(CanTrafficRecorder recorder, bool _designerOverloadDummy)
    {
        _recorder = recorder;
        InitializeComponent();
        // Must follow InitializeComponent, because styling and item filling touch controls that
        // the designer code creates.
        ApplyDesignerControlChrome();
        // Setting the combos' SelectedIndex here raises SelectedIndexChanged, which runs
        // ApplyFilterToGrid against the still-empty snapshot.
        InitializeFilterComboItems();
    }

    /// <summary>
    /// Returns the given recorder if non-null. When LicenseManager reports design time it returns a
    /// new recorder, so the designer can build the form. Otherwise it throws.
    /// </summary>
    private static CanTrafficRecorder ResolveRecorderForConstruction(CanTrafficRecorder? recorder)
    {
        if (recorder != null)
        {
            return recorder;
        }

        if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
        {
            return new CanTrafficRecorder();
        }

        throw new ArgumentNullException(nameof(recorder));
    }

    private void ApplyDesignerControlChrome()
    {
        ApplyStandardCheckBoxX(chkScroll);
        ApplyStandardButtonX(btnStart);
        ApplyStandardButtonX(btnStop);
        ApplyStandardButtonX(btnClear);
        ApplyStandardComboBoxEx(cboFilterDirection);
        ApplyStandardComboBoxEx(cboFilterProtocol);
    }

    private void InitializeFilterComboItems()
    {
        // Selections are read before Clear drops them, so a language switch keeps the user's
        // filters. On the first call both combos are empty and report -1, which falls back to
        // FilterIndexAll below.
        int dirSel = cboFilterDirection?.SelectedIndex ?? 0;
        int protoSel = cboFilterProtocol?.SelectedIndex ?? 0;
        cboFilterDirection.Items.Clear();
        cboFilterDirection.Items.AddRange(new object[]
        {
            Ic.T("ICAN.CanLog.Filter.All"),
            Ic.T("ICAN.CanLog.Dir.Receive"),
            Ic.T("ICAN.CanLog.Dir.Transmit"),
        });
        // Keeps the saved index only if it is still inside the rebuilt list. For example, a saved
        // 2 (Transmit) stays 2, while -1 becomes 0.
        cboFilterDirection.SelectedIndex = dirSel >= 0 && dirSel < cboFilterDirection.Items.Count ? dirSel : FilterIndexAll;
        cboFilterProtocol.Items.Clear();
        // The items after All are literal, not localized, because RowMatchesFilters compares the
        // selected text ordinally with each row's Protocol string.
        cboFilterProtocol.Items.AddRange(new object[]
        {
            Ic.T("ICAN.CanLog.Filter.All"),
            "CANFD",
            "CANFD+BRS",
        });
        cboFilterProtocol.SelectedIndex = protoSel >= 0 && protoSel < cboFilterProtocol.Items.Count ? protoSel : FilterIndexAll;
    }

    /// <summary>
    /// 切换界面语言时调用：重建筛选项文案并重绘表格。
    /// </summary>
    protected override void ApplyIcanLocalizedResourcesCore()
    {
        // Rebuilt items keep their selections by index. Invalidate repaints the direction column,
        // whose text GetRowCellValue localizes at paint time.
        InitializeFilterComboItems();
        grid.Invalidate();
    }

    private void BtnStart_Click(object sender, EventArgs e)
    {
        ApplyCaptureRunning(true);
    }

    private void BtnStop_Click(object sender, EventArgs e)
    {
        ApplyCaptureRunning(false);
    }

    private void BtnClear_Click(object sender, EventArgs e)
    {
        // Only the recorder's buffer is cleared; _captureSessionActive and the timer are left as
        // they are.
        _recorder.Clear();
        // 立刻看到表格变空：不依赖下一次 120ms 计时器（避免清空后仍显示旧行）
        ApplyEmptySnapshotToGrid();
    }

    /// <summary>
    /// 清空缓冲后立即同步内存快照与筛选行，虚拟表格 <c>RowCount</c> 归零，画面不滞留旧行。
    /// </summary>
    private void ApplyEmptySnapshotToGrid()
    {
        _snapshot = new CanTrafficLogRow[0];
        _displayRows = new CanTrafficLogRow[0];
        // RowCount is assigned only when it differs, which avoids resetting the grid when it is
        // already empty.
        if (grid.RowCount != 0)
        {
            grid.RowCount = 0;
        }

        grid.Invalidate();
    }

    /// <param name="running">为 true 时录制；否则停止。</param>
    private void ApplyCaptureRunning(bool running)
    {
        if (running)
        {
            // The flag makes repeated start requests from Load, Start or EnsureCaptureRunning open
            // a single session. Stop and close end it only once.
            if (!_captureSessionActive)
            {
                _recorder.BeginCaptureSession();
                _captureSessionActive = true;
            }
        }
        else
        {
            if (_captureSessionActive)
            {
                _recorder.EndCaptureSession();
                _captureSessionActive = false;
            }
        }

        // The buttons follow the requested state even when the session state did not change.
        btnStart.Enabled = !running;
        btnStop.Enabled = running;
        SyncRefreshTimerFromCaptureState();
    }

    /// <summary>
    /// 录制会话进行中时启动刷新计时器，否则停止；
    /// <see cref="RefreshTimer_Tick"/> 内在不可见/无 Handle 时早退。
    /// </summary>
    private void SyncRefreshTimerFromCaptureState()
    {
        // Guards calls that arrive after disposal or before the timer exists.
        if (refreshTimer == null || IsDisposed)
        {
            return;
        }

        if (_captureSessionActive)
        {
            refreshTimer.Start();
        }
        else
        {
            refreshTimer.Stop();
        }
    }

    private void CanTrafficLogForm_Load(object sender, EventArgs e)
    {
        // Capture starts as soon as the form loads, without pressing Start.
        ApplyCaptureRunning(true);
    }

    private void CanTrafficLogForm_Shown(object sender, EventArgs e)
    {
        // The first full alignment happens here, because SyncFilterStripToGrid returns early until
        // both the grid and the strip have handles.
        SyncFilterStripToGrid();
    }

    private void CanTrafficLogForm_FormClosed(object sender, FormClosedEventArgs e)
    {
        ApplyCaptureRunning(false);
        // This explicit Stop covers the case where SyncRefreshTimerFromCaptureState returned early
        // because IsDisposed was already true.
        refreshTimer.Stop();
        // Clears the flag in case the form closes between OnResizeBegin and OnResizeEnd.
        _suppressFilterStripAlign = false;
    }

    /// <summary>用户拖边框调整尺寸期间不对齐筛选条，结束后由 <see cref="OnResizeEnd"/> 统一对齐。</summary>
    protected override void OnResizeBegin(EventArgs e)
    {
        // Set before base runs, so width changes during the drag are ignored by
        // PostFilterStripColumnSync.
        _suppressFilterStripAlign = true;
        base.OnResizeBegin(e);
    }

    protected override void OnResizeEnd(EventArgs e)
    {
        base.OnResizeEnd(e);
        _suppressFilterStripAlign = false;
        // One full width-and-placement pass replaces all the per-column updates skipped during the
        // drag.
        SyncFilterStripToGrid();
    }

    /// <summary>
    /// 确保已向录制器挂接报文（可从其他线程调用，会转到界面线程执行）。
    /// </summary>
    public void EnsureCaptureRunning()
    {
        if (IsDisposed)
        {
            return;
        }

        // Cross-thread callers are re-queued onto the UI thread with BeginInvoke, which does not
        // wait. The same method then runs again there and takes the direct path.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(EnsureCaptureRunning));
            return;
        }

        ApplyCaptureRunning(true);
    }

    /// <summary>
    /// 由宿主在面板显示/隐藏时调用：激活时确保录制并重新对齐筛选条，随后按录制状态同步刷新计时器。
    /// </summary>
    public void SetHostedActive(bool active)
    {
        // Deactivation does not end the session. The final sync keeps the timer running while a
        // session is open, and while the form is hidden RefreshTimer_Tick only updates rows
        // without painting.
        if (active)
        {
            EnsureCaptureRunning();
            if (IsHandleCreated && !IsDisposed)
            {
                // 切卡返回常会触发一次布局/滚动条出现变化：再对齐一次筛选头
                SyncFilterStripToGrid();
            }
        }

        SyncRefreshTimerFromCaptureState();
    }

    private void FilterCombo_SelectionChanged(object sender, EventArgs e)
    {
        // Each selection change refilters the current snapshot at once instead of waiting for the
        // next tick.
        ApplyFilterToGrid();
    }

    private void FilterText_TextChanged(object sender, EventArgs e)
    {
        ApplyFilterToGrid();
    }

    /// <summary>
    /// 根据下拉/文本框重建 <see cref="_displayRows"/> 并设置 <c>RowCount</c>。
    /// </summary>
    private void ApplyFilterToGrid()
    {
        RebuildDisplayRows();
        ApplyDisplayRowCountToGrid();
        grid.Invalidate();
    }

    /// <summary>
    /// Negative indices count as All, just like index 0; -1 means no selection.
    /// </summary>
    private static bool IsFilterAll(int selectedIndex) => selectedIndex <= FilterIndexAll;

    private void RebuildDisplayRows()
    {
        // A missing control counts as no filter.
        int dirSel = cboFilterDirection?.SelectedIndex ?? FilterIndexAll;
        int protoSel = cboFilterProtocol?.SelectedIndex ?? FilterIndexAll;
        string needleFrame = (txtFilterFrameId?.Text ?? string.Empty).Trim();
        // The field is read once into a local, so the whole pass works on the same snapshot.
        var full = _snapshot;
        if (full.Length == 0)
        {
            _displayRows = new CanTrafficLogRow[0];
            return;
        }

        // 三筛选全为“全部/空”时仍为原数组引用：省去再拷一遍大数组与 GC
        if (IsFilterAll(dirSel) && IsFilterAll(protoSel) && IsFilterAll(needleFrame))
        {
            _displayRows = full;
            return;
        }

        // Capacity covers the case where every row passes, so the list never grows. The result is
        // then copied into a right-sized array.
        var list = new List<CanTrafficLogRow>(full.Length);
        for (int i = 0; i < full.Length; i++)
        {
            if (RowMatchesFilters(full[i], dirSel, protoSel, needleFrame))
            {
                list.Add(full[i]);
            }
        }

        _displayRows = list.ToArray();
    }

    private static bool IsFilterAll(string text)
    {
        // Whitespace-only ID text counts as no filter.
        return string.IsNullOrWhiteSpace(text);
    }

    private string GetFilterComboText(ComboBoxEx cbo)
    {
        // Uses the visible text rather than the item, so protocol matching depends on the exact
        // strings added in InitializeFilterComboItems.
        string? t = cbo?.Text;
        return (t ?? string.Empty).Trim();
    }

    private bool RowMatchesFilters(
        CanTrafficLogRow row,
        int directionIndex,
        int protocolIndex,
        string needleFrameId)
    {
        // With any filter active, null rows are excluded here.
        if (row == null)
        {
            return false;
        }

        if (!IsFilterAll(directionIndex))
        {
            // 索引2=发送 → 发送=是(Tx)；索引1=接收 → 发送=否(Rx)
            bool wantTransmit = directionIndex == 2;
            if (row.IsTransmit != wantTransmit)
            {
                return false;
            }
        }

        if (!IsFilterAll(protocolIndex))
        {
            // Example: selecting "CANFD+BRS" keeps only rows whose Protocol is exactly
            // "CANFD+BRS". A row with "CANFD" is dropped, and so is a row whose text differs only
            // in case.
            string sel = GetFilterComboText(cboFilterProtocol);
            if (!string.Equals(row.Protocol, sel, StringComparison.Ordinal))
            {
                return false;
            }
        }

        // Example: the needle "1a" matches IdHex "1A3" and "71A", because the test is a
        // case-insensitive substring match anywhere in the ID text.
        if (!IsFilterAll(needleFrameId))
        {
            string h = row.IdHex ?? string.Empty;
            // 不区分大小写的子串匹配
            if (h.IndexOf(needleFrameId, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }
        }

        return true;
    }

    private void ApplyDisplayRowCountToGrid()
    {
        // RowCount decides which row indices the virtual grid asks for, so it must equal
        // _displayRows.Length.
        int n = _displayRows.Length;
        if (grid.RowCount != n)
        {
            grid.RowCount = n;
        }
    }

    // ---------- 筛选行与 DataGridViewX 列对齐 ----------

    /// <summary>列宽变化是否需要重新对齐筛选条；数据列与长度列不参与。</summary>
    private static bool DoesColumnChangeAffectFilterStrip(DataGridViewColumn? changed)
    {
        if (changed == null)
        {
            return false;
        }

        // colLen and colData follow colId in the designer order, so resizing them moves no filter
        // cell while that order holds. colAnalyzer and colTime come before the filter columns and
        // shift them.
        switch (changed.Name)
        {
            case "colData":
                return false;
            case "colLen":
                return false;
            case "colAnalyzer":
            case "colTime":
            case "colDir":
            case "colProto":
            case "colId":
                return true;
            default:
                return false;
        }
    }

    /// <summary>列展示序变化是否需要重新对齐筛选条；<c>colData</c>/<c>colLen</c> 仅在不位于帧 ID 列之后时才需要。</summary>
    private bool DoesColumnDisplayIndexChangeAffectFilterStrip(DataGridViewColumn? changed)
    {
        if (changed == null)
        {
            return false;
        }

        // Example: in the default order colId has DisplayIndex 4 and colData has 6. Moving colData
        // to 5 returns false. Dragging colData to 1 puts it before colId and triggers a full
        // realignment.
        if (changed.Name == "colData")
        {
            var id = grid.Columns["colId"];
            return id != null && !(changed.DisplayIndex > id.DisplayIndex);
        }

        if (changed.Name == "colLen")
        {
            var id = grid.Columns["colId"];
            return id != null && !(changed.DisplayIndex > id.DisplayIndex);
        }

        return DoesColumnChangeAffectFilterStrip(changed);
    }

    /// <summary>
    /// 某列宽度变化后，需要更新宽度的筛选格所对应的网格列。
    /// </summary>
    private IEnumerable<DataGridViewColumn> GetFilterColumnsToLayoutAfterWidthChange(DataGridViewColumn changed)
    {
        if (changed == null)
        {
            yield break;
        }

        // Strip widths are keyed by DisplayIndex. A change in one of the first three columns
        // returns the changed column plus colDir, colProto and colId. colDir can appear twice, in
        // which case its width is simply written twice.
        switch (changed.Name)
        {
            case "colAnalyzer":
            case "colTime":
            case "colDir":
                yield return changed;
                yield return grid.Columns["colDir"]!;
                yield return grid.Columns["colProto"]!;
                yield return grid.Columns["colId"]!;
                yield break;
            // Resizing colProto updates colProto and the colId cell after it.
            case "colProto":
                yield return grid.Columns["colProto"]!;
                yield return grid.Columns["colId"]!;
                yield break;
            case "colId":
                yield return changed;
                yield break;
            default:
                yield break;
        }
    }

    /// <summary>
    /// 按网格各列的展示序与宽度同步筛选条分格宽度，并把筛选框放入对应列的分格。
    /// </summary>
    private void SyncFilterStripToGrid()
    {
        SyncFilterStripToGrid(null);
    }

    private void SyncFilterStripToGrid(IEnumerable<DataGridViewColumn>? widthColumnsOnly)
    {
        // Needs both handles, because it reads live column widths and lays out the strip. Before
        // Shown it just returns.
        if (tableFilterStrip == null || grid == null || IsDisposed || grid.IsDisposed || !grid.IsHandleCreated
            || !tableFilterStrip.IsHandleCreated)
        {
            return;
        }

        if (grid.Columns.Count == 0)
        {
            return;
        }

        tableFilterStrip.SuspendLayout();
        try
        {
            // Gives the strip one cell column per grid column, so cell i can mirror the grid
            // column at display position i.
            EnsureTableFilterStripColumnCount(grid.Columns.Count);
            if (widthColumnsOnly == null)
            {
                // Full pass: each display position 0..n-1 gets the width of the column that holds
                // it. Example: if colId is dragged to position 0, strip cell 0 gets colId's width
                // of 72.
                for (int i = 0; i < grid.Columns.Count; i++)
                {
                    var col = GetGridColumnByDisplayIndex(i);
                    if (col != null)
                    {
                        SetTableFilterStripColumnWidth(i, col);
                    }
                }

                // Only the full pass moves the filter controls; width-only passes leave cell
                // positions alone.
                PlaceFilterControlsByGridDisplayIndex();
            }
            else if (widthColumnsOnly != null)
            {
                // 列宽变化：只更新相关列的宽度
                foreach (var col in widthColumnsOnly)
                {
                    if (col != null)
                    {
                        // Uses the column's current DisplayIndex, so the width lands in the strip
                        // cell under that column wherever it now sits.
                        SetTableFilterStripColumnWidth(col.DisplayIndex, col);
                    }
                }
            }
        }
        finally
        {
            // ResumeLayout(false) defers layout, so the single PerformLayout below applies all
            // style changes together.
            tableFilterStrip.ResumeLayout(false);
        }

        tableFilterStrip.PerformLayout();
    }

    private void EnsureTableFilterStripColumnCount(int columnCount)
    {
        while (tableFilterStrip.ColumnCount < columnCount)
        {
            // 先以绝对宽度占位
            tableFilterStrip.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50f));
            // The placeholder width of 50 is overwritten on the next full pass by
            // SetTableFilterStripColumnWidth.
            tableFilterStrip.ColumnCount++;
        }

        // Shrinks from the last column and removes its style too, so ColumnStyles stays
        // index-aligned with the columns.
        while (tableFilterStrip.ColumnCount > columnCount)
        {
            int n = tableFilterStrip.ColumnCount - 1;
            tableFilterStrip.ColumnCount = n;
            if (tableFilterStrip.ColumnStyles.Count > n)
            {
                tableFilterStrip.ColumnStyles.RemoveAt(n);
            }
        }
    }

    private void SetTableFilterStripColumnWidth(int displayIndex, DataGridViewColumn gridColumn)
    {
        // Display indices outside the strip's columns are ignored.
        if (displayIndex < 0 || displayIndex >= tableFilterStrip.ColumnCount || gridColumn == null)
        {
            return;
        }

        // 使用绝对宽度，与网格列宽一致
        tableFilterStrip.ColumnStyles[displayIndex].SizeType = SizeType.Absolute;
        // Negative widths clamp to 0.
        tableFilterStrip.ColumnStyles[displayIndex].Width = Math.Max(0, gridColumn.Width);
    }

    private DataGridViewColumn? GetGridColumnByDisplayIndex(int displayIndex)
    {
        // Linear scan; returns null when no column holds that display index.
        foreach (DataGridViewColumn c in grid.Columns)
        {
            if (c.DisplayIndex == displayIndex)
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// 将各筛选框放在与其数据列<strong>同一展示序</strong>的分格里。
    /// </summary>
    private void PlaceFilterControlsByGridDisplayIndex()
    {
        // Only these three columns host filter controls; the other strip cells stay empty.
        PlaceFilterControlInColumn(cboFilterDirection, "colDir");
        PlaceFilterControlInColumn(cboFilterProtocol, "colProto");
        PlaceFilterControlInColumn(txtFilterFrameId, "colId");
    }

    /// <summary>放在 <paramref name="columnName"/> 的展示序分格；列不存在时隐藏筛选框。</summary>
    private void PlaceFilterControlInColumn(Control filter, string columnName)
    {
        if (filter == null)
        {
            return;
        }

        var col = grid.Columns[columnName];
        if (col == null)
        {
            // A missing column hides its filter instead of leaving it in a stale cell.
            filter.Visible = false;
            return;
        }

        // Row is always 0, because the strip has a single row.
        tableFilterStrip.SetCellPosition(filter, new TableLayoutPanelCellPosition(col.DisplayIndex, 0));
        filter.Visible = true;
    }

    /// <summary><paramref name="columnsToLayout"/> 为 null 时全量对齐，否则只更新给定列的宽度；拖边框期间不执行。</summary>
    private void PostFilterStripColumnSync(IEnumerable<DataGridViewColumn>? columnsToLayout)
    {
        // Returns silently before the handle exists or while the grid has no columns. During a
        // border drag it also returns, and OnResizeEnd later does the full pass.
        if (IsHandleCreated && !IsDisposed && grid != null && grid.Columns.Count != 0)
        {
            if (_suppressFilterStripAlign)
            {
                return;
            }

            SyncFilterStripToGrid(columnsToLayout);
        }
    }

    private void PostFilterStripColumnSync()
    {
        PostFilterStripColumnSync(null);
    }

    private void Grid_ColumnWidthChanged(object? sender, DataGridViewColumnEventArgs e)
    {
        // Data, length, unnamed and null columns return early without layout work.
        if (!DoesColumnChangeAffectFilterStrip(e?.Column))
        {
            return;
        }

        // 拖边框结束由 OnResizeEnd 再全量对齐
        var toLayout = new List<DataGridViewColumn>();
        // Null results from lookups of missing columns are dropped.
        foreach (var c in GetFilterColumnsToLayoutAfterWidthChange(e.Column))
        {
            if (c != null)
            {
                toLayout.Add(c);
            }
        }

        if (toLayout.Count == 0)
        {
            return;
        }

        // Width-only pass: control positions stay as they are, because column order did not
        // change.
        PostFilterStripColumnSync((IEnumerable<DataGridViewColumn>)toLayout);
    }

    private void Grid_ColumnDisplayIndexChanged(object? sender, DataGridViewColumnEventArgs e)
    {
        // 用户在 DataGridView 上拖表头换的是「展示序」；筛选 TLP 需要与之同步
        if (!DoesColumnDisplayIndexChangeAffectFilterStrip(e?.Column))
        {
            return;
        }

        // Order changes need the full pass, because both cell widths and filter control positions
        // follow DisplayIndex.
        PostFilterStripColumnSync();
    }

    /// <summary>数据列单元格上双击：查看完整 DATA。</summary>
    private void Grid_CellDoubleClick(object? sender, DataGridViewCellEventArgs e)
    {
        // Clicks on the header row or row-header area have negative indices and are ignored.
        if (e.RowIndex < 0 || e.ColumnIndex < 0)
        {
            return;
        }

        // Compares by Name, so the dialog still opens after the data column has been reordered.
        if (grid.Columns[e.ColumnIndex].Name != "colData")
        {
            return;
        }

        // e.RowIndex indexes the filtered rows the grid paints from. The bound check covers a tick
        // that shrank the array.
        var rows = _displayRows;
        if (e.RowIndex >= rows.Length)
        {
            return;
        }

        string dataHex = rows[e.RowIndex].DataHex ?? string.Empty;
        // The dialog number is 1-based, so the first visible row shows as 1.
        ShowFullDataDialog(dataHex, e.RowIndex + 1);
    }

    private void ShowFullDataDialog(string dataHex, int displayRowNumber)
    {
        string title = Ic.F("ICAN.CanLog.Fmt.DataDialogTitle", displayRowNumber);
        Bravevia.IMotion.CAN.Parameter.ParameterCatalogValueReviewForm.ShowReadOnlyDetails(this, title, dataHex);
    }

    private static readonly Color TransmitRowBackColor = Color.FromArgb(0xFF, 0xFC, 0xDC);

    private static readonly Color ReceiveRowBackColor = Color.FromArgb(0xE0, 0xEC, 0xFF);

    private void Grid_CellFormatting(object? sender, DataGridViewCellFormattingEventArgs e)
    {
        if (e.RowIndex < 0)
        {
            return;
        }

        var rows = _displayRows;
        if (e.RowIndex >= rows.Length)
        {
            return;
        }

        // A row's background depends only on IsTransmit, so filtering or scrolling never changes a
        // frame's color.
        e.CellStyle.BackColor = rows[e.RowIndex].IsTransmit ? TransmitRowBackColor : ReceiveRowBackColor;
    }

    private void Grid_RowHeightInfoNeeded(object? sender, DataGridViewRowHeightInfoNeededEventArgs e)
    {
        // Every row gets the same fixed height as the filter controls.
        e.Height = FilterStripControlHeight;
        e.MinimumHeight = FilterStripControlHeight;
    }

    private void Grid_CellValueNeeded(object? sender, DataGridViewCellValueEventArgs e)
    {
        // 必须用筛选后的 _displayRows，不可用全量 _snapshot 按 e.RowIndex 取行
        var rows = _displayRows;
        // Out-of-range requests get an empty string instead of throwing.
        if (e.RowIndex < 0 || e.RowIndex >= rows.Length)
        {
            e.Value = string.Empty;
            return;
        }

        // Dispatches on the column's Name rather than its index, so reordered columns still show
        // the right field.
        e.Value = GetRowCellValue(rows[e.RowIndex], grid.Columns[e.ColumnIndex].Name);
    }

    private object? GetRowCellValue(CanTrafficLogRow r, string? columnName)
    {
        if (r == null)
        {
            return string.Empty;
        }

        switch (columnName)
        {
            case "colAnalyzer":
                return r.AnalyzerSource;
            case "colTime":
                return r.TimeText;
            case "colDir":
                // The direction text is resolved on every paint, so it follows the current UI
                // language after an Invalidate.
                return r.IsTransmit ? Ic.T("ICAN.CanLog.Dir.Transmit") : Ic.T("ICAN.CanLog.Dir.Receive");
            case "colProto":
                return r.Protocol;
            case "colId":
                return r.IdHex;
            case "colLen":
                return r.DlcText;
            case "colData":
                return r.DataHex;
            default:
                return string.Empty;
        }
    }

    private void ChkScroll_CheckedChanged(object? sender, EventArgs e)
    {
        // Re-checking the box makes the next tick jump to the last row. Unchecking leaves the flag
        // alone, because the timer auto-scrolls only while the box is checked.
        if (chkScroll.Checked)
        {
            _scrollStickToEnd = true;
        }
    }

    /// <summary>
    /// 纵向滚动后根据视区位置决定下一拍新数据是否自动贴到末行。
    /// </summary>
    private void Grid_Scroll(object? sender, ScrollEventArgs e)
    {
        if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
        {
            // 横滚不影响「末行是否还可见」
            return;
        }

        if (e.ScrollOrientation != ScrollOrientation.VerticalScroll)
        {
            return;
        }

        UpdateScrollStickFromViewport();
    }

    /// <summary>
    /// 判断当前视区是否算「贴在最新一行」；未勾选「滚动显示」或无行时视为贴底。
    /// </summary>
    private void UpdateScrollStickFromViewport()
    {
        if (!chkScroll.Checked)
        {
            _scrollStickToEnd = true;
            return;
        }

        // grid.RowCount tracks _displayRows.Length.
        int n = grid.RowCount;
        if (n <= 0)
        {
            _scrollStickToEnd = true;
            return;
        }

        int last = n - 1;
        try
        {
            int first = grid.FirstDisplayedScrollingRowIndex;
            int visible = grid.DisplayedRowCount(false);
            // The view counts as at the end when the visible block reaches within two rows of the
            // last one. Example: with 100 rows the last index is 99. First 80 with 17 visible
            // gives 97 >= 97, so the view sticks. First 70 gives 87, so it does not.
            _scrollStickToEnd = first + visible >= last - 2;
        }
        catch (InvalidOperationException)
        {
            // 视区尚未就绪时保持原判据
        }
    }

    /// <summary>
    /// 拉快照并重建筛选行；仅当本表可见时才 <see cref="Control.Invalidate()"/> 与滚动到末行。
    /// </summary>
    private void RefreshTimer_Tick(object? sender, EventArgs e)
    {
        if (IsDisposed || !IsHandleCreated)
        {
            return;
        }

        // Each tick replaces _snapshot with the array that GetSnapshot returns.
        _snapshot = _recorder.GetSnapshot();
        // 不可见时也保持筛选结果与行数最新
        RebuildDisplayRows();
        ApplyDisplayRowCountToGrid();

        // While hidden, the row count stays current but there is no repaint or auto-scroll.
        if (!Visible)
        {
            return;
        }

        grid.Invalidate();
        int n = _displayRows.Length;
        if (chkScroll.Checked && n > 0 && _scrollStickToEnd)
        {
            try
            {
                // Putting the last index first scrolls the newest row into view.
                grid.FirstDisplayedScrollingRowIndex = n - 1;
            }
            catch (ArgumentOutOfRangeException)
            {
                // 行/列未就绪时可能抛出，忽略
            }
        }
    }

    /// <summary>
    /// 开启 <c>WS_EX_COMPOSITED</c> 双缓冲，减轻 120ms 级高频刷新时的闪烁。
    /// </summary>
    protected override CreateParams CreateParams
    {
        get
        {
            var cp = base.CreateParams;
            cp.ExStyle |= 0x02000000;
            return cp;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // refreshTimer was created with components as its container, so disposing components also
        // disposes the timer.
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private IContainer components = null;
    private TableLayoutPanel tableTop;
    private CheckBoxX chkScroll;
    private ButtonX btnStart;
    private ButtonX btnStop;
    private ButtonX btnClear;
    private TableLayoutPanel tableGridHost;
    private Panel panelGridInset;
    /// <summary>
    /// Single-row strip whose cell columns mirror the grid columns by DisplayIndex. Its
    /// ColumnStyles and ColumnCount change at run time.
    /// </summary>
    private TableLayoutPanel tableFilterStrip;
    private ComboBoxEx cboFilterDirection;
    private ComboBoxEx cboFilterProtocol;
    private TextBoxX txtFilterFrameId;
    private DataGridViewX grid;
    private DataGridViewTextBoxColumn colAnalyzer;
    private DataGridViewTextBoxColumn colTime;
    private DataGridViewTextBoxColumn colDir;
    private DataGridViewTextBoxColumn colProto;
    private DataGridViewTextBoxColumn colId;
    private DataGridViewTextBoxColumn colLen;
    private DataGridViewTextBoxColumn colData;
    /// <summary>
    /// Ticks every 120 ms, but only while a capture session is open.
    /// </summary>
    private System.Windows.Forms.Timer refreshTimer;

    /// <summary>
    /// Docking runs in reverse add order: tableTop is added last, so it docks at the top and
    /// tableGridHost fills the rest. Likewise tableFilterStrip docks above the grid inside
    /// panelGridInset. The strip starts with seven absolute widths matching the grid columns, and
    /// its filter controls sit in cells 2, 3 and 4, under colDir, colProto and colId. The grid runs
    /// in VirtualMode, so it holds no row data and requests every cell through CellValueNeeded.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        var gridCellStyle = new DataGridViewCellStyle();
        tableTop = new TableLayoutPanel();
        chkScroll = new CheckBoxX();
        btnStart = new ButtonX();
        btnStop = new ButtonX();
        btnClear = new ButtonX();
        tableGridHost = new TableLayoutPanel();
        panelGridInset = new Panel();
        grid = new DataGridViewX();
        colAnalyzer = new DataGridViewTextBoxColumn();
        colTime = new DataGridViewTextBoxColumn();
        colDir = new DataGridViewTextBoxColumn();
        colProto = new DataGridViewTextBoxColumn();
        colId = new DataGridViewTextBoxColumn();
        colLen = new DataGridViewTextBoxColumn();
        colData = new DataGridViewTextBoxColumn();
        tableFilterStrip = new TableLayoutPanel();
        cboFilterDirection = new ComboBoxEx();
        cboFilterProtocol = new ComboBoxEx();
        txtFilterFrameId = new TextBoxX();
        refreshTimer = new System.Windows.Forms.Timer(components);
        tableTop.SuspendLayout();
        tableGridHost.SuspendLayout();
        panelGridInset.SuspendLayout();
        ((ISupportInitialize)grid).BeginInit();
        tableFilterStrip.SuspendLayout();
        SuspendLayout();
        //
        // tableTop
        //
        tableTop.AutoSize = true;
        tableTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tableTop.ColumnCount = 5;
        tableTop.ColumnStyles.Add(new ColumnStyle());
        tableTop.ColumnStyles.Add(new ColumnStyle());
        tableTop.ColumnStyles.Add(new ColumnStyle());
        tableTop.ColumnStyles.Add(new ColumnStyle());
        tableTop.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        tableTop.Controls.Add(chkScroll, 0, 0);
        tableTop.Controls.Add(btnStart, 1, 0);
        tableTop.Controls.Add(btnStop, 2, 0);
        tableTop.Controls.Add(btnClear, 3, 0);
        tableTop.Dock = DockStyle.Top;
        tableTop.Location = new Point(0, 0);
        tableTop.Margin = new Padding(0);
        tableTop.Name = "tableTop";
        tableTop.Padding = new Padding(3);
        tableTop.RowCount = 1;
        tableTop.RowStyles.Add(new RowStyle());
        tableTop.Size = new Size(700, 42);
        tableTop.TabIndex = 0;
        //
        // chkScroll
        //
        chkScroll.Anchor = AnchorStyles.Left;
        chkScroll.AutoSize = true;
        chkScroll.BackgroundStyle.CornerType = eCornerType.Square;
        chkScroll.Checked = true;
        chkScroll.CheckState = CheckState.Checked;
        chkScroll.CheckValue = "Y";
        chkScroll.Location = new Point(6, 12);
        chkScroll.Name = "chkScroll";
        chkScroll.Size = new Size(76, 18);
        chkScroll.TabIndex = 0;
        chkScroll.Text = "滚动显示";
        chkScroll.CheckedChanged += ChkScroll_CheckedChanged;
        //
        // btnStart
        //
        btnStart.AccessibleRole = AccessibleRole.PushButton;
        btnStart.Anchor = AnchorStyles.Left;
        btnStart.Location = new Point(88, 6);
        btnStart.Name = "btnStart";
        btnStart.Size = new Size(75, 30);
        btnStart.Style = eDotNetBarStyle.StyleManagerControlled;
        btnStart.TabIndex = 1;
        btnStart.Text = "开始";
        btnStart.Click += BtnStart_Click;
        //
        // btnStop
        //
        btnStop.AccessibleRole = AccessibleRole.PushButton;
        btnStop.Anchor = AnchorStyles.Left;
        btnStop.Location = new Point(169, 6);
        btnStop.Name = "btnStop";
        btnStop.Size = new Size(75, 30);
        btnStop.Style = eDotNetBarStyle.StyleManagerControlled;
        btnStop.TabIndex = 2;
        btnStop.Text = "停止";
        btnStop.Click += BtnStop_Click;
        //
        // btnClear
        //
        btnClear.AccessibleRole = AccessibleRole.PushButton;
        btnClear.Anchor = AnchorStyles.Left;
        btnClear.Location = new Point(250, 6);
        btnClear.Name = "btnClear";
        btnClear.Size = new Size(75, 30);
        btnClear.Style = eDotNetBarStyle.StyleManagerControlled;
        btnClear.TabIndex = 3;
        btnClear.Text = "清空";
        btnClear.Click += BtnClear_Click;
        //
        // tableGridHost
        //
        tableGridHost.ColumnCount = 1;
        tableGridHost.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        tableGridHost.Controls.Add(panelGridInset, 0, 0);
        tableGridHost.Dock = DockStyle.Fill;
        tableGridHost.Location = new Point(0, 42);
        tableGridHost.Margin = new Padding(0);
        tableGridHost.Name = "tableGridHost";
        tableGridHost.RowCount = 1;
        tableGridHost.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        tableGridHost.Size = new Size(700, 258);
        tableGridHost.TabIndex = 1;
        //
        // panelGridInset
        //
        panelGridInset.Controls.Add(grid);
        panelGridInset.Controls.Add(tableFilterStrip);
        panelGridInset.Dock = DockStyle.Fill;
        panelGridInset.Location = new Point(0, 0);
        panelGridInset.Margin = new Padding(0);
        panelGridInset.Name = "panelGridInset";
        panelGridInset.Padding = new Padding(2, 0, 2, 0);
        panelGridInset.Size = new Size(700, 258);
        panelGridInset.TabIndex = 0;
        //
        // grid
        //
        grid.AllowUserToAddRows = false;
        grid.AllowUserToDeleteRows = false;
        grid.AllowUserToOrderColumns = true;
        grid.AllowUserToResizeRows = false;
        grid.BackgroundColor = SystemColors.Window;
        grid.BorderStyle = BorderStyle.Fixed3D;
        grid.Columns.AddRange(new DataGridViewColumn[] { colAnalyzer, colTime, colDir, colProto, colId, colLen, colData });
        gridCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        gridCellStyle.BackColor = SystemColors.Window;
        gridCellStyle.Font = new Font("Consolas", 9f);
        gridCellStyle.ForeColor = SystemColors.ControlText;
        gridCellStyle.SelectionBackColor = SystemColors.Highlight;
        gridCellStyle.SelectionForeColor = SystemColors.ControlText;
        gridCellStyle.WrapMode = DataGridViewTriState.False;
        grid.DefaultCellStyle = gridCellStyle;
        grid.Dock = DockStyle.Fill;
        grid.Font = new Font("Consolas", 9f);
        grid.GridColor = Color.FromArgb(208, 215, 229);
        grid.Location = new Point(2, FilterStripRowHeight);
        grid.MultiSelect = false;
        grid.Name = "grid";
        grid.ReadOnly = true;
        grid.RowHeadersVisible = false;
        grid.RowTemplate.Resizable = DataGridViewTriState.False;
        grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        grid.Size = new Size(696, 230);
        grid.TabIndex = 1;
        grid.VirtualMode = true;
        grid.CellDoubleClick += Grid_CellDoubleClick;
        grid.CellFormatting += Grid_CellFormatting;
        grid.CellValueNeeded += Grid_CellValueNeeded;
        grid.ColumnDisplayIndexChanged += Grid_ColumnDisplayIndexChanged;
        grid.ColumnWidthChanged += Grid_ColumnWidthChanged;
        grid.RowHeightInfoNeeded += Grid_RowHeightInfoNeeded;
        grid.Scroll += Grid_Scroll;
        //
        // colAnalyzer
        //
        colAnalyzer.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        colAnalyzer.HeaderText = "分析仪";
        colAnalyzer.MinimumWidth = WidthAnalyzerColumn;
        colAnalyzer.Name = "colAnalyzer";
        colAnalyzer.ReadOnly = true;
        colAnalyzer.SortMode = DataGridViewColumnSortMode.NotSortable;
        //
        // colTime
        //
        colTime.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        colTime.HeaderText = "时间标识";
        colTime.MinimumWidth = WidthTimeColumn;
        colTime.Name = "colTime";
        colTime.ReadOnly = true;
        colTime.SortMode = DataGridViewColumnSortMode.NotSortable;
        colTime.Width = WidthTimeColumn;
        //
        // colDir
        //
        colDir.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        colDir.HeaderText = "方向";
        colDir.MinimumWidth = WidthDirectionColumn;
        colDir.Name = "colDir";
        colDir.ReadOnly = true;
        colDir.SortMode = DataGridViewColumnSortMode.NotSortable;
        colDir.Width = WidthDirectionColumn;
        //
        // colProto
        //
        colProto.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        colProto.HeaderText = "协议";
        colProto.MinimumWidth = WidthProtocolColumn;
        colProto.Name = "colProto";
        colProto.ReadOnly = true;
        colProto.SortMode = DataGridViewColumnSortMode.NotSortable;
        colProto.Width = WidthProtocolColumn;
        //
        // colId
        //
        colId.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        colId.HeaderText = "帧ID";
        colId.MinimumWidth = WidthIdColumn;
        colId.Name = "colId";
        colId.ReadOnly = true;
        colId.SortMode = DataGridViewColumnSortMode.NotSortable;
        colId.Width = WidthIdColumn;
        //
        // colLen
        //
        colLen.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
        colLen.HeaderText = "长度";
        colLen.MinimumWidth = WidthLengthColumn;
        colLen.Name = "colLen";
        colLen.ReadOnly = true;
        colLen.SortMode = DataGridViewColumnSortMode.NotSortable;
        colLen.Width = WidthLengthColumn;
        //
        // colData
        //
        colData.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        colData.HeaderText = "数据";
        colData.MinimumWidth = 200;
        colData.Name = "colData";
        colData.ReadOnly = true;
        colData.SortMode = DataGridViewColumnSortMode.NotSortable;
        //
        // tableFilterStrip
        //
        tableFilterStrip.ColumnCount = 7;
        tableFilterStrip.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100f));
        tableFilterStrip.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140f));
        tableFilterStrip.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 66f));
        tableFilterStrip.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 66f));
        tableFilterStrip.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 72f));
        tableFilterStrip.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 46f));
        tableFilterStrip.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 206f));
        tableFilterStrip.Controls.Add(cboFilterDirection, 2, 0);
        tableFilterStrip.Controls.Add(cboFilterProtocol, 3, 0);
        tableFilterStrip.Controls.Add(txtFilterFrameId, 4, 0);
        tableFilterStrip.Dock = DockStyle.Top;
        tableFilterStrip.Location = new Point(2, 0);
        tableFilterStrip.Margin = new Padding(0);
        tableFilterStrip.Name = "tableFilterStrip";
        tableFilterStrip.RowCount = 1;
        tableFilterStrip.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        tableFilterStrip.Size = new Size(696, FilterStripRowHeight);
        tableFilterStrip.TabIndex = 0;
        //
        // cboFilterDirection
        //
        cboFilterDirection.DisplayMember = "Text";
        cboFilterDirection.Dock = DockStyle.Fill;
        cboFilterDirection.DrawMode = DrawMode.OwnerDrawFixed;
        cboFilterDirection.DropDownStyle = ComboBoxStyle.DropDownList;
        cboFilterDirection.FormattingEnabled = true;
        cboFilterDirection.ItemHeight = 15;
        cboFilterDirection.Location = new Point(243, 3);
        cboFilterDirection.Name = "cboFilterDirection";
        cboFilterDirection.Size = new Size(60, 21);
        cboFilterDirection.Style = eDotNetBarStyle.StyleManagerControlled;
        cboFilterDirection.TabIndex = 0;
        cboFilterDirection.SelectedIndexChanged += FilterCombo_SelectionChanged;
        //
        // cboFilterProtocol
        //
        cboFilterProtocol.DisplayMember = "Text";
        cboFilterProtocol.Dock = DockStyle.Fill;
        cboFilterProtocol.DrawMode = DrawMode.OwnerDrawFixed;
        cboFilterProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
        cboFilterProtocol.FormattingEnabled = true;
        cboFilterProtocol.ItemHeight = 15;
        cboFilterProtocol.Location = new Point(309, 3);
        cboFilterProtocol.Name = "cboFilterProtocol";
        cboFilterProtocol.Size = new Size(60, 21);
        cboFilterProtocol.Style = eDotNetBarStyle.StyleManagerControlled;
        cboFilterProtocol.TabIndex = 1;
        cboFilterProtocol.SelectedIndexChanged += FilterCombo_SelectionChanged;
        //
        // txtFilterFrameId
        //
        txtFilterFrameId.BackColor = Color.White;
        txtFilterFrameId.Border.Class = "TextBoxBorder";
        txtFilterFrameId.Border.CornerType = eCornerType.Square;
        txtFilterFrameId.Dock = DockStyle.Fill;
        txtFilterFrameId.ImeMode = ImeMode.Disable;
        txtFilterFrameId.Location = new Point(375, 3);
        txtFilterFrameId.Name = "txtFilterFrameId";
        txtFilterFrameId.PreventEnterBeep = true;
        txtFilterFrameId.Size = new Size(66, 21);
        txtFilterFrameId.TabIndex = 2;
        txtFilterFrameId.TextChanged += FilterText_TextChanged;
        //
        // refreshTimer
        //
        refreshTimer.Interval = 120;
        refreshTimer.Tick += RefreshTimer_Tick;
        //
        // CanTrafficLogForm
        //
        AutoScaleDimensions = new SizeF(6f, 12f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(700, 300);
        Controls.Add(tableGridHost);
        Controls.Add(tableTop);
        Name = "CanTrafficLogForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "CAN 报文记录";
        FormClosed += CanTrafficLogForm_FormClosed;
        Load += CanTrafficLogForm_Load;
        Shown += CanTrafficLogForm_Shown;
        tableTop.ResumeLayout(false);
        tableTop.PerformLayout();
        tableGridHost.ResumeLayout(false);
        panelGridInset.ResumeLayout(false);
        ((ISupportInitialize)grid).EndInit();
        tableFilterStrip.ResumeLayout(false);
        ResumeLayout(false);
        PerformLayout();
    }
}
