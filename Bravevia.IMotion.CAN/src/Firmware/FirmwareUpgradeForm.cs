/*
 * Sends a firmware image to one drive through a HostComputer, optionally soft-rebooting it into
 * boot mode first, and shows progress in a hand-painted bar. A Start click checks the path, marks
 * the UI busy and runs the file read, reboot and upgrade on a worker task. Progress reports and
 * the final outcome come back to the UI thread through Progress<T> and BeginInvoke. ApplyProgress
 * writes the progress fields, the Paint handler reads them, and SetUpgradeUiBusy(false) resets
 * them; every way the task can finish calls it. While busy, Cancel signals the shared
 * CancellationTokenSource and closing the form is refused.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;

namespace Bravevia.IMotion.CAN.Firmware
{
    public partial class FirmwareUpgradeForm : CanOffice2007FormBase
    {
        /// <summary>
        /// Null only when the parameterless constructor is used alone, in which case the
        /// soft-reboot and start handlers return at once.
        /// </summary>
        private readonly HostComputer _host;
        /// <summary>
        /// Zero-based drive number passed to every HostComputer call; shown to the user as one
        /// higher.
        /// </summary>
        private readonly int _driveIndex;

        /// <summary>
        /// Created for each upgrade in btnStart_Click and set back to null by
        /// SetUpgradeUiBusy(false), so Cancel only has an effect while an upgrade is running.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// True between SetUpgradeUiBusy(true) and SetUpgradeUiBusy(false); FormClosing reads it to
        /// refuse closing mid-upgrade.
        /// </summary>
        private volatile bool _upgradeRunning;

        /// <summary>
        /// Last reported byte counts and caption for the bar; written on the UI thread by
        /// ApplyProgress and SetUpgradeUiBusy and read by PanelProgress_Paint.
        /// </summary>
        private long _progressSent;
        private long _progressTotal;
        private string _progressText;

        public FirmwareUpgradeForm()
        {
            InitializeComponent();
            // Starts with the same zero text that SetUpgradeUiBusy(false) restores, so the bar
            // reads 0 of 0 before any report.
            _progressText = Ican.F("ICAN.Firmware.Upgrade.ProgressFmt", 0, 0, 0.0);
            // Buffering stops the panel flickering when it is repainted on each progress report.
            EnableDoubleBuffer(panelProgress);
            panelProgress.Paint += new PaintEventHandler(PanelProgress_Paint);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the designer controls and the paint handler
        /// exist before the host and drive are stored.
        /// </summary>
        public FirmwareUpgradeForm(HostComputer host, int driveIndex)
            : this()
        {
            if (host == null) throw new ArgumentNullException("host");
            _host = host;
            _driveIndex = driveIndex;
        }

        private static void EnableDoubleBuffer(Control c)
        {
            if (c == null) return;
            try
            {
                // DoubleBuffered is a protected property of Control, so it is set through
                // reflection; if the member is missing or its setter throws, the panel is just
                // left unbuffered.
                typeof(Control).InvokeMember(
                    "DoubleBuffered",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.SetProperty,
                    null,
                    c,
                    new object[] { true });
            }
            catch (MissingMethodException) { }
            catch (TargetInvocationException) { }
        }

        private void FirmwareUpgradeForm_Load(object sender, EventArgs e)
        {
            if (_host != null)
            {
                // Example: driveIndex 0 puts drive number 1 in the title.
                Text = Ican.F("ICAN.Firmware.Upgrade.TitleFmt", _driveIndex + 1);
            }
        }

        private void PanelProgress_Paint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            Rectangle inner = panelProgress.ClientRectangle;
            // A zero-sized panel has nothing to draw.
            if (inner.Width <= 0 || inner.Height <= 0) return;

            // The panel is fully owner-drawn, so the whole area is cleared on every paint.
            using (var sb = new SolidBrush(FormBackColor))
            {
                g.FillRectangle(sb, inner);
            }

            int filledW = 0;
            // Nothing is filled until both a positive total and a positive sent count are known,
            // so a zero total is never divided by.
            if (_progressTotal > 0 && _progressSent > 0)
            {
                // Example: 512 of 2048 bytes on a 356-pixel panel gives ratio 0.25 and filledW 89;
                // a sent count above the total is capped at ratio 1 so the fill stops at the right
                // edge.
                double ratio = Math.Min(1.0, (double)_progressSent / _progressTotal);
                filledW = (int)Math.Round(inner.Width * ratio);
                if (filledW > inner.Width) filledW = inner.Width;
                using (var fill = new SolidBrush(SystemColors.Highlight))
                {
                    g.FillRectangle(fill, inner.X, inner.Y, filledW, inner.Height);
                }
            }

            // Border and text come after the fill so they stay visible over it; EndEllipsis trims
            // a caption too long for the bar.
            ControlPaint.DrawBorder3D(g, inner, Border3DStyle.SunkenInner);
            TextRenderer.DrawText(
                g,
                _progressText,
                Font,
                inner,
                SystemColors.ControlText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = Ican.T("ICAN.Firmware.Upgrade.Filter");
                dlg.Title = Ican.T("ICAN.Firmware.Upgrade.SelectFile");
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    txtFirmwarePath.Text = dlg.FileName;
                }
            }
        }

        private void btnSoftReboot_Click(object sender, EventArgs e)
        {
            if (_host == null) return;
            try
            {
                byte ecode;
                // Passes mode 0, whereas the upgrade path passes 1 when the checkbox is ticked.
                bool ok = _host.SoftReboot(_driveIndex, 0, out ecode);
                if (!ok)
                {
                    MessageBox.Show(this, Ican.T("ICAN.Firmware.Upgrade.SoftRebootFail"), Ican.T("ICAN.Firmware.Upgrade.Caption"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                MessageBox.Show(this, Ican.T("ICAN.Firmware.Upgrade.SoftRebootSent"), Ican.T("ICAN.Firmware.Upgrade.Caption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException from the host is shown with its own message instead
                // of propagating.
                MessageBox.Show(this, ex.Message, Ican.T("ICAN.Firmware.Upgrade.Caption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Does nothing when no upgrade is running or cancellation was already requested.
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                _cts.Cancel();
            }
        }

        private void FirmwareUpgradeForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while the worker runs because its completion callbacks
            // BeginInvoke onto this form; the user must cancel and wait for the UI to be released.
            if (_upgradeRunning)
            {
                MessageBox.Show(this, Ican.T("ICAN.Firmware.Upgrade.WaitCancelBeforeClose"), Ican.T("ICAN.Firmware.Upgrade.Caption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                e.Cancel = true;
            }
        }

        private void ApplyProgress(FirmwareUpgradeProgress p)
        {
            // Stops a late report from touching a form that has already closed.
            if (IsDisposed) return;
            // Reports are moved onto the UI thread whichever thread raises them, so the progress
            // fields are only written there.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<FirmwareUpgradeProgress>(ApplyProgress), p);
                return;
            }

            long total = p.TotalBytes;
            long sent = p.BytesSent;
            // Example: 1024 of 4096 bytes gives 25.0; a total of zero or less gives 0.0 instead of
            // dividing by zero.
            double pct = total <= 0 ? 0.0 : 100.0 * sent / total;
            _progressSent = sent;
            _progressTotal = total;
            _progressText = Ican.F("ICAN.Firmware.Upgrade.ProgressFmt", sent, total, pct);
            // Only queues a repaint; PanelProgress_Paint then draws from the fields just set.
            panelProgress.Invalidate();
        }

        private void SetUpgradeUiBusy(bool busy)
        {
            _upgradeRunning = busy;
            btnStart.Enabled = !busy;
            btnBrowse.Enabled = !busy;
            txtFirmwarePath.Enabled = !busy;
            chkSoftRebootBoot.Enabled = !busy;
            btnSoftReboot.Enabled = !busy;
            // Cancel is the only control enabled while busy, and the only one disabled when idle.
            btnCancel.Enabled = busy;
            if (!busy)
            {
                // Dropping the source makes a late Cancel click do nothing; the next Start creates
                // a new one.
                _cts = null;
                _progressSent = 0;
                _progressTotal = 0;
                _progressText = Ican.F("ICAN.Firmware.Upgrade.ProgressFmt", 0, 0, 0.0);
                panelProgress.Invalidate();
            }
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            if (_host == null) return;

            // Whitespace around the typed or chosen path is ignored.
            var path = (txtFirmwarePath.Text ?? string.Empty).Trim();
            if (path.Length == 0 || !System.IO.File.Exists(path))
            {
                MessageBox.Show(this, Ican.T("ICAN.Firmware.Upgrade.SelectValidFile"), Ican.T("ICAN.Firmware.Upgrade.Caption"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The source must exist before the UI goes busy, since enabling Cancel lets the user
            // signal it at once.
            _cts = new CancellationTokenSource();
            SetUpgradeUiBusy(true);

            // Control values and fields are copied into locals on the UI thread so the worker task
            // reads no controls.
            var pathCopy = path;
            var rebootBoot = chkSoftRebootBoot.Checked;
            var host = _host;
            var driveIndex = _driveIndex;
            var token = _cts.Token;
            // Created on the UI thread, so it captures that thread's synchronization context and
            // posts reports back to the form.
            var progress = new Progress<FirmwareUpgradeProgress>(ApplyProgress);

            Task.Run(() =>
            {
                try
                {
                    // Read on the worker thread; a read failure lands in the general catch below.
                    var data = File.ReadAllBytes(pathCopy);
                    if (rebootBoot)
                    {
                        byte ecode;
                        // Mode 1 is requested only when the checkbox is ticked; if that reboot
                        // fails, the upgrade is not attempted and the UI is released.
                        if (!host.SoftReboot(driveIndex, 1, out ecode))
                        {
                            BeginInvoke((Action)(() =>
                            {
                                MessageBox.Show(this, Ican.T("ICAN.Firmware.Upgrade.BootRebootFail"), Ican.T("ICAN.Firmware.Upgrade.Caption"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                SetUpgradeUiBusy(false);
                            }));
                            return;
                        }
                    }

                    string err;
                    // Blocks the worker until the host returns; the token carries Cancel clicks
                    // and progress feeds ApplyProgress.
                    bool ok = host.Upgrade(driveIndex, data, progress, token, out err);
                    // The outcome is shown on the UI thread, and each exit path ends with
                    // SetUpgradeUiBusy(false), which clears the busy flag so the form can close
                    // again.
                    BeginInvoke((Action)(() =>
                    {
                        string txt = ok ? Ican.T("ICAN.Firmware.Upgrade.Success") : Ican.T("ICAN.Firmware.Upgrade.Fail");
                        MessageBox.Show(this, txt, Ican.T("ICAN.Firmware.Upgrade.Caption"), MessageBoxButtons.OK, ok ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
                        SetUpgradeUiBusy(false);
                    }));
                }
                catch (OperationCanceledException)
                {
                    // Cancellation that arrives as an OperationCanceledException is reported as
                    // cancelled rather than failed.
                    BeginInvoke((Action)(() =>
                    {
                        MessageBox.Show(this, Ican.T("ICAN.Firmware.Upgrade.Cancelled"), Ican.T("ICAN.Firmware.Upgrade.Caption"), MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                        SetUpgradeUiBusy(false);
                    }));
                }
                catch (Exception)
                {
                    // Any other exception, a file read error included, gives one generic message
                    // without its details.
                    BeginInvoke((Action)(() =>
                    {
                        MessageBox.Show(this, Ican.T("ICAN.Firmware.Upgrade.Exception"), Ican.T("ICAN.Firmware.Upgrade.Caption"), MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        SetUpgradeUiBusy(false);
                    }));
                }
            });
        }
    }
}
