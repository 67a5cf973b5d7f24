/*
 * Serves as the base form for a board or whole-machine drive test workspace, with the virtual Mode
 * property choosing which of three variants it shows and which static browse directories it
 * remembers. Speed-run verdict text is built by DriveTestSpeedRunAnalysis on the calling thread.
 * It is then appended in one batch through SafeUi and AppendTestResult, which marshals itself onto
 * the UI thread when needed. Each result row carries an emphasis value that both the measure and
 * draw handlers read, so the width used for horizontal scrolling matches how the row is painted.
 * Aligned detail rows are indented by the width of the verdict prefix so they line up under the
 * body of the headline row.
 */
#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0649

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Bravevia.IMotion.Lib;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.CAN;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Wave;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// 主板 / 整机测试工作区基类（按 Mode 区分主板、整机、整机2）。
    /// </summary>
    public partial class DriveTestFormBase : CanOffice2007FormBase
    {
        #region =========测试时序与波形常量=========
        /// <summary>波形采样间隔（ms），用于将采样下标换算为时间。</summary>
        private static double DriveTestWaveIntervalMs => 2.0;

        private const int EncoderZeroTotalWaitSeconds = 60;
        private const int SpeedAccelDecel = 50;

        /// <summary>
        /// Durations whose names end in Ms are milliseconds, and the constant ending in Seconds is
        /// in seconds.
        /// </summary>
        private const int DriveTestWaveMotorOnDelayMs = 1000;
        private const int DriveTestWaveMotorRunMs = 4000;
        private const int DriveTestCoastMsTargetZeroEnableOn = 2500;

        private const int DriveTestWavePostStopAcquireMs = 1500;
        private const int DriveTestDelayMsAfterEnableOffBeforeWaveStop = 1500;
        private const int DriveTestWaveAcquireTotalMs = 9000;
        private const byte DriveTestWaveCycleByte = 40;
        private const int DriveTestWavePollSleepMs = 5;
        private const int DriveTestStatusPollMs = 200;
        /// <summary>
        /// Wave channel addresses kept as unsigned 32-bit values; the u suffix keeps each literal
        /// typed as uint.
        /// </summary>
        private const uint DriveTestWaveAddrSpeedRpm = 0xFF000005u;
        private const uint DriveTestWaveAddrTorquePct = 0xFF000007u;
        private const uint DriveTestWaveAddrCurrentMa = 0xFF00000Au;
        private const byte WaveControlStart = 0x01;
        private const byte WaveControlStop = 0x00;
        private const byte SoftRebootAppMode = 0x00;
        private const int PostSoftRebootSettleMs = 2500;

        #endregion =========测试时序与波形常量=========

        #region =========详设域模型/基础资源=========
        /// <summary>
        /// Stays null when only the parameterless constructor runs; the owner-taking constructor
        /// assigns it after chaining, which a readonly field allows because both run during
        /// construction.
        /// </summary>
        private readonly MainForm _owner;
        private CancellationTokenSource _testCts;
        /// <summary>
        /// Volatile, so a read on one thread sees the latest write from another thread without a
        /// lock.
        /// </summary>
        private volatile bool _testRunning;
        private string _driveTestSessionLogDir;
        #endregion =========详设域模型/基础资源=========

        #region =========详设状态要素（会话/路径/分析裁决/文件持久）=========

        /// <summary>
        /// Static, so each remembered directory is shared by every instance of this form and its
        /// subclasses for the life of the process, with one parameter-file entry and one records
        /// entry per mode.
        /// </summary>
        private static string s_lastBoardTestParamFileDir;
        private static string s_lastBoardTestRecordsDir;
        private static string s_lastWholeMachineParamFileDir;
        private static string s_lastWholeMachineRecordsDir;
        private static string s_lastWholeMachine2ParamFileDir;
        private static string s_lastWholeMachine2RecordsDir;

        private const string DriveTestResultTextFileName = "TestResult.txt";

        private const string DriveTestResultTextMarker = "#ICAN DriveTestResult v1";

        private string _pendingAnalysisFailHeadline;

        /// <summary>
        /// Volatile for the same cross-thread visibility as _testRunning.
        /// </summary>
        private volatile bool _suppressNextStepErrLog;

        private TestResultEmphasis _driveTestLogEmphasis = TestResultEmphasis.Normal;

        private BoardTestPostFactoryResetImportPlan _postFactoryResetImportPlan;
        #endregion =========详设状态要素（会话/路径/分析裁决/文件持久）=========

        #region =========详设状态要素（波形 xy 等）=========
        private _ChartXy _driveWaveChartXy;
        private CanWaveMonitorItem _driveWaveMonSpeed;
        private CanWaveMonitorItem _driveWaveMonTorque;
        private CanWaveMonitorItem _driveWaveMonCurrent;
        #endregion =========详设状态要素（数据流 Parser&Wave）=========

        #region =========详设状态要素（档位/角色/UI锚点等）=========
        /// <summary>当前工作区的测试模式；子类覆写以切换为整机 / 整机2。</summary>
        protected virtual DriveTestMode Mode => DriveTestMode.Board;

        private bool IsWholeMachine => Mode == DriveTestMode.WholeMachine;

        private bool IsWholeMachine2 => Mode == DriveTestMode.WholeMachine2;

        /// <summary>
        /// True for both WholeMachine and WholeMachine2, which makes it the negation of the Board
        /// check.
        /// </summary>
        private bool IsAnySupplierWholeMachine => Mode != DriveTestMode.Board;

        /// <summary>为真时产品编号限制为 13 位。</summary>
        protected virtual bool RestrictProductNoToDigits13 => Mode == DriveTestMode.Board;

        /// <summary>依据 Mode 切换工作区标题与参数面板文案。</summary>
        protected virtual void ApplyWorkspaceChrome()
        {
            // Board and any Mode value not listed here fall to the default branch and get the
            // board chrome.
            switch (Mode)
            {
                case DriveTestMode.WholeMachine2:
                    ApplySupplierWholeMachine2WorkspaceChrome();
                    break;
                case DriveTestMode.WholeMachine:
                    ApplySupplierWholeMachineWorkspaceChrome();
                    break;
                default:
                    ApplyBoardTestWorkspaceChrome();
                    break;
            }
        }

        /// <summary>按模式分别记忆的参数文件浏览目录。</summary>
        private string LastParamFileBrowseDirectory
        {
            get
            {
                // For example, a subclass whose Mode is WholeMachine reads and writes only
                // s_lastWholeMachineParamFileDir, leaving the board and WholeMachine2 entries
                // untouched.
                if (IsWholeMachine2)
                    return s_lastWholeMachine2ParamFileDir;
                if (IsWholeMachine)
                    return s_lastWholeMachineParamFileDir;
                return s_lastBoardTestParamFileDir;
            }
            set
            {
                if (IsWholeMachine2)
                    s_lastWholeMachine2ParamFileDir = value;
                else if (IsWholeMachine)
                    s_lastWholeMachineParamFileDir = value;
                else
                    s_lastBoardTestParamFileDir = value;
            }
        }

        /// <summary>按模式分别记忆的记录浏览目录。</summary>
        private string LastRecordsBrowseDirectory
        {
            get
            {
                // Uses the same mode-to-field mapping as LastParamFileBrowseDirectory, applied to
                // the records directories.
                if (IsWholeMachine2)
                    return s_lastWholeMachine2RecordsDir;
                if (IsWholeMachine)
                    return s_lastWholeMachineRecordsDir;
                return s_lastBoardTestRecordsDir;
            }
            set
            {
                if (IsWholeMachine2)
                    s_lastWholeMachine2RecordsDir = value;
                else if (IsWholeMachine)
                    s_lastWholeMachineRecordsDir = value;
                else
                    s_lastBoardTestRecordsDir = value;
            }
        }
        #endregion =========详设状态要素（档位/角色/UI锚点等）=========

        #region =========详设状态要素（仅限本体；字段名 _xxx）=========
        private BaseChartControl chartDriveTest;
        private SplitContainer splitMain;
        private TableLayoutPanel tableLayoutLeft;
        private SplitContainer splitWaveResults;
        private GroupBox groupWave;
        private GroupBox groupSettings;
        private TableLayoutPanel tableSettings;
        private ButtonX btnLoad;
        private CheckBoxX chkAutoStartAfterProductNo;
        private LabelX lblTargetModel;
        private TextBox txtTargetModel;
        private ButtonX btnPickTargetModel;
        private LabelX lblProductNo;
        private TextBox txtProductNo;
        private LabelX lblCurrentMax1000;
        private NumericUpDown numCurrentMax1000;
        private LabelX lblCurrentMean1000;
        private NumericUpDown numCurrentMean1000;
        private LabelX lblSpeedBandLower1000;
        private NumericUpDown numSpeedBandLower1000;
        private LabelX lblSpeedBandUpper1000;
        private NumericUpDown numSpeedBandUpper1000;
        private LabelX lblCurrentMax10000;
        private NumericUpDown numCurrentMax10000;
        private LabelX lblCurrentMean10000;
        private NumericUpDown numCurrentMean10000;
        private LabelX lblUnitCurrentMax1000;
        private LabelX lblUnitCurrentMean1000;
        private LabelX lblUnitSpeedBandLower1000;
        private LabelX lblUnitSpeedBandUpper1000;
        private LabelX lblUnitCurrentMax10000;
        private LabelX lblUnitCurrentMean10000;
        private LabelX _lblMotorNo;
        private TextBox _txtMotorNo;
        private LabelX _lblLowSpeedMaxCurrent;
        private Label _lblLowSpeedMaxCurrentValue;
        private LabelX _lblLowSpeedMaxCurrentUnit;
        private LabelX _lblConstSpeedAvgCurrent;
        private Label _lblConstSpeedAvgCurrentValue;
        private LabelX _lblConstSpeedAvgCurrentUnit;
        private LabelX lblParamFile;
        private TextBox txtParamFile;
        private ButtonX btnBrowseParamFile;
        private TableLayoutPanel tableOps;
        private ButtonX btnStop;
        private ButtonX btnStart;
        private ButtonX btnViewSpeedLog;
        private GroupBox groupSteps;
        private TableLayoutPanel tableSteps;
        private LabelX lblStep1;
        private LabelX lblStep2;
        private LabelX lblStep3;
        private LabelX lblStep4;
        private LabelX lblStep5;
        private LabelX lblStep6;
        private LabelX lblStep7;
        private GroupBox groupResults;
        private ListBox listTestResults;
        /// <summary>
        /// Whole machine 2 bidirectional run settings: speed in rpm, durations in milliseconds;
        /// 3_000 uses a digit separator and equals 3000.
        /// </summary>
        private const int WholeMachine2BidirectionalSpeedRpm = 500;
        private const int WholeMachine2BidirectionalRunMs = 3_000;
        private const int WholeMachine2BidirectionalPauseMs = 500;
        private bool _wholeMachine2ControlsReady;
        /// <summary>
        /// Nullable, so null can be told apart from a measured value of 0 mA.
        /// </summary>
        private double? _wholeMachine2LowSpeedMaxCurrentMa;
        private double? _wholeMachine2ConstSpeedAvgCurrentMa;
        /// <summary>
        /// Holds the seven step labels in display order once the constructor adds them.
        /// </summary>
        private readonly System.Collections.Generic.List<LabelX> _stepLabels = new System.Collections.Generic.List<LabelX>();
        /// <summary>
        /// These start as empty arrays rather than null, so a length check or loop that runs before
        /// a step plan is set finds nothing instead of throwing.
        /// </summary>
        private string[] _stepDefaultTexts = new string[0];
        private DriveTestStepKind[] _activeStepKinds = new DriveTestStepKind[0];
        /// <summary>
        /// Starts at -1, which is not a valid index into the step labels.
        /// </summary>
        private int _encoderZeroStepUiIndex = -1;
        /// <summary>Required by the Windows Forms designer.</summary>
        private System.ComponentModel.IContainer components = null;

        #endregion =========详设状态要素（仅限本体；字段名 _xxx）=========

        #region =========详设构建与台面（合并）=========

        public DriveTestFormBase()
        {
            // Must run first, because every control referenced below, including the step labels
            // and listTestResults, is created there.
            InitializeComponent();

            // Items are cleared only at run time; inside the designer the list keeps whatever
            // InitializeComponent put in it.
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                listTestResults.Items.Clear();
            }
            // The labels are added in the order 1 to 7, before the step plan reset and title
            // refresh that follow.
            _stepLabels.AddRange(new[] { lblStep1, lblStep2, lblStep3, lblStep4, lblStep5, lblStep6, lblStep7 });
            ResetActiveStepPlanToBoardDefault();
            ApplyRuntimeStepTitlesToUi();
            // DrawItem and MeasureItem are raised only when the list box uses an owner-draw
            // DrawMode.
            listTestResults.DrawItem += ListTestResults_DrawItem;
            listTestResults.MeasureItem += ListTestResults_MeasureItem;
            _owner = null;
            // 编号默认最长 13 位
            txtProductNo.KeyDown += TxtProductNo_KeyDown;
            txtProductNo.KeyPress += TxtProductNo_KeyPress;
            txtProductNo.TextChanged += TxtProductNo_TextChanged;
            // This 13 is only a starting value; the owner-taking constructor replaces it once the
            // Mode-dependent rule is known.
            txtProductNo.MaxLength = 13;
        }

        /// <param name="workspaceTitle">非空则设置窗口 / 嵌入工作区标题。</param>
        public DriveTestFormBase(MainForm owner, string driveModelLineFromMain, string productionNoLineFromMain, string workspaceTitle = null)
            : this()
        {
            _owner = owner;
            // Setting txtProductNo.Text raises TextChanged into the handler wired by the chained
            // constructor, and MaxLength limits only typing, so a longer value assigned here is
            // kept.
            txtTargetModel.Text = ExtractValueAfterColon(driveModelLineFromMain);
            txtProductNo.Text = ExtractValueAfterColon(productionNoLineFromMain);
            if (!string.IsNullOrEmpty(workspaceTitle))
            {
                Text = workspaceTitle;
            }

            // Mode is virtual, so a subclass override already decides which chrome is applied
            // here, even though this runs inside the base constructor.
            ApplyWorkspaceChrome();
            // RestrictProductNoToDigits13 为真时限制 13 位编号
            txtProductNo.MaxLength = RestrictProductNoToDigits13 ? 13 : 32767;
        }

        #endregion =========详设构建与台面（合并自原 .Designer.cs）=========

        #region =========测试结果列表=========

        /// <summary>结果列表当前可见的大致行数（至少 1）。</summary>
        private int ApproxVisibleResultItems()
        {
            // Math.Max(1, ...) on both values keeps the division valid when the list is collapsed
            // to zero height; for example, a 200-pixel client area with 16-pixel rows gives 12
            // rows.
            int clientHeight = Math.Max(1, listTestResults.ClientSize.Height);
            int itemHeight = Math.Max(1, listTestResults.ItemHeight);
            return Math.Max(1, clientHeight / itemHeight);
        }

        /// <summary>结果列表是否已滚动到底部（空列表视为在底部）。</summary>
        private bool ResultsListIsScrolledToBottom()
        {
            // An empty list counts as being at the bottom, so the first appended row turns
            // auto-scroll on.
            if (listTestResults.Items.Count == 0)
                return true;

            int visibleItems = ApproxVisibleResultItems();
            // The extra -1 allows one row of slack: with 50 items and 12 visible rows, any
            // TopIndex of 37 or more counts as at the bottom.
            return listTestResults.TopIndex >= listTestResults.Items.Count - visibleItems - 1;
        }

        /// <summary>速度测试通过：追加有效数据区间、速度、转矩、电流与极值行。</summary>
        private void AppendSpeedRunPassReport(double plateauAverageSpeedRpm, double speedDiff, int targetSpeed,
            IReadOnlyList<short> torquePctSamples, int plateauFirst, int plateauLast,
            IReadOnlyList<double> currentASamples, double maxThresholdA, double meanThresholdA,
            IReadOnlyList<short> speedSamples = null)
        {
            // All strings are built on the calling thread before anything touches the UI; only the
            // appends run inside SafeUi.
            string passPrefix = DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix;
            string speedLine;
            string torqueLine;
            DriveTestSpeedRunAnalysis.BuildSpeedRunPassLines(plateauAverageSpeedRpm, speedDiff, targetSpeed,
                torquePctSamples, plateauFirst, plateauLast, out speedLine, out torqueLine);
            string currentLine = DriveTestSpeedRunAnalysis.FormatCurrentPlateauPassSummary(
                currentASamples, plateauFirst, plateauLast, maxThresholdA, meanThresholdA);
            string extremesLine = DriveTestSpeedRunAnalysis.FormatPlateauExtremesLine(
                speedSamples, torquePctSamples, currentASamples, plateauFirst, plateauLast);
            string rangeLine = BuildValidDataRangeLine(passPrefix, plateauFirst, plateauLast);
            bool hasRange = !string.IsNullOrEmpty(rangeLine);
            // When a range line exists it carries the verdict prefix, so the speed line loses its
            // own prefix and is drawn as an aligned detail row beneath it; otherwise the speed
            // line keeps its prefix and becomes the headline row.
            string speedBody = hasRange ? StripVerdictPrefix(speedLine, passPrefix) : speedLine;

            // All appends run in one delegate, which keeps the rows of this report in this order.
            SafeUi(new Action(() =>
            {
                if (hasRange)
                {
                    AppendTestResult(rangeLine, TestResultEmphasis.PassBoldRed);
                    AppendTestResult(speedBody, TestResultEmphasis.PassBoldRedAligned);
                }
                else
                {
                    AppendTestResult(speedLine, TestResultEmphasis.PassBoldRed);
                }

                // The torque line is appended even when empty, whereas the current and extremes
                // lines are skipped when empty.
                AppendTestResult(torqueLine, TestResultEmphasis.PassBoldRedAligned);
                if (!string.IsNullOrEmpty(currentLine))
                    AppendTestResult(currentLine, TestResultEmphasis.PassBoldRedAligned);
                if (!string.IsNullOrEmpty(extremesLine))
                    AppendTestResult(extremesLine, TestResultEmphasis.PassBoldRedAligned);
            }));
        }

        /// <summary>生成「有效数据区间」行；区间无效时返回空串。</summary>
        private static string BuildValidDataRangeLine(string prefix, int plateauFirst, int plateauLast)
        {
            // A negative start, or an end before the start, yields an empty string, which callers
            // treat as no range; first equal to last is a valid one-sample range.
            if (plateauFirst < 0 || plateauLast < plateauFirst)
                return string.Empty;

            // Sample indices become times at 2 ms per sample; for example, indices 100 and 600
            // give 200 ms and 1200 ms.
            double startMs = plateauFirst * DriveTestWaveIntervalMs;
            double endMs = plateauLast * DriveTestWaveIntervalMs;
            return prefix + Ican.F("ICAN.DriveTest.Verdict.ValidRangeFmt", plateauFirst, plateauLast, startMs, endMs);
        }

        /// <summary>去掉行首的裁决前缀（若存在）。</summary>
        private static string StripVerdictPrefix(string line, string prefix)
        {
            if (string.IsNullOrEmpty(line) || string.IsNullOrEmpty(prefix))
                return line;

            // Ordinal comparison matches the prefix character by character regardless of culture;
            // a line without the prefix is returned unchanged.
            return line.StartsWith(prefix, StringComparison.Ordinal) ? line.Substring(prefix.Length) : line;
        }

        /// <summary>速度测试失败：追加有效数据区间、速度、转矩、电流与极值行。</summary>
        private void AppendSpeedRunFailReport(DriveTestSpeedRunAnalysis.SpeedRunVerdictFailReason failReason,
            double plateauAverageSpeedRpm, double speedDiff, int targetSpeed,
            IReadOnlyList<short> torquePctSamples, int plateauFirst, int plateauLast,
            IReadOnlyList<double> currentASamples, double maxThresholdA, double meanThresholdA,
            IReadOnlyList<short> speedSamples = null)
        {
            string failPrefix = DriveTestSpeedRunAnalysis.SpeedRunFailLinePrefix;
            string speedLine;
            string torqueLine;
            string currentLine;
            // Unlike the pass path, the fail builder takes the reason and thresholds and produces
            // the current line itself, together with the speed and torque lines.
            DriveTestSpeedRunAnalysis.BuildSpeedRunFailLines(failReason, plateauAverageSpeedRpm, speedDiff, targetSpeed,
                torquePctSamples, plateauFirst, plateauLast, currentASamples, maxThresholdA, meanThresholdA,
                out speedLine, out torqueLine, out currentLine);
            string extremesLine = DriveTestSpeedRunAnalysis.FormatPlateauExtremesLine(
                speedSamples, torquePctSamples, currentASamples, plateauFirst, plateauLast);
            string rangeLine = BuildValidDataRangeLine(failPrefix, plateauFirst, plateauLast);
            bool hasRange = !string.IsNullOrEmpty(rangeLine);
            // Strips the prefix the same way as the pass report, here using the fail prefix.
            string speedBody = hasRange ? StripVerdictPrefix(speedLine, failPrefix) : speedLine;

            SafeUi(new Action(() =>
            {
                // Every fail row, the speed body included, is skipped when empty, so a reason that
                // leaves a line blank adds no row.
                if (hasRange)
                {
                    AppendTestResult(rangeLine, TestResultEmphasis.FailBoldRed);
                    if (!string.IsNullOrEmpty(speedBody))
                        AppendTestResult(speedBody, TestResultEmphasis.FailBoldRedAligned);
                }
                else if (!string.IsNullOrEmpty(speedLine))
                {
                    AppendTestResult(speedLine, TestResultEmphasis.FailBoldRed);
                }

                if (!string.IsNullOrEmpty(torqueLine))
                    AppendTestResult(torqueLine, TestResultEmphasis.FailBoldRedAligned);
                if (!string.IsNullOrEmpty(currentLine))
                    AppendTestResult(currentLine, TestResultEmphasis.FailBoldRedAligned);
                if (!string.IsNullOrEmpty(extremesLine))
                    AppendTestResult(extremesLine, TestResultEmphasis.FailBoldRedAligned);
            }));
        }

        /// <summary>向结果列表追加一行；原本在底部时保持滚动到底部。</summary>
        private void AppendTestResult(string line, TestResultEmphasis emphasis = TestResultEmphasis.Normal)
        {
            // Returns silently once the form is disposed, so results arriving late from a
            // background test are dropped.
            if (IsDisposed)
                return;

            // Invoke blocks the calling thread until the UI thread has run this method again,
            // where the disposed check is repeated before the add.
            if (InvokeRequired)
            {
                Invoke(new Action<string, TestResultEmphasis>(AppendTestResult), line, emphasis);
                return;
            }

            // Position is sampled before the add, so a user who has scrolled up to read older rows
            // is not pulled down by new ones.
            bool keepAtBottom = ResultsListIsScrolledToBottom();
            listTestResults.Items.Add(new TestResultListItem { Text = line ?? string.Empty, Emphasis = emphasis });
            // Every append remeasures all rows, so the cost of each append grows with the number
            // of results.
            UpdateResultsListHorizontalExtent();
            if (keepAtBottom)
                listTestResults.TopIndex = Math.Max(0, listTestResults.Items.Count - 1);
        }

        /// <summary>
        /// Measuring and drawing share the same base flags so widths agree; the draw flags add
        /// VerticalCenter, which affects vertical placement only.
        /// </summary>
        private static TextFormatFlags TestResultMeasureFlags =>
            TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;

        private static TextFormatFlags TestResultDrawFlags =>
            TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;

        /// <summary>按最宽的行更新结果列表的水平滚动范围。</summary>
        private void UpdateResultsListHorizontalExtent()
        {
            if (listTestResults.Items.Count == 0)
            {
                listTestResults.HorizontalExtent = 0;
                return;
            }

            // The 8-pixel margin matches the one added in ListTestResults_MeasureItem.
            int maxWidth = 0;
            using (Graphics g = listTestResults.CreateGraphics())
            {
                for (int i = 0; i < listTestResults.Items.Count; i++)
                    maxWidth = Math.Max(maxWidth, MeasureTestResultItemWidth(g, i));
            }
            listTestResults.HorizontalExtent = maxWidth + 8;
        }

        private int MeasureTestResultItemWidth(Graphics g, int index)
        {
            // Out-of-range indices measure as 0 rather than throwing.
            if (index < 0 || index >= listTestResults.Items.Count)
                return 0;

            object item = listTestResults.Items[index];
            string text;
            TestResultEmphasis emphasis = TestResultEmphasis.Normal;
            // Rows that are not TestResultListItem objects are measured from ToString in the list
            // font.
            TestResultListItem resultItem = item as TestResultListItem;
            if (resultItem != null)
            {
                text = resultItem.Text ?? string.Empty;
                emphasis = resultItem.Emphasis;
            }
            else
            {
                text = item?.ToString() ?? string.Empty;
            }

            Font listFont = listTestResults.Font;
            TextFormatFlags flags = TestResultMeasureFlags;
            string passPrefix = DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix;
            string failPrefix = DriveTestSpeedRunAnalysis.SpeedRunFailLinePrefix;

            // Each branch mirrors how ListTestResults_DrawItem paints the same emphasis: a
            // PassBoldRed row starting with the pass prefix is the prefix in the regular font plus
            // the rest in bold, so a 40-pixel prefix and a 300-pixel bold body give 340.
            if (emphasis == TestResultEmphasis.PassBoldRed && text.StartsWith(passPrefix, StringComparison.Ordinal))
            {
                int prefixWidth = MeasureSpeedRunVerdictPrefixWidth(g, listFont, flags, passPrefix);
                using (Font boldFont = new Font(listFont, FontStyle.Bold))
                    return prefixWidth + TextRenderer.MeasureText(g, text.Substring(passPrefix.Length), boldFont, Size.Empty, flags).Width;
            }
            // Aligned rows are indented by the pass or fail prefix width and then drawn whole in
            // bold, so their width is that indent plus the full bold text.
            if (emphasis == TestResultEmphasis.PassBoldRedAligned)
            {
                int prefixWidth = MeasureSpeedRunVerdictPrefixWidth(g, listFont, flags, passPrefix);
                using (Font boldFont = new Font(listFont, FontStyle.Bold))
                    return prefixWidth + TextRenderer.MeasureText(g, text, boldFont, Size.Empty, flags).Width;
            }
            if (emphasis == TestResultEmphasis.FailBoldRedAligned)
            {
                int prefixWidth = MeasureSpeedRunVerdictPrefixWidth(g, listFont, flags, failPrefix);
                using (Font boldFont = new Font(listFont, FontStyle.Bold))
                    return prefixWidth + TextRenderer.MeasureText(g, text, boldFont, Size.Empty, flags).Width;
            }
            // A FailBoldRed headline is drawn entirely in bold, and a PassBoldRed row without the
            // pass prefix also falls through to this branch.
            if (emphasis == TestResultEmphasis.FailBoldRed || emphasis == TestResultEmphasis.PassBoldRed)
            {
                using (Font boldFont = new Font(listFont, FontStyle.Bold))
                    return TextRenderer.MeasureText(g, text, boldFont, Size.Empty, flags).Width;
            }
            // Normal and FailDetailRed rows both use the list font; FailDetailRed differs only in
            // colour.
            return TextRenderer.MeasureText(g, text, listFont, Size.Empty, flags).Width;
        }

        private void ListTestResults_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            if (e.Index < 0)
                return;

            using (Graphics g = e.Graphics)
            {
                // Width adds the same 8-pixel margin as the horizontal extent, and height is fixed
                // at the list ItemHeight, so every row has the same height.
                e.ItemWidth = MeasureTestResultItemWidth(g, e.Index) + 8;
            }
            e.ItemHeight = listTestResults.ItemHeight;
        }

        private void ListTestResults_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Guards against the -1 index raised for an empty list and against indices past the
            // current item count.
            if (e.Index < 0 || e.Index >= listTestResults.Items.Count)
                return;

            object item = listTestResults.Items[e.Index];
            string text;
            TestResultEmphasis emphasis = TestResultEmphasis.Normal;
            TestResultListItem resultItem = item as TestResultListItem;
            if (resultItem != null)
            {
                text = resultItem.Text;
                emphasis = resultItem.Emphasis;
            }
            else
            {
                text = item?.ToString() ?? string.Empty;
            }

            // Background first, then text, and the focus rectangle last so it stays on top of the
            // text.
            e.DrawBackground();

            // The five listed emphasis values are drawn in red; any other value uses the list's
            // fore colour.
            bool redText = emphasis == TestResultEmphasis.FailBoldRed
                || emphasis == TestResultEmphasis.PassBoldRed
                || emphasis == TestResultEmphasis.PassBoldRedAligned
                || emphasis == TestResultEmphasis.FailBoldRedAligned
                || emphasis == TestResultEmphasis.FailDetailRed;
            Color textColor = redText ? Color.Red : e.ForeColor;
            TextFormatFlags flags = TestResultDrawFlags;
            Font listFont = listTestResults.Font;

            // The prefix check must pass before DrawRunPassReportLine is called, because it cuts
            // the prefix off with Substring and would throw on a shorter line.
            if (emphasis == TestResultEmphasis.PassBoldRed && text.StartsWith(DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix, StringComparison.Ordinal))
            {
                DrawRunPassReportLine(e, text, listFont, flags);
            }
            else if (emphasis == TestResultEmphasis.PassBoldRedAligned)
            {
                DrawRunPassAlignedDetailLine(e, text, listFont, flags);
            }
            else if (emphasis == TestResultEmphasis.FailBoldRed && text.StartsWith(DriveTestSpeedRunAnalysis.SpeedRunFailLinePrefix, StringComparison.Ordinal))
            {
                DrawRunFailReportLine(e, text, listFont, flags);
            }
            else if (emphasis == TestResultEmphasis.FailBoldRedAligned)
            {
                DrawRunFailAlignedDetailLine(e, text, listFont, flags);
            }
            else if (emphasis == TestResultEmphasis.FailBoldRed || emphasis == TestResultEmphasis.PassBoldRed)
            {
                using (Font boldFont = new Font(listFont, FontStyle.Bold))
                    TextRenderer.DrawText(e.Graphics, text, boldFont, e.Bounds, textColor, flags | TextFormatFlags.EndEllipsis);
            }
            else
            {
                TextRenderer.DrawText(e.Graphics, text, listFont, e.Bounds, textColor, flags | TextFormatFlags.EndEllipsis);
            }

            e.DrawFocusRectangle();
        }

        /// <summary>通过行：前缀用常规字体，其余部分红色加粗。</summary>
        private void DrawRunPassReportLine(DrawItemEventArgs e, string text, Font listFont, TextFormatFlags flags)
        {
            string prefix = DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix;
            // Relies on the caller having checked that text starts with the prefix.
            string body = text.Substring(prefix.Length);
            int prefixWidth = MeasureSpeedRunVerdictPrefixWidth(e.Graphics, listFont, flags, prefix);
            // The body rectangle starts where the prefix ends; Math.Max keeps its width at 0 when
            // the prefix is wider than the row.
            Rectangle prefixBounds = new Rectangle(e.Bounds.Left, e.Bounds.Top, prefixWidth, e.Bounds.Height);
            Rectangle bodyBounds = new Rectangle(e.Bounds.Left + prefixWidth, e.Bounds.Top,
                Math.Max(0, e.Bounds.Width - prefixWidth), e.Bounds.Height);

            // The prefix uses the row's fore colour, which follows the selection state, while the
            // body is always red.
            TextRenderer.DrawText(e.Graphics, prefix, listFont, prefixBounds, e.ForeColor, flags);
            using (Font boldFont = new Font(listFont, FontStyle.Bold))
                TextRenderer.DrawText(e.Graphics, body, boldFont, bodyBounds, Color.Red, flags);
        }

        private void DrawRunPassAlignedDetailLine(DrawItemEventArgs e, string text, Font listFont, TextFormatFlags flags)
        {
            DrawRunVerdictAlignedDetailLine(e, text, listFont, flags, DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix);
        }

        /// <summary>失败行：整行红色加粗。</summary>
        private void DrawRunFailReportLine(DrawItemEventArgs e, string text, Font listFont, TextFormatFlags flags)
        {
            // The whole fail headline, prefix included, is drawn bold red with no split.
            using (Font boldFont = new Font(listFont, FontStyle.Bold))
                TextRenderer.DrawText(e.Graphics, text, boldFont, e.Bounds, Color.Red, flags);
        }

        private void DrawRunFailAlignedDetailLine(DrawItemEventArgs e, string text, Font listFont, TextFormatFlags flags)
        {
            DrawRunVerdictAlignedDetailLine(e, text, listFont, flags, DriveTestSpeedRunAnalysis.SpeedRunFailLinePrefix);
        }

        /// <summary>明细行：按裁决前缀宽度缩进，红色加粗。</summary>
        private void DrawRunVerdictAlignedDetailLine(DrawItemEventArgs e, string text, Font listFont, TextFormatFlags flags, string prefix)
        {
            // The prefix width is measured on each draw rather than cached, so it follows any
            // change to the list font.
            int prefixWidth = MeasureSpeedRunVerdictPrefixWidth(e.Graphics, listFont, flags, prefix);
            Rectangle bodyBounds = new Rectangle(e.Bounds.Left + prefixWidth, e.Bounds.Top,
                Math.Max(0, e.Bounds.Width - prefixWidth), e.Bounds.Height);
            using (Font boldFont = new Font(listFont, FontStyle.Bold))
                TextRenderer.DrawText(e.Graphics, text, boldFont, bodyBounds, Color.Red, flags);
        }

        /// <summary>
        /// Measured in the list's regular font, matching how the pass prefix is drawn, so aligned
        /// rows line up under the body of the headline row.
        /// </summary>
        private int MeasureSpeedRunVerdictPrefixWidth(Graphics g, Font listFont, TextFormatFlags flags, string prefix)
        {
            return TextRenderer.MeasureText(g, prefix, listFont, Size.Empty, flags).Width;
        }

        #endregion =========测试结果列表=========
    }
}
