/*
 * Runs a production test session on one drive and opens saved test records for review. A start
 * click checks the host context and settles the post-factory-reset import plan, which may involve
 * a Yes/No prompt. It then builds the step plan and awaits each step on a pool thread through
 * ExecuteStepAsync, which dispatches by step kind and returns an (ok, err) pair. The first
 * failure, cancellation or exception ends the run. _testCts, _postFactoryResetImportPlan and
 * _driveTestSessionLogDir carry state across the run and are cleared in the start handler's
 * finally block. The record button sniffs a chosen CSV: aligned wave files are plotted on the test
 * chart with plateau reference lines, and other CSVs open in a separate viewer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.Lib;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Protocol;
using Bravevia.IMotion.CAN.Parameter;
using Bravevia.IMotion.CAN.Wave;
using static Bravevia.IMotion.CAN.Localization.Ican;

namespace Bravevia.IMotion.CAN.BoardTest
{
    public partial class DriveBoardMachineTestForm : CanOffice2007FormBase
    {
        /// <summary>
        /// Lines before the header row are skipped. After it, each row gives column 2 as speed,
        /// column 3 as torque and optional column 4 as motor current. A row with an unparsable
        /// speed is dropped whole, a bad torque becomes 0, and a missing or bad current stays 0, so
        /// the three lists always have equal length. For example, "5,40,1500,12,0.8" adds 1500, 12
        /// and 0.8, while "6,45,x,12" adds nothing.
        /// </summary>
        private void TryLoadDriveTestPreviewAlignedWaveCsv(string path)
        {
            var speeds = new List<short>();
            var torqs = new List<short>();
            var motCur = new List<double>();
            // The reader consumes a leading byte order mark, so the trimmed first line can still
            // match the header prefix.
            using (var reader = new StreamReader(path, new UTF8Encoding(true)))
            {
                string line;
                bool inData = false;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0) continue;
                    if (!inData)
                    {
                        // Only the header prefix is compared, ignoring case, so extra trailing
                        // columns in the header are accepted.
                        if (line.StartsWith("Index,ElapsedMs,SpeedFeedbackRpm", StringComparison.OrdinalIgnoreCase))
                            inData = true;
                        continue;
                    }

                    var tok = line.Split(',');
                    // Index, elapsed time, speed and torque must all be present; only the current
                    // column is optional.
                    if (tok.Length < 4)
                        continue;
                    short sp;
                    if (!short.TryParse(tok[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out sp))
                        continue;
                    short tq;
                    if (!short.TryParse(tok[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out tq))
                        tq = 0;
                    double cu = 0;
                    if (tok.Length >= 5)
                        double.TryParse(tok[4], NumberStyles.Float, CultureInfo.InvariantCulture, out cu);
                    speeds.Add(sp);
                    torqs.Add(tq);
                    motCur.Add(cu);
                }
            }

            // A file with no header, or a header with no valid rows, ends here with a warning and
            // leaves the chart untouched.
            if (speeds.Count == 0)
            {
                MessageBox.Show(this, T("ICAN.DriveTest.Msg.WaveFileNoData"), T("ICAN.DriveTest.Msg.TestRecordCaption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The collapsed state is remembered and restored in finally. The panel is therefore
            // shown only while the chart is filled, and afterwards the layout returns to how the
            // user left it.
            bool wasCollapsed = splitWaveResults.Panel1Collapsed;
            if (wasCollapsed)
                splitWaveResults.Panel1Collapsed = false;
            try
            {
                // If the chart fields read next are still null after preparation, nothing is
                // plotted; the finally block still restores the panel. The current monitor is
                // optional.
                PrepareDriveTestWaveChartForRun();
                var xy = _driveWaveChartXy;
                var monS = _driveWaveMonSpeed;
                var monT = _driveWaveMonTorque;
                var monC = _driveWaveMonCurrent;
                if (xy == null || monS == null || monT == null)
                    return;
                var xs = new List<double>(speeds.Count);
                var ys = new List<double>(speeds.Count);
                var yc = new List<double>(speeds.Count);
                for (int i = 0; i < speeds.Count; i++)
                {
                    xs.Add(speeds[i]);
                    ys.Add(i < torqs.Count ? torqs[i] : 0);
                    yc.Add(i < motCur.Count ? motCur[i] : 0);
                }

                // Each series gets one value per sample index, so speed, torque and current line
                // up by row number.
                xy.AddPoints(monS, xs);
                xy.AddPoints(monT, ys);
                // Current is plotted only when a current monitor exists.
                if (monC != null && motCur.Count > 0)
                    xy.AddPoints(monC, yc);
                SetDriveTestWaveChartIdle(chartDriveTest);
                chartDriveTest.Refresh();

                // The target speed comes from the file name. Without one, no analysis runs and any
                // reference lines are cleared.
                int? dtTargetFromName = DriveTestSpeedRunAnalysis.TryParseTargetRpmFromDriveTestFileName(path);
                var dtSpeedRpm = speeds;
                // Torque is passed to the analysis only when it has one value per speed sample and
                // is not empty.
                var dtTorquePercent = torqs.Count == speeds.Count && torqs.Count > 0 ? torqs : null;
                DriveTestSpeedRunAnalysis.SpeedRunVerdictFailReason dtAnalysisFail;
                string dtFailDetail, dtPlateauSource;
                int dtPlateauStartIdx, dtPlateauEndIdx;
                double dtPlateauMeanRpm;
                // Reference lines are drawn only if the analysis succeeds, both plateau indices
                // are non-negative and the mean is a number. Any other outcome clears them, so
                // lines from an earlier load are not left on the chart.
                if (dtTargetFromName.HasValue &&
                    DriveTestSpeedRunAnalysis.TryAnalyzeSpeedRun(
                        dtSpeedRpm,
                        dtTargetFromName.Value,
                        out dtAnalysisFail,
                        out dtFailDetail,
                        out dtPlateauSource,
                        out dtPlateauStartIdx,
                        out dtPlateauEndIdx,
                        out dtPlateauMeanRpm,
                        dtTorquePercent) &&
                    dtPlateauStartIdx >= 0 &&
                    dtPlateauEndIdx >= 0 &&
                    !double.IsNaN(dtPlateauMeanRpm))
                {
                    double? dtReferenceTorquePercent = null;
                    // The torque line is computed only when torque was passed and the plateau
                    // range is not reversed. A NaN mean leaves it null, so only the speed line is
                    // drawn.
                    if (dtTorquePercent != null && dtPlateauEndIdx >= dtPlateauStartIdx)
                    {
                        double tm = DriveTestSpeedRunAnalysis.MeanTorqueInPlateau(
                            torqs,
                            dtPlateauStartIdx,
                            dtPlateauEndIdx);
                        if (!double.IsNaN(tm))
                            dtReferenceTorquePercent = tm;
                    }

                    ApplyDriveTestPlateauReferenceLines(dtPlateauMeanRpm, dtReferenceTorquePercent);
                }
                else
                {
                    ClearDriveTestWaveReferenceLines();
                }
            }
            finally
            {
                if (wasCollapsed)
                    splitWaveResults.Panel1Collapsed = true;
            }
        }

        private void btnViewSpeedLog_Click(object sender, EventArgs e)
        {
            // If creating the log directory fails, the error is swallowed; the existence checks
            // below then fall back to another start folder.
            string dir = GetSpeedLogDirectory();
            try
            {
                Directory.CreateDirectory(dir);
            }
            catch
            {
                // ignore
            }

            // The last browsed folder is preferred if it still exists. Otherwise the dialog starts
            // in the speed log directory, and if that is also missing it starts in the user's
            // Personal folder.
            string openStartDir = !string.IsNullOrEmpty(s_lastDriveTestRecordsBrowseDirectory) &&
                                  Directory.Exists(s_lastDriveTestRecordsBrowseDirectory)
                ? s_lastDriveTestRecordsBrowseDirectory
                : dir;

            string path = null;
            using (var ofd = new OpenFileDialog())
            {
                ofd.Title = T("ICAN.DriveTest.Msg.OpenTestRecord");
                ofd.Filter = T("ICAN.DriveTest.Msg.CsvFilter");
                ofd.InitialDirectory = Directory.Exists(openStartDir)
                    ? openStartDir
                    : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (ofd.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(ofd.FileName))
                    return;
                path = ofd.FileName;
            }

            // The remembered folder is a static field, so it is shared by every instance of this
            // form in the process. A test run also overwrites it with the new session folder.
            s_lastDriveTestRecordsBrowseDirectory = Path.GetDirectoryName(path);

            DriveTestCsvKind csvKind;
            // A file whose kind cannot be determined gets a warning and is not opened.
            if (!DriveTestSpeedRunAnalysis.TryPeekDriveTestCsvKind(path, out csvKind))
            {
                MessageBox.Show(this, T("ICAN.DriveTest.Msg.CsvUnrecognized"), T("ICAN.DriveTest.Msg.TestRecordCaption"), MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            if (csvKind == DriveTestCsvKind.WaveAligned)
            {
                TryLoadDriveTestPreviewAlignedWaveCsv(path);
                return;
            }

            using (var viewer = new DriveTestSpeedLogViewerForm(path))
                viewer.ShowDialog(this);
        }

        /// <summary>
        /// Returns false only when the user declines the prompt. The plan is nulled first, so a
        /// declined or early-returning call never leaves a plan from an earlier run. In supplier
        /// whole-machine mode no plan is made at all, and the factory-reset step then imports
        /// nothing.
        /// </summary>
        private bool TryPreparePostFactoryResetImportPlanBeforeStart()
        {
            _postFactoryResetImportPlan = null;
            if (_supplierWholeMachineChrome)
                return true;

            BoardTestPostFactoryResetImportPlan plan =
                BoardTestPostFactoryResetImportPlanner.PrepareForBoardTest(txtTargetModel.Text);

            // The prompt appears only when the model matched a pattern but the import would not
            // happen. With no matched pattern, the plan is stored silently.
            if (!string.IsNullOrEmpty(plan.MatchedModelPattern) && !plan.WillImportAfterReset)
            {
                string reason = plan.SkipReason ?? T("ICAN.DriveTest.Err.ParamFileLoadFail");
                string msg = F(
                    "ICAN.DriveTest.Msg.ParamFileLoadConfirmFmt",
                    string.IsNullOrWhiteSpace(plan.ModelAscii) ? T("ICAN.DriveTest.Log.EmptyParen") : plan.ModelAscii.Trim(),
                    plan.MatchedModelPattern,
                    reason);
                DialogResult dr = MessageBox.Show(this, msg, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dr != DialogResult.Yes)
                    return false;

                // Answering Yes marks the plan as a user-chosen skip, with a log reason built from
                // the same skip reason.
                BoardTestPostFactoryResetImportPlanner.ApplyUserSkipImport(
                    plan,
                    F("ICAN.DriveTest.Log.UserFactoryOnlyFmt", reason));
            }

            _postFactoryResetImportPlan = plan;
            return true;
        }


        private async void btnStart_Click(object sender, EventArgs e)
        {
            // A second click during a run returns at once.
            if (_testRunning)
                return;
            HostComputer host;
            int driveIndex;
            if (!TryGetHostContext(out host, out driveIndex))
                return;

            // The plan is settled before any UI changes, so declining the prompt leaves the screen
            // and the previous results untouched.
            if (!TryPreparePostFactoryResetImportPlanBeforeStart())
                return;

            // The previous token source is disposed before being replaced. The finally block
            // disposes this one and sets the field to null.
            _testCts?.Dispose();
            _testCts = new CancellationTokenSource();
            CancellationToken ct = _testCts.Token;
            listTestResults.Items.Clear();
            listTestResults.HorizontalExtent = 0;
            ClearDriveTestWaveChartAtTestStart();
            ApplyRunningUi(true);
            try
            {
                // The same log delegate is handed to every step, so step output lands in the
                // results list in order.
                Action<string> log = s => AppendListLine(listTestResults, s);
                log(F("ICAN.DriveTest.Log.SessionStartFmt", DateTime.Now));
                if (_postFactoryResetImportPlan != null)
                    log(_postFactoryResetImportPlan.BuildSessionSummaryLine());
                log(string.Empty);

                _driveTestSessionLogDir = null;
                string sessionDir;
                string sessionErr;
                // A missing session directory is not fatal. The run continues with
                // _driveTestSessionLogDir null, and the fallback reason is logged.
                if (TryPrepareDriveTestSessionDirectory(host, driveIndex, out sessionDir, out sessionErr))
                {
                    _driveTestSessionLogDir = sessionDir;
                    s_lastDriveTestRecordsBrowseDirectory = sessionDir;
                    log(F("ICAN.DriveTest.Log.SessionDirFmt", sessionDir));
                }
                else
                    log(F("ICAN.DriveTest.Log.SessionDirFallbackFmt", sessionErr ?? T("ICAN.DriveTest.Log.UnknownError")));
                log(string.Empty);

                DriveTestStepKind[] planKinds;
                string[] planTitles;
                int encoderIx;
                // The plan is rebuilt on every run. It is stored in fields that
                // ApplyRuntimeStepTitlesToUi, ResetAllStepVisuals and the Set-step helpers read by
                // step index.
                BuildActiveTestPlanForNextRun(out planKinds, out planTitles, out encoderIx);
                _activeStepKinds = planKinds;
                _stepDefaultTexts = planTitles;
                _encoderZeroStepUiIndex = encoderIx;
                ApplyRuntimeStepTitlesToUi();
                ResetAllStepVisuals();

                for (int step = 0; step < _activeStepKinds.Length; step++)
                {
                    // Cancellation is checked both before and after each step. A stop request
                    // therefore never starts a new step and never lets a finished step count as
                    // done.
                    if (ct.IsCancellationRequested)
                    {
                        log(T("ICAN.DriveTest.Log.TestStopped"));
                        EndTestRunUi();
                        MessageBox.Show(this, T("ICAN.DriveTest.Msg.TestStopped"), Text, MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                        return;
                    }

                    if (step > 0)
                        log(string.Empty);

                    SetStepActive(step);

                    // The step runs on a pool thread. The loop awaits before incrementing, so the
                    // step value captured by the lambda is still the current index when it is
                    // read.
                    var result = await Task.Run(() =>
                        ExecuteStepAsync(step, _activeStepKinds[step], host, driveIndex, ct, log));

                    bool ok = result.ok;
                    string err = result.err;

                    // A step that finished after a stop request is reported as stopped, even if it
                    // succeeded.
                    if (ct.IsCancellationRequested)
                    {
                        log(T("ICAN.DriveTest.Log.TestStopped"));
                        EndTestRunUi();
                        MessageBox.Show(this, T("ICAN.DriveTest.Msg.TestStopped"), Text, MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                        return;
                    }

                    if (!ok)
                    {
                        // When _suppressNextStepErrLog is set, the error text is not logged again.
                        // The flag is cleared after every failure, so it affects only one step.
                        if (!string.IsNullOrEmpty(err) && !_suppressNextStepErrLog)
                            log(err);
                        _suppressNextStepErrLog = false;
                        // A failure whose text is the TestStopped error is not marked red, because
                        // it represents a stop rather than a fault.
                        if (!string.Equals(err, T("ICAN.DriveTest.Err.TestStopped"), StringComparison.Ordinal))
                            SetStepFailed(step);
                        log(T("ICAN.DriveTest.Log.TestTerminated"));
                        EndTestRunUi();
                        MessageBox.Show(this, string.IsNullOrEmpty(err) ? T("ICAN.DriveTest.Msg.StepFailed") : err, Text, MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        return;
                    }

                    SetStepDone(step);
                }

                log(string.Empty);
                log(T("ICAN.DriveTest.Log.AllStepsDone"));
                EndTestRunUi();
                MessageBox.Show(this, T("ICAN.DriveTest.Msg.AllTestStepsDone"), Text, MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (OperationCanceledException)
            {
                AppendListLine(listTestResults, T("ICAN.DriveTest.Log.TestStopped"));
                EndTestRunUi();
                MessageBox.Show(this, T("ICAN.DriveTest.Msg.TestStopped"), Text, MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                AppendListLine(listTestResults, F("ICAN.DriveTest.Log.ExceptionFmt", ex.Message));
                EndTestRunUi();
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // This cleanup runs on every exit path, including the early returns inside the
                // loop, so the next run always starts from null plan, null session folder and no
                // token source.
                _driveTestSessionLogDir = null;
                _postFactoryResetImportPlan = null;
                // The supplier workspace layout is reapplied only while the form still exists.
                if (!IsDisposed && _supplierWholeMachineChrome)
                    ApplySupplierWholeMachineWorkspaceChrome();
                _testCts?.Dispose();
                _testCts = null;
                _testRunning = false;
                ApplyRunningUi(false);
            }
        }

        /// <summary>
        /// The host clears the alarm and then confirms that none remains. The host's error text is
        /// both logged and returned as the step error.
        /// </summary>
        private static (bool ok, string err) TryClearAlarmWithinStep(HostComputer host, int driveIndex, Action<string> log)
        {
            log(T("ICAN.DriveTest.Log.ClearAlarmStart"));
            if (!host.TryClearAlarmThenConfirmNoAlarm(driveIndex, out string err))
            {
                log(F("ICAN.DriveTest.Log.ClearAlarmFailFmt", err));
                return (false, err);
            }

            log(T("ICAN.DriveTest.Log.ClearAlarmDone"));
            return (true, null);
        }

        /// <summary>
        /// Maps a step kind to its step method; only the encoder and wave steps receive the UI step
        /// index. Cancellation is rethrown so the start handler reports a stop. Any other exception
        /// becomes a failed result carrying its message, and an unknown kind fails without touching
        /// the drive.
        /// </summary>
        private async Task<(bool ok, string err)> ExecuteStepAsync(int stepIndex, DriveTestStepKind kind, HostComputer host,
            int driveIndex,
            CancellationToken ct, Action<string> log)
        {
            try
            {
                switch (kind)
                {
                    case DriveTestStepKind.WriteProductionNumber:
                        return StepWriteNumber(host, driveIndex, log, T("ICAN.DriveTest.Step.Write"));

                    case DriveTestStepKind.ClearResetAlarm:
                        return TryClearAlarmWithinStep(host, driveIndex, log);

                    case DriveTestStepKind.FactoryReset:
                        return await StepDriverFactoryResetAsync(host, driveIndex, log, ct, T("ICAN.DriveTest.Step.FactoryReset"), false);

                    case DriveTestStepKind.FactoryResetWithPostImport:
                        return await StepDriverFactoryResetAsync(host, driveIndex, log, ct, T("ICAN.DriveTest.Step.FactoryResetThenImport"), true);

                    case DriveTestStepKind.ParameterImportFromFile:
                        return await StepParameterImportFromFileAsync(host, driveIndex, log, ct,
                            T("ICAN.DriveTest.Step.ImportParams"));

                    case DriveTestStepKind.SoftRebootLoadFlash:
                        return await StepSoftRebootAsync(host, driveIndex, log, ct,
                            T("ICAN.DriveTest.Step.SoftReboot"));

                    case DriveTestStepKind.EncoderCalibrationResetToZero:
                        return await StepEncoderCalibrationZeroAsync(stepIndex, host, driveIndex, log, ct,
                            T("ICAN.DriveTest.Step.EncoderZero"));

                    case DriveTestStepKind.WaveSpeedRecord:
                        return await StepWaveSpeedRecordAsync(stepIndex, host, driveIndex, log, ct,
                            T("ICAN.DriveTest.Step.WaveRecord"));

                    case DriveTestStepKind.DriveAutoResLearn:
                        return await StepDriveAutoResLearnAsync(host, driveIndex, log, ct,
                            T("ICAN.DriveTest.Step.ResLearn"));

                    default:
                        return (false, T("ICAN.DriveTest.Err.UnknownStep"));
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                return (false, F("ICAN.DriveTest.Log.StepExceptionFmt", ex.Message));
            }
        }

        /// <summary>
        /// The model is required. The production text is parsed into maji, jiaji, xuhao and yuedu
        /// before the drive is written, and a failure at either check writes nothing to the drive.
        /// </summary>
        private (bool ok, string err) StepWriteNumber(HostComputer host, int driveIndex, Action<string> log, string stepTitle)
        {
            string model = (txtTargetModel.Text ?? string.Empty).Trim();
            string prod = (txtProductNo.Text ?? string.Empty).Trim();
            log(stepTitle);
            log(F("ICAN.DriveTest.Log.TargetModelFmt", string.IsNullOrEmpty(model) ? T("ICAN.DriveTest.Log.EmptyParen") : model));
            log(F("ICAN.DriveTest.Log.ProductionNoFmt", string.IsNullOrEmpty(prod) ? T("ICAN.DriveTest.Log.EmptyParen") : prod));

            if (string.IsNullOrEmpty(model))
            {
                log(T("ICAN.DriveTest.Log.WriteNoFailEmptyModel"));
                return (false, T("ICAN.DriveTest.Err.EmptyModel"));
            }

            // The raw textbox text is parsed, not the trimmed prod used for logging, so any
            // trimming depends on TryParseProductionInput.
            if (!TryParseProductionInput(txtProductNo.Text, out byte maji, out byte jiaji, out ushort xuhao, out ushort yuedu))
            {
                log(T("ICAN.DriveTest.Log.WriteNoFailBadProdFmt"));
                return (false, T("ICAN.DriveTest.Err.BadProductionNo"));
            }

            // jiaji is passed before maji here. On failure the returned status byte is formatted
            // into both the log line and the error.
            bool ok = host.DriverWriteNumber(driveIndex, jiaji, maji, xuhao, yuedu, model, out byte status);
            if (ok)
            {
                log(T("ICAN.DriveTest.Log.WriteNoOk"));
                return (true, null);
            }

            string detail = DriverExecutionStatus.Format(status);
            log(F("ICAN.DriveTest.Log.WriteNoFailFmt", detail));
            return (false, F("ICAN.DriveTest.Err.WriteNoIncompleteFmt", detail));
        }


        /// <summary>
        /// A failed reset fails the step with the drive's formatted status. After a successful
        /// reset, parameters are imported only when post-import is requested, a plan exists,
        /// supplier mode is off, the plan will import and it holds at least one preloaded row.
        /// Every other case still returns success after logging why no import happened.
        /// </summary>
        private async Task<(bool ok, string err)> StepDriverFactoryResetAsync(HostComputer host, int driveIndex, Action<string> log,
            CancellationToken ct, string stepTitle, bool includePostResetImport)
        {
            log(stepTitle);
            log(T("ICAN.DriveTest.Log.FactoryResetStart"));
            try
            {
                // Item1 reports success and Item2 holds the drive's status byte.
                Tuple<bool, byte> result = await host.DriverFactoryResetAsync(driveIndex, ct);
                if (!result.Item1)
                {
                    string detail = DriverExecutionStatus.Format(result.Item2);
                    log(F("ICAN.DriveTest.Log.FactoryResetIncompleteFmt", detail));
                    return (false, F("ICAN.DriveTest.Err.FactoryResetIncompleteFmt", detail));
                }

                log(T("ICAN.DriveTest.Log.FactoryResetOk"));

                if (!includePostResetImport)
                    return (true, null);

                BoardTestPostFactoryResetImportPlan plan = _postFactoryResetImportPlan;
                if (plan == null || _supplierWholeMachineChrome)
                    return (true, null);

                // The import writes rows loaded when the plan was prepared, not the file as it is
                // now.
                if (plan.WillImportAfterReset && plan.PreloadedRows != null && plan.PreloadedRows.Count > 0)
                {
                    log(T("ICAN.DriveTest.Log.PostResetImportStart"));
                    log(F("ICAN.DriveTest.Log.ParamFileFmt", plan.ParameterFilePath ?? string.Empty));
                    (bool impOk, string impErr, int eligible) importResult = await
                        BoardTestParameterImportHelper.ImportParameterRowsToDeviceAsync(
                            host,
                            driveIndex,
                            plan.PreloadedRows,
                            log,
                            ct).ConfigureAwait(false);
                    if (!importResult.impOk)
                    {
                        log(F("ICAN.DriveTest.Log.PostResetImportFailFmt", importResult.impErr ?? T("ICAN.DriveTest.Log.UnknownError")));
                        return (false, F("ICAN.DriveTest.Err.PostResetImportFailFmt", importResult.impErr ?? T("ICAN.DriveTest.Log.UnknownError")));
                    }

                    log(F("ICAN.DriveTest.Log.PostResetImportDoneFmt", plan.ParameterFilePath ?? string.Empty, plan.MatchedModelPattern ?? string.Empty, importResult.eligible));
                    return (true, null);
                }

                // A matched model with no import means the plan was skipped, so the skip reason is
                // logged. With no match, the step logs plain factory-only completion.
                if (!string.IsNullOrEmpty(plan.MatchedModelPattern))
                {
                    log(F("ICAN.DriveTest.Log.PostResetImportSkippedFmt", plan.SkipReason ?? T("ICAN.DriveTest.Log.PostResetImportOnlyFactory")));
                }
                else
                {
                    log(T("ICAN.DriveTest.Log.PostResetImportOnlyFactory"));
                }

                return (true, null);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                log(F("ICAN.DriveTest.Log.FactoryResetExceptionFmt", ex.Message));
                return (false, F("ICAN.DriveTest.Err.FactoryResetFailFmt", ex.Message));
            }
        }

        /// <summary>
        /// Fails without touching the drive when the path is empty or the file does not exist. Rows
        /// are loaded on a pool thread and then written through the same import helper as the
        /// post-reset import. The eligible count from that helper is logged on success.
        /// </summary>
        private async Task<(bool ok, string err)> StepParameterImportFromFileAsync(HostComputer host, int driveIndex, Action<string> log,
            CancellationToken ct, string stepTitle)
        {
            log(stepTitle);
            string filePath = (txtParamFile.Text ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(filePath))
                return (false, T("ICAN.DriveTest.Err.ParamFilePathEmpty"));

            log(F("ICAN.DriveTest.Log.ParamFilePathFmt", filePath));

            if (!File.Exists(filePath))
                return (false, F("ICAN.DriveTest.Err.ParamFileNotFoundFmt", filePath));

            List<ParameterCatalogRow> importRows = null;
            string loadErr = null;
            // The out values are captured into the locals declared above, which are read after the
            // await.
            bool loaded = await Task.Run(() =>
                BoardTestPostFactoryResetImportPlanner.TryLoadWritableParameterRows(filePath, out importRows, out loadErr))
                .ConfigureAwait(false);
            // If the loader gives no error text, a generic parse error is returned.
            if (!loaded)
                return (false, loadErr ?? T("ICAN.DriveTest.Err.CannotParseParamFile"));

            (bool ok, string error, int eligible) result = await
                BoardTestParameterImportHelper.ImportParameterRowsToDeviceAsync(
                    host,
                    driveIndex,
                    importRows,
                    log,
                    ct).ConfigureAwait(false);

            if (!result.ok)
                return (false, result.error ?? T("ICAN.DriveTest.Err.ParamImportFailed"));

            log(F("ICAN.DriveTest.Log.ParamImportDoneFmt", result.eligible));
            return (true, null);
        }

        private async Task<(bool ok, string err)> StepSoftRebootAsync(HostComputer host, int driveIndex, Action<string> log,
            CancellationToken ct,
            string stepTitle)
        {
            log(stepTitle);
            // Mode 0 is always sent, and it appears in both the pending log line and any failure
            // text.
            const byte mode = 0;
            log(F("ICAN.DriveTest.Log.SoftRebootPendingFmt", mode));
            // On failure the status byte sw is included in the error text together with the mode.
            if (!host.SoftReboot(driveIndex, mode, out byte sw))
                return (false, F("ICAN.DriveTest.Err.SoftRebootFailFmt", mode, sw));

            log(T("ICAN.DriveTest.Log.SoftRebootSent"));
            // A fixed 2500 ms wait follows the reboot command. A stop request during the wait
            // throws out of the step, and the start handler reports it as a stop, not a failure.
            await Task.Delay(2500, ct);
            log(T("ICAN.DriveTest.Log.SoftRebootOk"));
            return (true, null);
        }
    }
}
