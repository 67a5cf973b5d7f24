namespace Bravevia.IMotion.CAN.MotionControl
{
    partial class MotionControlForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            panelMotionStrip = new System.Windows.Forms.Panel();
            panelMotionModes = new System.Windows.Forms.Panel();
            flowMotionOther = new System.Windows.Forms.FlowLayoutPanel();
            lblMotionOtherEnable = new DevComponents.DotNetBar.LabelX();
            cmbMotionOtherEnable = new DevComponents.DotNetBar.Controls.ComboBoxEx();
            lblMotionOtherMode = new DevComponents.DotNetBar.LabelX();
            cmbMotionOtherMode = new DevComponents.DotNetBar.Controls.ComboBoxEx();
            flowMotionTrq = new System.Windows.Forms.FlowLayoutPanel();
            lblMotionTrqEnable = new DevComponents.DotNetBar.LabelX();
            cmbMotionTrqEnable = new DevComponents.DotNetBar.Controls.ComboBoxEx();
            lblMotionTrq0 = new DevComponents.DotNetBar.LabelX();
            numMotionTrq0 = new System.Windows.Forms.NumericUpDown();
            lblMotionTrq1 = new DevComponents.DotNetBar.LabelX();
            numMotionTrq1 = new System.Windows.Forms.NumericUpDown();
            flowMotionSpd = new System.Windows.Forms.FlowLayoutPanel();
            lblMotionSpdEnable = new DevComponents.DotNetBar.LabelX();
            cmbMotionSpdEnable = new DevComponents.DotNetBar.Controls.ComboBoxEx();
            lblMotionSpd0 = new DevComponents.DotNetBar.LabelX();
            numMotionSpd0 = new System.Windows.Forms.NumericUpDown();
            lblMotionSpd1 = new DevComponents.DotNetBar.LabelX();
            numMotionSpd1 = new System.Windows.Forms.NumericUpDown();
            lblMotionSpd2 = new DevComponents.DotNetBar.LabelX();
            numMotionSpd2 = new System.Windows.Forms.NumericUpDown();
            flowMotionPos = new System.Windows.Forms.FlowLayoutPanel();
            lblMotionPosEnable = new DevComponents.DotNetBar.LabelX();
            cmbMotionPosEnable = new DevComponents.DotNetBar.Controls.ComboBoxEx();
            lblMotionPos0 = new DevComponents.DotNetBar.LabelX();
            numMotionPos0 = new System.Windows.Forms.NumericUpDown();
            lblMotionPos1 = new DevComponents.DotNetBar.LabelX();
            numMotionPos1 = new System.Windows.Forms.NumericUpDown();
            lblMotionPos2 = new DevComponents.DotNetBar.LabelX();
            numMotionPos2 = new System.Windows.Forms.NumericUpDown();
            lblMotionPos3 = new DevComponents.DotNetBar.LabelX();
            numMotionPos3 = new System.Windows.Forms.NumericUpDown();
            lblMotionPos4 = new DevComponents.DotNetBar.LabelX();
            numMotionPos4 = new System.Windows.Forms.NumericUpDown();
            flowMotionHeader = new System.Windows.Forms.FlowLayoutPanel();
            radioMotionPos = new System.Windows.Forms.RadioButton();
            radioMotionSpd = new System.Windows.Forms.RadioButton();
            radioMotionTrq = new System.Windows.Forms.RadioButton();
            radioMotionOther = new System.Windows.Forms.RadioButton();
            btnSvcMotionControl = new DevComponents.DotNetBar.ButtonX();
            panelMotionStrip.SuspendLayout();
            panelMotionModes.SuspendLayout();
            flowMotionOther.SuspendLayout();
            flowMotionTrq.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numMotionTrq0).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numMotionTrq1).BeginInit();
            flowMotionSpd.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numMotionSpd0).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numMotionSpd1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numMotionSpd2).BeginInit();
            flowMotionPos.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)numMotionPos0).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numMotionPos1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numMotionPos2).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numMotionPos3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)numMotionPos4).BeginInit();
            flowMotionHeader.SuspendLayout();
            SuspendLayout();
            // 
            // panelMotionStrip
            // 
            panelMotionStrip.AutoSize = true;
            panelMotionStrip.Controls.Add(panelMotionModes);
            panelMotionStrip.Controls.Add(flowMotionHeader);
            panelMotionStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            panelMotionStrip.Location = new System.Drawing.Point(0, 0);
            panelMotionStrip.Name = "panelMotionStrip";
            panelMotionStrip.Padding = new System.Windows.Forms.Padding(3);
            panelMotionStrip.Size = new System.Drawing.Size(672, 168);
            panelMotionStrip.TabIndex = 11;
            // 
            // panelMotionModes
            // 
            panelMotionModes.AutoSize = true;
            panelMotionModes.Controls.Add(flowMotionOther);
            panelMotionModes.Controls.Add(flowMotionTrq);
            panelMotionModes.Controls.Add(flowMotionSpd);
            panelMotionModes.Controls.Add(flowMotionPos);
            panelMotionModes.Dock = System.Windows.Forms.DockStyle.Top;
            panelMotionModes.Location = new System.Drawing.Point(0, 34);
            panelMotionModes.Name = "panelMotionModes";
            panelMotionModes.Size = new System.Drawing.Size(672, 134);
            panelMotionModes.TabIndex = 1;
            // 
            // flowMotionOther
            // 
            flowMotionOther.AutoSize = true;
            flowMotionOther.Controls.Add(lblMotionOtherEnable);
            flowMotionOther.Controls.Add(cmbMotionOtherEnable);
            flowMotionOther.Controls.Add(lblMotionOtherMode);
            flowMotionOther.Controls.Add(cmbMotionOtherMode);
            flowMotionOther.Dock = System.Windows.Forms.DockStyle.Top;
            flowMotionOther.Location = new System.Drawing.Point(0, 108);
            flowMotionOther.Margin = new System.Windows.Forms.Padding(0);
            flowMotionOther.Name = "flowMotionOther";
            flowMotionOther.Size = new System.Drawing.Size(672, 26);
            flowMotionOther.TabIndex = 3;
            flowMotionOther.Visible = false;
            // 
            // lblMotionOtherEnable
            // 
            lblMotionOtherEnable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionOtherEnable.AutoSize = true;
            lblMotionOtherEnable.Location = new System.Drawing.Point(3, 7);
            lblMotionOtherEnable.Name = "lblMotionOtherEnable";
            lblMotionOtherEnable.Size = new System.Drawing.Size(59, 12);
            lblMotionOtherEnable.TabIndex = 0;
            lblMotionOtherEnable.Text = "使能控制:";
            // 
            // cmbMotionOtherEnable
            // 
            cmbMotionOtherEnable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            cmbMotionOtherEnable.Enabled = false;
            cmbMotionOtherEnable.FormattingEnabled = true;
            cmbMotionOtherEnable.Location = new System.Drawing.Point(68, 3);
            cmbMotionOtherEnable.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            cmbMotionOtherEnable.Name = "cmbMotionOtherEnable";
            cmbMotionOtherEnable.Size = new System.Drawing.Size(80, 20);
            cmbMotionOtherEnable.TabIndex = 1;
            // 
            // lblMotionOtherMode
            // 
            lblMotionOtherMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionOtherMode.AutoSize = true;
            lblMotionOtherMode.Location = new System.Drawing.Point(159, 7);
            lblMotionOtherMode.Name = "lblMotionOtherMode";
            lblMotionOtherMode.Size = new System.Drawing.Size(53, 12);
            lblMotionOtherMode.TabIndex = 2;
            lblMotionOtherMode.Text = "控制模式";
            // 
            // cmbMotionOtherMode
            // 
            cmbMotionOtherMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            cmbMotionOtherMode.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            cmbMotionOtherMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbMotionOtherMode.Enabled = false;
            cmbMotionOtherMode.FormattingEnabled = true;
            cmbMotionOtherMode.Location = new System.Drawing.Point(218, 3);
            cmbMotionOtherMode.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            cmbMotionOtherMode.Name = "cmbMotionOtherMode";
            cmbMotionOtherMode.Size = new System.Drawing.Size(140, 20);
            cmbMotionOtherMode.TabIndex = 3;
            // 
            // flowMotionTrq
            // 
            flowMotionTrq.AutoSize = true;
            flowMotionTrq.Controls.Add(lblMotionTrqEnable);
            flowMotionTrq.Controls.Add(cmbMotionTrqEnable);
            flowMotionTrq.Controls.Add(lblMotionTrq0);
            flowMotionTrq.Controls.Add(numMotionTrq0);
            flowMotionTrq.Controls.Add(lblMotionTrq1);
            flowMotionTrq.Controls.Add(numMotionTrq1);
            flowMotionTrq.Dock = System.Windows.Forms.DockStyle.Top;
            flowMotionTrq.Location = new System.Drawing.Point(0, 81);
            flowMotionTrq.Margin = new System.Windows.Forms.Padding(0);
            flowMotionTrq.Name = "flowMotionTrq";
            flowMotionTrq.Size = new System.Drawing.Size(672, 27);
            flowMotionTrq.TabIndex = 2;
            // 
            // lblMotionTrqEnable
            // 
            lblMotionTrqEnable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionTrqEnable.AutoSize = true;
            lblMotionTrqEnable.Location = new System.Drawing.Point(3, 7);
            lblMotionTrqEnable.Name = "lblMotionTrqEnable";
            lblMotionTrqEnable.Size = new System.Drawing.Size(59, 12);
            lblMotionTrqEnable.TabIndex = 0;
            lblMotionTrqEnable.Text = "使能控制:";
            // 
            // cmbMotionTrqEnable
            // 
            cmbMotionTrqEnable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            cmbMotionTrqEnable.Enabled = false;
            cmbMotionTrqEnable.FormattingEnabled = true;
            cmbMotionTrqEnable.Location = new System.Drawing.Point(68, 3);
            cmbMotionTrqEnable.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            cmbMotionTrqEnable.Name = "cmbMotionTrqEnable";
            cmbMotionTrqEnable.Size = new System.Drawing.Size(80, 20);
            cmbMotionTrqEnable.TabIndex = 1;
            // 
            // lblMotionTrq0
            // 
            lblMotionTrq0.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionTrq0.AutoSize = true;
            lblMotionTrq0.Location = new System.Drawing.Point(159, 7);
            lblMotionTrq0.Name = "lblMotionTrq0";
            lblMotionTrq0.Size = new System.Drawing.Size(53, 12);
            lblMotionTrq0.TabIndex = 0;
            lblMotionTrq0.Text = "目标转矩";
            // 
            // numMotionTrq0
            // 
            numMotionTrq0.Anchor = System.Windows.Forms.AnchorStyles.Left;
            numMotionTrq0.Enabled = false;
            numMotionTrq0.Location = new System.Drawing.Point(218, 3);
            numMotionTrq0.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            numMotionTrq0.Name = "numMotionTrq0";
            numMotionTrq0.Size = new System.Drawing.Size(80, 21);
            numMotionTrq0.TabIndex = 1;
            // 
            // lblMotionTrq1
            // 
            lblMotionTrq1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionTrq1.AutoSize = true;
            lblMotionTrq1.Location = new System.Drawing.Point(309, 7);
            lblMotionTrq1.Name = "lblMotionTrq1";
            lblMotionTrq1.Size = new System.Drawing.Size(53, 12);
            lblMotionTrq1.TabIndex = 2;
            lblMotionTrq1.Text = "最大速度";
            // 
            // numMotionTrq1
            // 
            numMotionTrq1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            numMotionTrq1.Enabled = false;
            numMotionTrq1.Location = new System.Drawing.Point(368, 3);
            numMotionTrq1.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            numMotionTrq1.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            numMotionTrq1.Minimum = new decimal(new int[] { 100000, 0, 0, int.MinValue });
            numMotionTrq1.Name = "numMotionTrq1";
            numMotionTrq1.Size = new System.Drawing.Size(80, 21);
            numMotionTrq1.TabIndex = 3;
            // 
            // flowMotionSpd
            // 
            flowMotionSpd.AutoSize = true;
            flowMotionSpd.Controls.Add(lblMotionSpdEnable);
            flowMotionSpd.Controls.Add(cmbMotionSpdEnable);
            flowMotionSpd.Controls.Add(lblMotionSpd0);
            flowMotionSpd.Controls.Add(numMotionSpd0);
            flowMotionSpd.Controls.Add(lblMotionSpd1);
            flowMotionSpd.Controls.Add(numMotionSpd1);
            flowMotionSpd.Controls.Add(lblMotionSpd2);
            flowMotionSpd.Controls.Add(numMotionSpd2);
            flowMotionSpd.Dock = System.Windows.Forms.DockStyle.Top;
            flowMotionSpd.Location = new System.Drawing.Point(0, 54);
            flowMotionSpd.Margin = new System.Windows.Forms.Padding(0);
            flowMotionSpd.Name = "flowMotionSpd";
            flowMotionSpd.Size = new System.Drawing.Size(672, 27);
            flowMotionSpd.TabIndex = 1;
            // 
            // lblMotionSpdEnable
            // 
            lblMotionSpdEnable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionSpdEnable.AutoSize = true;
            lblMotionSpdEnable.Location = new System.Drawing.Point(3, 7);
            lblMotionSpdEnable.Name = "lblMotionSpdEnable";
            lblMotionSpdEnable.Size = new System.Drawing.Size(59, 12);
            lblMotionSpdEnable.TabIndex = 0;
            lblMotionSpdEnable.Text = "使能控制:";
            // 
            // cmbMotionSpdEnable
            // 
            cmbMotionSpdEnable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            cmbMotionSpdEnable.Enabled = false;
            cmbMotionSpdEnable.FormattingEnabled = true;
            cmbMotionSpdEnable.Location = new System.Drawing.Point(68, 3);
            cmbMotionSpdEnable.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            cmbMotionSpdEnable.Name = "cmbMotionSpdEnable";
            cmbMotionSpdEnable.Size = new System.Drawing.Size(80, 20);
            cmbMotionSpdEnable.TabIndex = 1;
            // 
            // lblMotionSpd0
            // 
            lblMotionSpd0.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionSpd0.AutoSize = true;
            lblMotionSpd0.Location = new System.Drawing.Point(159, 7);
            lblMotionSpd0.Name = "lblMotionSpd0";
            lblMotionSpd0.Size = new System.Drawing.Size(53, 12);
            lblMotionSpd0.TabIndex = 0;
            lblMotionSpd0.Text = "目标速度";
            // 
            // numMotionSpd0
            // 
            numMotionSpd0.Anchor = System.Windows.Forms.AnchorStyles.Left;
            numMotionSpd0.Enabled = false;
            numMotionSpd0.Location = new System.Drawing.Point(218, 3);
            numMotionSpd0.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            numMotionSpd0.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            numMotionSpd0.Minimum = new decimal(new int[] { 100000, 0, 0, int.MinValue });
            numMotionSpd0.Name = "numMotionSpd0";
            numMotionSpd0.Size = new System.Drawing.Size(80, 21);
            numMotionSpd0.TabIndex = 1;
            // 
            // lblMotionSpd1
            // 
            lblMotionSpd1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionSpd1.AutoSize = true;
            lblMotionSpd1.Location = new System.Drawing.Point(309, 7);
            lblMotionSpd1.Name = "lblMotionSpd1";
            lblMotionSpd1.Size = new System.Drawing.Size(65, 12);
            lblMotionSpd1.TabIndex = 2;
            lblMotionSpd1.Text = "目标加速度";
            // 
            // numMotionSpd1
            // 
            numMotionSpd1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            numMotionSpd1.Enabled = false;
            numMotionSpd1.Location = new System.Drawing.Point(380, 3);
            numMotionSpd1.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            numMotionSpd1.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            numMotionSpd1.Minimum = new decimal(new int[] { 100000, 0, 0, int.MinValue });
            numMotionSpd1.Name = "numMotionSpd1";
            numMotionSpd1.Size = new System.Drawing.Size(80, 21);
            numMotionSpd1.TabIndex = 3;
            numMotionSpd1.Value = new decimal(new int[] { 200, 0, 0, 0 });
            // 
            // lblMotionSpd2
            // 
            lblMotionSpd2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionSpd2.AutoSize = true;
            lblMotionSpd2.Location = new System.Drawing.Point(471, 7);
            lblMotionSpd2.Name = "lblMotionSpd2";
            lblMotionSpd2.Size = new System.Drawing.Size(65, 12);
            lblMotionSpd2.TabIndex = 4;
            lblMotionSpd2.Text = "目标减速度";
            // 
            // numMotionSpd2
            // 
            numMotionSpd2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            numMotionSpd2.Enabled = false;
            numMotionSpd2.Location = new System.Drawing.Point(542, 3);
            numMotionSpd2.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            numMotionSpd2.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            numMotionSpd2.Minimum = new decimal(new int[] { 100000, 0, 0, int.MinValue });
            numMotionSpd2.Name = "numMotionSpd2";
            numMotionSpd2.Size = new System.Drawing.Size(80, 21);
            numMotionSpd2.TabIndex = 5;
            numMotionSpd2.Value = new decimal(new int[] { 200, 0, 0, 0 });
            // 
            // flowMotionPos
            // 
            flowMotionPos.AutoSize = true;
            flowMotionPos.Controls.Add(lblMotionPosEnable);
            flowMotionPos.Controls.Add(cmbMotionPosEnable);
            flowMotionPos.Controls.Add(lblMotionPos0);
            flowMotionPos.Controls.Add(numMotionPos0);
            flowMotionPos.Controls.Add(lblMotionPos1);
            flowMotionPos.Controls.Add(numMotionPos1);
            flowMotionPos.Controls.Add(lblMotionPos2);
            flowMotionPos.Controls.Add(numMotionPos2);
            flowMotionPos.Controls.Add(lblMotionPos3);
            flowMotionPos.Controls.Add(numMotionPos3);
            flowMotionPos.Controls.Add(lblMotionPos4);
            flowMotionPos.Controls.Add(numMotionPos4);
            flowMotionPos.Dock = System.Windows.Forms.DockStyle.Top;
            flowMotionPos.Location = new System.Drawing.Point(0, 0);
            flowMotionPos.Margin = new System.Windows.Forms.Padding(0);
            flowMotionPos.Name = "flowMotionPos";
            flowMotionPos.Size = new System.Drawing.Size(672, 54);
            flowMotionPos.TabIndex = 0;
            // 
            // lblMotionPosEnable
            // 
            lblMotionPosEnable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionPosEnable.AutoSize = true;
            lblMotionPosEnable.Font = new System.Drawing.Font("宋体", 9F);
            lblMotionPosEnable.Location = new System.Drawing.Point(3, 7);
            lblMotionPosEnable.Name = "lblMotionPosEnable";
            lblMotionPosEnable.Size = new System.Drawing.Size(59, 12);
            lblMotionPosEnable.TabIndex = 0;
            lblMotionPosEnable.Text = "使能控制:";
            // 
            // cmbMotionPosEnable
            // 
            cmbMotionPosEnable.Anchor = System.Windows.Forms.AnchorStyles.Left;
            cmbMotionPosEnable.Enabled = false;
            cmbMotionPosEnable.FormattingEnabled = true;
            cmbMotionPosEnable.Location = new System.Drawing.Point(68, 3);
            cmbMotionPosEnable.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            cmbMotionPosEnable.Name = "cmbMotionPosEnable";
            cmbMotionPosEnable.Size = new System.Drawing.Size(80, 20);
            cmbMotionPosEnable.TabIndex = 1;
            // 
            // lblMotionPos0
            // 
            lblMotionPos0.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionPos0.AutoSize = true;
            lblMotionPos0.Location = new System.Drawing.Point(159, 7);
            lblMotionPos0.Name = "lblMotionPos0";
            lblMotionPos0.Size = new System.Drawing.Size(53, 12);
            lblMotionPos0.TabIndex = 0;
            lblMotionPos0.Text = "目标位置";
            // 
            // numMotionPos0
            // 
            numMotionPos0.Anchor = System.Windows.Forms.AnchorStyles.Left;
            numMotionPos0.Enabled = false;
            numMotionPos0.Location = new System.Drawing.Point(218, 3);
            numMotionPos0.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            numMotionPos0.Name = "numMotionPos0";
            numMotionPos0.Size = new System.Drawing.Size(80, 21);
            numMotionPos0.TabIndex = 1;
            // 
            // lblMotionPos1
            // 
            lblMotionPos1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionPos1.AutoSize = true;
            lblMotionPos1.Location = new System.Drawing.Point(309, 7);
            lblMotionPos1.Name = "lblMotionPos1";
            lblMotionPos1.Size = new System.Drawing.Size(53, 12);
            lblMotionPos1.TabIndex = 2;
            lblMotionPos1.Text = "位置前馈";
            // 
            // numMotionPos1
            // 
            numMotionPos1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            numMotionPos1.Enabled = false;
            numMotionPos1.Location = new System.Drawing.Point(368, 3);
            numMotionPos1.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            numMotionPos1.Name = "numMotionPos1";
            numMotionPos1.Size = new System.Drawing.Size(80, 21);
            numMotionPos1.TabIndex = 3;
            // 
            // lblMotionPos2
            // 
            lblMotionPos2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionPos2.AutoSize = true;
            lblMotionPos2.Location = new System.Drawing.Point(459, 7);
            lblMotionPos2.Name = "lblMotionPos2";
            lblMotionPos2.Size = new System.Drawing.Size(53, 12);
            lblMotionPos2.TabIndex = 4;
            lblMotionPos2.Text = "目标速度";
            // 
            // numMotionPos2
            // 
            numMotionPos2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            numMotionPos2.Enabled = false;
            numMotionPos2.Location = new System.Drawing.Point(518, 3);
            numMotionPos2.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            numMotionPos2.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            numMotionPos2.Minimum = new decimal(new int[] { 100000, 0, 0, int.MinValue });
            numMotionPos2.Name = "numMotionPos2";
            numMotionPos2.Size = new System.Drawing.Size(80, 21);
            numMotionPos2.TabIndex = 5;
            numMotionPos2.Value = new decimal(new int[] { 5000, 0, 0, 0 });
            // 
            // lblMotionPos3
            // 
            lblMotionPos3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionPos3.AutoSize = true;
            lblMotionPos3.Location = new System.Drawing.Point(3, 34);
            lblMotionPos3.Name = "lblMotionPos3";
            lblMotionPos3.Size = new System.Drawing.Size(65, 12);
            lblMotionPos3.TabIndex = 6;
            lblMotionPos3.Text = "目标加速度";
            // 
            // numMotionPos3
            // 
            numMotionPos3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            numMotionPos3.Enabled = false;
            numMotionPos3.Location = new System.Drawing.Point(74, 30);
            numMotionPos3.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            numMotionPos3.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            numMotionPos3.Minimum = new decimal(new int[] { 100000, 0, 0, int.MinValue });
            numMotionPos3.Name = "numMotionPos3";
            numMotionPos3.Size = new System.Drawing.Size(80, 21);
            numMotionPos3.TabIndex = 7;
            numMotionPos3.Value = new decimal(new int[] { 200, 0, 0, 0 });
            // 
            // lblMotionPos4
            // 
            lblMotionPos4.Anchor = System.Windows.Forms.AnchorStyles.Left;
            lblMotionPos4.AutoSize = true;
            lblMotionPos4.Location = new System.Drawing.Point(165, 34);
            lblMotionPos4.Name = "lblMotionPos4";
            lblMotionPos4.Size = new System.Drawing.Size(65, 12);
            lblMotionPos4.TabIndex = 8;
            lblMotionPos4.Text = "目标减速度";
            // 
            // numMotionPos4
            // 
            numMotionPos4.Anchor = System.Windows.Forms.AnchorStyles.Left;
            numMotionPos4.Enabled = false;
            numMotionPos4.Location = new System.Drawing.Point(236, 30);
            numMotionPos4.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            numMotionPos4.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            numMotionPos4.Minimum = new decimal(new int[] { 100000, 0, 0, int.MinValue });
            numMotionPos4.Name = "numMotionPos4";
            numMotionPos4.Size = new System.Drawing.Size(50, 21);
            numMotionPos4.TabIndex = 9;
            numMotionPos4.Value = new decimal(new int[] { 200, 0, 0, 0 });
            // 
            // flowMotionHeader
            // 
            flowMotionHeader.AutoSize = true;
            flowMotionHeader.Controls.Add(radioMotionPos);
            flowMotionHeader.Controls.Add(radioMotionSpd);
            flowMotionHeader.Controls.Add(radioMotionTrq);
            flowMotionHeader.Controls.Add(radioMotionOther);
            flowMotionHeader.Controls.Add(btnSvcMotionControl);
            flowMotionHeader.Dock = System.Windows.Forms.DockStyle.Top;
            flowMotionHeader.Location = new System.Drawing.Point(0, 0);
            flowMotionHeader.Margin = new System.Windows.Forms.Padding(0);
            flowMotionHeader.Name = "flowMotionHeader";
            flowMotionHeader.Size = new System.Drawing.Size(672, 34);
            flowMotionHeader.TabIndex = 0;
            // 
            // radioMotionPos
            // 
            radioMotionPos.Anchor = System.Windows.Forms.AnchorStyles.Left;
            radioMotionPos.AutoSize = true;
            radioMotionPos.Checked = true;
            radioMotionPos.Location = new System.Drawing.Point(3, 9);
            radioMotionPos.Name = "radioMotionPos";
            radioMotionPos.Size = new System.Drawing.Size(119, 16);
            radioMotionPos.TabIndex = 23;
            radioMotionPos.TabStop = true;
            radioMotionPos.Text = "位置模式(0x0110)";
            radioMotionPos.CheckedChanged += radioMotionMode_CheckedChanged;
            // 
            // radioMotionSpd
            // 
            radioMotionSpd.Anchor = System.Windows.Forms.AnchorStyles.Left;
            radioMotionSpd.AutoSize = true;
            radioMotionSpd.Location = new System.Drawing.Point(128, 9);
            radioMotionSpd.Name = "radioMotionSpd";
            radioMotionSpd.Size = new System.Drawing.Size(119, 16);
            radioMotionSpd.TabIndex = 24;
            radioMotionSpd.Text = "速度模式(0x0111)";
            radioMotionSpd.CheckedChanged += radioMotionMode_CheckedChanged;
            // 
            // radioMotionTrq
            // 
            radioMotionTrq.Anchor = System.Windows.Forms.AnchorStyles.Left;
            radioMotionTrq.AutoSize = true;
            radioMotionTrq.Location = new System.Drawing.Point(253, 9);
            radioMotionTrq.Name = "radioMotionTrq";
            radioMotionTrq.Size = new System.Drawing.Size(119, 16);
            radioMotionTrq.TabIndex = 25;
            radioMotionTrq.Text = "转矩模式(0x0112)";
            radioMotionTrq.CheckedChanged += radioMotionMode_CheckedChanged;
            // 
            // radioMotionOther
            // 
            radioMotionOther.Anchor = System.Windows.Forms.AnchorStyles.Left;
            radioMotionOther.AutoSize = true;
            radioMotionOther.Location = new System.Drawing.Point(378, 9);
            radioMotionOther.Name = "radioMotionOther";
            radioMotionOther.Size = new System.Drawing.Size(119, 16);
            radioMotionOther.TabIndex = 26;
            radioMotionOther.Text = "其他模式(0x0113)";
            radioMotionOther.CheckedChanged += radioMotionMode_CheckedChanged;
            // 
            // btnSvcMotionControl
            // 
            btnSvcMotionControl.Anchor = System.Windows.Forms.AnchorStyles.Left;
            btnSvcMotionControl.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            btnSvcMotionControl.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
            btnSvcMotionControl.Enabled = false;
            btnSvcMotionControl.Location = new System.Drawing.Point(503, 3);
            btnSvcMotionControl.Margin = new System.Windows.Forms.Padding(3, 3, 12, 3);
            btnSvcMotionControl.Name = "btnSvcMotionControl";
            btnSvcMotionControl.Size = new System.Drawing.Size(88, 28);
            btnSvcMotionControl.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            btnSvcMotionControl.TabIndex = 20;
            btnSvcMotionControl.Text = "发送控制";
            btnSvcMotionControl.Click += btnSvcMotionControl_Click;
            // 
            // MotionControlForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(700, 220);
            Controls.Add(panelMotionStrip);
            Font = new System.Drawing.Font("宋体", 9F);
            MinimumSize = new System.Drawing.Size(640, 200);
            Name = "MotionControlForm";
            Padding = new System.Windows.Forms.Padding(3);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "运动控制";
            panelMotionStrip.ResumeLayout(false);
            panelMotionStrip.PerformLayout();
            panelMotionModes.ResumeLayout(false);
            panelMotionModes.PerformLayout();
            flowMotionOther.ResumeLayout(false);
            flowMotionOther.PerformLayout();
            flowMotionTrq.ResumeLayout(false);
            flowMotionTrq.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numMotionTrq0).EndInit();
            ((System.ComponentModel.ISupportInitialize)numMotionTrq1).EndInit();
            flowMotionSpd.ResumeLayout(false);
            flowMotionSpd.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numMotionSpd0).EndInit();
            ((System.ComponentModel.ISupportInitialize)numMotionSpd1).EndInit();
            ((System.ComponentModel.ISupportInitialize)numMotionSpd2).EndInit();
            flowMotionPos.ResumeLayout(false);
            flowMotionPos.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)numMotionPos0).EndInit();
            ((System.ComponentModel.ISupportInitialize)numMotionPos1).EndInit();
            ((System.ComponentModel.ISupportInitialize)numMotionPos2).EndInit();
            ((System.ComponentModel.ISupportInitialize)numMotionPos3).EndInit();
            ((System.ComponentModel.ISupportInitialize)numMotionPos4).EndInit();
            flowMotionHeader.ResumeLayout(false);
            flowMotionHeader.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.NumericUpDown[] numMotionPosFields;
        private System.Windows.Forms.NumericUpDown[] numMotionSpdFields;
        private System.Windows.Forms.NumericUpDown[] numMotionTrqFields;

        private System.Windows.Forms.Panel panelMotionStrip;
        private System.Windows.Forms.Panel panelMotionModes;
        private System.Windows.Forms.FlowLayoutPanel flowMotionHeader;
        private System.Windows.Forms.FlowLayoutPanel flowMotionPos;
        private System.Windows.Forms.FlowLayoutPanel flowMotionSpd;
        private System.Windows.Forms.FlowLayoutPanel flowMotionTrq;
        private System.Windows.Forms.FlowLayoutPanel flowMotionOther;
        private System.Windows.Forms.RadioButton radioMotionPos;
        private System.Windows.Forms.RadioButton radioMotionSpd;
        private System.Windows.Forms.RadioButton radioMotionTrq;
        private System.Windows.Forms.RadioButton radioMotionOther;

        private DevComponents.DotNetBar.LabelX lblMotionPosEnable;
        private DevComponents.DotNetBar.Controls.ComboBoxEx cmbMotionPosEnable;
        private DevComponents.DotNetBar.LabelX lblMotionPos0;
        private System.Windows.Forms.NumericUpDown numMotionPos0;
        private DevComponents.DotNetBar.LabelX lblMotionPos1;
        private System.Windows.Forms.NumericUpDown numMotionPos1;
        private DevComponents.DotNetBar.LabelX lblMotionPos2;
        private System.Windows.Forms.NumericUpDown numMotionPos2;
        private DevComponents.DotNetBar.LabelX lblMotionPos3;
        private System.Windows.Forms.NumericUpDown numMotionPos3;
        private DevComponents.DotNetBar.LabelX lblMotionPos4;
        private System.Windows.Forms.NumericUpDown numMotionPos4;
        private DevComponents.DotNetBar.ButtonX btnSvcMotionControl;

        private DevComponents.DotNetBar.LabelX lblMotionSpdEnable;
        private DevComponents.DotNetBar.Controls.ComboBoxEx cmbMotionSpdEnable;
        private DevComponents.DotNetBar.LabelX lblMotionSpd0;
        private System.Windows.Forms.NumericUpDown numMotionSpd0;
        private DevComponents.DotNetBar.LabelX lblMotionSpd1;
        private System.Windows.Forms.NumericUpDown numMotionSpd1;
        private DevComponents.DotNetBar.LabelX lblMotionSpd2;
        private System.Windows.Forms.NumericUpDown numMotionSpd2;

        private DevComponents.DotNetBar.LabelX lblMotionTrqEnable;
        private DevComponents.DotNetBar.Controls.ComboBoxEx cmbMotionTrqEnable;
        private DevComponents.DotNetBar.LabelX lblMotionTrq0;
        private System.Windows.Forms.NumericUpDown numMotionTrq0;
        private DevComponents.DotNetBar.LabelX lblMotionTrq1;
        private System.Windows.Forms.NumericUpDown numMotionTrq1;
        private DevComponents.DotNetBar.LabelX lblMotionOtherEnable;
        private DevComponents.DotNetBar.Controls.ComboBoxEx cmbMotionOtherEnable;
        private DevComponents.DotNetBar.LabelX lblMotionOtherMode;
        private DevComponents.DotNetBar.Controls.ComboBoxEx cmbMotionOtherMode;
    }
}
