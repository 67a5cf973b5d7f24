/*
 * Drives the drive-board and whole-machine test window. It picks an ordered step plan: the board
 * default sequence, or one of two supplier sequences chosen by whether the parameter-file path is
 * blank. It turns that plan into numbered, localized titles and shows or hides the settings rows
 * to match the workspace mode. Test results go into an owner-drawn list: a verdict headline keeps
 * its prefix in normal weight and draws the rest in bold red, and follow-up detail lines are
 * indented by the prefix width so they line up under it. AppendTestResult can be called from any
 * thread; it moves the work onto the UI thread, keeps auto-scroll only when the user is already at
 * the bottom, and re-measures the horizontal scroll extent after each append. The parameterless
 * constructor always runs first, and the owner constructor then layers the workspace mode on top
 * of it.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Bravevia.IMotion.Component;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Wave;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.CAN.BoardTest
{
    public partial class DriveBoardMachineTestForm : CanOffice2007FormBase
    {
        // 编码器回零第二步时的最大等待秒数。
        private const int EncoderZeroTotalWaitSeconds = 60;
        private const int SpeedAccelDecel = 50;   // 额外电机使能区间发送的速度/加减速 
        private static double DriveTestWaveIntervalMs { get { return 2d; } }
        /// <summary>
        /// Motor-on delay, run time, coast time and the post-stop acquisition add up to 1000 + 4000
        /// + 2500 + 1500 = 9000 ms, the value of DriveTestWaveAcquireTotalMs.
        /// </summary>
        private const int DriveTestWaveMotorOnDelayMs = 1000;
        private const int DriveTestWaveMotorRunMs = 4000;
        private const int DriveTestCoastMsTargetZeroEnableOn = 2500;
        /// <summary>停机 XControl=0 后、先于轮询额外留出的采集时间，已包含在 DriveTestWaveAcquireTotalMs 内。</summary>
        private const int DriveTestWavePostStopAcquireMs = 1500;
        /// <summary>XControl=0 停机后、XEnable=0 之前延时（ms），以便留出更多采集时间。</summary>
        private const int DriveTestDelayMsAfterEnableOffBeforeWaveStop = 1500;
        /// <summary>全程唯一采集窗口（毫秒），总计 9000ms。</summary>
        private const int DriveTestWaveAcquireTotalMs = 9000;
        private const byte DriveTestWaveCycleByte = 40;           // 波形映射区周期
        private const int DriveTestWavePollSleepMs = 5;
        private const int DriveTestStatusPollMs = 200;           // 状态轮询间隔
        private const uint DriveTestWaveAddrSpeedRpm = 0xFF000005;
        private const uint DriveTestWaveAddrTorquePct = 0xFF000007;
        private const uint DriveTestWaveAddrCurrentMa = 0xFF00000A;
        private const byte WaveControlStart = 1;
        private const byte WaveControlStop = 0;
        /// <summary>软重启命令 Command=0（Application Mode）。</summary>
        private const byte SoftRebootAppMode = 0;
        /// <summary>
        /// 软重启后再做其它连接前的等待时间（ms）。
        /// </summary>
        private const int PostSoftRebootSettleMs = 2500;
        /// <summary>主窗口引用。</summary>
        private readonly MainForm _owner;
        /// <summary>
        /// False selects the board-test layout and the board step sequence, and true selects the
        /// supplier whole-machine ones. The parameterless constructor sets it false, the owner
        /// constructor overwrites it, and BuildActiveTestPlanForNextRun reads it to choose the next
        /// run's sequence.
        /// </summary>
        private bool _supplierWholeMachineChrome;
        private CancellationTokenSource _testCts;
        /// <summary>
        /// Marked volatile so that a read on any thread sees the latest written value instead of a
        /// cached copy.
        /// </summary>
        private volatile bool _testRunning;
        /// <summary>单次测试会话文件夹。</summary>
        private string _driveTestSessionLogDir;
        /// <summary>"查看记录" 浏览默认目录。静态：本机所有测试窗口共享上次浏览位置。</summary>
        private static string s_lastDriveTestRecordsBrowseDirectory;
        private string _pendingAnalysisFailHeadline;
        private volatile bool _suppressNextStepErrLog;
        private TestResultEmphasis _driveTestLogEmphasis = TestResultEmphasis.Normal;
        private BoardTestPostFactoryResetImportPlan _postFactoryResetImportPlan;
        private _ChartXy _driveWaveChartXy;
        private CanWaveMonitorItem _driveWaveMonSpeed;
        private CanWaveMonitorItem _driveWaveMonTorque;
        private CanWaveMonitorItem _driveWaveMonCurrent;
        /// <summary>
        /// Designer-created controls. InitializeComponent must run before any of them is touched,
        /// which is why the owner constructor chains to the parameterless one.
        /// </summary>
        private SplitContainer splitMain;
        private TableLayoutPanel tableLayoutLeft;
        private SplitContainer splitWaveResults;
        private GroupBox groupWave;
        private BaseChartControl chartDriveTest;
        private GroupBox groupSettings;
        private TableLayoutPanel tableSettings;
        private DevComponents.DotNetBar.ButtonX btnLoad;
        private DevComponents.DotNetBar.Controls.CheckBoxX chkAutoStartAfterProductNo;
        private DevComponents.DotNetBar.LabelX lblTargetModel;
        private System.Windows.Forms.TextBox txtTargetModel;
        private DevComponents.DotNetBar.ButtonX btnPickTargetModel;
        private DevComponents.DotNetBar.LabelX lblProductNo;
        private System.Windows.Forms.TextBox txtProductNo;
        private DevComponents.DotNetBar.LabelX lblCurrentMax1000;
        private NumericUpDown numCurrentMax1000;
        private DevComponents.DotNetBar.LabelX lblCurrentMean1000;
        private NumericUpDown numCurrentMean1000;
        private DevComponents.DotNetBar.LabelX lblCurrentMax10000;
        private NumericUpDown numCurrentMax10000;
        private DevComponents.DotNetBar.LabelX lblCurrentMean10000;
        private NumericUpDown numCurrentMean10000;
        private DevComponents.DotNetBar.LabelX lblParamFile;
        private System.Windows.Forms.TextBox txtParamFile;
        private DevComponents.DotNetBar.ButtonX btnBrowseParamFile;
        private TableLayoutPanel tableOps;
        private DevComponents.DotNetBar.ButtonX btnStop;
        private DevComponents.DotNetBar.ButtonX btnStart;
        private DevComponents.DotNetBar.ButtonX btnViewSpeedLog;
        private GroupBox groupSteps;
        private TableLayoutPanel tableSteps;
        /// <summary>
        /// The constructor collects these seven labels into _stepLabels in this order, so index 0
        /// is lblStep1.
        /// </summary>
        private DevComponents.DotNetBar.LabelX lblStep1;
        private DevComponents.DotNetBar.LabelX lblStep2;
        private DevComponents.DotNetBar.LabelX lblStep3;
        private DevComponents.DotNetBar.LabelX lblStep4;
        private DevComponents.DotNetBar.LabelX lblStep5;
        private DevComponents.DotNetBar.LabelX lblStep6;
        private DevComponents.DotNetBar.LabelX lblStep7;
        private GroupBox groupResults;
        private ListBox listTestResults;

        /// <summary>
        /// _stepDefaultTexts and _activeStepKinds are parallel: entry i of the titles belongs to
        /// entry i of the kinds. Both start as empty arrays rather than null, so code that reads
        /// them before a plan is built sees zero steps.
        /// </summary>
        private readonly List<DevComponents.DotNetBar.LabelX> _stepLabels = new List<DevComponents.DotNetBar.LabelX>();
        private string[] _stepDefaultTexts = new string[0];
        private DriveTestStepKind[] _activeStepKinds = new DriveTestStepKind[0];
        /// <summary>当前试验中 EncoderZero 步在步骤序列中的索引。</summary>
        private int _encoderZeroStepUiIndex = -1;

        private System.ComponentModel.IContainer components = null;

        public DriveBoardMachineTestForm()
        {
            InitializeComponent();
            // Clears any items the designer placed in the list, so the list starts empty before
            // results are appended.
            listTestResults.Items.Clear();
            _stepLabels.AddRange(new[] { lblStep1, lblStep2, lblStep3, lblStep4, lblStep5, lblStep6, lblStep7 });
            _supplierWholeMachineChrome = false;
            // The board default plan must be built before ApplyRuntimeStepTitlesToUi, because that
            // call pushes the titles this plan produces onto the labels.
            ResetActiveStepPlanToBoardDefault();
            ApplyRuntimeStepTitlesToUi();
            // These handlers only take effect when the list box's DrawMode is an owner-draw mode.
            // Without them, TestResultListItem rows would lose their emphasis styling.
            listTestResults.DrawItem += ListTestResults_DrawItem;
            listTestResults.MeasureItem += ListTestResults_MeasureItem;
            _owner = null;
            txtProductNo.KeyDown += TxtProductNo_KeyDown;
            txtProductNo.KeyPress += TxtProductNo_KeyPress;
            txtProductNo.TextChanged += TxtProductNo_TextChanged;
            // 限制主界面输出日期流水号最大长度为 13 位
            txtProductNo.MaxLength = 13;
        }

        /// <param name="supplierWholeMachineChrome">整机测试：隐藏驱动模型/生产号，显示参数文件与电流阈值行。</param>
        public DriveBoardMachineTestForm(MainForm owner, string driveModelLineFromMain, string productionNoLineFromMain, string workspaceTitle = null, bool supplierWholeMachineChrome = false)
            : this()
        {
            // this() has already built the board default plan and set MaxLength to 13. Everything
            // below overrides those defaults for the chosen workspace.
            _owner = owner;
            _supplierWholeMachineChrome = supplierWholeMachineChrome;
            txtTargetModel.Text = ExtractValueAfterColon(driveModelLineFromMain);
            txtProductNo.Text = ExtractValueAfterColon(productionNoLineFromMain);
            if (!string.IsNullOrEmpty(workspaceTitle))
                Text = workspaceTitle;
            // Supplier chrome also rebuilds the step plan and its titles. Board chrome only hides
            // the current-threshold rows and keeps the board plan that this() set up.
            if (supplierWholeMachineChrome)
                ApplySupplierWholeMachineWorkspaceChrome();
            else
                ApplyBoardTestWorkspaceChrome();
            // 32767 is the TextBox default maximum, so in supplier mode the 13-character limit
            // from this() is lifted. Board mode keeps 13.
            txtProductNo.MaxLength = supplierWholeMachineChrome ? 32767 : 13;
        }

        /// <summary>参考当前 ListBox 客户区约能显示的项数。</summary>
        private int ApproxVisibleResultItems()
        {
            // Both values are clamped to at least 1 so that a list with no height yet (not laid
            // out, or minimized) still yields one visible row and the division never divides by
            // zero. For example, a height of 100 with ItemHeight 16 gives 6 rows.
            int h = Math.Max(1, listTestResults.ClientSize.Height);
            int itemH = Math.Max(1, listTestResults.ItemHeight);
            return Math.Max(1, h / itemH);
        }

        /// <summary>最后一条已显示时（允许 ±约一屏误差）视为「滚动在底部」。</summary>
        private bool ResultsListIsScrolledToBottom()
        {
            // An empty list counts as "at the bottom", so the first appended row turns auto-follow
            // on.
            if (listTestResults.Items.Count == 0)
                return true;
            int v = ApproxVisibleResultItems();
            // With 50 items and 6 visible rows, the list counts as at the bottom when TopIndex is
            // 43 or more. The extra -1 allows a one-row slack.
            return listTestResults.TopIndex >= (listTestResults.Items.Count - v - 1);
        }

        private void AppendSpeedRunPassReport(
            double plateauAverageSpeedRpm,
            double speedDiff,
            int targetSpeed,
            IReadOnlyList<short> torquePctSamples,
            int plateauFirst,
            int plateauLast,
            IReadOnlyList<double> currentASamples,
            double maxThresholdA,
            double meanThresholdA)
        {
            // The text lines are built before entering SafeUi, so only the list updates run inside
            // the UI callback. The headline uses PassBoldRed, which lets the drawing code split
            // off its prefix. The torque and current lines use the aligned style so they indent
            // under that prefix.
            DriveTestSpeedRunAnalysis.BuildSpeedRunPassLines(plateauAverageSpeedRpm, speedDiff, targetSpeed,
                torquePctSamples, plateauFirst, plateauLast,
                out string speedLine, out string torqueLine);
            string currentLine = DriveTestSpeedRunAnalysis.FormatCurrentPlateauPassSummary(
                currentASamples, plateauFirst, plateauLast, maxThresholdA, meanThresholdA);
            SafeUi(() =>
            {
                AppendTestResult(speedLine, TestResultEmphasis.PassBoldRed);
                AppendTestResult(torqueLine, TestResultEmphasis.PassBoldRedAligned);
                // An empty current line means no current summary is shown, so no row is added for
                // it.
                if (!string.IsNullOrEmpty(currentLine))
                    AppendTestResult(currentLine, TestResultEmphasis.PassBoldRedAligned);
            });
        }

        private void AppendSpeedRunFailReport(
            DriveTestSpeedRunAnalysis.SpeedRunVerdictFailReason failReason,
            double plateauAverageSpeedRpm,
            double speedDiff,
            int targetSpeed,
            IReadOnlyList<short> torquePctSamples,
            int plateauFirst,
            int plateauLast,
            IReadOnlyList<double> currentASamples,
            double maxThresholdA,
            double meanThresholdA)
        {
            // Any of the three fail lines may come back empty, and an empty line adds no row. This
            // way a failure that concerns only speed, for example, shows just that line.
            DriveTestSpeedRunAnalysis.BuildSpeedRunFailLines(failReason, plateauAverageSpeedRpm, speedDiff, targetSpeed,
                torquePctSamples, plateauFirst, plateauLast, currentASamples, maxThresholdA, meanThresholdA,
                out string speedLine, out string torqueLine, out string currentLine);
            SafeUi(() =>
            {
                if (!string.IsNullOrEmpty(speedLine))
                    AppendTestResult(speedLine, TestResultEmphasis.FailBoldRed);
                if (!string.IsNullOrEmpty(torqueLine))
                    AppendTestResult(torqueLine, TestResultEmphasis.FailBoldRedAligned);
                if (!string.IsNullOrEmpty(currentLine))
                    AppendTestResult(currentLine, TestResultEmphasis.FailBoldRedAligned);
            });
        }

        private void AppendTestResult(
            string line,
            TestResultEmphasis emphasis = TestResultEmphasis.Normal)
        {
            // Returns quietly once the form is disposed, so late calls from a finishing worker do
            // not touch destroyed controls.
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has run this same method
                // with the same arguments. Rows therefore appear in the order the calls were made.
                Invoke(new Action<string, TestResultEmphasis>(AppendTestResult), line, emphasis);
                return;
            }
            // Must be sampled before Add. Afterward the new item changes the count, and a list
            // that was at the bottom could read as scrolled up.
            bool followBottom = ResultsListIsScrolledToBottom();
            // A null line is stored as an empty string, so the measure and draw code can treat
            // Text as non-null for rows added here.
            listTestResults.Items.Add(new TestResultListItem { Text = line ?? string.Empty, Emphasis = emphasis });
            // Re-measures every row on each append, because one long new row can widen the extent.
            UpdateResultsListHorizontalExtent();
            // Only follows the newest row when the user was already at the bottom. If they have
            // scrolled up to read earlier results, their position is kept.
            if (followBottom)
                listTestResults.TopIndex = Math.Max(0, listTestResults.Items.Count - 1);
        }

        /// <summary>
        /// The same as the draw flags minus VerticalCenter, which affects only vertical placement
        /// and not the measured width.
        /// </summary>
        private static TextFormatFlags TestResultMeasureFlags =>
            TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;

        private static TextFormatFlags TestResultDrawFlags =>
            TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;

        private void UpdateResultsListHorizontalExtent()
        {
            // With no rows the extent is reset to 0, which removes any leftover horizontal scroll
            // range.
            if (listTestResults.Items.Count == 0)
            {
                listTestResults.HorizontalExtent = 0;
                return;
            }

            int maxWidth = 0;
            using (var g = listTestResults.CreateGraphics())
            {
                for (int i = 0; i < listTestResults.Items.Count; i++)
                    maxWidth = Math.Max(maxWidth, MeasureTestResultItemWidth(g, i));
            }
            // The 8-pixel margin matches the one added in ListTestResults_MeasureItem, so scroll
            // range and item width agree.
            listTestResults.HorizontalExtent = maxWidth + 8;
        }

        /// <summary>
        /// Mirrors the branch order of ListTestResults_DrawItem so that the measured width matches
        /// what is actually drawn. A new emphasis style has to be added in both places. Indexes out
        /// of range measure as 0.
        /// </summary>
        private int MeasureTestResultItemWidth(Graphics g, int index)
        {
            if (index < 0 || index >= listTestResults.Items.Count)
                return 0;
            object item = listTestResults.Items[index];
            string text;
            TestResultEmphasis emphasis = TestResultEmphasis.Normal;
            if (item is TestResultListItem row)
            {
                text = row.Text ?? string.Empty;
                emphasis = row.Emphasis;
            }
            else
                text = item?.ToString() ?? string.Empty;
            Font listFont = listTestResults.Font;
            TextFormatFlags flags = TestResultMeasureFlags;

            // Pass headline: the prefix is measured in the regular font and only the remainder in
            // bold, the same split DrawRunPassReportLine uses.
            if (emphasis == TestResultEmphasis.PassBoldRed && text.StartsWith(DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix, StringComparison.Ordinal))
            {
                string prefix = DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix;
                string rest = text.Substring(prefix.Length);
                int prefixW = MeasureSpeedRunVerdictPrefixWidth(g, listFont, flags, prefix);
                using (var bold = new Font(listFont, FontStyle.Bold))
                    return prefixW + TextRenderer.MeasureText(g, rest, bold, Size.Empty, flags).Width;
            }
            // Aligned pass detail: the indent equals the regular-font prefix width, and the whole
            // text is measured in bold after it.
            if (emphasis == TestResultEmphasis.PassBoldRedAligned)
            {
                int prefixW = MeasureSpeedRunVerdictPrefixWidth(g, listFont, flags, DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix);
                using (var bold = new Font(listFont, FontStyle.Bold))
                    return prefixW + TextRenderer.MeasureText(g, text, bold, Size.Empty, flags).Width;
            }

            // Fail headline: the whole line, prefix included, is drawn in bold, so it is measured
            // in bold with no split.
            if (emphasis == TestResultEmphasis.FailBoldRed && text.StartsWith(DriveTestSpeedRunAnalysis.SpeedRunFailLinePrefix, StringComparison.Ordinal))
            {
                using (var bold = new Font(listFont, FontStyle.Bold))
                    return TextRenderer.MeasureText(g, text, bold, Size.Empty, flags).Width;
            }
            if (emphasis == TestResultEmphasis.FailBoldRedAligned)
            {
                int prefixW = MeasureSpeedRunVerdictPrefixWidth(g, listFont, flags, DriveTestSpeedRunAnalysis.SpeedRunFailLinePrefix);
                using (var bold = new Font(listFont, FontStyle.Bold))
                    return prefixW + TextRenderer.MeasureText(g, text, bold, Size.Empty, flags).Width;
            }

            // PassBoldRed or FailBoldRed rows whose text lacks the expected prefix fall through to
            // here and are measured fully bold, matching the draw fallback.
            if (emphasis == TestResultEmphasis.FailBoldRed || emphasis == TestResultEmphasis.PassBoldRed)
            {
                using (var bold = new Font(listFont, FontStyle.Bold))
                    return TextRenderer.MeasureText(g, text, bold, Size.Empty, flags).Width;
            }

            return TextRenderer.MeasureText(g, text, listFont, Size.Empty, flags).Width;
        }

        private void ListTestResults_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            // A negative index is raised for an empty list and is ignored here.
            if (e.Index < 0)
                return;

            using (var g = e.Graphics)
                e.ItemWidth = MeasureTestResultItemWidth(g, e.Index) + 8;
            // Every row keeps the list's fixed ItemHeight, so only the width varies per item.
            e.ItemHeight = listTestResults.ItemHeight;
        }

        private void ListTestResults_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
                return;

            object item = listTestResults.Items[e.Index];
            string text;
            TestResultEmphasis emphasis = TestResultEmphasis.Normal;
            if (item is TestResultListItem row)
            {
                text = row.Text;
                emphasis = row.Emphasis;
            }
            else
            {
                text = item?.ToString() ?? string.Empty;
            }

            // Paints the normal or selected background before any text is drawn on top of it.
            e.DrawBackground();
            Color fg;
            // fg applies only to the two final fallback branches. The dedicated helper methods
            // pick their own colours: ForeColor for the pass prefix and Red for bold text.
            switch (emphasis)
            {
                case TestResultEmphasis.PassBoldRed:
                case TestResultEmphasis.PassBoldRedAligned:
                case TestResultEmphasis.FailBoldRed:
                case TestResultEmphasis.FailBoldRedAligned:
                    fg = Color.Red;
                    break;
                default:
                    fg = e.ForeColor;
                    break;
            }
            TextFormatFlags flags = TestResultDrawFlags;
            Font listFont = listTestResults.Font;
            // The branch order must match MeasureTestResultItemWidth. Only the fallback branches
            // add EndEllipsis, so they truncate long text with an ellipsis instead of clipping it.
            if (emphasis == TestResultEmphasis.PassBoldRed && text.StartsWith(DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix, StringComparison.Ordinal))
                DrawRunPassReportLine(e, text, listFont, flags);
            else if (emphasis == TestResultEmphasis.PassBoldRedAligned)
                DrawRunPassAlignedDetailLine(e, text, listFont, flags);
            else if (emphasis == TestResultEmphasis.FailBoldRed && text.StartsWith(DriveTestSpeedRunAnalysis.SpeedRunFailLinePrefix, StringComparison.Ordinal))
                DrawRunFailReportLine(e, text, listFont, flags);
            else if (emphasis == TestResultEmphasis.FailBoldRedAligned)
                DrawRunFailAlignedDetailLine(e, text, listFont, flags);
            else if (emphasis == TestResultEmphasis.FailBoldRed || emphasis == TestResultEmphasis.PassBoldRed)
                using (var bold = new Font(listFont, FontStyle.Bold))
                    TextRenderer.DrawText(e.Graphics, text, bold, e.Bounds, fg, flags | TextFormatFlags.EndEllipsis);
            else
                TextRenderer.DrawText(e.Graphics, text, listFont, e.Bounds, fg, flags | TextFormatFlags.EndEllipsis);
            // Drawn last so the focus cue sits over the text of the focused row.
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// The caller has already checked that text starts with the prefix, so Substring never runs
        /// past the end. With a bounds width of 300 and a prefix width of 80, the prefix gets the
        /// rectangle 0–80 and the bold remainder gets 80–300. The width is clamped at 0 when the
        /// prefix is wider than the row.
        /// </summary>
        private void DrawRunPassReportLine(DrawItemEventArgs e, string text, Font listFont, TextFormatFlags flags)
        {
            string prefix = DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix;
            string rest = text.Substring(prefix.Length);
            int prefixW = MeasureSpeedRunVerdictPrefixWidth(e.Graphics, listFont, flags, prefix);
            var prefixRect = new Rectangle(e.Bounds.Left, e.Bounds.Top, prefixW, e.Bounds.Height);
            var restRect = new Rectangle(e.Bounds.Left + prefixW, e.Bounds.Top, Math.Max(0, e.Bounds.Width - prefixW), e.Bounds.Height);
            TextRenderer.DrawText(e.Graphics, prefix, listFont, prefixRect, e.ForeColor, flags);
            using (var bold = new Font(listFont, FontStyle.Bold))
                TextRenderer.DrawText(e.Graphics, rest, bold, restRect, Color.Red, flags);
        }

        private void DrawRunPassAlignedDetailLine(DrawItemEventArgs e, string text, Font listFont, TextFormatFlags flags)
        {
            DrawRunVerdictAlignedDetailLine(e, text, listFont, flags, DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix);
        }

        /// <summary>
        /// Unlike the pass headline, the fail headline is drawn entirely in bold red with no
        /// separate prefix colour.
        /// </summary>
        private void DrawRunFailReportLine(DrawItemEventArgs e, string text, Font listFont, TextFormatFlags flags)
        {
            using (var bold = new Font(listFont, FontStyle.Bold))
                TextRenderer.DrawText(e.Graphics, text, bold, e.Bounds, Color.Red, flags);
        }

        private void DrawRunFailAlignedDetailLine(DrawItemEventArgs e, string text, Font listFont, TextFormatFlags flags)
        {
            DrawRunVerdictAlignedDetailLine(e, text, listFont, flags, DriveTestSpeedRunAnalysis.SpeedRunFailLinePrefix);
        }

        /// <summary>
        /// Shifts the detail text right by the regular-font prefix width so it starts in the same
        /// column as the text after a headline prefix. The width is clamped at 0 for narrow rows.
        /// </summary>
        private void DrawRunVerdictAlignedDetailLine(DrawItemEventArgs e, string text, Font listFont, TextFormatFlags flags, string prefix)
        {
            int prefixW = MeasureSpeedRunVerdictPrefixWidth(e.Graphics, listFont, flags, prefix);
            var indentRect = new Rectangle(e.Bounds.Left + prefixW, e.Bounds.Top, Math.Max(0, e.Bounds.Width - prefixW), e.Bounds.Height);
            using (var bold = new Font(listFont, FontStyle.Bold))
                TextRenderer.DrawText(e.Graphics, text, bold, indentRect, Color.Red, flags);
        }

        /// <summary>
        /// Always measured in the regular list font, which is what both the measuring code and the
        /// drawing code use for the indent.
        /// </summary>
        private int MeasureSpeedRunVerdictPrefixWidth(Graphics g, Font listFont, TextFormatFlags flags, string prefix)
        {
            return TextRenderer.MeasureText(g, prefix, listFont, Size.Empty, flags).Width;
        }

        /// <summary>
        /// DriverFactoryReset and ParameterImportFromFile share the ParameterSetup title, so both
        /// ways of setting up parameters show the same label. Kinds with no case here fall back to
        /// the enum name.
        /// </summary>
        private static string BaseTitleForStepKind(DriveTestStepKind kind)
        {
            switch (kind)
            {
                case DriveTestStepKind.WriteDriverNumber:
                    return Ican.T("ICAN.DriveTest.Step.WriteDriverNumber");
                case DriveTestStepKind.DriverFactoryReset:
                case DriveTestStepKind.ParameterImportFromFile:
                    return Ican.T("ICAN.DriveTest.Step.ParameterSetup");
                case DriveTestStepKind.SoftReboot:
                    return Ican.T("ICAN.DriveTest.Step.SoftReboot");
                case DriveTestStepKind.EncoderZero:
                    return Ican.T("ICAN.DriveTest.Step.EncoderZero");
                case DriveTestStepKind.RunLowSpeed:
                    return Ican.T("ICAN.DriveTest.Step.RunLowSpeed");
                case DriveTestStepKind.RunMediumSpeed:
                    return Ican.T("ICAN.DriveTest.Step.RunMediumSpeed");
                case DriveTestStepKind.RunHighSpeed:
                    return Ican.T("ICAN.DriveTest.Step.RunHighSpeed");
                case DriveTestStepKind.ParameterReset:
                    return Ican.T("ICAN.DriveTest.Step.ParameterReset");
                default:
                    return kind.ToString();
            }
        }

        /// <summary>
        /// Numbering is 1-based and follows the sequence order. For example, [WriteDriverNumber,
        /// EncoderZero] produces NumberedFmt(1, write-number title) and NumberedFmt(2, encoder-zero
        /// title). A null or empty list gives an empty array.
        /// </summary>
        private static string[] BuildNumberedStepTitles(IReadOnlyList<DriveTestStepKind> kinds)
        {
            if (kinds == null || kinds.Count == 0)
                return new string[0];
            var titles = new string[kinds.Count];
            for (int i = 0; i < kinds.Count; i++)
            {
                titles[i] = Ican.F("ICAN.DriveTest.Step.NumberedFmt", i + 1, BaseTitleForStepKind(kinds[i]));
            }
            return titles;
        }

        private void ResetActiveStepPlanToBoardDefault()
        {
            // Takes a copy, so later changes to _activeStepKinds cannot alter
            // BoardTestStepSequence itself.
            _activeStepKinds = (DriveTestStepKind[])BoardTestStepSequence.Clone();
            _stepDefaultTexts = BuildNumberedStepTitles(_activeStepKinds);
            _encoderZeroStepUiIndex = Array.IndexOf(_activeStepKinds, DriveTestStepKind.EncoderZero);
        }

        /// <summary>
        /// 开始新一轮流程前：整机供应商测试按参数文件路径是否为空选择步骤序列；否则使用驱动板默认序列。
        /// </summary>
        private void BuildActiveTestPlanForNextRun(out DriveTestStepKind[] kinds, out string[] numberedTitles, out int encoderZeroUiIndex)
        {
            if (_supplierWholeMachineChrome)
            {
                string p = (txtParamFile.Text ?? string.Empty).Trim();
                kinds = (DriveTestStepKind[])(string.IsNullOrEmpty(p)
                    ? SupplierWholeStepSequenceParamPathEmpty.Clone() : SupplierWholeStepSequenceParamPathSet.Clone());
            }
            else
                kinds = (DriveTestStepKind[])BoardTestStepSequence.Clone();
            numberedTitles = BuildNumberedStepTitles(kinds);
            encoderZeroUiIndex = Array.IndexOf(kinds, DriveTestStepKind.EncoderZero);
        }

        /// <summary>
        /// 驱动板测试工作区：隐藏整机供应商电流相关控件并折叠这些行的高度。
        /// </summary>
        private void ApplyBoardTestWorkspaceChrome()
        {
            lblCurrentMax1000.Visible = false;
            numCurrentMax1000.Visible = false;
            lblCurrentMean1000.Visible = false;
            numCurrentMean1000.Visible = false;
            lblCurrentMax10000.Visible = false;
            numCurrentMax10000.Visible = false;
            lblCurrentMean10000.Visible = false;
            numCurrentMean10000.Visible = false;
            SetTableSettingsRowCollapsed(4, true);
            SetTableSettingsRowCollapsed(5, true);
            SetTableSettingsRowCollapsed(6, true);
            SetTableSettingsRowCollapsed(7, true);
        }

        /// <summary>
        /// Row indexes outside the table are ignored. Collapsing edits the existing RowStyle in
        /// place. Expanding replaces it with a new AutoSize style, so whatever size type the row
        /// had before is not restored.
        /// </summary>
        private void SetTableSettingsRowCollapsed(int row, bool collapsed)
        {
            if (row < 0 || row >= tableSettings.RowCount)
                return;
            if (collapsed)
            {
                tableSettings.RowStyles[row].SizeType = SizeType.Absolute;
                tableSettings.RowStyles[row].Height = 0;
            }
            else
            {
                tableSettings.RowStyles[row] = new RowStyle(SizeType.AutoSize);
            }
        }

        /// <summary>整机供应商最终测试：隐藏型号/生产号控件，显示参数文件与电流阈值；默认步骤为参数文件路径为空时的序列。</summary>
        private void ApplySupplierWholeMachineWorkspaceChrome()
        {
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
            lblCurrentMax1000.Visible = true;
            numCurrentMax1000.Visible = true;
            lblCurrentMean1000.Visible = true;
            numCurrentMean1000.Visible = true;
            lblCurrentMax10000.Visible = true;
            numCurrentMax10000.Visible = true;
            lblCurrentMean10000.Visible = true;
            numCurrentMean10000.Visible = true;
            SetTableSettingsRowCollapsed(4, false);
            SetTableSettingsRowCollapsed(5, false);
            SetTableSettingsRowCollapsed(6, false);
            SetTableSettingsRowCollapsed(7, false);
            _activeStepKinds = (DriveTestStepKind[])SupplierWholeStepSequenceParamPathEmpty.Clone();
            _stepDefaultTexts = BuildNumberedStepTitles(_activeStepKinds);
            _encoderZeroStepUiIndex = Array.IndexOf(_activeStepKinds, DriveTestStepKind.EncoderZero);
            ApplyRuntimeStepTitlesToUi();
        }

        private void btnBrowseParamFile_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Title = Ican.T("ICAN.DriveTest.Msg.SelectParamFile");
                ofd.Filter = Ican.T("ICAN.DriveTest.Msg.ParamFileFilter");
                // Existence is not checked, so a typed path to a file that does not exist is
                // accepted. Cancel, or an empty file name, leaves the textbox unchanged.
                ofd.CheckFileExists = false;
                if (ofd.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(ofd.FileName))
                    return;
                txtParamFile.Text = ofd.FileName;
            }
        }

        /// <summary>Call after SwitchLanguage while this form is shown.</summary>
        protected override void ApplyIcanLocalizedResourcesCore()
        {
            // The step kinds stay as they are, and only their titles are rebuilt, so the current
            // plan reappears in the new language.
            _stepDefaultTexts = BuildNumberedStepTitles(_activeStepKinds);
            ApplyRuntimeStepTitlesToUi();
            SyncDriveTestWaveChartLocalizedLabels();
        }
    }
}
