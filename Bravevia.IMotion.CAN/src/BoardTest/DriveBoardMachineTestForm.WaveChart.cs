/*
 * This part of the test form runs the drive-test wave chart and the UI state around a test run.
 * ClearDriveTestWaveChartAtTestStart empties the chart. PrepareDriveTestWaveChartForRun builds
 * three fresh monitor series (speed, torque, current) and turns collecting on.
 * SetDriveTestWaveChartIdle turns collecting off again. After enable-off, the wait helpers hold
 * back StopWave until EnableOffToChartStopTotalMinMs has passed, and
 * ApplyDriveTestPlateauReferenceLines can then overlay the averaged speed and torque. The chart
 * methods share _driveWaveChartXy and the three _driveWaveMon* fields. The rest of the file checks
 * the host and drive context, loads model text, reads current thresholds, and locks or unlocks
 * inputs through _testCts and _testRunning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Wave;
using Bravevia.IMotion.Component;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Lib;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Charts;
using DevComponents.DotNetBar.Charts.Style;
using Padding = DevComponents.DotNetBar.Charts.Style.Padding;

namespace Bravevia.IMotion.CAN.BoardTest
{
    public partial class DriveBoardMachineTestForm : CanOffice2007FormBase
    {
        #region 测试流程参数（集中便于调整）

        /// <summary>
        /// 使能<b>关</b>后、停止波形前最少等待（ms）：从使能关发出时刻起算，不足本值则补足。
        /// 用于让转矩/电流采样缓冲先跑出「转矩归零、减速」等尾段，再冻结图表。
        /// <para><b>修改本数字即可调整该延时</b>（当前 1500ms）。</para>
        /// </summary>
        private const int EnableOffToChartStopRequiredMinMs = 1500;

        /// <summary>
        /// 从<b>使能关</b>到 <c>StopWave</c> 的总等待下限（ms）。内部公式：剩余等待 = max(<see cref="EnableOffToChartStopRequiredMinMs"/> - 已流逝时间, 0)。
        /// 与 <see cref="EnableOffToChartStopRequiredMinMs"/> 同义，请<b>只改这一处数字</b>。
        /// </summary>
        private const int EnableOffToChartStopTotalMinMs = EnableOffToChartStopRequiredMinMs;
        #endregion

        #region 波形控件初始化与事件

        /// <summary>
        /// 在通道波形图上叠加参考线（<see cref="ReferenceLine"/>），与系列数据叠加显示。
        /// <para><b>坐标轴</b>：速度参考线挂速度系列所用纵轴；转矩参考线挂转矩系列用纵轴；取不到时挂主纵轴。</para>
        /// <para><b>标签色</b>：取对应曲线的颜色（由 <c>GetDriveTestSeriesLineColor</c> 得到）。</para>
        /// <para><b>标签</b>：<c>Text</c> 为本地化的均值文案，<c>AxisValue</c> 为纵轴数值；<c>Name</c> 仅作集合内标识。</para>
        /// </summary>
        private void ApplyDriveTestPlateauReferenceLines(
            double? speedPlateauAverageRpm,
            double? torquePlateauAveragePct)
        {
            // A null chart means the shell was never built, so there is nothing to draw on and the
            // method returns without touching the chart.
            var xy = _driveWaveChartXy;
            if (xy == null)
                return;

            // Old reference lines are removed first, so repeated calls replace the lines instead
            // of stacking new ones on top.
            ClearDriveTestWaveReferenceLines();

            if (speedPlateauAverageRpm.HasValue)
            {
                double speedAvg = speedPlateauAverageRpm.Value;
                // Only a finite average produces a line; NaN or infinity skips the speed line but
                // still lets the torque line be added.
                if (!double.IsNaN(speedAvg) && !double.IsInfinity(speedAvg))
                {
                    // The speed series' own Y axis is tried first, and the primary Y axis is used
                    // when no such axis is found.
                    var speedAxisY = TryGetDriveTestSpeedSeriesAxisY(xy) ?? xy.AxisY;
                    // The label text takes the speed curve's colour so the dashed line can be
                    // matched to its series.
                    Color speedLineColor = GetDriveTestSeriesLineColor(xy, _driveWaveMonSpeed);
                    var speedRef = new ReferenceLine
                    {
                        Name = Ican.T("ICAN.DriveTest.Wave.SpeedFeedback"),
                        AxisValue = speedAvg,
                        ShowInLegend = false
                    };
                    speedRef.ReferenceLineVisualStyle.LineWidth = 1;
                    speedRef.ReferenceLineVisualStyle.LinePattern = LinePattern.DashDotDot;
                    speedRef.ReferenceLineVisualStyle.TextColor = speedLineColor;
                    speedRef.ReferenceLineVisualStyle.TextAlignment = Alignment.MiddleCenter;
                    speedRef.ReferenceLineVisualStyle.TextPadding = new Padding(6);
                    // The visible label is the localized format filled with the average, e.g.
                    // speedAvg 9987.3 goes into RefSpeedAvgFmt, while Name keeps the plain series
                    // name.
                    speedRef.Text = Ican.F("ICAN.DriveTest.Wave.RefSpeedAvgFmt", speedAvg);
                    speedAxisY.ReferenceLines.Add(speedRef);
                }
            }

            // The torque line follows the same rules as the speed line: skipped when null or
            // non-finite, placed on the torque axis or else the primary axis.
            if (torquePlateauAveragePct.HasValue)
            {
                double torqueAvg = torquePlateauAveragePct.Value;
                if (!double.IsNaN(torqueAvg) && !double.IsInfinity(torqueAvg))
                {
                    var torqueAxisY = TryGetDriveTestTorqueSeriesAxisY(xy) ?? xy.AxisY;
                    Color torqueLineColor = GetDriveTestSeriesLineColor(xy, _driveWaveMonTorque);
                    var torqueRef = new ReferenceLine
                    {
                        Name = Ican.T("ICAN.DriveTest.Wave.TorqueCommand"),
                        AxisValue = torqueAvg,
                        ShowInLegend = false
                    };
                    torqueRef.ReferenceLineVisualStyle.LineWidth = 1;
                    torqueRef.ReferenceLineVisualStyle.LinePattern = LinePattern.DashDotDot;
                    torqueRef.ReferenceLineVisualStyle.TextColor = torqueLineColor;
                    torqueRef.ReferenceLineVisualStyle.TextAlignment = Alignment.MiddleCenter;
                    torqueRef.ReferenceLineVisualStyle.TextPadding = new Padding(6);
                    torqueRef.Text = Ican.F("ICAN.DriveTest.Wave.RefTorqueAvgFmt", torqueAvg);
                    torqueAxisY.ReferenceLines.Add(torqueRef);
                }
            }

            // The Y axes are refreshed so the added lines are laid out against current ranges,
            // then the control is redrawn.
            xy.RefreshAxesY(null, null);
            chartDriveTest.Refresh();
        }

        /// <summary>
        /// 发出「使能关」**成功之后**在产生 StopWave 与清空图前的最短等待,用该函数来同步等待剩余时间
        /// </summary>
        private static void WaitRemainingMsAfterEnableOffBeforeWaveStop(DateTime? utcWhenEnableOff)
        {
            // No enable-off timestamp means there is nothing to wait for, so the method returns at
            // once.
            if (!utcWhenEnableOff.HasValue)
                return;
            double elapsed = (DateTime.UtcNow - utcWhenEnableOff.Value).TotalMilliseconds;
            // Example: enable-off 400.2 ms ago gives Ceiling 401 and remain 1500 - 401 = 1099 ms;
            // if 1500 ms or more have already passed, remain is at most 0 and no wait happens.
            int remain = EnableOffToChartStopTotalMinMs - (int)Math.Ceiling(elapsed);
            if (remain <= 0)
                return;
            try
            {
                // This blocks the calling thread for the remaining time, and any exception from
                // the delay is swallowed.
                Task.Delay(remain).GetAwaiter().GetResult();
            }
            catch
            {
                /* ignore */
            }
        }
        /// <summary>
        /// This is the awaitable form of the wait above, with the same remaining-time arithmetic,
        /// but the token can end the delay early.
        /// </summary>
        private static async System.Threading.Tasks.Task WaitRemainingMsAfterEnableOffBeforeWaveStopAsync(
            DateTime? utcWhenEnableOff, CancellationToken ct)
        {
            if (!utcWhenEnableOff.HasValue)
                return;
            double elapsed = (DateTime.UtcNow - utcWhenEnableOff.Value).TotalMilliseconds;
            int remain = EnableOffToChartStopTotalMinMs - (int)Math.Ceiling(elapsed);
            if (remain <= 0)
                return;
            try
            {
                // Only cancellation is caught here; any other exception from the delay propagates
                // to the caller.
                await Task.Delay(remain, ct);
            }
            catch (OperationCanceledException)
            {
                /* 取消时仍尽快进入 StopWave */
            }
        }
        /// <summary>三条波形曲线（速度反馈 / 转矩命令 / 电流）的本地化显示名称。</summary>
        private static void GetDriveTestWaveMonitorDisplayNames(
            out string speed,
            out string torque,
            out string current)
        {
            // The speed and torque keys here are the same ones used as Name for the reference
            // lines in ApplyDriveTestPlateauReferenceLines.
            speed = Ican.T("ICAN.DriveTest.Wave.SpeedFeedback");
            torque = Ican.T("ICAN.DriveTest.Wave.TorqueCommand");
            current = Ican.T("ICAN.DriveTest.Wave.Current");
        }

        /// <summary>
        /// 界面语言切换后，波形图中的系列名与坐标轴标题需与当前 <see cref="Ican.Language"/> 一致。
        /// </summary>
        private void SyncDriveTestWaveChartLocalizedLabels()
        {
            // The shell is ensured before _driveWaveChartXy is read, because the field can still
            // be null before the chart is first built.
            EnsureDriveTestWaveChartShell();
            var xy = _driveWaveChartXy;
            if (xy == null) return;

            GetDriveTestWaveMonitorDisplayNames(out var speedName, out var torqueName, out var currentName);
            // The monitor fields are null after ClearDriveTestWaveChartAtTestStart until the next
            // prepare, hence the null-conditional calls.
            _driveWaveMonSpeed?.SetDisplayName(speedName);
            _driveWaveMonTorque?.SetDisplayName(torqueName);
            _driveWaveMonCurrent?.SetDisplayName(currentName);

            // Each series and its own Y axis take their title and name from the monitor item's
            // Name; series without a monitor item are left as they are.
            foreach (var ser in xy.ChartSeries.OfType<WaveFormChartSeries>())
            {
                var mi = ser?.MonitorItem;
                if (mi == null) continue;
                var text = mi.Name;
                ser.Name = text;
                if (ser.AxisY != null)
                {
                    ser.AxisY.Title.Text = text;
                    ser.AxisY.Name = text;
                }
            }

            // Every X axis, the main one and each ancillary one, gets the same localized title.
            var xFmt = Ican.T("ICAN.Wave.AxisX");
            xy.HorizontalAxisName = xFmt;
            xy.AxisX.Title.Text = xFmt;
            foreach (var aux in xy.AncillaryAxesX)
            {
                if (aux?.Title != null)
                    aux.Title.Text = xFmt;
            }

            xy.AxisY.Title.Text = Ican.T("ICAN.Wave.AxisY");
            chartDriveTest.Refresh();
        }

        /// <summary>波形图版式：坐标轴标题、图例位置与边距，并关闭所有网格线。</summary>
        private void ApplyDriveTestWaveChartStyles(_ChartXy xy)
        {
            // Null is tolerated so callers can pass _driveWaveChartXy without checking it first.
            if (xy == null) return;
            var xFmt = Ican.T("ICAN.Wave.AxisX");
            xy.HorizontalAxisName = xFmt;
            xy.AxisX.Title.Text = xFmt;
            xy.AxisX.Title.ChartTitleVisualStyle.Alignment = Alignment.MiddleCenter;
            xy.AxisX.Title.ChartTitleVisualStyle.Padding = new Padding { Left = 5, Top = 5, Right = 5, Bottom = 5 };
            xy.AxisY.Title.Text = Ican.T("ICAN.Wave.AxisY");
            xy.AxisY.Title.ChartTitleVisualStyle.Alignment = Alignment.MiddleCenter;
            xy.AxisY.Title.ChartTitleVisualStyle.Padding = new Padding { Left = 0, Top = 5, Right = 5, Bottom = 5 };
            xy.Legend.Visible = true;
            // The legend sits outside the plot at the bottom right, and its items flow right then
            // down across at most 75% of the width.
            xy.Legend.Placement = Placement.Outside;
            xy.Legend.Alignment = Alignment.BottomRight;
            xy.Legend.AlignVerticalItems = true;
            xy.Legend.Direction = Direction.RightThenDown;
            xy.Legend.MaxHorizontalPct = 75;
            xy.AxisX.AxisMargins = 0;
            // Y axes get a margin of 30 while the X axis has none, so curves start at the left
            // edge but keep space above and below.
            xy.AxisY.AxisMargins = 30;
            var contentPad = new Padding { Left = 0, Top = 6, Right = 6, Bottom = 6 };
            xy.ChartVisualStyle.Padding = contentPad;
            xy.ContainerVisualStyles.Default.Padding = contentPad;
            // Grid lines are turned off at chart level, on the X axis, and on every Y axis
            // returned by GetAllAxesY, which covers per-series axes as well.
            xy.ShowGridLine = false;
            xy.AxisX.MajorGridLines.Visible = false;
            xy.AxisX.MinorGridLines.Visible = false;
            foreach (var ay in BaseChartControlHelper.GetAllAxesY(xy))
            {
                if (ay == null) continue;
                ay.MajorGridLines.Visible = false;
                ay.MinorGridLines.Visible = false;
            }
            // Labels are re-synced last, so styling a chart that already has series also refreshes
            // series and axis names.
            SyncDriveTestWaveChartLocalizedLabels();
        }

        /// <summary>开始新一次测试时清空波形、参考线与系列，不再沿用上一轮显示。</summary>
        private void ClearDriveTestWaveChartAtTestStart()
        {
            EnsureDriveTestWaveChartShell();
            var xy = _driveWaveChartXy;
            if (xy == null) return;
            // Reference lines are cleared before the series and the monitor fields are nulled,
            // leaving no line from a previous run's averages.
            ClearDriveTestWaveReferenceLines();
            xy.ClearSeries();
            _driveWaveMonSpeed = null;
            _driveWaveMonTorque = null;
            _driveWaveMonCurrent = null;
            // The chart is put back into the idle state (not collecting, enlarge allowed) until
            // PrepareDriveTestWaveChartForRun starts a run.
            SetDriveTestWaveChartIdle(chartDriveTest);
            // Both axis sets are refreshed so the empty chart rescales instead of keeping the last
            // run's ranges.
            xy.RefreshAxesX(null, null);
            xy.RefreshAxesY(null, null);
            chartDriveTest.Refresh();
        }

        /// <summary>
        /// 出现波形开始：清空参考线与序列后重建 RPM / 转矩 / 电流三条系列，并刷新坐标、打开采图。
        /// </summary>
        private void PrepareDriveTestWaveChartForRun()
        {
            EnsureDriveTestWaveChartShell();
            var xy = _driveWaveChartXy;
            if (xy == null) return;
            ClearDriveTestWaveReferenceLines();
            // Shell appearance is reapplied before ClearSeries, and the series are then rebuilt
            // from scratch.
            ApplyDriveTestWaveChartShellAppearance(xy);
            xy.ClearSeries();

            GetDriveTestWaveMonitorDisplayNames(out var speedName, out var torqueName, out var currentName);
            // New monitor items are created on each run, so no samples from the previous run are
            // carried into the new series.
            _driveWaveMonSpeed = new CanWaveMonitorItem(speedName);
            _driveWaveMonTorque = new CanWaveMonitorItem(torqueName);
            _driveWaveMonCurrent = new CanWaveMonitorItem(currentName);

            // All three series use the same sample interval DriveTestWaveIntervalMs and the same
            // positional SetProperty arguments.
            double intervalMs = DriveTestWaveIntervalMs;
            xy.AddChartSeries(_driveWaveMonSpeed).SetProperty(
                true, intervalMs, null, null, null, 8000, 100000, null, true);
            xy.AddChartSeries(_driveWaveMonTorque).SetProperty(
                true, intervalMs, null, null, null, 8000, 100000, null, true);
            xy.AddChartSeries(_driveWaveMonCurrent).SetProperty(
                true, intervalMs, null, null, null, 8000, 100000, null, true);
            // Styles are applied after the series exist because the grid-line loop and label sync
            // walk the current series and their Y axes.
            ApplyDriveTestWaveChartStyles(xy);
            xy.RefreshAxesX(null, null);
            xy.RefreshAxesY(null, null);
            // While collecting, enlarging is disabled; SetDriveTestWaveChartIdle reverses both
            // settings.
            chartDriveTest.IsCollecting = true;
            chartDriveTest.EnableEnlarge = false;
            chartDriveTest.Refresh();
        }

        /// <summary>结束采图：停止 UI 采集并允许放大查看。</summary>
        private static void SetDriveTestWaveChartIdle(BaseChartControl chart)
        {
            // This is static and takes the chart as an argument; a null chart is ignored.
            if (chart == null) return;
            chart.IsCollecting = false;
            chart.EnableEnlarge = true;
        }
        #endregion
        /// <summary>每轮点名波形：不分稳态段，三路按原始下标顺序 (point, speed, torque, currentA)。</summary>
        private static List<WaveSampleRow> BuildWaveSampleRows(
            IReadOnlyList<short> speed,
            IReadOnlyList<short> torque,
            IReadOnlyList<double> currentA)
        {
            // The speed list decides the row count; a null or empty speed list gives an empty list
            // even when torque or current hold samples.
            var rows = new List<WaveSampleRow>(speed != null ? speed.Count : 0);
            if (speed == null || speed.Count == 0)
                return rows;
            int nt = torque != null ? torque.Count : 0;
            int nc = currentA != null ? currentA.Count : 0;
            // Example: 5 speed, 3 torque and no current samples give rows 0–4, with torque 0 for
            // rows 3–4 and current 0 in every row; torque or current samples beyond the speed
            // count are dropped.
            for (int i = 0; i < speed.Count; i++)
            {
                short te = i < nt ? torque[i] : (short)0;
                double cu = i < nc ? currentA[i] : 0;
                rows.Add(new WaveSampleRow(i, speed[i], te, cu));
            }

            return rows;
        }

        private bool TryGetUserCurrentThresholdsA(int targetSpeedRpm, out double maxThresholdA, out double meanThresholdA)
        {
            maxThresholdA = 0;
            meanThresholdA = 0;
            // Outside supplier mode both thresholds stay 0, but 1000 and 10000 rpm still report
            // true.
            if (!_supplierWholeMachineChrome)
                return targetSpeedRpm == 1000 || targetSpeedRpm == 10000;

            // In supplier mode the thresholds come from the numeric inputs, converted from decimal
            // to double.
            if (targetSpeedRpm == 1000)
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

            // Any target speed other than 1000 or 10000 rpm has no thresholds.
            return false;
        }

        /// <summary>
        /// Checks run in order: owner window, host with an open analyzer, then the current drive
        /// index. Each failure shows an information box and returns false. host can be non-null on
        /// the drive-index failure, while driveIndex stays -1 on the earlier ones.
        /// </summary>
        private bool TryGetHostContext(out HostComputer host, out int driveIndex)
        {
            host = null;
            driveIndex = -1;

            if (_owner == null)
            {
                MessageBox.Show(this, Ican.T("ICAN.Main.Msg.NoMainWindow"),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            host = _owner.GetHostComputer();
            if (host == null || !host.Analyzer.IsOpen)
            {
                MessageBox.Show(this, Ican.T("ICAN.Main.Msg.ConnectAnalyzerFirst"),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            if (!_owner.TryGetCurrentDriveIndex(out driveIndex))
            {
                MessageBox.Show(this, Ican.T("ICAN.Main.Msg.AssignNodeTabFirst"),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }

            return true;
        }

        private void btnPickTargetModel_Click(object sender, EventArgs e)
        {
            // The model picker lists only engraver-series models.
            using (var dlg = new SelectDriverSeriesForm(
                       this,
                       s => s.SeriesType == SeriesType.EngraverSeries))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                if (dlg.SelectedModel != null)
                    txtTargetModel.Text = dlg.SelectedModel.OriginalModel ?? string.Empty;
            }
        }

        private async void btnLoad_Click(object sender, EventArgs e)
        {
            if (!TryGetHostContext(out var host, out var driveIndex)) return;
            // The button stays disabled during the read to prevent overlapping reads, and finally
            // re-enables it even if the read throws.
            btnLoad.Enabled = false;
            try
            {
                // The device read runs on the thread pool and returns its results as a tuple, so
                // after the await the text boxes are written from the continuation.
                var load = await Task.Run(() =>
                {
                    bool ok = host.DriverModelCodeAccess.ReadModelWorkArea(
                        out string modelText, out string prodText, driveIndex);
                    return (ok, modelText, prodText);
                });
                var ok = load.ok;
                var modelText = load.modelText;
                var prodText = load.prodText;

                // On a failed read the existing text box contents are kept and only a warning is
                // shown.
                if (!ok)
                {
                    MessageBox.Show(this, Ican.T("ICAN.Main.Msg.ReadModelFailed"),
                        Ican.T("ICAN.DriveTest.Msg.LoadCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                txtTargetModel.Text = modelText;
                txtProductNo.Text = prodText;
            }
            finally
            {
                btnLoad.Enabled = true;
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // This only requests cancellation; the running test observes _testCts and stops on its
            // own.
            _testCts?.Cancel();
        }

        private void EndTestRunUi()
        {
            try
            {
                // Cancelling an already disposed source is swallowed, so ending the run still
                // resets the UI.
                _testCts?.Cancel();
            }
            catch
            {
                /* ObjectDisposedException 等:Form 已关闭时吞掉 */
            }

            // The flag is cleared directly and set again inside ApplyRunningUiCore, so it is false
            // even if the UI update is skipped.
            _testRunning = false;
            ApplyRunningUi(false);
        }

        private void ApplyRunningUi(bool running)
        {
            // The UI change is routed through SafeUi rather than touching controls directly.
            SafeUi(() => ApplyRunningUiCore(running));
        }

        private void ApplyRunningUiCore(bool running)
        {
            // Nothing is changed once the form is disposed or disposing.
            if (IsDisposed || Disposing) return;

            _testRunning = running;
            // Start and Stop are always opposite, and model, product number, parameter file and
            // related inputs are locked while running.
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
            // The current threshold inputs are only locked or unlocked in supplier whole-machine
            // mode, matching where TryGetUserCurrentThresholdsA reads them.
            if (_supplierWholeMachineChrome)
            {
                SetControlEnabled(numCurrentMax1000, !running);
                SetControlEnabled(numCurrentMean1000, !running);
                SetControlEnabled(numCurrentMax10000, !running);
                SetControlEnabled(numCurrentMean10000, !running);
            }
        }

        private void SetControlEnabled(Control control, bool enabled)
        {
            // Null or disposed controls are skipped so late UI updates after close do not throw.
            if (control == null || control.IsDisposed) return;
            control.Enabled = enabled;
        }

        private void SetTextBoxReadOnly(TextBox textBox, bool readOnly)
        {
            if (textBox == null || textBox.IsDisposed) return;
            textBox.ReadOnly = readOnly;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            try
            {
                // Closing the form cancels any running test before the base close handling runs.
                _testCts?.Cancel();
            }
            catch
            {
                /* ObjectDisposedException 等:Form 已关闭时吞掉 */
            }

            base.OnFormClosed(e);
        }
    }
}
