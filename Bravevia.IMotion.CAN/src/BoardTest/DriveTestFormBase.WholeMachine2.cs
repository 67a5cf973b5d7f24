/*
 * This part of the drive-test form adds the "whole machine test 2" mode. In that mode the settings
 * table is rearranged, and the step plan is picked by whether a parameter file path is entered. A
 * bidirectional low-speed step drives the motor forward and then in reverse while it captures
 * speed, torque and current waveforms, and it keeps the larger plateau current of the two runs.
 * Two nullable milliamp fields hold the results. Test start clears them, the low-speed step and
 * the 10000 rpm speed run set them, and the readout labels and the summary CSV read them. Other
 * members check _wholeMachine2ControlsReady, so the layout method must run before they do any
 * work.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Protocol;
using Bravevia.IMotion.CAN.Wave;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.BoardTest
{
public partial class DriveTestFormBase : CanOffice2007FormBase
{
        #region 整机试机2（WholeMachineTest2）

        /// <summary>
        /// Builds the mode's layout once. The ready flag is set before any control moves, so later
        /// calls return at once. Other methods use the same flag to tell whether this layout exists
        /// yet.
        /// </summary>
        private void EnsureWholeMachine2SettingsControls()
        {
            if (_wholeMachine2ControlsReady)
                return;
            _wholeMachine2ControlsReady = true;

            // The four speed-band controls are taken out first, so the Add calls below place each
            // one at the given column and row: labels in column 0 of rows 12 and 13, numerics in
            // column 1.
            tableSettings.Controls.Remove(lblSpeedBandLower1000);
            tableSettings.Controls.Remove(numSpeedBandLower1000);
            tableSettings.Controls.Remove(lblSpeedBandUpper1000);
            tableSettings.Controls.Remove(numSpeedBandUpper1000);

            tableSettings.Controls.Add(lblSpeedBandLower1000, 0, 12);
            tableSettings.Controls.Add(numSpeedBandLower1000, 1, 12);
            // Each numeric spans columns 1 and 2, so it fills the width its label leaves.
            tableSettings.SetColumnSpan(numSpeedBandLower1000, 2);
            tableSettings.Controls.Add(lblSpeedBandUpper1000, 0, 13);
            tableSettings.Controls.Add(numSpeedBandUpper1000, 1, 13);
            tableSettings.SetColumnSpan(numSpeedBandUpper1000, 2);
        }

        /// <summary>
        /// Sets up the workspace for this mode. It hides the load, product-number and target-model
        /// controls, shows the parameter-file picker, hides the old per-speed current fields and
        /// shows the motor number and the two new current readouts. It then installs a default step
        /// plan. The layout method runs first so that rows 12 and 13 already hold the speed-band
        /// controls when those rows are expanded.
        /// </summary>
        protected void ApplySupplierWholeMachine2WorkspaceChrome()
        {
            EnsureWholeMachine2SettingsControls();

            btnLoad.Visible = false;
            chkAutoStartAfterProductNo.Visible = false;
            lblTargetModel.Visible = false;
            txtTargetModel.Visible = false;
            btnPickTargetModel.Visible = false;
            lblProductNo.Visible = false;
            txtProductNo.Visible = false;

            lblParamFile.Visible = true;
            txtParamFile.Visible = true;
            btnBrowseParamFile.Visible = true;

            // 试机2 结果区使用低速/高速电流显示组件，不展示原速度段电流控件。
            lblCurrentMax1000.Visible = false;
            numCurrentMax1000.Visible = false;
            lblCurrentMean1000.Visible = false;
            numCurrentMean1000.Visible = false;
            lblCurrentMax10000.Visible = false;
            numCurrentMax10000.Visible = false;
            lblCurrentMean10000.Visible = false;
            numCurrentMean10000.Visible = false;

            // Rows 4 to 10 are collapsed and rows 11 to 15 are expanded, so only the rows used by
            // this mode take up height.
            SetTableSettingsRowCollapsed(4, true);
            SetTableSettingsRowCollapsed(5, true);
            SetTableSettingsRowCollapsed(6, true);
            SetTableSettingsRowCollapsed(7, true);
            SetTableSettingsRowCollapsed(8, true);
            SetTableSettingsRowCollapsed(9, true);
            SetTableSettingsRowCollapsed(10, true);
            SetTableSettingsRowCollapsed(11, false);
            SetTableSettingsRowCollapsed(12, false);
            SetTableSettingsRowCollapsed(13, false);
            SetTableSettingsRowCollapsed(14, false);
            SetTableSettingsRowCollapsed(15, false);

            _lblMotorNo.Visible = true;
            _txtMotorNo.Visible = true;
            lblSpeedBandLower1000.Visible = true;
            numSpeedBandLower1000.Visible = true;
            lblSpeedBandUpper1000.Visible = true;
            numSpeedBandUpper1000.Visible = true;

            _lblLowSpeedMaxCurrent.Visible = true;
            _lblLowSpeedMaxCurrentValue.Visible = true;
            _lblLowSpeedMaxCurrentUnit.Visible = true;
            _lblConstSpeedAvgCurrent.Visible = true;
            _lblConstSpeedAvgCurrentValue.Visible = true;
            _lblConstSpeedAvgCurrentUnit.Visible = true;

            // The static array is cloned, so later changes to _activeStepKinds cannot alter the
            // shared sequence. The empty-path plan is only the initial view;
            // BuildActiveTestPlanForWholeMachine2 picks the real plan from the path.
            _activeStepKinds = (DriveTestStepKind[])SupplierWhole2StepSequenceParamPathEmpty.Clone();
            _stepDefaultTexts = BuildWholeMachine2NumberedStepTitles(_activeStepKinds);
            // EncoderZero is the third entry in both sequences of this mode, so this index is 2.
            _encoderZeroStepUiIndex = Array.IndexOf(_activeStepKinds, DriveTestStepKind.EncoderZero);
            // Both results start out null here, so both readouts show the red "_" placeholder
            // until a value is measured.
            RefreshWholeMachine2CurrentDisplays();
            ApplyRuntimeStepTitlesToUi();
        }

        /// <summary>语言切换后刷新「试机2」专属标签。</summary>
        protected void ApplyWholeMachine2LocalizedLabels()
        {
            // Returns early outside this mode or before the layout exists, so the mode-only labels
            // are never touched in other modes.
            if (!IsWholeMachine2 || !_wholeMachine2ControlsReady)
                return;
            _lblMotorNo.Text = Ican.T("ICAN.DriveTest.Label.MotorNumber");
            _lblLowSpeedMaxCurrent.Text = Ican.T("ICAN.DriveTest.Label.LowSpeedMaxCurrent");
            _lblConstSpeedAvgCurrent.Text = Ican.T("ICAN.DriveTest.Label.ConstSpeedAvgCurrent");
        }

        private void ResetWholeMachine2CurrentDisplays()
        {
            if (!IsWholeMachine2)
                return;
            // Setting the values to null, not 0, makes the readouts show the placeholder and makes
            // the summary CSV write empty fields instead of a false zero.
            _wholeMachine2LowSpeedMaxCurrentMa = null;
            _wholeMachine2ConstSpeedAvgCurrentMa = null;
            RefreshWholeMachine2CurrentDisplays();
        }

        private void RefreshWholeMachine2CurrentDisplays()
        {
            if (!IsWholeMachine2)
                return;
            SetWholeMachine2CurrentDisplay(_lblLowSpeedMaxCurrentValue, _lblLowSpeedMaxCurrentUnit, _wholeMachine2LowSpeedMaxCurrentMa);
            SetWholeMachine2CurrentDisplay(_lblConstSpeedAvgCurrentValue, _lblConstSpeedAvgCurrentUnit, _wholeMachine2ConstSpeedAvgCurrentMa);
        }

        /// <summary>
        /// Shows a milliamp value rounded to whole mA, away from zero: 1234.5 gives "1235" and
        /// 1234.4 gives "1234". Null or NaN gives a red "_". The unit label is always set to "mA".
        /// </summary>
        private void SetWholeMachine2CurrentDisplay(Label valueLabel, LabelX unitLabel, double? currentMa)
        {
            if (valueLabel == null || unitLabel == null)
                return;
            unitLabel.Text = "mA";
            // The normal colour is copied from the low-speed caption label, so value text matches
            // it. SystemColors.ControlText is the fallback when that label is null.
            var normalColor = _lblLowSpeedMaxCurrent != null ? _lblLowSpeedMaxCurrent.ForeColor : SystemColors.ControlText;
            if (currentMa.HasValue && !double.IsNaN(currentMa.Value))
            {
                valueLabel.ForeColor = normalColor;
                // Both branches reset the font to the form font, so a red placeholder and a later
                // value look the same apart from colour.
                valueLabel.Font = Font;
                valueLabel.Text = Math.Round(currentMa.Value, 0, MidpointRounding.AwayFromZero)
                    .ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                valueLabel.ForeColor = Color.Red;
                valueLabel.Font = Font;
                valueLabel.Text = "_";
            }
        }

        /// <summary>
        /// Limits the motor number to letters and digits, and only in this mode. Control characters
        /// such as backspace pass through. char.IsLetterOrDigit accepts Unicode letters, not only
        /// ASCII ones.
        /// </summary>
        private void TxtMotorNo_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!IsWholeMachine2)
                return;
            if (char.IsControl(e.KeyChar))
                return;
            if (!char.IsLetterOrDigit(e.KeyChar))
                e.Handled = true;
        }

        /// <summary>
        /// Picks the six-step plan from the trimmed parameter path, and a null Text counts as
        /// empty. The two plans differ only in their first step: DriverFactoryReset when the path
        /// is empty, ParameterImportFromFile when it is set. So the encoder-zero index comes out as
        /// 2 either way.
        /// </summary>
        private void BuildActiveTestPlanForWholeMachine2(out DriveTestStepKind[] kinds, out string[] numberedTitles, out int encoderZeroUiIndex)
        {
            var p = (txtParamFile.Text ?? string.Empty).Trim();
            kinds = string.IsNullOrEmpty(p)
                ? (DriveTestStepKind[])SupplierWhole2StepSequenceParamPathEmpty.Clone()
                : (DriveTestStepKind[])SupplierWhole2StepSequenceParamPathSet.Clone();
            numberedTitles = BuildWholeMachine2NumberedStepTitles(kinds);
            encoderZeroUiIndex = Array.IndexOf(kinds, DriveTestStepKind.EncoderZero);
        }

        private static string BaseTitleForWholeMachine2StepKind(DriveTestStepKind kind)
        {
            // Only the bidirectional step has a title key of its own in this mode; every other
            // kind uses the shared title lookup.
            if (kind == DriveTestStepKind.LowSpeedForwardReverse)
                return Ican.T("ICAN.DriveTest.Step.LowSpeedForwardReverse");
            return BaseTitleForStepKind(kind);
        }

        /// <summary>
        /// Numbers the titles from 1, so the LowSpeedForwardReverse kind at index 3 is shown as
        /// step 4. A null or empty list gives an empty array.
        /// </summary>
        private static string[] BuildWholeMachine2NumberedStepTitles(IReadOnlyList<DriveTestStepKind> kinds)
        {
            if (kinds == null || kinds.Count == 0)
                return new string[0];
            var titles = new string[kinds.Count];
            for (int i = 0; i < kinds.Count; i++)
            {
                titles[i] = Ican.F("ICAN.DriveTest.Step.NumberedFmt", i + 1, BaseTitleForWholeMachine2StepKind(kinds[i]));
            }
            return titles;
        }

        private void ApplyRunningUiWholeMachine2(bool running)
        {
            if (!IsWholeMachine2 || !_wholeMachine2ControlsReady)
                return;
            // Locks the motor number while a test runs, so the number written to the summary
            // matches the unit under test.
            SetTextBoxReadOnly(_txtMotorNo, running);
        }
        #endregion

        #region 结果界面：速度/转矩/电流波形

        /// <summary>试机2 专属：测试启动时重置低速/高速电流显示。</summary>
        private void OnWholeMachine2TestStart()
        {
            if (!IsWholeMachine2)
                return;
            ResetWholeMachine2CurrentDisplays();
        }

        /// <summary>
        /// Only the 10000 rpm run, with plateau indices where 0 &lt;= first &lt;= last, sets the
        /// constant-speed average. A NaN mean leaves the earlier value in place. The mean in amps
        /// becomes mA, for example 1.2345 A gives 1234.5 mA, which is shown as 1235.
        /// </summary>
        private void OnWholeMachine2SpeedRunCompleted(int targetSpeedRpm, IReadOnlyList<double> currentASamples, int plateauFirst, int plateauLast)
        {
            if (!IsWholeMachine2 || targetSpeedRpm != 10000 || plateauFirst < 0 || plateauLast < plateauFirst)
                return;
            double meanCurrentA = DriveTestSpeedRunAnalysis.MeanCurrentInPlateau(currentASamples, plateauFirst, plateauLast);
            if (double.IsNaN(meanCurrentA))
                return;
            _wholeMachine2ConstSpeedAvgCurrentMa = meanCurrentA * 1000.0;
            SafeUi(() => SetWholeMachine2CurrentDisplay(_lblConstSpeedAvgCurrentValue, _lblConstSpeedAvgCurrentUnit, _wholeMachine2ConstSpeedAvgCurrentMa));
        }

        /// <summary>
        /// Writes a header and one data row to the session log directory, overwriting any earlier
        /// file, as UTF-8 with a byte-order mark. Missing current values become empty fields. Any
        /// exception returns false. It also returns false outside this mode or when no session
        /// directory is set. On success, the browse directory points at the session folder.
        /// </summary>
        private bool TrySaveWholeMachine2SessionSummaryCsv()
        {
            if (!IsWholeMachine2 || string.IsNullOrEmpty(_driveTestSessionLogDir))
                return false;
            try
            {
                var summaryPath = Path.Combine(_driveTestSessionLogDir, "WholeMachineTest2Summary.csv");
                var motorNo = (_txtMotorNo?.Text ?? string.Empty).Trim();
                // Uses the same rounding as the on-screen readout, so the CSV and the screen
                // agree. Null becomes an empty field instead of "_".
                string lowDisplay = _wholeMachine2LowSpeedMaxCurrentMa.HasValue
                    ? Math.Round(_wholeMachine2LowSpeedMaxCurrentMa.Value, 0, MidpointRounding.AwayFromZero)
                        .ToString(CultureInfo.InvariantCulture)
                    : string.Empty;
                string constDisplay = _wholeMachine2ConstSpeedAvgCurrentMa.HasValue
                    ? Math.Round(_wholeMachine2ConstSpeedAvgCurrentMa.Value, 0, MidpointRounding.AwayFromZero)
                        .ToString(CultureInfo.InvariantCulture)
                    : string.Empty;
                var paramFile = (txtParamFile.Text ?? string.Empty).Trim();
                using (var writer = new StreamWriter(summaryPath, false, new UTF8Encoding(true)))
                {
                    writer.WriteLine("MotorNumber,LowSpeedMaxCurrent_mA,ConstantSpeedAvgCurrent_mA,ParameterFile,TestTime");
                    writer.WriteLine(string.Format(
                        CultureInfo.InvariantCulture,
                        "{0},{1},{2},{3},{4}",
                        EscapeCsvField(motorNo),
                        EscapeCsvField(lowDisplay),
                        EscapeCsvField(constDisplay),
                        EscapeCsvField(paramFile),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
                }
                LastRecordsBrowseDirectory = _driveTestSessionLogDir;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Quotes a field that holds a comma, a quote, CR or LF, and doubles each inner quote. For
        /// example A"1,2 becomes "A""1,2". Null becomes an empty field.
        /// </summary>
        private static string EscapeCsvField(string value)
        {
            if (value == null)
                return string.Empty;
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }

        /// <summary>
        /// 试机2：正向与反向各驱动一段后无驱动滑行；
        /// 分别取正向/反向两段平台期内的最大电流（A）相比，较大值写入「最大电流」（mA）。
        /// </summary>
        private async Task<(bool ok, string err)> StepLowSpeedForwardReverseAsync(
            HostComputer host,
            int driveIndex,
            CancellationToken ct,
            Action<string> log,
            string stepTitle)
        {
            // The three series are filled in step: each parsed row adds one entry to each list, so
            // index i refers to the same sample in all three. The segment ranges rely on this.
            var speedSeries = new List<short>();
            var torqueSeries = new List<short>();
            var currentSeries = new List<double>();
            // Each tuple is (signed target rpm, first sample index after motor-on, last sample
            // index at stop) for one driven segment.
            var segmentRanges = new List<Tuple<int, int, int>>();
            int segmentCaptureStart = -1;
            bool waveCaptureArmed = false;
            // The live chart is only updated when the waveform panel was expanded as the step
            // started.
            bool waveChartUi = !splitWaveResults.Panel1Collapsed;
            // A zero target with the usual acceleration values. It is used both for the coast
            // command (enable 0x01) and for the disable command (0x00).
            int[] numericsOff = new[] { 0, SpeedAccelDecel, SpeedAccelDecel };
            byte[] waveWidths = { 2, 2, 2 };
            var waveFormats = new Waveform02A7PayloadPresentation.CaptureValueFormat[3];
            uint[] waveAddresses = { DriveTestWaveAddrSpeedRpm, DriveTestWaveAddrTorquePct, DriveTestWaveAddrCurrentMa };
            int preDelayMs = DriveTestWaveMotorOnDelayMs;
            int runMs = WholeMachine2BidirectionalRunMs;
            int pauseMs = WholeMachine2BidirectionalPauseMs;
            int coastMs = DriveTestCoastMsTargetZeroEnableOn;
            int postMs = DriveTestWavePostStopAcquireMs;

            int segmentIndex = 0;
            int segmentTarget = WholeMachine2BidirectionalSpeedRpm;
            DateTime segmentMotorOnUtc = DateTime.MinValue;
            DateTime segmentRunEndUtc = DateTime.MinValue;
            DateTime segmentCoastEndUtc = DateTime.MinValue;
            bool segmentMotorOn = false;
            bool segmentCoastIssued = false;
            bool segmentStopped = false;

            // The time budget is fixed at the start. For example, 500 ms pre-delay, 3000 ms run,
            // 1000 ms coast and 500 ms pause give 5000 ms per segment, and 2 × 5000 + 1000 ms post
            // time gives 11000 ms. No pause follows the second segment, so its share is added to
            // the trailing capture.
            int perSegmentMs = preDelayMs + runMs + coastMs + pauseMs;
            int totalAcquireMs = perSegmentMs * 2 + postMs;

            try
            {
                log(stepTitle);
                var (alarmOk, alarmErr) = TryClearAlarmWithinStep(host, driveIndex, log);
                if (!alarmOk)
                    return (false, alarmErr);
                // The trigger is set with null before capture starts; a failure here aborts the
                // step before the motor is ever enabled.
                if (!host.WaveformSetTrigger(driveIndex, null))
                    return (false, Ican.T("ICAN.DriveTest.Err.WaveTriggerFail"));
                // Channel order here (speed, torque, current, each 2 bytes wide) must match perCh
                // indices 0, 1 and 2 in the parsing below.
                byte[] startWave = NodeProtocolPayload.BuildWaveform01A6Payload(
                    WaveControlStart, DriveTestWaveCycleByte, waveAddresses, waveWidths);
                if (!host.WaveformControl01A6(driveIndex, startWave))
                    return (false, Ican.T("ICAN.DriveTest.Err.WaveStartFail"));
                // From here on, the finally block sends the capture stop command, even on cancel
                // or failure.
                waveCaptureArmed = true;
                // Sets up one segment: a positive target for the first and a negative target for
                // the second. Motor-on, run end and coast end are scheduled relative to now. The
                // capture start is cleared to -1 until the motor is actually enabled.
                void ResetSegment()
                {
                    segmentTarget = segmentIndex == 0 ? WholeMachine2BidirectionalSpeedRpm : -WholeMachine2BidirectionalSpeedRpm;
                    segmentMotorOnUtc = DateTime.UtcNow.AddMilliseconds(preDelayMs);
                    segmentRunEndUtc = segmentMotorOnUtc.AddMilliseconds(runMs);
                    segmentCoastEndUtc = segmentRunEndUtc.AddMilliseconds(coastMs);
                    segmentMotorOn = false;
                    segmentCoastIssued = false;
                    segmentStopped = false;
                    segmentCaptureStart = -1;
                }
                if (waveChartUi)
                    SafeUi(ClearWaveTraceSeries);

                DateTime acqStartUtc = DateTime.UtcNow;
                DateTime acqEndUtc = acqStartUtc.AddMilliseconds(totalAcquireMs);
                ResetSegment();
                // Each pass checks the segment transitions in order (enable, then coast, then
                // disable), then polls one waveform chunk, then sleeps. If a pass comes late, more
                // than one transition can happen in it. Cancellation returns an error, and the
                // finally block still stops the motor and the capture.
                while (DateTime.UtcNow < acqEndUtc)
                {
                    if (ct.IsCancellationRequested)
                        return (false, Ican.T("ICAN.DriveTest.Err.TestStopped"));
                    if (!segmentStopped)
                    {
                        int[] numericsOn = { segmentTarget, SpeedAccelDecel, SpeedAccelDecel };
                        if (!segmentMotorOn && DateTime.UtcNow >= segmentMotorOnUtc)
                        {
                            if (!host.SpeedControl(driveIndex, 0x01, numericsOn))
                                return (false, Ican.T("ICAN.DriveTest.Err.SpeedEnableOnFail"));
                            segmentMotorOn = true;
                            // The analysis range starts at the sample count at motor-on, so
                            // samples from the pre-delay idle time are left out.
                            segmentCaptureStart = speedSeries.Count;
                            log(Ican.F("ICAN.DriveTest.Log.WholeMachine2BidirectionalRunFmt", segmentTarget, runMs));
                        }
                        // Coasting keeps the drive enabled (0x01) with a zero target, before the
                        // drive is turned off.
                        if (segmentMotorOn && !segmentCoastIssued && DateTime.UtcNow >= segmentRunEndUtc)
                        {
                            if (!host.SpeedControl(driveIndex, 0x01, numericsOff))
                                return (false, Ican.T("ICAN.DriveTest.Err.SpeedCoastZeroFail"));
                            segmentCoastIssued = true;
                        }
                        if (segmentMotorOn && segmentCoastIssued && DateTime.UtcNow >= segmentCoastEndUtc)
                        {
                            if (!host.SpeedControl(driveIndex, 0x00, numericsOff))
                                return (false, Ican.T("ICAN.DriveTest.Err.SpeedEnableOffFail"));
                            segmentStopped = true;
                            if (segmentCaptureStart >= 0)
                            {
                                // Math.Max keeps end >= start when no sample has arrived since
                                // motor-on. The range check in the analysis later drops such a
                                // range if it is still past the data.
                                int end = Math.Max(segmentCaptureStart, speedSeries.Count - 1);
                                segmentRanges.Add(Tuple.Create(segmentTarget, segmentCaptureStart, end));
                            }
                            segmentIndex++;
                            // The pause runs only between the two segments. No waveform chunks are
                            // polled during it. After the second segment, segmentStopped stays
                            // true, so the loop only keeps collecting samples until the deadline.
                            if (segmentIndex < 2)
                            {
                                await Task.Delay(pauseMs, ct).ConfigureAwait(false);
                                ResetSegment();
                            }
                        }
                    }
                    // Each chunk is split into three channels. Raw current is converted to amps,
                    // while speed and torque are rounded to short for the stored series.
                    if (host.WaveformTransferPoll(driveIndex, out byte[] chunk) && chunk != null && chunk.Length > 0)
                    {
                        var perCh = new List<double>[3]
                        {
                            new List<double>(), new List<double>(), new List<double>()
                        };
                        if (Waveform02A7PayloadPresentation.TryParseMultiWavePayload(chunk, waveWidths, waveFormats, perCh, out int rows) && rows > 0)
                        {
                            var chunkSpeed = new List<double>(rows);
                            var chunkTorque = new List<double>(rows);
                            var chunkCurrent = new List<double>(rows);
                            for (int i = 0; i < rows; i++)
                            {
                                double ds = perCh[0][i];
                                double dt = perCh[1][i];
                                double dcRaw = perCh[2][i];
                                double curA = DriveTestWaveCurrentPresentation.RawSampleToCurrentA(dcRaw);
                                chunkSpeed.Add(ds);
                                chunkTorque.Add(dt);
                                chunkCurrent.Add(curA);
                                speedSeries.Add((short)Math.Round(ds, MidpointRounding.AwayFromZero));
                                torqueSeries.Add((short)Math.Round(dt, MidpointRounding.AwayFromZero));
                                currentSeries.Add(curA);
                            }
                            if (waveChartUi)
                            {
                                // The monitor references are copied into locals before the UI
                                // callback is queued, so the callback uses the objects in place at
                                // this moment.
                                var monS = _driveWaveMonSpeed;
                                var monT = _driveWaveMonTorque;
                                var monC = _driveWaveMonCurrent;
                                var xyRef = _driveWaveChartXy;
                                SafeUiBegin(() =>
                                {
                                    if (monS != null)
                                        monS.AppendSeries(chunkSpeed, null, 0, xyRef);
                                    if (monT != null)
                                        monT.AppendSeries(chunkTorque, null, 0, xyRef);
                                    if (monC != null)
                                        monC.AppendSeries(chunkCurrent, null, 0, xyRef);
                                });
                            }
                        }
                    }
                    await Task.Delay(DriveTestWavePollSleepMs, ct).ConfigureAwait(false);
                }

                try
                {
                    // An unconditional disable after the loop. Its result and any exception are
                    // ignored, because the measurement no longer depends on it.
                    host.SpeedControl(driveIndex, 0x00, numericsOff);
                }
                catch
                {
                    // ignored
                }

                // 在每段驱动段的平台期内取最大电流（A），正反向相比取较大值
                double maxCurrentA = double.NaN;
                // Each driven segment is cut out of the full series and analysed on its own.
                // Ranges that are inverted or run past the collected speed data are skipped.
                foreach (var range in segmentRanges)
                {
                    int target = range.Item1;
                    int from = range.Item2;
                    int to = range.Item3;
                    if (from > to || from < 0 || to >= speedSeries.Count)
                        continue;
                    var segSpeed = new List<short>(to - from + 1);
                    // Torque and current slices are only built when those series reach the end
                    // index. Torque is passed to the analysis only if its length equals the speed
                    // slice.
                    var segTorque = torqueSeries.Count > to ? new List<short>(to - from + 1) : null;
                    var segCurrent = currentSeries.Count > to ? new List<double>(to - from + 1) : null;
                    for (int i = from; i <= to; i++)
                    {
                        segSpeed.Add(speedSeries[i]);
                        if (segTorque != null) segTorque.Add(torqueSeries[i]);
                        if (segCurrent != null) segCurrent.Add(currentSeries[i]);
                    }
                    IReadOnlyList<short> torqueForAnalysis = (segTorque != null && segTorque.Count == segSpeed.Count) ? segTorque : null;
                    // For the reverse segment, speeds are turned into absolute values and compared
                    // with |target|, so the same plateau detection works for both directions. For
                    // example, -32768 becomes 32768 and is clamped to 32767.
                    IReadOnlyList<short> speedForAnalysis = target < 0
                        ? segSpeed.Select(s => (short)Math.Min(short.MaxValue, Math.Abs((int)s))).ToList()
                        : segSpeed;
                    int analyzeTarget = Math.Abs(target);
                    // Only the plateau first and last indices are used, and they are relative to
                    // the segment slice. A failed analysis or a negative index skips the segment.
                    if (!DriveTestSpeedRunAnalysis.TryAnalyzeSpeedRun(
                            speedForAnalysis,
                            analyzeTarget,
                            out _,
                            out var _,
                            out var _,
                            out var pf,
                            out var pl,
                            out var _,
                            torqueForAnalysis) || pf < 0 || pl < 0)
                        continue;
                    if (segCurrent == null || segCurrent.Count <= pl)
                        continue;
                    // Keeps the larger plateau maximum of the two directions. For example, forward
                    // 1.8 A and reverse 2.1 A give 2.1 A, stored as 2100 mA.
                    double segMax = DriveTestSpeedRunAnalysis.MaxCurrentInPlateau(segCurrent, pf, pl);
                    if (!double.IsNaN(segMax))
                        maxCurrentA = double.IsNaN(maxCurrentA) ? segMax : Math.Max(maxCurrentA, segMax);
                }
                // The step fails only when neither direction produced a plateau current.
                if (double.IsNaN(maxCurrentA))
                    return (false, Ican.T("ICAN.DriveTest.Err.WholeMachine2BidirectionalNoCurrent"));

                _wholeMachine2LowSpeedMaxCurrentMa = maxCurrentA * 1000.0;
                SafeUi(RefreshWholeMachine2CurrentDisplays);
                log(Ican.F("ICAN.DriveTest.Log.WholeMachine2LowSpeedMaxCurrentFmt",
                    DriveTestWaveCurrentPresentation.FormatCurrentA(maxCurrentA),
                    _wholeMachine2LowSpeedMaxCurrentMa.Value.ToString("F0", CultureInfo.InvariantCulture)));
                return (true, null);
            }
            finally
            {
                // Runs on success, failure, cancellation and exceptions alike. It disables a motor
                // that is still in a segment, stops the capture, clears the live charts and saves
                // every sample collected, even from a failed run.
                if (segmentMotorOn && !segmentStopped)
                {
                    try
                    {
                        host.SpeedControl(driveIndex, 0x00, numericsOff);
                    }
                    catch
                    {
                        // ignored
                    }
                }
                if (waveCaptureArmed)
                {
                    try
                    {
                        host.WaveformControl01A6(driveIndex, NodeProtocolPayload.BuildWaveformControlPayload(WaveControlStop));
                    }
                    catch
                    {
                        // ignored
                    }
                    waveCaptureArmed = false;
                }
                if (waveChartUi)
                    SafeUi(ClearMonitorWaveCharts);
                var trace = BuildWaveSampleRows(speedSeries, torqueSeries, currentSeries);
                if (trace.Count > 0)
                {
                    // Without a session directory, the file goes to the speed log directory and
                    // gets a millisecond timestamp suffix, so runs do not overwrite each other.
                    string dir = !string.IsNullOrEmpty(_driveTestSessionLogDir) ? _driveTestSessionLogDir : GetSpeedLogDirectory();
                    string stem = string.Format(CultureInfo.InvariantCulture, "Slot{0}_LowSpeedForwardReverse", driveIndex);
                    if (string.IsNullOrEmpty(_driveTestSessionLogDir))
                        stem += "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture);
                    string wavePath = TrySaveDriveTestWaveCsv(trace, dir, stem + "_Waveform");
                    if (wavePath != null)
                    {
                        log(Ican.F("ICAN.DriveTest.Log.WaveSavedFmt", trace.Count, wavePath));
                        LastRecordsBrowseDirectory = Path.GetDirectoryName(wavePath);
                    }
                }
            }
        }
        #endregion
        #region 结果界面提示辅助

        /// <summary>
        /// One line of the result list: its text and how strongly it is emphasised.
        /// </summary>
        private sealed class TestResultListItem
        {
            public string Text;
            public TestResultEmphasis Emphasis;
        }
        #endregion

        #region 步骤定义与执行

        /// <summary>
        /// The board test runs seven steps, from writing the driver number through to the parameter
        /// reset.
        /// </summary>
        protected static readonly DriveTestStepKind[] BoardTestStepSequence =
        {
            DriveTestStepKind.WriteDriverNumber,
            DriveTestStepKind.DriverFactoryReset,
            DriveTestStepKind.SoftReboot,
            DriveTestStepKind.EncoderZero,
            DriveTestStepKind.RunLowSpeed,
            DriveTestStepKind.RunHighSpeed,
            DriveTestStepKind.ParameterReset
        };

        /// <summary>
        /// 供应商存储类型「整机试机」副界面「参数路径」为空时的执行顺序（步骤列表）。
        /// </summary>
        protected static readonly DriveTestStepKind[] SupplierWholeStepSequenceParamPathEmpty =
        {
            DriveTestStepKind.DriverFactoryReset,
            DriveTestStepKind.SoftReboot,
            DriveTestStepKind.EncoderZero,
            DriveTestStepKind.RunLowSpeed,
            DriveTestStepKind.RunHighSpeed
        };

        /// <summary>
        /// The same plan as the empty-path one, except that it imports parameters from the file
        /// instead of doing a factory reset.
        /// </summary>
        protected static readonly DriveTestStepKind[] SupplierWholeStepSequenceParamPathSet =
        {
            DriveTestStepKind.ParameterImportFromFile,
            DriveTestStepKind.SoftReboot,
            DriveTestStepKind.EncoderZero,
            DriveTestStepKind.RunLowSpeed,
            DriveTestStepKind.RunHighSpeed
        };

        /// <summary>试机2：无参数文件时的 6 步（不含参数导入）。</summary>
        private static readonly DriveTestStepKind[] SupplierWhole2StepSequenceParamPathEmpty =
        {
            DriveTestStepKind.DriverFactoryReset,
            DriveTestStepKind.SoftReboot,
            DriveTestStepKind.EncoderZero,
            DriveTestStepKind.LowSpeedForwardReverse,
            DriveTestStepKind.RunLowSpeed,
            DriveTestStepKind.RunHighSpeed
        };

        /// <summary>试机2：有参数文件时的 6 步（含参数导入）。</summary>
        private static readonly DriveTestStepKind[] SupplierWhole2StepSequenceParamPathSet =
        {
            DriveTestStepKind.ParameterImportFromFile,
            DriveTestStepKind.SoftReboot,
            DriveTestStepKind.EncoderZero,
            DriveTestStepKind.LowSpeedForwardReverse,
            DriveTestStepKind.RunLowSpeed,
            DriveTestStepKind.RunHighSpeed
        };
        #endregion

        #region 速度波形采样

        /// <summary>
        /// One row of the saved waveform CSV. It holds the sample index, the derived elapsed time
        /// and the three channel values.
        /// </summary>
        private struct WaveSampleRow
        {
            public int SampleIndex;
            public long ElapsedMs;
            public short SpeedRpm;
            public short TorquePct;
            public double CurrentA;

            public WaveSampleRow(int sampleIndex, short speedRpm, short torquePct, double currentA)
            {
                SampleIndex = sampleIndex;
                // The elapsed time is the index times the sample interval, rounded. With a 2 ms
                // interval, sample 25 gives 50 ms, so the time column needs no clock reading of
                // its own.
                ElapsedMs = (long)Math.Round(sampleIndex * DriveTestWaveIntervalMs);
                SpeedRpm = speedRpm;
                TorquePct = torquePct;
                CurrentA = currentA;
            }
        }
        #endregion
    }
}
