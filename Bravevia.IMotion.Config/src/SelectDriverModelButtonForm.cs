/*
 * Builds a model-picking dialog out of rows of toggle buttons. The base form calls InitPanel to
 * fill each row of the axis-group, options and drive-type tables with a label and a flow panel of
 * buttons. Each flow panel's Tag holds a selector, and each button's Tag holds its item. Clicking
 * a button toggles it, and Button_CheckedChanged keeps at most one button checked per row before
 * asking the base form to refresh. FilterSelectedModels and GetSelectedValue read the choices back
 * only from those Tags and Checked flags, so the buttons themselves hold the selection state,
 * while the window height follows the main layout table.
 */
using DevComponents.DotNetBar;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Bravevia.IMotion.Component;

namespace Bravevia.IMotion.Config
{
    public partial class SelectDriverModelButtonForm : BaseSelectDriverModelForm
    {
        /// <summary>
        /// Last height seen for tableLayoutPanel1, so the form is resized only when that height
        /// actually changes; it starts at 0, so the first nonzero size change always applies.
        /// </summary>
        private int panelHeight = 0;

        public SelectDriverModelButtonForm()
        {
            this.InitializeComponent();

            // ClearPanel runs after InitializeComponent because the three panels it is given exist
            // only once the designer code has built them.
            this.ClearPanel(this.panelAxisGroup);
            this.ClearPanel(this.panelOptions);
            this.ClearPanel(this.panelDriveType);
        }
        public SelectDriverModelButtonForm(Form father, string seriesId, Func<PowerConfigItem, bool> predicate_power = null, Func<VoltageConfigItem, bool> predicate_voltage = null, Func<CommConfigItem, bool> predicate_comm = null, Func<BaseConfigItem, bool> predicate_encoder = null, Func<BaseConfigItem, bool> predicate_motor = null, Func<BaseConfigItem, bool> predicate_size = null)
            : base(father, seriesId, predicate_power, predicate_voltage, predicate_comm, predicate_encoder, predicate_motor, predicate_size)
        {
            this.InitializeComponent();

            this.ClearPanel(this.panelAxisGroup);
            this.ClearPanel(this.panelOptions);
            this.ClearPanel(this.panelDriveType);
        }

        private void Form_Load(object sender, EventArgs e)
        {
            // Checks the first button of every option row so each group starts with a choice, then
            // derives the matching model from those choices.
            foreach (var p in this.panelOptions.Controls.OfType<FlowLayoutPanel>())
            {
                p.Controls.OfType<ButtonX>().FirstOrDefault().Checked = true;
            }
            this.GetSelectedModel();
        }

        protected override LabelX LabelSelectedModel { get => this.lblModel; }
        protected override TableLayoutPanel PanelAxisGroup { get => this.panelAxisGroup; }
        protected override TableLayoutPanel PanelOptions { get => this.panelOptions; }
        protected override TableLayoutPanel PanelDriveType { get => this.panelDriveType; }

        protected override void InitPanel<T>(TableLayoutPanel tablePanelLayout, int index, string name, IEnumerable<T> items, Func<ModelConfigItem, BaseConfigItem, bool> selector, Func<T, string> textFunc = null)
        {
            tablePanelLayout.SuspendLayout();

            // When index is at or past RowCount, one auto-sized row is added; for example,
            // RowCount 2 and index 2 give RowCount 3.
            if (tablePanelLayout.RowCount <= index)
            {
                tablePanelLayout.RowCount += 1;
                tablePanelLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            }

            // Removes the label and button panel a previous call put in this row, so calling
            // InitPanel again for the same index replaces the row instead of stacking controls.
            var oldLabel = tablePanelLayout.GetControlFromPosition(0, index);
            tablePanelLayout.Controls.Remove(oldLabel);
            oldLabel?.Dispose();

            var oldPanel = tablePanelLayout.GetControlFromPosition(1, index);
            tablePanelLayout.Controls.Remove(oldPanel);
            oldPanel?.Dispose();

            // For example, items B(Id 2), null, A(Id 1), B give A then B; duplicates are judged by
            // T's own equality.
            var arrs = items.Where(p => p != null).Distinct().OrderBy(p => p.Id).ToArray();

            // With no items the row stays empty, since its old controls are already removed, so
            // FilterSelectedModels and GetSelectedValue find no flow panel there and that group
            // applies no filter.
            if (arrs.Length == 0)
            {
                tablePanelLayout.ResumeLayout(false);
                tablePanelLayout.PerformLayout();
                return;
            }

            var lbl = new LabelX
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right,
                AutoSize = true,
                BackgroundStyle = { CornerType = DevComponents.DotNetBar.eCornerType.Square },
                Padding = new Padding(3),
                Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled,
                Text = $"{name}:",
                TextAlignment = StringAlignment.Near,
                WordWrap = true
            };
            tablePanelLayout.Controls.Add(lbl, 0, index);
            // The selector kept in this panel's Tag is what FilterSelectedModels later applies
            // with the row's checked item.
            var panel = new FlowLayoutPanel()
            {
                AutoSize = true,
                Margin = new Padding(0),
                Tag = selector
            };
            tablePanelLayout.Controls.Add(panel, 1, index);
            var buttons = arrs.Select(p =>
            {
                var btn = new ButtonX
                {
                    AccessibleRole = AccessibleRole.PushButton,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground,
                    MinimumSize = new Size(85, 35),
                    Margin = new Padding(1),
                    Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2010,
                    TabStop = false,
                    Text = textFunc?.Invoke(p) ?? p.ToString(),
                    Tag = p,
                };
                // Click flips Checked by hand, so a second click on a checked button clears the
                // group; EnabledChanged clears Checked whenever the button is disabled, so a
                // disabled choice never stays selected.
                btn.Click += delegate { btn.Checked = !btn.Checked; };
                btn.CheckedChanged += this.Button_CheckedChanged;
                btn.EnabledChanged += delegate { btn.Checked = btn.Enabled && btn.Checked; };
                return btn;
            }).ToArray();
            panel.Controls.AddRange(buttons);

            tablePanelLayout.ResumeLayout(false);
            tablePanelLayout.PerformLayout();

            // Checking happens only after layout resumes, so the refresh triggered through
            // Button_CheckedChanged sees the finished row.
            buttons.FirstOrDefault().Checked = true;
        }

        private void Button_CheckedChanged(object sender, EventArgs e)
        {
            var btn = sender as ButtonX;
            // Unchecking only refreshes; checking first clears every other button in the same flow
            // panel (the &= keeps true only for the sender), so a row has at most one checked
            // button, and zero is allowed.
            if (!btn.Checked)
            {
                this.RefreshControls();
            }
            else
            {
                foreach (var sbtn in (btn.Parent as Panel).Controls.OfType<ButtonX>())
                {
                    sbtn.Checked &= sbtn.Equals(sender);
                }
                this.RefreshControls();
            }
        }

        protected override bool GetSelectedValue<T>(TableLayoutPanel panel, int row, out T value)
        {
            // Reads column 1 of the row and returns false with default(T) when there is no flow
            // panel, nothing is checked, or the checked button's Tag is not a T.
            if (panel.GetControlFromPosition(1, row) is FlowLayoutPanel fpanel
                && fpanel.Controls.OfType<ButtonX>().FirstOrDefault(p => p.Checked)?.Tag is T item)
            {
                value = item;
                return true;
            }
            value = default(T);
            return false;
        }

        protected override void FilterSelectedModels(TableLayoutPanel panel, List<ModelConfigItem> items)
        {
            // Each row with a selector and a checked item removes the models its selector rejects,
            // and rows with nothing checked keep all models; since each step only removes, the
            // result is the intersection whatever the row order.
            foreach (var ctrl in panel.Controls.OfType<FlowLayoutPanel>())
            {
                if (ctrl.Tag is Func<ModelConfigItem, BaseConfigItem, bool> selector
                    && ctrl.Controls.OfType<ButtonX>().FirstOrDefault(p => p.Checked)?.Tag is BaseConfigItem item)
                {
                    items.RemoveAll(p => !selector(p, item));
                }
            }
        }


        private void btnConfirm_Click(object sender, EventArgs e)
        {
            // While no model matches the current choices, Confirm does nothing, so this button
            // returns OK only when SelectedModel is set.
            if (this.SelectedModel == null) return;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            // Reset clears only the option rows, leaving axis-group and drive-type choices as they
            // are.
            foreach (var ctrl in this.panelOptions.Controls.OfType<FlowLayoutPanel>())
            {
                foreach (var btn in ctrl.Controls.OfType<ButtonX>())
                {
                    btn.Checked = false;
                }
            }
            this.RefreshControls();
        }

        private void tableLayoutPanel1_SizeChanged(object sender, EventArgs e)
        {
            // For example, a table height of 400 gives a form height of 438, and a repeated
            // SizeChanged at 400 is skipped.
            if (this.panelHeight != this.tableLayoutPanel1.Height)
            {
                this.panelHeight = this.tableLayoutPanel1.Height;
                this.Height = this.tableLayoutPanel1.Height + 38;
            }
        }
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                // ORs one extra extended window style bit into the base form's parameters; it
                // takes effect when the window handle is created, which is when these parameters
                // are read.
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;
                return cp;
            }
        }
    }
}
