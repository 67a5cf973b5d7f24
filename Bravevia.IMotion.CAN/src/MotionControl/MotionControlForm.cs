/*
 * Lets the user pick one of four motion modes (position, speed, torque, other), fill in that
 * mode's enable choice and values, and send one command for the current drive through the main
 * window's host object. The constructor groups each mode's numeric inputs into arrays that range
 * setup, enabling and value reading all share. The radio buttons show only the chosen mode's row,
 * and the enabled state follows whether the host's analyzer is open, re-read each time the form
 * becomes visible. Sending checks the connection and drive index first, runs the host call on a
 * worker task, and reports success, failure or an exception message in a message box.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.MotionControl
{
    public partial class MotionControlForm : CanOffice2007FormBase
    {
        /// <summary>
        /// Owning main window, used to reach the host computer and the current drive index; the
        /// constructor rejects null, so it is never null afterwards.
        /// </summary>
        private readonly MainForm mainForm;

        public MotionControlForm(MainForm owner)
        {
            mainForm = owner ?? throw new ArgumentNullException(nameof(owner));

            InitializeComponent();

            // Array order is the order values are sent: element 0 is the first value passed to the
            // host, and ReadNumericFieldValues expects exactly 5, 3 and 2 entries.
            numMotionPosFields = new NumericUpDown[] { numMotionPos0, numMotionPos1, numMotionPos2, numMotionPos3, numMotionPos4 };
            numMotionSpdFields = new NumericUpDown[] { numMotionSpd0, numMotionSpd1, numMotionSpd2 };
            numMotionTrqFields = new NumericUpDown[] { numMotionTrq0, numMotionTrq1 };

            MotionControlLayout.BindMotionEnableCombo(cmbMotionPosEnable);
            MotionControlLayout.BindMotionEnableCombo(cmbMotionSpdEnable);
            MotionControlLayout.BindMotionEnableCombo(cmbMotionTrqEnable);
            MotionControlLayout.BindMotionEnableCombo(cmbMotionOtherEnable);
            MotionControlLayout.BindOtherModeControlModeCombo(cmbMotionOtherMode);
            // Must run after the arrays exist, since ApplyInt32Range silently skips a null array;
            // it widens the designer limits of ±100000 to the full int range, so the (int) cast
            // when reading cannot overflow.
            ConfigureMotionNumericRanges();
            // At runtime shows only the row whose radio button is checked, which is position by
            // default.
            if (!DesignMode)
            {
                ApplyMotionModeSelection();
            }

            panelMotionModes.SizeChanged += PanelMotionModes_SizeChanged;
            // Shown comes after the first layout, so heights computed here use the real panel
            // width.
            Shown += (_, _) => AdjustMotionFlowPanelsHeight();
            // Hides the second position field and its label, but its value is still read and sent
            // as element 1 of the position array.
            lblMotionPos1.Visible = numMotionPos1.Visible = false;
        }

        /// <summary>
        /// Rebinding replaces the combo items with newly localized text, so each previous selection
        /// is captured first and restored afterwards; an other-mode index of -1 or beyond the new
        /// item count is left unrestored.
        /// </summary>
        protected override void ApplyIcanLocalizedResourcesCore()
        {
            RebindMotionEnableCombo(cmbMotionPosEnable);
            RebindMotionEnableCombo(cmbMotionSpdEnable);
            RebindMotionEnableCombo(cmbMotionTrqEnable);
            RebindMotionEnableCombo(cmbMotionOtherEnable);
            var previousOtherMode = cmbMotionOtherMode?.SelectedIndex ?? 0;
            MotionControlLayout.BindOtherModeControlModeCombo(cmbMotionOtherMode);
            if (previousOtherMode >= 0 && previousOtherMode < cmbMotionOtherMode.Items.Count)
            {
                cmbMotionOtherMode.SelectedIndex = previousOtherMode;
            }
        }

        private void RebindMotionEnableCombo(DevComponents.DotNetBar.Controls.ComboBoxEx combo)
        {
            if (combo == null)
            {
                return;
            }

            // Read before rebinding clears the selection; the byte is reused directly as the
            // index, so 0 or 1 keeps its entry and any larger value (e.g. 2) falls back to index
            // 0.
            var previousByte = MotionControlLayout.GetEnableByte(combo);
            MotionControlLayout.BindMotionEnableCombo(combo);
            combo.SelectedIndex = previousByte > 1 ? 0 : previousByte;
        }

        /// <summary>与主界面当前连接状态对齐（回显界面等场景下保持快捷运动控制可用）。</summary>
        internal void ApplyConnectionState(bool analyzerOpen)
        {
            // The send button and every input follow the same flag.
            btnSvcMotionControl.Enabled = analyzerOpen;
            SetProtocolMotionControlsEnabled(analyzerOpen);
        }

        /// <summary>仅在界面真正显示时再同步主窗口连接状态，避免初始化阶段 GetHostComputer 为空或未进消息泵抛异常。</summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                SyncEnabledFromMainHost();
            }
        }

        private void SyncEnabledFromMainHost()
        {
            var host = mainForm.GetHostComputer();
            // A missing host counts as disconnected, so the controls are disabled instead of
            // throwing.
            var analyzerOpen = host != null && host.Analyzer.IsOpen;
            ApplyConnectionState(analyzerOpen);
        }

        private void PanelMotionModes_SizeChanged(object sender, EventArgs e)
        {
            AdjustMotionFlowPanelsHeight();
        }

        /// <summary>按各自宽度重算 FlowLayoutPanel 高度，避免强行 Dock.Fill 把四块内容拍成同样的矩形（出现多块灰框、压在一起）。</summary>
        private void AdjustMotionFlowPanelsHeight()
        {
            if (panelMotionModes == null)
            {
                return;
            }

            // Width is 0 or less before a usable layout exists; skipping avoids sizing rows
            // against a zero-width constraint.
            var inner = panelMotionModes.ClientSize.Width;
            if (inner <= 0)
            {
                return;
            }

            // Floor for each row, e.g. a row preferring 20 pixels at this width gets 29, while the
            // position row that wraps onto two lines keeps its larger height.
            const int minFlowHeight = 29;

            SizeFlow(flowMotionPos);
            SizeFlow(flowMotionSpd);
            SizeFlow(flowMotionTrq);
            SizeFlow(flowMotionOther);

            void SizeFlow(FlowLayoutPanel flow)
            {
                // A height of 0 leaves only the width as a constraint, so the preferred height
                // reflects how many lines the controls wrap into at width inner.
                var pref = flow.GetPreferredSize(new System.Drawing.Size(inner, 0));
                var h = pref.Height;
                if (h < minFlowHeight)
                {
                    h = minFlowHeight;
                }

                // Assigning only on change means a resize that leaves the height the same triggers
                // no further layout.
                if (flow.Height != h)
                {
                    flow.Height = h;
                }
            }
        }

        private void SetProtocolMotionControlsEnabled(bool enabled)
        {
            cmbMotionPosEnable.Enabled = enabled;
            cmbMotionSpdEnable.Enabled = enabled;
            cmbMotionTrqEnable.Enabled = enabled;
            cmbMotionOtherEnable.Enabled = enabled;
            cmbMotionOtherMode.Enabled = enabled;
            EnableMotionNumericFields(numMotionPosFields, enabled);
            EnableMotionNumericFields(numMotionSpdFields, enabled);
            EnableMotionNumericFields(numMotionTrqFields, enabled);
        }

        /// <summary>运动控制数值范围提高为 Int32，以支持负数位置/负速度等。</summary>
        private void ConfigureMotionNumericRanges()
        {
            // Converted from the int limits, giving a range of -2147483648 to 2147483647.
            const decimal min = int.MinValue;
            const decimal max = int.MaxValue;
            ApplyInt32Range(numMotionPosFields, min, max);
            ApplyInt32Range(numMotionSpdFields, min, max);
            ApplyInt32Range(numMotionTrqFields, min, max);
        }

        private void ApplyInt32Range(NumericUpDown[] fields, decimal min, decimal max)
        {
            if (fields == null)
            {
                return;
            }

            for (var i = 0; i < fields.Length; i++)
            {
                fields[i].Minimum = min;
                fields[i].Maximum = max;
            }
        }

        private void EnableMotionNumericFields(NumericUpDown[] fields, bool enabled)
        {
            if (fields == null)
            {
                return;
            }

            foreach (var num in fields)
            {
                num.Enabled = enabled;
            }
        }

        /// <summary>
        /// Throws a localized error instead of returning a partial array when the array is missing
        /// or has the wrong length; each decimal value is cast to int.
        /// </summary>
        private static int[] ReadNumericFieldValues(NumericUpDown[] fields, int expectedLength)
        {
            if (fields == null || fields.Length != expectedLength)
            {
                throw new InvalidOperationException(Ican.T("ICAN.Motion.Err.NumericNotInitialized"));
            }

            var values = new int[expectedLength];
            for (var i = 0; i < expectedLength; i++)
            {
                values[i] = (int)fields[i].Value;
            }

            return values;
        }

        private int[] BuildPositionControlNumerics()
        {
            return ReadNumericFieldValues(numMotionPosFields, 5);
        }

        private int[] BuildSpeedControlNumerics()
        {
            return ReadNumericFieldValues(numMotionSpdFields, 3);
        }

        private int[] BuildTorqueControlNumerics()
        {
            return ReadNumericFieldValues(numMotionTrqFields, 2);
        }

        private ushort BuildOtherModeControlMode()
        {
            return MotionControlLayout.GetOtherModeControlModeValue(cmbMotionOtherMode);
        }

        /// <summary>
        /// Checks the connection before the drive index and tells the user why it stops; driveIndex
        /// stays -1 whenever false is returned.
        /// </summary>
        private bool TryEnsureProtocolContext(out int driveIndex)
        {
            driveIndex = -1;

            var host = mainForm.GetHostComputer();
            if (host == null || !host.Analyzer.IsOpen)
            {
                MessageBox.Show(this,
                    Ican.T("ICAN.Main.Msg.AnalyzerNotConnected"),
                    Ican.T("ICAN.Common.Msg.Prompt"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }

            if (!mainForm.TryGetCurrentDriveIndex(out driveIndex))
            {
                MessageBox.Show(this,
                    Ican.T("ICAN.Main.Msg.AssignNodeTabFirst"),
                    Ican.T("ICAN.Common.Msg.Prompt"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }

            return true;
        }

        private void ApplyMotionModeSelection()
        {
            flowMotionPos.Visible = radioMotionPos.Checked;
            flowMotionSpd.Visible = radioMotionSpd.Checked;
            flowMotionTrq.Visible = radioMotionTrq.Checked;
            flowMotionOther.Visible = radioMotionOther.Checked;
        }

        private void radioMotionMode_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires for both the button losing the check and the one gaining it, so
            // only the newly checked button updates the rows, once per switch.
            if (sender is not RadioButton rb || !rb.Checked)
            {
                return;
            }

            ApplyMotionModeSelection();
        }

        /// <summary>
        /// All inputs are read on the UI thread before Task.Run, so the worker never touches
        /// controls; exceptions from the worker resurface at await and land in the catch below.
        /// </summary>
        private async void btnSvcMotionControl_Click(object sender, EventArgs e)
        {
            if (!TryEnsureProtocolContext(out var di))
                return;

            // Fetched again; the check just before has confirmed it is non-null with an open
            // analyzer.
            var host = mainForm.GetHostComputer();

            try
            {
                bool ok;
                if (radioMotionPos.Checked)
                {
                    var en = MotionControlLayout.GetEnableByte(cmbMotionPosEnable);
                    var nums = BuildPositionControlNumerics();
                    ok = await Task.Run(() => host.PositionControl(di, en, nums));
                }
                else if (radioMotionSpd.Checked)
                {
                    var en = MotionControlLayout.GetEnableByte(cmbMotionSpdEnable);
                    var nums = BuildSpeedControlNumerics();
                    ok = await Task.Run(() => host.SpeedControl(di, en, nums));
                }
                else if (radioMotionTrq.Checked)
                {
                    var en = MotionControlLayout.GetEnableByte(cmbMotionTrqEnable);
                    var nums = BuildTorqueControlNumerics();
                    ok = await Task.Run(() => host.TorqueControl(di, en, nums));
                }
                else
                {
                    // Reached for other mode, and also whenever no radio button is checked.
                    var en = MotionControlLayout.GetEnableByte(cmbMotionOtherEnable);
                    var mode = BuildOtherModeControlMode();
                    ok = await Task.Run(() => host.OtherModeControl(di, en, mode));
                }

                // Reports the host call's boolean result, not any response from the drive itself.
                MessageBox.Show(this,
                    ok ? Ican.T("ICAN.Motion.Msg.CommandSucceeded") : Ican.T("ICAN.Motion.Msg.CommandFailed"),
                    Ican.T("ICAN.Main.Action.MotionControl"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this,
                    ex.Message,
                    Ican.T("ICAN.Common.Msg.Prompt"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }
    }
}
