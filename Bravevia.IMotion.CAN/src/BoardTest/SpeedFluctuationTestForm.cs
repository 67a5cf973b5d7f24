/*
 * Drives a two-direction servo speed test over the CAN host and turns the captured speed feedback
 * into average-speed and fluctuation results. A start click checks the inputs, gets the host and
 * drive from the main window, and runs RunTestAsync on a worker thread. That method arms waveform
 * capture and steps a phase machine through forward run, coast to zero, reverse run, coast and a
 * post-acquire tail, polling samples and drive status as it goes. It then analyses each
 * direction's slice of the one sample series and saves a record into a per-session folder.
 * Worker-side UI updates go through SafeUi (blocking) or SafeUiBegin (queued), and a shared
 * CancellationTokenSource lets the cancel button or closing the form stop the run, after which
 * enable-off and waveform stop are still sent. The record button reloads a saved record into the
 * inputs, result labels, log list and chart, using the same chart set-up and reference-line code
 * as a live run.
 */
using System;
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
using DevComponents.DotNetBar.Charts;
using DevComponents.DotNetBar.Charts.Style;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Protocol;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.StatusMonitor;
using Bravevia.IMotion.CAN.Wave;
using Padding = System.Windows.Forms.Padding;
using ChartPadding = DevComponents.DotNetBar.Charts.Style.Padding;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// Holds one test at a time. _testRunning and _testCts are set by the start click and cleared
    /// in its finally block, and the chart fields are rebuilt at every run start or record load.
    /// </summary>
    public class SpeedFluctuationTestForm : CanOffice2007FormBase
    {
        /// <summary>波形采集开始后、首次速度使能前的等待毫秒数。</summary>
        private const int WaveMotorOnDelayMs = 1000;

        /// <summary>目标速度置 0 后、经加减速减速至 0 的等待时间。</summary>
        private const int CoastMsTargetZeroEnableOn = 2500;

        /// <summary>发出使能关指令后再停止波形采集前的等待时间。</summary>
        private const int WavePostStopAcquireMs = 1500;

        /// <summary>波形开始命令中的周期参数。</summary>
        private const byte WaveCycleByte = 40;

        /// <summary>
        /// Pause between loop passes; it bounds how quickly phase changes, status polls and
        /// waveform reads react.
        /// </summary>
        private const int WavePollSleepMs = 5;

        /// <summary>
        /// Status reads are scheduled every this many milliseconds of wall time since acquisition
        /// start (see the poll block in RunTestAsync).
        /// </summary>
        private const int StatusPollMs = 200;

        /// <summary>到达目标转速超时时间倍数，超时时间 = max(最小超时, 运转时间 x 该倍数)。</summary>
        private const int ReachTargetTimeoutHoldTimeMultiplier = 1;

        /// <summary>
        /// Lower bound used by GetReachTargetTimeoutMs, so short hold times still allow this long
        /// to reach the target.
        /// </summary>
        private const int ReachTargetTimeoutMinMs = 5000;

        /// <summary>
        /// Unless forced, FlushChartPoints posts batches to the UI no more often than this, so the
        /// 5 ms poll loop does not queue a chart update per chunk.
        /// </summary>
        private const int WaveChartUiMinIntervalMs = 100;

        /// <summary>
        /// The single address placed in the waveform start payload. The parsed channel is treated
        /// as signed speed in RPM.
        /// </summary>
        private const uint WaveAddrSpeedRpm = 0xFF000005;

        /// <summary>
        /// Control byte given to BuildWaveform01A6Payload when arming capture.
        /// </summary>
        private const byte WaveControlStart = 1;

        /// <summary>
        /// Control byte given to BuildWaveformControlPayload on every stop path, including
        /// cancellation and errors.
        /// </summary>
        private const byte WaveControlStop = 0;

        /// <summary>「测试记录」上次浏览目录。</summary>
        private static string s_lastSpeedFluctRecordsBrowseDirectory;

        /// <summary>
        /// Localization keys whose translated text, matched as a line prefix, marks a reloaded log
        /// line as a result line to be drawn bold red.
        /// </summary>
        private static readonly string[] s_loadedResultLogTextKeys =
        {
            "ICAN.SpeedFluct.Label.AvgSpeed",
            "ICAN.SpeedFluct.Label.FluctuationRate"
        };

        /// <summary>
        /// Format keys matched by their localized prefix for the same purpose. They cover the
        /// per-direction and combined result lines written by LogDirectionResult and RunTestAsync.
        /// </summary>
        private static readonly string[] s_loadedResultLogFormatKeys =
        {
            "ICAN.SpeedFluct.Log.ResultAvgFmt",
            "ICAN.SpeedFluct.Log.ResultFluctFmt",
            "ICAN.SpeedFluct.Log.ResultAvgCombinedFmt",
            "ICAN.SpeedFluct.Log.ResultFluctCombinedFmt",
            "ICAN.SpeedFluct.Log.ResultAvgForwardFmt",
            "ICAN.SpeedFluct.Log.ResultFluctForwardFmt",
            "ICAN.SpeedFluct.Log.ResultAvgReverseFmt",
            "ICAN.SpeedFluct.Log.ResultFluctReverseFmt"
        };

        /// <summary>
        /// Source of the host connection and current drive index. It is null only with the
        /// parameterless constructor, in which case TryGetHostContext refuses to start.
        /// </summary>
        private MainForm _mainForm;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Created per run by the start click and cancelled by the cancel button or by closing the
        /// form. It is disposed and nulled in the click's finally block.
        /// </summary>
        private CancellationTokenSource _testCts;
        /// <summary>
        /// Volatile because it is written around the worker task. It blocks a second start while a
        /// run is active.
        /// </summary>
        private volatile bool _testRunning;
        /// <summary>
        /// The chart container found or created by EnsureWaveChartShell. It is copied into locals
        /// before queued UI work uses it.
        /// </summary>
        private _ChartXy _waveChartXy;
        /// <summary>
        /// Replaced by PrepareWaveChartForRun and nulled by ClearWaveChartAtTestStart. It links the
        /// speed series to its axis and its line colour.
        /// </summary>
        private CanWaveMonitorItem _waveMonSpeed;

        private SplitContainer splitMain;
        private TableLayoutPanel tableLayoutLeft;
        private FlowLayoutPanel flowButtons;
        private ButtonX btnStartTest;
        private ButtonX btnCancelTest;
        private ButtonX btnExportResults;
        private TableLayoutPanel tableFields;
        private LabelX lblTargetSpeed;
        private NumericUpDown numTargetSpeed;
        private LabelX lblAccelDecel;
        private NumericUpDown numAccelDecel;
        private LabelX lblHoldTimeMs;
        private NumericUpDown numHoldTimeMs;
        private LabelX lblAvgSpeed;
        private TableLayoutPanel tableAvgSpeedDisplay;
        private System.Windows.Forms.Label lblAvgSpeedValue;
        private LabelX lblAvgSpeedUnit;
        private LabelX lblFluctuationRate;
        private TableLayoutPanel tableFluctuationDisplay;
        private System.Windows.Forms.Label lblFluctuationValue;
        private LabelX lblFluctuationUnit;
        private ListBox listTestResults;
        private GroupBox groupWave;
        private BaseChartControl chartWaveform;

        /// <summary>
        /// Milliseconds per sample, used for chart x spacing, window reference-line positions and
        /// the saved record. Sample index i sits at x = 2·i, so index 500 is at 1000 ms.
        /// </summary>
        private static double WaveIntervalMs => 2d;

        /// <summary>
        /// Owner-draw is skipped in the designer, so design-time rendering uses the plain list.
        /// </summary>
        public SpeedFluctuationTestForm()
        {
            InitializeComponent();
            if (!DesignMode)
            {
                listTestResults.DrawMode = DrawMode.OwnerDrawFixed;
                listTestResults.DrawItem += ListTestResults_DrawItem;
                listTestResults.MeasureItem += ListTestResults_MeasureItem;
            }
            // Closing the form cancels any run; Load builds the chart once the form is loaded.
            FormClosed += SpeedFluctuationTestForm_FormClosed;
            Load += SpeedFluctuationTestForm_Load;
        }

        /// <summary>
        /// Requires a main window. The drive model line is kept for naming session folders.
        /// </summary>
        public SpeedFluctuationTestForm(MainForm owner, string driveModelLineFromMain,
            string productionNoLineFromMain)
            : this()
        {
            _mainForm = owner ?? throw new ArgumentNullException("owner");
            _driveModelLine = driveModelLineFromMain;
            Text = Ican.T("ICAN.Main.Action.SpeedFluctuationTest");
            // Starts both value labels with the '_' placeholder and their units.
            ResetResultDisplays();
        }

        /// <summary>
        /// Model text from the main window. ExtractValueAfterColon and SanitizePathSegment turn it
        /// into the session folder-name suffix.
        /// </summary>
        private string _driveModelLine;
        /// <summary>
        /// 当前测试会话的数据目录（形如 <c>…/SpeedFluctuationLogs/yyyy-MM/yyyy-MM-dd/会话文件夹</c>）。
        /// 开始测试时创建；测试完成后保存测试记录。
        /// </summary>
        private string _sessionLogDir;

        /// <summary>
        /// Folds the feedback sign to the commanded direction. In forward phases a negative reading
        /// becomes positive (-12 becomes 12); in reverse phases a positive reading becomes negative
        /// (15 becomes -15); in PostAcquire the raw value is kept. As a result, IsAtTarget and the
        /// direction analyses see one sign per segment.
        /// </summary>
        private static double NormalizeSpeedFeedbackForPhase(double rawRpm, SpeedFluctuationRunPhase phase)
        {
            switch (phase)
            {
                case SpeedFluctuationRunPhase.ForwardRun:
                case SpeedFluctuationRunPhase.ForwardCoast:
                    return rawRpm < 0d ? Math.Abs(rawRpm) : rawRpm;
                case SpeedFluctuationRunPhase.ReverseRun:
                case SpeedFluctuationRunPhase.ReverseCoast:
                    return rawRpm > 0d ? -Math.Abs(rawRpm) : rawRpm;
                default:
                    return rawRpm;
            }
        }

        /// <summary>
        /// The single step every raw sample passes through before rounding and storage.
        /// </summary>
        private static double ProcessSpeedFeedbackSample(double rawRpm, SpeedFluctuationRunPhase phase)
        {
            return NormalizeSpeedFeedbackForPhase(rawRpm, phase);
        }

        /// <summary>
        /// Example: a hold of 8000 ms gives max(5000, 8000) = 8000 ms; a hold of 2000 ms gives 5000
        /// ms.
        /// </summary>
        private static int GetReachTargetTimeoutMs(int holdTimeMs)
        {
            return Math.Max(ReachTargetTimeoutMinMs, holdTimeMs * ReachTargetTimeoutHoldTimeMultiplier);
        }

        /// <summary>
        /// Skipped in the designer. Builds or reuses the chart container before any run or record
        /// load.
        /// </summary>
        private void SpeedFluctuationTestForm_Load(object sender, EventArgs e)
        {
            if (DesignMode)
                return;
            EnsureWaveChartShell();
        }

        /// <summary>
        /// Reapplies translated texts to the caption, chart titles and series names, and rewrites
        /// the unit labels while keeping the values shown.
        /// </summary>
        protected override void ApplyIcanLocalizedResourcesCore()
        {
            Text = Ican.T("ICAN.Main.Action.SpeedFluctuationTest");
            SyncWaveChartLocalizedLabels();
            RefreshResultDisplayUnits();
        }

        private void ResetResultDisplays()
        {
            SetResultValueDisplay(lblAvgSpeedValue, lblAvgSpeedUnit, null, true);
            SetResultValueDisplay(lblFluctuationValue, lblFluctuationUnit, null, false);
        }

        /// <summary>
        /// The '_' placeholder counts as no value, so a label that was empty stays a placeholder
        /// after the refresh.
        /// </summary>
        private void RefreshResultDisplayUnits()
        {
            string avgText = lblAvgSpeedValue != null && lblAvgSpeedValue.Text != "_" ? lblAvgSpeedValue.Text : null;
            string fluctText = lblFluctuationValue != null && lblFluctuationValue.Text != "_" ? lblFluctuationValue.Text : null;
            SetResultValueDisplay(lblAvgSpeedValue, lblAvgSpeedUnit, avgText, true);
            SetResultValueDisplay(lblFluctuationValue, lblFluctuationUnit, fluctText, false);
        }

        /// <summary>
        /// Sets the unit to ' RPM' or ' %' and keeps the form font. It shows the given text, or '_'
        /// when the text is null or empty; both cases are drawn in red.
        /// </summary>
        private void SetResultValueDisplay(System.Windows.Forms.Label valueLabel, LabelX unitLabel, string valueText, bool isRpmUnit)
        {
            if (valueLabel == null || unitLabel == null)
                return;
            unitLabel.Text = isRpmUnit ? " RPM" : " %";
            valueLabel.Font = Font;
            if (!string.IsNullOrEmpty(valueText))
            {
                valueLabel.ForeColor = Color.Red;
                valueLabel.Text = valueText;
            }
            else
            {
                valueLabel.ForeColor = Color.Red;
                valueLabel.Text = "_";
            }
        }

        /// <summary>
        /// Cancelling lets the worker leave its loop and still send enable-off and waveform stop.
        /// </summary>
        private void SpeedFluctuationTestForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _testCts?.Cancel();
        }

        /// <summary>
        /// Checks the inputs and the connection on the UI thread, then runs RunTestAsync on the
        /// thread pool. ConfigureAwait(true) brings the finally block back to the UI thread, so the
        /// buttons can be re-enabled directly. Cancellation adds a stopped line; any other
        /// exception, including the InvalidOperationException thrown by Fail, is shown in a message
        /// box.
        /// </summary>
        private async void btnStartTest_Click(object sender, EventArgs e)
        {
            if (_testRunning)
                return;
            HostComputer host;
            int driveIndex;
            if (!TryGetHostContext(out host, out driveIndex))
                return;

            int targetSpeed = (int)numTargetSpeed.Value;
            int holdTimeMs = (int)numHoldTimeMs.Value;
            int accelDecel = (int)numAccelDecel.Value;
            // The target spin box has no minimum set, so 0 can be entered; a target above
            // short.MaxValue cannot be reached by the 16-bit samples. Both are rejected here.
            if (targetSpeed <= 0 || targetSpeed > short.MaxValue)
            {
                MessageBox.Show(this, Ican.T("ICAN.SpeedFluct.Err.InvalidTarget"), Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            if (holdTimeMs <= 0)
            {
                MessageBox.Show(this, Ican.T("ICAN.SpeedFluct.Err.InvalidHoldTime"), Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // Disposes any leftover token source before creating the one that this run and its
            // cancel paths share.
            _testCts?.Dispose();
            _testCts = new CancellationTokenSource();
            CancellationToken ct = _testCts.Token;
            _testRunning = true;
            ApplyRunningUi(true);
            // Clears the labels, log and chart before the worker starts, so its first lines land
            // in an empty list.
            ClearResultsUi();
            try
            {
                // The token given to Task.Run only prevents the start if it is already cancelled;
                // RunTestAsync checks the same token inside its loop.
                await Task.Run(async () =>
                {
                    await RunTestAsync(host, driveIndex, targetSpeed, holdTimeMs, accelDecel, ct).ConfigureAwait(false);
                }, ct).ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                AppendResult(Ican.T("ICAN.DriveTest.Err.TestStopped"), TestResultEmphasis.Normal);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            finally
            {
                _testRunning = false;
                ApplyRunningUi(false);
                _testCts?.Dispose();
                _testCts = null;
            }
        }

        /// <summary>
        /// Only signals cancellation. Cleanup runs in RunTestAsync's catch blocks and in the start
        /// click's finally block.
        /// </summary>
        private void btnCancelTest_Click(object sender, EventArgs e)
        {
            _testCts?.Cancel();
        }

        /// <summary>
        /// Opens a saved record; the button is disabled during runs. The dialog starts in the last
        /// used folder when it still exists, otherwise in the log root, and falls back to the
        /// documents folder. A failed load shows the loader's error or a generic message and leaves
        /// the current display untouched.
        /// </summary>
        private void btnExportResults_Click(object sender, EventArgs e)
        {
            string logRoot = GetSpeedFluctuationLogRoot();
            try
            {
                // A failure to create the root is ignored; the dialog then falls back to the
                // documents folder.
                Directory.CreateDirectory(logRoot);
            }
            catch
            {
            }
            string browseDirectory = !string.IsNullOrEmpty(s_lastSpeedFluctRecordsBrowseDirectory)
                && Directory.Exists(s_lastSpeedFluctRecordsBrowseDirectory)
                ? s_lastSpeedFluctRecordsBrowseDirectory
                : logRoot;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = Ican.T("ICAN.DriveTest.Msg.OpenTestRecord");
                dialog.Filter = Ican.T("ICAN.SpeedFluct.Msg.RecordFilter");
                dialog.InitialDirectory = Directory.Exists(browseDirectory)
                    ? browseDirectory
                    : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (dialog.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(dialog.FileName))
                    return;

                SpeedFluctuationTestRecord record;
                string loadError;
                if (!SpeedFluctuationTestRecord.TryLoad(dialog.FileName, out record, out loadError))
                {
                    MessageBox.Show(this, loadError ?? Ican.T("ICAN.SpeedFluct.Err.RecordUnrecognized"),
                        Ican.T("ICAN.DriveTest.Msg.TestRecordCaption"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                // Remembered only after a successful load.
                s_lastSpeedFluctRecordsBrowseDirectory = Path.GetDirectoryName(dialog.FileName);
                ApplyLoadedRecord(record);
            }
        }

        /// <summary>
        /// Restores target speed and hold time clamped to the spin-box ranges: a stored 70000 RPM
        /// becomes 65535 and a 0 ms hold becomes 1. It then shows the stored results and replays
        /// the log lines, drawing result lines bold red. Finally it scrolls to the last line and
        /// redraws the waveform with its reference lines.
        /// </summary>
        private void ApplyLoadedRecord(SpeedFluctuationTestRecord record)
        {
            if (record == null)
                return;
            numTargetSpeed.Value = Math.Max(numTargetSpeed.Minimum, Math.Min(numTargetSpeed.Maximum, (decimal)record.TargetSpeedRpm));
            numHoldTimeMs.Value = Math.Max(numHoldTimeMs.Minimum, Math.Min(numHoldTimeMs.Maximum, (decimal)record.HoldTimeMs));
            string avgText = SpeedFluctuationRunAnalysis.FormatRpm(record.AvgSpeedRpm);
            string fluctText = SpeedFluctuationRunAnalysis.FormatFluctuationPct(record.FluctuationPct);
            SetResultValueDisplay(lblAvgSpeedValue, lblAvgSpeedUnit, string.IsNullOrEmpty(avgText) ? null : avgText, true);
            SetResultValueDisplay(lblFluctuationValue, lblFluctuationUnit, string.IsNullOrEmpty(fluctText) ? null : fluctText, false);
            listTestResults.Items.Clear();
            foreach (string line in record.LogLines)
            {
                if (string.IsNullOrEmpty(line))
                    continue;
                string displayLine;
                TestResultEmphasis emphasis = TryGetLoadedLogLineEmphasis(line, out displayLine)
                    ? TestResultEmphasis.ResultBoldRed
                    : TestResultEmphasis.Normal;
                AppendResult(displayLine ?? line, emphasis);
            }
            if (listTestResults.Items.Count > 0)
                listTestResults.TopIndex = listTestResults.Items.Count - 1;
            LoadWaveSeriesToChart(record.SpeedSamples, record.AvgSpeedRpm, record.AnalysisFirstIndex, record.AnalysisLastIndex,
                record.ForwardWindowFirstIndex, record.ForwardWindowLastIndex, record.ReverseWindowFirstIndex, record.ReverseWindowLastIndex);
        }

        /// <summary>
        /// Rebuilds the series through PrepareWaveChartForRun, adds all samples in one batch and
        /// returns the chart to idle. Per-direction windows take precedence over the single
        /// analysis window, and a window is drawn only when first &gt;= 0 and last &gt;= first. The
        /// average line is added before the window lines because ApplyAverageReferenceLine clears
        /// every reference line.
        /// </summary>
        private void LoadWaveSeriesToChart(IReadOnlyList<short> speedSamples, double averageRpm, int windowFirstIndex = -1, int windowLastIndex = -1,
            int forwardFirstIndex = -1, int forwardLastIndex = -1, int reverseFirstIndex = -1, int reverseLastIndex = -1)
        {
            EnsureWaveChartShell();
            PrepareWaveChartForRun();
            // With no samples the chart is left empty but idle, so enlarging works again.
            if (speedSamples == null || speedSamples.Count == 0)
            {
                SetWaveChartIdle(chartWaveform);
                chartWaveform.Refresh();
                return;
            }

            List<double> points = new List<double>(speedSamples.Count);
            for (int i = 0; i < speedSamples.Count; i++)
                points.Add(speedSamples[i]);

            _ChartXy xy = _waveChartXy;
            CanWaveMonitorItem monitorItem = _waveMonSpeed;
            if (xy != null && monitorItem != null)
                xy.AddPoints(monitorItem, points);

            if (!double.IsNaN(averageRpm) && !double.IsInfinity(averageRpm))
                ApplyAverageReferenceLine(averageRpm);

            bool hasDirectionWindows = (forwardFirstIndex >= 0 && forwardLastIndex >= forwardFirstIndex)
                || (reverseFirstIndex >= 0 && reverseLastIndex >= reverseFirstIndex);
            if (hasDirectionWindows)
                ApplyWindowReferenceLines(forwardFirstIndex, forwardLastIndex, reverseFirstIndex, reverseLastIndex);
            else if (windowFirstIndex >= 0 && windowLastIndex >= windowFirstIndex)
                ApplyWindowReferenceLines(windowFirstIndex, windowLastIndex);

            SetWaveChartIdle(chartWaveform);
            chartWaveform.Refresh();
        }

        /// <summary>
        /// Root of all session folders, under the user's local application data.
        /// </summary>
        private static string GetSpeedFluctuationLogRoot()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bravevia.IMotion.CAN", "SpeedFluctuationLogs");
        }

        /// <summary>
        /// Builds root/yyyy-MM/yyyy-MM-dd/&lt;stamp&gt;_Node&lt;id&gt;_&lt;model&gt;. Node 3 with
        /// model text 'X1' gives a folder name ending in '_Node3_X1', and an unassigned node gives
        /// 'NA'. The stamp has millisecond resolution, so two runs in the same second get separate
        /// folders. Any exception becomes errorMessage and a false result, and the run then
        /// continues without a session folder.
        /// </summary>
        private bool TryPrepareSessionDirectory(HostComputer host, int driveIndex, out string directory, out string errorMessage)
        {
            directory = null;
            errorMessage = null;
            try
            {
                string logRoot = GetSpeedFluctuationLogRoot();
                Directory.CreateDirectory(logRoot);
                DateTime now = DateTime.Now;
                string monthFolder = now.ToString("yyyy-MM", CultureInfo.InvariantCulture);
                string dayFolder = now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                byte? nodeId = host.GetAssignedNodeId(driveIndex);
                string nodeText = nodeId.HasValue ? nodeId.Value.ToString(CultureInfo.InvariantCulture) : "NA";
                string modelSegment = SanitizePathSegment(ExtractValueAfterColon(_driveModelLine));
                string stamp = now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture);
                string sessionFolder = string.Format(CultureInfo.InvariantCulture, "{0}_Node{1}_{2}", stamp, nodeText, modelSegment);
                directory = Path.Combine(logRoot, monthFolder, dayFolder, sessionFolder);
                Directory.CreateDirectory(directory);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds a record from the run's inputs, indices, results, sample series and log lines,
        /// and saves it into the session folder. It is called only after the combined analysis
        /// succeeds. The save outcome is appended to the list but not to logLines, so the saved
        /// record holds the log only up to this point.
        /// </summary>
        private void TryAutoSaveSessionRecord(int targetSpeed, int holdTimeMs, IReadOnlyList<short> speedSeries, int analysisFirst, int analysisLast,
            int forwardFirst, int forwardLast, int reverseFirst, int reverseLast, double avgRpm, double fluctPct, IReadOnlyList<string> logLines)
        {
            string sessionDir = _sessionLogDir;
            if (string.IsNullOrEmpty(sessionDir))
                return;
            SpeedFluctuationTestRecord record = new SpeedFluctuationTestRecord
            {
                TargetSpeedRpm = targetSpeed,
                HoldTimeMs = holdTimeMs,
                AvgSpeedRpm = avgRpm,
                FluctuationPct = fluctPct,
                AnalysisFirstIndex = analysisFirst,
                AnalysisLastIndex = analysisLast,
                ForwardWindowFirstIndex = forwardFirst,
                ForwardWindowLastIndex = forwardLast,
                ReverseWindowFirstIndex = reverseFirst,
                ReverseWindowLastIndex = reverseLast,
                SampleIntervalMs = WaveIntervalMs,
                AnalysisMarginMs = 500,
                TestTime = DateTime.Now
            };
            if (logLines != null)
                record.LogLines.AddRange(logLines);
            if (speedSeries != null)
                record.SpeedSamples.AddRange(speedSeries);
            // A null or empty path means the save failed.
            string savedPath = SpeedFluctuationTestRecord.TrySave(sessionDir, record);
            if (!string.IsNullOrEmpty(savedPath))
            {
                s_lastSpeedFluctRecordsBrowseDirectory = sessionDir;
                AppendResult(Ican.F("ICAN.SpeedFluct.Log.RecordSavedFmt", new object[] { savedPath }), TestResultEmphasis.Normal);
            }
            else
            {
                AppendResult(Ican.T("ICAN.SpeedFluct.Log.RecordSaveFail"), TestResultEmphasis.Normal);
            }
        }

        /// <summary>
        /// Returns the text after the first ':' or, if there is none, after the full-width '：',
        /// trimmed: 'Model: X1' gives 'X1'. A line with no colon, or with a colon as its last
        /// character, is returned whole and trimmed; null or blank input gives an empty string.
        /// </summary>
        private static string ExtractValueAfterColon(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return string.Empty;
            int colonIndex = line.IndexOf(':');
            if (colonIndex < 0)
                colonIndex = line.IndexOf('：');
            return colonIndex >= 0 && colonIndex + 1 < line.Length ? line.Substring(colonIndex + 1).Trim() : line.Trim();
        }

        /// <summary>
        /// Turns text into a folder-name piece. Path-invalid characters and whitespace become '_',
        /// output is capped at 60 characters, and leading and trailing '_' are trimmed. 'AB 12/C'
        /// gives 'AB_12_C'; blank text, or text made only of such characters (such as ':'), gives
        /// 'NoModel'.
        /// </summary>
        private static string SanitizePathSegment(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "NoModel";
            string trimmed = text.Trim();
            StringBuilder builder = new StringBuilder(Math.Min(trimmed.Length, 60));
            for (int i = 0; i < trimmed.Length; i++)
            {
                char ch = trimmed[i];
                bool invalid = ch == '\\' || ch == '/' || ch == ':' || ch == '*' || ch == '?'
                    || ch == '"' || ch == '<' || ch == '>' || ch == '|';
                if (invalid)
                    builder.Append('_');
                else if (char.IsWhiteSpace(ch))
                    builder.Append('_');
                else
                    builder.Append(ch);
                if (builder.Length >= 60)
                    break;
            }
            string result = builder.ToString().Trim('_');
            return string.IsNullOrEmpty(result) ? "NoModel" : result;
        }

        /// <summary>
        /// Callable from either thread; the worker-side path goes through SafeUi.
        /// </summary>
        private void ApplyRunningUi(bool running)
        {
            if (InvokeRequired)
                SafeUi(() => ApplyRunningUiCore(running));
            else
                ApplyRunningUiCore(running);
        }

        /// <summary>
        /// While running, the inputs and the record button are locked and only cancel is available.
        /// </summary>
        private void ApplyRunningUiCore(bool running)
        {
            btnStartTest.Enabled = !running;
            btnCancelTest.Enabled = running;
            btnExportResults.Enabled = !running;
            numTargetSpeed.Enabled = !running;
            numAccelDecel.Enabled = !running;
            numHoldTimeMs.Enabled = !running;
        }

        /// <summary>
        /// Runs synchronously on the UI thread: resets the labels, empties the log, and removes the
        /// chart series and reference lines.
        /// </summary>
        private void ClearResultsUi()
        {
            SafeUi(() =>
            {
                ResetResultDisplays();
                listTestResults.Items.Clear();
                ClearWaveChartAtTestStart();
            });
        }

        /// <summary>
        /// Returns true when the line begins with the localized prefix of any result text key or
        /// format key. displayLine is always the input line.
        /// </summary>
        private bool TryGetLoadedLogLineEmphasis(string line, out string displayLine)
        {
            displayLine = line;
            if (string.IsNullOrEmpty(line))
                return false;
            for (int i = 0; i < s_loadedResultLogTextKeys.Length; i++)
            {
                if (Ican.LineStartsWithLocalizedTextPrefix(line, s_loadedResultLogTextKeys[i]))
                    return true;
            }
            for (int i = 0; i < s_loadedResultLogFormatKeys.Length; i++)
            {
                if (Ican.LineStartsWithLocalizedFormatPrefix(line, s_loadedResultLogFormatKeys[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Queued with SafeUiBegin, so the worker's loop does not wait for the UI. Queued items run
        /// in order, so lines keep their logged order. The list auto-scrolls only when the user was
        /// already at the bottom, which keeps a scrolled-back view in place.
        /// </summary>
        private void AppendResult(string line, TestResultEmphasis emphasis = TestResultEmphasis.Normal)
        {
            if (string.IsNullOrEmpty(line))
                return;
            SafeUiBegin(() =>
            {
                bool wasAtBottom = ResultsListIsScrolledToBottom();
                listTestResults.Items.Add(new TestResultListItem { Text = line, Emphasis = emphasis });
                UpdateResultsListHorizontalExtent();
                if (wasAtBottom && listTestResults.Items.Count > 0)
                    listTestResults.TopIndex = listTestResults.Items.Count - 1;
            });
        }

        /// <summary>
        /// Counts visible rows as client height divided by item height, with one row of slack. For
        /// example, 244 px / 14 px = 17 rows, so with 40 items the list counts as at the bottom
        /// when TopIndex &gt;= 22. An empty list counts as at the bottom.
        /// </summary>
        private bool ResultsListIsScrolledToBottom()
        {
            if (listTestResults.Items.Count == 0)
                return true;
            int visibleCount = Math.Max(1, listTestResults.ClientSize.Height / Math.Max(1, listTestResults.ItemHeight));
            return listTestResults.TopIndex >= listTestResults.Items.Count - visibleCount - 1;
        }

        private static TextFormatFlags TestResultMeasureFlags =>
            TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;

        private static TextFormatFlags TestResultDrawFlags =>
            TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;

        /// <summary>
        /// Measures every item on each call, using bold for result lines, and adds 8 px so the
        /// widest line can scroll fully into view. An empty list resets the extent to 0.
        /// </summary>
        private void UpdateResultsListHorizontalExtent()
        {
            if (listTestResults.Items.Count == 0)
            {
                listTestResults.HorizontalExtent = 0;
                return;
            }
            int maxWidth = 0;
            using (Graphics graphics = listTestResults.CreateGraphics())
            {
                for (int i = 0; i < listTestResults.Items.Count; i++)
                    maxWidth = Math.Max(maxWidth, MeasureTestResultItemWidth(graphics, i));
            }
            listTestResults.HorizontalExtent = maxWidth + 8;
        }

        /// <summary>
        /// Out-of-range indices measure as 0. Result lines are measured in bold because that is how
        /// they are drawn.
        /// </summary>
        private int MeasureTestResultItemWidth(Graphics g, int index)
        {
            if (index < 0 || index >= listTestResults.Items.Count)
                return 0;
            string text;
            TestResultEmphasis emphasis;
            TryGetTestResultListEntry(listTestResults.Items[index], out text, out emphasis);
            Font font = listTestResults.Font;
            if (emphasis == TestResultEmphasis.ResultBoldRed)
            {
                using (Font boldFont = new Font(font, FontStyle.Bold))
                {
                    return TextRenderer.MeasureText(g, text, boldFont, Size.Empty, TestResultMeasureFlags).Width;
                }
            }
            return TextRenderer.MeasureText(g, text, font, Size.Empty, TestResultMeasureFlags).Width;
        }

        /// <summary>
        /// Reports the measured width plus 8 px and the list's fixed item height.
        /// </summary>
        private void ListTestResults_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            if (e.Index < 0)
                return;
            using (Graphics graphics = e.Graphics)
            {
                e.ItemWidth = MeasureTestResultItemWidth(graphics, e.Index) + 8;
            }
            e.ItemHeight = listTestResults.ItemHeight;
        }

        /// <summary>
        /// Result lines are drawn bold red; other lines use the item's own colours. Text is
        /// single-line and cut with an ellipsis at the item bounds, and '&amp;' is shown literally
        /// because of NoPrefix.
        /// </summary>
        private void ListTestResults_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= listTestResults.Items.Count)
                return;
            string text;
            TestResultEmphasis emphasis;
            TryGetTestResultListEntry(listTestResults.Items[e.Index], out text, out emphasis);
            e.DrawBackground();
            Color foreColor = emphasis == TestResultEmphasis.ResultBoldRed ? Color.Red : e.ForeColor;
            Font font = listTestResults.Font;
            TextFormatFlags flags = TestResultDrawFlags;
            if (emphasis == TestResultEmphasis.ResultBoldRed)
            {
                using (Font boldFont = new Font(font, FontStyle.Bold))
                {
                    TextRenderer.DrawText(e.Graphics, text, boldFont, e.Bounds, foreColor, flags | TextFormatFlags.EndEllipsis);
                }
            }
            else
            {
                TextRenderer.DrawText(e.Graphics, text, font, e.Bounds, foreColor, flags | TextFormatFlags.EndEllipsis);
            }
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Takes TestResultListItem entries as they are. Anything else falls back to ToString with
        /// Normal emphasis, and the return value says which case applied.
        /// </summary>
        private bool TryGetTestResultListEntry(object raw, out string text, out TestResultEmphasis emphasis)
        {
            TestResultListItem item = raw as TestResultListItem;
            if (item != null)
            {
                text = item.Text ?? string.Empty;
                emphasis = item.Emphasis;
                return true;
            }
            text = raw?.ToString() ?? string.Empty;
            emphasis = TestResultEmphasis.Normal;
            return false;
        }

        /// <summary>
        /// Adds the not-reached line through the caller's logger, so it also goes into the run's
        /// logLines.
        /// </summary>
        private void LogTargetNotReachedEnd(int targetSpeedRpm, Action<string, TestResultEmphasis> logWithEmphasis)
        {
            logWithEmphasis(Ican.F("ICAN.SpeedFluct.Log.TargetNotReachedEndFmt", new object[] { targetSpeedRpm }), TestResultEmphasis.Normal);
        }

        /// <summary>
        /// Checks, in order, the main window, an open analyzer and an assigned drive tab, and shows
        /// a message for the first one that fails.
        /// </summary>
        private bool TryGetHostContext(out HostComputer host, out int driveIndex)
        {
            host = null;
            driveIndex = -1;
            if (_mainForm == null)
            {
                MessageBox.Show(this, Ican.T("ICAN.Main.Msg.NoMainWindow"), Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            host = _mainForm.GetHostComputer();
            if (host == null || !host.Analyzer.IsOpen)
            {
                MessageBox.Show(this, Ican.T("ICAN.Main.Msg.ConnectAnalyzerFirst"), Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            if (!_mainForm.TryGetCurrentDriveIndex(out driveIndex))
            {
                MessageBox.Show(this, Ican.T("ICAN.Main.Msg.AssignNodeTabFirst"), Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on a worker thread and is the only writer of the sample series. After clearing
        /// alarms, checking status and arming capture, a polling loop advances runPhase through
        /// ForwardRun, ForwardCoast, ReverseRun, ReverseCoast and PostAcquire, reading drive status
        /// and waveform chunks on each pass. The forward slice is analysed as soon as its coast
        /// ends; the reverse slice and the combined result are analysed after the loop. Any failure
        /// or cancellation inside the loop sends enable-off and waveform stop before rethrowing.
        /// </summary>
        private async Task RunTestAsync(HostComputer host, int driveIndex, int targetSpeed, int holdTimeMs, int accelDecel, CancellationToken ct)
        {
            // Every sample from arming to the end of PostAcquire, rounded to short. All slice and
            // window indices refer to positions in this list.
            List<short> speedSeries = new List<short>();
            List<string> logLines = new List<string>();
            // These flags drive cleanup: enable-off is sent only when on was sent and off was not,
            // and waveform stop only while capture is armed.
            bool waveCaptureArmed = false;
            bool speedCommandedOn = false;
            bool speedCommandedOff = false;
            DateTime? utcSpeedEnableOff = null;
            DateTime? plateauReachedUtc = null;
            DateTime? acquireEndUtc = null;
            DateTime? segmentCoastStartUtc = null;
            DateTime acqStartUtc = DateTime.MinValue;
            DateTime motorOnDueUtc = DateTime.MinValue;
            DateTime segmentMotorOnUtc = DateTime.MinValue;
            long nextStatusPollMs = 0L;
            SpeedFluctuationRunPhase runPhase = SpeedFluctuationRunPhase.ForwardRun;
            // Start and end indices of each direction's slice in speedSeries, -1 until set. A
            // slice runs from its speed command through the end of its coast.
            int forwardSliceStart = -1;
            int forwardSliceEnd = -1;
            int reverseSliceStart = -1;
            int reverseSliceEnd = -1;
            bool forwardReachOk = false;
            bool reverseReachOk = false;
            // One capture channel, two bytes wide, at the speed address. The same widths are used
            // to build the start payload and to parse chunks.
            byte[] waveWidths = { 2 };
            Waveform02A7PayloadPresentation.CaptureValueFormat[] waveFormats = new Waveform02A7PayloadPresentation.CaptureValueFormat[1];
            uint[] waveAddresses = { WaveAddrSpeedRpm };
            // Zero target with the run's ramp values. It is used both to ramp to zero with enable
            // on and to switch enable off.
            int[] numericsOff = { 0, accelDecel, accelDecel };
            int reachTargetTimeoutMs = GetReachTargetTimeoutMs(holdTimeMs);
            // Samples waiting for the next throttled chart update.
            List<double> pendingChartPoints = new List<double>();
            DateTime lastChartUiUtc = DateTime.MinValue;
            // Set when a segment misses its target. The run still finishes and logs, and this
            // message is thrown at the very end so the start click reports it.
            string pendingReachFailureMessage = null;
            bool reachFailureShutdownActive = false;
            bool reachFailureWasForward = false;
            SpeedFluctuationDirectionResult forwardAnalysisResult = null;
            bool forwardAnalysisLogged = false;
            double combinedAverageRpm = 0d;

            // Records a non-empty line for the saved record and queues it for the list.
            void Log(string msg, TestResultEmphasis emphasis = TestResultEmphasis.Normal)
            {
                if (!string.IsNullOrEmpty(msg))
                    logLines.Add(msg);
                AppendResult(msg, emphasis);
            }

            // Logs first, so the reason appears in the list and the record, then throws. Inside
            // the loop the catch blocks handle the exception; outside it, it goes straight to the
            // start click.
            void Fail(string msg, TestResultEmphasis emphasis = TestResultEmphasis.Normal)
            {
                Log(msg, emphasis);
                throw new InvalidOperationException(msg);
            }

            // A sample counts as reached once it meets or passes the target in the segment's
            // direction. With target 1000, both 1000 and 1003 count in ForwardRun, -1000 counts in
            // ReverseRun, and no sample counts in coast or post phases.
            bool IsAtTarget(short sample)
            {
                if (runPhase == SpeedFluctuationRunPhase.ReverseRun)
                    return sample <= -targetSpeed;
                if (runPhase == SpeedFluctuationRunPhase.ForwardRun)
                    return sample >= targetSpeed;
                return false;
            }

            // Builds {signed target, accel, decel}. The sign selects the direction, so
            // -targetSpeed starts the reverse run.
            int[] BuildSpeedNumerics(int signedTargetSpeed)
            {
                return new[] { signedTargetSpeed, accelDecel, accelDecel };
            }

            // Takes effect once per test. It logs the timeout message, commands a zero target with
            // enable still on, and moves to the matching coast phase; the normal coast-end check
            // then ends acquisition after CoastMsTargetZeroEnableOn. A failed zero command is only
            // logged here, whereas the normal hold path fails the run.
            void BeginReachFailureShutdown(bool forwardSegment, string failureMessage = null)
            {
                if (reachFailureShutdownActive)
                    return;
                reachFailureShutdownActive = true;
                reachFailureWasForward = forwardSegment;
                pendingReachFailureMessage = failureMessage ?? (forwardSegment
                    ? Ican.F("ICAN.SpeedFluct.Err.ReachTargetTimeoutFmt", new object[] { reachTargetTimeoutMs, targetSpeed })
                    : Ican.F("ICAN.SpeedFluct.Err.ReverseReachTargetTimeoutFmt", new object[] { reachTargetTimeoutMs, targetSpeed }));
                Log(pendingReachFailureMessage);
                if (!host.SpeedControl(driveIndex, 1, numericsOff))
                    Log(Ican.T("ICAN.DriveTest.Err.SpeedCoastZeroFail"));
                segmentCoastStartUtc = DateTime.UtcNow;
                plateauReachedUtc = null;
                if (forwardSegment)
                {
                    runPhase = SpeedFluctuationRunPhase.ForwardCoast;
                    Log(Ican.F("ICAN.DriveTest.Log.CoastZeroFmt", new object[] { CoastMsTargetZeroEnableOn }));
                }
                else
                {
                    if (reverseSliceStart < 0)
                        reverseSliceStart = speedSeries.Count;
                    runPhase = SpeedFluctuationRunPhase.ReverseCoast;
                    Log(Ican.F("ICAN.SpeedFluct.Log.ReverseCoastZeroFmt", new object[] { CoastMsTargetZeroEnableOn }));
                }
            }

            // Switches enable off and closes the active slice at the last sample, or at its start
            // index if that is later. It then sets acquireEndUtc to enable-off plus
            // WavePostStopAcquireMs and enters PostAcquire. After a forward timeout the reverse
            // run is never started, so only the forward slice is closed. The logged elapsed time
            // counts from motorOnDueUtc.
            void FinishAcquisition()
            {
                if (!host.SpeedControl(driveIndex, 0, numericsOff))
                    Fail(Ican.T("ICAN.DriveTest.Err.SpeedEnableOffFail"));
                speedCommandedOff = true;
                utcSpeedEnableOff = DateTime.UtcNow;
                if (reachFailureWasForward)
                {
                    forwardSliceEnd = Math.Max(forwardSliceStart, speedSeries.Count - 1);
                    LogTargetNotReachedEnd(targetSpeed, Log);
                    Log(Ican.T("ICAN.SpeedFluct.Log.ForwardAbortNoReverseFmt"));
                }
                else
                {
                    reverseSliceEnd = Math.Max(reverseSliceStart, speedSeries.Count - 1);
                }
                acquireEndUtc = utcSpeedEnableOff.Value.AddMilliseconds(WavePostStopAcquireMs);
                runPhase = SpeedFluctuationRunPhase.PostAcquire;
                segmentCoastStartUtc = null;
                int elapsedMs = (int)Math.Round((DateTime.UtcNow - motorOnDueUtc).TotalMilliseconds, MidpointRounding.AwayFromZero);
                Log(Ican.F("ICAN.DriveTest.Log.EnableOffFmt", new object[] { elapsedMs }));
            }

            // Copies and clears the pending points on the worker, then queues the copy to the
            // chart, so the UI never reads the list the worker keeps filling. Unforced calls
            // within WaveChartUiMinIntervalMs of the last flush keep accumulating.
            void FlushChartPoints(bool force = false)
            {
                if (pendingChartPoints.Count == 0)
                    return;
                if (!force && (DateTime.UtcNow - lastChartUiUtc).TotalMilliseconds < WaveChartUiMinIntervalMs)
                    return;
                List<double> batch = new List<double>(pendingChartPoints);
                pendingChartPoints.Clear();
                lastChartUiUtc = DateTime.UtcNow;
                CanWaveMonitorItem mon = _waveMonSpeed;
                _ChartXy xyRef = _waveChartXy;
                SafeUiBegin(() =>
                {
                    if (xyRef == null || mon == null)
                        return;
                    xyRef.AddPoints(mon, batch);
                    chartWaveform.Refresh();
                });
            }

            // Logs average and fluctuation as bold red result lines, plus the window shown
            // 1-based: indices 250..4249 are logged as 251..4250.
            void LogDirectionResult(SpeedFluctuationDirectionResult result, bool forward)
            {
                if (result == null)
                    return;
                string avgText = SpeedFluctuationRunAnalysis.FormatRpm(result.AverageRpmMagnitude);
                string fluctText = SpeedFluctuationRunAnalysis.FormatFluctuationPct(result.FluctuationPct);
                if (forward)
                {
                    Log(Ican.F("ICAN.SpeedFluct.Log.ResultAvgForwardFmt", new object[] { avgText }), TestResultEmphasis.ResultBoldRed);
                    Log(Ican.F("ICAN.SpeedFluct.Log.ResultFluctForwardFmt", new object[] { fluctText }), TestResultEmphasis.ResultBoldRed);
                    Log(Ican.F("ICAN.SpeedFluct.Log.WindowForwardFmt", new object[] { result.WindowFirstIndex + 1, result.WindowLastIndex + 1 }));
                }
                else
                {
                    Log(Ican.F("ICAN.SpeedFluct.Log.ResultAvgReverseFmt", new object[] { avgText }), TestResultEmphasis.ResultBoldRed);
                    Log(Ican.F("ICAN.SpeedFluct.Log.ResultFluctReverseFmt", new object[] { fluctText }), TestResultEmphasis.ResultBoldRed);
                    Log(Ican.F("ICAN.SpeedFluct.Log.WindowReverseFmt", new object[] { result.WindowFirstIndex + 1, result.WindowLastIndex + 1 }));
                }
            }

            // Runs at the end of the forward coast, before the reverse command, so the forward
            // result is logged mid-run. On success it keeps the result for the combined analysis.
            // On failure it logs the analysis error, and the reverse run still goes ahead.
            bool TryAnalyzeForward()
            {
                if (forwardSliceStart < 0 || forwardSliceEnd < forwardSliceStart)
                    return false;
                SpeedFluctuationDirectionResult result;
                string analysisError;
                if (!SpeedFluctuationRunAnalysis.TryComputeDirection(speedSeries, targetSpeed, forwardSliceStart, forwardSliceEnd,
                    SpeedFluctuationRunDirection.Forward, out result, out analysisError))
                {
                    if (!string.IsNullOrEmpty(analysisError))
                        Log(analysisError);
                    return false;
                }
                forwardAnalysisResult = result;
                forwardAnalysisLogged = true;
                LogDirectionResult(result, true);
                return true;
            }

            // Reset first, so a failed folder creation does not reuse an earlier run's folder.
            _sessionLogDir = null;
            string sessionDir;
            string sessionErr;
            if (TryPrepareSessionDirectory(host, driveIndex, out sessionDir, out sessionErr))
            {
                _sessionLogDir = sessionDir;
                s_lastSpeedFluctRecordsBrowseDirectory = sessionDir;
                Log(Ican.F("ICAN.DriveTest.Log.SessionDirFmt", new object[] { sessionDir }));
            }
            else
            {
                Log(Ican.F("ICAN.DriveTest.Log.SessionDirFallbackFmt", new object[] { sessionErr ?? Ican.T("ICAN.DriveTest.Log.UnknownError") }));
            }

            Log(Ican.F("ICAN.SpeedFluct.Log.StartFmt", new object[] { targetSpeed }));
            Log(Ican.T("ICAN.DriveTest.Log.ClearAlarmStart"));
            string alarmFailure;
            // Alarms must be cleared and confirmed before capture is armed; a failure ends the run
            // at this point.
            if (!host.TryClearAlarmThenConfirmNoAlarm(driveIndex, out alarmFailure))
                Fail(Ican.F("ICAN.DriveTest.Log.ClearAlarmFailFmt", new object[] { alarmFailure }));
            Log(Ican.T("ICAN.DriveTest.Log.ClearAlarmDone"));

            // Second check through status: a non-zero alarm code read after clearing stops the
            // run, with that code in the message.
            byte[] preStatus;
            if (!host.ReadStatus1(driveIndex, out preStatus) || preStatus == null)
                Fail(Ican.T("ICAN.DriveTest.Err.RunPreStatusFail"));
            if (StatusPayloadHasAlarm(preStatus))
                Fail(Ican.F("ICAN.DriveTest.Err.RunPreAlarmFmt", new object[] { StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(preStatus) }));

            // The trigger is set, then capture is started. If either fails, the run ends before
            // waveCaptureArmed is set, so no stop is sent.
            if (!host.WaveformSetTrigger(driveIndex, null))
                Fail(Ican.T("ICAN.DriveTest.Err.WaveTriggerFail"));
            byte[] startWave = NodeProtocolPayload.BuildWaveform01A6Payload(WaveControlStart, WaveCycleByte, waveAddresses, waveWidths);
            if (!host.WaveformControl01A6(driveIndex, startWave))
                Fail(Ican.T("ICAN.DriveTest.Err.WaveStartFail"));
            // From here on every exit path sends the waveform stop, which this flag tracks.
            // acqStartUtc anchors both the motor-on delay and the status schedule.
            waveCaptureArmed = true;
            acqStartUtc = DateTime.UtcNow;
            motorOnDueUtc = acqStartUtc.AddMilliseconds(WaveMotorOnDelayMs);
            Log(Ican.T("ICAN.SpeedFluct.Log.WaveStarted"));

            // Blocking call, so the speed series exists before the first chunk is flushed to it.
            SafeUi(() => PrepareWaveChartForRun());

            try
            {
                // Runs until FinishAcquisition has set acquireEndUtc and that time has passed.
                // Each pass checks cancellation, advances the phase machine, polls status, reads
                // one waveform chunk and sleeps. Because the phase checks come before the chunk
                // read, decisions use samples from earlier passes.
                while (!acquireEndUtc.HasValue || DateTime.UtcNow < acquireEndUtc.Value)
                {
                    ct.ThrowIfCancellationRequested();

                    // After WaveMotorOnDelayMs of capture, the forward command is sent once. The
                    // forward slice starts at the next sample, so the standstill lead-in is
                    // excluded.
                    if (runPhase == SpeedFluctuationRunPhase.ForwardRun && !speedCommandedOn && DateTime.UtcNow >= motorOnDueUtc)
                    {
                        if (!host.SpeedControl(driveIndex, 1, BuildSpeedNumerics(targetSpeed)))
                            Fail(Ican.T("ICAN.DriveTest.Err.SpeedEnableOnFail"));
                        speedCommandedOn = true;
                        forwardSliceStart = speedSeries.Count;
                        segmentMotorOnUtc = DateTime.UtcNow;
                        Log(Ican.F("ICAN.DriveTest.Log.RunCmdSentFmt", new object[] { WaveMotorOnDelayMs }));
                    }

                    // The plateau is detected from the newest sample only, once per segment, and
                    // it starts the hold timer.
                    if ((runPhase == SpeedFluctuationRunPhase.ForwardRun || runPhase == SpeedFluctuationRunPhase.ReverseRun)
                        && speedCommandedOn && !plateauReachedUtc.HasValue && speedSeries.Count > 0
                        && IsAtTarget(speedSeries[speedSeries.Count - 1]))
                    {
                        plateauReachedUtc = DateTime.UtcNow;
                        if (runPhase == SpeedFluctuationRunPhase.ForwardRun)
                        {
                            forwardReachOk = true;
                            Log(Ican.F("ICAN.SpeedFluct.Log.PlateauReachedFmt", new object[] { targetSpeed, holdTimeMs }));
                        }
                        else
                        {
                            reverseReachOk = true;
                            Log(Ican.F("ICAN.SpeedFluct.Log.ReversePlateauReachedFmt", new object[] { targetSpeed, holdTimeMs }));
                        }
                    }

                    // A segment that has not reached its target within reachTargetTimeoutMs of its
                    // speed command starts the shutdown. After that, reachFailureShutdownActive
                    // blocks the normal hold transitions.
                    if ((runPhase == SpeedFluctuationRunPhase.ForwardRun || runPhase == SpeedFluctuationRunPhase.ReverseRun)
                        && !reachFailureShutdownActive && speedCommandedOn && !plateauReachedUtc.HasValue
                        && segmentMotorOnUtc != DateTime.MinValue
                        && (DateTime.UtcNow - segmentMotorOnUtc).TotalMilliseconds > reachTargetTimeoutMs)
                    {
                        BeginReachFailureShutdown(runPhase == SpeedFluctuationRunPhase.ForwardRun);
                    }

                    // After holdTimeMs at target, the forward run ramps to zero with enable still
                    // on. For example, a plateau 2.4 s into the segment with a hold of 8000 ms
                    // starts coasting at 10.4 s.
                    if (runPhase == SpeedFluctuationRunPhase.ForwardRun && !reachFailureShutdownActive && speedCommandedOn
                        && plateauReachedUtc.HasValue && !segmentCoastStartUtc.HasValue
                        && (DateTime.UtcNow - plateauReachedUtc.Value).TotalMilliseconds >= holdTimeMs)
                    {
                        if (!host.SpeedControl(driveIndex, 1, numericsOff))
                            Fail(Ican.T("ICAN.DriveTest.Err.SpeedCoastZeroFail"));
                        segmentCoastStartUtc = DateTime.UtcNow;
                        runPhase = SpeedFluctuationRunPhase.ForwardCoast;
                        plateauReachedUtc = null;
                        Log(Ican.F("ICAN.DriveTest.Log.CoastZeroFmt", new object[] { CoastMsTargetZeroEnableOn }));
                    }

                    // At the end of the forward coast: after a timeout the test ends without a
                    // reverse run. Otherwise the forward slice is closed and analysed, and the
                    // reverse slice starts at the next sample with a negative target.
                    if (runPhase == SpeedFluctuationRunPhase.ForwardCoast && segmentCoastStartUtc.HasValue
                        && (DateTime.UtcNow - segmentCoastStartUtc.Value).TotalMilliseconds >= CoastMsTargetZeroEnableOn)
                    {
                        if (reachFailureShutdownActive && reachFailureWasForward)
                        {
                            FinishAcquisition();
                        }
                        else
                        {
                            forwardSliceEnd = Math.Max(forwardSliceStart, speedSeries.Count - 1);
                            TryAnalyzeForward();
                            reverseSliceStart = speedSeries.Count;
                            if (!host.SpeedControl(driveIndex, 1, BuildSpeedNumerics(-targetSpeed)))
                                Fail(Ican.T("ICAN.DriveTest.Err.SpeedEnableOnFail"));
                            segmentMotorOnUtc = DateTime.UtcNow;
                            segmentCoastStartUtc = null;
                            runPhase = SpeedFluctuationRunPhase.ReverseRun;
                            Log(Ican.F("ICAN.SpeedFluct.Log.ReverseRunStartFmt", new object[] { targetSpeed }));
                        }
                    }

                    // Same hold rule for the reverse run. The plateau time was cleared on entering
                    // the forward coast, so this uses the reverse plateau.
                    if (runPhase == SpeedFluctuationRunPhase.ReverseRun && !reachFailureShutdownActive && speedCommandedOn
                        && plateauReachedUtc.HasValue && !segmentCoastStartUtc.HasValue
                        && (DateTime.UtcNow - plateauReachedUtc.Value).TotalMilliseconds >= holdTimeMs)
                    {
                        if (!host.SpeedControl(driveIndex, 1, numericsOff))
                            Fail(Ican.T("ICAN.DriveTest.Err.SpeedCoastZeroFail"));
                        segmentCoastStartUtc = DateTime.UtcNow;
                        runPhase = SpeedFluctuationRunPhase.ReverseCoast;
                        plateauReachedUtc = null;
                        Log(Ican.F("ICAN.SpeedFluct.Log.ReverseCoastZeroFmt", new object[] { CoastMsTargetZeroEnableOn }));
                    }

                    // The end of the reverse coast, whether normal or after a reverse timeout,
                    // always ends acquisition.
                    if (runPhase == SpeedFluctuationRunPhase.ReverseCoast && segmentCoastStartUtc.HasValue
                        && (DateTime.UtcNow - segmentCoastStartUtc.Value).TotalMilliseconds >= CoastMsTargetZeroEnableOn)
                    {
                        FinishAcquisition();
                    }

                    // The poll due time advances 200 ms per poll from acquisition start, not from
                    // the actual read time. After a stall, the missed polls run on consecutive
                    // passes until the schedule catches up.
                    long wallElapsedMs = (long)(DateTime.UtcNow - acqStartUtc).TotalMilliseconds;
                    if (wallElapsedMs >= nextStatusPollMs)
                    {
                        byte[] status;
                        if (!host.ReadStatus1(driveIndex, out status) || status == null)
                        {
                            // Enable-off is sent here before Fail and marked done, so the catch
                            // block does not send it again.
                            SafeStopSpeed(host, driveIndex, ref speedCommandedOn, ref speedCommandedOff, numericsOff, ref utcSpeedEnableOff);
                            Fail(Ican.T("ICAN.DriveTest.Err.RunStatusFail"));
                        }
                        if (StatusPayloadHasAlarm(status))
                        {
                            SafeStopSpeed(host, driveIndex, ref speedCommandedOn, ref speedCommandedOff, numericsOff, ref utcSpeedEnableOff);
                            ushort alarm = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(status);
                            Fail(Ican.F("ICAN.DriveTest.Err.RunAlarmFmt", new object[] { alarm }));
                        }
                        nextStatusPollMs += StatusPollMs;
                    }

                    byte[] chunk;
                    // A chunk may hold several rows. Each row is sign-folded for the current
                    // phase, kept unrounded for the chart, and stored rounded away from zero
                    // (1000.5 becomes 1001, -1000.5 becomes -1001). Chunks that fail to parse are
                    // dropped.
                    if (host.WaveformTransferPoll(driveIndex, out chunk) && chunk != null && chunk.Length != 0)
                    {
                        List<double>[] perChannel = new List<double>[1];
                        perChannel[0] = new List<double>();
                        int rows;
                        if (Waveform02A7PayloadPresentation.TryParseMultiWavePayload(chunk, waveWidths, waveFormats, perChannel, out rows) && rows > 0)
                        {
                            List<double> addedSpeeds = new List<double>(rows);
                            for (int r = 0; r < rows; r++)
                            {
                                double speed = ProcessSpeedFeedbackSample(perChannel[0][r], runPhase);
                                addedSpeeds.Add(speed);
                                speedSeries.Add((short)Math.Round(speed, MidpointRounding.AwayFromZero));
                            }
                            pendingChartPoints.AddRange(addedSpeeds);
                            FlushChartPoints(false);
                        }
                    }

                    // Throws OperationCanceledException on cancel, which the first catch block
                    // handles.
                    await Task.Delay(WavePollSleepMs, ct);
                }

                // Sends the remaining points to the chart. acquireEndUtc is only set by
                // FinishAcquisition, which has already switched enable off, so the following
                // enable-off branch is normally skipped.
                FlushChartPoints(true);
                if (speedCommandedOn && !speedCommandedOff)
                {
                    host.SpeedControl(driveIndex, 0, numericsOff);
                    speedCommandedOff = true;
                    utcSpeedEnableOff = DateTime.UtcNow;
                }
                Log(Ican.T("ICAN.DriveTest.Log.WaveAcquireStopping"));
                if (waveCaptureArmed)
                {
                    // Delays the stop until at least WavePostStopAcquireMs after enable-off.
                    // Errors from the stop are ignored because acquisition is already over.
                    await WaitRemainingMsAfterEnableOffBeforeWaveStopAsync(utcSpeedEnableOff, ct);
                    try
                    {
                        host.WaveformControl01A6(driveIndex, NodeProtocolPayload.BuildWaveformControlPayload(WaveControlStop));
                    }
                    catch
                    {
                    }
                    waveCaptureArmed = false;
                }
            }
            catch (OperationCanceledException)
            {
                // On cancel, pending points are drawn, then enable-off and waveform stop are
                // attempted with their errors ignored, and the cancellation is rethrown for the
                // start click.
                FlushChartPoints(true);
                if (speedCommandedOn && !speedCommandedOff)
                {
                    try
                    {
                        host.SpeedControl(driveIndex, 0, numericsOff);
                    }
                    catch
                    {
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
                    }
                }
                FinalizeWaveChartAfterRun();
                throw;
            }
            catch
            {
                // Any other failure, including Fail, gets the same best-effort shutdown without
                // the chart flush, then is rethrown.
                if (speedCommandedOn && !speedCommandedOff)
                {
                    try
                    {
                        host.SpeedControl(driveIndex, 0, numericsOff);
                    }
                    catch
                    {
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
                    }
                }
                FinalizeWaveChartAfterRun();
                throw;
            }

            // Reached only on a normal loop exit; returns the series and the chart to idle.
            FinalizeWaveChartAfterRun();

            // The reverse slice ends in FinishAcquisition, so it is analysed here. After a forward
            // timeout, reverseSliceStart is still -1 and this step is skipped.
            SpeedFluctuationDirectionResult reverseAnalysisResult = null;
            if (reverseSliceStart >= 0 && reverseSliceEnd >= reverseSliceStart)
            {
                SpeedFluctuationDirectionResult reverseResult;
                string reverseAnalysisError;
                if (SpeedFluctuationRunAnalysis.TryComputeDirection(speedSeries, targetSpeed, reverseSliceStart, reverseSliceEnd,
                    SpeedFluctuationRunDirection.Reverse, out reverseResult, out reverseAnalysisError))
                {
                    reverseAnalysisResult = reverseResult;
                    LogDirectionResult(reverseResult, false);
                }
                else if (!string.IsNullOrEmpty(reverseAnalysisError))
                {
                    Log(reverseAnalysisError);
                }
            }

            // Four outcomes. Both directions analysed gives the combined result, its display,
            // window lines and a saved record, or fails with the combined analysis' error. Neither
            // gives a failure. Only one leaves its per-direction lines logged and saves nothing.
            bool hasAnyDirectionResult = forwardAnalysisLogged || reverseAnalysisResult != null;
            double combinedFluctuationPct;
            string combinedAnalysisError = null;
            if (forwardAnalysisLogged && reverseAnalysisResult != null
                && SpeedFluctuationRunAnalysis.TryComputeCombined(speedSeries, forwardAnalysisResult, reverseAnalysisResult,
                    out combinedAverageRpm, out combinedFluctuationPct, out combinedAnalysisError))
            {
                string combinedAvgText = SpeedFluctuationRunAnalysis.FormatRpm(combinedAverageRpm);
                string combinedFluctText = SpeedFluctuationRunAnalysis.FormatFluctuationPct(combinedFluctuationPct);
                // The average line is applied first because it clears all reference lines; the
                // window lines are added afterwards.
                SafeUi(() =>
                {
                    SetResultValueDisplay(lblAvgSpeedValue, lblAvgSpeedUnit, combinedAvgText, true);
                    SetResultValueDisplay(lblFluctuationValue, lblFluctuationUnit, combinedFluctText, false);
                    ApplyAverageReferenceLine(combinedAverageRpm);
                });
                Log(Ican.F("ICAN.SpeedFluct.Log.ResultAvgCombinedFmt", new object[] { combinedAvgText }), TestResultEmphasis.ResultBoldRed);
                Log(Ican.F("ICAN.SpeedFluct.Log.ResultFluctCombinedFmt", new object[] { combinedFluctText }), TestResultEmphasis.ResultBoldRed);
                int forwardFirstIndex = forwardAnalysisResult?.WindowFirstIndex ?? -1;
                int forwardLastIndex = forwardAnalysisResult?.WindowLastIndex ?? -1;
                int reverseFirstIndex = reverseAnalysisResult?.WindowFirstIndex ?? -1;
                int reverseLastIndex = reverseAnalysisResult?.WindowLastIndex ?? -1;
                // With both results present, the record window usually runs from the forward
                // window start to the reverse window end: forward 600..4500 and reverse
                // 7200..11000 give 600..11000. Each end falls back to the other direction, then to
                // 0.
                int recordFirstIndex = forwardFirstIndex >= 0 ? forwardFirstIndex : reverseFirstIndex >= 0 ? reverseFirstIndex : 0;
                int recordLastIndex = reverseLastIndex >= 0 ? reverseLastIndex : forwardLastIndex >= 0 ? forwardLastIndex : 0;
                SafeUi(() => ApplyWindowReferenceLines(forwardFirstIndex, forwardLastIndex, reverseFirstIndex, reverseLastIndex));
                TryAutoSaveSessionRecord(targetSpeed, holdTimeMs, speedSeries, recordFirstIndex, recordLastIndex,
                    forwardFirstIndex, forwardLastIndex, reverseFirstIndex, reverseLastIndex,
                    combinedAverageRpm, combinedFluctuationPct, logLines);
            }
            else if (!hasAnyDirectionResult)
            {
                // The not-reached line is added only when no segment reached its target and it was
                // not already logged at the end of acquisition. A pending timeout message takes
                // precedence over the lack-of-data failure.
                if (!forwardReachOk && !reverseReachOk && !reachFailureWasForward)
                    LogTargetNotReachedEnd(targetSpeed, Log);
                if (!string.IsNullOrEmpty(pendingReachFailureMessage))
                    throw new InvalidOperationException(pendingReachFailureMessage);
                Fail(Ican.T("ICAN.SpeedFluct.Err.NoSpeedData"));
            }
            else if (forwardAnalysisLogged && reverseAnalysisResult != null)
            {
                Fail(string.IsNullOrEmpty(combinedAnalysisError) ? Ican.T("ICAN.SpeedFluct.Err.NoSpeedData") : combinedAnalysisError);
            }

            Log(Ican.T("ICAN.SpeedFluct.Log.Done"));
            // Thrown after the Done line, so a timed-out segment still ends the run as an error in
            // the start click.
            if (!string.IsNullOrEmpty(pendingReachFailureMessage))
                throw new InvalidOperationException(pendingReachFailureMessage);
        }

        /// <summary>
        /// Sends enable-off at most once per run, tracked through the caller's flags and time
        /// stamp.
        /// </summary>
        private void SafeStopSpeed(HostComputer host, int driveIndex, ref bool speedCommandedOn, ref bool speedCommandedOff,
            int[] numericsOff, ref DateTime? utcSpeedEnableOff)
        {
            if (speedCommandedOn && !speedCommandedOff)
            {
                host.SpeedControl(driveIndex, 0, numericsOff);
                speedCommandedOff = true;
                utcSpeedEnableOff = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// A null payload counts as no alarm; otherwise any non-zero 16-bit little-endian alarm
        /// code does.
        /// </summary>
        private static bool StatusPayloadHasAlarm(byte[] status)
        {
            return status != null && StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(status) != 0;
        }

        /// <summary>
        /// Waits for whatever remains of WavePostStopAcquireMs since enable-off. If enable-off was
        /// 400 ms ago it waits 1100 ms; if it was 1500 ms or more ago, or never sent, it returns at
        /// once. Cancellation only ends the wait early, so the caller still sends the stop.
        /// </summary>
        private static async Task WaitRemainingMsAfterEnableOffBeforeWaveStopAsync(DateTime? utcWhenEnableOff, CancellationToken ct)
        {
            if (!utcWhenEnableOff.HasValue)
                return;
            double elapsed = (DateTime.UtcNow - utcWhenEnableOff.Value).TotalMilliseconds;
            int remain = WavePostStopAcquireMs - (int)Math.Ceiling(elapsed);
            if (remain <= 0)
                return;
            try
            {
                await Task.Delay(remain, ct);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it. A disposed form or closing handle
        /// makes the call do nothing instead of failing the worker.
        /// </summary>
        private void SafeUi(Action action)
        {
            if (IsDisposed || action == null)
                return;
            try
            {
                if (InvokeRequired)
                    Invoke(action);
                else
                    action();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Off the UI thread, queues the action without waiting; on it, runs the action at once.
        /// Handles disposal the same way as SafeUi.
        /// </summary>
        private void SafeUiBegin(Action action)
        {
            if (IsDisposed || action == null)
                return;
            try
            {
                if (InvokeRequired)
                    BeginInvoke(action);
                else
                    action();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Applies the fixed look: lines with markers, hidden grid lines and crosshair, and a
        /// checkbox legend. Called from EnsureWaveChartShell and PrepareWaveChartForRun.
        /// </summary>
        private void ApplyWaveChartShellAppearance(_ChartXy chartXy)
        {
            if (chartXy == null)
                return;
            chartXy.VerticalMode = default(VerticalMode);
            chartXy.ChartLineDisplayMode = ChartLineDisplayMode.DisplayLine | ChartLineDisplayMode.DisplayMarkers;
            chartXy.ChartVisualStyle.Background = new Background(Color.White);
            chartXy.ChartVisualStyle.BorderColor = new BorderColor(Color.Black);
            chartXy.ChartVisualStyle.BorderThickness = new Thickness(1);
            chartXy.ContainerVisualStyles.Default.BorderColor = new BorderColor(Color.DimGray);
            chartXy.ContainerVisualStyles.Default.BorderThickness = new Thickness(1);
            chartXy.ContainerVisualStyles.Default.DropShadow.Enabled = Tbool.True;
            chartXy.ContainerVisualStyles.Default.Padding = new ChartPadding(6);
            chartXy.AxisX.AxisMargins = 0;
            chartXy.AxisX.MajorTickmarks.LabelVisualStyle.AllowWrap = Tbool.True;
            chartXy.AxisX.MinGridInterval = 100;
            chartXy.AxisX.MajorGridLines.Visible = false;
            chartXy.AxisX.MinorGridLines.Visible = false;
            chartXy.AxisY.AxisAlignment = AxisAlignment.Near;
            chartXy.AxisY.AxisMargins = 30;
            chartXy.AxisY.MajorGridLines.Visible = false;
            chartXy.AxisY.MajorTickmarks.Visible = false;
            chartXy.AxisY.MinorGridLines.Visible = false;
            chartXy.AxisY.MinorTickmarks.Visible = false;
            chartXy.ShowGridLine = false;
            chartXy.ChartCrosshair.CrosshairLabelMode = CrosshairLabelMode.EachSeries;
            chartXy.ChartCrosshair.CrosshairVisualStyle.Background = new Background(Color.White);
            chartXy.ChartCrosshair.ShowCrosshairLabelMarkers = false;
            chartXy.ChartCrosshair.ShowGroupHeaders = false;
            chartXy.ChartCrosshair.Visible = false;
            chartXy.ChartSeriesVisualStyle.MarkerHighlightVisualStyle.Background = new Background(Color.Yellow);
            chartXy.ChartSeriesVisualStyle.MarkerHighlightVisualStyle.Size = new Size(15, 15);
            chartXy.ChartSeriesVisualStyle.MarkerHighlightVisualStyle.Type = PointMarkerType.Rectangle;
            chartXy.Legend.ChartLegendVisualStyles.Default.Background = new Background(Color.FromArgb(200, 255, 255, 255));
            chartXy.Legend.ChartLegendVisualStyles.Default.BorderColor = new BorderColor(Color.Black);
            chartXy.Legend.ChartLegendVisualStyles.Default.BorderThickness = new Thickness(1);
            chartXy.Legend.ChartLegendVisualStyles.Default.Margin = new ChartPadding(8);
            chartXy.Legend.ChartLegendVisualStyles.Default.Padding = new ChartPadding(4);
            chartXy.Legend.ShowCheckBoxes = true;
            chartXy.AllowEnlarge = true;
            chartXy.AllowVernier = true;
        }

        /// <summary>
        /// Reuses the first existing container if there is one; if that container is not a
        /// _ChartXy, _waveChartXy becomes null and callers return early. Otherwise it creates a
        /// container with pan and measure off, adds it, sets control-level options, and applies
        /// styles and titles. Only the first call creates anything.
        /// </summary>
        private void EnsureWaveChartShell()
        {
            if (chartWaveform.ChartPanel.ChartContainers.Count > 0)
            {
                _waveChartXy = chartWaveform.ChartPanel.ChartContainers[0] as _ChartXy;
                if (_waveChartXy != null)
                    ApplyWaveChartShellAppearance(_waveChartXy);
                return;
            }

            chartWaveform.LicenseKey = "YOUR-DOTNETBAR-CHARTS-LICENSE-KEY";
            _ChartXy chartXy = new _ChartXy
            {
                Name = "ChartXySpeedFluct",
                AllowPan = false,
                AllowMeasure = false
            };
            ApplyWaveChartShellAppearance(chartXy);
            chartWaveform.ChartPanel.ChartContainers.Add(chartXy);
            chartWaveform.ChartPanel.Legend.Visible = false;
            chartWaveform.EnableEnlarge = true;
            chartWaveform.EnablePan = false;
            chartWaveform.EnableVernier = false;
            chartWaveform.EnableMeasure = false;
            ApplyWaveChartStyles(chartXy);
            _waveChartXy = chartXy;
        }

        /// <summary>
        /// Clears reference lines on the x axis, the main y axis and every y axis of the container,
        /// so no average or window line from a previous run or record remains.
        /// </summary>
        private void ClearWaveReferenceLines()
        {
            _ChartXy xy = _waveChartXy;
            if (xy == null)
                return;
            CustomCollectionHelper.ClearEx<ReferenceLine>(xy.AxisX.ReferenceLines);
            CustomCollectionHelper.ClearEx<ReferenceLine>(xy.AxisY.ReferenceLines);
            foreach (ChartAxisY axis in BaseChartControlHelper.GetAllAxesY(xy))
            {
                if (axis == null)
                    continue;
                CustomCollectionHelper.ClearEx<ReferenceLine>(axis.ReferenceLines);
            }
        }

        /// <summary>
        /// Finds the y axis belonging to the current speed series. Returns null when there is none,
        /// so callers fall back to the main y axis.
        /// </summary>
        private ChartAxisY TryGetSpeedSeriesAxisY(_ChartXy xy)
        {
            if (xy == null || _waveMonSpeed == null)
                return null;
            foreach (WaveFormChartSeries series in xy.ChartSeries.OfType<WaveFormChartSeries>())
            {
                if (series != null && series.MonitorItem == _waveMonSpeed)
                    return series.AxisY as ChartAxisY;
            }
            return null;
        }

        /// <summary>
        /// The average line's text uses this colour; DimGray when the series is missing.
        /// </summary>
        private static Color GetSpeedSeriesLineColor(_ChartXy xy, CanWaveMonitorItem monitorItem)
        {
            if (xy == null || monitorItem == null)
                return Color.DimGray;
            foreach (WaveFormChartSeries series in xy.ChartSeries.OfType<WaveFormChartSeries>())
            {
                if (series != null && series.MonitorItem == monitorItem)
                    return series.EffectiveChartSeriesStyle.LineStyle.LineColor;
            }
            return Color.DimGray;
        }

        /// <summary>
        /// Renames the monitor item, copies each series' monitor name onto the series and its
        /// y-axis title, and sets the x titles, including those of ancillary axes.
        /// </summary>
        private void SyncWaveChartLocalizedLabels()
        {
            EnsureWaveChartShell();
            _ChartXy xy = _waveChartXy;
            if (xy == null)
                return;
            string speedName = Ican.T("ICAN.DriveTest.Wave.SpeedFeedback");
            _waveMonSpeed?.SetDisplayName(speedName);
            foreach (WaveFormChartSeries series in xy.ChartSeries.OfType<WaveFormChartSeries>())
            {
                if (series?.MonitorItem == null)
                    continue;
                string name = series.MonitorItem.Name;
                series.Name = name;
                if (series.AxisY != null)
                {
                    series.AxisY.Title.Text = name;
                    series.AxisY.Name = name;
                }
            }
            string axisXName = Ican.T("ICAN.Wave.AxisX");
            xy.HorizontalAxisName = axisXName;
            xy.AxisX.Title.Text = axisXName;
            foreach (ChartAxisX axis in xy.AncillaryAxesX)
            {
                if (axis?.Title != null)
                    axis.Title.Text = axisXName;
            }
            xy.AxisY.Title.Text = Ican.T("ICAN.Wave.AxisY");
            chartWaveform.Refresh();
        }

        /// <summary>
        /// Sets titles, legend placement and padding, hides grid lines on every y axis, then
        /// reapplies the localized labels.
        /// </summary>
        private void ApplyWaveChartStyles(_ChartXy xy)
        {
            if (xy == null)
                return;
            string axisXName = Ican.T("ICAN.Wave.AxisX");
            xy.HorizontalAxisName = axisXName;
            xy.AxisX.Title.Text = axisXName;
            xy.AxisX.Title.ChartTitleVisualStyle.Alignment = Alignment.MiddleCenter;
            xy.AxisX.Title.ChartTitleVisualStyle.Padding = new ChartPadding { Left = 5, Top = 5, Right = 5, Bottom = 5 };
            xy.AxisY.Title.Text = Ican.T("ICAN.Wave.AxisY");
            xy.AxisY.Title.ChartTitleVisualStyle.Alignment = Alignment.MiddleCenter;
            xy.AxisY.Title.ChartTitleVisualStyle.Padding = new ChartPadding { Left = 0, Top = 5, Right = 5, Bottom = 5 };
            xy.Legend.Visible = true;
            xy.Legend.Placement = Placement.Inside;
            xy.Legend.Alignment = Alignment.BottomRight;
            xy.Legend.AlignVerticalItems = true;
            xy.Legend.Direction = Direction.TopToBottom;
            xy.Legend.MaxHorizontalPct = 75d;
            xy.AxisX.AxisMargins = 0;
            xy.AxisY.AxisMargins = 30;
            ChartPadding containerPadding = new ChartPadding { Left = 0, Top = 6, Right = 6, Bottom = 6 };
            xy.ChartVisualStyle.Padding = containerPadding;
            xy.ContainerVisualStyles.Default.Padding = containerPadding;
            xy.ShowGridLine = false;
            xy.AxisX.MajorGridLines.Visible = false;
            xy.AxisX.MinorGridLines.Visible = false;
            foreach (ChartAxisY axis in BaseChartControlHelper.GetAllAxesY(xy))
            {
                if (axis == null)
                    continue;
                axis.MajorGridLines.Visible = false;
                axis.MinorGridLines.Visible = false;
            }
            SyncWaveChartLocalizedLabels();
        }

        /// <summary>
        /// Removes series and lines and drops the monitor item, leaving an empty idle chart until
        /// PrepareWaveChartForRun rebuilds it.
        /// </summary>
        private void ClearWaveChartAtTestStart()
        {
            EnsureWaveChartShell();
            _ChartXy xy = _waveChartXy;
            if (xy == null)
                return;
            ClearWaveReferenceLines();
            xy.ClearSeries();
            _waveMonSpeed = null;
            SetWaveChartIdle(chartWaveform);
            xy.RefreshAxesX(null, null);
            xy.RefreshAxesY(null, null);
            chartWaveform.Refresh();
        }

        /// <summary>
        /// Creates a fresh monitor item and series for each run, passing WaveIntervalMs as the
        /// sample spacing. It then marks the chart as collecting and disables enlarging until
        /// SetWaveChartIdle.
        /// </summary>
        private void PrepareWaveChartForRun()
        {
            EnsureWaveChartShell();
            _ChartXy xy = _waveChartXy;
            if (xy == null)
                return;
            ClearWaveReferenceLines();
            ApplyWaveChartShellAppearance(xy);
            xy.ClearSeries();
            _waveMonSpeed = new CanWaveMonitorItem(Ican.T("ICAN.DriveTest.Wave.SpeedFeedback"));
            WaveFormChartSeries series = xy.AddChartSeries(_waveMonSpeed);
            series.SetProperty(true, WaveIntervalMs, null, null, null, 50000, 100000, null, true);
            ApplyWaveChartStyles(xy);
            xy.RefreshAxesX(null, null);
            xy.RefreshAxesY(null, null);
            chartWaveform.IsCollecting = true;
            chartWaveform.EnableEnlarge = false;
            chartWaveform.Refresh();
        }

        /// <summary>
        /// Draws the average as a horizontal dashed line on the speed series' axis. It clears all
        /// existing reference lines first, so window lines must be added after it. NaN or infinite
        /// averages are ignored.
        /// </summary>
        private void ApplyAverageReferenceLine(double averageRpm)
        {
            _ChartXy xy = _waveChartXy;
            if (xy == null || double.IsNaN(averageRpm) || double.IsInfinity(averageRpm))
                return;
            ClearWaveReferenceLines();
            ChartAxisY axisY = TryGetSpeedSeriesAxisY(xy) ?? xy.AxisY;
            Color lineColor = GetSpeedSeriesLineColor(xy, _waveMonSpeed);
            ReferenceLine line = new ReferenceLine
            {
                Name = Ican.T("ICAN.DriveTest.Wave.SpeedFeedback"),
                AxisValue = averageRpm,
                ShowInLegend = false
            };
            line.ReferenceLineVisualStyle.LineWidth = 1;
            line.ReferenceLineVisualStyle.LinePattern = LinePattern.DashDotDot;
            line.ReferenceLineVisualStyle.TextColor = lineColor;
            line.ReferenceLineVisualStyle.TextAlignment = Alignment.MiddleCenter;
            line.ReferenceLineVisualStyle.TextPadding = new ChartPadding(6);
            line.Text = Ican.F("ICAN.DriveTest.Wave.RefSpeedAvgFmt", new object[] { averageRpm });
            axisY.ReferenceLines.Add(line);
            xy.RefreshAxesY(null, null);
            chartWaveform.Refresh();
        }

        /// <summary>
        /// The single-window form draws only the forward-named pair.
        /// </summary>
        private void ApplyWindowReferenceLines(int windowFirstIndex, int windowLastIndex)
        {
            ApplyWindowReferenceLines(windowFirstIndex, windowLastIndex, -1, -1);
        }

        /// <summary>
        /// Adds start and end lines for each valid window (first &gt;= 0 and last &gt;= first).
        /// Existing lines are not cleared here.
        /// </summary>
        private void ApplyWindowReferenceLines(int forwardFirstIndex, int forwardLastIndex, int reverseFirstIndex, int reverseLastIndex)
        {
            _ChartXy xy = _waveChartXy;
            if (xy == null)
                return;
            if (forwardFirstIndex >= 0 && forwardLastIndex >= forwardFirstIndex)
            {
                AddWindowVerticalLine(xy, forwardFirstIndex, "ForwardValidStart");
                AddWindowVerticalLine(xy, forwardLastIndex, "ForwardValidEnd");
            }
            if (reverseFirstIndex >= 0 && reverseLastIndex >= reverseFirstIndex)
            {
                AddWindowVerticalLine(xy, reverseFirstIndex, "ReverseValidStart");
                AddWindowVerticalLine(xy, reverseLastIndex, "ReverseValidEnd");
            }
            xy.RefreshAxesX(null, null);
            chartWaveform.Refresh();
        }

        /// <summary>
        /// Places the line at sampleIndex × WaveIntervalMs on the x axis, so index 500 sits at
        /// 1000.
        /// </summary>
        private void AddWindowVerticalLine(_ChartXy xy, int sampleIndex, string name)
        {
            if (xy == null || sampleIndex < 0)
                return;
            ReferenceLine line = new ReferenceLine
            {
                Name = name,
                AxisValue = sampleIndex * WaveIntervalMs,
                ShowInLegend = false
            };
            line.ReferenceLineVisualStyle.LineWidth = 1;
            line.ReferenceLineVisualStyle.LinePattern = LinePattern.DashDotDot;
            line.ReferenceLineVisualStyle.TextColor = Color.Red;
            xy.AxisX.ReferenceLines.Add(line);
        }

        /// <summary>
        /// Switches the series out of the collecting setting given at run start, refreshes both
        /// axes, then sets the chart idle.
        /// </summary>
        private void FinalizeWaveChartAfterRun()
        {
            SafeUi(() =>
            {
                _ChartXy xy = _waveChartXy;
                CanWaveMonitorItem mon = _waveMonSpeed;
                if (xy != null && mon != null)
                {
                    WaveFormChartSeries series = xy._ChartSeries.FirstOrDefault(s => s.MonitorItem == mon);
                    if (series != null)
                    {
                        series.SetProperty(false, null, null, null, null, null, null, null, true);
                        xy.RefreshAxesX(null, null);
                        xy.RefreshAxesY(null, null);
                    }
                }
                SetWaveChartIdle(chartWaveform);
                chartWaveform.Refresh();
            });
        }

        /// <summary>
        /// Reverses the collecting state set by PrepareWaveChartForRun, so enlarging is allowed
        /// again.
        /// </summary>
        private static void SetWaveChartIdle(BaseChartControl chart)
        {
            if (chart == null)
                return;
            chart.IsCollecting = false;
            chart.EnableEnlarge = true;
        }

        /// <summary>
        /// Disposes only the designer components; the test token source is disposed by the start
        /// click.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a left panel with the buttons, input and result fields and the log
        /// list, and a right panel with the waveform chart. Target speed allows 0..65535,
        /// accel/decel 1..65535, and hold time 1..300000 ms in 100 ms steps.
        /// </summary>
        private void InitializeComponent()
        {
            splitMain = new SplitContainer();
            tableLayoutLeft = new TableLayoutPanel();
            flowButtons = new FlowLayoutPanel();
            btnStartTest = new ButtonX();
            btnCancelTest = new ButtonX();
            btnExportResults = new ButtonX();
            tableFields = new TableLayoutPanel();
            lblTargetSpeed = new LabelX();
            numTargetSpeed = new NumericUpDown();
            lblAccelDecel = new LabelX();
            numAccelDecel = new NumericUpDown();
            lblHoldTimeMs = new LabelX();
            numHoldTimeMs = new NumericUpDown();
            lblAvgSpeed = new LabelX();
            tableAvgSpeedDisplay = new TableLayoutPanel();
            lblAvgSpeedValue = new System.Windows.Forms.Label();
            lblAvgSpeedUnit = new LabelX();
            lblFluctuationRate = new LabelX();
            tableFluctuationDisplay = new TableLayoutPanel();
            lblFluctuationValue = new System.Windows.Forms.Label();
            lblFluctuationUnit = new LabelX();
            listTestResults = new ListBox();
            groupWave = new GroupBox();
            chartWaveform = new BaseChartControl();
            ((System.ComponentModel.ISupportInitialize)splitMain).BeginInit();
            splitMain.Panel1.SuspendLayout();
            splitMain.Panel2.SuspendLayout();
            splitMain.SuspendLayout();
            tableLayoutLeft.SuspendLayout();
            flowButtons.SuspendLayout();
            tableFields.SuspendLayout();
            tableAvgSpeedDisplay.SuspendLayout();
            tableFluctuationDisplay.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numTargetSpeed).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numAccelDecel).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numHoldTimeMs).BeginInit();
            groupWave.SuspendLayout();
            SuspendLayout();
            // 
            // splitMain
            // 
            splitMain.BackColor = SystemColors.ControlDark;
            splitMain.Dock = DockStyle.Fill;
            splitMain.FixedPanel = FixedPanel.Panel1;
            splitMain.Location = new Point(3, 3);
            splitMain.Name = "splitMain";
            splitMain.Panel1.BackColor = Color.FromArgb(194, 217, 247);
            splitMain.Panel1.Controls.Add(tableLayoutLeft);
            splitMain.Panel1.Padding = new Padding(3);
            splitMain.Panel2.BackColor = Color.FromArgb(194, 217, 247);
            splitMain.Panel2.Controls.Add(groupWave);
            splitMain.Panel2.Padding = new Padding(3);
            splitMain.Size = new Size(634, 394);
            splitMain.SplitterDistance = 220;
            splitMain.TabIndex = 0;
            // 
            // tableLayoutLeft
            // 
            tableLayoutLeft.BackColor = Color.FromArgb(194, 217, 247);
            tableLayoutLeft.ColumnCount = 1;
            tableLayoutLeft.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutLeft.Controls.Add(flowButtons, 0, 0);
            tableLayoutLeft.Controls.Add(tableFields, 0, 1);
            tableLayoutLeft.Controls.Add(listTestResults, 0, 2);
            tableLayoutLeft.Dock = DockStyle.Fill;
            tableLayoutLeft.Location = new Point(3, 3);
            tableLayoutLeft.Name = "tableLayoutLeft";
            tableLayoutLeft.Padding = new Padding(3);
            tableLayoutLeft.RowCount = 3;
            tableLayoutLeft.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutLeft.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutLeft.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutLeft.Size = new Size(214, 388);
            tableLayoutLeft.TabIndex = 0;
            // 
            // flowButtons
            // 
            flowButtons.AutoSize = true;
            flowButtons.Controls.Add(btnStartTest);
            flowButtons.Controls.Add(btnCancelTest);
            flowButtons.Controls.Add(btnExportResults);
            flowButtons.Dock = DockStyle.Fill;
            flowButtons.Location = new Point(6, 6);
            flowButtons.Name = "flowButtons";
            flowButtons.Padding = new Padding(3);
            flowButtons.Size = new Size(202, 42);
            flowButtons.TabIndex = 0;
            // 
            // btnStartTest
            // 
            btnStartTest.AccessibleRole = AccessibleRole.PushButton;
            btnStartTest.ColorTable = eButtonColor.OrangeWithBackground;
            btnStartTest.Location = new Point(6, 6);
            btnStartTest.Margin = new Padding(3, 3, 3, 3);
            btnStartTest.Name = "btnStartTest";
            btnStartTest.Size = new Size(75, 30);
            btnStartTest.Style = eDotNetBarStyle.StyleManagerControlled;
            btnStartTest.TabIndex = 0;
            btnStartTest.Text = "开始测试";
            btnStartTest.Click += btnStartTest_Click;
            // 
            // btnCancelTest
            // 
            btnCancelTest.AccessibleRole = AccessibleRole.PushButton;
            btnCancelTest.ColorTable = eButtonColor.OrangeWithBackground;
            btnCancelTest.Enabled = false;
            btnCancelTest.Location = new Point(87, 6);
            btnCancelTest.Margin = new Padding(3, 3, 3, 3);
            btnCancelTest.Name = "btnCancelTest";
            btnCancelTest.Size = new Size(75, 30);
            btnCancelTest.Style = eDotNetBarStyle.StyleManagerControlled;
            btnCancelTest.TabIndex = 2;
            btnCancelTest.Text = "取消测试";
            btnCancelTest.Click += btnCancelTest_Click;
            // 
            // btnExportResults
            // 
            btnExportResults.AccessibleRole = AccessibleRole.PushButton;
            btnExportResults.ColorTable = eButtonColor.OrangeWithBackground;
            btnExportResults.Location = new Point(168, 6);
            btnExportResults.Margin = new Padding(3, 3, 3, 3);
            btnExportResults.Name = "btnExportResults";
            btnExportResults.Size = new Size(75, 30);
            btnExportResults.Style = eDotNetBarStyle.StyleManagerControlled;
            btnExportResults.TabIndex = 1;
            btnExportResults.Text = "测试记录";
            btnExportResults.Click += btnExportResults_Click;
            // 
            // tableFields
            // 
            tableFields.AutoSize = true;
            tableFields.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableFields.ColumnCount = 2;
            tableFields.ColumnStyles.Add(new ColumnStyle());
            tableFields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableFields.Controls.Add(lblTargetSpeed, 0, 0);
            tableFields.Controls.Add(numTargetSpeed, 1, 0);
            tableFields.Controls.Add(lblAccelDecel, 0, 1);
            tableFields.Controls.Add(numAccelDecel, 1, 1);
            tableFields.Controls.Add(lblHoldTimeMs, 0, 2);
            tableFields.Controls.Add(numHoldTimeMs, 1, 2);
            tableFields.Controls.Add(lblAvgSpeed, 0, 3);
            tableFields.Controls.Add(tableAvgSpeedDisplay, 1, 3);
            tableFields.Controls.Add(lblFluctuationRate, 0, 4);
            tableFields.Controls.Add(tableFluctuationDisplay, 1, 4);
            tableFields.Dock = DockStyle.Top;
            tableFields.Location = new Point(6, 54);
            tableFields.Margin = new Padding(3, 3, 3, 3);
            tableFields.Name = "tableFields";
            tableFields.RowCount = 5;
            tableFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableFields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableFields.Size = new Size(202, 81);
            tableFields.TabIndex = 1;
            // 
            // lblTargetSpeed
            // 
            lblTargetSpeed.Anchor = AnchorStyles.Left;
            lblTargetSpeed.AutoSize = true;
            lblTargetSpeed.BackColor = Color.Transparent;
            lblTargetSpeed.Location = new Point(3, 4);
            lblTargetSpeed.Margin = new Padding(3, 3, 3, 3);
            lblTargetSpeed.Name = "lblTargetSpeed";
            lblTargetSpeed.Size = new Size(68, 18);
            lblTargetSpeed.TabIndex = 0;
            lblTargetSpeed.Text = "目标速度：";
            // 
            // numTargetSpeed
            // 
            numTargetSpeed.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            numTargetSpeed.Location = new Point(77, 3);
            numTargetSpeed.Margin = new Padding(3, 3, 3, 3);
            numTargetSpeed.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            numTargetSpeed.Name = "numTargetSpeed";
            numTargetSpeed.Size = new Size(96, 21);
            numTargetSpeed.TabIndex = 1;
            numTargetSpeed.Value = new decimal(new int[] { 1000, 0, 0, 0 });
            // 
            // lblAccelDecel
            // 
            lblAccelDecel.Anchor = AnchorStyles.Left;
            lblAccelDecel.AutoSize = true;
            lblAccelDecel.BackColor = Color.Transparent;
            lblAccelDecel.Margin = new Padding(3, 3, 3, 3);
            lblAccelDecel.Name = "lblAccelDecel";
            lblAccelDecel.Size = new Size(68, 18);
            lblAccelDecel.TabIndex = 10;
            lblAccelDecel.Text = "目标加减速：";
            // 
            // numAccelDecel
            // 
            numAccelDecel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            numAccelDecel.Margin = new Padding(3, 3, 3, 3);
            numAccelDecel.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            numAccelDecel.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numAccelDecel.Name = "numAccelDecel";
            numAccelDecel.Size = new Size(96, 21);
            numAccelDecel.TabIndex = 2;
            numAccelDecel.Value = new decimal(new int[] { 50, 0, 0, 0 });
            // 
            // lblHoldTimeMs
            // 
            lblHoldTimeMs.Anchor = AnchorStyles.Left;
            lblHoldTimeMs.AutoSize = true;
            lblHoldTimeMs.BackColor = Color.Transparent;
            lblHoldTimeMs.Location = new Point(3, 31);
            lblHoldTimeMs.Margin = new Padding(3, 3, 3, 3);
            lblHoldTimeMs.Name = "lblHoldTimeMs";
            lblHoldTimeMs.Size = new Size(92, 18);
            lblHoldTimeMs.TabIndex = 8;
            lblHoldTimeMs.Text = "运转时间(ms)：";
            // 
            // numHoldTimeMs
            // 
            numHoldTimeMs.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            numHoldTimeMs.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            numHoldTimeMs.Location = new Point(101, 30);
            numHoldTimeMs.Margin = new Padding(3, 3, 3, 3);
            numHoldTimeMs.Maximum = new decimal(new int[] { 300000, 0, 0, 0 });
            numHoldTimeMs.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            numHoldTimeMs.Name = "numHoldTimeMs";
            numHoldTimeMs.Size = new Size(72, 21);
            numHoldTimeMs.TabIndex = 9;
            numHoldTimeMs.Value = new decimal(new int[] { 8000, 0, 0, 0 });
            // 
            // lblAvgSpeed
            // 
            lblAvgSpeed.Anchor = AnchorStyles.Left;
            lblAvgSpeed.AutoSize = true;
            lblAvgSpeed.BackColor = Color.Transparent;
            lblAvgSpeed.Location = new Point(3, 31);
            lblAvgSpeed.Margin = new Padding(3, 3, 3, 3);
            lblAvgSpeed.Name = "lblAvgSpeed";
            lblAvgSpeed.Size = new Size(68, 18);
            lblAvgSpeed.TabIndex = 2;
            lblAvgSpeed.Text = "平均转速：";
            // 
            // tableAvgSpeedDisplay
            // 
            tableAvgSpeedDisplay.Anchor = AnchorStyles.Left;
            tableAvgSpeedDisplay.AutoSize = true;
            tableAvgSpeedDisplay.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableAvgSpeedDisplay.ColumnCount = 2;
            tableAvgSpeedDisplay.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableAvgSpeedDisplay.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableAvgSpeedDisplay.Controls.Add(lblAvgSpeedValue, 0, 0);
            tableAvgSpeedDisplay.Controls.Add(lblAvgSpeedUnit, 1, 0);
            tableAvgSpeedDisplay.Location = new Point(77, 30);
            tableAvgSpeedDisplay.Margin = new Padding(3, 3, 3, 3);
            tableAvgSpeedDisplay.Name = "tableAvgSpeedDisplay";
            tableAvgSpeedDisplay.Padding = new Padding(0);
            tableAvgSpeedDisplay.RowCount = 1;
            tableAvgSpeedDisplay.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableAvgSpeedDisplay.Size = new Size(45, 24);
            tableAvgSpeedDisplay.TabIndex = 3;
            // 
            // lblAvgSpeedValue
            // 
            lblAvgSpeedValue.AutoSize = true;
            lblAvgSpeedValue.ForeColor = Color.Red;
            lblAvgSpeedValue.Location = new Point(3, 3);
            lblAvgSpeedValue.Margin = new Padding(3, 3, 3, 3);
            lblAvgSpeedValue.Name = "lblAvgSpeedValue";
            lblAvgSpeedValue.Size = new Size(11, 12);
            lblAvgSpeedValue.TabIndex = 0;
            lblAvgSpeedValue.Text = "_";
            // 
            // lblAvgSpeedUnit
            // 
            lblAvgSpeedUnit.AutoSize = true;
            lblAvgSpeedUnit.BackColor = Color.Transparent;
            lblAvgSpeedUnit.Location = new Point(20, 0);
            lblAvgSpeedUnit.Margin = new Padding(3, 3, 3, 3);
            lblAvgSpeedUnit.Name = "lblAvgSpeedUnit";
            lblAvgSpeedUnit.Padding = new Padding(3);
            lblAvgSpeedUnit.Size = new Size(22, 24);
            lblAvgSpeedUnit.TabIndex = 1;
            lblAvgSpeedUnit.Text = " RPM";
            // 
            // lblFluctuationRate
            // 
            lblFluctuationRate.Anchor = AnchorStyles.Left;
            lblFluctuationRate.AutoSize = true;
            lblFluctuationRate.BackColor = Color.Transparent;
            lblFluctuationRate.Location = new Point(3, 58);
            lblFluctuationRate.Margin = new Padding(3, 3, 3, 3);
            lblFluctuationRate.Name = "lblFluctuationRate";
            lblFluctuationRate.Size = new Size(80, 18);
            lblFluctuationRate.TabIndex = 5;
            lblFluctuationRate.Text = "转速波动率：";
            // 
            // tableFluctuationDisplay
            // 
            tableFluctuationDisplay.Anchor = AnchorStyles.Left;
            tableFluctuationDisplay.AutoSize = true;
            tableFluctuationDisplay.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tableFluctuationDisplay.ColumnCount = 2;
            tableFluctuationDisplay.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableFluctuationDisplay.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableFluctuationDisplay.Controls.Add(lblFluctuationValue, 0, 0);
            tableFluctuationDisplay.Controls.Add(lblFluctuationUnit, 1, 0);
            tableFluctuationDisplay.Location = new Point(89, 57);
            tableFluctuationDisplay.Margin = new Padding(3, 3, 3, 3);
            tableFluctuationDisplay.Name = "tableFluctuationDisplay";
            tableFluctuationDisplay.Padding = new Padding(0);
            tableFluctuationDisplay.RowCount = 1;
            tableFluctuationDisplay.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableFluctuationDisplay.Size = new Size(28, 24);
            tableFluctuationDisplay.TabIndex = 6;
            // 
            // lblFluctuationValue
            // 
            lblFluctuationValue.AutoSize = true;
            lblFluctuationValue.ForeColor = Color.Red;
            lblFluctuationValue.Location = new Point(3, 3);
            lblFluctuationValue.Margin = new Padding(3, 3, 3, 3);
            lblFluctuationValue.Name = "lblFluctuationValue";
            lblFluctuationValue.Size = new Size(11, 12);
            lblFluctuationValue.TabIndex = 0;
            lblFluctuationValue.Text = "_";
            // 
            // lblFluctuationUnit
            // 
            lblFluctuationUnit.AutoSize = true;
            lblFluctuationUnit.BackColor = Color.Transparent;
            lblFluctuationUnit.Location = new Point(20, 0);
            lblFluctuationUnit.Margin = new Padding(3, 3, 3, 3);
            lblFluctuationUnit.Name = "lblFluctuationUnit";
            lblFluctuationUnit.Padding = new Padding(3);
            lblFluctuationUnit.Size = new Size(13, 24);
            lblFluctuationUnit.TabIndex = 1;
            lblFluctuationUnit.Text = " %";
            // 
            // listTestResults
            // 
            listTestResults.Dock = DockStyle.Fill;
            listTestResults.Margin = new Padding(3, 3, 3, 3);
            listTestResults.FormattingEnabled = true;
            listTestResults.HorizontalScrollbar = true;
            listTestResults.IntegralHeight = false;
            listTestResults.ItemHeight = 14;
            listTestResults.Location = new Point(6, 141);
            listTestResults.Name = "listTestResults";
            listTestResults.Size = new Size(202, 244);
            listTestResults.TabIndex = 0;
            // 
            // groupWave
            // 
            groupWave.Controls.Add(chartWaveform);
            groupWave.Dock = DockStyle.Fill;
            groupWave.Font = new Font("宋体", 9f);
            groupWave.Location = new Point(3, 3);
            groupWave.Name = "groupWave";
            groupWave.Size = new Size(401, 388);
            groupWave.TabIndex = 0;
            groupWave.TabStop = false;
            groupWave.Text = "波形图";
            // 
            // chartWaveform
            // 
            chartWaveform.ChartPanel.Legend.Visible = false;
            chartWaveform.Direction = Direction.Default;
            chartWaveform.Dock = DockStyle.Fill;
            chartWaveform.EnableEnlarge = false;
            chartWaveform.EnableMeasure = false;
            chartWaveform.EnablePan = false;
            chartWaveform.EnableVernier = false;
            chartWaveform.IsCollecting = false;
            chartWaveform.IsLockMeasureSpace = false;
            chartWaveform.Location = new Point(3, 17);
            chartWaveform.Name = "chartWaveform";
            chartWaveform.Size = new Size(395, 368);
            chartWaveform.TabIndex = 0;
            // 
            // SpeedFluctuationTestForm
            // 
            AutoScaleDimensions = new SizeF(6f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(194, 217, 247);
            ClientSize = new Size(640, 400);
            Controls.Add(splitMain);
            Font = new Font("宋体", 9f);
            MinimizeBox = false;
            Name = "SpeedFluctuationTestForm";
            Padding = new Padding(3);
            StartPosition = FormStartPosition.CenterParent;
            Text = "转速波动测试";
            splitMain.Panel1.ResumeLayout(false);
            splitMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitMain).EndInit();
            splitMain.ResumeLayout(false);
            tableLayoutLeft.ResumeLayout(false);
            tableLayoutLeft.PerformLayout();
            flowButtons.ResumeLayout(false);
            tableFields.ResumeLayout(false);
            tableFields.PerformLayout();
            tableAvgSpeedDisplay.ResumeLayout(false);
            tableAvgSpeedDisplay.PerformLayout();
            tableFluctuationDisplay.ResumeLayout(false);
            tableFluctuationDisplay.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numTargetSpeed).EndInit();
            ((System.ComponentModel.ISupportInitialize)numAccelDecel).EndInit();
            ((System.ComponentModel.ISupportInitialize)numHoldTimeMs).EndInit();
            groupWave.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// List entry carrying text and emphasis, read back by the measure and draw handlers.
        /// </summary>
        private sealed class TestResultListItem
        {
            public string Text;
            public TestResultEmphasis Emphasis;
        }

        /// <summary>
        /// Segment order of a run. A forward timeout goes from ForwardCoast straight to
        /// PostAcquire. The phase also selects the sign folding applied to each incoming sample.
        /// </summary>
        private enum SpeedFluctuationRunPhase
        {
            ForwardRun = 0,
            ForwardCoast = 1,
            ReverseRun = 2,
            ReverseCoast = 3,
            PostAcquire = 4
        }

        /// <summary>
        /// Chooses normal or bold red drawing in the log list.
        /// </summary>
        private enum TestResultEmphasis
        {
            Normal = 0,
            ResultBoldRed = 1,
            FailBoldRed = 2
        }
    }
}
