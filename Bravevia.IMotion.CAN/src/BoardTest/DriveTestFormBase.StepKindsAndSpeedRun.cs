/*
 * Runs one timed motor speed step on a drive and judges the result. It clears and checks alarms,
 * then starts a three-channel waveform capture of speed, torque and current. The motor is enabled
 * at a set delay, run at the target speed, commanded to zero speed while still enabled, and then
 * disabled. Throughout, drive status is polled for alarms and every parsed sample is collected,
 * optionally feeding a live chart. After capture stops, the speed plateau is analysed, then
 * optional current limits and a speed band are checked, and the verdict is reported. A finally
 * block disables the motor and stops capture if still needed, ends the live segment, saves the
 * samples as CSV and applies any pending failure headline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Protocol;
using Bravevia.IMotion.CAN.StatusMonitor;
using Bravevia.IMotion.CAN.Wave;
using WaveformCvf = Bravevia.IMotion.CAN.Wave.Waveform02A7PayloadPresentation.CaptureValueFormat;
using DevComponents.DotNetBar.Charts;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// 驱动测试共用界面基类。
    /// </summary>
    public partial class DriveTestFormBase : Common.CanOffice2007FormBase
    {
        #region 测试类型

        /// <summary>
        /// Members take their integer values from their order (Board = 0, WholeMachine = 1,
        /// WholeMachine2 = 2), so inserting a member shifts every later value.
        /// </summary>
        protected enum DriveTestMode
        {
            Board,
            WholeMachine,
            WholeMachine2
        }

        /// <summary>
        /// Underlying values follow declaration order, from WriteDriverNumber = 0 to ParameterReset
        /// = 9; reordering or inserting members changes any stored or compared integer value.
        /// </summary>
        protected enum DriveTestStepKind
        {
            WriteDriverNumber,
            DriverFactoryReset,
            ParameterImportFromFile,
            SoftReboot,
            EncoderZero,
            LowSpeedForwardReverse,
            RunLowSpeed,
            RunMediumSpeed,
            RunHighSpeed,
            ParameterReset
        }

        /// <summary>
        /// Private to this class; values run from Normal = 0 to FailDetailRed = 5 in declaration
        /// order.
        /// </summary>
        private enum TestResultEmphasis
        {
            Normal,
            PassBoldRed,
            PassBoldRedAligned,
            FailBoldRed,
            FailBoldRedAligned,
            FailDetailRed,
        }

        #endregion

        /// <summary>单段转速测试：启动波形采集，按时序使能、滑行、关闭电机，分析平台段转速、电流与转速带。通过时返回 <c>(true, null)</c>，失败时返回 <c>(false, 失败说明)</c>。</summary>
        private async Task<(bool Success, string Message)> RunStepCoreAsync(
            HostComputer host,
            int driveIndex,
            int targetSpeed,
            CancellationToken ct,
            Action<string> log,
            string stepTitle)
        {
            // Speed and torque are stored as rounded shorts and current as amps; each parsed
            // sample adds one entry to all three lists in the same loop, so their counts grow
            // together.
            var speedSeries = new List<short>();
            var torqueSeries = new List<short>();
            var currentSeriesA = new List<double>();
            // Step state read by both the main body and the finally block: whether a capture stop
            // is owed, whether enable-on was sent, whether disable was already sent (prevents
            // sending it twice), and when it was sent.
            var waveTransStarted = false;
            var runOk = false;
            var enableOffSent = false;
            DateTime? enableOffUtc = null;
            // Every channel is 2 bytes wide; segFormats starts as three default values and is
            // handed to the parser on every packet.
            var segWidths = new byte[] { 2, 2, 2 };
            var segFormats = new WaveformCvf[3];
            // Channel order is speed, torque, current; the parser output is read by index 0, 1 and
            // 2 in that same order.
            var segAddr = new uint[]
            {
                DriveTestWaveAddrSpeedRpm,
                DriveTestWaveAddrTorquePct,
                DriveTestWaveAddrCurrentMa
            };
            // Both payloads carry the speed followed by the accel/decel value twice; the
            // zero-speed payload is used both for the enabled zero-speed phase (enable flag 1) and
            // for disabling (enable flag 0).
            var speedPayloadRun = new int[] { targetSpeed, SpeedAccelDecel, SpeedAccelDecel };
            var speedPayloadOff = new int[] { 0, SpeedAccelDecel, SpeedAccelDecel };
            // Read once, so toggling the panel during the step does not switch chart updates on or
            // off partway through.
            var writeLiveChart = !splitWaveResults.Panel1Collapsed;
            try
            {
                // Cleared at the start so the finally block only applies a headline set while this
                // step was running.
                _pendingAnalysisFailHeadline = null;
                log(stepTitle);

                // Any alarm is cleared before the step does anything else; on failure the helper's
                // own message is returned unchanged.
                var (preAlarmClearOk, preAlarmClearErr) = TryClearAlarmWithinStep(host, driveIndex, log);
                if (!preAlarmClearOk)
                {
                    return (false, preAlarmClearErr);
                }

                // A failed read and a null payload are treated the same way.
                if (!host.ReadStatus1(driveIndex, out var runPreStatus) || runPreStatus == null)
                {
                    AppendTestErrorLine(Ican.T("ICAN.DriveTest.Err.RunPreStatusFail"));
                    return (false, Ican.T("ICAN.DriveTest.Err.RunPreStatusFail"));
                }

                // A drive that still reports an alarm after the clear is rejected before any
                // motion, with the alarm code in the message.
                if (StatusPayloadHasAlarm(runPreStatus))
                {
                    var failPayload = Ican.F("ICAN.DriveTest.Err.RunPreAlarmFmt", StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(runPreStatus));
                    AppendTestErrorLine(failPayload);
                    return (false, failPayload);
                }

                // The trigger is set before capture starts; failing here or at the start command
                // returns while waveTransStarted is still false, so no stop command is sent later.
                if (!host.WaveformSetTrigger(driveIndex, null))
                {
                    AppendTestErrorLine(Ican.T("ICAN.DriveTest.Err.WaveTriggerFail"));
                    return (false, Ican.T("ICAN.DriveTest.Err.WaveTriggerFail"));
                }

                // Start command built from the sample-cycle byte plus the three channel addresses
                // and widths declared above.
                var waveCtrl = NodeProtocolPayload.BuildWaveform01A6Payload(
                    WaveControlStart,
                    DriveTestWaveCycleByte,
                    segAddr,
                    segWidths);
                if (!host.WaveformControl01A6(driveIndex, waveCtrl))
                {
                    AppendTestErrorLine(Ican.T("ICAN.DriveTest.Err.WaveStartFail"));
                    return (false, Ican.T("ICAN.DriveTest.Err.WaveStartFail"));
                }

                // Set only after the start command succeeded, so a stop is sent only for a capture
                // that actually began.
                waveTransStarted = true;
                if (writeLiveChart)
                {
                    SafeUi(() => BeginLiveWaveSegmentUi());
                }

                log(Ican.F("ICAN.DriveTest.Log.WaveAcquirePlanFmt",
                    DriveTestWaveAcquireTotalMs, DriveTestWaveIntervalMs, DriveTestWaveMotorOnDelayMs, DriveTestWaveMotorRunMs, DriveTestCoastMsTargetZeroEnableOn, DriveTestWavePostStopAcquireMs));

                // All phase times are absolute and derived from tSeg0. For example, a 500 ms
                // on-delay, 3000 ms run and 1000 ms zero-speed window give motor-on at 500, run
                // end at 3500 and disable at 4500 ms, while the loop ends at tSegEnd.
                var tSeg0 = DateTime.UtcNow;
                var tSegEnd = tSeg0.AddMilliseconds(DriveTestWaveAcquireTotalMs);
                var tMotorOn = tSeg0.AddMilliseconds(DriveTestWaveMotorOnDelayMs);
                var tRunEnd = tMotorOn.AddMilliseconds(DriveTestWaveMotorRunMs);
                var tCoastEnd = tRunEnd.AddMilliseconds(DriveTestCoastMsTargetZeroEnableOn);

                // Starting at 0 makes the first status poll happen on the first loop pass.
                var coastZeroSent = false;
                long nextStatusPollMs = 0;
                // Each pass handles cancellation, the next due phase change, a status poll when
                // due, one waveform packet poll, and then sleeps.
                while (DateTime.UtcNow < tSegEnd)
                {
                    // Cancellation seen here disables a running motor first and returns a stopped
                    // result; cancellation during the delay at the end of the loop instead throws
                    // from Task.Delay, leaving cleanup to the finally block.
                    if (ct.IsCancellationRequested)
                    {
                        if (runOk && !enableOffSent)
                        {
                            host.SpeedControl(driveIndex, 0, speedPayloadOff);
                            enableOffSent = true;
                            enableOffUtc = DateTime.UtcNow;
                        }
                        log(Ican.T("ICAN.DriveTest.Log.RunAbortedByUser"));
                        return (false, Ican.T("ICAN.DriveTest.Err.TestStopped"));
                    }

                    var elapsedSegMs = (long)(DateTime.UtcNow - tSeg0).TotalMilliseconds;
                    // Enable-on with the target speed is sent once, at the first pass on or after
                    // tMotorOn.
                    if (!runOk && DateTime.UtcNow >= tMotorOn)
                    {
                        if (!host.SpeedControl(driveIndex, 1, speedPayloadRun))
                        {
                            AppendTestErrorLine(Ican.T("ICAN.DriveTest.Err.SpeedEnableOnFail"));
                            return (false, Ican.T("ICAN.DriveTest.Err.SpeedEnableOnFail"));
                        }

                        runOk = true;
                        log(Ican.F("ICAN.DriveTest.Log.RunCmdSentFmt", DriveTestWaveMotorOnDelayMs));
                    }

                    // After the run window, zero speed is sent with enable still 1, so the drive
                    // is commanded to stop while it stays enabled.
                    if (runOk && !enableOffSent && DateTime.UtcNow >= tRunEnd && !coastZeroSent)
                    {
                        if (!host.SpeedControl(driveIndex, 1, speedPayloadOff))
                        {
                            AppendTestErrorLine(Ican.T("ICAN.DriveTest.Err.SpeedCoastZeroFail"));
                            return (false, Ican.T("ICAN.DriveTest.Err.SpeedCoastZeroFail"));
                        }

                        coastZeroSent = true;
                        log(Ican.F("ICAN.DriveTest.Log.CoastZeroFmt", DriveTestCoastMsTargetZeroEnableOn));
                    }

                    // Disable is sent only after the zero-speed command and the zero-speed window;
                    // the log shows milliseconds since motor-on, rounded away from zero.
                    if (runOk && !enableOffSent && coastZeroSent && DateTime.UtcNow >= tCoastEnd)
                    {
                        if (!host.SpeedControl(driveIndex, 0, speedPayloadOff))
                        {
                            AppendTestErrorLine(Ican.T("ICAN.DriveTest.Err.SpeedEnableOffFail"));
                            return (false, Ican.T("ICAN.DriveTest.Err.SpeedEnableOffFail"));
                        }

                        enableOffSent = true;
                        enableOffUtc = DateTime.UtcNow;
                        log(Ican.F("ICAN.DriveTest.Log.EnableOffFmt", (int)Math.Round((DateTime.UtcNow - tMotorOn).TotalMilliseconds, MidpointRounding.AwayFromZero)));
                    }

                    // 周期性检查驱动状态，读取失败或出现报警则立刻中断测试
                    if (elapsedSegMs >= nextStatusPollMs)
                    {
                        // Both a failed read and an alarm disable a running motor before
                        // returning; for an alarm, the logged line and the returned message use
                        // different format keys with the same code.
                        if (!host.ReadStatus1(driveIndex, out var statusPayload) || statusPayload == null)
                        {
                            if (runOk && !enableOffSent) { host.SpeedControl(driveIndex, 0, speedPayloadOff); enableOffSent = true; enableOffUtc = DateTime.UtcNow; }
                            AppendTestErrorLine(Ican.T("ICAN.DriveTest.Err.RunStatusFail"));
                            return (false, Ican.T("ICAN.DriveTest.Err.RunStatusFail"));
                        }

                        if (StatusPayloadHasAlarm(statusPayload))
                        {
                            if (runOk && !enableOffSent) { host.SpeedControl(driveIndex, 0, speedPayloadOff); enableOffSent = true; enableOffUtc = DateTime.UtcNow; }
                            var aNow = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(statusPayload);
                            var msgStr = Ican.F("ICAN.DriveTest.Err.RunAlarmFailFmt", aNow);
                            AppendTestErrorLine(msgStr);
                            return (false, Ican.F("ICAN.DriveTest.Err.RunAlarmFmt", aNow));
                        }

                        // The next poll time moves by a fixed period rather than from the current
                        // time. With a 200 ms period and a stall up to 1000 ms after the 200 ms
                        // poll, the next passes poll back to back (next due 600, 800, 1000) until
                        // the schedule catches up.
                        nextStatusPollMs += DriveTestStatusPollMs;
                    }

                    // Empty or null packets are skipped, and so is a failed poll; sampling
                    // continues on the next pass.
                    if (host.WaveformTransferPoll(driveIndex, out var wtPayload)
                        && wtPayload != null
                        && wtPayload.Length > 0)
                    {
                        // New lists for each packet, so indexes 0 to addedSampleCount-1 refer only
                        // to this packet's samples.
                        var segSeries = new List<double>[]
                        {
                            new List<double>(),
                            new List<double>(),
                            new List<double>()
                        };
                        if (Waveform02A7PayloadPresentation.TryParseMultiWavePayload(
                            wtPayload, segWidths, segFormats, segSeries, out var addedSampleCount)
                            && addedSampleCount > 0)
                        {
                            var addedSpeedSampleValues = new List<double>(addedSampleCount);
                            var addedTorqueSampleValues = new List<double>(addedSampleCount);
                            var addedCurrentSampleValuesA = new List<double>(addedSampleCount);
                            // Speed and torque are rounded away from zero before narrowing to
                            // short (1499.5 becomes 1500, -2.5 becomes -3); the unrounded values
                            // go to the chart, and current is converted to amps for both.
                            for (var si = 0; si < addedSampleCount; si++)
                            {
                                var srS = segSeries[0][si];
                                var srT = segSeries[1][si];
                                var srCA = DriveTestWaveCurrentPresentation.RawSampleToCurrentA(segSeries[2][si]);
                                addedSpeedSampleValues.Add(srS);
                                addedTorqueSampleValues.Add(srT);
                                addedCurrentSampleValuesA.Add(srCA);
                                speedSeries.Add((short)Math.Round(srS, MidpointRounding.AwayFromZero));
                                torqueSeries.Add((short)Math.Round(srT, MidpointRounding.AwayFromZero));
                                currentSeriesA.Add(srCA);
                            }

                            if (writeLiveChart)
                            {
                                // The chart fields are copied into locals before queuing the UI
                                // delegate, so the delegate uses the references current at queue
                                // time together with this packet's value lists.
                                var monSpeed = _driveWaveMonSpeed;
                                var monTorque = _driveWaveMonTorque;
                                var monCurrent = _driveWaveMonCurrent;
                                var xyRef = _driveWaveChartXy;
                                SafeUiBegin(() =>
                                {
                                    DriveChartBand.EnsureAllEnabled(
                                        monSpeed, monTorque, monCurrent);

                                    var ordinals = Common.DriveWaveComponentLanguage.ResolveSeriesOrdinals(
                                        monSpeed, monTorque, monCurrent);
                                    // If ordinal resolution yields nothing, speed falls back to
                                    // series 0 and torque to series 1; current always appends to
                                    // series 0.
                                    var sSpd = Common.DriveWaveComponentLanguage.TryGetSeriesOrdinal(ordinals, 0) ?? 0;
                                    var sTq = Common.DriveWaveComponentLanguage.TryGetSeriesOrdinal(ordinals, 1) ?? 1;

                                    monSpeed.AppendDataValues(sSpd, addedSpeedSampleValues);
                                    monTorque.AppendDataValues(sTq, addedTorqueSampleValues);
                                    monCurrent.AppendDataValues(0, addedCurrentSampleValuesA);

                                    // The X axis is pinned only for windows longer than 0.05 s,
                                    // with seconds converted to milliseconds (10 s gives 10000).
                                    // The current monitor is excluded from the value axis, and
                                    // pinning follows the latest data only while the scroll-pause
                                    // box is unchecked.
                                    var wXSec = AbscissaWindowPreset.GetSlideWindowSpanSeconds();
                                    if (xyRef != null && wXSec > 0.05)
                                    {
                                        DriveChartAbscissaXRange.TryPinXAxisToLatestWindow(
                                            chartDriveTest,
                                            xyRef,
                                            !chkDriveWaveScrollPauseForScope.Checked,
                                            (long)Math.Round(wXSec * 1000d, MidpointRounding.AwayFromZero),
                                            excludeFromValueAxis: monCurrent);
                                    }

                                    ForceInvalidateDriveWaveChartMonitorsForLiveSegment();
                                    SyncDriveTrendAxisToHostIfNeeded();
                                });
                            }
                        }
                    }

                    // The cancellation token also goes to the delay, so cancelling while it waits
                    // throws instead of reaching the check at the top of the loop.
                    await Task.Delay(DriveTestWavePollSleepMs, ct);
                }

                // Covers the case where the loop ends before the disable time was reached, so the
                // motor is not left enabled.
                if (runOk && !enableOffSent)
                {
                    if (!host.SpeedControl(driveIndex, 0, speedPayloadOff))
                    {
                        AppendTestErrorLine(Ican.T("ICAN.DriveTest.Err.SpeedEnableOffFail"));
                        return (false, Ican.T("ICAN.DriveTest.Err.SpeedEnableOffFail"));
                    }

                    enableOffSent = true;
                    enableOffUtc = DateTime.UtcNow;
                    log(Ican.T("ICAN.DriveTest.Log.RunStoppedTail"));
                }

                log(Ican.T("ICAN.DriveTest.Log.WaveAcquireStopping"));
                if (waveTransStarted)
                {
                    // Waits out the remaining time counted from the disable timestamp before
                    // sending the stop command; an exception from the stop command is ignored so
                    // analysis still runs.
                    await WaitRemainingMsAfterEnableOffBeforeWaveStopAsync(enableOffUtc, ct);
                    try
                    {
                        host.WaveformControl01A6(driveIndex, NodeProtocolPayload.BuildWaveformControlPayload(WaveControlStop));
                    }
                    catch
                    {
                        // 忽略停表失败，保证主流程可继续
                    }

                    // Cleared so the finally block does not wait or send stop a second time.
                    waveTransStarted = false;
                }

                // 传入力矩使 <see cref="DriveTestSpeedRunAnalysis.TryAnalyzeSpeedRun"/> 走插值平台
                var torqueForAnalysis = torqueSeries.Count == speedSeries.Count && torqueSeries.Count > 0
                    ? torqueSeries
                    : null;
                // Current is passed on only when it has one entry per speed sample and is not
                // empty; otherwise null is passed.
                var currentForAnalysis = currentSeriesA.Count == speedSeries.Count && currentSeriesA.Count > 0
                    ? currentSeriesA
                    : null;
                // On success the outputs hold the plateau's first and last sample indexes and its
                // mean rpm. Later code treats a negative index as no plateau found and checks the
                // mean for NaN.
                if (!DriveTestSpeedRunAnalysis.TryAnalyzeSpeedRun(
                             speedSeries,
                             targetSpeed,
                             out var analyzeFailReason,
                             out var analysisBasicReasonDetail,
                             out var analysisL2,
                             out var plateauFirst,
                             out var plateauLast,
                             out var plateauAvgRpm,
                             torqueForAnalysis))
                {
                    // Each of the three failure paths below sets this flag and clears the pending
                    // headline before returning.
                    _suppressNextStepErrLog = true;
                    _pendingAnalysisFailHeadline = null;
                    // The difference is NaN when no plateau average exists, and that NaN is passed
                    // to the chart verdict.
                    var speedDiffFail = double.IsNaN(plateauAvgRpm)
                        ? double.NaN
                        : Math.Abs(plateauAvgRpm - targetSpeed);
                    // The second-level detail is added on a new line only when it is not empty.
                    var analyzeFailBody = string.IsNullOrEmpty(analysisL2)
                        ? analysisBasicReasonDetail
                        : analysisBasicReasonDetail + Environment.NewLine + analysisL2;
                    SafeUi(() => StartDriveWaveResultsUi(targetSpeed));
                    double? avgForChart = plateauFirst >= 0 && plateauLast >= 0 && !double.IsNaN(plateauAvgRpm)
                        ? plateauAvgRpm
                        : (double?)null;
                    double? tFailAvg = null;
                    if (torqueForAnalysis != null
                        && plateauFirst >= 0
                        && plateauLast >= plateauFirst)
                    {
                        var tFm = DriveTestSpeedRunAnalysis.MeanTorqueInPlateau(torqueSeries, plateauFirst, plateauLast);
                        if (!double.IsNaN(tFm))
                        {
                            tFailAvg = tFm;
                        }
                    }

                    // The full verdict drawing needs both plateau indexes; otherwise the simpler
                    // no-plateau appearance is used. Current limits are passed as zero because
                    // they were not evaluated yet.
                    if (writeLiveChart)
                    {
                        if (plateauFirst >= 0 && plateauLast >= 0)
                        {
                            SafeUi(() => UpdateDriveWaveVerdictAppearance(
                                false,
                                targetSpeed,
                                plateauAvgRpm,
                                speedDiffFail,
                                targetSpeed,
                                torqueForAnalysis,
                                plateauFirst,
                                plateauLast,
                                currentForAnalysis,
                                0d,
                                0d,
                                speedSeries));
                        }
                        else
                        {
                            SafeUi(() => UpdateDriveWaveVerdictAppearanceWithoutPlateau());
                        }
                    }

                    return (false, analyzeFailBody);
                }

                // 最大/平均电流限值：任一超限即判不合格
                var maxThA = 0d;
                var meanThA = 0d;
                // Both limits start at 0; when neither is positive after the lookup, the current
                // check is skipped entirely.
                TryGetUserCurrentThresholdsA(targetSpeed, out maxThA, out meanThA);
                if ((maxThA > 0d || meanThA > 0d) && !DriveTestSpeedRunAnalysis.TryCheckCurrentInPlateau(
                                                           currentForAnalysis,
                                                           plateauFirst,
                                                           plateauLast,
                                                           maxThA,
                                                           meanThA,
                                                           out var currentFailReason,
                                                           out var _chartQualityDetailLine,
                                                           out _,
                                                           out _))
                {
                    _suppressNextStepErrLog = true;
                    _pendingAnalysisFailHeadline = null;
                    var speedDiffFail = Math.Abs(plateauAvgRpm - targetSpeed);
                    // The current failure reason and the plateau figures are turned into up to
                    // three lines, which are joined into the returned message.
                    DriveTestSpeedRunAnalysis.BuildSpeedRunFailLines(
                        currentFailReason,
                        plateauAvgRpm,
                        speedDiffFail,
                        targetSpeed,
                        torqueForAnalysis,
                        plateauFirst,
                        plateauLast,
                        currentForAnalysis,
                        maxThA,
                        meanThA,
                        out var currL1,
                        out var currL2,
                        out var currL3);
                    var currFailBody = DriveTestSpeedRunAnalysis.JoinSpeedRunVerdictLines(currL1, currL2, currL3);
                    SafeUi(() => StartDriveWaveResultsUi(targetSpeed));
                    double? avgForChart = plateauFirst >= 0 && plateauLast >= 0 && !double.IsNaN(plateauAvgRpm)
                        ? plateauAvgRpm
                        : (double?)null;
                    double? tFailAvg = null;
                    if (torqueForAnalysis != null
                        && plateauFirst >= 0
                        && plateauLast >= plateauFirst)
                    {
                        var tFm = DriveTestSpeedRunAnalysis.MeanTorqueInPlateau(torqueSeries, plateauFirst, plateauLast);
                        if (!double.IsNaN(tFm))
                        {
                            tFailAvg = tFm;
                        }
                    }
                    if (writeLiveChart)
                    {
                        if (plateauFirst >= 0 && plateauLast >= 0)
                        {
                            // Unlike the speed-analysis failure, the actual current limits are
                            // passed here instead of zeros.
                            SafeUi(() => UpdateDriveWaveVerdictAppearance(
                                false,
                                targetSpeed,
                                plateauAvgRpm,
                                speedDiffFail,
                                targetSpeed,
                                torqueForAnalysis,
                                plateauFirst,
                                plateauLast,
                                currentForAnalysis,
                                maxThA,
                                meanThA,
                                speedSeries));
                        }
                        else
                        {
                            SafeUi(() => UpdateDriveWaveVerdictAppearanceWithoutPlateau());
                        }
                    }

                    return (false, currFailBody);
                }

                // The band is always read, but it is checked only for whole-machine suppliers and
                // only when the target equals SpeedBandCheckTarget; every other target skips the
                // band check.
                GetUserSpeedBandRpm(out var bandLowerRpm, out var bandUpperRpm);
                if (IsAnySupplierWholeMachine
                    && targetSpeed == DriveTestSpeedRunAnalysis.SpeedBandCheckTarget
                    && !DriveTestSpeedRunAnalysis.TryCheckSpeedBandInPlateau(
                                    speedSeries,
                                    plateauFirst,
                                    plateauLast,
                                    bandLowerRpm,
                                    bandUpperRpm,
                                    out var bandReasonEnum,
                                    out var bandFailLine,
                                    out _,
                                    out _))
                {
                    _suppressNextStepErrLog = true;
                    _pendingAnalysisFailHeadline = null;
                    SafeUi(() => StartDriveWaveResultsUi(targetSpeed));
                    double? avgForChart = plateauFirst >= 0 && plateauLast >= 0 && !double.IsNaN(plateauAvgRpm)
                        ? plateauAvgRpm
                        : (double?)null;
                    double? tFailAvg = null;
                    if (torqueForAnalysis != null
                        && plateauFirst >= 0
                        && plateauLast >= plateauFirst)
                    {
                        var tFm = DriveTestSpeedRunAnalysis.MeanTorqueInPlateau(torqueSeries, plateauFirst, plateauLast);
                        if (!double.IsNaN(tFm))
                        {
                            tFailAvg = tFm;
                        }
                    }
                    if (writeLiveChart)
                    {
                        if (plateauFirst >= 0 && plateauLast >= 0)
                        {
                            SafeUi(() => UpdateDriveWaveVerdictAppearance(
                                false,
                                targetSpeed,
                                plateauAvgRpm,
                                Math.Abs(plateauAvgRpm - targetSpeed),
                                targetSpeed,
                                torqueForAnalysis,
                                plateauFirst,
                                plateauLast,
                                currentForAnalysis,
                                0d,
                                0d,
                                speedSeries));
                        }
                        else
                        {
                            SafeUi(() => UpdateDriveWaveVerdictAppearanceWithoutPlateau());
                        }
                    }

                    // For a band failure, the band line alone is returned as the message.
                    return (false, bandFailLine);
                }

                // Reached only after the plateau analysis, any current limits and any band check
                // have all passed; the report gets the absolute rpm error (target 1500 and mean
                // 1492.4 give 7.6).
                AppendSpeedRunPassReport(
                    plateauAvgRpm,
                    Math.Abs(plateauAvgRpm - targetSpeed),
                    targetSpeed,
                    torqueForAnalysis,
                    plateauFirst,
                    plateauLast,
                    currentForAnalysis,
                    maxThA,
                    meanThA,
                    speedSeries);

                // The plateau range and current samples are passed on after every passing speed
                // run, whatever the test mode.
                OnWholeMachine2SpeedRunCompleted(
                    targetSpeed,
                    currentForAnalysis,
                    plateauFirst,
                    plateauLast);

                double? passAvg = double.IsNaN(plateauAvgRpm) ? (double?)null : plateauAvgRpm;
                double? passTqAvg = null;
                if (torqueForAnalysis != null
                    && plateauFirst >= 0
                    && plateauLast >= plateauFirst)
                {
                    var tpm = DriveTestSpeedRunAnalysis.MeanTorqueInPlateau(torqueSeries, plateauFirst, plateauLast);
                    if (!double.IsNaN(tpm))
                    {
                        passTqAvg = tpm;
                    }
                }
                if (writeLiveChart)
                {
                    // Called with a pass flag of true; only the speed and torque data are passed,
                    // without current.
                    SafeUi(() => AppendDriveWaveAvgRpmPlainLogIfPass(
                        true,
                        targetSpeed,
                        plateauAvgRpm,
                        Math.Abs(plateauAvgRpm - targetSpeed),
                        targetSpeed,
                        torqueForAnalysis,
                        plateauFirst,
                        plateauLast,
                        speedSeries));
                }

                return (true, null);
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions such as the one
                // thrown by a cancelled delay; a disable that throws here is ignored.
                if (runOk && !enableOffSent)
                {
                    try { host.SpeedControl(driveIndex, 0, speedPayloadOff); } catch { }
                    enableOffSent = true;
                    enableOffUtc = DateTime.UtcNow;
                }
                // Stop is sent here only if the main body did not already send it, for example
                // after an early return during sampling.
                if (waveTransStarted)
                {
                    await WaitRemainingMsAfterEnableOffBeforeWaveStopAsync(enableOffUtc, ct);
                    try { host.WaveformControl01A6(driveIndex, NodeProtocolPayload.BuildWaveformControlPayload(WaveControlStop)); } catch { }
                    waveTransStarted = false;
                }

                // The live segment is ended whenever the chart is enabled, even on returns that
                // happen before the segment was begun.
                if (writeLiveChart)
                {
                    SafeUi(() => EndLiveWaveSegmentUi());
                }

                // Whatever samples were collected are saved, including partial runs that were
                // aborted or failed; nothing is written when there are none.
                var waveSampleRows = BuildWaveSampleRows(speedSeries, torqueSeries, currentSeriesA);
                if (waveSampleRows.Count > 0)
                {
                    // The session folder is used when set; otherwise the speed log folder is used
                    // and a local timestamp is appended so repeated runs do not share a name, for
                    // example Slot2_Target1500rpm plus _ and the timestamp, then _Waveform.
                    var waveDir = !string.IsNullOrEmpty(_driveTestSessionLogDir)
                        ? _driveTestSessionLogDir
                        : GetSpeedLogDirectory();
                    var baseName = string.Format(CultureInfo.InvariantCulture,
                        "Slot{0}_Target{1}rpm", driveIndex, targetSpeed);
                    if (string.IsNullOrEmpty(_driveTestSessionLogDir))
                        baseName += "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture);
                    var waveSavedPath = TrySaveDriveTestWaveCsv(waveSampleRows, waveDir, baseName + "_Waveform");
                    if (waveSavedPath != null)
                    {
                        log(Ican.F("ICAN.DriveTest.Log.WaveSavedFmt", waveSampleRows.Count, waveSavedPath));
                        // A successful save also remembers its folder for later record browsing.
                        LastRecordsBrowseDirectory = Path.GetDirectoryName(waveSavedPath);
                    }
                    else
                    {
                        log(Ican.T("ICAN.DriveTest.Log.WaveSaveFail"));
                    }
                }

                // The headline is read and cleared before it is applied on the UI thread, so it is
                // shown at most once.
                var pendingHead = _pendingAnalysisFailHeadline;
                _pendingAnalysisFailHeadline = null;
                if (!string.IsNullOrEmpty(pendingHead))
                {
                    SafeUi(() => ApplyDriveWaveFailVerdictHeadline(pendingHead));
                }
            }
        }
    }
}
