/*
 * Holds the shared UI side of the drive tests: result-list lines in set styles, step-label text,
 * switching the live waveform chart between capture and review, and the speed-run verdict display.
 * Result lines work with the step runner through _suppressNextStepErrLog. When that flag is set,
 * the runner skips logging a step's returned error. Verdict methods append a pass or fail report,
 * re-derive the fail reason from the samples and draw plateau reference lines. Chart methods flush
 * pending monitor samples, throttle Y-axis refreshes and finalize the series after each live
 * segment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevComponents.DotNetBar.Controls;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Wave;
using Bravevia.IMotion.Component.WaveControl;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// 驱动测试共用界面基类：结果列表记录、步骤条文字、实时波形分段与结果裁决的界面部分。
    /// </summary>
    public partial class DriveTestFormBase : CanOffice2007FormBase
    {
        /// <summary>实时波形纵轴自动刷新的最短间隔（ms）。</summary>
        private const int DriveWaveAxisYSyncIntervalMs = 500;

        /// <summary>勾选后实时波形横轴不再跟随最新采样（便于观察）。</summary>
        private readonly CheckBoxX chkDriveWaveScrollPauseForScope = new CheckBoxX();

        /// <summary>
        /// Starts at MinValue so the first axis sync after launch is never throttled.
        /// </summary>
        private DateTime _driveWaveAxisYLastSyncUtc = DateTime.MinValue;

        #region 结果列表记录

        /// <summary>测试过程记录：按当前记录样式追加到结果列表（可在任意线程调用）。</summary>
        private void Log(string message)
        {
            // The emphasis comes from the current style field, so the same call can produce
            // different styles depending on what the run has set.
            AppendTestResult(message, _driveTestLogEmphasis);
        }

        /// <summary>步骤内的错误说明：以红色明细行写入结果列表，步骤返回的同一错误不再重复记录。</summary>
        private void AppendTestErrorLine(string message)
        {
            // The flag is set before writing, so the step runner will not log the step's returned
            // error again after this red detail line.
            _suppressNextStepErrLog = true;
            AppendTestResult(message, TestResultEmphasis.FailDetailRed);
        }

        /// <summary>把一条裁决标题（红色加粗）写入结果列表。</summary>
        private void ApplyDriveWaveFailVerdictHeadline(string headline)
        {
            AppendTestResult(headline, TestResultEmphasis.FailBoldRed);
        }

        #endregion

        #region 步骤条文字

        /// <summary>把步骤条第 <paramref name="index"/> 项恢复为默认标题。</summary>
        private void StepUiRestoreDefaultFromIndex(int index)
        {
            SafeUi(() =>
            {
                // An index outside either the title array or the label list is ignored rather than
                // raising an error; the same check guards StepUiShowTail.
                if (index >= 0 && index < _stepDefaultTexts.Length && index < _stepLabels.Count)
                    StepLabel(index).Text = _stepDefaultTexts[index];
            });
        }

        /// <summary>在步骤条第 <paramref name="index"/> 项默认标题后显示附加文字（如剩余秒数）。</summary>
        private void StepUiShowTail(int index, string tail)
        {
            SafeUi(() =>
            {
                if (index >= 0 && index < _stepDefaultTexts.Length && index < _stepLabels.Count)
                    StepLabel(index).Text = _stepDefaultTexts[index] + tail;
            });
        }

        #endregion

        #region 测速步骤

        /// <summary>单段转速测试（见 <see cref="RunStepCoreAsync"/>）；结束后把结果列表保存到本次测试记录目录。</summary>
        private async System.Threading.Tasks.Task<(bool ok, string message)> StepSpeedRunAsync(
            HostComputer host,
            int driveIndex,
            int targetSpeed,
            System.Threading.CancellationToken ct,
            Action<string> log,
            string stepTitle)
        {
            // The result text is saved whether the step passed or failed.
            var result = await RunStepCoreAsync(host, driveIndex, targetSpeed, ct, log, stepTitle);
            SafeUi(() => TrySaveDriveTestResultText(_driveTestSessionLogDir));
            return (result.Success, result.Message);
        }

        #endregion

        #region 实时波形分段

        /// <summary>一个测速段开始：重建三条曲线并进入采集状态。</summary>
        private void BeginLiveWaveSegmentUi()
        {
            // The pause checkbox is ensured before the chart is prepared for the new segment.
            EnsureDriveWaveScrollPauseCheckBox();
            PrepareDriveTestWaveChartForRun();
        }

        /// <summary>一个测速段结束：退出采集状态，横轴恢复为整段显示。</summary>
        private void EndLiveWaveSegmentUi()
        {
            FinalizeDriveTestWaveChartAfterLiveSegment();
        }

        /// <summary>低速正反转开始：清空曲线并重新登记三条监控项。</summary>
        private void ClearWaveTraceSeries()
        {
            PrepareDriveTestWaveChartForRun();
        }

        /// <summary>低速正反转结束：结束曲线的实时监控状态，保留已采集的波形。</summary>
        private void ClearMonitorWaveCharts()
        {
            FinalizeDriveTestWaveChartAfterLiveSegment();
        }

        /// <summary>把各监控项暂存的采样写入对应曲线并重绘。</summary>
        private void ForceInvalidateDriveWaveChartMonitorsForLiveSegment()
        {
            // Works on a local copy of the chart field; with no chart there is nothing to flush.
            var xy = _driveWaveChartXy;
            if (xy == null)
                return;

            foreach (var mon in new[] { _driveWaveMonSpeed, _driveWaveMonTorque, _driveWaveMonCurrent })
            {
                if (mon == null)
                    continue;
                // TakePendingDataValues drains the monitor's buffer, so each sample reaches the
                // chart once. Monitors with nothing pending are skipped.
                var values = mon.TakePendingDataValues();
                if (values.Count == 0)
                    continue;
                xy.AddPoints(mon, values);
            }

            // A single Refresh follows all three monitors instead of one per series.
            chartDriveTest.Refresh();
        }

        /// <summary>实时采集中按间隔刷新各纵轴范围。</summary>
        private void SyncDriveTrendAxisToHostIfNeeded()
        {
            var xy = _driveWaveChartXy;
            if (xy == null)
                return;
            var now = DateTime.UtcNow;
            // Throttle example: a sync at 0 ms, a skipped call at 300 ms, and another sync at 520
            // ms. The timestamp only moves when a sync happens.
            if ((now - _driveWaveAxisYLastSyncUtc).TotalMilliseconds < DriveWaveAxisYSyncIntervalMs)
                return;
            _driveWaveAxisYLastSyncUtc = now;
            xy.RefreshAxesY(null, null);
        }

        private void EnsureDriveWaveScrollPauseCheckBox()
        {
            // The text is set on every call so it follows the current language. The control is
            // added to groupWave only the first time, while it has no parent.
            chkDriveWaveScrollPauseForScope.Text = Ican.T("ICAN.DriveTest.Wave.PauseScroll");
            if (chkDriveWaveScrollPauseForScope.Parent != null)
                return;
            chkDriveWaveScrollPauseForScope.AutoSize = true;
            chkDriveWaveScrollPauseForScope.Dock = DockStyle.Bottom;
            groupWave.Controls.Add(chkDriveWaveScrollPauseForScope);
        }

        private void FinalizeDriveTestWaveChartAfterLiveSegment()
        {
            var xy = _driveWaveChartXy;
            if (xy != null)
            {
                // Every series gets the same SetProperty call, then both axes are refreshed before
                // the chart is set idle and redrawn.
                foreach (var s in xy._ChartSeries)
                    s.SetProperty(false, null, null, null, null, null, null, null, true);
                xy.RefreshAxesX(null, null);
                xy.RefreshAxesY(null, null);
            }

            SetDriveTestWaveChartIdle(chartDriveTest);
            chartDriveTest.Refresh();
        }

        #endregion

        #region 测速结果裁决（界面）

        /// <summary>测速段分析完成、即将给出裁决：结束实时显示，整段波形可缩放查看。</summary>
        private void StartDriveWaveResultsUi(int targetSpeedRpm)
        {
            FinalizeDriveTestWaveChartAfterLiveSegment();
        }

        /// <summary>
        /// 写入测速结果（通过 / 不合格明细）并在波形上标出平台段与平均转速、平均转矩参考线。
        /// 不合格原因按分析顺序（转速、转矩、电流、转速带）重新判定。
        /// </summary>
        private void UpdateDriveWaveVerdictAppearance(
            bool passed,
            int stepTargetRpm,
            double plateauAverageSpeedRpm,
            double speedDiff,
            int targetSpeed,
            IReadOnlyList<short> torquePctSamples,
            int plateauFirst,
            int plateauLast,
            IReadOnlyList<double> currentASamples,
            double maxThresholdA,
            double meanThresholdA,
            IReadOnlyList<short> speedSamples)
        {
            // Passing runs get the pass report. Failing runs get a reason re-derived from the
            // samples and a fail report. Plateau marks are drawn in both cases.
            if (passed)
            {
                AppendSpeedRunPassReport(plateauAverageSpeedRpm, speedDiff, targetSpeed, torquePctSamples, plateauFirst, plateauLast,
                    currentASamples, maxThresholdA, meanThresholdA, speedSamples);
            }
            else
            {
                var reason = ResolveSpeedRunFailReason(speedSamples, stepTargetRpm, torquePctSamples, currentASamples,
                    plateauFirst, plateauLast, maxThresholdA, meanThresholdA);
                AppendSpeedRunFailReport(reason, plateauAverageSpeedRpm, speedDiff, targetSpeed, torquePctSamples, plateauFirst, plateauLast,
                    currentASamples, maxThresholdA, meanThresholdA, speedSamples);
            }

            ApplyDriveWavePlateauMarks(plateauAverageSpeedRpm, torquePctSamples, plateauFirst, plateauLast);
        }

        /// <summary>
        /// 没有可用平台段时的裁决显示：清除参考线；无法给出明细，因此让步骤返回的失败说明照常记入结果列表。
        /// </summary>
        private void UpdateDriveWaveVerdictAppearanceWithoutPlateau()
        {
            ClearDriveTestWaveReferenceLines();
            chartDriveTest.Refresh();
            // Cleared so the step runner logs the step's returned error, since no detail lines
            // were written here.
            _suppressNextStepErrLog = false;
        }

        /// <summary>通过时：记一行平台段平均转速，并在波形上标出平台段与平均线。</summary>
        private void AppendDriveWaveAvgRpmPlainLogIfPass(
            bool passed,
            int stepTargetRpm,
            double plateauAverageSpeedRpm,
            double speedDiff,
            int targetSpeed,
            IReadOnlyList<short> torquePctSamples,
            int plateauFirst,
            int plateauLast,
            IReadOnlyList<short> speedSamples)
        {
            if (!passed)
                return;
            // A NaN plateau mean has no average to print, but the marks are still applied.
            if (!double.IsNaN(plateauAverageSpeedRpm))
                Log(DriveTestSpeedRunAnalysis.FormatPlateauAverageSpeedLine(plateauAverageSpeedRpm));
            ApplyDriveWavePlateauMarks(plateauAverageSpeedRpm, torquePctSamples, plateauFirst, plateauLast);
        }

        private void ApplyDriveWavePlateauMarks(double plateauAverageSpeedRpm, IReadOnlyList<short> torquePctSamples, int plateauFirst, int plateauLast)
        {
            double? speedAvg = double.IsNaN(plateauAverageSpeedRpm) ? (double?)null : plateauAverageSpeedRpm;
            double? torqueAvg = null;
            if (torquePctSamples != null && plateauFirst >= 0 && plateauLast >= plateauFirst)
            {
                // A torque mean needs samples and an ordered plateau range. plateauFirst -1, or
                // plateauLast below plateauFirst, leaves only the speed line; a NaN mean is
                // dropped too.
                var m = DriveTestSpeedRunAnalysis.MeanTorqueInPlateau(torquePctSamples, plateauFirst, plateauLast);
                if (!double.IsNaN(m))
                    torqueAvg = m;
            }

            ApplyDriveTestPlateauReferenceLines(speedAvg, torqueAvg, plateauFirst, plateauLast);
        }

        private static DriveTestSpeedRunAnalysis.SpeedRunVerdictFailReason ResolveSpeedRunFailReason(
            IReadOnlyList<short> speedSamples,
            int targetSpeed,
            IReadOnlyList<short> torquePctSamples,
            IReadOnlyList<double> currentASamples,
            int plateauFirst,
            int plateauLast,
            double maxThresholdA,
            double meanThresholdA)
        {
            // Checks run in step order: speed analysis with torque first, then the current check
            // only when a threshold is above 0. If both pass, SpeedBand is returned. For example,
            // with both thresholds 0 and a passing speed analysis, the reason is SpeedBand.
            if (!DriveTestSpeedRunAnalysis.TryAnalyzeSpeedRun(speedSamples, targetSpeed, out var reason, out _, out _, out _, out _, out _, torquePctSamples))
                return reason;
            if ((maxThresholdA > 0d || meanThresholdA > 0d)
                && !DriveTestSpeedRunAnalysis.TryCheckCurrentInPlateau(currentASamples, plateauFirst, plateauLast, maxThresholdA, meanThresholdA,
                    out reason, out _, out _, out _))
                return reason;
            return DriveTestSpeedRunAnalysis.SpeedRunVerdictFailReason.SpeedBand;
        }

        #endregion
    }
}
