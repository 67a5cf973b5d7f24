/*
 * Handles the drive test form's button events, its run-state control toggling, preview of recorded
 * wave CSV files and chart setup at the start of a run. A record picked in btnViewSpeedLog_Click
 * is routed by its peeked kind: aligned wave files are parsed, plotted into _driveWaveChartXy
 * through PrepareDriveTestWaveChartForRun, analyzed for a steady plateau and marked with reference
 * lines, while other kinds open in a viewer dialog. Running state is shared through _testRunning
 * and the _testCts cancellation source, which Stop, EndTestRunUi and form closing all cancel.
 * Before a start, TryGetHostContext checks the host link and
 * TryPreparePostFactoryResetImportPlanBeforeStart leaves its result in
 * _postFactoryResetImportPlan.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Common;
using System.Text;
using System.Globalization;
using System.Threading.Tasks;
using DevComponents.DotNetBar.Charts;
using DevComponents.DotNetBar.Charts.Style;
using Bravevia.IMotion.CAN.Wave;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.Lib;
using Bravevia.IMotion.CAN.BoardTest;
using DevComponents.DotNetBar.Controls;
using DevComponents.DotNetBar;
using Padding = DevComponents.DotNetBar.Charts.Style.Padding;
using Alignment = DevComponents.DotNetBar.Charts.Style.Alignment;
namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>下体检测窗体基类（供整机/电机复用）。</summary>
    public partial class DriveTestFormBase : CanOffice2007FormBase
    {
        #region 下体检测波形控件方法
        /// <summary>
        /// Applies titles, legend placement, padding and hidden gridlines to the XY container. When
        /// called during container creation, the closing SyncDriveTestWaveChartLocalizedLabels runs
        /// EnsureDriveTestWaveChartShell again, which now finds the just-added container, adopts it
        /// and sets _driveWaveChartXy before the creating call does. A null container is ignored.
        /// </summary>
        private void ApplyDriveTestWaveChartStyles(_ChartXy xy)
        {
            if (xy == null)
            {
                return;
            }
            // One localized string feeds both HorizontalAxisName and the visible X title so the
            // two stay identical.
            var hTitle = Ican.T("ICAN.Wave.AxisX");
            xy.HorizontalAxisName = hTitle;
            xy.AxisX.Title.Text = hTitle;
            xy.AxisX.Title.ChartTitleVisualStyle.Alignment = Alignment.MiddleCenter;
            xy.AxisX.Title.ChartTitleVisualStyle.Padding = new Padding { Left = 5, Top = 5, Right = 5, Bottom = 5 };
            xy.AxisY.Title.Text = Ican.T("ICAN.Wave.AxisY");
            xy.AxisY.Title.ChartTitleVisualStyle.Alignment = Alignment.MiddleCenter;
            xy.AxisY.Title.ChartTitleVisualStyle.Padding = new Padding { Left = 0, Top = 5, Right = 5, Bottom = 5 };
            xy.Legend.Visible = true;
            xy.Legend.Placement = Placement.Inside;
            xy.Legend.Alignment = Alignment.BottomRight;
            xy.Legend.AlignVerticalItems = true;
            xy.Legend.Direction = Direction.LeftToRight;
            xy.Legend.MaxHorizontalPct = 75d;
            xy.AxisX.AxisMargins = 0;
            xy.AxisY.AxisMargins = 30;
            var pad = new Padding { Left = 0, Top = 6, Right = 6, Bottom = 6 };
            xy.ChartVisualStyle.Padding = pad;
            xy.ContainerVisualStyles.Default.Padding = pad;
            xy.ShowGridLine = false;
            xy.AxisX.MajorGridLines.Visible = false;
            xy.AxisX.MinorGridLines.Visible = false;
            // The settings above reach only the primary AxisY, so each Y axis returned by
            // GetAllAxesY also gets its gridlines hidden; null entries are skipped.
            foreach (var ay in BaseChartControlHelper.GetAllAxesY(xy))
            {
                if (ay == null)
                {
                    continue;
                }
                ay.MajorGridLines.Visible = false;
                ay.MinorGridLines.Visible = false;
            }
            // Labels are synced last so series names and axis titles reflect the current language
            // after the style pass.
            SyncDriveTestWaveChartLocalizedLabels();
        }

        /// <summary>每次开始检测：清空参考线与各序列，并释放三条监控项引用。</summary>
        private void ClearDriveTestWaveChartAtTestStart()
        {
            // The shell is ensured first so a container exists; the method stops if the first
            // container is not a _ChartXy.
            EnsureDriveTestWaveChartShell();
            var xy = _driveWaveChartXy;
            if (xy == null) return;
            ClearDriveTestWaveReferenceLines();
            xy.ClearSeries();
            // Dropping the monitor references makes the per-series axis lookups and the label sync
            // skip them until PrepareDriveTestWaveChartForRun creates new ones.
            _driveWaveMonSpeed = null;
            _driveWaveMonTorque = null;
            _driveWaveMonCurrent = null;
            // Leaves the emptied chart idle, not collecting and zoomable, until a run switches it
            // back to collecting.
            SetDriveTestWaveChartIdle(chartDriveTest);
            // Axes are recomputed with null arguments now that all series are gone.
            xy.RefreshAxesX(null, null);
            xy.RefreshAxesY(null, null);
            chartDriveTest.Refresh();
        }

        /// <summary>检测启动时刷新标题、图例、网格样式并重新注册监控项。</summary>
        private void PrepareDriveTestWaveChartForRun()
        {
            EnsureDriveTestWaveChartShell();
            var xy = _driveWaveChartXy;
            if (xy == null) return;
            // Reference lines from the previous run or preview are removed before the series are
            // rebuilt.
            ClearDriveTestWaveReferenceLines();
            ApplyDriveTestWaveChartShellAppearance(xy);
            xy.ClearSeries();
            // Fresh monitor items are created on every run, and the axis and color lookups match
            // series by reference to these exact instances.
            GetDriveTestWaveMonitorDisplayNames(out var speedName, out var torqueName, out var currentName);
            _driveWaveMonSpeed = new CanWaveMonitorItem(speedName);
            _driveWaveMonTorque = new CanWaveMonitorItem(torqueName);
            _driveWaveMonCurrent = new CanWaveMonitorItem(currentName);
            // All three series share the same sample interval and the same literal arguments; only
            // the bound monitor item differs.
            double ms = DriveTestWaveIntervalMs;
            xy.AddChartSeries(_driveWaveMonSpeed).SetProperty(true, ms, null, null, null, 8000, 100000, null, true);
            xy.AddChartSeries(_driveWaveMonTorque).SetProperty(true, ms, null, null, null, 8000, 100000, null, true);
            xy.AddChartSeries(_driveWaveMonCurrent).SetProperty(true, ms, null, null, null, 8000, 100000, null, true);
            // Styles are applied after the series exist so their per-series Y axes also get
            // gridlines hidden and titles synced.
            ApplyDriveTestWaveChartStyles(xy);
            xy.RefreshAxesX(null, null);
            xy.RefreshAxesY(null, null);
            // During collection zoom is switched off; SetDriveTestWaveChartIdle reverses both
            // flags when the run or preview ends.
            chartDriveTest.IsCollecting = true;
            chartDriveTest.EnableEnlarge = false;
            chartDriveTest.Refresh();
        }

        /// <summary>采集结束：退出采集状态并允许缩放，折线保留为静态图。</summary>
        private static void SetDriveTestWaveChartIdle(BaseChartControl chart)
        {
            // A null chart is a no-op.
            if (chart == null) return;
            chart.IsCollecting = false;
            chart.EnableEnlarge = true;
        }

        /// <summary>与监控波形同源数据对齐成逐点组，供预览表格一行绑定。</summary>
        private static List<WaveSampleRow> BuildWaveSampleRows(
            IReadOnlyList<short> speed,
            IReadOnlyList<short> torque,
            IReadOnlyList<double> currentA)
        {
            // Speed sets the row count, so a null or empty speed list yields an empty list.
            var list = new List<WaveSampleRow>(speed != null ? speed.Count : 0);
            if (speed == null || speed.Count == 0)
            {
                return list;
            }

            // Missing torque or current samples are padded with 0 and extra ones are ignored; with
            // 5 speeds and 3 torques, rows 3 and 4 get torque 0.
            int nTq = torque != null ? torque.Count : 0;
            int nCu = currentA != null ? currentA.Count : 0;
            for (var j = 0; j < speed.Count; j++)
            {
                var tq = j < nTq ? torque[j] : (short)0;
                var cu = j < nCu ? currentA[j] : 0.0;
                // The loop index j becomes the row's own index.
                list.Add(new WaveSampleRow(j, speed[j], tq, cu));
            }
            return list;
        }
        #endregion

        /// <summary>
        /// Returns thresholds only for target speeds 700 and 10000 rpm, and every other speed
        /// returns false. In whole-machine mode, 700 reads the ...1000 controls and 10000 reads the
        /// ...10000 controls, cast from decimal. In any other mode the two speeds still return true
        /// but both outputs stay 0.
        /// </summary>
        private bool TryGetUserCurrentThresholdsA(int targetSpeedRpm, out double maxThresholdA, out double meanThresholdA)
        {
            maxThresholdA = 0;
            meanThresholdA = 0;
            if (!IsWholeMachine)
            {
                return targetSpeedRpm == 700 || targetSpeedRpm == 10000;
            }

            if (targetSpeedRpm == 700)
            {
                maxThresholdA = (double)numCurrentMax1000.Value;
                meanThresholdA = (double)numCurrentMean1000.Value;
                return true;
            }
            if (targetSpeedRpm == 10000)
            {
                maxThresholdA = (double)numCurrentMax10000.Value;
                meanThresholdA = (double)numCurrentMean10000.Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the speed band from the two ...1000 controls, casting their decimals to int, which
        /// truncates the fraction.
        /// </summary>
        private void GetUserSpeedBandRpm(out int lowerRpm, out int upperRpm)
        {
            int lower = (int)numSpeedBandLower1000.Value;
            int upper = (int)numSpeedBandUpper1000.Value;
            // Reversed inputs are swapped rather than rejected; lower 1100 and upper 900 come back
            // as 900 and 1100.
            if (lower > upper)
            {
                int t = lower;
                lower = upper;
                upper = t;
            }
            lowerRpm = lower;
            upperRpm = upper;
        }

        /// <summary>
        /// Checks owner, open analyzer and assigned drive in that order, showing an information box
        /// and returning false at the first failure. After a failure, host may still be set when
        /// only the drive index check failed, so callers should rely only on the return value.
        /// </summary>
        private bool TryGetHostContext(out HostComputer host, out int driveIndex)
        {
            host = null;
            driveIndex = -1;

            if (_owner == null)
            {
                MessageBox.Show(this, Ican.T("ICAN.Main.Msg.NoMainWindow"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            // The analyzer is read only after host is known to be non-null, which the
            // short-circuit in the next test guarantees.
            host = _owner.GetHostComputer();
            if (host == null || !host.Analyzer.IsOpen)
            {
                MessageBox.Show(this, Ican.T("ICAN.Main.Msg.ConnectAnalyzerFirst"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            if (!_owner.TryGetCurrentDriveIndex(out driveIndex))
            {
                MessageBox.Show(this, Ican.T("ICAN.Main.Msg.AssignNodeTabFirst"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            return true;
        }

        #region 界面事件   
        private void btnPickTargetModel_Click(object sender, EventArgs e)
        {
            // The picker only lists series whose SeriesType is 整机, and the dialog is disposed when
            // the block ends.
            using (var dlg = new Bravevia.IMotion.Config.SelectDriverSeriesForm(
                       this,
                       s => s.SeriesType == Bravevia.IMotion.Config.SeriesType.整机))
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                // Cancel or an empty selection leaves the text box untouched, while a null
                // OriginalModel clears it.
                if (dlg.SelectedModel != null)
                {
                    txtTargetModel.Text = dlg.SelectedModel.OriginalModel ?? string.Empty;
                }
            }
        }

        private async void btnLoad_Click(object sender, EventArgs e)
        {
            // The context check runs before the button is disabled, so a failed check leaves the
            // button usable.
            if (!TryGetHostContext(out var host, out var driveIndex)) return;

            // Disabling blocks a second concurrent read; the finally re-enables it even if the
            // read throws.
            btnLoad.Enabled = false;
            try
            {
                // Both SDO reads run on a worker thread to keep the UI responsive, and a failed
                // production read yields null instead of its message.
                var (ok, modelText, prodText) = await Task.Run(() =>
                {
                    var m = host.Hardware.ReadModel(driveIndex, SdoAccessType.SegmentedRpDoBMS);
                    var p = host.Hardware.ReadProduction(driveIndex, SdoAccessType.SegmentedRpDoBMS);
                    return (m.Success, m.Message ?? string.Empty, p.Success ? (p.Message ?? string.Empty) : null);
                });

                // Only a failed model read aborts with a warning; no text box is changed in that
                // case.
                if (!ok)
                {
                    MessageBox.Show(this, Ican.T("ICAN.Main.Msg.ReadModelFailed"), Ican.T("ICAN.DriveTest.Msg.LoadCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                txtTargetModel.Text = modelText;
                // A null production result keeps whatever product number the user already had.
                txtProductNo.Text = prodText ?? txtProductNo.Text;
            }
            finally
            {
                btnLoad.Enabled = true;
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // Stop only signals cancellation; restoring the buttons is left to EndTestRunUi, and
            // with no run active this does nothing.
            _testCts?.Cancel();
        }

        /// <summary>异步检测在子线程结束时恢复按钮，避免依赖 try/finally 与 UI 线程竞态。</summary>
        private void EndTestRunUi()
        {
            try
            {
                // Cancel can throw when the source has been disposed, so any exception is
                // swallowed and the UI reset always follows.
                _testCts?.Cancel();
            }
            catch
            {
            }

            // The flag is cleared at once, before ApplyRunningUiCore sets it again through SafeUi.
            _testRunning = false;
            ApplyRunningUi(false);
        }

        private void ApplyRunningUi(bool running)
        {
            // Routed through SafeUi so the control updates can be requested from the test's worker
            // thread.
            SafeUi(() => ApplyRunningUiCore(running));
        }

        private void ApplyRunningUiCore(bool running)
        {
            // Skips all updates once the form is disposed or disposing, so a run ending after
            // close touches no controls.
            if (IsDisposed || Disposing)
            {
                return;
            }
            // The flag is written here as well, keeping it in step with the control states applied
            // below.
            _testRunning = running;

            SetControlEnabled(btnStart, !running);
            SetControlEnabled(btnStop, running);
            SetControlEnabled(btnLoad, !running);
            SetControlEnabled(btnPickTargetModel, !running);
            SetTextBoxReadOnly(txtTargetModel, running);
            SetTextBoxReadOnly(txtProductNo, running);
            SetControlEnabled(btnViewSpeedLog, !running);
            SetControlEnabled(chkAutoStartAfterProductNo, !running);
            SetTextBoxReadOnly(txtParamFile, running);
            SetControlEnabled(btnBrowseParamFile, !running);
            // Current threshold inputs exist only in whole-machine mode, and the speed band only
            // for IsAnySupplierWholeMachine.
            if (IsWholeMachine)
            {
                SetControlEnabled(numCurrentMax1000, !running);
                SetControlEnabled(numCurrentMean1000, !running);
                SetControlEnabled(numCurrentMax10000, !running);
                SetControlEnabled(numCurrentMean10000, !running);
            }
            if (IsAnySupplierWholeMachine)
            {
                SetControlEnabled(numSpeedBandLower1000, !running);
                SetControlEnabled(numSpeedBandUpper1000, !running);
            }
            // Mode-specific controls are handled last by ApplyRunningUiWholeMachine2 with the same
            // running flag.
            ApplyRunningUiWholeMachine2(running);
        }

        private void SetControlEnabled(Control control, bool enabled)
        {
            // Null or disposed controls are skipped silently so a partially torn-down form never
            // throws here.
            if (control == null || control.IsDisposed)
            {
                return;
            }
            control.Enabled = enabled;
        }

        private void SetTextBoxReadOnly(TextBox textBox, bool readOnly)
        {
            if (textBox == null || textBox.IsDisposed)
            {
                return;
            }
            textBox.ReadOnly = readOnly;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                // Cancels any running test when the form closes so its token observes the stop;
                // exceptions are swallowed so base.OnFormClosed always runs.
                _testCts?.Cancel();
            }
            catch
            {
            }
            base.OnFormClosed(e);
        }

        /// <summary>
        /// 预览折线图：加载速度/转矩/电流逐点对齐的 CSV 波形。
        /// 目标转速根据文件名识别，识别成功且分析出平台段时绘制参考线，否则清除参考线。
        /// </summary>
        private void TryLoadDriveTestPreviewAlignedWaveCsv(string path)
        {
            var speeds = new List<short>();
            var torques = new List<short>();
            var currentsA = new List<double>();
            using (var reader = new StreamReader(path, new UTF8Encoding(true)))
            {
                string line;
                var headerSeen = false;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    // Every line before the header, including any preamble, is skipped; a file
                    // without this header yields no samples.
                    if (!headerSeen)
                    {
                        if (line.StartsWith("Index,ElapsedMs,SpeedFeedbackRpm", StringComparison.OrdinalIgnoreCase))
                        {
                            headerSeen = true;
                        }
                        continue;
                    }

                    var parts = line.Split(',');
                    // Rows need at least four columns: column 2 is speed, column 3 torque and
                    // column 4 optional current in amperes.
                    if (parts.Length < 4)
                    {
                        continue;
                    }

                    // A row whose speed is not a 16-bit integer is dropped entirely; "1500.5"
                    // fails because only integer style is allowed.
                    if (!short.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var vs))
                    {
                        continue;
                    }

                    // A bad torque value becomes 0 but the row is kept, so the three lists always
                    // grow together.
                    if (!short.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var tq))
                    {
                        tq = 0;
                    }
                    var iA = 0d;
                    if (parts.Length >= 5)
                    {
                        // On parse failure TryParse leaves iA at 0, so a bad current cell plots as
                        // 0 A.
                        double.TryParse(parts[4], NumberStyles.Float, CultureInfo.InvariantCulture, out iA);
                    }

                    speeds.Add(vs);
                    torques.Add(tq);
                    currentsA.Add(iA);
                }
            }

            // With no parsed rows a warning is shown and the chart and result text are left
            // untouched.
            if (speeds.Count == 0)
            {
                MessageBox.Show(this, Ican.T("ICAN.DriveTest.Msg.WaveFileNoData"), Ican.T("ICAN.DriveTest.Msg.TestRecordCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // A collapsed chart panel is opened for the chart work and collapsed again in the
            // finally block.
            var wasPanel1Collapsed = splitWaveResults.Panel1Collapsed;
            if (wasPanel1Collapsed)
            {
                splitWaveResults.Panel1Collapsed = false;
            }

            // The matching result text is loaded before plotting, so it appears even if chart
            // setup returns early.
            LoadImportedDriveTestResultText(path);

            try
            {
                PrepareDriveTestWaveChartForRun();
                var xy = _driveWaveChartXy;
                var sSpeed = _driveWaveMonSpeed;
                var sTq = _driveWaveMonTorque;
                var sCur = _driveWaveMonCurrent;
                // Speed and torque series are required, while the current series is optional and
                // only skipped when absent.
                if (xy == null || sSpeed == null || sTq == null)
                {
                    return;
                }

                // The short samples are widened to double; the X position of each point comes from
                // the series interval, not from the file's ElapsedMs column.
                var xSpeed = new List<double>(speeds.Count);
                var xTq = new List<double>(speeds.Count);
                var xCur = new List<double>(speeds.Count);
                for (var i = 0; i < speeds.Count; i++)
                {
                    xSpeed.Add(speeds[i]);
                    xTq.Add(i < torques.Count ? torques[i] : 0.0);
                    xCur.Add(i < currentsA.Count ? currentsA[i] : 0.0);
                }

                xy.AddPoints(sSpeed, xSpeed);
                xy.AddPoints(sTq, xTq);
                if (sCur != null && currentsA.Count > 0)
                {
                    xy.AddPoints(sCur, xCur);
                }

                // The preview is shown as a static, zoomable plot rather than a live capture.
                SetDriveTestWaveChartIdle(chartDriveTest);
                chartDriveTest.Refresh();
                // The target speed comes from the file name; when it cannot be read, any reference
                // lines are cleared instead.
                var targetRpm = DriveTestSpeedRunAnalysis.TryParseTargetRpmFromDriveTestFileName(path);
                // Torque goes to the analysis only when it has exactly one value per speed sample
                // and is non-empty.
                var torqueList = torques.Count == speeds.Count && torques.Count > 0 ? torques : null;
                // Lines are drawn only when the analysis succeeds with both plateau indices
                // non-negative and a real average speed.
                if (targetRpm != null
                    && DriveTestSpeedRunAnalysis.TryAnalyzeSpeedRun(
                        speeds,
                        targetRpm.Value,
                        out _,
                        out _,
                        out _,
                        out var plateauFirst,
                        out var plateauLast,
                        out var plateauAvgRpm,
                        torqueList)
                    && plateauFirst >= 0
                    && plateauLast >= 0
                    && !double.IsNaN(plateauAvgRpm))
                {
                    double? meanTqPreview = null;
                    // Mean torque is computed only over a non-inverted plateau range, and a NaN
                    // mean draws no torque line.
                    if (torqueList != null && plateauLast >= plateauFirst)
                    {
                        var meanTq = DriveTestSpeedRunAnalysis.MeanTorqueInPlateau(torques, plateauFirst, plateauLast);
                        if (!double.IsNaN(meanTq))
                        {
                            meanTqPreview = meanTq;
                        }
                    }

                    // Draws the average speed and torque lines plus the ValidStart and ValidEnd
                    // markers at the plateau sample indices.
                    ApplyDriveTestPlateauReferenceLines(plateauAvgRpm, meanTqPreview, plateauFirst, plateauLast);
                }
                else
                {
                    ClearDriveTestWaveReferenceLines();
                }
            }
            finally
            {
                if (wasPanel1Collapsed)
                {
                    splitWaveResults.Panel1Collapsed = true;
                }
            }
        }

        private void btnViewSpeedLog_Click(object sender, EventArgs e)
        {
            string dir = GetSpeedLogDirectory();
            try
            {
                // Creating the log folder is best effort; a failure is ignored and the dialog
                // falls back below.
                Directory.CreateDirectory(dir);
            }
            catch
            {
            }

            // The last browsed folder is preferred when it still exists, otherwise the speed log
            // folder is used.
            var browseDir = !string.IsNullOrEmpty(LastRecordsBrowseDirectory) && Directory.Exists(LastRecordsBrowseDirectory)
                ? LastRecordsBrowseDirectory
                : dir;
            string path;
            using (var ofd = new OpenFileDialog())
            {
                ofd.Title = Ican.T("ICAN.DriveTest.Msg.OpenTestRecord");
                ofd.Filter = Ican.T("ICAN.DriveTest.Msg.CsvFilter");
                // If neither folder exists, the dialog starts in the user's Personal folder.
                ofd.InitialDirectory = Directory.Exists(browseDir)
                    ? browseDir
                    : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (ofd.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(ofd.FileName))
                {
                    return;
                }

                path = ofd.FileName;
            }

            // The folder is remembered before the kind check, so even an unrecognized file updates
            // the next start folder.
            LastRecordsBrowseDirectory = Path.GetDirectoryName(path);
            if (!DriveTestSpeedRunAnalysis.TryPeekDriveTestCsvKind(path, out var kind))
            {
                MessageBox.Show(this, Ican.T("ICAN.DriveTest.Msg.CsvUnrecognized"), Ican.T("ICAN.DriveTest.Msg.TestRecordCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Aligned wave files are previewed in the form's own chart; every other recognized
            // kind opens in a modal viewer.
            if (kind == DriveTestCsvKind.WaveAligned)
            {
                TryLoadDriveTestPreviewAlignedWaveCsv(path);
                return;
            }

            using (var viewer = new DriveTestSpeedLogViewerForm(path))
            {
                viewer.ShowDialog(this);
            }
        }

        /// <summary>开始检测前准备恢复出厂后的参数导入计划（<see cref="BoardTestPostFactoryResetImportPlan"/>）。</summary>
        private bool TryPreparePostFactoryResetImportPlanBeforeStart()
        {
            // The plan is reset first so an aborted start leaves no stale plan behind.
            _postFactoryResetImportPlan = null;
            // Supplier whole machines skip planning and start with a null plan.
            if (IsAnySupplierWholeMachine)
            {
                return true;
            }

            // A user-chosen parameter file takes precedence over matching by target model.
            var userPath = (txtParamFile.Text ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(userPath))
            {
                var plan = BoardTestPostFactoryResetImportPlanner.PrepareFromSelectedFile(txtTargetModel.Text, userPath);
                // When the chosen file will not be imported, the user must confirm; No returns
                // false and aborts the start, Yes marks the plan as skipped with the reason.
                if (!plan.WillImportAfterReset)
                {
                    // A missing skip reason falls back to the generic load-failure text.
                    var skipReason = plan.SkipReason ?? Ican.T("ICAN.DriveTest.Err.ParamFileLoadFail");
                    var askUser = Ican.F("ICAN.DriveTest.Msg.ParamFileSelectedLoadConfirmFmt", userPath, skipReason);
                    var dr = MessageBox.Show(this, askUser, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dr != DialogResult.Yes)
                    {
                        return false;
                    }

                    BoardTestPostFactoryResetImportPlanner.ApplyUserSkipImport(plan, Ican.F("ICAN.DriveTest.Log.UserFactoryOnlyFmt", skipReason));
                }

                _postFactoryResetImportPlan = plan;
                return true;
            }

            // Without a user file the plan comes from the target model, and the user is asked only
            // when a model pattern matched yet no import will happen.
            var built = BoardTestPostFactoryResetImportPlanner.PrepareForBoardTest(txtTargetModel.Text);
            if (!string.IsNullOrEmpty(built.MatchedModelPattern) && !built.WillImportAfterReset)
            {
                var skip = built.SkipReason ?? Ican.T("ICAN.DriveTest.Err.ParamFileLoadFail");
                // A blank model is shown as the localized placeholder, otherwise the trimmed model
                // text.
                var ask = Ican.F("ICAN.DriveTest.Msg.ParamFileLoadConfirmFmt",
                    (string.IsNullOrWhiteSpace(built.ModelAscii) ? Ican.T("ICAN.DriveTest.Log.EmptyParen") : built.ModelAscii.Trim()),
                    built.MatchedModelPattern,
                    skip);
                var dr = MessageBox.Show(this, ask, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dr != DialogResult.Yes)
                {
                    return false;
                }

                BoardTestPostFactoryResetImportPlanner.ApplyUserSkipImport(built, Ican.F("ICAN.DriveTest.Log.UserFactoryOnlyFmt", skip));
            }

            // An unmatched or importable plan is stored without asking and the start proceeds.
            _postFactoryResetImportPlan = built;
            return true;
        }
        #endregion

    }
}
