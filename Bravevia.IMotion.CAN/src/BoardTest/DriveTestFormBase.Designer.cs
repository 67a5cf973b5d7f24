using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Bravevia.IMotion.Component.WaveControl;

namespace Bravevia.IMotion.CAN.BoardTest;

public partial class DriveTestFormBase : global::Bravevia.IMotion.CAN.Common.CanOffice2007FormBase
{
    [DebuggerStepThrough]
    private void InitializeComponent()
    {
        this.splitMain = new System.Windows.Forms.SplitContainer();
        this.tableLayoutLeft = new System.Windows.Forms.TableLayoutPanel();
        this.groupSettings = new System.Windows.Forms.GroupBox();
        this.tableSettings = new System.Windows.Forms.TableLayoutPanel();
        this.btnLoad = new DevComponents.DotNetBar.ButtonX();
        this.chkAutoStartAfterProductNo = new DevComponents.DotNetBar.Controls.CheckBoxX();
        this.lblTargetModel = new DevComponents.DotNetBar.LabelX();
        this.txtTargetModel = new System.Windows.Forms.TextBox();
        this.btnPickTargetModel = new DevComponents.DotNetBar.ButtonX();
        this.lblProductNo = new DevComponents.DotNetBar.LabelX();
        this.txtProductNo = new System.Windows.Forms.TextBox();
        this.txtParamFile = new System.Windows.Forms.TextBox();
        this.lblCurrentMax1000 = new DevComponents.DotNetBar.LabelX();
        this.numCurrentMax1000 = new System.Windows.Forms.NumericUpDown();
        this.lblCurrentMean1000 = new DevComponents.DotNetBar.LabelX();
        this.numCurrentMean1000 = new System.Windows.Forms.NumericUpDown();
        this.lblSpeedBandLower1000 = new DevComponents.DotNetBar.LabelX();
        this.numSpeedBandLower1000 = new System.Windows.Forms.NumericUpDown();
        this.lblSpeedBandUpper1000 = new DevComponents.DotNetBar.LabelX();
        this.numSpeedBandUpper1000 = new System.Windows.Forms.NumericUpDown();
        this.lblCurrentMax10000 = new DevComponents.DotNetBar.LabelX();
        this.numCurrentMax10000 = new System.Windows.Forms.NumericUpDown();
        this.lblCurrentMean10000 = new DevComponents.DotNetBar.LabelX();
        this.numCurrentMean10000 = new System.Windows.Forms.NumericUpDown();
        this.lblUnitCurrentMax1000 = new DevComponents.DotNetBar.LabelX();
        this.lblUnitCurrentMean1000 = new DevComponents.DotNetBar.LabelX();
        this.lblUnitSpeedBandLower1000 = new DevComponents.DotNetBar.LabelX();
        this.lblUnitSpeedBandUpper1000 = new DevComponents.DotNetBar.LabelX();
        this.lblUnitCurrentMax10000 = new DevComponents.DotNetBar.LabelX();
        this.lblUnitCurrentMean10000 = new DevComponents.DotNetBar.LabelX();
        this._lblMotorNo = new DevComponents.DotNetBar.LabelX();
        this._txtMotorNo = new System.Windows.Forms.TextBox();
        this._lblLowSpeedMaxCurrent = new DevComponents.DotNetBar.LabelX();
        this._lblLowSpeedMaxCurrentValue = new System.Windows.Forms.Label();
        this._lblLowSpeedMaxCurrentUnit = new DevComponents.DotNetBar.LabelX();
        this._lblConstSpeedAvgCurrent = new DevComponents.DotNetBar.LabelX();
        this._lblConstSpeedAvgCurrentValue = new System.Windows.Forms.Label();
        this._lblConstSpeedAvgCurrentUnit = new DevComponents.DotNetBar.LabelX();
        this.tableOps = new System.Windows.Forms.TableLayoutPanel();
        this.btnStart = new DevComponents.DotNetBar.ButtonX();
        this.btnStop = new DevComponents.DotNetBar.ButtonX();
        this.btnViewSpeedLog = new DevComponents.DotNetBar.ButtonX();
        this.lblParamFile = new DevComponents.DotNetBar.LabelX();
        this.btnBrowseParamFile = new DevComponents.DotNetBar.ButtonX();
        this.groupSteps = new System.Windows.Forms.GroupBox();
        this.tableSteps = new System.Windows.Forms.TableLayoutPanel();
        this.lblStep1 = new DevComponents.DotNetBar.LabelX();
        this.lblStep2 = new DevComponents.DotNetBar.LabelX();
        this.lblStep3 = new DevComponents.DotNetBar.LabelX();
        this.lblStep4 = new DevComponents.DotNetBar.LabelX();
        this.lblStep5 = new DevComponents.DotNetBar.LabelX();
        this.lblStep6 = new DevComponents.DotNetBar.LabelX();
        this.lblStep7 = new DevComponents.DotNetBar.LabelX();
        this.splitWaveResults = new System.Windows.Forms.SplitContainer();
        this.groupWave = new System.Windows.Forms.GroupBox();
        this.chartDriveTest = new Bravevia.IMotion.Component.WaveControl.BaseChartControl();
        this.groupResults = new System.Windows.Forms.GroupBox();
        this.listTestResults = new System.Windows.Forms.ListBox();
        ((System.ComponentModel.ISupportInitialize)this.splitMain).BeginInit();
        this.splitMain.Panel1.SuspendLayout();
        this.splitMain.Panel2.SuspendLayout();
        this.splitMain.SuspendLayout();
        this.tableLayoutLeft.SuspendLayout();
        this.groupSettings.SuspendLayout();
        this.tableSettings.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)this.numCurrentMax1000).BeginInit();
        ((System.ComponentModel.ISupportInitialize)this.numCurrentMean1000).BeginInit();
        ((System.ComponentModel.ISupportInitialize)this.numSpeedBandLower1000).BeginInit();
        ((System.ComponentModel.ISupportInitialize)this.numSpeedBandUpper1000).BeginInit();
        ((System.ComponentModel.ISupportInitialize)this.numCurrentMax10000).BeginInit();
        ((System.ComponentModel.ISupportInitialize)this.numCurrentMean10000).BeginInit();
        this.tableOps.SuspendLayout();
        this.groupSteps.SuspendLayout();
        this.tableSteps.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)this.splitWaveResults).BeginInit();
        this.splitWaveResults.Panel1.SuspendLayout();
        this.splitWaveResults.Panel2.SuspendLayout();
        this.splitWaveResults.SuspendLayout();
        this.groupWave.SuspendLayout();
        this.groupResults.SuspendLayout();
        this.SuspendLayout();
        this.splitMain.BackColor = System.Drawing.SystemColors.ControlDark;
        this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
        this.splitMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
        this.splitMain.Location = new System.Drawing.Point(3, 3);
        this.splitMain.Name = "splitMain";
        // 
        // splitMain.Panel1
        // 
        this.splitMain.Panel1.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
        this.splitMain.Panel1.Controls.Add((System.Windows.Forms.Control)(object)this.tableLayoutLeft);
        this.splitMain.Panel1.Padding = new System.Windows.Forms.Padding(3);
        // 
        // splitMain.Panel2
        // 
        this.splitMain.Panel2.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
        this.splitMain.Panel2.Controls.Add((System.Windows.Forms.Control)(object)this.splitWaveResults);
        this.splitMain.Panel2.Padding = new System.Windows.Forms.Padding(3);
        this.splitMain.Size = new System.Drawing.Size(710, 612);
        this.splitMain.SplitterDistance = 300;
        this.splitMain.TabIndex = 0;
        // 
        // tableLayoutLeft
        // 
        this.tableLayoutLeft.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
        this.tableLayoutLeft.ColumnCount = 1;
        this.tableLayoutLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
        this.tableLayoutLeft.Controls.Add((System.Windows.Forms.Control)(object)this.groupSettings, 0, 0);
        this.tableLayoutLeft.Controls.Add((System.Windows.Forms.Control)(object)this.groupSteps, 0, 1);
        this.tableLayoutLeft.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutLeft.Location = new System.Drawing.Point(3, 3);
        this.tableLayoutLeft.Name = "tableLayoutLeft";
        this.tableLayoutLeft.Padding = new System.Windows.Forms.Padding(3);
        this.tableLayoutLeft.RowCount = 2;
        this.tableLayoutLeft.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
        this.tableLayoutLeft.Size = new System.Drawing.Size(294, 606);
        this.tableLayoutLeft.TabIndex = 0;
        // 
        // groupSettings
        // 
        this.groupSettings.AutoSize = true;
        this.groupSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.groupSettings.Controls.Add((System.Windows.Forms.Control)(object)this.tableSettings);
        this.groupSettings.Dock = System.Windows.Forms.DockStyle.Top;
        this.groupSettings.Font = new System.Drawing.Font("宋体", 9f);
        this.groupSettings.Location = new System.Drawing.Point(6, 6);
        this.groupSettings.Name = "groupSettings";
        this.groupSettings.Size = new System.Drawing.Size(282, 393);
        this.groupSettings.TabIndex = 0;
        this.groupSettings.TabStop = false;
        this.groupSettings.Text = "基本信息";
        // 
        // tableSettings
        // 
        this.tableSettings.AutoSize = true;
        this.tableSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableSettings.ColumnCount = 3;
        this.tableSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
        this.tableSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.btnLoad, 0, 0);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.chkAutoStartAfterProductNo, 1, 0);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblTargetModel, 0, 1);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.txtTargetModel, 1, 1);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.btnPickTargetModel, 2, 1);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblProductNo, 0, 2);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.txtProductNo, 1, 2);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.txtParamFile, 1, 3);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblCurrentMax1000, 0, 4);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.numCurrentMax1000, 1, 4);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblUnitCurrentMax1000, 2, 4);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblCurrentMean1000, 0, 5);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.numCurrentMean1000, 1, 5);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblUnitCurrentMean1000, 2, 5);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblSpeedBandLower1000, 0, 6);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.numSpeedBandLower1000, 1, 6);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblUnitSpeedBandLower1000, 2, 6);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblSpeedBandUpper1000, 0, 7);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.numSpeedBandUpper1000, 1, 7);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblUnitSpeedBandUpper1000, 2, 7);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblCurrentMax10000, 0, 8);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.numCurrentMax10000, 1, 8);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblUnitCurrentMax10000, 2, 8);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblCurrentMean10000, 0, 9);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.numCurrentMean10000, 1, 9);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblUnitCurrentMean10000, 2, 9);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this._lblMotorNo, 0, 11);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this._txtMotorNo, 1, 11);
        this.tableSettings.SetColumnSpan(this._txtMotorNo, 2);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this._lblLowSpeedMaxCurrent, 0, 14);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this._lblLowSpeedMaxCurrentValue, 1, 14);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this._lblLowSpeedMaxCurrentUnit, 2, 14);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this._lblConstSpeedAvgCurrent, 0, 15);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this._lblConstSpeedAvgCurrentValue, 1, 15);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this._lblConstSpeedAvgCurrentUnit, 2, 15);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.tableOps, 0, 16);
        this.tableSettings.SetColumnSpan(this.tableOps, 3);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.lblParamFile, 0, 3);
        this.tableSettings.Controls.Add((System.Windows.Forms.Control)(object)this.btnBrowseParamFile, 2, 3);
        this.tableSettings.Dock = System.Windows.Forms.DockStyle.Top;
        this.tableSettings.Location = new System.Drawing.Point(3, 17);
        this.tableSettings.Name = "tableSettings";
        this.tableSettings.Padding = new System.Windows.Forms.Padding(3);
        this.tableSettings.RowCount = 17;
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSettings.Size = new System.Drawing.Size(276, 373);
        this.tableSettings.TabIndex = 0;
        // 
        // btnLoad
        // 
        this.btnLoad.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
        this.btnLoad.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.btnLoad.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
        this.btnLoad.Location = new System.Drawing.Point(6, 6);
        this.btnLoad.Name = "btnLoad";
        this.btnLoad.Size = new System.Drawing.Size(75, 30);
        this.btnLoad.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
        this.btnLoad.TabIndex = 0;
        this.btnLoad.Text = "加载";
        this.btnLoad.Click += new System.EventHandler(btnLoad_Click);
        // 
        // chkAutoStartAfterProductNo
        // 
        this.chkAutoStartAfterProductNo.Anchor = System.Windows.Forms.AnchorStyles.Right;
        this.chkAutoStartAfterProductNo.AutoSize = true;
        this.chkAutoStartAfterProductNo.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.tableSettings.SetColumnSpan(this.chkAutoStartAfterProductNo, 2);
        this.chkAutoStartAfterProductNo.Location = new System.Drawing.Point(173, 12);
        this.chkAutoStartAfterProductNo.Name = "chkAutoStartAfterProductNo";
        this.chkAutoStartAfterProductNo.Size = new System.Drawing.Size(101, 18);
        this.chkAutoStartAfterProductNo.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
        this.chkAutoStartAfterProductNo.TabIndex = 1;
        this.chkAutoStartAfterProductNo.Text = "回车自动测试";
        // 
        // lblTargetModel
        // 
        this.lblTargetModel.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblTargetModel.AutoSize = true;
        this.lblTargetModel.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblTargetModel.Location = new System.Drawing.Point(6, 44);
        this.lblTargetModel.Name = "lblTargetModel";
        this.lblTargetModel.Padding = new System.Windows.Forms.Padding(3);
        this.lblTargetModel.Size = new System.Drawing.Size(68, 18);
        this.lblTargetModel.TabIndex = 2;
        this.lblTargetModel.Text = "目标型号：";
        // 
        // txtTargetModel
        // 
        this.txtTargetModel.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.txtTargetModel.Location = new System.Drawing.Point(173, 43);
        this.txtTargetModel.Name = "txtTargetModel";
        this.txtTargetModel.Size = new System.Drawing.Size(63, 21);
        this.txtTargetModel.TabIndex = 3;
        // 
        // btnPickTargetModel
        // 
        this.btnPickTargetModel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
        this.btnPickTargetModel.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.btnPickTargetModel.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
        this.btnPickTargetModel.Location = new System.Drawing.Point(242, 42);
        this.btnPickTargetModel.Name = "btnPickTargetModel";
        this.btnPickTargetModel.Size = new System.Drawing.Size(28, 23);
        this.btnPickTargetModel.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
        this.btnPickTargetModel.TabIndex = 4;
        this.btnPickTargetModel.TabStop = false;
        this.btnPickTargetModel.Text = "…";
        this.btnPickTargetModel.Click += new System.EventHandler(btnPickTargetModel_Click);
        // 
        // lblProductNo
        // 
        this.lblProductNo.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblProductNo.AutoSize = true;
        this.lblProductNo.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblProductNo.Location = new System.Drawing.Point(6, 72);
        this.lblProductNo.Name = "lblProductNo";
        this.lblProductNo.Padding = new System.Windows.Forms.Padding(3);
        this.lblProductNo.Size = new System.Drawing.Size(68, 18);
        this.lblProductNo.TabIndex = 5;
        this.lblProductNo.Text = "生产编号：";
        // 
        // txtProductNo
        // 
        this.txtProductNo.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.tableSettings.SetColumnSpan(this.txtProductNo, 2);
        this.txtProductNo.Location = new System.Drawing.Point(173, 71);
        this.txtProductNo.Name = "txtProductNo";
        this.txtProductNo.Size = new System.Drawing.Size(97, 21);
        this.txtProductNo.TabIndex = 6;
        // 
        // txtParamFile
        // 
        this.txtParamFile.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.txtParamFile.Location = new System.Drawing.Point(173, 99);
        this.txtParamFile.Name = "txtParamFile";
        this.txtParamFile.Size = new System.Drawing.Size(63, 21);
        this.txtParamFile.TabIndex = 21;
        this.txtParamFile.Visible = false;
        // 
        // lblCurrentMax1000
        // 
        this.lblCurrentMax1000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblCurrentMax1000.AutoSize = true;
        this.lblCurrentMax1000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblCurrentMax1000.Location = new System.Drawing.Point(6, 128);
        this.lblCurrentMax1000.Name = "lblCurrentMax1000";
        this.lblCurrentMax1000.Padding = new System.Windows.Forms.Padding(3);
        this.lblCurrentMax1000.Size = new System.Drawing.Size(124, 18);
        this.lblCurrentMax1000.TabIndex = 23;
        this.lblCurrentMax1000.Text = "低速电流阈值：";
        // 
        // numCurrentMax1000
        // 
        this.numCurrentMax1000.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.tableSettings.SetColumnSpan(this.numCurrentMax1000, 1);
        this.numCurrentMax1000.DecimalPlaces = 4;
        this.numCurrentMax1000.Increment = new decimal(new int[4] { 1, 0, 0, 65536 });
        this.numCurrentMax1000.Location = new System.Drawing.Point(173, 127);
        this.numCurrentMax1000.Maximum = new decimal(new int[4] { DriveTestWaveMotorOnDelayMs, 0, 0, 0 });
        this.numCurrentMax1000.Name = "numCurrentMax1000";
        this.numCurrentMax1000.Size = new System.Drawing.Size(97, 21);
        this.numCurrentMax1000.TabIndex = 24;
        // 
        // lblCurrentMean1000
        // 
        this.lblCurrentMean1000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblCurrentMean1000.AutoSize = true;
        this.lblCurrentMean1000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblCurrentMean1000.Location = new System.Drawing.Point(6, 155);
        this.lblCurrentMean1000.Name = "lblCurrentMean1000";
        this.lblCurrentMean1000.Padding = new System.Windows.Forms.Padding(3);
        this.lblCurrentMean1000.Size = new System.Drawing.Size(149, 18);
        this.lblCurrentMean1000.TabIndex = 25;
        this.lblCurrentMean1000.Text = "低速电流均值阈值：";
        // 
        // numCurrentMean1000
        // 
        this.numCurrentMean1000.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.tableSettings.SetColumnSpan(this.numCurrentMean1000, 1);
        this.numCurrentMean1000.DecimalPlaces = 4;
        this.numCurrentMean1000.Increment = new decimal(new int[4] { 1, 0, 0, 65536 });
        this.numCurrentMean1000.Location = new System.Drawing.Point(173, 154);
        this.numCurrentMean1000.Maximum = new decimal(new int[4] { DriveTestWaveMotorOnDelayMs, 0, 0, 0 });
        this.numCurrentMean1000.Name = "numCurrentMean1000";
        this.numCurrentMean1000.Size = new System.Drawing.Size(97, 21);
        this.numCurrentMean1000.TabIndex = 26;
        // 
        // lblSpeedBandLower1000
        // 
        this.lblSpeedBandLower1000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblSpeedBandLower1000.AutoSize = true;
        this.lblSpeedBandLower1000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblSpeedBandLower1000.Location = new System.Drawing.Point(6, 182);
        this.lblSpeedBandLower1000.Name = "lblSpeedBandLower1000";
        this.lblSpeedBandLower1000.Padding = new System.Windows.Forms.Padding(3);
        this.lblSpeedBandLower1000.Size = new System.Drawing.Size(161, 18);
        this.lblSpeedBandLower1000.TabIndex = 30;
        this.lblSpeedBandLower1000.Text = "低速转速最小阈值：";
        // 
        // numSpeedBandLower1000
        // 
        this.numSpeedBandLower1000.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.tableSettings.SetColumnSpan(this.numSpeedBandLower1000, 1);
        this.numSpeedBandLower1000.Location = new System.Drawing.Point(173, 181);
        this.numSpeedBandLower1000.Maximum = new decimal(new int[4] { 20000, 0, 0, 0 });
        this.numSpeedBandLower1000.Name = "numSpeedBandLower1000";
        this.numSpeedBandLower1000.Size = new System.Drawing.Size(97, 21);
        this.numSpeedBandLower1000.TabIndex = 31;
        this.numSpeedBandLower1000.Value = new decimal(new int[4] { 550, 0, 0, 0 });
        // 
        // lblSpeedBandUpper1000
        // 
        this.lblSpeedBandUpper1000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblSpeedBandUpper1000.AutoSize = true;
        this.lblSpeedBandUpper1000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblSpeedBandUpper1000.Location = new System.Drawing.Point(6, 209);
        this.lblSpeedBandUpper1000.Name = "lblSpeedBandUpper1000";
        this.lblSpeedBandUpper1000.Padding = new System.Windows.Forms.Padding(3);
        this.lblSpeedBandUpper1000.Size = new System.Drawing.Size(161, 18);
        this.lblSpeedBandUpper1000.TabIndex = 32;
        this.lblSpeedBandUpper1000.Text = "低速转速最大阈值：";
        // 
        // numSpeedBandUpper1000
        // 
        this.numSpeedBandUpper1000.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.tableSettings.SetColumnSpan(this.numSpeedBandUpper1000, 1);
        this.numSpeedBandUpper1000.Location = new System.Drawing.Point(173, 208);
        this.numSpeedBandUpper1000.Maximum = new decimal(new int[4] { 20000, 0, 0, 0 });
        this.numSpeedBandUpper1000.Name = "numSpeedBandUpper1000";
        this.numSpeedBandUpper1000.Size = new System.Drawing.Size(97, 21);
        this.numSpeedBandUpper1000.TabIndex = 33;
        this.numSpeedBandUpper1000.Value = new decimal(new int[4] { 850, 0, 0, 0 });
        // 
        // lblCurrentMax10000
        // 
        this.lblCurrentMax10000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblCurrentMax10000.AutoSize = true;
        this.lblCurrentMax10000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblCurrentMax10000.Location = new System.Drawing.Point(6, 236);
        this.lblCurrentMax10000.Name = "lblCurrentMax10000";
        this.lblCurrentMax10000.Padding = new System.Windows.Forms.Padding(3);
        this.lblCurrentMax10000.Size = new System.Drawing.Size(124, 18);
        this.lblCurrentMax10000.TabIndex = 27;
        this.lblCurrentMax10000.Text = "高速电流阈值：";
        // 
        // numCurrentMax10000
        // 
        this.numCurrentMax10000.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.tableSettings.SetColumnSpan(this.numCurrentMax10000, 1);
        this.numCurrentMax10000.DecimalPlaces = 4;
        this.numCurrentMax10000.Increment = new decimal(new int[4] { 1, 0, 0, 65536 });
        this.numCurrentMax10000.Location = new System.Drawing.Point(173, 235);
        this.numCurrentMax10000.Maximum = new decimal(new int[4] { DriveTestWaveMotorOnDelayMs, 0, 0, 0 });
        this.numCurrentMax10000.Name = "numCurrentMax10000";
        this.numCurrentMax10000.Size = new System.Drawing.Size(97, 21);
        this.numCurrentMax10000.TabIndex = 28;
        // 
        // lblCurrentMean10000
        // 
        this.lblCurrentMean10000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblCurrentMean10000.AutoSize = true;
        this.lblCurrentMean10000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblCurrentMean10000.Location = new System.Drawing.Point(6, 263);
        this.lblCurrentMean10000.Name = "lblCurrentMean10000";
        this.lblCurrentMean10000.Padding = new System.Windows.Forms.Padding(3);
        this.lblCurrentMean10000.Size = new System.Drawing.Size(149, 18);
        this.lblCurrentMean10000.TabIndex = 29;
        this.lblCurrentMean10000.Text = "高速电流均值阈值：";
        // 
        // numCurrentMean10000
        // 
        this.numCurrentMean10000.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this.tableSettings.SetColumnSpan(this.numCurrentMean10000, 1);
        this.numCurrentMean10000.DecimalPlaces = 4;
        this.numCurrentMean10000.Increment = new decimal(new int[4] { 1, 0, 0, 65536 });
        this.numCurrentMean10000.Location = new System.Drawing.Point(173, 262);
        this.numCurrentMean10000.Maximum = new decimal(new int[4] { DriveTestWaveMotorOnDelayMs, 0, 0, 0 });
        this.numCurrentMean10000.Name = "numCurrentMean10000";
        this.numCurrentMean10000.Size = new System.Drawing.Size(97, 21);
        this.numCurrentMean10000.TabIndex = 30;
        // 
        // lblUnitCurrentMax1000
        // 
        this.lblUnitCurrentMax1000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblUnitCurrentMax1000.AutoSize = true;
        this.lblUnitCurrentMax1000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblUnitCurrentMax1000.Name = "lblUnitCurrentMax1000";
        this.lblUnitCurrentMax1000.Padding = new System.Windows.Forms.Padding(3);
        this.lblUnitCurrentMax1000.Text = "A";
        // 
        // lblUnitCurrentMean1000
        // 
        this.lblUnitCurrentMean1000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblUnitCurrentMean1000.AutoSize = true;
        this.lblUnitCurrentMean1000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblUnitCurrentMean1000.Name = "lblUnitCurrentMean1000";
        this.lblUnitCurrentMean1000.Padding = new System.Windows.Forms.Padding(3);
        this.lblUnitCurrentMean1000.Text = "A";
        // 
        // lblUnitSpeedBandLower1000
        // 
        this.lblUnitSpeedBandLower1000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblUnitSpeedBandLower1000.AutoSize = true;
        this.lblUnitSpeedBandLower1000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblUnitSpeedBandLower1000.Name = "lblUnitSpeedBandLower1000";
        this.lblUnitSpeedBandLower1000.Padding = new System.Windows.Forms.Padding(3);
        this.lblUnitSpeedBandLower1000.Text = "rpm";
        // 
        // lblUnitSpeedBandUpper1000
        // 
        this.lblUnitSpeedBandUpper1000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblUnitSpeedBandUpper1000.AutoSize = true;
        this.lblUnitSpeedBandUpper1000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblUnitSpeedBandUpper1000.Name = "lblUnitSpeedBandUpper1000";
        this.lblUnitSpeedBandUpper1000.Padding = new System.Windows.Forms.Padding(3);
        this.lblUnitSpeedBandUpper1000.Text = "rpm";
        // 
        // lblUnitCurrentMax10000
        // 
        this.lblUnitCurrentMax10000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblUnitCurrentMax10000.AutoSize = true;
        this.lblUnitCurrentMax10000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblUnitCurrentMax10000.Name = "lblUnitCurrentMax10000";
        this.lblUnitCurrentMax10000.Padding = new System.Windows.Forms.Padding(3);
        this.lblUnitCurrentMax10000.Text = "A";
        // 
        // lblUnitCurrentMean10000
        // 
        this.lblUnitCurrentMean10000.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblUnitCurrentMean10000.AutoSize = true;
        this.lblUnitCurrentMean10000.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblUnitCurrentMean10000.Name = "lblUnitCurrentMean10000";
        this.lblUnitCurrentMean10000.Padding = new System.Windows.Forms.Padding(3);
        this.lblUnitCurrentMean10000.Text = "A";
        // 
        // _lblMotorNo
        // 
        this._lblMotorNo.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this._lblMotorNo.AutoSize = true;
        this._lblMotorNo.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this._lblMotorNo.Margin = new System.Windows.Forms.Padding(3);
        this._lblMotorNo.Name = "_lblMotorNo";
        this._lblMotorNo.Padding = new System.Windows.Forms.Padding(3);
        this._lblMotorNo.Text = "电机编号：";
        this._lblMotorNo.Visible = false;
        // 
        // _txtMotorNo
        // 
        this._txtMotorNo.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        this._txtMotorNo.ImeMode = System.Windows.Forms.ImeMode.Disable;
        this._txtMotorNo.Name = "_txtMotorNo";
        this._txtMotorNo.Visible = false;
        this._txtMotorNo.KeyPress += new System.Windows.Forms.KeyPressEventHandler(TxtMotorNo_KeyPress);
        // 
        // _lblLowSpeedMaxCurrent
        // 
        this._lblLowSpeedMaxCurrent.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this._lblLowSpeedMaxCurrent.AutoSize = true;
        this._lblLowSpeedMaxCurrent.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this._lblLowSpeedMaxCurrent.Margin = new System.Windows.Forms.Padding(3);
        this._lblLowSpeedMaxCurrent.Name = "_lblLowSpeedMaxCurrent";
        this._lblLowSpeedMaxCurrent.Padding = new System.Windows.Forms.Padding(3);
        this._lblLowSpeedMaxCurrent.Text = "低速最大电流：";
        this._lblLowSpeedMaxCurrent.Visible = false;
        // 
        // _lblLowSpeedMaxCurrentValue
        // 
        this._lblLowSpeedMaxCurrentValue.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this._lblLowSpeedMaxCurrentValue.AutoSize = true;
        this._lblLowSpeedMaxCurrentValue.ForeColor = System.Drawing.Color.Red;
        this._lblLowSpeedMaxCurrentValue.Margin = new System.Windows.Forms.Padding(3);
        this._lblLowSpeedMaxCurrentValue.Name = "_lblLowSpeedMaxCurrentValue";
        this._lblLowSpeedMaxCurrentValue.Text = "_";
        this._lblLowSpeedMaxCurrentValue.Visible = false;
        // 
        // _lblLowSpeedMaxCurrentUnit
        // 
        this._lblLowSpeedMaxCurrentUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this._lblLowSpeedMaxCurrentUnit.AutoSize = true;
        this._lblLowSpeedMaxCurrentUnit.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this._lblLowSpeedMaxCurrentUnit.Margin = new System.Windows.Forms.Padding(3);
        this._lblLowSpeedMaxCurrentUnit.Name = "_lblLowSpeedMaxCurrentUnit";
        this._lblLowSpeedMaxCurrentUnit.Padding = new System.Windows.Forms.Padding(3);
        this._lblLowSpeedMaxCurrentUnit.Text = "mA";
        this._lblLowSpeedMaxCurrentUnit.Visible = false;
        // 
        // _lblConstSpeedAvgCurrent
        // 
        this._lblConstSpeedAvgCurrent.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this._lblConstSpeedAvgCurrent.AutoSize = true;
        this._lblConstSpeedAvgCurrent.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this._lblConstSpeedAvgCurrent.Margin = new System.Windows.Forms.Padding(3);
        this._lblConstSpeedAvgCurrent.Name = "_lblConstSpeedAvgCurrent";
        this._lblConstSpeedAvgCurrent.Padding = new System.Windows.Forms.Padding(3);
        this._lblConstSpeedAvgCurrent.Text = "匀速平均电流：";
        this._lblConstSpeedAvgCurrent.Visible = false;
        // 
        // _lblConstSpeedAvgCurrentValue
        // 
        this._lblConstSpeedAvgCurrentValue.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this._lblConstSpeedAvgCurrentValue.AutoSize = true;
        this._lblConstSpeedAvgCurrentValue.ForeColor = System.Drawing.Color.Red;
        this._lblConstSpeedAvgCurrentValue.Margin = new System.Windows.Forms.Padding(3);
        this._lblConstSpeedAvgCurrentValue.Name = "_lblConstSpeedAvgCurrentValue";
        this._lblConstSpeedAvgCurrentValue.Text = "_";
        this._lblConstSpeedAvgCurrentValue.Visible = false;
        // 
        // _lblConstSpeedAvgCurrentUnit
        // 
        this._lblConstSpeedAvgCurrentUnit.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this._lblConstSpeedAvgCurrentUnit.AutoSize = true;
        this._lblConstSpeedAvgCurrentUnit.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this._lblConstSpeedAvgCurrentUnit.Margin = new System.Windows.Forms.Padding(3);
        this._lblConstSpeedAvgCurrentUnit.Name = "_lblConstSpeedAvgCurrentUnit";
        this._lblConstSpeedAvgCurrentUnit.Padding = new System.Windows.Forms.Padding(3);
        this._lblConstSpeedAvgCurrentUnit.Text = "mA";
        this._lblConstSpeedAvgCurrentUnit.Visible = false;
        // 
        // tableOps
        // 
        this.tableOps.AutoSize = true;
        this.tableOps.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableOps.ColumnCount = 2;
        this.tableSettings.SetColumnSpan(this.tableOps, 3);
        this.tableOps.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50f));
        this.tableOps.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50f));
        this.tableOps.Controls.Add((System.Windows.Forms.Control)(object)this.btnStart, 0, 0);
        this.tableOps.Controls.Add((System.Windows.Forms.Control)(object)this.btnStop, 1, 0);
        this.tableOps.Controls.Add((System.Windows.Forms.Control)(object)this.btnViewSpeedLog, 0, 1);
        this.tableOps.Dock = System.Windows.Forms.DockStyle.Top;
        this.tableOps.Location = new System.Drawing.Point(6, 289);
        this.tableOps.Name = "tableOps";
        this.tableOps.Padding = new System.Windows.Forms.Padding(3);
        this.tableOps.RowCount = 2;
        this.tableOps.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableOps.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableOps.Size = new System.Drawing.Size(264, 78);
        this.tableOps.TabIndex = 7;
        // 
        // btnStart
        // 
        this.btnStart.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
        this.btnStart.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
        this.btnStart.Dock = System.Windows.Forms.DockStyle.Fill;
        this.btnStart.Location = new System.Drawing.Point(6, 6);
        this.btnStart.Name = "btnStart";
        this.btnStart.Size = new System.Drawing.Size(123, 30);
        this.btnStart.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
        this.btnStart.TabIndex = 0;
        this.btnStart.Text = "开始";
        this.btnStart.Click += new System.EventHandler(btnStart_Click);
        // 
        // btnStop
        // 
        this.btnStop.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
        this.btnStop.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
        this.btnStop.Dock = System.Windows.Forms.DockStyle.Fill;
        this.btnStop.Location = new System.Drawing.Point(135, 6);
        this.btnStop.Name = "btnStop";
        this.btnStop.Size = new System.Drawing.Size(123, 30);
        this.btnStop.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
        this.btnStop.TabIndex = 1;
        this.btnStop.Text = "停止";
        this.btnStop.Click += new System.EventHandler(btnStop_Click);
        // 
        // btnViewSpeedLog
        // 
        this.btnViewSpeedLog.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
        this.btnViewSpeedLog.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
        this.tableOps.SetColumnSpan(this.btnViewSpeedLog, 2);
        this.btnViewSpeedLog.Dock = System.Windows.Forms.DockStyle.Fill;
        this.btnViewSpeedLog.Location = new System.Drawing.Point(6, 42);
        this.btnViewSpeedLog.Name = "btnViewSpeedLog";
        this.btnViewSpeedLog.Size = new System.Drawing.Size(252, 30);
        this.btnViewSpeedLog.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
        this.btnViewSpeedLog.TabIndex = 2;
        this.btnViewSpeedLog.Text = "测试记录…";
        this.btnViewSpeedLog.Click += new System.EventHandler(btnViewSpeedLog_Click);
        // 
        // lblParamFile
        // 
        this.lblParamFile.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblParamFile.AutoSize = true;
        this.lblParamFile.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblParamFile.Location = new System.Drawing.Point(6, 100);
        this.lblParamFile.Name = "lblParamFile";
        this.lblParamFile.Padding = new System.Windows.Forms.Padding(3);
        this.lblParamFile.Size = new System.Drawing.Size(68, 18);
        this.lblParamFile.TabIndex = 20;
        this.lblParamFile.Text = "参数文件：";
        this.lblParamFile.Visible = false;
        // 
        // btnBrowseParamFile
        // 
        this.btnBrowseParamFile.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
        this.btnBrowseParamFile.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.btnBrowseParamFile.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
        this.btnBrowseParamFile.Location = new System.Drawing.Point(242, 98);
        this.btnBrowseParamFile.Name = "btnBrowseParamFile";
        this.btnBrowseParamFile.Size = new System.Drawing.Size(28, 23);
        this.btnBrowseParamFile.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
        this.btnBrowseParamFile.TabIndex = 22;
        this.btnBrowseParamFile.TabStop = false;
        this.btnBrowseParamFile.Text = "…";
        this.btnBrowseParamFile.Visible = false;
        this.btnBrowseParamFile.Click += new System.EventHandler(btnBrowseParamFile_Click);
        // 
        // groupSteps
        // 
        this.groupSteps.Controls.Add((System.Windows.Forms.Control)(object)this.tableSteps);
        this.groupSteps.Dock = System.Windows.Forms.DockStyle.Fill;
        this.groupSteps.Font = new System.Drawing.Font("宋体", 9f);
        this.groupSteps.Location = new System.Drawing.Point(6, 405);
        this.groupSteps.Name = "groupSteps";
        this.groupSteps.Size = new System.Drawing.Size(282, 195);
        this.groupSteps.TabIndex = 1;
        this.groupSteps.TabStop = false;
        this.groupSteps.Text = "测试步骤";
        // 
        // tableSteps
        // 
        this.tableSteps.AutoSize = true;
        this.tableSteps.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableSteps.ColumnCount = 1;
        this.tableSteps.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
        this.tableSteps.Controls.Add((System.Windows.Forms.Control)(object)this.lblStep1, 0, 0);
        this.tableSteps.Controls.Add((System.Windows.Forms.Control)(object)this.lblStep2, 0, 1);
        this.tableSteps.Controls.Add((System.Windows.Forms.Control)(object)this.lblStep3, 0, 2);
        this.tableSteps.Controls.Add((System.Windows.Forms.Control)(object)this.lblStep4, 0, 3);
        this.tableSteps.Controls.Add((System.Windows.Forms.Control)(object)this.lblStep5, 0, 4);
        this.tableSteps.Controls.Add((System.Windows.Forms.Control)(object)this.lblStep6, 0, 5);
        this.tableSteps.Controls.Add((System.Windows.Forms.Control)(object)this.lblStep7, 0, 6);
        this.tableSteps.Dock = System.Windows.Forms.DockStyle.Top;
        this.tableSteps.Location = new System.Drawing.Point(3, 17);
        this.tableSteps.Name = "tableSteps";
        this.tableSteps.Padding = new System.Windows.Forms.Padding(3);
        this.tableSteps.RowCount = 7;
        this.tableSteps.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSteps.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSteps.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSteps.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSteps.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSteps.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSteps.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableSteps.Size = new System.Drawing.Size(276, 174);
        this.tableSteps.TabIndex = 0;
        // 
        // lblStep1
        // 
        this.lblStep1.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblStep1.AutoSize = true;
        this.lblStep1.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblStep1.Location = new System.Drawing.Point(6, 6);
        this.lblStep1.Name = "lblStep1";
        this.lblStep1.Padding = new System.Windows.Forms.Padding(3);
        this.lblStep1.Size = new System.Drawing.Size(87, 18);
        this.lblStep1.TabIndex = 0;
        this.lblStep1.Text = "1、驱动器写号";
        // 
        // lblStep2
        // 
        this.lblStep2.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblStep2.AutoSize = true;
        this.lblStep2.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblStep2.Location = new System.Drawing.Point(6, 30);
        this.lblStep2.Name = "lblStep2";
        this.lblStep2.Padding = new System.Windows.Forms.Padding(3);
        this.lblStep2.Size = new System.Drawing.Size(62, 18);
        this.lblStep2.TabIndex = 1;
        this.lblStep2.Text = "2、软重启";
        // 
        // lblStep3
        // 
        this.lblStep3.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblStep3.AutoSize = true;
        this.lblStep3.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblStep3.Location = new System.Drawing.Point(6, 54);
        this.lblStep3.Name = "lblStep3";
        this.lblStep3.Padding = new System.Windows.Forms.Padding(3);
        this.lblStep3.Size = new System.Drawing.Size(87, 18);
        this.lblStep3.TabIndex = 2;
        this.lblStep3.Text = "3、编码器调零";
        // 
        // lblStep4
        // 
        this.lblStep4.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblStep4.AutoSize = true;
        this.lblStep4.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblStep4.Location = new System.Drawing.Point(6, 78);
        this.lblStep4.Name = "lblStep4";
        this.lblStep4.Padding = new System.Windows.Forms.Padding(3);
        this.lblStep4.Size = new System.Drawing.Size(112, 18);
        this.lblStep4.TabIndex = 3;
        this.lblStep4.Text = "4、运行 - 700rpm";
        // 
        // lblStep5
        // 
        this.lblStep5.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblStep5.AutoSize = true;
        this.lblStep5.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblStep5.Location = new System.Drawing.Point(6, 102);
        this.lblStep5.Name = "lblStep5";
        this.lblStep5.Padding = new System.Windows.Forms.Padding(3);
        this.lblStep5.Size = new System.Drawing.Size(112, 18);
        this.lblStep5.TabIndex = 4;
        this.lblStep5.Text = "5、运行 - 5000rpm";
        // 
        // lblStep6
        // 
        this.lblStep6.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblStep6.AutoSize = true;
        this.lblStep6.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblStep6.Location = new System.Drawing.Point(6, 126);
        this.lblStep6.Name = "lblStep6";
        this.lblStep6.Padding = new System.Windows.Forms.Padding(3);
        this.lblStep6.Size = new System.Drawing.Size(118, 18);
        this.lblStep6.TabIndex = 5;
        this.lblStep6.Text = "6、运行 - 20000rpm";
        // 
        // lblStep7
        // 
        this.lblStep7.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.lblStep7.AutoSize = true;
        this.lblStep7.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
        this.lblStep7.Location = new System.Drawing.Point(6, 150);
        this.lblStep7.Name = "lblStep7";
        this.lblStep7.Padding = new System.Windows.Forms.Padding(3);
        this.lblStep7.Size = new System.Drawing.Size(74, 18);
        this.lblStep7.TabIndex = 6;
        this.lblStep7.Text = "7、参数复位";
        // 
        // splitWaveResults
        // 
        this.splitWaveResults.BackColor = System.Drawing.SystemColors.ControlDark;
        this.splitWaveResults.Dock = System.Windows.Forms.DockStyle.Fill;
        this.splitWaveResults.Location = new System.Drawing.Point(3, 3);
        this.splitWaveResults.Name = "splitWaveResults";
        this.splitWaveResults.Orientation = System.Windows.Forms.Orientation.Horizontal;
        // 
        // splitWaveResults.Panel1
        // 
        this.splitWaveResults.Panel1.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
        this.splitWaveResults.Panel1.Controls.Add((System.Windows.Forms.Control)(object)this.groupWave);
        // 
        // splitWaveResults.Panel2
        // 
        this.splitWaveResults.Panel2.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
        this.splitWaveResults.Panel2.Controls.Add((System.Windows.Forms.Control)(object)this.groupResults);
        this.splitWaveResults.Size = new System.Drawing.Size(400, 606);
        this.splitWaveResults.SplitterDistance = 365;
        this.splitWaveResults.TabIndex = 0;
        // 
        // groupWave
        // 
        this.groupWave.Controls.Add((System.Windows.Forms.Control)(object)this.chartDriveTest);
        this.groupWave.Dock = System.Windows.Forms.DockStyle.Fill;
        this.groupWave.Font = new System.Drawing.Font("宋体", 9f);
        this.groupWave.Location = new System.Drawing.Point(0, 0);
        this.groupWave.Name = "groupWave";
        this.groupWave.Size = new System.Drawing.Size(400, 365);
        this.groupWave.TabIndex = 0;
        this.groupWave.TabStop = false;
        this.groupWave.Text = "运行波形";
        // 
        // chartDriveTest
        // 
        this.chartDriveTest.ChartPanel.Legend.Visible = false;
        this.chartDriveTest.Direction = DevComponents.DotNetBar.Charts.Direction.Proportional;
        this.chartDriveTest.Dock = System.Windows.Forms.DockStyle.Fill;
        this.chartDriveTest.EnableEnlarge = false;
        this.chartDriveTest.EnableMeasure = false;
        this.chartDriveTest.EnablePan = false;
        this.chartDriveTest.EnableVernier = false;
        this.chartDriveTest.IsCollecting = false;
        this.chartDriveTest.IsLockMeasureSpace = false;
        this.chartDriveTest.Location = new System.Drawing.Point(3, 17);
        this.chartDriveTest.Name = "chartDriveTest";
        this.chartDriveTest.Size = new System.Drawing.Size(394, 345);
        this.chartDriveTest.TabIndex = 0;
        // 
        // groupResults
        // 
        this.groupResults.Controls.Add((System.Windows.Forms.Control)(object)this.listTestResults);
        this.groupResults.Dock = System.Windows.Forms.DockStyle.Fill;
        this.groupResults.Font = new System.Drawing.Font("宋体", 9f);
        this.groupResults.Location = new System.Drawing.Point(0, 0);
        this.groupResults.Name = "groupResults";
        this.groupResults.Size = new System.Drawing.Size(400, 237);
        this.groupResults.TabIndex = 0;
        this.groupResults.TabStop = false;
        this.groupResults.Text = "测试结果";
        // 
        // listTestResults
        // 
        this.listTestResults.Dock = System.Windows.Forms.DockStyle.Fill;
        this.listTestResults.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
        this.listTestResults.FormattingEnabled = true;
        this.listTestResults.HorizontalScrollbar = true;
        this.listTestResults.IntegralHeight = false;
        this.listTestResults.ItemHeight = 14;
        this.listTestResults.Items.AddRange(new object[1] { "（设计时示例）步骤通过" });
        this.listTestResults.Location = new System.Drawing.Point(3, 17);
        this.listTestResults.Name = "listTestResults";
        this.listTestResults.Size = new System.Drawing.Size(394, 217);
        this.listTestResults.TabIndex = 0;
        // 
        // DriveTestFormBase
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
        this.ClientSize = new System.Drawing.Size(716, 618);
        this.Controls.Add((System.Windows.Forms.Control)(object)this.splitMain);
        this.Font = new System.Drawing.Font("宋体", 9f);
        this.MinimizeBox = false;
        this.Name = "DriveTestFormBase";
        this.Padding = new System.Windows.Forms.Padding(3);
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "驱动测试";
        this.splitMain.Panel1.ResumeLayout(false);
        this.splitMain.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)this.splitMain).EndInit();
        this.splitMain.ResumeLayout(false);
        this.tableLayoutLeft.ResumeLayout(false);
        this.tableLayoutLeft.PerformLayout();
        this.groupSettings.ResumeLayout(false);
        this.groupSettings.PerformLayout();
        this.tableSettings.ResumeLayout(false);
        this.tableSettings.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)this.numCurrentMax1000).EndInit();
        ((System.ComponentModel.ISupportInitialize)this.numCurrentMean1000).EndInit();
        ((System.ComponentModel.ISupportInitialize)this.numSpeedBandLower1000).EndInit();
        ((System.ComponentModel.ISupportInitialize)this.numSpeedBandUpper1000).EndInit();
        ((System.ComponentModel.ISupportInitialize)this.numCurrentMax10000).EndInit();
        ((System.ComponentModel.ISupportInitialize)this.numCurrentMean10000).EndInit();
        this.tableOps.ResumeLayout(false);
        this.groupSteps.ResumeLayout(false);
        this.groupSteps.PerformLayout();
        this.tableSteps.ResumeLayout(false);
        this.tableSteps.PerformLayout();
        this.splitWaveResults.Panel1.ResumeLayout(false);
        this.splitWaveResults.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)this.splitWaveResults).EndInit();
        this.splitWaveResults.ResumeLayout(false);
        this.groupWave.ResumeLayout(false);
        this.groupResults.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
