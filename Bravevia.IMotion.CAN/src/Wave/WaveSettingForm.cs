/*
 * Edits a waveform display setting object in a modal dialog. The constructor copies each setting
 * value into its control, and OnLoad then selects the palette group and vertical mode. The custom
 * palette is kept in a private array that the palette dialog replaces as a whole. Nothing is
 * written back until the save button runs, which copies the control values into the setting and
 * closes with OK. The cancel button closes through its DialogResult and leaves the setting
 * unchanged.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Charts;
using DevComponents.DotNetBar.Controls;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.Component.WaveControl;

namespace Bravevia.IMotion.CAN.Wave
{
    /// <summary>
    /// 波形显示设置（<see cref="IWaveSetting"/>）。控件名与 <see cref="IcanWaveSettingFormLocalizer"/> 查找的一致，
    /// designer 文本为中文，其它语言由该本地化器按名称改写。
    /// </summary>
    internal sealed class WaveSettingForm : CanOffice2007FormBase
    {
        /// <summary>
        /// Shared with the caller and changed in place by btnSave_Click, so the caller reads the
        /// new values from the same object.
        /// </summary>
        private readonly IWaveSetting setting;
        /// <summary>
        /// Working copy of the custom palette, replaced by btnCustomPalette_Click and written to
        /// the setting only on save.
        /// </summary>
        private Color[] customPalette;

        public WaveSettingForm(IWaveSetting setting)
        {
            this.setting = setting ?? throw new ArgumentNullException(nameof(setting));
            InitializeComponent();
            // A null palette becomes an empty array, so Length and Select never see null.
            customPalette = setting.CustomPalette ?? new Color[0];
            cmbPaletteGroup.DataSource = Enum.GetValues(typeof(PaletteGroup));
            // NumericUpDown throws when Value is below Minimum (1), so a stored 0 or negative
            // count is raised to 1 before display.
            intMaxShowSum.Value = Math.Max(1, setting.MaxShowSum);
            intMaxPickSum.Value = Math.Max(1, setting.MaxPickSum);
            // Both radio buttons are set explicitly so one of each pair is always checked.
            radioContinueCollecting.Checked = setting.ContinueWhenOverCapacitySum;
            radioStopCollecting.Checked = !setting.ContinueWhenOverCapacitySum;
            radioShowGridLine.Checked = setting.ShowGridLine;
            radioHideGridLine.Checked = !setting.ShowGridLine;
            btnBackColor.BackColor = setting.BackColor;
            UpdateCustomPaletteCaption();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            cmbPaletteGroup.SelectedItem = setting.PaletteGroup;
            cmbVerticalMode.SelectedValue = setting.VerticalMode;
        }

        protected override void ApplyIcanLocalizedResources()
        {
            IcanWaveSettingFormLocalizer.Apply(this);
        }

        private void UpdateCustomPaletteCaption()
        {
            // The caption shows only the colour count, e.g. three colours gives "... (3)".
            btnCustomPalette.Text = string.Format("... ({0})", customPalette.Length);
        }

        private void btnCustomPalette_Click(object sender, EventArgs e)
        {
            using (var dlg = new ColorDialog())
            {
                dlg.FullOpen = true;
                // ColorDialog stores custom colours as Win32 COLORREF integers, so the palette is
                // converted both ways.
                dlg.CustomColors = customPalette.Select(ColorTranslator.ToWin32).ToArray();
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // 自定义颜色区中未设置的格子为白色。
                customPalette = (dlg.CustomColors ?? new int[0])
                    .Where(c => (c & 0xFFFFFF) != 0xFFFFFF)
                    .Select(ColorTranslator.FromWin32)
                    .ToArray();
                // Runs only after OK, so cancelling the dialog keeps both the palette and the
                // caption.
                UpdateCustomPaletteCaption();
            }
        }

        private void btnBackColor_Click(object sender, EventArgs e)
        {
            using (var dlg = new ColorDialog())
            {
                // The dialog opens on the current colour; the button's BackColor also holds the
                // chosen colour until save.
                dlg.Color = btnBackColor.BackColor;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    btnBackColor.BackColor = dlg.Color;
                }
            }
        }

        /// <summary>
        /// The palette group and vertical mode are copied only when the combo's selection is of the
        /// expected enum type; otherwise the old setting value stays.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            setting.MaxShowSum = (int)intMaxShowSum.Value;
            setting.MaxPickSum = (int)intMaxPickSum.Value;
            setting.ContinueWhenOverCapacitySum = radioContinueCollecting.Checked;
            setting.ShowGridLine = radioShowGridLine.Checked;
            setting.BackColor = btnBackColor.BackColor;
            setting.CustomPalette = customPalette;
            if (cmbPaletteGroup.SelectedItem is PaletteGroup group)
            {
                setting.PaletteGroup = group;
            }

            if (cmbVerticalMode.SelectedValue is VerticalMode mode)
            {
                setting.VerticalMode = mode;
            }

            // Setting DialogResult on a modal form ends ShowDialog with OK for the caller.
            DialogResult = DialogResult.OK;
            Close();
        }

        #region Designer-style layout

        /// <summary>
        /// Built in code by InitializeComponent; the localizer finds these controls by their Name
        /// strings.
        /// </summary>
        private SuperTabControl superTabControl1;
        private SuperTabControlPanel superTabControlPanel1;
        private SuperTabItem superTabItem1;
        private TableLayoutPanel tableLayoutPanel1;
        private LabelX labelX1;
        private ComboBoxEx cmbPaletteGroup;
        private LabelX labelX2;
        private ButtonX btnCustomPalette;
        private LabelX labelX3;
        private FlowLayoutPanel flowMaxShow;
        private NumericUpDown intMaxShowSum;
        private LabelX labelX6;
        private LabelX labelX9;
        private FlowLayoutPanel flowMaxPick;
        private NumericUpDown intMaxPickSum;
        private LabelX labelX16;
        private LabelX labelX17;
        private FlowLayoutPanel flowOverCapacity;
        private RadioButton radioContinueCollecting;
        private RadioButton radioStopCollecting;
        private LabelX labelX4;
        private ButtonX btnBackColor;
        private LabelX labelX7;
        private ComboBoxEx cmbVerticalMode;
        private LabelX labelX8;
        private FlowLayoutPanel flowGridLine;
        private RadioButton radioShowGridLine;
        private RadioButton radioHideGridLine;
        private FlowLayoutPanel flowButtons;
        private ButtonX btnSave;
        private ButtonX btnCancel;

        private static LabelX CreateLabel(string name, string text)
        {
            var l = new LabelX();
            l.Anchor = AnchorStyles.Left;
            l.AutoSize = true;
            l.BackgroundStyle.CornerType = eCornerType.Square;
            l.Margin = new Padding(3);
            l.Name = name;
            l.Text = text;
            return l;
        }

        private static ButtonX CreateButton(string name, string text)
        {
            var b = new ButtonX();
            b.AccessibleRole = AccessibleRole.PushButton;
            b.ColorTable = eButtonColor.OrangeWithBackground;
            b.Margin = new Padding(3);
            b.Name = name;
            b.Size = new Size(75, 26);
            b.Style = eDotNetBarStyle.Office2007;
            b.Text = text;
            return b;
        }

        private static RadioButton CreateRadio(string name, string text)
        {
            return new RadioButton { AutoSize = true, Name = name, Text = text, Margin = new Padding(3) };
        }

        /// <summary>
        /// WrapContents false keeps a value and its range label, or a pair of radio buttons, on one
        /// line.
        /// </summary>
        private static FlowLayoutPanel CreateFlow(string name, params Control[] controls)
        {
            var f = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Name = name, Margin = new Padding(0), WrapContents = false };
            f.Controls.AddRange(controls);
            return f;
        }

        private static NumericUpDown CreateNumber(string name)
        {
            // The range 1 to int.MaxValue matches the range labels and keeps the (int) casts in
            // btnSave_Click in range.
            return new NumericUpDown { Name = name, Minimum = 1, Maximum = int.MaxValue, Width = 100, Margin = new Padding(3) };
        }

        /// <summary>
        /// Places each label and its control as one row of a two-column table inside a single tab.
        /// Buttons are added to a right-to-left flow, so Save appears rightmost. Enter triggers
        /// Save through AcceptButton and Esc triggers Cancel through CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            superTabControl1 = new SuperTabControl();
            superTabControlPanel1 = new SuperTabControlPanel();
            superTabItem1 = new SuperTabItem();
            tableLayoutPanel1 = new TableLayoutPanel();
            labelX1 = CreateLabel("labelX1", "预定义图例颜色：");
            cmbPaletteGroup = new ComboBoxEx { Name = "cmbPaletteGroup", DropDownStyle = ComboBoxStyle.DropDownList, Width = 160, Margin = new Padding(3) };
            labelX2 = CreateLabel("labelX2", "自定义图例颜色：");
            btnCustomPalette = CreateButton("btnCustomPalette", "...");
            labelX3 = CreateLabel("labelX3", "最大显示点数：");
            intMaxShowSum = CreateNumber("intMaxShowSum");
            labelX6 = CreateLabel("labelX6", "范围(1~2147483647)");
            flowMaxShow = CreateFlow("flowMaxShow", intMaxShowSum, labelX6);
            labelX9 = CreateLabel("labelX9", "最大保留点数：");
            intMaxPickSum = CreateNumber("intMaxPickSum");
            labelX16 = CreateLabel("labelX16", "范围(1~2147483647)");
            flowMaxPick = CreateFlow("flowMaxPick", intMaxPickSum, labelX16);
            labelX17 = CreateLabel("labelX17", "达到最大保留点数后：");
            radioContinueCollecting = CreateRadio("radioContinueCollecting", "继续采集");
            radioStopCollecting = CreateRadio("radioStopCollecting", "停止采集");
            flowOverCapacity = CreateFlow("flowOverCapacity", radioContinueCollecting, radioStopCollecting);
            labelX4 = CreateLabel("labelX4", "背景颜色：");
            btnBackColor = CreateButton("btnBackColor", string.Empty);
            labelX7 = CreateLabel("labelX7", "纵轴显示模式：");
            cmbVerticalMode = new ComboBoxEx { Name = "cmbVerticalMode", DropDownStyle = ComboBoxStyle.DropDownList, Width = 160, Margin = new Padding(3) };
            labelX8 = CreateLabel("labelX8", "显示网格线：");
            radioShowGridLine = CreateRadio("radioShowGridLine", "是");
            radioHideGridLine = CreateRadio("radioHideGridLine", "否");
            flowGridLine = CreateFlow("flowGridLine", radioShowGridLine, radioHideGridLine);
            btnSave = CreateButton("btnSave", "保存");
            btnCancel = CreateButton("btnCancel", "取消");
            flowButtons = CreateFlow("flowButtons", btnCancel, btnSave);
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.Dock = DockStyle.Top;
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new Padding(6);
            var rowsOfControls = new Control[][]
            {
                new Control[] { labelX1, cmbPaletteGroup },
                new Control[] { labelX2, btnCustomPalette },
                new Control[] { labelX3, flowMaxShow },
                new Control[] { labelX9, flowMaxPick },
                new Control[] { labelX17, flowOverCapacity },
                new Control[] { labelX4, btnBackColor },
                new Control[] { labelX7, cmbVerticalMode },
                new Control[] { labelX8, flowGridLine },
            };
            tableLayoutPanel1.RowCount = rowsOfControls.Length;
            for (int i = 0; i < rowsOfControls.Length; i++)
            {
                tableLayoutPanel1.RowStyles.Add(new RowStyle());
                tableLayoutPanel1.Controls.Add(rowsOfControls[i][0], 0, i);
                tableLayoutPanel1.Controls.Add(rowsOfControls[i][1], 1, i);
            }
            // 
            // superTabControlPanel1 / superTabItem1 / superTabControl1
            // 
            superTabControlPanel1.Controls.Add(tableLayoutPanel1);
            superTabControlPanel1.Dock = DockStyle.Fill;
            superTabControlPanel1.Name = "superTabControlPanel1";
            superTabControlPanel1.TabItem = superTabItem1;
            superTabItem1.AttachedControl = superTabControlPanel1;
            superTabItem1.Name = "superTabItem1";
            superTabItem1.Text = "全局设置";
            superTabControl1.Controls.Add(superTabControlPanel1);
            superTabControl1.Dock = DockStyle.Fill;
            superTabControl1.Name = "superTabControl1";
            superTabControl1.Tabs.Add(superTabItem1);
            // 
            // flowButtons
            // 
            flowButtons.Dock = DockStyle.Bottom;
            flowButtons.FlowDirection = FlowDirection.RightToLeft;
            flowButtons.Padding = new Padding(3);
            btnCancel.DialogResult = DialogResult.Cancel;
            btnSave.Click += new EventHandler(btnSave_Click);
            btnCustomPalette.Click += new EventHandler(btnCustomPalette_Click);
            btnBackColor.Click += new EventHandler(btnBackColor_Click);
            // 
            // WaveSettingForm
            // 
            AcceptButton = btnSave;
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(460, 340);
            Controls.Add(superTabControl1);
            Controls.Add(flowButtons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WaveSettingForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "波形设置";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
