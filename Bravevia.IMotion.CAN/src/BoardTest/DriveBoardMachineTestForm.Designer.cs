namespace Bravevia.IMotion.CAN.BoardTest
{
    public partial class DriveBoardMachineTestForm : Bravevia.IMotion.CAN.Common.CanOffice2007FormBase
    {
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
            this.lblCurrentMax1000 = new DevComponents.DotNetBar.LabelX();
            this.numCurrentMax1000 = new System.Windows.Forms.NumericUpDown();
            this.lblCurrentMean1000 = new DevComponents.DotNetBar.LabelX();
            this.numCurrentMean1000 = new System.Windows.Forms.NumericUpDown();
            this.lblCurrentMax10000 = new DevComponents.DotNetBar.LabelX();
            this.numCurrentMax10000 = new System.Windows.Forms.NumericUpDown();
            this.lblCurrentMean10000 = new DevComponents.DotNetBar.LabelX();
            this.numCurrentMean10000 = new System.Windows.Forms.NumericUpDown();
            this.lblParamFile = new DevComponents.DotNetBar.LabelX();
            this.txtParamFile = new System.Windows.Forms.TextBox();
            this.btnBrowseParamFile = new DevComponents.DotNetBar.ButtonX();
            this.tableOps = new System.Windows.Forms.TableLayoutPanel();
            this.btnStart = new DevComponents.DotNetBar.ButtonX();
            this.btnStop = new DevComponents.DotNetBar.ButtonX();
            this.btnViewSpeedLog = new DevComponents.DotNetBar.ButtonX();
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
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).BeginInit();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            this.tableLayoutLeft.SuspendLayout();
            this.groupSettings.SuspendLayout();
            this.tableSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCurrentMax1000)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCurrentMean1000)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCurrentMax10000)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCurrentMean10000)).BeginInit();
            this.tableOps.SuspendLayout();
            this.groupSteps.SuspendLayout();
            this.tableSteps.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitWaveResults)).BeginInit();
            this.splitWaveResults.Panel1.SuspendLayout();
            this.splitWaveResults.Panel2.SuspendLayout();
            this.splitWaveResults.SuspendLayout();
            this.groupWave.SuspendLayout();
            this.groupResults.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitMain
            // 
            this.splitMain.BackColor = System.Drawing.SystemColors.ControlDark;
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitMain.Location = new System.Drawing.Point(3, 3);
            this.splitMain.Name = "splitMain";
            // 
            // splitMain.Panel1
            // 
            this.splitMain.Panel1.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
            this.splitMain.Panel1.Controls.Add(this.tableLayoutLeft);
            this.splitMain.Panel1.Padding = new System.Windows.Forms.Padding(3);
            // 
            // splitMain.Panel2
            // 
            this.splitMain.Panel2.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
            this.splitMain.Panel2.Controls.Add(this.splitWaveResults);
            this.splitMain.Panel2.Padding = new System.Windows.Forms.Padding(3);
            this.splitMain.Size = new System.Drawing.Size(634, 634);
            this.splitMain.SplitterDistance = 300;
            this.splitMain.TabIndex = 0;
            // 
            // tableLayoutLeft
            // 
            this.tableLayoutLeft.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
            this.tableLayoutLeft.ColumnCount = 1;
            this.tableLayoutLeft.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutLeft.Controls.Add(this.groupSettings, 0, 0);
            this.tableLayoutLeft.Controls.Add(this.groupSteps, 0, 1);
            this.tableLayoutLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutLeft.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutLeft.Name = "tableLayoutLeft";
            this.tableLayoutLeft.Padding = new System.Windows.Forms.Padding(3);
            this.tableLayoutLeft.RowCount = 2;
            this.tableLayoutLeft.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutLeft.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutLeft.Size = new System.Drawing.Size(294, 628);
            this.tableLayoutLeft.TabIndex = 0;
            // 
            // groupSettings
            // 
            this.groupSettings.AutoSize = true;
            this.groupSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupSettings.Controls.Add(this.tableSettings);
            this.groupSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupSettings.Font = new System.Drawing.Font("宋体", 9F);
            this.groupSettings.Location = new System.Drawing.Point(6, 6);
            this.groupSettings.Name = "groupSettings";
            this.groupSettings.Size = new System.Drawing.Size(282, 343);
            this.groupSettings.TabIndex = 0;
            this.groupSettings.TabStop = false;
            this.groupSettings.Text = "基本信息";
            // 
            // tableSettings
            // 
            this.tableSettings.AutoSize = true;
            this.tableSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableSettings.ColumnCount = 4;
            this.tableSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableSettings.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableSettings.Controls.Add(this.btnLoad, 0, 0);
            this.tableSettings.Controls.Add(this.chkAutoStartAfterProductNo, 2, 0);
            this.tableSettings.Controls.Add(this.lblTargetModel, 0, 1);
            this.tableSettings.Controls.Add(this.txtTargetModel, 1, 1);
            this.tableSettings.Controls.Add(this.btnPickTargetModel, 3, 1);
            this.tableSettings.Controls.Add(this.lblProductNo, 0, 2);
            this.tableSettings.Controls.Add(this.txtProductNo, 1, 2);
            this.tableSettings.Controls.Add(this.lblParamFile, 0, 3);
            this.tableSettings.Controls.Add(this.txtParamFile, 1, 3);
            this.tableSettings.Controls.Add(this.btnBrowseParamFile, 3, 3);
            this.tableSettings.Controls.Add(this.lblCurrentMax1000, 0, 4);
            this.tableSettings.Controls.Add(this.numCurrentMax1000, 1, 4);
            this.tableSettings.Controls.Add(this.lblCurrentMean1000, 0, 5);
            this.tableSettings.Controls.Add(this.numCurrentMean1000, 1, 5);
            this.tableSettings.Controls.Add(this.lblCurrentMax10000, 0, 6);
            this.tableSettings.Controls.Add(this.numCurrentMax10000, 1, 6);
            this.tableSettings.Controls.Add(this.lblCurrentMean10000, 0, 7);
            this.tableSettings.Controls.Add(this.numCurrentMean10000, 1, 7);
            this.tableSettings.Controls.Add(this.tableOps, 0, 8);
            this.tableSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableSettings.Location = new System.Drawing.Point(3, 17);
            this.tableSettings.Name = "tableSettings";
            this.tableSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tableSettings.RowCount = 9;
            this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableSettings.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableSettings.Size = new System.Drawing.Size(276, 323);
            this.tableSettings.TabIndex = 0;
            // 
            // btnLoad
            // 
            this.btnLoad.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tableSettings.SetColumnSpan(this.btnLoad, 2);
            this.btnLoad.Location = new System.Drawing.Point(6, 6);
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(75, 30);
            this.btnLoad.TabIndex = 0;
            this.btnLoad.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnLoad.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnLoad.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnLoad.Text = "加载";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // chkAutoStartAfterProductNo
            // 
            this.chkAutoStartAfterProductNo.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.chkAutoStartAfterProductNo.AutoSize = true;
            this.tableSettings.SetColumnSpan(this.chkAutoStartAfterProductNo, 2);
            this.chkAutoStartAfterProductNo.Location = new System.Drawing.Point(174, 13);
            this.chkAutoStartAfterProductNo.Name = "chkAutoStartAfterProductNo";
            this.chkAutoStartAfterProductNo.Size = new System.Drawing.Size(96, 16);
            this.chkAutoStartAfterProductNo.TabIndex = 1;
            this.chkAutoStartAfterProductNo.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            this.chkAutoStartAfterProductNo.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.chkAutoStartAfterProductNo.Text = "回车自动测试";
            // 
            // lblTargetModel
            // 
            this.lblTargetModel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblTargetModel.AutoSize = true;
            this.lblTargetModel.Location = new System.Drawing.Point(6, 44);
            this.lblTargetModel.Margin = new System.Windows.Forms.Padding(3);
            this.lblTargetModel.Name = "lblTargetModel";
            this.lblTargetModel.Padding = new System.Windows.Forms.Padding(3);
            this.lblTargetModel.Size = new System.Drawing.Size(71, 18);
            this.lblTargetModel.TabIndex = 2;
            this.lblTargetModel.Text = "目标型号：";
            // 
            // txtTargetModel
            // 
            this.txtTargetModel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableSettings.SetColumnSpan(this.txtTargetModel, 2);
            this.txtTargetModel.Location = new System.Drawing.Point(83, 43);
            this.txtTargetModel.Name = "txtTargetModel";
            this.txtTargetModel.Size = new System.Drawing.Size(153, 21);
            this.txtTargetModel.TabIndex = 3;
            // 
            // btnPickTargetModel
            // 
            this.btnPickTargetModel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btnPickTargetModel.Location = new System.Drawing.Point(242, 42);
            this.btnPickTargetModel.Name = "btnPickTargetModel";
            this.btnPickTargetModel.Size = new System.Drawing.Size(28, 23);
            this.btnPickTargetModel.TabIndex = 4;
            this.btnPickTargetModel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnPickTargetModel.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnPickTargetModel.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnPickTargetModel.TabStop = false;
            this.btnPickTargetModel.Text = "…";
            this.btnPickTargetModel.Click += new System.EventHandler(this.btnPickTargetModel_Click);
            // 
            // lblProductNo
            // 
            this.lblProductNo.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblProductNo.AutoSize = true;
            this.lblProductNo.Location = new System.Drawing.Point(6, 72);
            this.lblProductNo.Margin = new System.Windows.Forms.Padding(3);
            this.lblProductNo.Name = "lblProductNo";
            this.lblProductNo.Padding = new System.Windows.Forms.Padding(3);
            this.lblProductNo.Size = new System.Drawing.Size(71, 18);
            this.lblProductNo.TabIndex = 5;
            this.lblProductNo.Text = "生产编号：";
            // 
            // txtProductNo
            // 
            this.txtProductNo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableSettings.SetColumnSpan(this.txtProductNo, 3);
            this.txtProductNo.Location = new System.Drawing.Point(83, 71);
            this.txtProductNo.Name = "txtProductNo";
            this.txtProductNo.Size = new System.Drawing.Size(187, 21);
            this.txtProductNo.TabIndex = 6;
            // 
            // lblCurrentMax1000
            // 
            this.lblCurrentMax1000.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCurrentMax1000.AutoSize = true;
            this.lblCurrentMax1000.Location = new System.Drawing.Point(6, 100);
            this.lblCurrentMax1000.Margin = new System.Windows.Forms.Padding(3);
            this.lblCurrentMax1000.Name = "lblCurrentMax1000";
            this.lblCurrentMax1000.Padding = new System.Windows.Forms.Padding(3);
            this.lblCurrentMax1000.Size = new System.Drawing.Size(119, 18);
            this.lblCurrentMax1000.TabIndex = 23;
            this.lblCurrentMax1000.Text = "低速阈值（A）：";
            // 
            // numCurrentMax1000
            // 
            this.numCurrentMax1000.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableSettings.SetColumnSpan(this.numCurrentMax1000, 3);
            this.numCurrentMax1000.Location = new System.Drawing.Point(83, 99);
            this.numCurrentMax1000.DecimalPlaces = 4;
            this.numCurrentMax1000.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numCurrentMax1000.Maximum = new decimal(new int[] { DriveTestWaveMotorOnDelayMs, 0, 0, 0 });
            this.numCurrentMax1000.Name = "numCurrentMax1000";
            this.numCurrentMax1000.Size = new System.Drawing.Size(187, 21);
            this.numCurrentMax1000.TabIndex = 24;
            // 
            // lblCurrentMean1000
            // 
            this.lblCurrentMean1000.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCurrentMean1000.AutoSize = true;
            this.lblCurrentMean1000.Location = new System.Drawing.Point(6, 128);
            this.lblCurrentMean1000.Margin = new System.Windows.Forms.Padding(3);
            this.lblCurrentMean1000.Name = "lblCurrentMean1000";
            this.lblCurrentMean1000.Padding = new System.Windows.Forms.Padding(3);
            this.lblCurrentMean1000.Size = new System.Drawing.Size(143, 18);
            this.lblCurrentMean1000.TabIndex = 25;
            this.lblCurrentMean1000.Text = "低速均值阈值（A）：";
            // 
            // numCurrentMean1000
            // 
            this.numCurrentMean1000.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableSettings.SetColumnSpan(this.numCurrentMean1000, 3);
            this.numCurrentMean1000.Location = new System.Drawing.Point(83, 127);
            this.numCurrentMean1000.DecimalPlaces = 4;
            this.numCurrentMean1000.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numCurrentMean1000.Maximum = new decimal(new int[] { DriveTestWaveMotorOnDelayMs, 0, 0, 0 });
            this.numCurrentMean1000.Name = "numCurrentMean1000";
            this.numCurrentMean1000.Size = new System.Drawing.Size(187, 21);
            this.numCurrentMean1000.TabIndex = 26;
            // 
            // lblCurrentMax10000
            // 
            this.lblCurrentMax10000.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCurrentMax10000.AutoSize = true;
            this.lblCurrentMax10000.Location = new System.Drawing.Point(6, 156);
            this.lblCurrentMax10000.Margin = new System.Windows.Forms.Padding(3);
            this.lblCurrentMax10000.Name = "lblCurrentMax10000";
            this.lblCurrentMax10000.Padding = new System.Windows.Forms.Padding(3);
            this.lblCurrentMax10000.Size = new System.Drawing.Size(131, 18);
            this.lblCurrentMax10000.TabIndex = 27;
            this.lblCurrentMax10000.Text = "高速阈值（A）：";
            // 
            // numCurrentMax10000
            // 
            this.numCurrentMax10000.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableSettings.SetColumnSpan(this.numCurrentMax10000, 3);
            this.numCurrentMax10000.Location = new System.Drawing.Point(83, 155);
            this.numCurrentMax10000.DecimalPlaces = 4;
            this.numCurrentMax10000.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numCurrentMax10000.Maximum = new decimal(new int[] { DriveTestWaveMotorOnDelayMs, 0, 0, 0 });
            this.numCurrentMax10000.Name = "numCurrentMax10000";
            this.numCurrentMax10000.Size = new System.Drawing.Size(187, 21);
            this.numCurrentMax10000.TabIndex = 28;
            // 
            // lblCurrentMean10000
            // 
            this.lblCurrentMean10000.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCurrentMean10000.AutoSize = true;
            this.lblCurrentMean10000.Location = new System.Drawing.Point(6, 184);
            this.lblCurrentMean10000.Margin = new System.Windows.Forms.Padding(3);
            this.lblCurrentMean10000.Name = "lblCurrentMean10000";
            this.lblCurrentMean10000.Padding = new System.Windows.Forms.Padding(3);
            this.lblCurrentMean10000.Size = new System.Drawing.Size(155, 18);
            this.lblCurrentMean10000.TabIndex = 29;
            this.lblCurrentMean10000.Text = "高速均值阈值（A）：";
            // 
            // numCurrentMean10000
            // 
            this.numCurrentMean10000.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableSettings.SetColumnSpan(this.numCurrentMean10000, 3);
            this.numCurrentMean10000.Location = new System.Drawing.Point(83, 183);
            this.numCurrentMean10000.DecimalPlaces = 4;
            this.numCurrentMean10000.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numCurrentMean10000.Maximum = new decimal(new int[] { DriveTestWaveMotorOnDelayMs, 0, 0, 0 });
            this.numCurrentMean10000.Name = "numCurrentMean10000";
            this.numCurrentMean10000.Size = new System.Drawing.Size(187, 21);
            this.numCurrentMean10000.TabIndex = 30;
            // 
            // lblParamFile
            // 
            this.lblParamFile.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblParamFile.AutoSize = true;
            this.lblParamFile.Location = new System.Drawing.Point(6, 212);
            this.lblParamFile.Margin = new System.Windows.Forms.Padding(3);
            this.lblParamFile.Name = "lblParamFile";
            this.lblParamFile.Padding = new System.Windows.Forms.Padding(3);
            this.lblParamFile.Size = new System.Drawing.Size(71, 18);
            this.lblParamFile.TabIndex = 20;
            this.lblParamFile.Text = "参数文件：";
            this.lblParamFile.Visible = false;
            // 
            // txtParamFile
            // 
            this.txtParamFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.tableSettings.SetColumnSpan(this.txtParamFile, 2);
            this.txtParamFile.Location = new System.Drawing.Point(83, 211);
            this.txtParamFile.Name = "txtParamFile";
            this.txtParamFile.Size = new System.Drawing.Size(153, 21);
            this.txtParamFile.TabIndex = 21;
            this.txtParamFile.Visible = false;
            // 
            // btnBrowseParamFile
            // 
            this.btnBrowseParamFile.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btnBrowseParamFile.Location = new System.Drawing.Point(242, 210);
            this.btnBrowseParamFile.Name = "btnBrowseParamFile";
            this.btnBrowseParamFile.Size = new System.Drawing.Size(28, 23);
            this.btnBrowseParamFile.TabIndex = 22;
            this.btnBrowseParamFile.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnBrowseParamFile.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnBrowseParamFile.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnBrowseParamFile.TabStop = false;
            this.btnBrowseParamFile.Text = "…";
            this.btnBrowseParamFile.Visible = false;
            this.btnBrowseParamFile.Click += new System.EventHandler(this.btnBrowseParamFile_Click);
            // 
            // tableOps
            // 
            this.tableOps.AutoSize = true;
            this.tableOps.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableOps.ColumnCount = 2;
            this.tableSettings.SetColumnSpan(this.tableOps, 4);
            this.tableOps.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableOps.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableOps.Controls.Add(this.btnStart, 0, 0);
            this.tableOps.Controls.Add(this.btnStop, 1, 0);
            this.tableOps.Controls.Add(this.btnViewSpeedLog, 0, 1);
            this.tableOps.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableOps.Location = new System.Drawing.Point(6, 239);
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
            this.btnStart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnStart.Location = new System.Drawing.Point(6, 6);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(123, 30);
            this.btnStart.TabIndex = 0;
            this.btnStart.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnStart.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnStart.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnStart.Text = "开始";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnStop.Location = new System.Drawing.Point(135, 6);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(123, 30);
            this.btnStop.TabIndex = 1;
            this.btnStop.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnStop.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnStop.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnStop.Text = "停止";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnViewSpeedLog
            // 
            this.tableOps.SetColumnSpan(this.btnViewSpeedLog, 2);
            this.btnViewSpeedLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnViewSpeedLog.Location = new System.Drawing.Point(6, 42);
            this.btnViewSpeedLog.Name = "btnViewSpeedLog";
            this.btnViewSpeedLog.Size = new System.Drawing.Size(252, 30);
            this.btnViewSpeedLog.TabIndex = 2;
            this.btnViewSpeedLog.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnViewSpeedLog.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            this.btnViewSpeedLog.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnViewSpeedLog.Text = "测试记录…";
            this.btnViewSpeedLog.Click += new System.EventHandler(this.btnViewSpeedLog_Click);
            // 
            // groupSteps
            // 
            this.groupSteps.Controls.Add(this.tableSteps);
            this.groupSteps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupSteps.Font = new System.Drawing.Font("宋体", 9F);
            this.groupSteps.Location = new System.Drawing.Point(6, 355);
            this.groupSteps.Name = "groupSteps";
            this.groupSteps.Size = new System.Drawing.Size(282, 379);
            this.groupSteps.TabIndex = 1;
            this.groupSteps.TabStop = false;
            this.groupSteps.Text = "测试步骤";
            // 
            // tableSteps
            // 
            this.tableSteps.AutoSize = true;
            this.tableSteps.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableSteps.ColumnCount = 1;
            this.tableSteps.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableSteps.Controls.Add(this.lblStep1, 0, 0);
            this.tableSteps.Controls.Add(this.lblStep2, 0, 1);
            this.tableSteps.Controls.Add(this.lblStep3, 0, 2);
            this.tableSteps.Controls.Add(this.lblStep4, 0, 3);
            this.tableSteps.Controls.Add(this.lblStep5, 0, 4);
            this.tableSteps.Controls.Add(this.lblStep6, 0, 5);
            this.tableSteps.Controls.Add(this.lblStep7, 0, 6);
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
            this.lblStep1.Location = new System.Drawing.Point(6, 6);
            this.lblStep1.Margin = new System.Windows.Forms.Padding(3);
            this.lblStep1.Name = "lblStep1";
            this.lblStep1.Padding = new System.Windows.Forms.Padding(3);
            this.lblStep1.Size = new System.Drawing.Size(89, 18);
            this.lblStep1.TabIndex = 0;
            this.lblStep1.Text = "1、驱动器写号";
            // 
            // lblStep2
            // 
            this.lblStep2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblStep2.AutoSize = true;
            this.lblStep2.Location = new System.Drawing.Point(6, 30);
            this.lblStep2.Margin = new System.Windows.Forms.Padding(3);
            this.lblStep2.Name = "lblStep2";
            this.lblStep2.Padding = new System.Windows.Forms.Padding(3);
            this.lblStep2.Size = new System.Drawing.Size(65, 18);
            this.lblStep2.TabIndex = 1;
            this.lblStep2.Text = "2、软重启";
            // 
            // lblStep3
            // 
            this.lblStep3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblStep3.AutoSize = true;
            this.lblStep3.Location = new System.Drawing.Point(6, 54);
            this.lblStep3.Margin = new System.Windows.Forms.Padding(3);
            this.lblStep3.Name = "lblStep3";
            this.lblStep3.Padding = new System.Windows.Forms.Padding(3);
            this.lblStep3.Size = new System.Drawing.Size(89, 18);
            this.lblStep3.TabIndex = 2;
            this.lblStep3.Text = "3、编码器调零";
            // 
            // lblStep4
            // 
            this.lblStep4.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblStep4.AutoSize = true;
            this.lblStep4.Location = new System.Drawing.Point(6, 78);
            this.lblStep4.Margin = new System.Windows.Forms.Padding(3);
            this.lblStep4.Name = "lblStep4";
            this.lblStep4.Padding = new System.Windows.Forms.Padding(3);
            this.lblStep4.Size = new System.Drawing.Size(113, 18);
            this.lblStep4.TabIndex = 3;
            this.lblStep4.Text = "4、运行 - 1000rpm";
            // 
            // lblStep5
            // 
            this.lblStep5.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblStep5.AutoSize = true;
            this.lblStep5.Location = new System.Drawing.Point(6, 102);
            this.lblStep5.Margin = new System.Windows.Forms.Padding(3);
            this.lblStep5.Name = "lblStep5";
            this.lblStep5.Padding = new System.Windows.Forms.Padding(3);
            this.lblStep5.Size = new System.Drawing.Size(113, 18);
            this.lblStep5.TabIndex = 4;
            this.lblStep5.Text = "5、运行 - 5000rpm";
            // 
            // lblStep6
            // 
            this.lblStep6.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblStep6.AutoSize = true;
            this.lblStep6.Location = new System.Drawing.Point(6, 126);
            this.lblStep6.Margin = new System.Windows.Forms.Padding(3);
            this.lblStep6.Name = "lblStep6";
            this.lblStep6.Padding = new System.Windows.Forms.Padding(3);
            this.lblStep6.Size = new System.Drawing.Size(119, 18);
            this.lblStep6.TabIndex = 5;
            this.lblStep6.Text = "6、运行 - 20000rpm";
            // 
            // lblStep7
            // 
            this.lblStep7.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblStep7.AutoSize = true;
            this.lblStep7.Location = new System.Drawing.Point(6, 150);
            this.lblStep7.Margin = new System.Windows.Forms.Padding(3);
            this.lblStep7.Name = "lblStep7";
            this.lblStep7.Padding = new System.Windows.Forms.Padding(3);
            this.lblStep7.Size = new System.Drawing.Size(77, 18);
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
            this.splitWaveResults.Panel1.Controls.Add(this.groupWave);
            // 
            // splitWaveResults.Panel2
            // 
            this.splitWaveResults.Panel2.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
            this.splitWaveResults.Panel2.Controls.Add(this.groupResults);
            this.splitWaveResults.Size = new System.Drawing.Size(324, 628);
            this.splitWaveResults.SplitterDistance = 379;
            this.splitWaveResults.TabIndex = 0;
            // 
            // groupWave
            // 
            this.groupWave.Controls.Add(this.chartDriveTest);
            this.groupWave.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupWave.Font = new System.Drawing.Font("宋体", 9F);
            this.groupWave.Location = new System.Drawing.Point(0, 0);
            this.groupWave.Name = "groupWave";
            this.groupWave.Size = new System.Drawing.Size(324, 379);
            this.groupWave.TabIndex = 0;
            this.groupWave.TabStop = false;
            this.groupWave.Text = "运行波形";
            // 
            // chartDriveTest
            // 
            this.chartDriveTest.ChartPanel.Legend.Visible = false;
            this.chartDriveTest.Direction = DevComponents.DotNetBar.Charts.Direction.Horizontal;
            this.chartDriveTest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartDriveTest.EnableEnlarge = false;
            this.chartDriveTest.EnableMeasure = false;
            this.chartDriveTest.EnablePan = false;
            this.chartDriveTest.EnableVernier = false;
            this.chartDriveTest.IsCollecting = false;
            this.chartDriveTest.IsLockMeasureSpace = false;
            this.chartDriveTest.Location = new System.Drawing.Point(3, 17);
            this.chartDriveTest.Name = "chartDriveTest";
            this.chartDriveTest.Size = new System.Drawing.Size(318, 359);
            this.chartDriveTest.TabIndex = 0;
            // 
            // groupResults
            // 
            this.groupResults.Controls.Add(this.listTestResults);
            this.groupResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupResults.Font = new System.Drawing.Font("宋体", 9F);
            this.groupResults.Location = new System.Drawing.Point(0, 0);
            this.groupResults.Name = "groupResults";
            this.groupResults.Size = new System.Drawing.Size(324, 245);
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
            this.listTestResults.Items.AddRange(new object[] {
            "（设计时示例）步骤通过"});
            this.listTestResults.Location = new System.Drawing.Point(3, 17);
            this.listTestResults.Name = "listTestResults";
            this.listTestResults.Size = new System.Drawing.Size(318, 225);
            this.listTestResults.TabIndex = 0;
            // 
            // DriveBoardMachineTestForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(194, 217, 247);
            this.ClientSize = new System.Drawing.Size(640, 500);
            this.Controls.Add(this.splitMain);
            this.Font = new System.Drawing.Font("宋体", 9F);
            this.MinimizeBox = false;
            this.Name = "DriveBoardMachineTestForm";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "单板测试";
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitMain)).EndInit();
            this.splitMain.ResumeLayout(false);
            this.tableLayoutLeft.ResumeLayout(false);
            this.tableLayoutLeft.PerformLayout();
            this.groupSettings.ResumeLayout(false);
            this.groupSettings.PerformLayout();
            this.tableSettings.ResumeLayout(false);
            this.tableSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCurrentMax1000)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCurrentMean1000)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCurrentMax10000)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCurrentMean10000)).EndInit();
            this.tableOps.ResumeLayout(false);
            this.groupSteps.ResumeLayout(false);
            this.groupSteps.PerformLayout();
            this.tableSteps.ResumeLayout(false);
            this.tableSteps.PerformLayout();
            this.splitWaveResults.Panel1.ResumeLayout(false);
            this.splitWaveResults.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitWaveResults)).EndInit();
            this.splitWaveResults.ResumeLayout(false);
            this.groupWave.ResumeLayout(false);
            this.groupResults.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
