/*
 * Runs encoder zeroing on one drive from a small fixed dialog. Clicking Start sets the running
 * flag, which blocks closing, and disables both buttons. A worker thread then reads the drive
 * status, stops if any alarm code is set, and asks the host to zero the encoder with a timeout of
 * EncoderZeroTotalWaitSeconds. The worker returns a success flag and a localized message. Back on
 * the UI thread the code clears the flag, re-enables the buttons and shows the message in the
 * status label and in a message box.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Protocol;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.StatusMonitor;

namespace Bravevia.IMotion.CAN.EncoderZero
{
    /// <summary>
    /// 编码器调零：其他模式（0x0113）使能、模式 0x0007（<see cref="HostComputer.DriverEncoderZero"/>），等待驱动器完成，与单板测试一致。
    /// </summary>
    internal sealed class EncoderZeroingForm : CanOffice2007FormBase
    {
        /// <summary>
        /// Total time the drive is given to finish zeroing, in seconds. It is multiplied by 1000
        /// for the host call, so 60 gives 60000 ms, and it is also shown in the start and timeout
        /// messages.
        /// </summary>
        private const int EncoderZeroTotalWaitSeconds = 60;

        private readonly HostComputer host;
        private readonly int driveIndex;
        /// <summary>
        /// True from the Start click until the background work returns; OnFormClosing reads it to
        /// keep the dialog open in the meantime.
        /// </summary>
        private bool running;

        public EncoderZeroingForm(HostComputer host, int driveIndex)
        {
            // host is required, while driveIndex is stored without any range check.
            this.host = host ?? throw new ArgumentNullException(nameof(host));
            this.driveIndex = driveIndex;
            InitializeComponent();
        }

        protected override void ApplyIcanLocalizedResources()
        {
            Text = Ican.T("ICAN.Main.Action.EncoderZero");
            lblHint.Text = Ican.T("ICAN.EncoderZero.Lbl.Hint");
            btnStart.Text = Ican.T("ICAN.EncoderZero.Btn.Start");
            btnCancel.Text = Ican.T("ICAN.Common.Btn.Cancel");
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // 调零进行中不关闭，避免驱动器状态不明。
            if (running)
            {
                e.Cancel = true;
            }

            base.OnFormClosing(e);
        }

        private async void btnStart_Click(object sender, EventArgs e)
        {
            // The flag, the buttons and the cursor are set before the first await, so a second
            // click or a close attempt during the run is refused.
            running = true;
            btnStart.Enabled = false;
            btnCancel.Enabled = false;
            UseWaitCursor = true;
            lblStatus.Text = Ican.F("ICAN.DriveTest.Log.EncoderZeroStartFmt", EncoderZeroTotalWaitSeconds);
            string message;
            bool ok = false;
            try
            {
                // The status read and the zeroing run on a thread-pool thread so the UI stays
                // responsive through the wait, which can last up to 60 s. The worker only returns
                // an (ok, message) tuple and never touches controls.
                var r = await Task.Run(() =>
                {
                    // Either a failed read or a null status stops the run before zeroing is
                    // requested.
                    if (!host.ReadStatus1(driveIndex, out var st0) || st0 == null)
                    {
                        return (false, Ican.T("ICAN.DriveTest.Err.EncoderZeroPreStatusFail"));
                    }

                    // The alarm code is read from the status as a little-endian 16-bit value; any
                    // nonzero code stops the run and is included in the message.
                    var alarm = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(st0);
                    if (alarm != 0)
                    {
                        return (false, Ican.F("ICAN.DriveTest.Err.EncoderZeroPreAlarmFmt", alarm));
                    }

                    // zeroOk is the success flag; status is a driver execution status code that
                    // selects the failure message.
                    var (zeroOk, status) = host.DriverEncoderZero(driveIndex, EncoderZeroTotalWaitSeconds * 1000);
                    if (zeroOk)
                    {
                        return (true, Ican.T("ICAN.DriveTest.Log.EncoderZeroOk"));
                    }

                    // Status 0xFE is reported with the timeout message; any other failing status
                    // is formatted by DriverExecutionStatus.Format.
                    if (status == 0xFE)
                    {
                        return (false, Ican.F("ICAN.DriveTest.Err.EncoderZeroTimeoutFmt", EncoderZeroTotalWaitSeconds));
                    }

                    return (false, Ican.F("ICAN.DriveTest.Err.EncoderZeroIncompleteFmt", DriverExecutionStatus.Format(status)));
                });
                ok = r.Item1;
                message = r.Item2;
            }
            catch (Exception ex)
            {
                // An exception from the worker leaves ok false and shows the exception's own
                // message.
                message = ex.Message;
            }
            finally
            {
                // The flag is cleared in finally so the dialog can be closed even after an
                // exception.
                running = false;
            }

            // If the form was disposed during the await, controls are no longer touched.
            if (IsDisposed)
            {
                return;
            }

            UseWaitCursor = false;
            btnStart.Enabled = true;
            btnCancel.Enabled = true;
            lblStatus.Text = message;
            // The icon is Information on success and Warning on any failure or exception.
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }

        #region Designer-style layout

        private TableLayoutPanel tableLayoutPanel1;
        private LabelX lblHint;
        private LabelX lblStatus;
        private FlowLayoutPanel flowButtons;
        private ButtonX btnStart;
        private ButtonX btnCancel;

        /// <summary>
        /// Three rows: the hint and status labels split the spare height equally, and the button
        /// row sizes to its content. btnCancel is both CancelButton and DialogResult.Cancel, so
        /// Escape or a click closes the dialog whenever the button is enabled.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            lblHint = new LabelX();
            lblStatus = new LabelX();
            flowButtons = new FlowLayoutPanel();
            btnStart = new ButtonX();
            btnCancel = new ButtonX();
            tableLayoutPanel1.SuspendLayout();
            flowButtons.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(lblHint, 0, 0);
            tableLayoutPanel1.Controls.Add(lblStatus, 0, 1);
            tableLayoutPanel1.Controls.Add(flowButtons, 0, 2);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new Padding(3);
            tableLayoutPanel1.RowCount = 3;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            // 
            // lblHint
            // 
            lblHint.BackgroundStyle.CornerType = eCornerType.Square;
            lblHint.Dock = DockStyle.Fill;
            lblHint.Margin = new Padding(3);
            lblHint.Name = "lblHint";
            lblHint.Text = "请确认电机可自由转动，然后点击「开始」。";
            // 
            // lblStatus
            // 
            lblStatus.BackgroundStyle.CornerType = eCornerType.Square;
            lblStatus.Dock = DockStyle.Fill;
            lblStatus.Margin = new Padding(3);
            lblStatus.Name = "lblStatus";
            lblStatus.Text = string.Empty;
            // 
            // flowButtons
            // 
            flowButtons.Anchor = AnchorStyles.Right;
            flowButtons.AutoSize = true;
            flowButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowButtons.Controls.Add(btnStart);
            flowButtons.Controls.Add(btnCancel);
            flowButtons.Margin = new Padding(3);
            flowButtons.Name = "flowButtons";
            // 
            // btnStart
            // 
            btnStart.AccessibleRole = AccessibleRole.PushButton;
            btnStart.ColorTable = eButtonColor.OrangeWithBackground;
            btnStart.Name = "btnStart";
            btnStart.Size = new Size(75, 30);
            btnStart.Style = eDotNetBarStyle.Office2007;
            btnStart.TabIndex = 0;
            btnStart.Text = "开始";
            btnStart.Click += new EventHandler(btnStart_Click);
            // 
            // btnCancel
            // 
            btnCancel.AccessibleRole = AccessibleRole.PushButton;
            btnCancel.ColorTable = eButtonColor.OrangeWithBackground;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 30);
            btnCancel.Style = eDotNetBarStyle.Office2007;
            btnCancel.TabIndex = 1;
            btnCancel.Text = "取消";
            // 
            // EncoderZeroingForm
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(380, 140);
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "EncoderZeroingForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "编码器调零";
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            flowButtons.ResumeLayout(false);
            flowButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
