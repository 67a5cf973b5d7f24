/*
 * Runs a whole drive test from the Start button and holds the individual steps it calls.
 * btnStart_Click builds this run's step plan, token source and session folder. It runs the steps
 * one at a time on the thread pool through ExecuteStepAsync, stops at the first failure or
 * cancellation, and resets run state in its finally block. Each step takes the host, drive index,
 * logger and token and returns (ok, message). The runner logs that message unless the step set
 * _suppressNextStepErrLog. Steps here write the product number, factory-reset with an optional
 * parameter import, import from a file, soft-reboot and zero the encoder.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevComponents.DotNetBar.Charts;
using DevComponents.DotNetBar.Charts.Style;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Protocol;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Parameter;
using Bravevia.IMotion.CAN.StatusMonitor;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.CAN.BoardTest
{
    public partial class DriveTestFormBase : Common.CanOffice2007FormBase
    {
        /// <summary>
        /// Guarded by _testRunning. The host lookup and the import-plan check can abort before any
        /// run state is touched.
        /// </summary>
        private async void btnStart_Click(object sender, EventArgs e)
        {
            if (_testRunning) return;
            HostComputer host;
            int driveIndex;
            if (!TryGetHostContext(out host, out driveIndex))
            {
                return;
            }

            if (!TryPreparePostFactoryResetImportPlanBeforeStart())
            {
                return;
            }

            OnWholeMachine2TestStart();

            // The previous source is disposed before a new one is created; its token is passed to
            // every step.
            _testCts?.Dispose();
            _testCts = new CancellationTokenSource();
            CancellationToken ct = _testCts.Token;
            listTestResults.Items.Clear();
            listTestResults.HorizontalExtent = 0;
            ClearDriveTestWaveChartAtTestStart();
            ApplyRunningUi(true);

            try
            {
                Log(Ican.F("ICAN.DriveTest.Log.SessionStartFmt", DateTime.Now));
                if (_postFactoryResetImportPlan != null)
                {
                    Log(_postFactoryResetImportPlan.BuildSessionSummaryLine());
                }
                Log(string.Empty);

                // Cleared first, so a failed folder setup leaves the steps with their fallback
                // folders. Success also sets the folder offered for browsing records.
                _driveTestSessionLogDir = null;
                string sessionDir;
                string sessionErr;
                if (TryPrepareDriveTestSessionDirectory(host, driveIndex, out sessionDir, out sessionErr))
                {
                    _driveTestSessionLogDir = sessionDir;
                    LastRecordsBrowseDirectory = sessionDir;
                    Log(Ican.F("ICAN.DriveTest.Log.SessionDirFmt", sessionDir));
                }
                else
                {
                    Log(Ican.F("ICAN.DriveTest.Log.SessionDirFallbackFmt", sessionErr ?? Ican.T("ICAN.DriveTest.Log.UnknownError")));
                }

                Log(string.Empty);

                DriveTestStepKind[] planKinds;
                string[] planTitles;
                int encoderIx;
                // The plan fixes the step kinds, their label titles and the encoder-zero label
                // index that StepEncoderZeroAsync requires. These fields are set before the titles
                // are shown and the visuals reset.
                BuildActiveTestPlanForNextRun(out planKinds, out planTitles, out encoderIx);
                _activeStepKinds = planKinds;
                _stepDefaultTexts = planTitles;
                _encoderZeroStepUiIndex = encoderIx;
                ApplyRuntimeStepTitlesToUi();
                ResetAllStepVisuals();

                for (int step = 0; step < _activeStepKinds.Length; step++)
                {
                    // Cancellation is checked before and after each step, so a stop requested
                    // during a step is reported as stopped even if the step returned normally.
                    if (ct.IsCancellationRequested)
                    {
                        Log(Ican.T("ICAN.DriveTest.Log.TestStopped"));
                        EndTestRunUi();
                        MessageBox.Show(this, Ican.T("ICAN.DriveTest.Msg.TestStopped"), Text,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    if (step > 0)
                    {
                        Log(string.Empty);
                    }

                    SetStepActive(step);
                    // Each step runs on the thread pool, so its Log calls come from there.
                    var result = await Task.Run(() =>
                        ExecuteStepAsync(step, _activeStepKinds[step], host, driveIndex, ct, Log));
                    bool ok = result.Item1;
                    string err = result.Item2;

                    if (ct.IsCancellationRequested)
                    {
                        Log(Ican.T("ICAN.DriveTest.Log.TestStopped"));
                        EndTestRunUi();
                        MessageBox.Show(this, Ican.T("ICAN.DriveTest.Msg.TestStopped"), Text,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }

                    if (!ok)
                    {
                        // The step's error is logged unless the step already wrote its own detail
                        // and set the suppress flag. The flag is then reset so it affects only
                        // this failure.
                        if (!string.IsNullOrEmpty(err) && !_suppressNextStepErrLog)
                        {
                            Log(err);
                        }
                        _suppressNextStepErrLog = false;
                        // Compared ordinally with the localized stopped text: a step that returned
                        // exactly that text is not marked failed.
                        if (!string.Equals(err, Ican.T("ICAN.DriveTest.Err.TestStopped"), StringComparison.Ordinal))
                        {
                            SetStepFailed(step);
                        }
                        Log(Ican.T("ICAN.DriveTest.Log.TestTerminated"));
                        EndTestRunUi();
                        MessageBox.Show(this, string.IsNullOrEmpty(err) ? Ican.T("ICAN.DriveTest.Msg.StepFailed") : err, Text,
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    SetStepDone(step);
                }

                Log(string.Empty);
                Log(Ican.T("ICAN.DriveTest.Log.AllStepsDone"));
                // The log names the fixed summary file in the session folder, or just the file
                // name when no folder was set.
                if (IsWholeMachine2 && TrySaveWholeMachine2SessionSummaryCsv())
                {
                    Log(Ican.F("ICAN.DriveTest.Log.WholeMachine2SummarySavedFmt",
                        System.IO.Path.Combine(_driveTestSessionLogDir ?? string.Empty, "WholeMachineTest2Summary.csv")));
                }
                EndTestRunUi();
                MessageBox.Show(this, Ican.T("ICAN.DriveTest.Msg.AllTestStepsDone"), Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (OperationCanceledException)
            {
                // A cancellation exception thrown out of a step, such as one from Task.Delay with
                // the token, ends the run as stopped rather than as an error.
                Log(Ican.T("ICAN.DriveTest.Log.TestStopped"));
                EndTestRunUi();
                MessageBox.Show(this, Ican.T("ICAN.DriveTest.Msg.TestStopped"), Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Log(Ican.F("ICAN.DriveTest.Log.ExceptionFmt", ex.Message));
                EndTestRunUi();
                MessageBox.Show(this, ex.Message, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // Run-wide state is reset on every exit: the suppress flag on the UI thread,
                // session folder, import plan, token source and running flag. The workspace chrome
                // is reapplied unless the form is already disposed.
                SafeUi(() => { _suppressNextStepErrLog = false; });
                _driveTestSessionLogDir = null;
                _postFactoryResetImportPlan = null;
                if (!IsDisposed && IsWholeMachine2)
                {
                    ApplySupplierWholeMachine2WorkspaceChrome();
                }
                else if (!IsDisposed && IsWholeMachine)
                {
                    ApplySupplierWholeMachineWorkspaceChrome();
                }
                _testCts?.Dispose();
                _testCts = null;
                _testRunning = false;
                ApplyRunningUi(false);
            }
        }

        /// <summary>执行前清除报警并确认 1099 无报警；失败时返回错误信息供步骤层记录。</summary>
        private static (bool ok, string message) TryClearAlarmWithinStep(HostComputer host, int driveIndex, Action<string> log)
        {
            log(Ican.T("ICAN.DriveTest.Log.ClearAlarmStart"));
            string innerDetail;
            // innerDetail is both logged and returned, so the step's message matches the log.
            if (!host.TryClearAlarmThenConfirmNoAlarm(driveIndex, out innerDetail))
            {
                log(Ican.F("ICAN.DriveTest.Log.ClearAlarmFailFmt", innerDetail));
                return (false, innerDetail);
            }
            log(Ican.T("ICAN.DriveTest.Log.ClearAlarmDone"));
            return (true, null);
        }

        private (bool ok, string message) StepWriteNumber(HostComputer host, int driveIndex, Action<string> log, string stepTitle)
        {
            // Both fields are trimmed for logging and for the empty check; empty text is logged as
            // a placeholder.
            string modelText = (txtTargetModel.Text ?? string.Empty).Trim();
            string prodText = (txtProductNo.Text ?? string.Empty).Trim();
            log(stepTitle);
            log(Ican.F("ICAN.DriveTest.Log.TargetModelFmt", string.IsNullOrEmpty(modelText) ? Ican.T("ICAN.DriveTest.Log.EmptyParen") : modelText));
            log(Ican.F("ICAN.DriveTest.Log.ProductionNoFmt", string.IsNullOrEmpty(prodText) ? Ican.T("ICAN.DriveTest.Log.EmptyParen") : prodText));

            if (string.IsNullOrEmpty(modelText))
            {
                log(Ican.T("ICAN.DriveTest.Log.WriteNoFailEmptyModel"));
                return (false, Ican.T("ICAN.DriveTest.Err.EmptyModel"));
            }

            byte supplierCode;
            byte provinceDistrictCode;
            ushort startDate;
            ushort startSequence;
            // The raw text is parsed into supplierCode, provinceDistrictCode, startDate and
            // startSequence; a parse failure fails the step before anything is written.
            if (!TryParseProductionInput(txtProductNo.Text, out supplierCode, out provinceDistrictCode,
                out startDate, out startSequence))
            {
                log(Ican.T("ICAN.DriveTest.Log.WriteNoFailBadProdFmt"));
                return (false, Ican.T("ICAN.DriveTest.Err.BadProductionNo"));
            }

            byte exec;
            // exec holds the driver's execution status, which is formatted into the message when
            // the write is incomplete.
            bool writeOk = host.DriverWriteNumber(driveIndex, provinceDistrictCode, supplierCode,
                startDate, startSequence, modelText, out exec);
            if (!writeOk)
            {
                string detail = Ican.F("ICAN.DriveTest.Err.WriteNoIncompleteFmt", DriverExecutionStatus.Format(exec));
                log(Ican.F("ICAN.DriveTest.Log.WriteNoFailFmt", DriverExecutionStatus.Format(exec)));
                return (false, detail);
            }

            log(Ican.T("ICAN.DriveTest.Log.WriteNoOk"));
            return (true, null);
        }

        private async Task<(bool ok, string message)> StepDriverFactoryResetAsync(
            HostComputer host, int driveIndex, Action<string> log, CancellationToken ct, string stepTitle, bool includePostResetImport)
        {
            log(stepTitle);
            log(Ican.T("ICAN.DriveTest.Log.FactoryResetStart"));
            try
            {
                // Item1 is success and Item2 is the execution status used in the failure text.
                Tuple<bool, byte> result = await host.DriverFactoryResetAsync(driveIndex, ct);
                if (!result.Item1)
                {
                    string detail = DriverExecutionStatus.Format(result.Item2);
                    log(Ican.F("ICAN.DriveTest.Log.FactoryResetIncompleteFmt", detail));
                    return (false, Ican.F("ICAN.DriveTest.Err.FactoryResetIncompleteFmt", detail));
                }

                log(Ican.T("ICAN.DriveTest.Log.FactoryResetOk"));
                // Import is considered only when the caller asks for it, a plan exists and no
                // supplier whole-machine mode is active.
                if (!includePostResetImport)
                {
                    return (true, null);
                }

                BoardTestPostFactoryResetImportPlan plan = _postFactoryResetImportPlan;
                if (plan == null || IsAnySupplierWholeMachine)
                {
                    return (true, null);
                }

                // Import happens only when the plan calls for it and has at least one preloaded
                // row. Otherwise the reset alone counts as success, and the log says why import
                // was skipped.
                if (plan.WillImportAfterReset && plan.PreloadedRows != null && plan.PreloadedRows.Count > 0)
                {
                    log(Ican.T("ICAN.DriveTest.Log.PostResetImportStart"));
                    log(Ican.F("ICAN.DriveTest.Log.ParamFileFmt", plan.ParameterFilePath ?? string.Empty));
                    // With ConfigureAwait(false), the rest of the step continues on the thread
                    // pool; after the import it only logs and reads plan fields.
                    var impResult = await BoardTestParameterImportHelper.ImportParameterRowsToDeviceAsync(
                        host, driveIndex, plan.PreloadedRows, log, ct).ConfigureAwait(false);
                    bool impOk = impResult.Item1;
                    string impErr = impResult.Item2;
                    int eligible = impResult.Item3;
                    if (!impOk)
                    {
                        log(Ican.F("ICAN.DriveTest.Log.PostResetImportFailFmt", impErr ?? Ican.T("ICAN.DriveTest.Log.UnknownError")));
                        return (false, Ican.F("ICAN.DriveTest.Err.PostResetImportFailFmt", impErr ?? Ican.T("ICAN.DriveTest.Log.UnknownError")));
                    }

                    log(Ican.F("ICAN.DriveTest.Log.PostResetImportDoneFmt",
                        plan.ParameterFilePath ?? string.Empty,
                        plan.MatchedModelPattern ?? string.Empty,
                        eligible));
                    return (true, null);
                }

                if (!string.IsNullOrEmpty(plan.MatchedModelPattern))
                {
                    log(Ican.F("ICAN.DriveTest.Log.PostResetImportSkippedFmt", plan.SkipReason ?? Ican.T("ICAN.DriveTest.Log.PostResetImportOnlyFactory")));
                }
                else
                {
                    log(Ican.T("ICAN.DriveTest.Log.PostResetImportOnlyFactory"));
                }

                return (true, null);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the runner reports a stop rather than a reset
                // failure. Any other exception becomes a failed step.
                throw;
            }
            catch (Exception ex)
            {
                log(Ican.F("ICAN.DriveTest.Log.FactoryResetExceptionFmt", ex.Message));
                return (false, Ican.F("ICAN.DriveTest.Err.FactoryResetFailFmt", ex.Message));
            }
        }

        private async Task<(bool ok, string message)> StepParameterImportFromFileAsync(
            HostComputer host,
            int driveIndex,
            Action<string> log,
            CancellationToken ct, string stepTitle)
        {
            log(stepTitle);
            // The path is trimmed. An empty path or a missing file fails before anything is sent
            // to the drive.
            string filePath = (txtParamFile.Text ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(filePath))
            {
                return (false, Ican.T("ICAN.DriveTest.Err.ParamFilePathEmpty"));
            }

            log(Ican.F("ICAN.DriveTest.Log.ParamFilePathFmt", filePath));
            if (!System.IO.File.Exists(filePath))
            {
                return (false, Ican.F("ICAN.DriveTest.Err.ParamFileNotFoundFmt", filePath));
            }

            List<ParameterCatalogRow> importRows = null;
            string loadErr = null;
            // Parsing runs on the thread pool. A null loadErr falls back to a generic parse
            // message.
            bool loaded = await Task.Run(() =>
                BoardTestPostFactoryResetImportPlanner.TryLoadWritableParameterRows(filePath, out importRows, out loadErr))
                .ConfigureAwait(false);
            if (!loaded)
            {
                return (false, loadErr ?? Ican.T("ICAN.DriveTest.Err.CannotParseParamFile"));
            }

            var impResult = await BoardTestParameterImportHelper.ImportParameterRowsToDeviceAsync(
                host, driveIndex, importRows, log, ct).ConfigureAwait(false);
            bool ok = impResult.Item1;
            string error = impResult.Item2;
            int eligible = impResult.Item3;
            if (!ok)
            {
                return (false, error ?? Ican.T("ICAN.DriveTest.Err.ParamImportFailed"));
            }

            log(Ican.F("ICAN.DriveTest.Log.ParamImportDoneFmt", eligible));
            return (true, null);
        }

        private async Task<(bool ok, string message)> StepSoftRebootAsync(
            HostComputer host, int driveIndex, Action<string> log, CancellationToken ct, string stepTitle)
        {
            log(stepTitle);
            log(Ican.F("ICAN.DriveTest.Log.SoftRebootPendingFmt", SoftRebootAppMode));

            byte execFlag;
            // The failure message carries the raw execFlag alongside the mode.
            if (!host.SoftReboot(driveIndex, SoftRebootAppMode, out execFlag))
            {
                return (false, Ican.F("ICAN.DriveTest.Err.SoftRebootFailFmt", SoftRebootAppMode, execFlag));
            }

            log(Ican.T("ICAN.DriveTest.Log.SoftRebootSent"));
            // A fixed settle time follows the reboot. Cancellation throws out to the runner
            // instead of returning a result.
            await Task.Delay(PostSoftRebootSettleMs, ct);
            log(Ican.T("ICAN.DriveTest.Log.SoftRebootOk"));
            return (true, null);
        }

        private async Task<(bool ok, string message)> StepEncoderZeroAsync(
            HostComputer host, int driveIndex, CancellationToken ct, Action<string> log, string stepTitle)
        {
            // A negative index means encoder zeroing is not in the current plan.
            int encIx = _encoderZeroStepUiIndex;
            if (encIx < 0)
            {
                return (false, Ican.T("ICAN.DriveTest.Err.EncoderZeroNotInPlan"));
            }

            log(stepTitle);
            var alarmPre = TryClearAlarmWithinStep(host, driveIndex, log);
            if (!alarmPre.ok)
            {
                return (false, alarmPre.message);
            }

            log(Ican.F("ICAN.DriveTest.Log.EncoderZeroStartFmt", EncoderZeroTotalWaitSeconds));

            byte[] st0;
            if (!host.ReadStatus1(driveIndex, out st0) || st0 == null)
            {
                return (false, Ican.T("ICAN.DriveTest.Err.EncoderZeroPreStatusFail"));
            }

            if (StatusPayloadHasAlarm(st0))
            {
                return (false, Ican.F("ICAN.DriveTest.Err.EncoderZeroPreAlarmFmt", StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(st0)));
            }

            int totalMs = EncoderZeroTotalWaitSeconds * 1000;
            // DriverEncoderZero runs on the thread pool and returns success plus its last status;
            // this loop only watches status and the countdown.
            Task<(bool, byte)> encTask = Task.Run(() => host.DriverEncoderZero(driveIndex));
            DateTime encStartUtc = DateTime.UtcNow;
            // int.MaxValue forces the first countdown update.
            int lastShown = int.MaxValue;

            while (!encTask.IsCompleted)
            {
                if (ct.IsCancellationRequested)
                {
                    StepUiRestoreDefaultFromIndex(encIx);
                    return (false, Ican.T("ICAN.DriveTest.Err.TestStopped"));
                }

                byte[] stPoll;
                if (!host.ReadStatus1(driveIndex, out stPoll) || stPoll == null)
                {
                    log(Ican.T("ICAN.DriveTest.Log.EncoderZeroStatusFail"));
                    StepUiRestoreDefaultFromIndex(encIx);
                    return (false, Ican.T("ICAN.DriveTest.Err.EncoderZeroStatusFail"));
                }

                if (StatusPayloadHasAlarm(stPoll))
                {
                    ushort al = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(stPoll);
                    log(Ican.F("ICAN.DriveTest.Log.EncoderZeroAlarmFmt", al));
                    StepUiRestoreDefaultFromIndex(encIx);
                    return (false, Ican.F("ICAN.DriveTest.Err.EncoderZeroAlarmFmt", al));
                }

                int elapsedSec = (int)((DateTime.UtcNow - encStartUtc).TotalSeconds);
                int remaining = EncoderZeroTotalWaitSeconds - elapsedSec;
                // Clamped at 0 once the wait total has passed while the call is still running.
                if (remaining < 0) remaining = 0;
                if (remaining != lastShown)
                {
                    lastShown = remaining;
                    int remCopy = remaining;
                    SafeUi(() => StepUiShowTail(encIx, Ican.F("ICAN.DriveTest.Log.EncoderZeroTailMonthFmt", remCopy)));
                }

                // A cancelled delay is swallowed; the next pass sees the token and returns
                // stopped.
                try { await Task.Delay(DriveTestStatusPollMs, ct); } catch (OperationCanceledException) { }
            }

            (bool, byte) r;
            // Exceptions from the encoder call become the step message after the label is
            // restored.
            try
            {
                r = await encTask;
            }
            catch (Exception ex)
            {
                SafeUi(() => StepUiRestoreDefaultFromIndex(encIx));
                return (false, ex.Message);
            }

            SafeUi(() => StepUiRestoreDefaultFromIndex(encIx));
            if (r.Item1)
            {
                log(Ican.T("ICAN.DriveTest.Log.EncoderZeroOk"));
                return (true, null);
            }

            // A last status of 0xFE is reported as a timeout over EncoderZeroTotalWaitSeconds.
            // Other statuses are formatted into the incomplete message.
            if (r.Item2 == 0xFE)
            {
                return (false, Ican.F("ICAN.DriveTest.Err.EncoderZeroTimeoutFmt", EncoderZeroTotalWaitSeconds));
            }

            return (false, Ican.F("ICAN.DriveTest.Err.EncoderZeroIncompleteFmt", DriverExecutionStatus.Format(r.Item2)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
