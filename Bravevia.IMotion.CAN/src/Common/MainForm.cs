/*
 * Main window of a CAN FD drive tool. It discovers analyzer channels by running every registered
 * discovery provider in parallel, lists them in an owner-drawn combo, and opens the chosen channel
 * through a HostComputer at the selected arbitration and data bit rates. Once connected, it keeps
 * drive slots (drive indices) mapped to node IDs, each shown as a radio button. The checked radio
 * is the current drive; toolbar enable states, the identity labels and node-scoped tab titles all
 * follow from it and from whether the analyzer is open. Feature pages open as keyed documents in
 * the WorkspaceHost, and the Load, Shown, Connect, Release and FormClosed handlers move the form
 * between its offline and online states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Device;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Analyzer;
using Bravevia.IMotion.CAN.BoardTest;
using Bravevia.IMotion.CAN.CanTraffic;
using Bravevia.IMotion.CAN.Common.Discovery;
using Bravevia.IMotion.CAN.DriverModel;
using Bravevia.IMotion.CAN.EncoderZero;
using Bravevia.IMotion.CAN.Firmware;
using Bravevia.IMotion.CAN.MotionControl;
using Bravevia.IMotion.CAN.NodeBaud;
using Bravevia.IMotion.CAN.Parameter;
using Bravevia.IMotion.CAN.StatusMonitor;
using Bravevia.IMotion.CAN.Wave;
using Bravevia.IMotion.Config;
using static Bravevia.IMotion.CAN.Localization.Ican;
using Padding = System.Windows.Forms.Padding;
namespace Bravevia.IMotion.CAN.Common
{
    /// <summary>
    /// 工具主窗体：搜索并连接分析仪、管理驱动器节点并在工作区中打开各功能页。
    /// </summary>
    public class MainForm : CanOffice2007FormBase
    {
        /// <summary>全局 CAN 报文记录页签的工作区文档键。</summary>
        private const string WorkspaceDocumentKeyCanTrafficLog = "g|canlog";

        /// <summary>节点 ID 下限。</summary>
        private const byte MinNodeId = 1;
        /// <summary>节点 ID 上限。</summary>
        private const byte MaxNodeId = 254;

        /// <summary>TabIndex of the add-node button.</summary>
        private const int TabIndexAddNodeButton = 20;
        /// <summary>First TabIndex in <c>flowLayoutPanelDriveRadios</c>.</summary>
        private const int TabIndexDriveRadioFirst = 21;
        /// <summary>TabIndex cap for the dynamic drive node radios (50 inclusive).</summary>
        private const int TabIndexDriveRadioLast = 50;
        /// <summary>First TabIndex for the toolbar button row.</summary>
        private const int TabIndexToolbarFirst = 51;
        /// <summary>
        /// Owns the open analyzer and the node assignments. It is null until the first successful
        /// Connect click creates it. Release closes it but keeps the instance, so the next Connect
        /// calls ReplaceAnalyzer instead of building a new one. Only FormClosed sets it back to
        /// null.
        /// </summary>
        HostComputer? HostComputer;
        /// <summary>
        /// Last analyzer instance built on Connect; kept here so its TrafficRecorder can be
        /// detached on reconnect, release and close even after HostComputer has moved on.
        /// </summary>
        ICANFDAnalyzer? analyzer;
        /// <summary>
        /// Created in Form_Load and shared by every analyzer, by the discovery probes and by the
        /// global CAN log tab; ended and disposed in FormClosed.
        /// </summary>
        CanTrafficRecorder? canTrafficRecorder;
        /// <summary>True while code sets a drive slot <see cref="RadioButton.Checked"/> programmatically (no UI workspace navigation).</summary>
        private bool suppressDriveSlotSync;
        /// <summary>
        /// Single-instance workspace documents whose tab title is prefixed with the current node
        /// ID. RefreshNodeScopedGlobalWorkspaceTabTitles walks this list on every drive switch, so
        /// these keys must match the ones the toolbar handlers pass to ActivateWorkspaceDocument.
        /// TabTitle holds a localization key, not display text.
        /// </summary>
        private static readonly (string DocumentKey, string TabTitle)[] NodeScopedGlobalWorkspaceDocuments =
        {
            ("g|drvtestboard", "ICAN.Main.Action.BoardTest"),
            ("g|drvtestwhole", "ICAN.Main.Action.MachineTest"),
            ("g|drvtestwhole2", "ICAN.Main.Action.MachineTest2"),
            ("g|speedfluct", "ICAN.Main.Action.SpeedFluctuationTest"),
            ("g|motion", "ICAN.Main.Action.MotionControl"),
            ("g|posloop", "ICAN.Main.Action.PositionLoop")
        };
        /// <summary>Device index of the analyzer channel selected for connection.</summary>
        private byte analyzerDevIndex = 0;
        /// <summary>Drive index → node ID.</summary>
        private readonly Dictionary<int, byte> nodeIdByDriveIndex = new Dictionary<int, byte>();
        /// <summary>Drive node index → node radio bound in <c>flowLayoutPanelDriveRadios</c>.</summary>
        private readonly Dictionary<int, RadioButton> driveRadioByDriveIndex = new Dictionary<int, RadioButton>();
        /// <summary>Last drive index bound to the drive node tab strip (-1 = none).</summary>
        private int lastTabDriveIndex = -1;
        /// <summary>Context menu shown on the node radios (<see cref="DriveNodeContextMenu_Opening"/>).</summary>
        private ContextMenuStrip? _driveNodeContextMenu;
        /// <summary>
        /// Menu items kept so ApplyMainFormLocalizedResources can retranslate them and Opening can
        /// enable or disable Assign.
        /// </summary>
        private ToolStripMenuItem? _driveNodeContextMenuAssignItem;
        private ToolStripMenuItem? _driveNodeContextMenuDeleteItem;
        /// <summary>
        /// Drive index of the radio that was right-clicked, captured in
        /// DriveNodeContextMenu_Opening; the Assign and Delete handlers act on this slot, not on
        /// the checked radio. -1 means the menu was cancelled.
        /// </summary>
        private int _driveNodeContextMenuDriveIndex = -1;
        /// <summary>Generation counter; a background identity read only updates the labels while it is still current.</summary>
        private int _driveIdentityRefreshGeneration;
        /// <summary>
        /// Cached single instances handed to WorkspaceHost; WorkspaceHost_EmbeddedFormDisposing
        /// nulls them when the host disposes the page, so the factories below create a fresh form
        /// next time.
        /// </summary>
        MotionControlForm? motionControlForm;
        PositionLoopForm? positionLoopForm;
        /// <summary>
        /// Created lazily on the first drop-down. It reports right-clicks on rows of the open
        /// drop-down list, which the combo's own MouseDown does not receive.
        /// </summary>
        private AnalyzerVendorComboListNativeHook? _analyzerVendorComboListHook;
        private ContextMenuStrip? _analyzerVendorRowContextMenu;
        /// <summary>
        /// Row index the vendor context menu was opened for; checked against the current item count
        /// before use because a new search can rebuild the list.
        /// </summary>
        private int _analyzerVendorRowContextMenuItemIndex = -1;
        /// <summary>
        /// Support catalogs assigned in InitAnalyzerVendorCombo; the null! initializers only hold
        /// until the constructor runs it.
        /// </summary>
        private IReadOnlyList<VendorSupportedDeviceInfo> hhscanVendorSupportCatalog = null!;
        private IReadOnlyList<VendorSupportedDeviceInfo> cxcanVendorSupportCatalog = null!;
        private IReadOnlyList<VendorSupportedDeviceInfo> zqwlVendorSupportCatalog = null!;
        private IReadOnlyList<VendorSupportedDeviceInfo> slcanVendorSupportCatalog = null!;

        /// <summary>各厂家的 CAN FD 通道发现提供者及其支持设备目录。</summary>
        private CanFdDiscoveryRegistration[]? _canFdDiscoveryRegistrations;

        /// <summary>
        /// Pairs one discovery provider with the catalog that every channel row it finds is tagged
        /// with, so the row's context menu can show the matching device list.
        /// </summary>
        private struct CanFdDiscoveryRegistration
        {
            public ICanFdChannelDiscoveryProvider Provider;
            public IReadOnlyList<VendorSupportedDeviceInfo> SupportCatalog;
        }

        /// <summary>
        /// Guards the startup search so it is posted once, even if Shown is raised again.
        /// </summary>
        private bool deferredStartupDeviceSearchPosted;

        private const string CaptionLanguageNativeZh = "中文";
        private const string CaptionLanguageNativeEn = "English";
        /// <summary>
        /// Caption items exist only after CreateAdditionalCaptionItems runs, which is why every
        /// refresh method null-checks them.
        /// </summary>
        private ButtonItem? _captionWebsiteItem;
        private ButtonItem? _captionAboutItem;
        private ButtonItem? _captionLanguageItem;
        private ContextMenuStrip? _captionLanguageContextMenu;
        private ToolStripMenuItem? _captionLanguageMenuZh;
        private ToolStripMenuItem? _captionLanguageMenuEn;
        private ToolStripMenuItem? _captionLanguageMenuJa;

        /// <summary>
        /// Designer container released in Dispose; the context menus and native hook are disposed
        /// separately in FormClosed.
        /// </summary>
        private IContainer? components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private ButtonX btnSearch;
        private ButtonX btnConnect;
        private ButtonX btnRelease;
        private ComboBoxEx comboAnalyzerVendor;
        private LabelX lblDriveModel;
        private LabelX lblProductionNo;
        private ButtonX btnAssignNode;
        private WorkspaceHost workspaceHost;
        private FlowLayoutPanel flowLayoutPanelDriveRadios;
        private StatusStrip statusStripMain;
        private ToolStripStatusLabel toolStripStatusLabelAnalyzerCaption;
        private ToolStripStatusLabel toolStripStatusLabelAnalyzerInfo;
        private LabelX lblConnectNomBaud;
        private ComboBoxEx comboBoxNomBaud;
        private LabelX lblConnectDatBaud;
        private ComboBoxEx comboBoxDatBaud;
        private ButtonX btnReboot;
        private ButtonX btnUpgrade;
        private ButtonX btnWaveform;
        private ButtonX btnParameter;
        private ButtonX btnBoardTest;
        private ButtonX btnDriveTest;
        private ButtonX btnDriveTest2;
        private ButtonX btnSpeedFluctuationTest;
        private ButtonX btnUpdate;
        private ButtonX btnMotionControl;
        private ButtonX btnPositionLoop;
        private ButtonX btnModelNumber;
        private ButtonX btnBaudRateAdjust;
        private ButtonX btnEncoderZero;
        private ButtonX btnCanTrafficLog;
        private TableLayoutPanel tableLayoutPanelConnect;
        private FlowLayoutPanel flowLayoutPanelNodeRow;
        private FlowLayoutPanel flowLayoutPanel3;
        private ButtonX btnSvcStatus1;
        private ButtonX btnSvcClearAlarm;
        private ButtonX btnSvcVersion;
        private TableLayoutPanel tableLayoutPanel2;

        /// <summary>
        /// Application display version for the window title: <b>V major.minor.build</b>, plus <b>.revision</b> when it is non-zero.
        /// </summary>
        private static readonly string ApplicationDisplayVersion = FormatApplicationDisplayVersion();

        private static string FormatApplicationDisplayVersion()
        {
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            // An assembly with no version still yields a usable title suffix.
            if (ver == null)
            {
                return "V?";
            }

            // Revision is -1 when the version has only three parts and 0 when it is given as zero;
            // the > 0 test drops the fourth part in both cases.
            if (ver.Revision > 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "V{0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision);
            }

            return string.Format(CultureInfo.InvariantCulture, "V{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
        }

        /// <summary>
        /// Paint styles and caption style are set before InitializeComponent. At design time the
        /// method returns right after InitializeComponent, so no runtime hooks are attached and the
        /// combos stay empty in the designer.
        /// </summary>
        public MainForm()
        {
            // 先设置绘制样式
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.FormBorderStyle = FormBorderStyle.Sizable;
            // 然后设置自定义标题栏样式
            this.EnableGlass = false;
            this.EnableCustomStyle = true;
            // Must run before any runtime step below, since they all dereference designer-created
            // controls.
            InitializeComponent();
            // 设计器中不执行运行时初始化
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return; 
            }

            // Lets the form drop its cached motion-control and position-loop references when
            // WorkspaceHost disposes those pages.
            workspaceHost.EmbeddedFormDisposing += WorkspaceHost_EmbeddedFormDisposing;
            ApplyStatusStripChrome();
            // Makes the toolbar buttons visible before the offline-capable state methods run,
            // because those methods skip invisible buttons.
            ApplyBuildEditionChrome();
            ApplyBaudRateAdjustButtonOfflineCapableState();
            // Starts with an empty radio panel and empty slot maps.
            ClearDriveTabs();
            EnsureDriveNodeContextMenu();

            // 初始化波特率控件
            PopulateConnectNomBaudCombo();
            PopulateConnectDatBaudCombo();

            // 初始化厂家下拉
            InitAnalyzerVendorCombo();
            comboBoxNomBaud.SelectedIndexChanged += ConnectBaudCombos_SelectedIndexChanged;
            comboBoxDatBaud.SelectedIndexChanged += ConnectBaudCombos_SelectedIndexChanged;

            this.FormClosed += MainForm_FormClosed;
            // The form starts offline, so this hides the status strip and the drive identity
            // labels.
            ApplyHostConnectionDependentPanelVisibility();
        }
        protected override void ApplyIcanLocalizedResources()
        {
            // Override of the base localization hook; all main-window text refresh goes through
            // the method below.
            ApplyMainFormLocalizedResources();
        }

        /// <summary>
        /// Re-applies every localized string. This covers designer resources, the title with
        /// version, caption items, the language menu, node context menu items, workspace tabs and
        /// the analyzer summary. The identity labels are rebuilt as well, because their text comes
        /// from localized formats. When a radio is checked they are re-read from the drive;
        /// otherwise they fall back to the empty placeholders.
        /// </summary>
        private void ApplyMainFormLocalizedResources()
        {
            IcanWinFormsResourceApplier.Apply(this, typeof(MainForm));
            ApplyBuildEditionWindowTitle();
            RefreshCaptionItemsLocalized();
            RefreshCaptionLanguageMenu();
            if (_driveNodeContextMenuAssignItem != null)
            {
                _driveNodeContextMenuAssignItem.Text = T("ICAN.Main.Action.AssignNode");
            }

            if (_driveNodeContextMenuDeleteItem != null)
            {
                _driveNodeContextMenuDeleteItem.Text = T("ICAN.Main.Action.DeleteNode");
            }

            workspaceHost?.ApplyIcanLocalizedResources();
            // Asks the analyzer types that keep a localized device summary to rebuild it before
            // the status bar text is regenerated.
            RefreshConnectedAnalyzerLocalizedSummary();
            if (TryGetCurrentDriveIndex(out int driveLabelIdx))
            {
                RefreshDriveIdentityLabels(driveLabelIdx);
            }
            else
            {
                ResetDriveIdentityLabels();
            }

            RefreshAnalyzerInfoStatusFromHost();
        }

        /// <summary>
        /// Stretching the title label lets it take the leftover caption width, so the added caption
        /// buttons sit at the end instead of pushing the title around.
        /// </summary>
        protected override LabelItem CreateTitleLabel()
        {
            var item = base.CreateTitleLabel();
            // Prevent website / language items from shifting the title with extra ItemSpacing
            item.Stretch = true;
            return item;
        }

        /// <summary>
        /// Adds three text-only caption buttons: website, about and language. The about and
        /// language captions are left blank here and filled by the localization refresh methods;
        /// the website text is fixed.
        /// </summary>
        protected override void CreateAdditionalCaptionItems(DevComponents.DotNetBar.GenericItemContainer captionContainer)
        {
            _captionWebsiteItem = new ButtonItem
            {
                Text = "https://www.drive-vendor.example",
                ButtonStyle = eButtonStyle.TextOnlyAlways,
                ColorTable = eButtonColor.Orange,
                Stretch = false
            };
            _captionWebsiteItem.Click += CaptionWebsite_Click;
            captionContainer.SubItems.Add(_captionWebsiteItem);

            _captionAboutItem = new ButtonItem
            {
                ButtonStyle = eButtonStyle.TextOnlyAlways,
                ColorTable = eButtonColor.Orange,
                Stretch = false
            };
            _captionAboutItem.Click += (sender, e) => ShowSoftwareHelpDialog();
            captionContainer.SubItems.Add(_captionAboutItem);

            _captionLanguageItem = new ButtonItem
            {
                ButtonStyle = eButtonStyle.TextOnlyAlways,
                ColorTable = eButtonColor.Orange,
                Stretch = false
            };
            _captionLanguageItem.Click += CaptionLanguage_Click;
            captionContainer.SubItems.Add(_captionLanguageItem);

            // Builds the language menu now, so the first click only needs to refresh check marks.
            EnsureCaptionLanguageContextMenu();
            RefreshCaptionLanguageMenu();
        }

        /// <summary>Builds the caption language menu once.</summary>
        private void EnsureCaptionLanguageContextMenu()
        {
            if (_captionLanguageContextMenu != null)
            {
                return;
            }

            _captionLanguageContextMenu = new ContextMenuStrip();
            _captionLanguageMenuZh = new ToolStripMenuItem(T("ICAN.Common.Lang.ZhCn"));
            _captionLanguageMenuZh.Click += (sender, e) => TrySetCaptionLanguage("zh-CN");
            _captionLanguageMenuEn = new ToolStripMenuItem(T("ICAN.Common.Lang.EnUs"));
            _captionLanguageMenuEn.Click += (sender, e) => TrySetCaptionLanguage("en-US");
            _captionLanguageMenuJa = new ToolStripMenuItem(T("ICAN.Common.Lang.JaJp"));
            _captionLanguageMenuJa.Click += (sender, e) => TrySetCaptionLanguage("ja-JP");
            _captionLanguageContextMenu.Items.Add(_captionLanguageMenuZh);
            _captionLanguageContextMenu.Items.Add(_captionLanguageMenuEn);
            _captionLanguageContextMenu.Items.Add(_captionLanguageMenuJa);
        }

        /// <summary>
        /// Refreshes check marks before showing, so the checked item matches the current locale
        /// even if it changed since the menu was built. The menu opens at the mouse position, not
        /// under the caption button.
        /// </summary>
        private void CaptionLanguage_Click(object sender, EventArgs e)
        {
            EnsureCaptionLanguageContextMenu();
            RefreshCaptionLanguageMenu();
            _captionLanguageContextMenu.Show(Cursor.Position);
        }

        /// <summary>
        /// Sets the language button text and tooltip and checks the item whose locale equals
        /// IcanLocalization.CurrentLocale, ignoring case. For example, a current locale of "EN-us"
        /// still checks the English item. It returns early when the caption items were never
        /// created.
        /// </summary>
        private void RefreshCaptionLanguageMenu()
        {
            if (_captionLanguageItem == null)
            {
                return;
            }

            var menuText = T("ICAN.Common.Lang.Menu");
            _captionLanguageItem.Text = menuText;
            _captionLanguageItem.Tooltip = menuText;
            var cur = IcanLocalization.CurrentLocale;
            if (_captionLanguageMenuZh != null)
            {
                _captionLanguageMenuZh.Text = T("ICAN.Common.Lang.ZhCn");
                _captionLanguageMenuZh.Checked =
                    string.Equals(cur, "zh-CN", StringComparison.OrdinalIgnoreCase);
            }

            if (_captionLanguageMenuEn != null)
            {
                _captionLanguageMenuEn.Text = T("ICAN.Common.Lang.EnUs");
                _captionLanguageMenuEn.Checked =
                    string.Equals(cur, "en-US", StringComparison.OrdinalIgnoreCase);
            }

            if (_captionLanguageMenuJa != null)
            {
                _captionLanguageMenuJa.Text = T("ICAN.Common.Lang.JaJp");
                _captionLanguageMenuJa.Checked =
                    string.Equals(cur, "ja-JP", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Only the about item's text changes with locale; the website item keeps its fixed text
        /// and gets a localized tooltip only.
        /// </summary>
        private void RefreshCaptionItemsLocalized()
        {
            if (_captionAboutItem != null)
            {
                _captionAboutItem.Text = T("ICAN.Main.Caption.About");
                _captionAboutItem.Tooltip = T("ICAN.Main.Caption.AboutTooltip");
            }

            if (_captionWebsiteItem != null)
            {
                _captionWebsiteItem.Tooltip = T("ICAN.Main.Caption.WebsiteTooltip");
            }
        }

        /// <summary>
        /// Normalizes the requested locale with "zh-CN" as the fallback. It does nothing when the
        /// normalized value already equals the current locale, ignoring case, so choosing the
        /// checked item shows no message.
        /// </summary>
        private void TrySetCaptionLanguage(string locale)
        {
            var normalized = IcanLocale.Normalize(locale, "zh-CN");
            if (string.Equals(
                    IcanLocalization.CurrentLocale,
                    normalized,
                    StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Switches the process-wide locale and then informs the user with a localized message.
            IcanLocalization.SetLocale(normalized, true);

            MessageBox.Show(
                this,
                T("ICAN.Common.Msg.LanguageChangedPartial"),
                T("ICAN.Common.Lang.Menu"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Any exception from opening the browser is caught and turned into a warning box instead
        /// of reaching the Windows Forms exception handler.
        /// </summary>
        private void CaptionWebsite_Click(object sender, EventArgs e)
        {
            try
            {
                DalnetorUpdateChecker.OpenUrl("https://www.drive-vendor.example");
            }
            catch
            {
                MessageBox.Show(this,
                    T("ICAN.Common.Msg.BrowserOpenFailed"),
                    T("ICAN.Common.Brand.Hemm"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The thread culture is applied before formatting, so the dialog uses the selected
        /// language. The version here is the full Version.ToString() with all four parts, unlike
        /// the title suffix, and it is an empty string when the assembly has no version.
        /// </summary>
        private void ShowSoftwareHelpDialog()
        {
            IcanLocalization.ApplyCurrentCultureToThread();
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            var ourVersion = ver != null ? ver.ToString() : string.Empty;
            var lines = Ican.F(
                "ICAN.Main.About.Body",
                Environment.NewLine,
                ourVersion,
                "https://www.drive-vendor.example",
                "https://www.drive-vendor.example/Downloads/");
            MessageBox.Show(this, lines, T("ICAN.Main.About.DialogTitle"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>Status bar: analyzer summary; tooltip mirrors the same text for long analyzer-name strings.</summary>
        private void ApplyAnalyzerInfoStatusText(string? textOrNull)
        {
            if (toolStripStatusLabelAnalyzerInfo == null)
            {
                return;
            }

            var trimmed = (textOrNull ?? string.Empty).Trim();
            var display = trimmed.Length > 0 ? trimmed : "—";
            toolStripStatusLabelAnalyzerInfo.Text = display;
            var tip = Ican.F("ICAN.Main.Lbl.AnalyzerInfoToolTipFmt", display);
            toolStripStatusLabelAnalyzerInfo.ToolTipText = tip;
        }

        /// <summary>
        /// Gives the strip and each of its items the form's chrome color and zero padding and
        /// margin; items added later do not get this treatment.
        /// </summary>
        private void ApplyStatusStripChrome()
        {
            if (statusStripMain == null)
            {
                return;
            }

            var chrome = CanOffice2007FormBase.FormBackColor;
            statusStripMain.BackColor = chrome;
            statusStripMain.RenderMode = ToolStripRenderMode.System;
            /* Keep the status bar compact: no strip padding and no item margins. */
            statusStripMain.Padding = Padding.Empty;
            foreach (ToolStripItem item in statusStripMain.Items)
            {
                item.Margin = Padding.Empty;
                item.BackColor = chrome;
            }
        }

        /// <summary>
        /// Reference comparison only clears the cache when the disposed page is that exact
        /// instance; other embedded forms are ignored.
        /// </summary>
        private void WorkspaceHost_EmbeddedFormDisposing(Form embedded)
        {
            if (embedded == null)
            {
                return;
            }

            // The workspace host disposes embedded forms; drop the cached references.
            if (ReferenceEquals(embedded, motionControlForm))
            {
                motionControlForm = null;
            }

            if (ReferenceEquals(embedded, positionLoopForm))
            {
                positionLoopForm = null;
            }
        }

        /// <summary>
        /// Example: "Tool" becomes "Tool V1.2.3"; null or blank gives just "V1.2.3".
        /// </summary>
        private static string WithApplicationDisplayVersion(string? title)
        {
            var t = (title ?? string.Empty).Trim();
            return string.IsNullOrEmpty(t)
                ? ApplicationDisplayVersion
                : t + " " + ApplicationDisplayVersion;
        }

        private void ApplyBuildEditionWindowTitle()
        {
            Text = WithApplicationDisplayVersion(Ican.T("ICAN.Main.Title.Customer"));
        }

        /// <summary>
        /// The designer starts these buttons hidden. Visibility is set here, while the enabled
        /// state is set by the connection and node-assignment methods.
        /// </summary>
        private void ApplyBuildEditionChrome()
        {
            btnCanTrafficLog.Visible = true;
            btnParameter.Visible = true;

            btnSvcStatus1.Visible = true;
            btnSvcClearAlarm.Visible = true;

            btnMotionControl.Visible = true;
            btnPositionLoop.Visible = true;

            btnEncoderZero.Visible = true;
            btnReboot.Visible = true;
            btnUpgrade.Visible = true;
            btnSvcVersion.Visible = true;
            btnBaudRateAdjust.Visible = true;
            btnUpdate.Visible = true;
        }

        /// <summary>
        /// Opens the download page in the browser, with the same failure handling as the caption
        /// website item.
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                DalnetorUpdateChecker.OpenUrl("https://www.drive-vendor.example/Downloads/");
            }
            catch
            {
                MessageBox.Show(this, T("ICAN.Common.Msg.BrowserOpenFailed"),
                    T("ICAN.Common.Brand.Hemm"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>序列号为空时显示「—」。</summary>
        private static string FormatConnectedDeviceCaption(string? serialNumber)
        {
            var s = (serialNumber ?? string.Empty).Trim();
            return s.Length > 0 ? s : "—";
        }

        /// <summary>底栏「分析仪信息」：设备摘要，或型号/序列号，或分析仪类型与序列号。</summary>
        private static string FormatConnectedAnalyzerCaption(ICANFDAnalyzer? analyzer)
        {
            if (analyzer == null)
            {
                return "—";
            }

            if (analyzer is HHSCANFDAnalyzer hhs)
            {
                var dev = (hhs.DeviceInfoSummary ?? string.Empty).Trim();
                if (dev.Length > 0)
                {
                    return dev;
                }

                var model = (hhs.HardwareType ?? string.Empty).Trim();
                var serial = FormatConnectedDeviceCaption(hhs.SerialNumber);
                if (model.Length > 0 && serial != "—")
                {
                    return F("ICAN.Analyzer.Fmt.ModelSerial", model, serial);
                }

                if (model.Length > 0)
                {
                    return model;
                }
            }

            if (analyzer is CXCANFDAnalyzer cx)
            {
                var dev = (cx.DeviceInfoSummary ?? string.Empty).Trim();
                if (dev.Length > 0)
                {
                    return dev;
                }

                var model = (cx.HardwareType ?? string.Empty).Trim();
                var serial = FormatConnectedDeviceCaption(cx.SerialNumber);
                if (model.Length > 0 && serial != "—")
                {
                    return F("ICAN.Analyzer.Fmt.ModelSerial", model, serial);
                }

                if (model.Length > 0)
                {
                    return model;
                }
            }

            var kind = (analyzer.AnalyzerKindCaption ?? string.Empty).Trim();
            var sn = FormatConnectedDeviceCaption(analyzer.SerialNumber);
            if (kind.Length > 0)
            {
                return kind + "  |  " + sn;
            }

            return sn;
        }

        /// <summary>
        /// Offers 500K, 800K and 1M and selects the last entry, so the default arbitration rate is
        /// 1M.
        /// </summary>
        private void PopulateConnectNomBaudCombo()
        {
            comboBoxNomBaud.Items.Clear();
            foreach (uint bps in new[] { 500000, 800000, 1000000 })
                comboBoxNomBaud.Items.Add(FormatNomBaudShort(bps));
            if (comboBoxNomBaud.Items.Count > 0) comboBoxNomBaud.SelectedIndex = comboBoxNomBaud.Items.Count - 1;
        }

        /// <summary>
        /// Offers 1M, 2M, 4M and 5M and selects the first entry, so the default data rate is also
        /// 1M.
        /// </summary>
        private void PopulateConnectDatBaudCombo()
        {
            comboBoxDatBaud.Items.Clear();
            foreach (uint bps in new[] { 1000000, 2000000, 4000000, 5000000 })
                comboBoxDatBaud.Items.Add(FormatNomBaudShort(bps));
            if (comboBoxDatBaud.Items.Count > 0) comboBoxDatBaud.SelectedIndex = 0;
        }

        /// <summary>扫描到的硬件数值的简写（K / M）。</summary>
        private static string FormatVendorScanHardwareValue(uint v)
        {
            if (v == 0)
                return "-";
            if (v >= 1_000_000 && v % 1_000_000 == 0)
                return (v / 1_000_000).ToString(CultureInfo.InvariantCulture) + "M";
            if (v >= 1000 && v % 1000 == 0)
                return (v / 1000).ToString(CultureInfo.InvariantCulture) + "K";
            return v.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Locks the connection controls for the duration of a connect attempt; the success path
        /// and the failure path each unlock their own subset afterwards.
        /// </summary>
        private void PrepareToolbarStateBeforeConnectAttempt()
        {
            btnSearch.Enabled = false;
            btnConnect.Enabled = false;
            btnRelease.Enabled = false;
            comboAnalyzerVendor.Enabled = false;
            comboBoxNomBaud.Enabled = false;
            comboBoxDatBaud.Enabled = false;
            btnAssignNode.Enabled = false;
        }

        /// <summary>
        /// Leaves Search and the baud combos disabled while connected; only Release and the node
        /// and log controls become usable.
        /// </summary>
        private void SetToolbarAfterAnalyzerOpenedSuccessfully()
        {
            btnConnect.Enabled = false;
            comboAnalyzerVendor.Enabled = false;
            btnRelease.Enabled = true;
            btnAssignNode.Enabled = true;
            btnCanTrafficLog.Enabled = true;
            ApplyHostConnectionDependentPanelVisibility();
            // 参数管理不依赖是否已分配节点：离线也可按驱动目录编辑参数
            ApplyParameterCatalogButtonOfflineCapableState();
            ApplyBaudRateAdjustButtonOfflineCapableState();
        }

        /// <summary>
        /// Restores the offline toolbar. Connect is enabled only when the selected vendor row has a
        /// detected device, and every node-dependent button is disabled. Parameter and baud adjust
        /// are then re-evaluated by their own rules.
        /// </summary>
        private void SetToolbarAfterAnalyzerClosed()
        {
            btnSearch.Enabled = true;
            comboAnalyzerVendor.Enabled = true;
            btnConnect.Enabled = SelectedVendorHasDevice();
            btnRelease.Enabled = false;
            btnCanTrafficLog.Enabled = true;
            comboBoxNomBaud.Enabled = true;
            comboBoxDatBaud.Enabled = true;
            btnAssignNode.Enabled = false;
            ApplyParameterCatalogButtonOfflineCapableState();
            btnWaveform.Enabled = false;
            btnSvcStatus1.Enabled = false;
            btnSvcClearAlarm.Enabled = false;
            btnMotionControl.Enabled = false;
            btnPositionLoop.Enabled = false;
            btnEncoderZero.Enabled = false;
            btnReboot.Enabled = false;
            btnUpgrade.Enabled = false;
            btnSvcVersion.Enabled = false;
            btnModelNumber.Enabled = false;
            btnBoardTest.Enabled = false;
            btnDriveTest.Enabled = false;
            btnDriveTest2.Enabled = false;
            btnSpeedFluctuationTest.Enabled = false;
            ApplyBaudRateAdjustButtonOfflineCapableState();
        }

        /// <summary>
        /// Visible parameter button is enabled whether or not an analyzer is open, so the catalog
        /// can be edited offline; nothing in this class turns it off once visible.
        /// </summary>
        private void ApplyParameterCatalogButtonOfflineCapableState()
        {
            if (btnParameter == null || !btnParameter.Visible)
                return;
            btnParameter.Enabled = true;
        }

        /// <summary>
        /// Enabled only when all three hold: the analyzer is open, a radio is checked, and
        /// HostComputer reports a node ID for that drive index. A locally added slot that was never
        /// assigned therefore keeps it disabled. Called after every connection, selection and
        /// assignment change.
        /// </summary>
        private void ApplyBaudRateAdjustButtonOfflineCapableState()
        {
            if (btnBaudRateAdjust == null || !btnBaudRateAdjust.Visible)
                return;
            var canRun = HostComputer != null && HostComputer.Analyzer != null && HostComputer.Analyzer.IsOpen
                && TryGetCurrentDriveIndex(out var driveIndex)
                && HostComputer.GetAssignedNodeId(driveIndex).HasValue;
            btnBaudRateAdjust.Enabled = canRun;
        }

        /// <summary>
        /// Enables the node-scoped toolbar; baud adjust still goes through its own check rather
        /// than being forced on.
        /// </summary>
        private void SetToolbarAfterNodeAssigned()
        {
            btnParameter.Enabled = true;
            btnWaveform.Enabled = true;
            btnSvcStatus1.Enabled = true;
            btnSvcClearAlarm.Enabled = true;

            btnMotionControl.Enabled = true;
            btnPositionLoop.Enabled = true;

            btnEncoderZero.Enabled = true;
            btnReboot.Enabled = true;
            btnUpgrade.Enabled = true;
            btnSvcVersion.Enabled = true;
            btnModelNumber.Enabled = true;
            ApplyBaudRateAdjustButtonOfflineCapableState();

            btnBoardTest.Enabled = true;
            btnDriveTest.Enabled = true;
            btnDriveTest2.Enabled = true;
            btnSpeedFluctuationTest.Enabled = true;
        }

        /// <summary>
        /// Tear-down order matters. The baud handlers are unhooked first. Workspace documents close
        /// next, so the disposing callback can null the cached forms, and any cached form still
        /// alive is then disposed directly. The host is closed before the recorder is detached from
        /// the analyzer. The recorder's capture session is ended before it is disposed. Menus and
        /// the native combo hook are released last.
        /// </summary>
        private void MainForm_FormClosed(object? sender, FormClosedEventArgs e)
        {
            comboBoxNomBaud.SelectedIndexChanged -= ConnectBaudCombos_SelectedIndexChanged;
            comboBoxDatBaud.SelectedIndexChanged -= ConnectBaudCombos_SelectedIndexChanged;
            // Close workspace documents first; <see cref="WorkspaceHost_EmbeddedFormDisposing"/> clears the cached references.
            ClearWorkspaceDocumentTabs(null);
            if (motionControlForm != null)
            {
                if (!motionControlForm.IsDisposed)
                {
                    motionControlForm.Dispose();
                }

                motionControlForm = null;
            }

            if (positionLoopForm != null)
            {
                if (!positionLoopForm.IsDisposed)
                {
                    positionLoopForm.Dispose();
                }

                positionLoopForm = null;
            }

            if (HostComputer != null)
            {
                HostComputer.Close();
                HostComputer = null;
            }

            if (analyzer != null)
            {
                analyzer.TrafficRecorder = null;
            }

            if (canTrafficRecorder != null)
            {
                canTrafficRecorder.EndCaptureSession();
                canTrafficRecorder.Dispose();
                canTrafficRecorder = null;
            }

            if (_analyzerVendorComboListHook != null)
            {
                _analyzerVendorComboListHook.Dispose();
                _analyzerVendorComboListHook = null;
            }

            if (_analyzerVendorRowContextMenu != null)
            {
                _analyzerVendorRowContextMenu.Dispose();
                _analyzerVendorRowContextMenu = null;
            }

            if (_captionLanguageContextMenu != null)
            {
                _captionLanguageContextMenu.Dispose();
                _captionLanguageContextMenu = null;
            }

            if (_driveNodeContextMenu != null)
            {
                _driveNodeContextMenu.Dispose();
                _driveNodeContextMenu = null;
            }
        }

        /// <summary>
        /// Creates the shared recorder. Load runs before Shown, so the recorder exists when the
        /// deferred startup search hands it to the discovery providers.
        /// </summary>
        private void Form_Load(object? sender, EventArgs e)
        {
            // 创建CAN报文记录器
            canTrafficRecorder = new CanTrafficRecorder();

            ApplyHostConnectionDependentPanelVisibility();
            ApplyParameterCatalogButtonOfflineCapableState();
            ApplyBaudRateAdjustButtonOfflineCapableState();
        }

        /// <summary>
        /// BeginInvoke queues the search to run after Shown returns, once the window is on screen.
        /// The flag keeps it to a single startup search.
        /// </summary>
        private void MainForm_Shown(object? sender, EventArgs e)
        {
            if (deferredStartupDeviceSearchPosted)
            {
                return;
            }

            deferredStartupDeviceSearchPosted = true;
            _ = BeginInvoke((Action)RunDeferredStartupDeviceSearch);
        }

        /// <summary>
        /// 首次进入主窗口后自动执行一次搜索，与工具栏「搜索设备」等价；
        /// 仅依赖 <see cref="MainForm_Shown"/> 触发 <c>BeginInvoke</c>，避免从 <c>Form.Load</c> 抢占消息泵。
        /// </summary>
        private async void RunDeferredStartupDeviceSearch()
        {
            await PerformAnalyzerVendorSearchAsync().ConfigureAwait(true);
            ApplyHostConnectionDependentPanelVisibility();
        }

        private async void btnSearch_Click(object sender, EventArgs e)
        {
            await PerformAnalyzerVendorSearchAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Does nothing while an analyzer is open. It locks the controls, reads the arbitration
        /// rate once and drops earlier discovery rows. It then probes all providers on a pool
        /// thread and adds one combo row per discovered channel. Each row's search callback runs
        /// next, then the list is regrouped, repainted and the first row with a device is selected.
        /// The finally block unlocks the controls even if a step throws.
        /// </summary>
        private async Task PerformAnalyzerVendorSearchAsync()
        {
            if (HostComputer?.Analyzer.IsOpen == true)
            {
                return;
            }

            ApplyAnalyzerInfoStatusText(null);
            btnSearch.Enabled = false;
            btnConnect.Enabled = false;
            btnRelease.Enabled = false;
            comboAnalyzerVendor.Enabled = false;
            comboBoxNomBaud.Enabled = false;
            comboBoxDatBaud.Enabled = false;
            try
            {
                // Read before the await, so the whole search uses the rate that was selected when
                // it started.
                var nomBaudForUi = GetSelectedNomBaud();
                // Every row this method adds carries a DiscoveryRow, so a repeated search replaces
                // the earlier results instead of duplicating them.
                RemoveDiscoveryVendorItems();

                // Probe on a thread pool thread; the combo items are updated back on the UI thread.
                var discovered = await Task.Run(() => CollectDiscoveryVendorRowsForSearch()).ConfigureAwait(true);
                foreach (var tuple in discovered)
                {
                    var row = tuple.Row;
                    var catalog = tuple.Catalog;
                    _ = comboAnalyzerVendor.Items.Add(CreateDiscoveryVendorItem(row, nomBaudForUi, catalog));
                }

                // Rows created by CreateDiscoveryVendorItem use SearchDiscoveryDynamicItem, which
                // marks each row that has a DiscoveryRow as found.
                foreach (AnalyzerVendorItem slot in comboAnalyzerVendor.Items)
                {
                    slot.RunSearch?.Invoke(slot, nomBaudForUi);
                }

                // Sorting rebuilds the item list, which clears the selection; the next call then
                // picks a row again.
                SortAnalyzerVendorComboByScannedDeviceCount();
                comboAnalyzerVendor.Invalidate();
                SelectFirstVendorWithDetectedDevice();
            }
            finally
            {
                btnSearch.Enabled = true;
                comboBoxNomBaud.Enabled = true;
                comboBoxDatBaud.Enabled = true;
                comboAnalyzerVendor.Enabled = true;
                btnConnect.Enabled = SelectedVendorHasDevice();
                ApplyParameterCatalogButtonOfflineCapableState();
                ApplyBaudRateAdjustButtonOfflineCapableState();
            }
        }

        /// <remarks>Runs every registered provider in parallel and waits for all of them; a failing provider contributes no rows.</remarks>
        private List<(DiscoveredCanFdChannelRow Row, IReadOnlyList<VendorSupportedDeviceInfo> Catalog)> CollectDiscoveryVendorRowsForSearch()
        {
            var discoveryBauds = CanFdDiscoveryDefaults.ArbitrationAndDataBaudCandidates;
            var regs = _canFdDiscoveryRegistrations;
            var recorder = canTrafficRecorder;
            var acc = new List<(DiscoveredCanFdChannelRow Row, IReadOnlyList<VendorSupportedDeviceInfo> Catalog)>();
            if (regs == null || regs.Length == 0)
            {
                return acc;
            }

            var tasks = new Task<List<(DiscoveredCanFdChannelRow Row, IReadOnlyList<VendorSupportedDeviceInfo> Catalog)>>[regs.Length];
            for (int slot = 0; slot < regs.Length; slot++)
            {
                // The copy is needed because a for-loop variable is shared across iterations. A
                // lambda reading regs[slot] could run after slot has advanced, for example to
                // regs.Length, and index past the end.
                var regCopy = regs[slot];
                tasks[slot] = Task.Run(() =>
                {
                    try
                    {
                        // Each provider gets the shared bit-rate candidates and the recorder, plus
                        // the two fixed numeric arguments as given.
                        var chunk = regCopy.Provider.DiscoverChannels(discoveryBauds, 260, 35, recorder);
                        var mapped = new List<(DiscoveredCanFdChannelRow Row, IReadOnlyList<VendorSupportedDeviceInfo> Catalog)>(chunk.Count);
                        foreach (var r in chunk)
                        {
                            mapped.Add((r, regCopy.SupportCatalog));
                        }

                        return mapped;
                    }
                    catch
                    {
                        // A provider that throws adds no rows instead of failing the whole search.
                        return new List<(DiscoveredCanFdChannelRow Row, IReadOnlyList<VendorSupportedDeviceInfo> Catalog)>();
                    }
                });
            }

            // Blocks this pool thread, not the UI thread, until every provider has finished.
            Task.WaitAll(tasks);
            foreach (var t in tasks)
            {
                acc.AddRange(t.Result);
            }

            return acc;
        }

        /// <summary>
        /// Needs a selected row with a detected device and ignores the click while already
        /// connected. It closes any previous session, builds a new analyzer from the row's factory
        /// and device index, attaches the recorder, and reuses or creates HostComputer before
        /// opening at the two selected rates. On success it refreshes the status bar, drive slots,
        /// toolbar and open pages. On failure it reports the error and restores the offline
        /// toolbar.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            if (!TryGetSelectedVendorItem(out var item) || !item.DeviceFound)
            {
                MessageBox.Show(
                    T("ICAN.Main.Msg.SearchAnalyzerFirst"),
                    T("ICAN.Common.Msg.Prompt"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            if (HostComputer?.Analyzer.IsOpen == true)
            {
                return;
            }

            // Both rates are read before the controls are locked; an unparsable selection falls
            // back to 1M.
            var nomBaud = GetSelectedNomBaud();
            var datBaud = GetSelectedDatBaud();
            PrepareToolbarStateBeforeConnectAttempt();

            // A kept HostComputer from an earlier session is closed and the old analyzer detached
            // from the recorder before the new analyzer replaces it.
            if (HostComputer != null)
            {
                HostComputer.Close();
                if (analyzer != null)
                {
                    analyzer.TrafficRecorder = null;
                }
            }

            // Stores the device index from the chosen row, which the factory uses to build the
            // analyzer.
            analyzerDevIndex = item.ConnectionDevIndex;
            var newAnalyzer = item.Create(analyzerDevIndex);
            // The recorder is attached before Open; it is assigned again after a successful open.
            newAnalyzer.TrafficRecorder = canTrafficRecorder;

            if (HostComputer == null)
            {
                HostComputer = new HostComputer(newAnalyzer);
            }
            else
            {
                HostComputer.ReplaceAnalyzer(newAnalyzer);
            }

            analyzer = newAnalyzer;
            if (HostComputer.Open(nomBaud, datBaud))
            {
                ApplyAnalyzerInfoStatusText(FormatConnectedAnalyzerCaption(HostComputer.Analyzer));
                // Pre-fills drive slots from the node IDs that answered during discovery, before
                // the toolbar and tab titles are refreshed.
                TryApplyDiscoveryPreseed(item);
                SetToolbarAfterAnalyzerOpenedSuccessfully();
                analyzer.TrafficRecorder = canTrafficRecorder;
                SyncCanTrafficRecorderAnalyzerCaption();
                EnsureCanTrafficLogCapturingIfTabOpen();
                // Adds a radio for each drive index HostComputer already reports as assigned, and
                // moves the selection to the lowest one if the current radio is not among them.
                RefreshAllDriveTabTitlesFromHost();
                if (TryGetCurrentDriveIndex(out var afterOpenIdIdx))
                {
                    RefreshDriveIdentityLabels(afterOpenIdIdx);
                }

                // Pages that are already open are told the connection is up; they are not
                // recreated.
                if (motionControlForm != null && !motionControlForm.IsDisposed)
                {
                    motionControlForm.ApplyConnectionState(true);
                }

                if (positionLoopForm != null && !positionLoopForm.IsDisposed)
                {
                    positionLoopForm.ApplyConnectionState(true);
                }
            }
            else
            {
                _ = MessageBox.Show(T("ICAN.Main.Msg.AnalyzerNotConnected"), T("ICAN.Common.Msg.Prompt"));
                SetToolbarAfterAnalyzerClosed();
                ApplyHostConnectionDependentPanelVisibility();
            }
        }

        /// <summary>
        /// Uses the selected item's text, or the combo text when nothing is selected. It tries the
        /// shorthand table first ("2M" gives 2000000), then a plain invariant integer ("250000"
        /// gives 250000), and returns the fallback for null, blank or unparsable text.
        /// </summary>
        private static uint ParseBaudComboSelection(ComboBoxEx? combo, uint fallback)
        {
            if (combo == null)
            {
                return fallback;
            }

            var txt = combo.SelectedItem != null ? combo.SelectedItem.ToString() : combo.Text;
            if (string.IsNullOrWhiteSpace(txt))
            {
                return fallback;
            }

            txt = txt.Trim();
            if (TryParseConnectBaudShorthand(txt, out var shortU))
            {
                return shortU;
            }

            if (uint.TryParse(txt, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
            {
                return parsed;
            }

            return fallback;
        }

        /// <summary>
        /// Case-insensitive after trimming, so "2m" gives 2000000. It only knows the six rates the
        /// combos offer and returns false with 0 for anything else.
        /// </summary>
        private static bool TryParseConnectBaudShorthand(string text, out uint bps)
        {
            bps = 0;
            switch ((text ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "500K":
                    bps = 500000;
                    return true;
                case "800K":
                    bps = 800000;
                    return true;
                case "1M":
                    bps = 1000000;
                    return true;
                case "2M":
                    bps = 2000000;
                    return true;
                case "4M":
                    bps = 4000000;
                    return true;
                case "5M":
                    bps = 5000000;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Falls back to 1M when the combo text cannot be read.
        /// </summary>
        private uint GetSelectedNomBaud()
        {
            return ParseBaudComboSelection(comboBoxNomBaud, 1000000u);
        }

        private uint GetSelectedDatBaud()
        {
            return ParseBaudComboSelection(comboBoxDatBaud, 1000000u);
        }

        /// <summary>
        /// Clears the combo, fills the four support catalogs and registers one discovery provider
        /// per catalog. It then binds the owner-draw, selection, drop-down and right-click
        /// handlers. The combo stays empty until a search adds rows.
        /// </summary>
        private void InitAnalyzerVendorCombo()
        {
            comboAnalyzerVendor.Items.Clear();
            hhscanVendorSupportCatalog = new[]
            {
                new VendorSupportedDeviceInfo(
                    "禾华盛 HHSCAN USB CANFD 分析仪（FD 接口，以随货硬件铭牌为准）",
                    "HHSCAN\\FD分析仪.png"),
                new VendorSupportedDeviceInfo(
                    "禾华盛 HHSCAN 系列其它型号（以说明书与供货合同为准）",
                    null)
            };
            zqwlVendorSupportCatalog = new[]
            {
                new VendorSupportedDeviceInfo(
                    "智嵌 ZQWL-UCANFD-100K（USB CANFD，100K 规格）",
                    "ZQWL\\UCANFD-100K.png"),
                new VendorSupportedDeviceInfo(
                    "智嵌物联同系列扩展型号（以官网与随货铭牌为准）",
                    null)
            };
            slcanVendorSupportCatalog = new[]
            {
                new VendorSupportedDeviceInfo(
                    "SLCAN / Lawicel 兼容串口 CAN（FD）适配器（多品牌通用，以硬件说明书为准）",
                    null),
                new VendorSupportedDeviceInfo(
                    "常见为 USB 转串口后接 CAN 模块；需固件支持扩展 d 命令与 CAN FD。",
                    null)
            };
            cxcanVendorSupportCatalog = new[]
            {
                new VendorSupportedDeviceInfo(
                    "珠海创芯 USBCANFD-100U / MINI / 200U（ControlCANFD.dll，以随货铭牌为准）",
                    null),
                new VendorSupportedDeviceInfo(
                    "二次开发库见程序目录 Common\\Device\\CXCAN。",
                    null)
            };
            // The final combo order comes from SortAnalyzerVendorComboByScannedDeviceCount, so
            // this order only decides how discovered rows arrive before sorting.
            _canFdDiscoveryRegistrations = new[]
            {
                new CanFdDiscoveryRegistration
                {
                    Provider = new HhscanCanFdDiscoveryProvider(),
                    SupportCatalog = hhscanVendorSupportCatalog
                },
                new CanFdDiscoveryRegistration
                {
                    Provider = new ZqwlCanFdDiscoveryProvider(),
                    SupportCatalog = zqwlVendorSupportCatalog
                },
                new CanFdDiscoveryRegistration
                {
                    Provider = new SlcanCanFdDiscoveryProvider(),
                    SupportCatalog = slcanVendorSupportCatalog
                },
                new CanFdDiscoveryRegistration
                {
                    Provider = new CXCANFDDiscoveryProvider(),
                    SupportCatalog = cxcanVendorSupportCatalog
                }
            };
            comboAnalyzerVendor.DisplayMember = nameof(AnalyzerVendorItem.DisplayName);
            comboAnalyzerVendor.DrawItem += ComboAnalyzerVendor_DrawItem;
            comboAnalyzerVendor.SelectedIndexChanged += ComboAnalyzerVendor_SelectedIndexChanged;
            comboAnalyzerVendor.DropDown += ComboAnalyzerVendor_DropDown;
            comboAnalyzerVendor.DropDownClosed += ComboAnalyzerVendor_DropDownClosed;
            comboAnalyzerVendor.MouseDown += ComboAnalyzerVendor_MouseDown;
        }

        /// <summary>
        /// The hook object is created once and reattached to the list window every time the list
        /// opens, since the list handle is only valid while it is dropped down.
        /// </summary>
        private void ComboAnalyzerVendor_DropDown(object? sender, EventArgs e)
        {
            _analyzerVendorComboListHook ??= new AnalyzerVendorComboListNativeHook(
                comboAnalyzerVendor,
                OnAnalyzerVendorListRightClickItemIndex);
            _analyzerVendorComboListHook.AttachToComboList();
        }

        /// <summary>
        /// Releases the list handle when the list closes; the hook object is kept for the next
        /// drop-down and disposed in FormClosed.
        /// </summary>
        private void ComboAnalyzerVendor_DropDownClosed(object? sender, EventArgs e)
        {
            _analyzerVendorComboListHook?.ReleaseListHandle();
        }

        /// <summary>
        /// A right-click on the closed combo opens the menu for the selected row at the click
        /// point. While the list is open the native hook handles right-clicks instead, and with no
        /// selection nothing happens.
        /// </summary>
        private void ComboAnalyzerVendor_MouseDown(object? sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            if (comboAnalyzerVendor.DroppedDown)
            {
                return;
            }

            var idx = comboAnalyzerVendor.SelectedIndex;
            if (idx < 0)
            {
                return;
            }

            ShowAnalyzerVendorRowContextMenu(idx, comboAnalyzerVendor.PointToScreen(e.Location));
        }

        /// <summary>
        /// Called by the native hook with the row under the mouse; the menu opens at the cursor.
        /// </summary>
        private void OnAnalyzerVendorListRightClickItemIndex(int itemIndex)
        {
            ShowAnalyzerVendorRowContextMenu(itemIndex, Cursor.Position);
        }

        /// <summary>
        /// Built once with a single item; it is not retranslated when the locale changes.
        /// </summary>
        private void EnsureAnalyzerVendorRowContextMenu()
        {
            if (_analyzerVendorRowContextMenu != null)
            {
                return;
            }

            _analyzerVendorRowContextMenu = new ContextMenuStrip();
            var miView = new ToolStripMenuItem(T("ICAN.Main.Action.ViewSupportedDevices"));
            miView.Click += AnalyzerVendorRowContextMenu_ViewDevices_Click;
            _analyzerVendorRowContextMenu.Items.Add(miView);
        }

        /// <summary>
        /// The index is checked against the current item count, since a search may have shrunk the
        /// list after the menu opened. The dialog title uses the discovery row's caption when
        /// present, otherwise the base vendor name.
        /// </summary>
        private void AnalyzerVendorRowContextMenu_ViewDevices_Click(object? sender, EventArgs e)
        {
            var idx = _analyzerVendorRowContextMenuItemIndex;
            if (idx < 0 || idx >= comboAnalyzerVendor.Items.Count)
            {
                return;
            }

            if (!(comboAnalyzerVendor.Items[idx] is AnalyzerVendorItem item))
            {
                return;
            }

            var windowTitle = item.DiscoveryRow != null && !string.IsNullOrEmpty(item.DiscoveryRow.VendorSupportMenuCaption)
                ? item.DiscoveryRow.VendorSupportMenuCaption!
                : item.BaseVendorName;
            using (var f = new AnalyzerVendorSupportedDevicesForm(windowTitle, item.SupportedDevices))
            {
                f.ShowDialog(this);
            }
        }

        /// <summary>
        /// The index is stored before the menu shows, so the click handler knows which row it
        /// belongs to.
        /// </summary>
        private void ShowAnalyzerVendorRowContextMenu(int itemIndex, Point screenLocation)
        {
            _analyzerVendorRowContextMenuItemIndex = itemIndex;
            EnsureAnalyzerVendorRowContextMenu();
            _analyzerVendorRowContextMenu!.Show(screenLocation);
        }

        /// <summary>
        /// Rows without a detected device are drawn in the system gray text color. Found rows use
        /// the highlight text color when selected and the combo's fore color otherwise. Indices
        /// outside the list only get background and focus drawing.
        /// </summary>
        private void ComboAnalyzerVendor_DrawItem(object? sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0 || e.Index >= comboAnalyzerVendor.Items.Count)
            {
                e.DrawFocusRectangle();
                return;
            }

            if (!(comboAnalyzerVendor.Items[e.Index] is AnalyzerVendorItem row))
            {
                e.DrawFocusRectangle();
                return;
            }

            var color = row.DeviceFound
                ? (e.State & DrawItemState.Selected) == DrawItemState.Selected
                    ? SystemColors.HighlightText
                    : comboAnalyzerVendor.ForeColor
                : SystemColors.GrayText;
            TextRenderer.DrawText(
                e.Graphics,
                row.DisplayName,
                e.Font,
                e.Bounds,
                color,
                TextFormatFlags.VerticalCenter);
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// While connected, changing the selection does not move analyzerDevIndex. It only updates
        /// the connection index and the Connect button while offline.
        /// </summary>
        private void ComboAnalyzerVendor_SelectedIndexChanged(object? sender, EventArgs e)
        {
            // 已打开分析仪时不随下拉选择更改连接索引
            if (HostComputer?.Analyzer.IsOpen == true)
            {
                return;
            }

            if (TryGetSelectedVendorItem(out var item))
            {
                analyzerDevIndex = item.ConnectionDevIndex;
            }

            btnConnect.Enabled = SelectedVendorHasDevice();
        }

        private bool TryGetSelectedVendorItem(out AnalyzerVendorItem? item)
        {
            item = comboAnalyzerVendor.SelectedItem as AnalyzerVendorItem;
            return item != null;
        }

        private bool SelectedVendorHasDevice()
        {
            return TryGetSelectedVendorItem(out var item) && item!.DeviceFound;
        }

        /// <summary>
        /// Selects the first row with a detected device. If none is found, it selects row 0 only
        /// when nothing is selected; after a search the sort has already cleared the selection, so
        /// row 0 is chosen.
        /// </summary>
        private void SelectFirstVendorWithDetectedDevice()
        {
            for (var i = 0; i < comboAnalyzerVendor.Items.Count; i++)
            {
                if (comboAnalyzerVendor.Items[i] is AnalyzerVendorItem item && item.DeviceFound)
                {
                    comboAnalyzerVendor.SelectedIndex = i;
                    return;
                }
            }

            if (comboAnalyzerVendor.Items.Count > 0 && comboAnalyzerVendor.SelectedIndex < 0)
            {
                comboAnalyzerVendor.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Marks any row backed by a discovery result as found, because having a result means a
        /// device answered; rows without a DiscoveryRow are left unchanged.
        /// </summary>
        private static void SearchDiscoveryDynamicItem(AnalyzerVendorItem slot, uint nomBaud)
        {
            if (slot.DiscoveryRow == null)
            {
                return;
            }
            slot.DeviceFound = true;
        }

        /// <summary>
        /// Groups rows by physical device (see GetDiscoveryDeviceGroupKey) and orders the channels
        /// within each group by their channel index. Groups are ordered by their highest sort
        /// score, descending, with ties broken by ordinal key. For example, a group whose channels
        /// score 0 and 5 goes before a group scoring 3. The items are then re-added in that order.
        /// </summary>
        private void SortAnalyzerVendorComboByScannedDeviceCount()
        {
            var visible = new List<AnalyzerVendorItem>(comboAnalyzerVendor.Items.Count);
            foreach (var o in comboAnalyzerVendor.Items)
            {
                if (o is AnalyzerVendorItem slot)
                {
                    visible.Add(slot);
                }
            }

            // Group by physical device, order channels within a group, then order groups by their best sort score (descending) and group key.
            var groups = new List<List<AnalyzerVendorItem>>();
            foreach (var grouped in visible.GroupBy(GetDiscoveryDeviceGroupKey))
            {
                var list = grouped.OrderBy(GetDiscoveryChannelOrder).ToList();
                groups.Add(list);
            }

            groups.Sort((ga, gb) =>
            {
                // The maximum starts at 0, so negative scores rank the same as 0.
                var maxA = 0;
                for (var si = 0; si < ga.Count; si++)
                {
                    var score = ga[si].GetSortScore();
                    if (score > maxA)
                    {
                        maxA = score;
                    }
                }

                var maxB = 0;
                for (var si = 0; si < gb.Count; si++)
                {
                    var score = gb[si].GetSortScore();
                    if (score > maxB)
                    {
                        maxB = score;
                    }
                }

                var cmp = maxB.CompareTo(maxA);
                if (cmp != 0)
                {
                    return cmp;
                }

                return string.Compare(
                    GetDiscoveryDeviceGroupKey(ga[0]),
                    GetDiscoveryDeviceGroupKey(gb[0]),
                    StringComparison.Ordinal);
            });

            // Clearing the items also clears the combo's selection.
            comboAnalyzerVendor.Items.Clear();
            foreach (var group in groups)
            {
                foreach (var slot in group)
                {
                    comboAnalyzerVendor.Items.Add(slot);
                }
            }
        }

        /// <summary>
        /// A non-discovery row uses its base name. A discovery row joins its menu caption (or base
        /// name) and its serial, with the text from the last " CH" onward removed, so "SN1 CH1" and
        /// "SN1 CH2" fall into one group. The U+001E separator keeps caption "AB" with serial "C"
        /// apart from caption "A" with serial "BC".
        /// </summary>
        private static string GetDiscoveryDeviceGroupKey(AnalyzerVendorItem? item)
        {
            if (item == null)
            {
                return string.Empty;
            }

            if (item.DiscoveryRow == null)
            {
                return item.BaseVendorName ?? string.Empty;
            }

            var r = item.DiscoveryRow;
            var key = r.VendorSupportMenuCaption ?? item.BaseVendorName ?? string.Empty;
            var serial = r.AnalyzerSerial ?? string.Empty;
            var chIdx = serial.LastIndexOf(" CH", StringComparison.OrdinalIgnoreCase);
            if (chIdx >= 0)
            {
                serial = serial.Substring(0, chIdx);
            }

            return key + '\u001E' + serial;
        }

        /// <summary>
        /// Non-discovery rows sort as channel 0.
        /// </summary>
        private static int GetDiscoveryChannelOrder(AnalyzerVendorItem? item)
        {
            if (item == null || item.DiscoveryRow == null)
            {
                return 0;
            }

            return item.DiscoveryRow.ChannelIndexInInstance;
        }

        private void RemoveDiscoveryVendorItems()
        {
            // Walks backwards, so RemoveAt does not shift rows that are still to be visited.
            for (var i = comboAnalyzerVendor.Items.Count - 1; i >= 0; i--)
            {
                if (comboAnalyzerVendor.Items[i] is AnalyzerVendorItem item && item.DiscoveryRow != null)
                {
                    comboAnalyzerVendor.Items.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Turns one discovered channel into a combo row. The row's own factory is used when
        /// present; otherwise the default analyzer class is built with Index set to the device
        /// index. The connection index and sort score come from the row. The display line and the
        /// found flag are set before the row is returned.
        /// </summary>
        private AnalyzerVendorItem CreateDiscoveryVendorItem(
            DiscoveredCanFdChannelRow row,
            uint nomBaudUi,
            IReadOnlyList<VendorSupportedDeviceInfo> supportCatalog)
        {
            var factory = row.CreateAnalyzer ?? (idx => new HHSCANFDAnalyzer { Index = idx });
            var item = new AnalyzerVendorItem(
                row.ChannelDisplayLabel ?? string.Empty,
                SearchDiscoveryDynamicItem,
                factory,
                supportCatalog)
            {
                DiscoveryRow = row,
                ConnectionDevIndex = row.GlobalDevIndex,
                ScannedDeviceCount = row.SortActivityScore,
                PerDevicePlcks = new uint[0]
            };
            item.RefreshDiscoveryLineSummary();
            SearchDiscoveryDynamicItem(item, nomBaudUi);
            return item;
        }

        /// <summary>
        /// While offline, a change of either baud combo re-runs the search callback of every
        /// discovery row, repaints and re-evaluates Connect. It is ignored once connected.
        /// </summary>
        private void ConnectBaudCombos_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (HostComputer?.Analyzer.IsOpen == true)
            {
                return;
            }

            var nomBaud = GetSelectedNomBaud();
            foreach (AnalyzerVendorItem slot in comboAnalyzerVendor.Items)
            {
                if (slot.DiscoveryRow != null)
                {
                    slot.RunSearch?.Invoke(slot, nomBaud);
                }
            }

            comboAnalyzerVendor.Invalidate();
            btnConnect.Enabled = SelectedVendorHasDevice();
        }

        /// <summary>
        /// Prefers the non-empty responder list stored under the exact selected rate. Otherwise it
        /// takes the non-empty list whose rate is closest. For example, with 500000 holding nodes,
        /// 1000000 empty and 800000 selected, the 500000 list is used. Ties keep the dictionary's
        /// enumeration order.
        /// </summary>
        private static bool TryGetDiscoveryRespondersForSelectedNomBaud(
            DiscoveredCanFdChannelRow row,
            uint nomBaud,
            out List<byte>? nodes)
        {
            nodes = null;
            if (row == null || row.RespondersByArbitrationAndDataBaud.Count == 0)
            {
                return false;
            }

            if (row.RespondersByArbitrationAndDataBaud.TryGetValue(nomBaud, out nodes) && nodes != null && nodes.Count > 0)
            {
                return true;
            }

            // Otherwise use the non-empty responder list whose bit rate is closest to the selected one.
            var ranked = row.RespondersByArbitrationAndDataBaud
                .Where(static kv => kv.Value != null && kv.Value.Count > 0)
                .OrderBy(kv => Math.Abs((long)kv.Key - nomBaud))
                .ToList();
            if (ranked.Count == 0)
            {
                return false;
            }

            nodes = ranked[0].Value;
            return true;
        }

        /// <summary>
        /// After a successful open, fills drive slots 0, 1, 2 and so on with the valid, distinct
        /// node IDs that answered during discovery, in ascending order. For example, responders [5,
        /// 3, 5, 0] become [3, 5], so slot 0 is node 3 and slot 1 is node 5. It then selects slot
        /// 0. It does nothing when the row has no discovery data or no usable IDs.
        /// </summary>
        private void TryApplyDiscoveryPreseed(AnalyzerVendorItem? item)
        {
            if (item == null || item.DiscoveryRow == null)
            {
                return;
            }

            var nomBaud = GetSelectedNomBaud();
            if (!TryGetDiscoveryRespondersForSelectedNomBaud(item.DiscoveryRow, nomBaud, out var responders) ||
                responders == null ||
                responders.Count == 0)
            {
                return;
            }

            // Keeps only IDs in 1..254, removes duplicates and sorts ascending, so slot numbers
            // follow node ID order.
            var sortedIds = responders
                .Where(static n => n != 0xFF && n >= MinNodeId && n <= MaxNodeId)
                .Distinct()
                .OrderBy(static n => n)
                .ToList();
            if (sortedIds.Count == 0)
            {
                return;
            }

            var dri = 0;
            foreach (var nid in sortedIds)
            {
                HostComputer!.PreseedDriveSlotFromDiscovery(dri, nid);
                nodeIdByDriveIndex[dri] = nid;
                EnsureDriveTab(dri, nid);
                dri++;
            }

            SelectTabForDriveIndex(0);
            ApplyNodeAssignmentDependentToolbarState();
        }

        /// <summary>
        /// Six rates have fixed names. Other whole multiples of 1M become "nM", so 3000000 gives
        /// "3M", and anything else is printed as plain digits, so 250000 gives "250000". The combos
        /// only hold values from the six named cases, and TryParseConnectBaudShorthand reads those
        /// back.
        /// </summary>
        private static string FormatNomBaudShort(uint nomBaud)
        {
            if (nomBaud == 500_000)
                return "500K";
            if (nomBaud == 800_000)
                return "800K";
            if (nomBaud == 1_000_000)
                return "1M";
            if (nomBaud == 2_000_000)
                return "2M";
            if (nomBaud == 4_000_000)
                return "4M";
            if (nomBaud == 5_000_000)
                return "5M";
            if (nomBaud >= 1_000_000 && nomBaud % 1_000_000 == 0)
                return (nomBaud / 1_000_000).ToString(CultureInfo.InvariantCulture) + "M";
            return nomBaud.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Goes offline in a fixed order. It resets the status text and toolbar and tells cached
        /// pages the link is down. It closes every workspace document except the CAN log tab, if
        /// that is open. It then detaches the recorder and syncs its caption, and closes
        /// HostComputer while keeping the instance. Finally it clears all drive radios and slot
        /// maps and re-applies toolbar and panel state.
        /// </summary>
        private void btnRelease_Click(object sender, EventArgs e)
        {
            ApplyAnalyzerInfoStatusText(null);
            SetToolbarAfterAnalyzerClosed();
            if (motionControlForm != null && !motionControlForm.IsDisposed)
            {
                motionControlForm.ApplyConnectionState(false);
            }

            if (positionLoopForm != null && !positionLoopForm.IsDisposed)
            {
                positionLoopForm.ApplyConnectionState(false);
            }

            var keepCan = IsWorkspaceDocumentTabOpen(WorkspaceDocumentKeyCanTrafficLog);
            ClearWorkspaceDocumentTabs(keepCan ? WorkspaceDocumentKeyCanTrafficLog : null);
            if (analyzer != null)
            {
                analyzer.TrafficRecorder = null;
            }

            SyncCanTrafficRecorderAnalyzerCaption();
            if (HostComputer != null)
            {
                HostComputer.Close();
            }

            ClearDriveTabs();
            lastTabDriveIndex = -1;
            ApplyNodeAssignmentDependentToolbarState();
            ApplyHostConnectionDependentPanelVisibility();
            ApplyBaudRateAdjustButtonOfflineCapableState();
        }

        /// <summary>
        /// Online means HostComputer's analyzer exists and is open. The status strip and the model
        /// and production labels are shown only then, and the status text is cleared while offline.
        /// </summary>
        private void ApplyHostConnectionDependentPanelVisibility()
        {
            bool online = HostComputer?.Analyzer != null && HostComputer.Analyzer.IsOpen;
            if (statusStripMain != null)
            {
                statusStripMain.Visible = online;
            }

            if (toolStripStatusLabelAnalyzerCaption != null)
            {
                toolStripStatusLabelAnalyzerCaption.Visible = online;
            }

            if (toolStripStatusLabelAnalyzerInfo != null)
            {
                toolStripStatusLabelAnalyzerInfo.Visible = online;
            }

            if (online)
            {
                RefreshAnalyzerInfoStatusFromHost();
            }
            else
            {
                ApplyAnalyzerInfoStatusText(null);
            }

            if (lblDriveModel != null)
            {
                lblDriveModel.Visible = online;
            }

            if (lblProductionNo != null)
            {
                lblProductionNo.Visible = online;
            }
        }

        /// <summary>
        /// Only the two analyzer types checked here keep a localized device summary that must be
        /// rebuilt after a language change.
        /// </summary>
        private void RefreshConnectedAnalyzerLocalizedSummary()
        {
            if (HostComputer?.Analyzer is CXCANFDAnalyzer cx)
            {
                cx.RefreshLocalizedDeviceInfoSummary();
            }
            else if (HostComputer?.Analyzer is HHSCANFDAnalyzer hhs)
            {
                hhs.RefreshLocalizedDeviceInfoSummary();
            }

            RefreshAnalyzerInfoStatusFromHost();
        }

        /// <summary>
        /// Leaves the status text alone when offline; ApplyHostConnectionDependentPanelVisibility
        /// clears it in that case.
        /// </summary>
        private void RefreshAnalyzerInfoStatusFromHost()
        {
            if (HostComputer?.Analyzer == null || !HostComputer.Analyzer.IsOpen)
            {
                return;
            }

            ApplyAnalyzerInfoStatusText(FormatConnectedAnalyzerCaption(HostComputer.Analyzer));
        }

        /// <summary>
        /// Concatenates year (2 digits), month (2), production order (4) and serial (5), each
        /// zero-padded. For example, 24, 3, 12, 345 gives "2403001200345". The widths are minimums,
        /// so a year of 100 adds a digit.
        /// </summary>
        private string FormatDriveProductionNumber(byte year, byte month, ushort productionOrder, ushort serialNumber)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0:D2}{1:D2}{2:D4}{3:D5}",
                year,
                month,
                productionOrder,
                serialNumber);
        }

        /// <summary>
        /// Any background identity read started before this bump finds a changed generation and
        /// discards its result.
        /// </summary>
        private void InvalidateDriveIdentityRefresh()
        {
            _driveIdentityRefreshGeneration++;
        }

        private void ResetDriveIdentityLabels()
        {
            lblDriveModel.Text = T("ICAN.Main.Lbl.ModelEmpty");
            lblProductionNo.Text = T("ICAN.Main.Lbl.ProductionNoEmpty");
        }

        /// <summary>
        /// Resets the labels to placeholders and bumps the generation every time. Only when the
        /// analyzer is open and the drive index has an assigned node does it start a background
        /// read. The result is posted back to the UI thread and applied only if the form is alive,
        /// the generation is unchanged and the same drive is still checked, so a slow reply never
        /// labels a different drive.
        /// </summary>
        private void RefreshDriveIdentityLabels(int driveIndex)
        {
            var hc = HostComputer;
            if (hc == null || !hc.Analyzer.IsOpen)
            {
                InvalidateDriveIdentityRefresh();
                ResetDriveIdentityLabels();
                return;
            }

            if (!hc.GetAssignedNodeId(driveIndex).HasValue)
            {
                InvalidateDriveIdentityRefresh();
                ResetDriveIdentityLabels();
                return;
            }

            InvalidateDriveIdentityRefresh();
            ResetDriveIdentityLabels();
            // Captured after the bump, so this request owns the new generation value.
            var generation = _driveIdentityRefreshGeneration;
            int requestedDriveIndex = driveIndex;
            _ = Task.Run(() =>
            {
                // "-" stays in place when the read fails or reports no data.
                var modelText = "-";
                var productionText = "-";
                try
                {
                    // The read returns month before year, while FormatDriveProductionNumber takes
                    // year first; the arguments are mapped accordingly.
                    if (hc.ReadDriverModel(requestedDriveIndex, out byte productionMonth, out byte productionYear, out ushort productionOrder, out ushort serialNumber, out string model))
                    {
                        if (!string.IsNullOrWhiteSpace(model))
                        {
                            modelText = model.Trim();
                        }

                        productionText = FormatDriveProductionNumber(productionYear, productionMonth, productionOrder, serialNumber);
                    }
                }
                catch (InvalidOperationException)
                {
                    // The analyzer may have been closed while the background task is reading.
                }

                var capturedModel = modelText;
                var capturedProd = productionText;
                try
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    // BeginInvoke throws InvalidOperationException when the window handle no
                    // longer exists, which the surrounding catch absorbs.
                    BeginInvoke(new Action(() =>
                    {
                        if (IsDisposed)
                        {
                            return;
                        }

                        if (generation != _driveIdentityRefreshGeneration)
                        {
                            // A newer switch or analyzer session owns this pane; never stamp the wrong drive.
                            return;
                        }

                        if (!TryGetCurrentDriveIndex(out var currentDriveIndex) || currentDriveIndex != requestedDriveIndex)
                        {
                            return;
                        }

                        lblDriveModel.Text = F("ICAN.Main.Lbl.ModelFmt", capturedModel);
                        lblProductionNo.Text = F("ICAN.Main.Lbl.ProductionNoFmt", capturedProd);
                    }));
                }
                catch (InvalidOperationException)
                {
                }
            });
        }

        internal HostComputer? GetHostComputer()
        {
            return HostComputer;
        }

        /// <summary>
        /// Returns the Tag of the first checked radio whose Tag is a non-negative int; false with
        /// -1 when no radio is checked. Internal, so other classes in the assembly can ask for the
        /// current drive too.
        /// </summary>
        internal bool TryGetCurrentDriveIndex(out int driveIndex)
        {
            driveIndex = -1;
            if (flowLayoutPanelDriveRadios == null)
            {
                return false;
            }

            foreach (Control c in flowLayoutPanelDriveRadios.Controls)
            {
                if (!(c is RadioButton rb) || !rb.Checked)
                {
                    continue;
                }

                if (rb.Tag is int n && n >= 0)
                {
                    driveIndex = n;
                    return true;
                }
            }

            return false;
        }

        private void ApplyWorkspaceHostedActiveStates()
        {
            workspaceHost?.ApplyHostedActiveStates();
        }

        /// <summary>
        /// Does nothing when the host is missing, the key is empty or there is no factory. It stops
        /// when WorkspaceHost declines to open the document. Opening the global CAN log key also
        /// starts capture into that tab.
        /// </summary>
        private void ActivateWorkspaceDocument(string? key, string tabTitle, Func<Form>? createForm)
        {
            if (workspaceHost == null || string.IsNullOrEmpty(key) || createForm == null)
            {
                return;
            }

            if (!workspaceHost.TryOpenDocument(key, tabTitle, createForm, this))
            {
                return;
            }

            if (key.Equals(WorkspaceDocumentKeyCanTrafficLog, StringComparison.Ordinal))
            {
                EnsureCanTrafficLogCapturingIfTabOpen();
            }
        }

        /// <summary>Starts capturing into the global CAN log tab if it is open.</summary>
        private void EnsureCanTrafficLogCapturingIfTabOpen()
        {
            workspaceHost?.EnsureCanTrafficLogCapturingIfOpen(WorkspaceDocumentKeyCanTrafficLog);
        }

        /// <summary>Sets the recorder's source caption to the currently open analyzer (empty when offline).</summary>
        private void SyncCanTrafficRecorderAnalyzerCaption()
        {
            if (canTrafficRecorder == null)
            {
                return;
            }

            var cap = string.Empty;
            if (HostComputer?.Analyzer != null && HostComputer.Analyzer.IsOpen)
            {
                cap = CanTrafficLogSourceFormatting.Format(HostComputer.Analyzer);
            }

            canTrafficRecorder.AnalyzerSourceCaption = cap;
        }

        private void ClearWorkspaceDocumentTabs(string? preserveOpenDocumentKeyOrNull = null)
        {
            workspaceHost?.ClearDocuments(preserveOpenDocumentKeyOrNull);
        }

        private bool IsWorkspaceDocumentTabOpen(string key)
        {
            return workspaceHost != null && workspaceHost.IsDocumentOpen(key);
        }

        /// <summary>
        /// RadioButton raises CheckedChanged for both the newly checked and the unchecked radio, so
        /// only the checked one acts. While SelectTabForDriveIndex sets Checked itself, the
        /// suppress flag skips this handler, because that method does the same refresh once on its
        /// own.
        /// </summary>
        private void DriveSlotRadio_CheckedChanged(object? sender, EventArgs e)
        {
            if (!(sender is RadioButton rb) || !rb.Checked)
            {
                return;
            }

            if (suppressDriveSlotSync)
            {
                return;
            }

            if (!(rb.Tag is int n) || n < 0)
            {
                return;
            }

            lastTabDriveIndex = n;
            RefreshDriveIdentityLabels(n);
            ApplyNodeAssignmentDependentToolbarState();
            RefreshNodeScopedGlobalWorkspaceTabTitles();
        }

        /// <summary>
        /// One menu is shared by every drive radio; EnsureDriveTab assigns it to each new radio.
        /// </summary>
        private void EnsureDriveNodeContextMenu()
        {
            if (_driveNodeContextMenu != null)
            {
                return;
            }

            _driveNodeContextMenu = new ContextMenuStrip();
            _driveNodeContextMenuAssignItem = new ToolStripMenuItem(T("ICAN.Main.Action.AssignNode"));
            _driveNodeContextMenuAssignItem.Click += DriveNodeContextMenu_AssignClick;
            _driveNodeContextMenuDeleteItem = new ToolStripMenuItem(T("ICAN.Main.Action.DeleteNode"));
            _driveNodeContextMenuDeleteItem.Click += DriveNodeContextMenu_DeleteClick;
            _driveNodeContextMenu.Items.Add(_driveNodeContextMenuAssignItem);
            _driveNodeContextMenu.Items.Add(_driveNodeContextMenuDeleteItem);
            _driveNodeContextMenu.Opening += DriveNodeContextMenu_Opening;
        }

        /// <summary>
        /// SourceControl is the radio that was right-clicked. Its int Tag becomes the target slot,
        /// and the menu is cancelled when the Tag is missing or negative. Assign needs an open
        /// analyzer; Delete stays enabled offline.
        /// </summary>
        private void DriveNodeContextMenu_Opening(object? sender, CancelEventArgs e)
        {
            _driveNodeContextMenuDriveIndex = -1;
            int? driveIndex = (_driveNodeContextMenu?.SourceControl as RadioButton)?.Tag as int?;
            if (driveIndex is null or < 0)
            {
                e.Cancel = true;
                return;
            }

            _driveNodeContextMenuDriveIndex = driveIndex.Value;
            var online = HostComputer != null && HostComputer.Analyzer.IsOpen;
            _driveNodeContextMenuAssignItem.Enabled = online;
        }

        /// <summary>
        /// Assigning needs a node ID recorded for the slot; a slot without one is silently ignored.
        /// </summary>
        private async void DriveNodeContextMenu_AssignClick(object? sender, EventArgs e)
        {
            var driveIndex = _driveNodeContextMenuDriveIndex;
            if (driveIndex < 0 || !nodeIdByDriveIndex.TryGetValue(driveIndex, out var deviceId))
            {
                return;
            }

            await ExecuteAssignNodeAsync(driveIndex, deviceId).ConfigureAwait(true);
        }

        /// <summary>
        /// Works online or offline. When the deleted slot is the checked one, the pending identity
        /// read is cancelled and the labels reset first. It then clears the assignment in
        /// HostComputer, drops the mapping and removes the radio, which moves the check to another
        /// radio if one exists, and re-evaluates the toolbar.
        /// </summary>
        private void DriveNodeContextMenu_DeleteClick(object? sender, EventArgs e)
        {
            var driveIndex = _driveNodeContextMenuDriveIndex;
            if (driveIndex < 0)
            {
                return;
            }

            var wasCurrentDriveTab = TryGetCurrentDriveIndex(out var curIdx) && curIdx == driveIndex;
            if (wasCurrentDriveTab)
            {
                InvalidateDriveIdentityRefresh();
                ResetDriveIdentityLabels();
            }

            HostComputer?.ClearDriveAssignment(driveIndex);
            nodeIdByDriveIndex.Remove(driveIndex);
            RemoveDriveSlotRadio(driveIndex);
            ApplyNodeAssignmentDependentToolbarState();
        }

        private void RefreshCurrentDriveIdentityLabels()
        {
            if (TryGetCurrentDriveIndex(out var idx))
            {
                RefreshDriveIdentityLabels(idx);
            }
            else
            {
                ResetDriveIdentityLabels();
            }
        }

        /// <summary>
        /// Returns one past the highest existing radio index, or 0 when there are none. For
        /// example, radios at 0 and 3 give 4, so indices of deleted slots are not reused.
        /// </summary>
        private int GetNextDriveIndexForNewNode()
        {
            if (driveRadioByDriveIndex.Count == 0)
            {
                return 0;
            }

            return driveRadioByDriveIndex.Keys.Max() + 1;
        }

        /// <summary>
        /// Linear search of the local slot map; the first slot holding the node ID wins.
        /// </summary>
        private bool TryFindDriveIndexByNodeId(byte nodeId, out int driveIndex)
        {
            foreach (var kv in nodeIdByDriveIndex)
            {
                if (kv.Value == nodeId)
                {
                    driveIndex = kv.Key;
                    return true;
                }
            }

            driveIndex = -1;
            return false;
        }

        private bool IsCurrentDriveSlotAssignedAndConnected()
        {
            if (HostComputer == null || HostComputer.Analyzer == null || !HostComputer.Analyzer.IsOpen)
            {
                return false;
            }

            if (!TryGetCurrentDriveIndex(out var driveIndex))
            {
                return false;
            }

            return HostComputer.GetAssignedNodeId(driveIndex).HasValue;
        }

        /// <summary>
        /// Enables the node toolbar only for a checked slot that HostComputer reports as assigned
        /// while connected; otherwise it disables the node-scoped buttons and re-evaluates
        /// parameter and baud adjust.
        /// </summary>
        private void ApplyNodeAssignmentDependentToolbarState()
        {
            if (IsCurrentDriveSlotAssignedAndConnected())
            {
                SetToolbarAfterNodeAssigned();
                return;
            }

            btnWaveform.Enabled = false;
            btnSvcStatus1.Enabled = false;
            btnSvcClearAlarm.Enabled = false;
            btnMotionControl.Enabled = false;
            btnPositionLoop.Enabled = false;
            btnEncoderZero.Enabled = false;
            btnReboot.Enabled = false;
            btnUpgrade.Enabled = false;
            btnSvcVersion.Enabled = false;
            btnModelNumber.Enabled = false;
            btnBoardTest.Enabled = false;
            btnDriveTest.Enabled = false;
            btnDriveTest2.Enabled = false;
            btnSpeedFluctuationTest.Enabled = false;
            ApplyParameterCatalogButtonOfflineCapableState();
            ApplyBaudRateAdjustButtonOfflineCapableState();
        }

        /// <summary>
        /// Uses the checked slot if it is assigned. Otherwise, when HostComputer has exactly one
        /// assigned slot, that slot is used. For example, with nothing checked and only slot 2
        /// assigned, it returns 2. Offline it always returns false.
        /// </summary>
        private bool TryResolveWorkspaceDriveIndex(out int driveIndex)
        {
            driveIndex = -1;
            if (HostComputer == null || HostComputer.Analyzer == null || !HostComputer.Analyzer.IsOpen)
            {
                return false;
            }

            if (TryGetCurrentDriveIndex(out driveIndex) && HostComputer.GetAssignedNodeId(driveIndex).HasValue)
            {
                return true;
            }

            var list = HostComputer.GetAssignedDriveIndices();
            if (list.Count == 1 && HostComputer.GetAssignedNodeId(list[0]).HasValue)
            {
                driveIndex = list[0];
                return true;
            }

            driveIndex = -1;
            return false;
        }

        /// <summary>
        /// Prefixes the node ID when a drive can be resolved: node 5 with the title "Waveform"
        /// gives "5 - Waveform". Otherwise the plain title is returned.
        /// </summary>
        private string FormatWorkspaceTabDisplayName(string actionTitle)
        {
            if (TryResolveWorkspaceDriveIndex(out var driveIndex))
            {
                var nid = HostComputer!.GetAssignedNodeId(driveIndex);
                if (nid.HasValue)
                {
                    return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", nid.Value, actionTitle);
                }
            }

            return actionTitle;
        }

        /// <summary>
        /// Retitles only the node-scoped documents that are currently open; the title keys are
        /// translated again each time.
        /// </summary>
        private void RefreshNodeScopedGlobalWorkspaceTabTitles()
        {
            if (workspaceHost == null)
            {
                return;
            }

            foreach (var pair in NodeScopedGlobalWorkspaceDocuments)
            {
                var key = pair.DocumentKey;
                var titleResourceKey = pair.TabTitle;
                if (!IsWorkspaceDocumentTabOpen(key))
                {
                    continue;
                }

                var title = FormatWorkspaceTabDisplayName(T(titleResourceKey));
                workspaceHost.UpdateDocumentTabTitle(key, title);
            }
        }

        /// <summary>
        /// Assigned slots get "node ID - title". Unassigned slots get the localized slot format
        /// with a 1-based number, so drive index 0 is shown as slot 1.
        /// </summary>
        private string FormatWorkspaceTabDisplayNameForDrive(HostComputer? host, int driveIndex, string actionTitle)
        {
            if (host == null)
            {
                return actionTitle;
            }

            var nid = host.GetAssignedNodeId(driveIndex);
            if (nid.HasValue)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", nid.Value, actionTitle);
            }

            return F("ICAN.Main.Fmt.WorkspaceSlot", driveIndex + 1, actionTitle);
        }

        /// <summary>
        /// Mirrors HostComputer's assigned slots into the radio panel and slot map. The lowest
        /// index is checked when no radio is checked or the checked one is not among them. It does
        /// nothing while offline.
        /// </summary>
        private void RefreshAllDriveTabTitlesFromHost()
        {
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                return;
            }

            var allDrives = HostComputer.GetAssignedDriveIndices();
            foreach (var di in allDrives)
            {
                var nid = HostComputer.GetAssignedNodeId(di);
                if (nid.HasValue)
                {
                    nodeIdByDriveIndex[di] = nid.Value;
                    EnsureDriveTab(di, nid.Value);
                }
            }

            if (allDrives.Count > 0)
            {
                var first = allDrives.Min();
                if (!TryGetCurrentDriveIndex(out var cur) || !allDrives.Contains(cur))
                {
                    SelectTabForDriveIndex(first);
                }
            }
        }

        /// <summary>
        /// Always removes the control at index 0, because each removal shifts the rest down. Each
        /// radio is disposed, and both slot maps are emptied.
        /// </summary>
        private void ClearDriveTabs()
        {
            if (flowLayoutPanelDriveRadios == null)
            {
                return;
            }

            while (flowLayoutPanelDriveRadios.Controls.Count > 0)
            {
                var c = flowLayoutPanelDriveRadios.Controls[0];
                flowLayoutPanelDriveRadios.Controls.Remove(c);
                c.Dispose();
            }

            driveRadioByDriveIndex.Clear();
            nodeIdByDriveIndex.Clear();
        }

        /// <summary>
        /// Updates an existing live radio in place: new text, its position by node ID, tab order
        /// and a check if none is set. Otherwise it drops a stale entry and creates a radio tagged
        /// with the drive index that uses the shared node menu. Callers record the node ID in
        /// nodeIdByDriveIndex before calling.
        /// </summary>
        private void EnsureDriveTab(int driveIndex, byte nodeId)
        {
            if (driveIndex < 0 || flowLayoutPanelDriveRadios == null)
            {
                return;
            }

            if (driveRadioByDriveIndex.TryGetValue(driveIndex, out var existing) && existing != null && !existing.IsDisposed)
            {
                existing.Text = nodeId.ToString(CultureInfo.InvariantCulture);
                RepositionDriveRadioByNodeId(existing, nodeId);
                RefreshDriveRadioTabIndices();
                EnsureDriveRadioCheckedWhenNoneSelected(driveIndex);
                return;
            }

            driveRadioByDriveIndex.Remove(driveIndex);
            EnsureDriveNodeContextMenu();
            var rb = new RadioButton
            {
                AutoSize = true,
                Margin = new Padding(3, 3, 3, 3),
                Tag = driveIndex,
                Text = nodeId.ToString(CultureInfo.InvariantCulture),
                ContextMenuStrip = _driveNodeContextMenu
            };
            rb.CheckedChanged += DriveSlotRadio_CheckedChanged;
            flowLayoutPanelDriveRadios.Controls.Add(rb);
            // The radio is added first and then moved, because its slot is computed from the node
            // IDs of the other radios.
            RepositionDriveRadioByNodeId(rb, nodeId);
            driveRadioByDriveIndex[driveIndex] = rb;
            RefreshDriveRadioTabIndices();
            EnsureDriveRadioCheckedWhenNoneSelected(driveIndex);
        }

        /// <summary>After dynamic radios are added, guarantees one node radio is checked and updates the identity labels (same path as selecting the radio).</summary>
        private void EnsureDriveRadioCheckedWhenNoneSelected(int preferredDriveIndex)
        {
            if (TryGetCurrentDriveIndex(out _))
            {
                return;
            }

            if (preferredDriveIndex >= 0 && driveRadioByDriveIndex.ContainsKey(preferredDriveIndex))
            {
                SelectTabForDriveIndex(preferredDriveIndex);
                return;
            }

            if (driveRadioByDriveIndex.Count == 1)
            {
                foreach (var dri in driveRadioByDriveIndex.Keys)
                {
                    SelectTabForDriveIndex(dri);
                    break;
                }
            }
        }

        private void RepositionDriveRadioByNodeId(RadioButton? radio, byte nodeId)
        {
            if (radio == null || flowLayoutPanelDriveRadios == null)
            {
                return;
            }

            // SetChildIndex reorders the FlowLayoutPanel children, which is also their display
            // order.
            var insertIndex = GetDriveRadioInsertIndex(nodeId, radio);
            flowLayoutPanelDriveRadios.Controls.SetChildIndex(radio, insertIndex);
        }

        /// <summary>
        /// Counts the other radios whose node ID is smaller; that count is the new position. For
        /// example, with others at 3, 7 and 9, node 8 goes to index 2, between 7 and 9. An equal ID
        /// is not counted, so the new radio lands before it. When a slot has no mapping, the radio
        /// text is parsed as plain digits.
        /// </summary>
        private int GetDriveRadioInsertIndex(byte nodeId, RadioButton? excludeOrNull)
        {
            if (flowLayoutPanelDriveRadios == null)
            {
                return 0;
            }

            var insertIndex = 0;
            foreach (Control c in flowLayoutPanelDriveRadios.Controls)
            {
                if (ReferenceEquals(c, excludeOrNull))
                {
                    continue;
                }

                if (!(c is RadioButton rb) || !(rb.Tag is int dri))
                {
                    continue;
                }

                if (!nodeIdByDriveIndex.TryGetValue(dri, out var cur) &&
                    !byte.TryParse(rb.Text, NumberStyles.None, CultureInfo.InvariantCulture, out cur))
                {
                    continue;
                }

                if (cur < nodeId)
                {
                    insertIndex++;
                }
            }

            return insertIndex;
        }

        /// <summary>Keeps keyboard Tab order aligned with the node ID order of the radios.</summary>
        private void RefreshDriveRadioTabIndices()
        {
            if (flowLayoutPanelDriveRadios == null)
            {
                return;
            }

            var ti = TabIndexDriveRadioFirst;
            foreach (Control c in flowLayoutPanelDriveRadios.Controls)
            {
                if (!(c is RadioButton rb))
                {
                    continue;
                }

                if (ti > TabIndexDriveRadioLast)
                {
                    break;
                }

                rb.TabIndex = ti++;
            }
        }

        private void RemoveDriveTab(int driveIndex)
        {
            RemoveDriveSlotRadio(driveIndex);
        }

        /// <summary>
        /// If the removed radio was checked, the first other radio in the panel, which has the
        /// lowest node ID because the panel is kept sorted, becomes the next selection. The handler
        /// is unhooked before disposal. Both slot maps are cleaned, and the next radio is checked
        /// through SelectTabForDriveIndex so labels and toolbar follow.
        /// </summary>
        private void RemoveDriveSlotRadio(int driveIndex)
        {
            if (!driveRadioByDriveIndex.TryGetValue(driveIndex, out var rb))
            {
                return;
            }

            if (flowLayoutPanelDriveRadios == null)
            {
                return;
            }

            var wasChecked = rb.Checked;
            RadioButton? next = null;
            if (wasChecked)
            {
                foreach (Control c in flowLayoutPanelDriveRadios.Controls)
                {
                    if (ReferenceEquals(c, rb))
                    {
                        continue;
                    }

                    if (c is RadioButton other)
                    {
                        next = other;
                        break;
                    }
                }
            }

            rb.CheckedChanged -= DriveSlotRadio_CheckedChanged;
            flowLayoutPanelDriveRadios.Controls.Remove(rb);
            rb.Dispose();
            driveRadioByDriveIndex.Remove(driveIndex);
            nodeIdByDriveIndex.Remove(driveIndex);
            RefreshDriveRadioTabIndices();

            if (wasChecked && next != null)
            {
                // Radios created by EnsureDriveTab carry an int Tag, which this unboxing relies
                // on.
                SelectTabForDriveIndex((int)next.Tag);
            }
            else if (wasChecked)
            {
                lastTabDriveIndex = -1;
            }
        }

        /// <summary>
        /// Checks the slot's radio with CheckedChanged suppressed, then does the refresh once
        /// itself: identity labels, toolbar and node-scoped tab titles. An unknown drive index is
        /// ignored.
        /// </summary>
        private void SelectTabForDriveIndex(int driveIndex)
        {
            if (!driveRadioByDriveIndex.TryGetValue(driveIndex, out var rb))
            {
                return;
            }

            suppressDriveSlotSync = true;
            try
            {
                rb.Checked = true;
            }
            finally
            {
                suppressDriveSlotSync = false;
            }

            lastTabDriveIndex = driveIndex;
            RefreshDriveIdentityLabels(driveIndex);
            ApplyNodeAssignmentDependentToolbarState();
            RefreshNodeScopedGlobalWorkspaceTabTitles();
        }

        private byte[] CloneBytes(byte[] src)
        {
            if (src == null)
            {
                return null!;
            }

            var dst = new byte[src.Length];
            Array.Copy(src, dst, src.Length);
            return dst;
        }

        /// <summary>
        /// Needs an open analyzer. A node ID already present in the local slot map is rejected.
        /// Otherwise the ID goes into a new slot with its own radio, which is selected at once. The
        /// slot is local until assigned, so node-scoped buttons stay disabled unless the dialog's
        /// auto-assign option runs the assignment.
        /// </summary>
        private async void btnAddNode_Click(object sender, EventArgs e)
        {
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                MessageBox.Show(T("ICAN.Main.Msg.AnalyzerNotConnected"), T("ICAN.Common.Msg.Prompt"));
                return;
            }

            using (var dlg = new AddNodeDialogForm())
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                byte nodeId = dlg.NodeId;
                if (TryFindDriveIndexByNodeId(nodeId, out _))
                {
                    MessageBox.Show(
                        this,
                        F("ICAN.Main.Msg.NodeIdDuplicateFmt", nodeId),
                        T("ICAN.Main.Action.AddNode"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                var driveIndex = GetNextDriveIndexForNewNode();
                nodeIdByDriveIndex[driveIndex] = nodeId;
                lastTabDriveIndex = driveIndex;
                EnsureDriveTab(driveIndex, nodeId);
                SelectTabForDriveIndex(driveIndex);
                RefreshDriveIdentityLabels(driveIndex);
                ApplyNodeAssignmentDependentToolbarState();

                if (dlg.AutoAssign)
                {
                    await ExecuteAssignNodeAsync(driveIndex, nodeId).ConfigureAwait(true);
                }
            }
        }

        /// <summary>Applies node assignment for <paramref name="driveIndex"/> (shared by toolbar add-node and the tab context menu).</summary>
        private async Task ExecuteAssignNodeAsync(int driveIndex, byte deviceId)
        {
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                MessageBox.Show(T("ICAN.Main.Msg.AnalyzerNotConnected"), T("ICAN.Common.Msg.Prompt"));
                return;
            }

            if (deviceId < MinNodeId || deviceId > MaxNodeId)
            {
                MessageBox.Show(F("ICAN.Main.Msg.NodeIdRangeFmt", MinNodeId, MaxNodeId), T("ICAN.Common.Msg.Prompt"));
                return;
            }

            var conflictingDriveIndex = -1;
            foreach (var di in HostComputer.GetAssignedDriveIndices())
            {
                // GetAssignedNodeId returns a nullable, so an unassigned slot compares as not
                // equal and is never a conflict.
                if (di != driveIndex && HostComputer.GetAssignedNodeId(di) == deviceId)
                {
                    conflictingDriveIndex = di;
                    break;
                }
            }

            if (conflictingDriveIndex >= 0)
            {
                var msg = F("ICAN.Main.Msg.AssignNodeConflictFmt", deviceId, conflictingDriveIndex);
                if (MessageBox.Show(this, msg, T("ICAN.Main.Action.AssignNode"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) !=
                    DialogResult.Yes)
                {
                    return;
                }

                // Copied to a local for the pool-thread lambda.
                var conflictIdx = conflictingDriveIndex;
                await Task.Run(() => HostComputer.ClearDriveAssignment(conflictIdx)).ConfigureAwait(true);
                RemoveDriveSlotRadio(conflictingDriveIndex);
            }

            var dIdx = driveIndex;
            var devId = deviceId;
            // Copied so the pool-thread call uses the instance checked above, even if the field
            // changes while awaiting.
            var hc = HostComputer;
            var assignOk = await Task.Run(() => hc.AssignNode(dIdx, devId)).ConfigureAwait(true);
            if (!assignOk)
            {
                MessageBox.Show(F("ICAN.Main.Msg.AssignNodeFailedFmt", deviceId), T("ICAN.Common.Msg.Error"));
                return;
            }

            nodeIdByDriveIndex[driveIndex] = deviceId;
            lastTabDriveIndex = driveIndex;
            EnsureDriveTab(driveIndex, deviceId);
            SelectTabForDriveIndex(driveIndex);
            RefreshDriveIdentityLabels(driveIndex);
            ApplyNodeAssignmentDependentToolbarState();
            MessageBox.Show(F("ICAN.Main.Msg.AssignNodeSuccessFmt", deviceId, driveIndex), T("ICAN.Main.Action.AssignNode"));
        }

        /// <summary>
        /// Blocks the button until the reboot and the follow-up refresh end. Mode 0 is sent to the
        /// selected drive, and a failed result shows a message. On success the label refresh waits
        /// until 2000 ms after the reply, counting the time the modal box is open. Closing it after
        /// 500 ms leaves about 1500 ms; closing it after 3 s leaves 0.
        /// </summary>
        private async void btnReboot_Click(object sender, EventArgs e)
        {
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                MessageBox.Show(T("ICAN.Main.Msg.AnalyzerNotConnected"), T("ICAN.Common.Msg.Prompt"));
                return;
            }

            btnReboot.Enabled = false;
            try
            {
                if (!TryGetCurrentDriveIndex(out var driveIndex))
                {
                    MessageBox.Show(T("ICAN.Main.Msg.SelectAssignedNodeFirst"), T("ICAN.Common.Msg.Prompt"));
                    return;
                }

                const byte mode = 0;
                var rebootOk = await Task.Run(() => HostComputer.SoftReboot(driveIndex, mode, out _)).ConfigureAwait(true);
                if (!rebootOk)
                {
                    MessageBox.Show(T("ICAN.Main.Msg.SoftRebootFailed"), T("ICAN.Common.Msg.Prompt"));
                    return;
                }

                var refreshTime = DateTime.Now.AddMilliseconds(2000);
                MessageBox.Show(T("ICAN.Main.Msg.SoftRebootSuccess"), T("ICAN.Main.Action.SoftReboot"));
                // Math.Max clamps a negative remainder to 0, since Task.Delay rejects negative
                // values other than -1.
                await Task.Delay(Math.Max(0, (int)(refreshTime - DateTime.Now).TotalMilliseconds));
                RefreshDriveIdentityLabels(driveIndex);
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(ex.Message, T("ICAN.Main.Action.SoftReboot"));
            }
            finally
            {
                btnReboot.Enabled = true;
            }
        }

        /// <summary>
        /// Checks, in order, an open analyzer, firmware upgrade support by the analyzer and a
        /// checked radio, then runs the upgrade dialog modally for that drive.
        /// </summary>
        private void btnUpgrade_Click(object sender, EventArgs e)
        {
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                MessageBox.Show(T("ICAN.Main.Msg.AnalyzerNotConnected"), T("ICAN.Common.Msg.Prompt"));
                return;
            }

            if (!HostComputer.Analyzer.SupportUpgrade)
            {
                MessageBox.Show(T("ICAN.Main.Msg.AnalyzerNoFirmwareUpgrade"), T("ICAN.Main.Action.FirmwareUpgrade"));
                return;
            }

            if (!TryGetCurrentDriveIndex(out var driveIndex))
            {
                MessageBox.Show(T("ICAN.Main.Msg.AssignNodeAndSelectRadio"), T("ICAN.Common.Msg.Prompt"));
                return;
            }

            using (var upgradeForm = new FirmwareUpgradeForm(HostComputer, driveIndex))
            {
                upgradeForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Gets the catalog model from TryGetParameterCatalogModelIdAsync. With a live drive the
        /// page is keyed per drive and model, for example "1|param|M", and bound to the host.
        /// Otherwise it is keyed "-1|param|M", titled as offline and built without a host.
        /// </summary>
        private async void btnParameter_Click(object sender, EventArgs e)
        {
            var (ok, modelId, host, driveIndex) = await TryGetParameterCatalogModelIdAsync().ConfigureAwait(true);
            if (!ok)
            {
                return;
            }

            var key = BuildParameterWorkspaceTabKey(driveIndex, modelId);
            if (host != null && host.Analyzer.IsOpen && driveIndex >= 0)
            {
                var title = FormatWorkspaceTabDisplayNameForDrive(host, driveIndex, T("ICAN.Main.Action.Parameter"));
                ActivateWorkspaceDocument(
                    key,
                    title,
                    () => new ConfigParameterForm(modelId, host, driveIndex));
                return;
            }

            var offlineTitle = F("ICAN.Main.Fmt.OfflineWorkspace", modelId);
            ActivateWorkspaceDocument(
                key,
                offlineTitle,
                () => new ConfigParameterForm(modelId, null, -1));
        }

        /// <summary>单板测试：工作区中与整机测试单例并存</summary>
        private void btnDriveTest_Click(object sender, EventArgs e)
        {
            var baseTitle = T("ICAN.Main.Action.BoardTest");
            ActivateWorkspaceDocument(
                "g|drvtestboard",
                FormatWorkspaceTabDisplayName(baseTitle),
                () => new DriveBoardTestForm(this, lblDriveModel.Text, lblProductionNo.Text));
        }

        /// <summary>整机测试：工作区中与单板测试单例并存</summary>
        private void btnDriveTestSupplier_Click(object sender, EventArgs e)
        {
            var baseTitle = T("ICAN.Main.Action.MachineTest");
            ActivateWorkspaceDocument(
                "g|drvtestwhole",
                FormatWorkspaceTabDisplayName(baseTitle),
                () => new DriveWholeMachineTestForm(this, lblDriveModel.Text, lblProductionNo.Text));
        }

        /// <summary>整机测试2</summary>
        private void btnDriveTest2Supplier_Click(object sender, EventArgs e)
        {
            var baseTitle = T("ICAN.Main.Action.MachineTest2");
            ActivateWorkspaceDocument(
                "g|drvtestwhole2",
                FormatWorkspaceTabDisplayName(baseTitle),
                () => new DriveWholeMachineTest2Form(this, lblDriveModel.Text, lblProductionNo.Text));
        }

        /// <summary>转速波动测试</summary>
        private void btnSpeedFluctuationTest_Click(object sender, EventArgs e)
        {
            var baseTitle = T("ICAN.Main.Action.SpeedFluctuationTest");
            ActivateWorkspaceDocument(
                "g|speedfluct",
                FormatWorkspaceTabDisplayName(baseTitle),
                () => new SpeedFluctuationTestForm(this, lblDriveModel.Text, lblProductionNo.Text));
        }

        /// <summary>
        /// Unlike position loop, this opens without a connection check. The factory reuses the
        /// cached form while it is alive. When online, the page is told afterwards that the link is
        /// up.
        /// </summary>
        private void btnMotionControl_Click(object sender, EventArgs e)
        {
            ActivateWorkspaceDocument(
                "g|motion",
                FormatWorkspaceTabDisplayName(T("ICAN.Main.Action.MotionControl")),
                () =>
                {
                    if (motionControlForm == null || motionControlForm.IsDisposed)
                    {
                        motionControlForm = new MotionControlForm(this);
                    }

                    return motionControlForm;
                });
            if (motionControlForm != null && !motionControlForm.IsDisposed && HostComputer != null && HostComputer.Analyzer.IsOpen)
            {
                motionControlForm.ApplyConnectionState(true);
            }
        }

        /// <summary>
        /// Needs an open analyzer and a checked radio, then opens or reuses the cached single
        /// instance and tells it the link is up.
        /// </summary>
        private void btnPositionLoop_Click(object sender, EventArgs e)
        {
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                _ = MessageBox.Show(this, T("ICAN.Main.Msg.ConnectAnalyzerFirst"), T("ICAN.Main.Action.PositionLoop"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (!TryGetCurrentDriveIndex(out _))
            {
                _ = MessageBox.Show(this, T("ICAN.Main.Msg.AssignNodeTabFirst"), T("ICAN.Main.Action.PositionLoop"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            ActivateWorkspaceDocument(
                "g|posloop",
                FormatWorkspaceTabDisplayName(T("ICAN.Main.Action.PositionLoop")),
                () =>
                {
                    if (positionLoopForm == null || positionLoopForm.IsDisposed)
                    {
                        positionLoopForm = new PositionLoopForm(this);
                    }

                    return positionLoopForm;
                });
            if (positionLoopForm != null && !positionLoopForm.IsDisposed && HostComputer != null && HostComputer.Analyzer.IsOpen)
            {
                positionLoopForm.ApplyConnectionState(true);
            }
        }

        /// <summary>Maps a drive model string read from the drive to the catalog <c>OriginalModel</c> key.</summary>
        /// <returns>False when the model cannot be resolved in the catalog.</returns>
        private static bool TryResolveDriveCatalogModelId(string? modelAscii, out string? catalogModelId)
        {
            catalogModelId = null;
            var trimmed = (modelAscii ?? string.Empty).Trim();
            if (trimmed.Length == 0)
            {
                return false;
            }

            var cfg = DriveConfig.GetDriveModel(trimmed);
            if (cfg == null || string.IsNullOrWhiteSpace(cfg.OriginalModel))
            {
                return false;
            }

            catalogModelId = cfg.OriginalModel.Trim();
            return true;
        }

        /// <summary>Workspace key for a parameter page: per drive index and catalog model (-1 when offline).</summary>
        private static string BuildParameterWorkspaceTabKey(int driveIndex, string catalogModelId)
        {
            if (driveIndex >= 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0}|param|{1}", driveIndex, catalogModelId);
            }

            return string.Format(CultureInfo.InvariantCulture, "-1|param|{0}", catalogModelId);
        }

        /// <summary>
        /// Returns false when there is no workspace host; otherwise WorkspaceHost reports the model
        /// of the parameter page already open for that drive.
        /// </summary>
        private bool TryGetOpenParameterCatalogModelForDrive(int driveIndex, out string? catalogModelId)
        {
            if (workspaceHost == null)
            {
                catalogModelId = null;
                return false;
            }

            return workspaceHost.TryGetOpenParameterCatalogModelForDrive(driveIndex, out catalogModelId);
        }

        /// <summary>
        /// 解析参数管理要打开的目录键 <c>OriginalModel</c>。
        /// 若已连接并选中节点，且读出的驱动器型号可在目录中解析、与该驱动器已打开的参数页型号一致（或尚未打开），则<b>不</b>弹目录框；
        /// 否则弹出「选择驱动器系列」。
        /// </summary>
        private async Task<(bool Ok, string? ModelId, HostComputer? Host, int DriveIndex)> TryGetParameterCatalogModelIdAsync()
        {
            var host = HostComputer;
            int driveIndex = -1;
            var openedWithSlot = host != null && host.Analyzer.IsOpen && TryGetCurrentDriveIndex(out driveIndex);
            if (openedWithSlot)
            {
                try
                {
                    var idx = driveIndex;
                    var hc = host;
                    var (modelOk, modelAscii) = await Task.Run(() =>
                    {
                        var success = hc.ReadDriverModel(
                            idx,
                            out _,
                            out _,
                            out _,
                            out _,
                            out var modelText);
                        return (success, modelText);
                    }).ConfigureAwait(true);
                    if (modelOk && TryResolveDriveCatalogModelId(modelAscii, out var driveCatalogId))
                    {
                        // The model comparison ignores case.
                        var hasOpenTab = TryGetOpenParameterCatalogModelForDrive(driveIndex, out var openCatalogId);
                        if (!hasOpenTab || string.Equals(openCatalogId, driveCatalogId, StringComparison.OrdinalIgnoreCase))
                        {
                            return (true, driveCatalogId, host, driveIndex);
                        }
                    }
                }
                catch
                {
                    // Reading the model failed; fall back to the series selection dialog.
                }
            }

            // The dialog lists only driver-node series; the other filter and preset arguments are
            // passed as null.
            using (var seriesFrm = new SelectDriverSeriesForm(
                       this,
                       s => s.SeriesType == SeriesType.DriverNode,
                       null,
                       null,
                       null,
                       null,
                       null,
                       null))
            {
                seriesFrm.StartPosition = FormStartPosition.CenterParent;
                if (seriesFrm.ShowDialog(this) != DialogResult.OK || seriesFrm.SelectedModel == null)
                {
                    return (false, null, host, driveIndex);
                }

                var modelId = seriesFrm.SelectedModel.OriginalModel;
                // A selected model with a blank OriginalModel counts as a cancel.
                if (string.IsNullOrWhiteSpace(modelId))
                {
                    return (false, null, host, driveIndex);
                }

                modelId = modelId.Trim();
                // Without a connected slot the page is built offline, keyed under -1.
                if (!openedWithSlot)
                {
                    driveIndex = -1;
                }

                return (true, modelId, host, driveIndex);
            }
        }

        /// <summary>
        /// Modal model dialog for the checked drive; both a connection and a checked radio are
        /// required.
        /// </summary>
        private void btnModelNumber_Click(object sender, EventArgs e)
        {
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.ConnectAnalyzerFirst"), T("ICAN.Main.Action.DriveModel"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (!TryGetCurrentDriveIndex(out var driveIndex))
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.SelectAssignedNodeFirst"), T("ICAN.Main.Action.DriveModel"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (var modelForm = new DriverModelForm(HostComputer, driveIndex))
            {
                modelForm.ShowDialog(this);
            }
        }

        /// <summary>
        /// One baud-adjust page per drive, keyed "{driveIndex}|baud", titled with the node ID or
        /// slot number.
        /// </summary>
        private void btnBaudRateAdjust_Click(object sender, EventArgs e)
        {
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.ConnectAnalyzerFirst"), T("ICAN.Main.Action.BaudRateAdjust"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (!TryGetCurrentDriveIndex(out var driveIndex))
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.AssignNodeAndSelectRadio"), T("ICAN.Main.Action.BaudRateAdjust"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var hc = HostComputer;
            var docKey = string.Format(CultureInfo.InvariantCulture, "{0}|baud", driveIndex);
            var titleBase = T("ICAN.Main.Action.BaudRateAdjust");
            var title = FormatWorkspaceTabDisplayNameForDrive(hc, driveIndex, titleBase);
            ActivateWorkspaceDocument(
                docKey,
                title,
                () => new NodeBaudRateAdjustForm(hc, driveIndex));
        }

        /// <summary>
        /// Modal zeroing dialog for the checked drive, with the same connection and selection
        /// checks as the other drive dialogs.
        /// </summary>
        private void btnEncoderZero_Click(object sender, EventArgs e)
        {
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.ConnectAnalyzerFirst"), T("ICAN.Main.Action.EncoderZero"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (!TryGetCurrentDriveIndex(out var driveIndex))
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.AssignNodeAndSelectRadio"), T("ICAN.Main.Action.EncoderZero"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using (var dlg = new EncoderZeroingForm(HostComputer, driveIndex))
            {
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// 工具栏「波形」：连接且已选节点后打开波形页；
        /// 优先恢复上次波形窗口保存的驱动器槽。
        /// </summary>
        private void btnWaveform_Click(object sender, EventArgs e)
        {
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.ConnectAnalyzerFirst"), T("ICAN.Main.Action.Waveform"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            TryRestoreWaveformDriveTabFromSettings();
            if (!TryGetCurrentDriveIndex(out var driveIndex))
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.SelectAssignedNodeFirst"), T("ICAN.Main.Action.Waveform"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var hc = HostComputer;
            var docKey = string.Format(CultureInfo.InvariantCulture, "{0}|wave", driveIndex);
            var titleBase = T("ICAN.Main.Action.Waveform");
            var title = FormatWorkspaceTabDisplayNameForDrive(hc, driveIndex, titleBase);
            ActivateWorkspaceDocument(
                docKey,
                title,
                () => new WaveForm(hc, driveIndex));
        }

        /// <summary>
        /// 按 <see cref="WaveFormUiPersistence"/> 中保存的驱动器索引切换当前节点（该节点须已分配且有对应单选框）。
        /// </summary>
        private bool TryRestoreWaveformDriveTabFromSettings()
        {
            if (!WaveFormUiPersistence.TryLoad(out var ui) || ui == null)
            {
                return false;
            }

            var ix = ui.DriveIndex;
            if (HostComputer == null || ix < 0)
            {
                return false;
            }

            if (!HostComputer.GetAssignedNodeId(ix).HasValue)
            {
                return false;
            }

            if (!driveRadioByDriveIndex.ContainsKey(ix))
            {
                return false;
            }

            SelectTabForDriveIndex(ix);
            return true;
        }

        /// <summary>
        /// Shared precheck for the protocol buttons. It shows an owner-less message and returns
        /// false when the analyzer is closed or no radio is checked.
        /// </summary>
        private bool TryEnsureProtocolContext(out int driveIndex)
        {
            driveIndex = -1;
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                MessageBox.Show(T("ICAN.Main.Msg.AnalyzerNotConnected"), T("ICAN.Common.Msg.Prompt"));
                return false;
            }

            if (!TryGetCurrentDriveIndex(out driveIndex))
            {
                MessageBox.Show(T("ICAN.Main.Msg.AssignNodeAndSelectRadio"), T("ICAN.Common.Msg.Prompt"));
                return false;
            }

            return true;
        }

        private string FormatBytesForDisplay(byte[]? data)
        {
            if (data == null || data.Length == 0)
            {
                return T("ICAN.Common.Fmt.NoData");
            }

            if (data.All(b => b >= 0x20 && b < 0x7F))
            {
                return Encoding.ASCII.GetString(data).TrimEnd('\0');
            }

            return BitConverter.ToString(data);
        }

        /// <summary>
        /// One status monitor page per drive, keyed "{driveIndex}|status1".
        /// </summary>
        private void btnSvcStatus1_Click(object sender, EventArgs e)
        {
            if (HostComputer == null || !HostComputer.Analyzer.IsOpen)
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.ConnectAnalyzerFirst"), T("ICAN.Main.Action.StatusRequest"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (!TryGetCurrentDriveIndex(out var driveIndex))
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.AssignNodeAndSelectRadio"), T("ICAN.Main.Action.StatusRequest"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var hc = HostComputer;
            var tabTitle = FormatWorkspaceTabDisplayNameForDrive(hc, driveIndex, T("ICAN.Main.Action.StatusRequest"));
            var docKey = string.Format(CultureInfo.InvariantCulture, "{0}|status1", driveIndex);
            ActivateWorkspaceDocument(
                docKey,
                tabTitle,
                () => new StatusRequest1MonitorForm(hc, driveIndex));
        }

        /// <summary>
        /// Clearing runs on a pool thread. On failure the host's message text is shown as a
        /// warning; on success a localized confirmation.
        /// </summary>
        private async void btnSvcClearAlarm_Click(object sender, EventArgs e)
        {
            if (!TryEnsureProtocolContext(out var driveIndex))
            {
                return;
            }

            var hc = HostComputer;
            var (cleared, err) = await Task.Run(() =>
                {
                    var ok = hc.TryClearAlarmThenConfirmNoAlarm(driveIndex, out var message);
                    return (ok, message);
                })
                .ConfigureAwait(true);
            if (cleared)
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.ClearAlarmSuccess"), T("ICAN.Main.Action.ClearAlarm"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, err, T("ICAN.Main.Action.ClearAlarm"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The recorder exists only after Form_Load. The log page uses the global key, so a single
        /// log tab covers all sessions and is the one Release keeps open.
        /// </summary>
        private void btnCanTrafficLog_Click(object sender, EventArgs e)
        {
            if (canTrafficRecorder == null)
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.RecorderNotInitialized"), T("ICAN.Main.Action.CanTrafficLog"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            ActivateWorkspaceDocument(
                WorkspaceDocumentKeyCanTrafficLog,
                T("ICAN.Main.Workspace.CanLogGlobal"),
                () => new CanTrafficLogForm(canTrafficRecorder));
        }

        /// <summary>
        /// Reads the version on a pool thread and shows it formatted by ReadVersionPresentation; a
        /// failed read shows a warning instead.
        /// </summary>
        private async void btnSvcVersion_Click(object sender, EventArgs e)
        {
            if (!TryEnsureProtocolContext(out var driveIndex))
            {
                return;
            }

            var hc = HostComputer;
            var (ok, data) = await Task.Run(() =>
                {
                    var readOk = hc.ReadVersion(driveIndex, out var version);
                    return (readOk, version);
                })
                .ConfigureAwait(true);
            if (!ok)
            {
                MessageBox.Show(this, T("ICAN.Main.Msg.ReadVersionFailed"), T("ICAN.Common.Msg.Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            MessageBox.Show(this, ReadVersionPresentation.Format(data), T("ICAN.Main.Action.ReadVersion"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Releases only the designer container here; menus, the native hook and the recorder are
        /// released in MainForm_FormClosed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. A four-row table holds the connection row, the node row (assign button,
        /// radio panel, identity labels), the toolbar and the workspace; the status strip is docked
        /// separately and hidden. Most toolbar buttons start hidden and disabled for the runtime
        /// code to turn on. Click wiring does not follow the field names: btnBoardTest calls
        /// btnDriveTest_Click, btnDriveTest calls btnDriveTestSupplier_Click, and btnAssignNode
        /// calls btnAddNode_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanelConnect = new TableLayoutPanel();
            this.btnSearch = new ButtonX();
            this.comboAnalyzerVendor = new ComboBoxEx();
            this.btnConnect = new ButtonX();
            this.btnRelease = new ButtonX();
            this.lblConnectNomBaud = new LabelX();
            this.comboBoxNomBaud = new ComboBoxEx();
            this.lblConnectDatBaud = new LabelX();
            this.comboBoxDatBaud = new ComboBoxEx();
            this.flowLayoutPanelNodeRow = new FlowLayoutPanel();
            this.btnAssignNode = new ButtonX();
            this.flowLayoutPanelDriveRadios = new FlowLayoutPanel();
            this.lblDriveModel = new LabelX();
            this.lblProductionNo = new LabelX();
            this.flowLayoutPanel3 = new FlowLayoutPanel();
            this.btnCanTrafficLog = new ButtonX();
            this.btnParameter = new ButtonX();
            this.btnWaveform = new ButtonX();
            this.btnSvcStatus1 = new ButtonX();
            this.btnSvcClearAlarm = new ButtonX();
            this.btnMotionControl = new ButtonX();
            this.btnPositionLoop = new ButtonX();
            this.btnEncoderZero = new ButtonX();
            this.btnReboot = new ButtonX();
            this.btnUpgrade = new ButtonX();
            this.btnSvcVersion = new ButtonX();
            this.btnModelNumber = new ButtonX();
            this.btnBaudRateAdjust = new ButtonX();
            this.btnBoardTest = new ButtonX();
            this.btnDriveTest = new ButtonX();
            this.btnDriveTest2 = new ButtonX();
            this.btnSpeedFluctuationTest = new ButtonX();
            this.btnUpdate = new ButtonX();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.workspaceHost = new WorkspaceHost();
            this.statusStripMain = new StatusStrip();
            this.toolStripStatusLabelAnalyzerCaption = new ToolStripStatusLabel();
            this.toolStripStatusLabelAnalyzerInfo = new ToolStripStatusLabel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanelConnect.SuspendLayout();
            this.flowLayoutPanelNodeRow.SuspendLayout();
            this.flowLayoutPanelDriveRadios.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.statusStripMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.BackColor = Color.FromArgb(194, 217, 247);
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelConnect, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanelNodeRow, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel3, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 3);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(3);
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(682, 457);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // tableLayoutPanelConnect
            // 
            this.tableLayoutPanelConnect.AutoSize = true;
            this.tableLayoutPanelConnect.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelConnect.BackColor = Color.FromArgb(194, 217, 247);
            this.tableLayoutPanelConnect.ColumnCount = 6;
            this.tableLayoutPanelConnect.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanelConnect.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanelConnect.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelConnect.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanelConnect.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelConnect.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanelConnect.Controls.Add(this.btnSearch, 0, 0);
            this.tableLayoutPanelConnect.Controls.Add(this.comboAnalyzerVendor, 1, 0);
            this.tableLayoutPanelConnect.Controls.Add(this.btnConnect, 5, 0);
            this.tableLayoutPanelConnect.Controls.Add(this.btnRelease, 5, 1);
            this.tableLayoutPanelConnect.Controls.Add(this.lblConnectNomBaud, 1, 1);
            this.tableLayoutPanelConnect.Controls.Add(this.comboBoxNomBaud, 2, 1);
            this.tableLayoutPanelConnect.Controls.Add(this.lblConnectDatBaud, 3, 1);
            this.tableLayoutPanelConnect.Controls.Add(this.comboBoxDatBaud, 4, 1);
            this.tableLayoutPanelConnect.Dock = DockStyle.Top;
            this.tableLayoutPanelConnect.Location = new Point(6, 6);
            this.tableLayoutPanelConnect.Name = "tableLayoutPanelConnect";
            this.tableLayoutPanelConnect.Padding = new Padding(3);
            this.tableLayoutPanelConnect.RowCount = 2;
            this.tableLayoutPanelConnect.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelConnect.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanelConnect.Size = new Size(670, 78);
            this.tableLayoutPanelConnect.TabIndex = 0;
            // 
            // btnSearch
            // 
            this.btnSearch.AccessibleRole = AccessibleRole.PushButton;
            this.btnSearch.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnSearch.Dock = DockStyle.Fill;
            this.btnSearch.Location = new Point(6, 6);
            this.btnSearch.MinimumSize = new Size(75, 30);
            this.btnSearch.Name = "btnSearch";
            this.tableLayoutPanelConnect.SetRowSpan(this.btnSearch, 2);
            this.btnSearch.Size = new Size(75, 66);
            this.btnSearch.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnSearch.TabIndex = 0;
            this.btnSearch.Text = "搜索设备";
            this.btnSearch.Click += new EventHandler(this.btnSearch_Click);
            // 
            // comboAnalyzerVendor
            // 
            this.comboAnalyzerVendor.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanelConnect.SetColumnSpan(this.comboAnalyzerVendor, 4);
            this.comboAnalyzerVendor.DrawMode = DrawMode.OwnerDrawFixed;
            this.comboAnalyzerVendor.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboAnalyzerVendor.Font = new Font("宋体", 9F);
            this.comboAnalyzerVendor.FormattingEnabled = true;
            this.comboAnalyzerVendor.ItemHeight = 18;
            this.comboAnalyzerVendor.Location = new Point(87, 9);
            this.comboAnalyzerVendor.Name = "comboAnalyzerVendor";
            this.comboAnalyzerVendor.Size = new Size(496, 24);
            this.comboAnalyzerVendor.Style = eDotNetBarStyle.StyleManagerControlled;
            this.comboAnalyzerVendor.TabIndex = 1;
            // 
            // btnConnect
            // 
            this.btnConnect.AccessibleRole = AccessibleRole.PushButton;
            this.btnConnect.Anchor = AnchorStyles.Left;
            this.btnConnect.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnConnect.Enabled = false;
            this.btnConnect.Location = new Point(589, 6);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new Size(75, 30);
            this.btnConnect.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnConnect.TabIndex = 4;
            this.btnConnect.Text = "连接设备";
            this.btnConnect.Click += new EventHandler(this.btnConnect_Click);
            // 
            // btnRelease
            // 
            this.btnRelease.AccessibleRole = AccessibleRole.PushButton;
            this.btnRelease.Anchor = AnchorStyles.Left;
            this.btnRelease.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnRelease.Location = new Point(589, 42);
            this.btnRelease.Name = "btnRelease";
            this.btnRelease.Size = new Size(75, 30);
            this.btnRelease.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnRelease.TabIndex = 5;
            this.btnRelease.Text = "释放设备";
            this.btnRelease.Click += new EventHandler(this.btnRelease_Click);
            // 
            // lblConnectNomBaud
            // 
            this.lblConnectNomBaud.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.lblConnectNomBaud.AutoSize = true;
            this.lblConnectNomBaud.BackgroundStyle.CornerType = eCornerType.Square;
            this.lblConnectNomBaud.Font = new Font("宋体", 9F);
            this.lblConnectNomBaud.Location = new Point(87, 48);
            this.lblConnectNomBaud.Name = "lblConnectNomBaud";
            this.lblConnectNomBaud.Size = new Size(56, 18);
            this.lblConnectNomBaud.TabIndex = 90;
            this.lblConnectNomBaud.TabStop = false;
            this.lblConnectNomBaud.Text = "仲裁段：";
            // 
            // comboBoxNomBaud
            // 
            this.comboBoxNomBaud.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxNomBaud.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxNomBaud.Font = new Font("宋体", 12F);
            this.comboBoxNomBaud.FormattingEnabled = true;
            this.comboBoxNomBaud.Location = new Point(149, 45);
            this.comboBoxNomBaud.MinimumSize = new Size(60, 0);
            this.comboBoxNomBaud.Name = "comboBoxNomBaud";
            this.comboBoxNomBaud.Size = new Size(183, 24);
            this.comboBoxNomBaud.Style = eDotNetBarStyle.StyleManagerControlled;
            this.comboBoxNomBaud.TabIndex = 2;
            // 
            // lblConnectDatBaud
            // 
            this.lblConnectDatBaud.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.lblConnectDatBaud.AutoSize = true;
            this.lblConnectDatBaud.BackgroundStyle.CornerType = eCornerType.Square;
            this.lblConnectDatBaud.Font = new Font("宋体", 9F);
            this.lblConnectDatBaud.Location = new Point(338, 48);
            this.lblConnectDatBaud.Name = "lblConnectDatBaud";
            this.lblConnectDatBaud.Size = new Size(56, 18);
            this.lblConnectDatBaud.TabIndex = 91;
            this.lblConnectDatBaud.TabStop = false;
            this.lblConnectDatBaud.Text = "数据段：";
            // 
            // comboBoxDatBaud
            // 
            this.comboBoxDatBaud.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxDatBaud.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxDatBaud.Font = new Font("宋体", 12F);
            this.comboBoxDatBaud.FormattingEnabled = true;
            this.comboBoxDatBaud.Location = new Point(400, 45);
            this.comboBoxDatBaud.MinimumSize = new Size(60, 0);
            this.comboBoxDatBaud.Name = "comboBoxDatBaud";
            this.comboBoxDatBaud.Size = new Size(183, 24);
            this.comboBoxDatBaud.Style = eDotNetBarStyle.StyleManagerControlled;
            this.comboBoxDatBaud.TabIndex = 3;
            // 
            // flowLayoutPanelNodeRow
            // 
            this.flowLayoutPanelNodeRow.AutoSize = true;
            this.flowLayoutPanelNodeRow.BackColor = Color.FromArgb(194, 217, 247);
            this.flowLayoutPanelNodeRow.Controls.Add(this.btnAssignNode);
            this.flowLayoutPanelNodeRow.Controls.Add(this.flowLayoutPanelDriveRadios);
            this.flowLayoutPanelNodeRow.Controls.Add(this.lblDriveModel);
            this.flowLayoutPanelNodeRow.Controls.Add(this.lblProductionNo);
            this.flowLayoutPanelNodeRow.Dock = DockStyle.Top;
            this.flowLayoutPanelNodeRow.Location = new Point(6, 90);
            this.flowLayoutPanelNodeRow.Name = "flowLayoutPanelNodeRow";
            this.flowLayoutPanelNodeRow.Padding = new Padding(3);
            this.flowLayoutPanelNodeRow.Size = new Size(670, 42);
            this.flowLayoutPanelNodeRow.TabIndex = 1;
            // 
            // btnAssignNode
            // 
            this.btnAssignNode.AccessibleRole = AccessibleRole.PushButton;
            this.btnAssignNode.Anchor = AnchorStyles.Left;
            this.btnAssignNode.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnAssignNode.Enabled = false;
            this.btnAssignNode.Location = new Point(6, 6);
            this.btnAssignNode.Margin = new Padding(3, 3, 3, 3);
            this.btnAssignNode.Name = "btnAssignNode";
            this.btnAssignNode.Size = new Size(75, 30);
            this.btnAssignNode.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnAssignNode.TabIndex = 20;
            this.btnAssignNode.Text = "新增节点";
            this.btnAssignNode.Click += new EventHandler(this.btnAddNode_Click);
            // 
            // flowLayoutPanelDriveRadios
            // 
            this.flowLayoutPanelDriveRadios.Anchor = AnchorStyles.Left;
            this.flowLayoutPanelDriveRadios.AutoSize = true;
            this.flowLayoutPanelDriveRadios.Location = new Point(87, 8);
            this.flowLayoutPanelDriveRadios.MinimumSize = new Size(20, 30);
            this.flowLayoutPanelDriveRadios.Name = "flowLayoutPanelDriveRadios";
            this.flowLayoutPanelDriveRadios.Padding = new Padding(3);
            this.flowLayoutPanelDriveRadios.Size = new Size(26, 36);
            this.flowLayoutPanelDriveRadios.TabIndex = 21;
            this.flowLayoutPanelDriveRadios.WrapContents = false;
            // 
            // lblDriveModel
            // 
            this.lblDriveModel.Anchor = AnchorStyles.Left;
            this.lblDriveModel.AutoSize = true;
            this.lblDriveModel.BackgroundStyle.CornerType = eCornerType.Square;
            this.lblDriveModel.Font = new Font("宋体", 9F);
            this.lblDriveModel.ForeColor = Color.Red;
            this.lblDriveModel.Location = new Point(119, 12);
            this.lblDriveModel.Name = "lblDriveModel";
            this.lblDriveModel.Size = new Size(50, 18);
            this.lblDriveModel.TabIndex = 92;
            this.lblDriveModel.TabStop = false;
            this.lblDriveModel.Text = "型号：-";
            this.lblDriveModel.Visible = false;
            // 
            // lblProductionNo
            // 
            this.lblProductionNo.Anchor = AnchorStyles.Left;
            this.lblProductionNo.AutoSize = true;
            this.lblProductionNo.BackgroundStyle.CornerType = eCornerType.Square;
            this.lblProductionNo.Font = new Font("宋体", 9F);
            this.lblProductionNo.ForeColor = Color.Red;
            this.lblProductionNo.Location = new Point(175, 12);
            this.lblProductionNo.Name = "lblProductionNo";
            this.lblProductionNo.Size = new Size(62, 18);
            this.lblProductionNo.TabIndex = 93;
            this.lblProductionNo.TabStop = false;
            this.lblProductionNo.Text = "生产号：-";
            this.lblProductionNo.Visible = false;
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.AutoSize = true;
            this.flowLayoutPanel3.BackColor = Color.FromArgb(194, 217, 247);
            this.flowLayoutPanel3.Controls.Add(this.btnCanTrafficLog);
            this.flowLayoutPanel3.Controls.Add(this.btnParameter);
            this.flowLayoutPanel3.Controls.Add(this.btnWaveform);
            this.flowLayoutPanel3.Controls.Add(this.btnSvcStatus1);
            this.flowLayoutPanel3.Controls.Add(this.btnSvcClearAlarm);
            this.flowLayoutPanel3.Controls.Add(this.btnMotionControl);
            this.flowLayoutPanel3.Controls.Add(this.btnPositionLoop);
            this.flowLayoutPanel3.Controls.Add(this.btnEncoderZero);
            this.flowLayoutPanel3.Controls.Add(this.btnReboot);
            this.flowLayoutPanel3.Controls.Add(this.btnUpgrade);
            this.flowLayoutPanel3.Controls.Add(this.btnSvcVersion);
            this.flowLayoutPanel3.Controls.Add(this.btnModelNumber);
            this.flowLayoutPanel3.Controls.Add(this.btnBaudRateAdjust);
            this.flowLayoutPanel3.Controls.Add(this.btnBoardTest);
            this.flowLayoutPanel3.Controls.Add(this.btnDriveTest);
            this.flowLayoutPanel3.Controls.Add(this.btnDriveTest2);
            this.flowLayoutPanel3.Controls.Add(this.btnSpeedFluctuationTest);
            this.flowLayoutPanel3.Controls.Add(this.btnUpdate);
            this.flowLayoutPanel3.Dock = DockStyle.Top;
            this.flowLayoutPanel3.Location = new Point(6, 138);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Padding = new Padding(3);
            this.flowLayoutPanel3.Size = new Size(670, 78);
            this.flowLayoutPanel3.TabIndex = 2;
            // 
            // btnCanTrafficLog
            // 
            this.btnCanTrafficLog.AccessibleRole = AccessibleRole.PushButton;
            this.btnCanTrafficLog.Anchor = AnchorStyles.Left;
            this.btnCanTrafficLog.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnCanTrafficLog.Location = new Point(6, 6);
            this.btnCanTrafficLog.Name = "btnCanTrafficLog";
            this.btnCanTrafficLog.Size = new Size(75, 30);
            this.btnCanTrafficLog.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnCanTrafficLog.TabIndex = 51;
            this.btnCanTrafficLog.Text = "报文记录";
            this.btnCanTrafficLog.Visible = false;
            this.btnCanTrafficLog.Click += new EventHandler(this.btnCanTrafficLog_Click);
            // 
            // btnParameter
            // 
            this.btnParameter.AccessibleRole = AccessibleRole.PushButton;
            this.btnParameter.Anchor = AnchorStyles.Left;
            this.btnParameter.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnParameter.Enabled = false;
            this.btnParameter.Location = new Point(87, 6);
            this.btnParameter.Name = "btnParameter";
            this.btnParameter.Size = new Size(75, 30);
            this.btnParameter.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnParameter.TabIndex = 52;
            this.btnParameter.Text = "参数";
            this.btnParameter.Visible = false;
            this.btnParameter.Click += new EventHandler(this.btnParameter_Click);
            // 
            // btnWaveform
            // 
            this.btnWaveform.AccessibleRole = AccessibleRole.PushButton;
            this.btnWaveform.Anchor = AnchorStyles.Left;
            this.btnWaveform.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnWaveform.Enabled = false;
            this.btnWaveform.Location = new Point(168, 6);
            this.btnWaveform.Name = "btnWaveform";
            this.btnWaveform.Size = new Size(75, 30);
            this.btnWaveform.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnWaveform.TabIndex = 53;
            this.btnWaveform.Text = "波形";
            this.btnWaveform.Visible = false;
            this.btnWaveform.Click += new EventHandler(this.btnWaveform_Click);
            // 
            // btnSvcStatus1
            // 
            this.btnSvcStatus1.AccessibleRole = AccessibleRole.PushButton;
            this.btnSvcStatus1.Anchor = AnchorStyles.Left;
            this.btnSvcStatus1.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnSvcStatus1.Enabled = false;
            this.btnSvcStatus1.Location = new Point(249, 6);
            this.btnSvcStatus1.Name = "btnSvcStatus1";
            this.btnSvcStatus1.Size = new Size(75, 30);
            this.btnSvcStatus1.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnSvcStatus1.TabIndex = 54;
            this.btnSvcStatus1.Text = "状态请求";
            this.btnSvcStatus1.Visible = false;
            this.btnSvcStatus1.Click += new EventHandler(this.btnSvcStatus1_Click);
            // 
            // btnSvcClearAlarm
            // 
            this.btnSvcClearAlarm.AccessibleRole = AccessibleRole.PushButton;
            this.btnSvcClearAlarm.Anchor = AnchorStyles.Left;
            this.btnSvcClearAlarm.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnSvcClearAlarm.Enabled = false;
            this.btnSvcClearAlarm.Location = new Point(330, 6);
            this.btnSvcClearAlarm.Name = "btnSvcClearAlarm";
            this.btnSvcClearAlarm.Size = new Size(75, 30);
            this.btnSvcClearAlarm.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnSvcClearAlarm.TabIndex = 55;
            this.btnSvcClearAlarm.Text = "清除报警";
            this.btnSvcClearAlarm.Visible = false;
            this.btnSvcClearAlarm.Click += new EventHandler(this.btnSvcClearAlarm_Click);
            // 
            // btnMotionControl
            // 
            this.btnMotionControl.AccessibleRole = AccessibleRole.PushButton;
            this.btnMotionControl.Anchor = AnchorStyles.Left;
            this.btnMotionControl.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnMotionControl.Enabled = false;
            this.btnMotionControl.Location = new Point(411, 6);
            this.btnMotionControl.Name = "btnMotionControl";
            this.btnMotionControl.Size = new Size(75, 30);
            this.btnMotionControl.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnMotionControl.TabIndex = 56;
            this.btnMotionControl.Text = "运动控制";
            this.btnMotionControl.Visible = false;
            this.btnMotionControl.Click += new EventHandler(this.btnMotionControl_Click);
            // 
            // btnPositionLoop
            // 
            this.btnPositionLoop.AccessibleRole = AccessibleRole.PushButton;
            this.btnPositionLoop.Anchor = AnchorStyles.Left;
            this.btnPositionLoop.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnPositionLoop.Enabled = false;
            this.btnPositionLoop.Location = new Point(492, 6);
            this.btnPositionLoop.Name = "btnPositionLoop";
            this.btnPositionLoop.Size = new Size(75, 30);
            this.btnPositionLoop.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnPositionLoop.TabIndex = 57;
            this.btnPositionLoop.Text = "位置循环";
            this.btnPositionLoop.Visible = false;
            this.btnPositionLoop.Click += new EventHandler(this.btnPositionLoop_Click);
            // 
            // btnEncoderZero
            // 
            this.btnEncoderZero.AccessibleRole = AccessibleRole.PushButton;
            this.btnEncoderZero.Anchor = AnchorStyles.Left;
            this.btnEncoderZero.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnEncoderZero.Enabled = false;
            this.btnEncoderZero.Location = new Point(573, 6);
            this.btnEncoderZero.Name = "btnEncoderZero";
            this.btnEncoderZero.Size = new Size(75, 30);
            this.btnEncoderZero.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnEncoderZero.TabIndex = 58;
            this.btnEncoderZero.Text = "编码器调零";
            this.btnEncoderZero.Visible = false;
            this.btnEncoderZero.Click += new EventHandler(this.btnEncoderZero_Click);
            // 
            // btnReboot
            // 
            this.btnReboot.AccessibleRole = AccessibleRole.PushButton;
            this.btnReboot.Anchor = AnchorStyles.Left;
            this.btnReboot.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnReboot.Enabled = false;
            this.btnReboot.Location = new Point(6, 42);
            this.btnReboot.Name = "btnReboot";
            this.btnReboot.Size = new Size(75, 30);
            this.btnReboot.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnReboot.TabIndex = 59;
            this.btnReboot.Text = "软重启";
            this.btnReboot.Visible = false;
            this.btnReboot.Click += new EventHandler(this.btnReboot_Click);
            // 
            // btnUpgrade
            // 
            this.btnUpgrade.AccessibleRole = AccessibleRole.PushButton;
            this.btnUpgrade.Anchor = AnchorStyles.Left;
            this.btnUpgrade.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnUpgrade.Enabled = false;
            this.btnUpgrade.Location = new Point(87, 42);
            this.btnUpgrade.Name = "btnUpgrade";
            this.btnUpgrade.Size = new Size(75, 30);
            this.btnUpgrade.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnUpgrade.TabIndex = 60;
            this.btnUpgrade.Text = "固件升级";
            this.btnUpgrade.Visible = false;
            this.btnUpgrade.Click += new EventHandler(this.btnUpgrade_Click);
            // 
            // btnSvcVersion
            // 
            this.btnSvcVersion.AccessibleRole = AccessibleRole.PushButton;
            this.btnSvcVersion.Anchor = AnchorStyles.Left;
            this.btnSvcVersion.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnSvcVersion.Enabled = false;
            this.btnSvcVersion.Location = new Point(168, 42);
            this.btnSvcVersion.Name = "btnSvcVersion";
            this.btnSvcVersion.Size = new Size(75, 30);
            this.btnSvcVersion.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnSvcVersion.TabIndex = 61;
            this.btnSvcVersion.Text = "读版本号";
            this.btnSvcVersion.Visible = false;
            this.btnSvcVersion.Click += new EventHandler(this.btnSvcVersion_Click);
            // 
            // btnModelNumber
            // 
            this.btnModelNumber.AccessibleRole = AccessibleRole.PushButton;
            this.btnModelNumber.Anchor = AnchorStyles.Left;
            this.btnModelNumber.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnModelNumber.Enabled = false;
            this.btnModelNumber.Location = new Point(249, 42);
            this.btnModelNumber.Name = "btnModelNumber";
            this.btnModelNumber.Size = new Size(75, 30);
            this.btnModelNumber.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnModelNumber.TabIndex = 62;
            this.btnModelNumber.Text = "驱动器型号";
            this.btnModelNumber.Visible = false;
            this.btnModelNumber.Click += new EventHandler(this.btnModelNumber_Click);
            // 
            // btnBaudRateAdjust
            // 
            this.btnBaudRateAdjust.AccessibleRole = AccessibleRole.PushButton;
            this.btnBaudRateAdjust.Anchor = AnchorStyles.Left;
            this.btnBaudRateAdjust.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnBaudRateAdjust.Enabled = false;
            this.btnBaudRateAdjust.Location = new Point(330, 42);
            this.btnBaudRateAdjust.Name = "btnBaudRateAdjust";
            this.btnBaudRateAdjust.Size = new Size(75, 30);
            this.btnBaudRateAdjust.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnBaudRateAdjust.TabIndex = 63;
            this.btnBaudRateAdjust.Text = "波特率调整";
            this.btnBaudRateAdjust.Visible = false;
            this.btnBaudRateAdjust.Click += new EventHandler(this.btnBaudRateAdjust_Click);
            // 
            // btnBoardTest
            // 
            this.btnBoardTest.AccessibleRole = AccessibleRole.PushButton;
            this.btnBoardTest.Anchor = AnchorStyles.Left;
            this.btnBoardTest.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnBoardTest.Enabled = false;
            this.btnBoardTest.Location = new Point(411, 42);
            this.btnBoardTest.Name = "btnBoardTest";
            this.btnBoardTest.Size = new Size(75, 30);
            this.btnBoardTest.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnBoardTest.TabIndex = 64;
            this.btnBoardTest.Text = "单板测试";
            this.btnBoardTest.Visible = false;
            this.btnBoardTest.Click += new EventHandler(this.btnDriveTest_Click);
            // 
            // btnDriveTest
            // 
            this.btnDriveTest.AccessibleRole = AccessibleRole.PushButton;
            this.btnDriveTest.Anchor = AnchorStyles.Left;
            this.btnDriveTest.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnDriveTest.Enabled = false;
            this.btnDriveTest.Location = new Point(492, 42);
            this.btnDriveTest.Name = "btnDriveTest";
            this.btnDriveTest.Size = new Size(75, 30);
            this.btnDriveTest.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnDriveTest.TabIndex = 65;
            this.btnDriveTest.Text = "整机测试";
            this.btnDriveTest.Visible = false;
            this.btnDriveTest.Click += new EventHandler(this.btnDriveTestSupplier_Click);
            // 
            // btnDriveTest2
            // 
            this.btnDriveTest2.AccessibleRole = AccessibleRole.PushButton;
            this.btnDriveTest2.Anchor = AnchorStyles.Left;
            this.btnDriveTest2.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnDriveTest2.Enabled = false;
            this.btnDriveTest2.Location = new Point(573, 42);
            this.btnDriveTest2.Name = "btnDriveTest2";
            this.btnDriveTest2.Size = new Size(75, 30);
            this.btnDriveTest2.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnDriveTest2.TabIndex = 66;
            this.btnDriveTest2.Text = "整机测试2";
            this.btnDriveTest2.Visible = false;
            this.btnDriveTest2.Click += new EventHandler(this.btnDriveTest2Supplier_Click);
            // 
            // btnSpeedFluctuationTest
            // 
            this.btnSpeedFluctuationTest.AccessibleRole = AccessibleRole.PushButton;
            this.btnSpeedFluctuationTest.Anchor = AnchorStyles.Left;
            this.btnSpeedFluctuationTest.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnSpeedFluctuationTest.Enabled = false;
            this.btnSpeedFluctuationTest.Location = new Point(654, 42);
            this.btnSpeedFluctuationTest.Name = "btnSpeedFluctuationTest";
            this.btnSpeedFluctuationTest.Size = new Size(110, 30);
            this.btnSpeedFluctuationTest.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnSpeedFluctuationTest.TabIndex = 68;
            this.btnSpeedFluctuationTest.Text = "转速波动测试";
            this.btnSpeedFluctuationTest.Visible = false;
            this.btnSpeedFluctuationTest.Click += new EventHandler(this.btnSpeedFluctuationTest_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.AccessibleRole = AccessibleRole.PushButton;
            this.btnUpdate.Anchor = AnchorStyles.Left;
            this.btnUpdate.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnUpdate.Location = new Point(735, 42);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new Size(75, 30);
            this.btnUpdate.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnUpdate.TabIndex = 67;
            this.btnUpdate.Text = "检查更新";
            this.btnUpdate.Click += new EventHandler(this.btnUpdate_Click);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.BackColor = Color.FromArgb(194, 217, 247);
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.workspaceHost, 0, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(6, 222);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.Padding = new Padding(3);
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new Size(670, 229);
            this.tableLayoutPanel2.TabIndex = 3;
            // 
            // workspaceHost
            // 
            this.workspaceHost.Dock = DockStyle.Fill;
            this.workspaceHost.Location = new Point(6, 6);
            this.workspaceHost.Name = "workspaceHost";
            this.workspaceHost.Size = new Size(658, 217);
            this.workspaceHost.TabIndex = 20;
            // 
            // statusStripMain
            // 
            this.statusStripMain.Items.AddRange(new ToolStripItem[] {
                this.toolStripStatusLabelAnalyzerCaption,
                this.toolStripStatusLabelAnalyzerInfo});
            this.statusStripMain.Location = new Point(3, 438);
            this.statusStripMain.Name = "statusStripMain";
            this.statusStripMain.Padding = new Padding(0);
            this.statusStripMain.Size = new Size(682, 22);
            this.statusStripMain.SizingGrip = false;
            this.statusStripMain.TabIndex = 2;
            this.statusStripMain.Visible = false;
            // 
            // toolStripStatusLabelAnalyzerCaption
            // 
            this.toolStripStatusLabelAnalyzerCaption.Margin = new Padding(0);
            this.toolStripStatusLabelAnalyzerCaption.Name = "toolStripStatusLabelAnalyzerCaption";
            this.toolStripStatusLabelAnalyzerCaption.Size = new Size(80, 22);
            this.toolStripStatusLabelAnalyzerCaption.Text = "分析仪信息：";
            this.toolStripStatusLabelAnalyzerCaption.Visible = false;
            // 
            // toolStripStatusLabelAnalyzerInfo
            // 
            this.toolStripStatusLabelAnalyzerInfo.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabelAnalyzerInfo.ForeColor = Color.Red;
            this.toolStripStatusLabelAnalyzerInfo.Margin = new Padding(0);
            this.toolStripStatusLabelAnalyzerInfo.Name = "toolStripStatusLabelAnalyzerInfo";
            this.toolStripStatusLabelAnalyzerInfo.Size = new Size(0, 0);
            this.toolStripStatusLabelAnalyzerInfo.Spring = true;
            this.toolStripStatusLabelAnalyzerInfo.TextAlign = ContentAlignment.MiddleLeft;
            this.toolStripStatusLabelAnalyzerInfo.Visible = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(194, 217, 247);
            this.ClientSize = new Size(688, 463);
            this.Controls.Add(this.statusStripMain);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "MainForm";
            this.Padding = new Padding(3);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ICAN分析工具";
            this.Load += new EventHandler(this.Form_Load);
            this.Shown += new EventHandler(this.MainForm_Shown);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanelConnect.ResumeLayout(false);
            this.tableLayoutPanelConnect.PerformLayout();
            this.flowLayoutPanelNodeRow.ResumeLayout(false);
            this.flowLayoutPanelNodeRow.PerformLayout();
            this.flowLayoutPanelDriveRadios.ResumeLayout(false);
            this.flowLayoutPanelDriveRadios.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.statusStripMain.ResumeLayout(false);
            this.statusStripMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>One row of the analyzer vendor / channel drop-down.</summary>
        private sealed class AnalyzerVendorItem
        {
            /// <summary>
            /// Stores the vendor name as the initial display line; a null catalog becomes an empty
            /// array, so the supported-devices dialog always gets a list.
            /// </summary>
            public AnalyzerVendorItem(
                string baseVendorName,
                Action<AnalyzerVendorItem, uint> search,
                Func<byte, ICANFDAnalyzer> create,
                IReadOnlyList<VendorSupportedDeviceInfo> supportedDevices)
            {
                BaseVendorName = baseVendorName;
                RunSearch = search;
                Create = create;
                SupportedDevices = supportedDevices ?? new VendorSupportedDeviceInfo[0];
                ComboLine = baseVendorName;
            }

            /// <summary>
            /// Display line text is built from BaseVendorName and, for discovery rows, from the
            /// responding bit rates.
            /// </summary>
            public uint[] PerDevicePlcks { get; set; } = new uint[0];

            public string BaseVendorName { get; }

            /// <summary>
            /// Search callback run after each scan and each offline baud change; for discovery rows
            /// it sets DeviceFound.
            /// </summary>
            public Action<AnalyzerVendorItem, uint>? RunSearch { get; }

            /// <summary>
            /// Factory called on Connect with ConnectionDevIndex to build the analyzer for this
            /// row.
            /// </summary>
            public Func<byte, ICANFDAnalyzer> Create { get; }

            public IReadOnlyList<VendorSupportedDeviceInfo> SupportedDevices { get; }

            public string DisplayName => ComboLine;

            /// <summary>
            /// Controls whether the row is drawn normally or grayed and whether Connect is enabled.
            /// </summary>
            public bool DeviceFound { get; set; }

            public string? ProbedSerial { get; set; }

            public int ScannedDeviceCount { get; set; }

            public byte ConnectionDevIndex { get; set; }

            /// <summary>
            /// Non-null for every row created from a discovery result; it drives grouping, channel
            /// order, sort score and the summary line.
            /// </summary>
            public DiscoveredCanFdChannelRow? DiscoveryRow { get; set; }

            private string ComboLine { get; set; }

            /// <summary>
            /// A discovery row ranks by its activity score; other rows fall back to
            /// ScannedDeviceCount.
            /// </summary>
            public int GetSortScore()
            {
                return DiscoveryRow != null ? DiscoveryRow.SortActivityScore : ScannedDeviceCount;
            }

            /// <summary>Vendor name followed by the bit rates at which nodes answered, e.g. "name（500K 1M）".</summary>
            public void RefreshDiscoveryLineSummary()
            {
                if (DiscoveryRow == null)
                {
                    return;
                }

                var responders = DiscoveryRow.RespondersByArbitrationAndDataBaud;
                var sb = new StringBuilder(BaseVendorName);
                if (responders.Count > 0)
                {
                    sb.Append('（');
                    var first = true;
                    foreach (var baud in responders.Keys.OrderBy(k => k))
                    {
                        if (!responders.TryGetValue(baud, out var nodes) || nodes == null || nodes.Count == 0)
                        {
                            continue;
                        }

                        if (!first)
                        {
                            sb.Append(' ');
                        }

                        first = false;
                        sb.Append(FormatNomBaudShort(baud));
                    }

                    sb.Append('）');
                }

                ComboLine = sb.ToString();
            }

            public void ResetSearchState()
            {
                DeviceFound = false;
                ProbedSerial = null;
                ScannedDeviceCount = 0;
                PerDevicePlcks = new uint[0];
                ConnectionDevIndex = 0;
                ComboLine = BaseVendorName;
            }

            /// <summary>Vendor name, device count and up to three scanned hardware values.</summary>
            public void RefreshDisplayLine()
            {
                if (DiscoveryRow != null)
                {
                    RefreshDiscoveryLineSummary();
                    return;
                }

                if (ScannedDeviceCount <= 0 || PerDevicePlcks == null || PerDevicePlcks.Length == 0)
                {
                    ComboLine = BaseVendorName;
                    return;
                }

                var sb = new StringBuilder(BaseVendorName);
                sb.Append(' ')
                    .Append(ScannedDeviceCount.ToString(CultureInfo.InvariantCulture))
                    .Append('台');
                var shown = Math.Min(3, PerDevicePlcks.Length);
                for (var i = 0; i < shown; i++)
                {
                    sb.Append(' ').Append(FormatVendorScanHardwareValue(PerDevicePlcks[i]));
                }

                if (ScannedDeviceCount > 3)
                {
                    sb.Append(" ...");
                }

                ComboLine = sb.ToString();
            }

            /// <summary>
            /// Combo text and accessibility read this; it falls back to the base name, then to an
            /// empty string.
            /// </summary>
            public override string ToString()
            {
                return DisplayName ?? BaseVendorName ?? string.Empty;
            }
        }
    }
}
