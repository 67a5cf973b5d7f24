/*
 * Drives one CAN drive back and forth between two target pulse positions on a background thread,
 * and shows the commanded and fed-back position read from status request 1. btnStart_Click
 * snapshots the inputs and starts RunLoop. For each side, RunLoop sends a position command, polls
 * until the command position is within 1 pulse of the target, waits up to 3 s for feedback to fall
 * within the user threshold, then keeps polling for 300 ms before switching sides. A failed send
 * or read, a nonzero alarm code, a feedback timeout or an exception ends the loop with a reason,
 * while cancellation ends it without one; on exit it sends a zeroed mode-0 command and
 * SyncLoopStateToStopped restores the buttons on the UI thread. The one-shot Refresh read and the
 * loop each check the other's state, so they are kept from using the analyzer together.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.StatusMonitor;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.MotionControl
{
    /// <summary>A/B 两个目标位置之间往返的位置回环。每次下发目标后轮询状态：先等控制器指令位置（Ch141）到达目标，再在超时内等位置反馈（Ch7）进入误差阈值，停留片刻后换侧。状态栏显示控制器指令位置（Ch141）与位置反馈（Ch7）。</summary>
    public class PositionLoopForm : CanOffice2007FormBase
    {
        /// <summary>
        /// Tolerance for the command-position phase: Ch141 must be within 1 pulse of the target, so
        /// target 10000000 accepts 9999999 through 10000001. Unlike the feedback threshold, it
        /// cannot be edited in the form.
        /// </summary>
        private const int HiddenInPositionTolerancePulses = 1;
        /// <summary>控制器在线时刷新状态读出的固定间隔（毫秒）。</summary>
        private const int StatusPollIntervalMs = 100;
        /// <summary>下发完一段目标后，反馈需在此时间窗内进入到位容差，否则判为未跟上、结束回环。</summary>
        private const int PostCommandMatchFeedbackTimeoutMs = 3000;
        /// <summary>反馈已在容差内后仍至少停留该时间（毫秒）再换侧，避免刚进窗口就立刻换侧。</summary>
        private const int PostCommandArrivalDelayBeforeReverseMs = 300;

        /// <summary>
        /// Owner form that supplies the host computer and the current drive index; the constructor
        /// guarantees it is not null.
        /// </summary>
        private readonly MainForm _mainForm;

        /// <summary>
        /// Cancellation source for the running loop, created on each start; StopLoopInternal
        /// cancels it, and only SyncLoopStateToStopped disposes and clears it.
        /// </summary>
        private CancellationTokenSource _loopCts;
        /// <summary>
        /// Worker running RunLoop. After cancellation it is kept until it has actually exited, so
        /// Start and Refresh can see it is still alive and refuse.
        /// </summary>
        private Thread _loopThread;
        /// <summary>
        /// True from the moment Start launches a loop until SyncLoopStateToStopped clears it on the
        /// UI thread; it gates Start, Stop, Refresh and the input controls.
        /// </summary>
        private volatile bool _loopRunning;
        /// <summary>
        /// Set once closing begins; from then on Refresh stays disabled and one-shot status reads
        /// return early.
        /// </summary>
        private bool _formClosingShutdown;
        /// <summary>
        /// Blocks overlapping one-shot reads. It is raised on the UI thread before the background
        /// read and cleared either by the posted display callback or, when nothing was posted, by
        /// the task's finally block; Start also refuses while it is set.
        /// </summary>
        private bool _statusDisplayPollInProgress;

        private System.Windows.Forms.TableLayoutPanel tableRoot;
        private System.Windows.Forms.FlowLayoutPanel flowButtons;
        private DevComponents.DotNetBar.ButtonX btnStart;
        private DevComponents.DotNetBar.ButtonX btnStop;
        private DevComponents.DotNetBar.ButtonX btnRefresh;
        private System.Windows.Forms.TableLayoutPanel tableFields;
        private DevComponents.DotNetBar.LabelX lblTargetA;
        private System.Windows.Forms.NumericUpDown numTargetA;
        private DevComponents.DotNetBar.LabelX lblTargetB;
        private System.Windows.Forms.NumericUpDown numTargetB;
        private DevComponents.DotNetBar.LabelX lblPosTolerance;
        private System.Windows.Forms.NumericUpDown numPosTolerance;
        private DevComponents.DotNetBar.LabelX lblCurrentPosCmd;
        private System.Windows.Forms.TextBox txtCurrentPosCmd;
        private DevComponents.DotNetBar.LabelX lblCurrentPosFb;
        private System.Windows.Forms.TextBox txtCurrentPosFb;
        private DevComponents.DotNetBar.LabelX lblTargetSpeed;
        private System.Windows.Forms.NumericUpDown numTargetSpeed;
        private DevComponents.DotNetBar.LabelX lblTargetAcc;
        private System.Windows.Forms.NumericUpDown numTargetAcc;
        private DevComponents.DotNetBar.LabelX lblTargetDec;
        private System.Windows.Forms.NumericUpDown numTargetDec;
        private DevComponents.DotNetBar.LabelX lblHint;
        private System.Windows.Forms.TextBox txtLog;
        private System.ComponentModel.IContainer components = null;

        public PositionLoopForm(MainForm owner)
        {
            _mainForm = owner ?? throw new ArgumentNullException(nameof(owner));
            InitializeComponent();
            // Order matters: ranges must be widened before defaults are set, because NumericUpDown
            // throws when Value falls outside Minimum..Maximum, and the designer leaves most of
            // these boxes at 0..100.
            ConfigureNumericRanges();
            ApplyDefaultInputValues();
        }

        private void ConfigureNumericRanges()
        {
            // Targets, speed, acceleration and deceleration accept the full int32 range, so the
            // (int) casts in btnStart_Click stay within int; the tolerance is kept non-negative.
            var min = new decimal(int.MinValue);
            var max = new decimal(int.MaxValue);

            foreach (var nud in new[] { numTargetA, numTargetB, numTargetSpeed, numTargetAcc, numTargetDec })
            {
                nud.Minimum = min;
                nud.Maximum = max;
            }

            numPosTolerance.Minimum = decimal.Zero;
            numPosTolerance.Maximum = max;
        }

        private void ApplyDefaultInputValues()
        {
            // These replace the designer values; A = 10000000 and B = -10000000 give a swing of
            // 20000000 pulses between sides.
            numTargetA.Value = 10000000m;
            numTargetB.Value = -10000000m;
            numTargetSpeed.Value = 5000m;
            numTargetAcc.Value = 100m;
            numTargetDec.Value = 100m;
            numPosTolerance.Value = 20000m;
        }

        internal void ApplyConnectionState(bool analyzerOpen)
        {
            // When the analyzer is closed, any running loop is cancelled and joined first; on the
            // UI thread this resets _loopRunning before the read below.
            if (!analyzerOpen)
                StopLoopInternal(waitJoin: true);

            var loopIdle = !_loopRunning;
            SetInputsEnabled(analyzerOpen && loopIdle);

            btnStart.Enabled = analyzerOpen && loopIdle;
            btnStop.Enabled = _loopRunning && analyzerOpen;
            btnRefresh.Enabled = analyzerOpen && loopIdle && !_formClosingShutdown;

            if (!analyzerOpen)
            {
                txtCurrentPosCmd.Text = "—";
                txtCurrentPosFb.Text = "—";
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            ScheduleReadCurrentStatusDisplayOnce();
        }

        /// <summary>位置循环内刷新状态会与 <see cref="HostComputer.PositionControl"/> 争抢分析仪，此时禁止「刷新」。</summary>
        private void ScheduleReadCurrentStatusDisplayOnce()
        {
            // Returns early during closing, while a loop runs or its thread has not exited yet, or
            // while an earlier one-shot read is still pending.
            if (IsDisposed || _formClosingShutdown) return;
            if (_loopRunning || (_loopThread != null && _loopThread.IsAlive)) return;
            if (_statusDisplayPollInProgress) return;

            var host = _mainForm.GetHostComputer();
            if (host == null || !host.Analyzer.IsOpen)
            {
                txtCurrentPosCmd.Text = "—";
                txtCurrentPosFb.Text = "—";
                return;
            }
            if (!_mainForm.TryGetCurrentDriveIndex(out var driveIndex))
            {
                txtCurrentPosCmd.Text = "—";
                txtCurrentPosFb.Text = "—";
                return;
            }

            // The flag is raised on the UI thread before the task starts, so a second click cannot
            // schedule a parallel read.
            _statusDisplayPollInProgress = true;
            var di = driveIndex;
            Task.Run(() =>
            {
                byte[] st = null;
                var ok = false;
                var analyzer = host.Analyzer;
                var suppressEnabledByUs = false;
                var scheduled = false;
                try
                {
                    // Transmit error dialogs are suppressed for the background read and turned
                    // back off only if this code turned them on, so a suppression already set
                    // elsewhere stays in place.
                    if (analyzer != null && !analyzer.SuppressTransmitErrorDialog)
                    {
                        analyzer.SuppressTransmitErrorDialog = true;
                        suppressEnabledByUs = true;
                    }

                    try
                    {
                        // An exception from the read counts as a failed read, and the display then
                        // shows dashes.
                        ok = host.ReadStatus1(di, out st) && st != null;
                    }
                    catch
                    {
                        ok = false;
                    }
                    finally
                    {
                        if (suppressEnabledByUs && analyzer != null)
                            analyzer.SuppressTransmitErrorDialog = false;
                    }

                    // A clone of the payload is passed to the UI thread rather than the buffer
                    // returned by the read.
                    var copy = ok && st != null ? (byte[])st.Clone() : null;
                    if (IsDisposed) return;
                    // BeginInvoke posts without waiting; the flag is cleared inside the posted
                    // callback, only after the text boxes are updated.
                    BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            if (ok && copy != null)
                                ApplyStatus1Readouts(copy);
                            else
                            {
                                txtCurrentPosCmd.Text = "—";
                                txtCurrentPosFb.Text = "—";
                            }
                        }
                        finally
                        {
                            _statusDisplayPollInProgress = false;
                        }
                    }));
                    // Reached only when BeginInvoke did not throw. Otherwise, or after the
                    // disposed check returns, the finally below clears the flag so Refresh is not
                    // blocked for good.
                    scheduled = true;
                }
                catch (InvalidOperationException)
                {
                    // 句柄尚未创建等情况
                }
                finally
                {
                    if (!scheduled)
                        _statusDisplayPollInProgress = false;
                }
            });
        }

        /// <summary>
        /// Runs on the UI thread and updates the command box, then the feedback box, from the same
        /// payload.
        /// </summary>
        private void ApplyStatus1Readouts(byte[] statusPayload)
        {
            ApplyDriverPositionCommandText(statusPayload);
            ApplyPositionFeedbackText(statusPayload);
        }

        /// <summary>Ch7 OP_VAL 解析，用 int32 解释（含负脉冲）。</summary>
        private void ApplyPositionFeedbackText(byte[] statusPayload)
        {
            if (txtCurrentPosFb == null) return;
            if (statusPayload != null
                && StatusRequest1Presentation.TryGetPositionFeedbackInt32LittleEndian(statusPayload, out var pos))
            {
                txtCurrentPosFb.Text = pos.ToString(CultureInfo.InvariantCulture);
                return;
            }
            // When parsing fails, a localized message replaces the number; the dash is used only
            // when no read took place.
            txtCurrentPosFb.Text = Ican.T("ICAN.PositionLoop.NoPositionFeedback");
        }

        /// <summary>Ch141 OP_VAL 解析，用 int32 解释。</summary>
        private void ApplyDriverPositionCommandText(byte[] statusPayload)
        {
            if (txtCurrentPosCmd == null) return;
            if (statusPayload != null
                && StatusRequest1Presentation.TryGetDriverPositionCommandInt32LittleEndian(statusPayload, out var pos))
            {
                txtCurrentPosCmd.Text = pos.ToString(CultureInfo.InvariantCulture);
                return;
            }
            // Shown when the payload has no usable command field, as opposed to the dash for a
            // missing read.
            txtCurrentPosCmd.Text = Ican.T("ICAN.PositionLoop.FirmwareNoCmd");
        }

        private void PositionLoopForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The flag is set before stopping, so SyncLoopStateToStopped keeps Refresh disabled;
            // the join can hold closing for up to 4 s while the worker exits.
            _formClosingShutdown = true;
            StopLoopInternal(waitJoin: true);
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Start is refused while a one-shot read is pending or a previous loop thread is still
            // alive, so both never use the analyzer at once.
            if (_statusDisplayPollInProgress || (_loopThread != null && _loopThread.IsAlive)) return;
            var host = _mainForm.GetHostComputer();
            if (host == null || !host.Analyzer.IsOpen)
            {
                MessageBox.Show(this, Ican.T("ICAN.Main.Msg.ConnectAnalyzerFirst"), Ican.T("ICAN.PositionLoop.Caption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (!_mainForm.TryGetCurrentDriveIndex(out var driveIndex))
            {
                MessageBox.Show(this, Ican.T("ICAN.Main.Msg.AssignNodeTabFirst"), Ican.T("ICAN.PositionLoop.Caption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Decimal-to-int casts; the ranges set in ConfigureNumericRanges keep these values
            // within int32.
            var posA = (int)numTargetA.Value;
            var posB = (int)numTargetB.Value;
            // Equal targets leave nothing to travel between, so the loop does not start.
            if (posA == posB)
            {
                MessageBox.Show(this, Ican.T("ICAN.PositionLoop.TargetsSame"), Ican.T("ICAN.PositionLoop.Caption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var spd = (int)numTargetSpeed.Value;
            var acc = (int)numTargetAcc.Value;
            var dec = (int)numTargetDec.Value;

            var feedbackTolerance = (int)numPosTolerance.Value;

            // A fresh token for each run; the previous source was disposed and cleared by
            // SyncLoopStateToStopped.
            _loopCts = new CancellationTokenSource();
            var ct = _loopCts.Token;
            _loopRunning = true;
            btnStart.Enabled = false;
            btnStop.Enabled = true;
            btnRefresh.Enabled = false;
            SetInputsEnabled(false);

            AppendStatusLine(Ican.F("ICAN.PositionLoop.StartFmt", driveIndex + 1));
            // The thread captures the values read above, so inputs are fixed for the whole run.
            // The command tolerance is the 1-pulse constant and 0 is passed in the ff slot.
            _loopThread = new Thread(() =>
                RunLoop(host, driveIndex, posA, posB, HiddenInPositionTolerancePulses, feedbackTolerance, 0, spd, acc, dec, ct))
            {
                IsBackground = true,
                Name = "ICAN_PositionLoop"
            };
            _loopThread.Start();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // Waits for the worker before logging; the loop logs nothing itself when cancelled, so
            // this line is the only record of a user stop.
            StopLoopInternal(waitJoin: true);
            AppendStatusLine(Ican.T("ICAN.PositionLoop.Stopped"));
        }

        /// <summary>
        /// Cancels, optionally waits up to 4 s for the worker, then resets UI state. A timeout is
        /// logged, but the thread reference is kept, so Start stays refused while the thread lives.
        /// </summary>
        private void StopLoopInternal(bool waitJoin)
        {
            try
            {
                // The source may already have been disposed by SyncLoopStateToStopped; that
                // exception is ignored.
                _loopCts?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }

            if (waitJoin && _loopThread != null && _loopThread.IsAlive)
            {
                // The worker's display updates use BeginInvoke, which does not wait, so this join
                // on the UI thread does not wait on them.
                if (!_loopThread.Join(4000))
                {
                    if (InvokeRequired)
                    {
                        BeginInvoke(new Action(() => AppendStatusLine(Ican.T("ICAN.PositionLoop.JoinTimeout"))));
                    }
                    else
                        AppendStatusLine(Ican.T("ICAN.PositionLoop.JoinTimeout"));
                }
            }

            SyncLoopStateToStopped();
        }

        private void SyncLoopStateToStopped()
        {
            // Re-posts itself to the UI thread if needed. The thread reference is dropped only
            // once the thread has exited.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(SyncLoopStateToStopped));
                return;
            }

            _loopRunning = false;
            var cts = _loopCts;
            _loopCts = null;
            cts?.Dispose();
            if (_loopThread != null && !_loopThread.IsAlive)
                _loopThread = null;

            // Enable state follows whether the analyzer is open now, not when the loop stopped.
            var host = _mainForm.GetHostComputer();
            var open = host != null && host.Analyzer.IsOpen;

            SetInputsEnabled(open);
            btnStart.Enabled = open;
            btnStop.Enabled = false;
            btnRefresh.Enabled = open && !_formClosingShutdown;
        }

        private void SetInputsEnabled(bool enabled)
        {
            numTargetA.Enabled = enabled;
            numTargetB.Enabled = enabled;
            numTargetSpeed.Enabled = enabled;
            numTargetAcc.Enabled = enabled;
            numTargetDec.Enabled = enabled;
            numPosTolerance.Enabled = enabled;
        }

        /// <summary>
        /// Worker body: tolerance applies to the Ch141 command position and feedbackTolerance to
        /// the Ch7 feedback. endReason stays null when the run is cancelled and is set on every
        /// failure path.
        /// </summary>
        private void RunLoop(
            HostComputer host,
            int driveIndex,
            int posA,
            int posB,
            int tolerance,
            int feedbackTolerance,
            int ff,
            int spd,
            int acc,
            int dec,
            CancellationToken ct)
        {
            // Payload sent each cycle: index 0 is the target, followed by ff, speed, acceleration
            // and deceleration; only index 0 changes between sides.
            var payload = new[] { 0, ff, spd, acc, dec };
            var sendingA = true;
            string endReason = null;

            var analyzer = host.Analyzer;
            var suppressPopupEnabledByUs = false;
            // Dialogs are suppressed for the whole run; the finally block turns them back on only
            // if this run enabled them.
            if (analyzer != null && !analyzer.SuppressTransmitErrorDialog)
            {
                analyzer.SuppressTransmitErrorDialog = true;
                suppressPopupEnabledByUs = true;
            }
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    var target = sendingA ? posA : posB;
                    payload[0] = target;
                    // Sends mode 1 with the current target; a false return ends the loop with a
                    // command error.
                    if (!host.PositionControl(driveIndex, 1, payload))
                    {
                        endReason = Ican.T("ICAN.PositionLoop.Err.PositionControl");
                        break;
                    }

                    // 下发后先轮询至 Ch141 指令位置到达目标
                    var commandReachedTarget = false;
                    while (!ct.IsCancellationRequested)
                    {
                        if (!host.ReadStatus1(driveIndex, out var stAfterSend) || stAfterSend == null)
                        {
                            endReason = Ican.T("ICAN.PositionLoop.Err.StatusRead");
                            break;
                        }

                        // Any nonzero alarm code stops the loop before the position is examined.
                        var alarmAfterSend = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(stAfterSend);
                        if (alarmAfterSend != 0)
                        {
                            endReason = Ican.F("ICAN.PositionLoop.Err.AlarmFmt", alarmAfterSend);
                            break;
                        }

                        // A payload without the command field can never satisfy this phase, so the
                        // loop ends instead of polling on.
                        if (!StatusRequest1Presentation.TryGetDriverPositionCommandInt32LittleEndian(stAfterSend, out var posCmd))
                        {
                            endReason = Ican.T("ICAN.PositionLoop.Err.NoPositionCmdField");
                            break;
                        }

                        var stCopy = stAfterSend;
                        // The readout is refreshed on every poll without waiting; this is skipped
                        // once the form is disposed or has no handle.
                        if (!IsDisposed && IsHandleCreated)
                        {
                            BeginInvoke(new Action(() => ApplyStatus1Readouts(stCopy)));
                        }

                        // With tolerance 1 and target -10000000, a command of -10000001 passes and
                        // -10000002 does not.
                        if (WithinTolerance(posCmd, target, tolerance))
                        {
                            commandReachedTarget = true;
                            break;
                        }

                        // This phase has no time limit: polling repeats every 100 ms until the
                        // command matches, an error occurs or the run is cancelled.
                        Thread.Sleep(StatusPollIntervalMs);
                    }

                    if (!string.IsNullOrEmpty(endReason))
                        break;
                    if (ct.IsCancellationRequested)
                        break;
                    if (!commandReachedTarget)
                        break;

                    // 再在超时内等 Ch7 位置反馈进入误差阈值，超时则结束回环
                    var feedbackReachedTarget = false;
                    var feedbackWait = Stopwatch.StartNew();
                    // This phase is bounded by a 3000 ms stopwatch; unlike the command phase, a
                    // payload without the feedback field keeps polling rather than ending the
                    // loop.
                    while (!ct.IsCancellationRequested && feedbackWait.ElapsedMilliseconds < PostCommandMatchFeedbackTimeoutMs)
                    {
                        if (!host.ReadStatus1(driveIndex, out var stFeedback) || stFeedback == null)
                        {
                            endReason = Ican.T("ICAN.PositionLoop.Err.StatusRead");
                            break;
                        }

                        var alarmFeedback = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(stFeedback);
                        if (alarmFeedback != 0)
                        {
                            endReason = Ican.F("ICAN.PositionLoop.Err.AlarmFmt", alarmFeedback);
                            break;
                        }

                        var stFbCopy = stFeedback;
                        if (!IsDisposed && IsHandleCreated)
                        {
                            BeginInvoke(new Action(() => ApplyStatus1Readouts(stFbCopy)));
                        }

                        if (StatusRequest1Presentation.TryGetPositionFeedbackInt32LittleEndian(stFeedback, out var posFb)
                            && WithinTolerance(posFb, target, feedbackTolerance))
                        {
                            feedbackReachedTarget = true;
                            break;
                        }

                        // The last sleep is shortened so the window is not overrun: at 2950 ms
                        // elapsed, the thread sleeps 50 ms instead of 100, and then the while
                        // condition ends the wait.
                        var left = PostCommandMatchFeedbackTimeoutMs - (int)feedbackWait.ElapsedMilliseconds;
                        if (left <= 0)
                            break;
                        Thread.Sleep(Math.Min(StatusPollIntervalMs, left));
                    }

                    if (!string.IsNullOrEmpty(endReason))
                        break;
                    if (ct.IsCancellationRequested)
                        break;
                    // A timeout without a match is reported as its own failure, after errors and
                    // cancellation have been ruled out.
                    if (!feedbackReachedTarget)
                    {
                        endReason = Ican.T("ICAN.PositionLoop.Err.AdjustGainRetry");
                        break;
                    }

                    // 进入容差后仍要等 300 ms 再换侧
                    var sw = Stopwatch.StartNew();
                    // This phase only watches for read errors and alarms; it does not check either
                    // tolerance again, so leaving the window during these 300 ms does not stop the
                    // loop.
                    while (!ct.IsCancellationRequested && sw.ElapsedMilliseconds < PostCommandArrivalDelayBeforeReverseMs)
                    {
                        if (!host.ReadStatus1(driveIndex, out var stSettle) || stSettle == null)
                        {
                            endReason = Ican.T("ICAN.PositionLoop.Err.StatusRead");
                            break;
                        }

                        var alarmSettle = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(stSettle);
                        if (alarmSettle != 0)
                        {
                            endReason = Ican.F("ICAN.PositionLoop.Err.AlarmFmt", alarmSettle);
                            break;
                        }

                        var stSettleCopy = stSettle;
                        if (!IsDisposed && IsHandleCreated)
                        {
                            BeginInvoke(new Action(() => ApplyStatus1Readouts(stSettleCopy)));
                        }

                        var left = PostCommandArrivalDelayBeforeReverseMs - (int)sw.ElapsedMilliseconds;
                        if (left <= 0)
                            break;
                        Thread.Sleep(Math.Min(StatusPollIntervalMs, left));
                    }

                    if (!string.IsNullOrEmpty(endReason))
                        break;
                    if (ct.IsCancellationRequested)
                        break;

                    // Sides switch only after all three phases finish; the first side is always A.
                    sendingA = !sendingA;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the host calls, ends the loop with its message
                // as the reason.
                endReason = Ican.F("ICAN.PositionLoop.Err.ExceptionFmt", ex.Message);
            }
            finally
            {
                try
                {
                    // Runs on every exit path, cancellation and exceptions included: sends mode 0
                    // with every field zero, and any failure is swallowed.
                    var zero = new[] { 0, 0, 0, 0, 0 };
                    host.PositionControl(driveIndex, 0, zero);
                }
                catch
                {
                    // 窗口已关闭、端口已释放时静默
                }

                // Turns dialogs back on only if this run turned them off.
                if (suppressPopupEnabledByUs && analyzer != null)
                    analyzer.SuppressTransmitErrorDialog = false;
            }

            try
            {
                // Nothing is posted once the form is disposed or has no handle.
                if (IsDisposed || !IsHandleCreated) return;
                if (!string.IsNullOrEmpty(endReason))
                {
                    // 先输出停止原因，再弹窗（同一任务序列化执行）
                    BeginInvoke(new Action(() =>
                    {
                        AppendStatusLine(endReason);
                        // Buttons are reset before the modal box, so the form is already idle
                        // while the warning is shown.
                        SyncLoopStateToStopped();
                        MessageBox.Show(this, endReason, Ican.T("ICAN.PositionLoop.Caption"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }));
                }
                else
                    BeginInvoke(new Action(SyncLoopStateToStopped));
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Subtracts in long so extreme values cannot overflow: feedback int.MaxValue and target
        /// int.MinValue differ by 4294967295, which fits. For example, target 10000000, feedback
        /// 9985000 and tolerance 20000 give d = 15000, which is within.
        /// </summary>
        private static bool WithinTolerance(int feedback, int target, int tolerance)
        {
            var d = (long)feedback - target;
            if (d < 0) d = -d;
            return d <= tolerance;
        }

        /// <summary>
        /// Prepends a timestamped line, so the newest entry is at the top; null or whitespace-only
        /// input is ignored.
        /// </summary>
        private void AppendStatusLine(string line)
        {
            if (txtLog == null) return;
            var body = (line ?? string.Empty).Trim();
            if (body.Length == 0) return;
            var stamp = DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (txtLog.InvokeRequired)
            {
                // The original line is posted again, so the timestamp is recomputed on the UI
                // thread.
                BeginInvoke(new Action(() => AppendStatusLine(line)));
                return;
            }
            var entry = stamp + "  " + body + Environment.NewLine;
            txtLog.Text = entry + txtLog.Text;
        }

        /// <summary>
        /// Releases designer components before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Several starting values set here, such as target A = 100, are replaced
        /// after construction by ApplyDefaultInputValues.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PositionLoopForm));
            this.tableRoot = new System.Windows.Forms.TableLayoutPanel();
            this.flowButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnStart = new DevComponents.DotNetBar.ButtonX();
            this.btnStop = new DevComponents.DotNetBar.ButtonX();
            this.btnRefresh = new DevComponents.DotNetBar.ButtonX();
            this.tableFields = new System.Windows.Forms.TableLayoutPanel();
            this.lblCurrentPosCmd = new DevComponents.DotNetBar.LabelX();
            this.txtCurrentPosCmd = new System.Windows.Forms.TextBox();
            this.lblCurrentPosFb = new DevComponents.DotNetBar.LabelX();
            this.txtCurrentPosFb = new System.Windows.Forms.TextBox();
            this.lblTargetA = new DevComponents.DotNetBar.LabelX();
            this.numTargetA = new System.Windows.Forms.NumericUpDown();
            this.lblTargetB = new DevComponents.DotNetBar.LabelX();
            this.numTargetB = new System.Windows.Forms.NumericUpDown();
            this.lblPosTolerance = new DevComponents.DotNetBar.LabelX();
            this.numPosTolerance = new System.Windows.Forms.NumericUpDown();
            this.lblTargetSpeed = new DevComponents.DotNetBar.LabelX();
            this.numTargetSpeed = new System.Windows.Forms.NumericUpDown();
            this.lblTargetAcc = new DevComponents.DotNetBar.LabelX();
            this.numTargetAcc = new System.Windows.Forms.NumericUpDown();
            this.lblTargetDec = new DevComponents.DotNetBar.LabelX();
            this.numTargetDec = new System.Windows.Forms.NumericUpDown();
            this.lblHint = new DevComponents.DotNetBar.LabelX();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.tableRoot.SuspendLayout();
            this.flowButtons.SuspendLayout();
            this.tableFields.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTargetA)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTargetB)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPosTolerance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTargetSpeed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTargetAcc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTargetDec)).BeginInit();
            this.SuspendLayout();
            // 
            // tableRoot
            // 
            this.tableRoot.ColumnCount = 1;
            this.tableRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableRoot.Controls.Add(this.flowButtons, 0, 0);
            this.tableRoot.Controls.Add(this.tableFields, 0, 1);
            this.tableRoot.Controls.Add(this.lblHint, 0, 2);
            this.tableRoot.Controls.Add(this.txtLog, 0, 3);
            this.tableRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableRoot.Location = new System.Drawing.Point(0, 0);
            this.tableRoot.Name = "tableRoot";
            this.tableRoot.Padding = new System.Windows.Forms.Padding(3);
            this.tableRoot.RowCount = 4;
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableRoot.Size = new System.Drawing.Size(484, 461);
            this.tableRoot.TabIndex = 0;
            // 
            // flowButtons
            // 
            this.flowButtons.AutoSize = true;
            this.flowButtons.Controls.Add(this.btnStart);
            this.flowButtons.Controls.Add(this.btnStop);
            this.flowButtons.Controls.Add(this.btnRefresh);
            this.flowButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowButtons.Location = new System.Drawing.Point(6, 6);
            this.flowButtons.Name = "flowButtons";
            this.flowButtons.Padding = new System.Windows.Forms.Padding(3);
            this.flowButtons.Size = new System.Drawing.Size(472, 42);
            this.flowButtons.TabIndex = 0;
            // 
            // btnStart
            // 
            this.btnStart.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnStart.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnStart.Location = new System.Drawing.Point(6, 6);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(75, 30);
            this.btnStart.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "开始";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnStop.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnStop.Enabled = false;
            this.btnStop.Location = new System.Drawing.Point(87, 6);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(75, 30);
            this.btnStop.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnStop.TabIndex = 1;
            this.btnStop.Text = "停止";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnRefresh.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnRefresh.Enabled = false;
            this.btnRefresh.Location = new System.Drawing.Point(168, 6);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(75, 30);
            this.btnRefresh.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.Text = "刷新";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // tableFields
            // 
            this.tableFields.AutoSize = true;
            this.tableFields.ColumnCount = 2;
            this.tableFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableFields.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableFields.Controls.Add(this.lblCurrentPosCmd, 0, 0);
            this.tableFields.Controls.Add(this.txtCurrentPosCmd, 1, 0);
            this.tableFields.Controls.Add(this.lblCurrentPosFb, 0, 1);
            this.tableFields.Controls.Add(this.txtCurrentPosFb, 1, 1);
            this.tableFields.Controls.Add(this.lblTargetA, 0, 2);
            this.tableFields.Controls.Add(this.numTargetA, 1, 2);
            this.tableFields.Controls.Add(this.lblTargetB, 0, 3);
            this.tableFields.Controls.Add(this.numTargetB, 1, 3);
            this.tableFields.Controls.Add(this.lblPosTolerance, 0, 4);
            this.tableFields.Controls.Add(this.numPosTolerance, 1, 4);
            this.tableFields.Controls.Add(this.lblTargetSpeed, 0, 5);
            this.tableFields.Controls.Add(this.numTargetSpeed, 1, 5);
            this.tableFields.Controls.Add(this.lblTargetAcc, 0, 6);
            this.tableFields.Controls.Add(this.numTargetAcc, 1, 6);
            this.tableFields.Controls.Add(this.lblTargetDec, 0, 7);
            this.tableFields.Controls.Add(this.numTargetDec, 1, 7);
            this.tableFields.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableFields.Location = new System.Drawing.Point(6, 54);
            this.tableFields.Name = "tableFields";
            this.tableFields.Padding = new System.Windows.Forms.Padding(3);
            this.tableFields.RowCount = 8;
            this.tableFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableFields.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableFields.Size = new System.Drawing.Size(472, 222);
            this.tableFields.TabIndex = 1;
            // 
            // lblCurrentPosCmd
            // 
            this.lblCurrentPosCmd.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCurrentPosCmd.AutoSize = true;
            this.lblCurrentPosCmd.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblCurrentPosCmd.Location = new System.Drawing.Point(6, 7);
            this.lblCurrentPosCmd.Name = "lblCurrentPosCmd";
            this.lblCurrentPosCmd.Size = new System.Drawing.Size(93, 18);
            this.lblCurrentPosCmd.TabIndex = 4;
            this.lblCurrentPosCmd.Text = "当前位置指令：";
            // 
            // txtCurrentPosCmd
            // 
            this.txtCurrentPosCmd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCurrentPosCmd.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
            this.txtCurrentPosCmd.Location = new System.Drawing.Point(117, 6);
            this.txtCurrentPosCmd.Name = "txtCurrentPosCmd";
            this.txtCurrentPosCmd.ReadOnly = true;
            this.txtCurrentPosCmd.Size = new System.Drawing.Size(349, 21);
            this.txtCurrentPosCmd.TabIndex = 5;
            this.txtCurrentPosCmd.TabStop = false;
            this.txtCurrentPosCmd.Text = "—";
            // 
            // lblCurrentPosFb
            // 
            this.lblCurrentPosFb.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCurrentPosFb.AutoSize = true;
            this.lblCurrentPosFb.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblCurrentPosFb.Location = new System.Drawing.Point(6, 34);
            this.lblCurrentPosFb.Name = "lblCurrentPosFb";
            this.lblCurrentPosFb.Size = new System.Drawing.Size(93, 18);
            this.lblCurrentPosFb.TabIndex = 6;
            this.lblCurrentPosFb.Text = "当前位置反馈：";
            // 
            // txtCurrentPosFb
            // 
            this.txtCurrentPosFb.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCurrentPosFb.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
            this.txtCurrentPosFb.Location = new System.Drawing.Point(117, 33);
            this.txtCurrentPosFb.Name = "txtCurrentPosFb";
            this.txtCurrentPosFb.ReadOnly = true;
            this.txtCurrentPosFb.Size = new System.Drawing.Size(349, 21);
            this.txtCurrentPosFb.TabIndex = 7;
            this.txtCurrentPosFb.TabStop = false;
            this.txtCurrentPosFb.Text = "—";
            // 
            // lblTargetA
            // 
            this.lblTargetA.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblTargetA.AutoSize = true;
            this.lblTargetA.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblTargetA.Location = new System.Drawing.Point(6, 61);
            this.lblTargetA.Name = "lblTargetA";
            this.lblTargetA.Size = new System.Drawing.Size(105, 18);
            this.lblTargetA.TabIndex = 0;
            this.lblTargetA.Text = "目标位置脉冲 A：";
            // 
            // numTargetA
            // 
            this.numTargetA.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.numTargetA.Location = new System.Drawing.Point(117, 60);
            this.numTargetA.Name = "numTargetA";
            this.numTargetA.Size = new System.Drawing.Size(349, 21);
            this.numTargetA.TabIndex = 1;
            this.numTargetA.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // lblTargetB
            // 
            this.lblTargetB.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblTargetB.AutoSize = true;
            this.lblTargetB.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblTargetB.Location = new System.Drawing.Point(6, 88);
            this.lblTargetB.Name = "lblTargetB";
            this.lblTargetB.Size = new System.Drawing.Size(105, 18);
            this.lblTargetB.TabIndex = 2;
            this.lblTargetB.Text = "目标位置脉冲 B：";
            // 
            // numTargetB
            // 
            this.numTargetB.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.numTargetB.Location = new System.Drawing.Point(117, 87);
            this.numTargetB.Name = "numTargetB";
            this.numTargetB.Size = new System.Drawing.Size(349, 21);
            this.numTargetB.TabIndex = 3;
            // 
            // lblPosTolerance
            // 
            this.lblPosTolerance.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblPosTolerance.AutoSize = true;
            this.lblPosTolerance.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblPosTolerance.Location = new System.Drawing.Point(6, 115);
            this.lblPosTolerance.Name = "lblPosTolerance";
            this.lblPosTolerance.Size = new System.Drawing.Size(93, 18);
            this.lblPosTolerance.TabIndex = 4;
            this.lblPosTolerance.Text = "位置误差阈值：";
            // 
            // numPosTolerance
            // 
            this.numPosTolerance.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.numPosTolerance.Location = new System.Drawing.Point(117, 114);
            this.numPosTolerance.Maximum = new decimal(new int[] { int.MaxValue, 0, 0, 0 });
            this.numPosTolerance.Name = "numPosTolerance";
            this.numPosTolerance.Size = new System.Drawing.Size(349, 21);
            this.numPosTolerance.TabIndex = 5;
            this.numPosTolerance.Value = new decimal(new int[] { 20000, 0, 0, 0 });
            // 
            // lblTargetSpeed
            // 
            this.lblTargetSpeed.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblTargetSpeed.AutoSize = true;
            this.lblTargetSpeed.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblTargetSpeed.Location = new System.Drawing.Point(6, 142);
            this.lblTargetSpeed.Name = "lblTargetSpeed";
            this.lblTargetSpeed.Size = new System.Drawing.Size(56, 18);
            this.lblTargetSpeed.TabIndex = 8;
            this.lblTargetSpeed.Text = "目标速度";
            // 
            // numTargetSpeed
            // 
            this.numTargetSpeed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.numTargetSpeed.Location = new System.Drawing.Point(117, 141);
            this.numTargetSpeed.Name = "numTargetSpeed";
            this.numTargetSpeed.Size = new System.Drawing.Size(349, 21);
            this.numTargetSpeed.TabIndex = 9;
            this.numTargetSpeed.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // lblTargetAcc
            // 
            this.lblTargetAcc.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblTargetAcc.AutoSize = true;
            this.lblTargetAcc.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblTargetAcc.Location = new System.Drawing.Point(6, 169);
            this.lblTargetAcc.Name = "lblTargetAcc";
            this.lblTargetAcc.Size = new System.Drawing.Size(68, 18);
            this.lblTargetAcc.TabIndex = 10;
            this.lblTargetAcc.Text = "目标加速度";
            // 
            // numTargetAcc
            // 
            this.numTargetAcc.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.numTargetAcc.Location = new System.Drawing.Point(117, 168);
            this.numTargetAcc.Name = "numTargetAcc";
            this.numTargetAcc.Size = new System.Drawing.Size(349, 21);
            this.numTargetAcc.TabIndex = 11;
            this.numTargetAcc.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // lblTargetDec
            // 
            this.lblTargetDec.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblTargetDec.AutoSize = true;
            this.lblTargetDec.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblTargetDec.Location = new System.Drawing.Point(6, 196);
            this.lblTargetDec.Name = "lblTargetDec";
            this.lblTargetDec.Size = new System.Drawing.Size(68, 18);
            this.lblTargetDec.TabIndex = 12;
            this.lblTargetDec.Text = "目标减速度";
            // 
            // numTargetDec
            // 
            this.numTargetDec.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.numTargetDec.Location = new System.Drawing.Point(117, 195);
            this.numTargetDec.Name = "numTargetDec";
            this.numTargetDec.Size = new System.Drawing.Size(349, 21);
            this.numTargetDec.TabIndex = 13;
            this.numTargetDec.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // lblHint
            // 
            this.lblHint.AutoSize = true;
            this.lblHint.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.lblHint.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblHint.Location = new System.Drawing.Point(6, 282);
            this.lblHint.Name = "lblHint";
            this.lblHint.Size = new System.Drawing.Size(2398, 18);
            this.lblHint.TabIndex = 2;
            this.lblHint.Text = resources.GetString("lblHint.Text");
            // 
            // txtLog
            // 
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Location = new System.Drawing.Point(6, 306);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(472, 149);
            this.txtLog.TabIndex = 4;
            // 
            // PositionLoopForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 461);
            this.Controls.Add(this.tableRoot);
            this.MinimumSize = new System.Drawing.Size(400, 420);
            this.Name = "PositionLoopForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "位置循环";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PositionLoopForm_FormClosing);
            this.tableRoot.ResumeLayout(false);
            this.tableRoot.PerformLayout();
            this.flowButtons.ResumeLayout(false);
            this.tableFields.ResumeLayout(false);
            this.tableFields.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numTargetA)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTargetB)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPosTolerance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTargetSpeed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTargetAcc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTargetDec)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
