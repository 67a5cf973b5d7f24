/*
 * Polls one drive's status-request-1 data through a HostComputer and shows the latest result in a
 * read-only rich text box. Starting monitoring clamps the sample interval and runs one read at
 * once, and the timer is armed only after that read succeeds. Each later tick starts one read on
 * the thread pool, and the result is marshalled back to the UI thread. _monitoring and
 * _pollInProgress hold the shared state: ticks are dropped while a read is outstanding, and an
 * exception or failed read stops monitoring. When the form is hosted in the main form,
 * SetHostedActive pauses polling and remembers whether to resume it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Device;
using Bravevia.IMotion.CAN.Localization;
using DevComponents.DotNetBar;

namespace Bravevia.IMotion.CAN.StatusMonitor
{
    /// <summary>
    /// 状态请求1监视：按采样间隔（默认 100ms）经 <see cref="HostComputer"/> 读取状态并实时显示运行模式、告警代码等。
    /// 读取失败或异常时停止监视并显示说明；嵌入主窗体且切到其他页时暂停轮询，切回后自动续监视。
    /// </summary>
    public class StatusRequest1MonitorForm : CanOffice2007FormBase, IMainFormHostedPanel
    {
        /// <summary>
        /// Null when the parameterless constructor is used; every entry point then returns early,
        /// so the form shows nothing.
        /// </summary>
        private readonly HostComputer _host;
        private readonly int _driveIndex;

        private bool _monitoring;
        /// <summary>
        /// Set on the UI thread before the worker starts. It is cleared by the UI callback after
        /// the result is applied, or by the worker itself when no callback was queued.
        /// </summary>
        private bool _pollInProgress;
        /// <summary>
        /// Set by a pause that found monitoring running, and used up by the next activation.
        /// </summary>
        private bool _resumePollingAfterHostedActivate;

        private FlowLayoutPanel panelTop;
        private ButtonX btnMonitor;
        private ButtonX btnStop;
        private LabelX lblSampleMs;
        private NumericUpDown numSampleMs;
        private RichTextBox txtDisplay;
        private Timer pollTimer;
        private IContainer components = null;

        public StatusRequest1MonitorForm()
        {
            InitializeComponent();
        }

        /// <param name="host">外部传入的已打开端口 HOST</param>
        /// <param name="driveIndex">0 基驱动器号</param>
        public StatusRequest1MonitorForm(HostComputer host, int driveIndex)
            : this()
        {
            _host = host ?? throw new ArgumentNullException(nameof(host));
            _driveIndex = driveIndex;
        }

        /// <summary>
        /// 嵌入 <see cref="Bravevia.IMotion.CAN.Common.MainForm"/> 的功能页时由主窗体调用：
        /// <paramref name="active"/>=false 时停止轮询（释放总线），=true 时若暂停前处于监视则自动续监视。
        /// </summary>
        public void SetHostedActive(bool active)
        {
            if (!active)
            {
                // OR keeps an earlier true. For example, pause while monitoring sets it true; a
                // second pause sees _monitoring false but leaves it true.
                _resumePollingAfterHostedActivate |= _monitoring;   // a repeated pause keeps what the first one saw
                StopMonitoring();
            }
            else if (_resumePollingAfterHostedActivate && _host != null)
            {
                // Cleared before restarting, so a later activation with no pause in between does
                // not start monitoring again.
                _resumePollingAfterHostedActivate = false;
                StartMonitoring();
            }
        }

        private void StatusRequest1MonitorForm_Load(object sender, EventArgs e)
        {
            if (_host == null)
                return;

            // The title shows a 1-based drive number, so driveIndex 0 appears as 1.
            Text = Ican.F("ICAN.Status.Monitor.TitleFmt", _driveIndex + 1);
            StartMonitoring();
        }

        private void StatusRequest1MonitorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            StopMonitoring();
        }

        private void btnMonitor_Click(object sender, EventArgs e)
        {
            if (_host == null)
                return;
            StartMonitoring();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            StopMonitoring();
        }

        private void numSampleMs_ValueChanged(object sender, EventArgs e)
        {
            // Only the interval is changed here; a stopped timer is not started by editing the
            // value.
            int ms = (int)numSampleMs.Value;
            if (ms < numSampleMs.Minimum || ms > numSampleMs.Maximum)
                return;
            pollTimer.Interval = ms;
        }

        private void StartMonitoring()
        {
            if (_host == null)
                return;

            // Clamps to the control's range (10 to 10000 ms by default), so a default of 100 stays
            // 100.
            int ms = (int)numSampleMs.Value;
            if (ms < numSampleMs.Minimum)
                ms = (int)numSampleMs.Minimum;
            if (ms > numSampleMs.Maximum)
                ms = (int)numSampleMs.Maximum;
            // The value is written back only if it differs, because writing it raises
            // ValueChanged, which sets the interval again.
            if ((int)numSampleMs.Value != ms)
                numSampleMs.Value = ms;

            // The timer stays stopped until the first read succeeds, because the result callback
            // arms it.
            pollTimer.Stop();
            pollTimer.Interval = ms;
            _monitoring = true;
            btnMonitor.Enabled = false;
            btnStop.Enabled = true;
            SchedulePollOnce(armTimerAfterSuccess: true);
        }

        /// <summary>
        /// A read already in flight is not cancelled; its result is discarded by the _monitoring
        /// check when it reaches the UI thread.
        /// </summary>
        private void StopMonitoring()
        {
            pollTimer.Stop();
            _monitoring = false;
            btnMonitor.Enabled = true;
            btnStop.Enabled = false;
        }

        private void PollTimer_Tick(object sender, EventArgs e)
        {
            // A tick that arrives during an outstanding read is dropped, not queued, so reads
            // never overlap.
            if (!_monitoring || _pollInProgress)
                return;
            SchedulePollOnce(armTimerAfterSuccess: false);
        }

        /// <summary>
        /// 在线程池执行一轮读取；读取期间临时抑制发送错误对话框，读取结束后恢复，结果回到 UI 线程显示。
        /// </summary>
        private void SchedulePollOnce(bool armTimerAfterSuccess)
        {
            if (_host == null || !_monitoring)
                return;
            // Start was called while an earlier read was still running. No second read is queued,
            // but the timer is armed so polling continues.
            if (_pollInProgress)
            {
                if (armTimerAfterSuccess)
                    pollTimer.Start();
                return;
            }
            _pollInProgress = true;
            HostComputer host = _host;
            int driveIndex = _driveIndex;
            _ = Task.Run(() =>
            {
                // The timestamp marks when the read began, not when it was displayed.
                string stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                byte[] data = null;
                bool ok = false;
                Exception caught = null;
                ICANFDAnalyzer az = host.Analyzer;
                bool suppressSet = false;
                bool completed = false;
                try
                {
                    // Suppression is turned on only if it was off, and suppressSet records that.
                    // The finally then undoes only this change and leaves a flag that was already
                    // set by others.
                    if (az != null && !az.SuppressTransmitErrorDialog)
                    {
                        az.SuppressTransmitErrorDialog = true;
                        suppressSet = true;
                    }

                    try
                    {
                        ok = host.ReadStatus1(driveIndex, out data);
                    }
                    catch (Exception ex)
                    {
                        caught = ex;
                    }
                    finally
                    {
                        if (suppressSet && az != null)
                            az.SuppressTransmitErrorDialog = false;
                    }

                    // If the form has closed, the result is dropped. A close that races past this
                    // check makes BeginInvoke throw InvalidOperationException, which is caught
                    // below.
                    if (IsDisposed)
                        return;

                    BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            ApplyPollResultOnUi(stamp, ok, data, caught, armTimerAfterSuccess);
                        }
                        finally
                        {
                            // The flag is cleared even if applying the result throws, so later
                            // ticks are not blocked for good.
                            _pollInProgress = false;
                        }
                    }));

                    // From here the queued callback owns clearing _pollInProgress; any earlier
                    // exit leaves completed false, and the outer finally clears it instead.
                    completed = true;
                }
                catch (InvalidOperationException)
                {
                    // 窗体已关闭
                }
                finally
                {
                    if (!completed)
                        _pollInProgress = false;
                }
            });
        }

        private void ApplyPollResultOnUi(string stamp, bool ok, byte[] data, Exception caught, bool armTimerAfterSuccess)
        {
            // A result that arrives after monitoring stopped is ignored and does not re-arm the
            // timer.
            if (!_monitoring)
                return;

            if (caught != null)
            {
                SetDisplayPlain(Ican.F("ICAN.Status.Monitor.ExceptionStoppedFmt", stamp, caught.Message, Environment.NewLine));
                StopMonitoring();
                return;
            }

            if (!ok)
            {
                SetDisplayPlain(Ican.F("ICAN.Status.Monitor.ReadFailStoppedFmt", stamp));
                StopMonitoring();
                return;
            }

            AppendStatusWithAlarmWarnColors(stamp, data);
            // Only the first read of a start arms the timer; after that the timer keeps ticking on
            // its own until StopMonitoring.
            if (armTimerAfterSuccess && _monitoring)
                pollTimer.Start();
        }

        private void SetDisplayPlain(string text)
        {
            // Each poll replaces the whole display rather than adding a history.
            txtDisplay.Clear();
            txtDisplay.SelectionColor = SystemColors.WindowText;
            txtDisplay.AppendText(text ?? string.Empty);
        }

        /// <summary>
        /// 刷新显示：时间戳与正文为深色；告警代码为 0 时深色，非 0 时红色。
        /// </summary>
        private void AppendStatusWithAlarmWarnColors(string stamp, byte[] data)
        {
            RichTextBox rtb = txtDisplay;
            Color deep = SystemColors.WindowText;

            rtb.Clear();
            rtb.SelectionLength = 0;
            rtb.SelectionColor = deep;
            rtb.AppendText(stamp + Environment.NewLine + Environment.NewLine);

            if (data == null || data.Length == 0)
            {
                rtb.AppendText(Ican.T("ICAN.Status.NoData"));
                return;
            }

            // Payloads of 1 to 14 bytes get the generic format plus the position line; 15 or more
            // bytes get the detailed run-mode and alarm layout.
            if (data.Length < 15)
            {
                rtb.AppendText(StatusRequest1Presentation.Format(data));
                rtb.AppendText(Environment.NewLine);
                rtb.AppendText(StatusRequest1Presentation.FormatDriverPositionCommandLineAlways(data));
                return;
            }

            byte mode = data[0];
            ushort alarm = StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(data);

            rtb.SelectionColor = deep;
            rtb.AppendText(Ican.F("ICAN.Status.RunModeFmt", StatusRequest1Presentation.FormatRunMode(mode)) + Environment.NewLine);

            rtb.AppendText(Ican.T("ICAN.Status.AlarmLabel"));
            // SelectionColor at the end of the text colors what is appended next, so only the
            // alarm value turns red. An alarm of 0 stays dark, and any nonzero code is red.
            rtb.SelectionColor = alarm != 0 ? Color.Red : deep;
            rtb.AppendText(Ican.F("ICAN.Status.AlarmValueFmt", alarm));
            rtb.AppendText(Environment.NewLine);

            // Reset to dark so the red color does not carry into the feedback lines.
            rtb.SelectionColor = deep;
            rtb.AppendText(StatusRequest1Presentation.FormatFeedbackTail(data));
            rtb.AppendText(Environment.NewLine + StatusRequest1Presentation.FormatCanBusErrorCounters(data));
            rtb.AppendText(Environment.NewLine);
            rtb.AppendText(StatusRequest1Presentation.FormatDriverPositionCommandLineAlways(data));
        }

        /// <summary>
        /// Disposing components also disposes pollTimer, which was created inside that container.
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
        /// The designer range is 10 to 10000 ms with a default of 100, matching the timer's initial
        /// Interval. btnStop starts disabled, and the timer is not started here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.panelTop = new FlowLayoutPanel();
            this.btnMonitor = new ButtonX();
            this.btnStop = new ButtonX();
            this.lblSampleMs = new LabelX();
            this.numSampleMs = new NumericUpDown();
            this.txtDisplay = new RichTextBox();
            this.pollTimer = new Timer(this.components);
            this.panelTop.SuspendLayout();
            ((ISupportInitialize)(this.numSampleMs)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.AutoSize = true;
            this.panelTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panelTop.Controls.Add(this.btnMonitor);
            this.panelTop.Controls.Add(this.btnStop);
            this.panelTop.Controls.Add(this.lblSampleMs);
            this.panelTop.Controls.Add(this.numSampleMs);
            this.panelTop.Dock = DockStyle.Top;
            this.panelTop.Location = new Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Padding = new Padding(3);
            this.panelTop.Size = new Size(584, 42);
            this.panelTop.TabIndex = 0;
            this.panelTop.WrapContents = false;
            // 
            // btnMonitor
            // 
            this.btnMonitor.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnMonitor.AutoSize = true;
            this.btnMonitor.Location = new Point(6, 6);
            this.btnMonitor.Name = "btnMonitor";
            this.btnMonitor.Size = new Size(75, 30);
            this.btnMonitor.TabIndex = 0;
            this.btnMonitor.AccessibleRole = AccessibleRole.PushButton;
            this.btnMonitor.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnMonitor.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnMonitor.Text = "监视";
            this.btnMonitor.Click += new EventHandler(this.btnMonitor_Click);
            // 
            // btnStop
            // 
            this.btnStop.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnStop.AutoSize = true;
            this.btnStop.Enabled = false;
            this.btnStop.Location = new Point(87, 6);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(75, 30);
            this.btnStop.TabIndex = 1;
            this.btnStop.AccessibleRole = AccessibleRole.PushButton;
            this.btnStop.ColorTable = eButtonColor.OrangeWithBackground;
            this.btnStop.Style = eDotNetBarStyle.StyleManagerControlled;
            this.btnStop.Text = "停止";
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            // 
            // lblSampleMs
            // 
            this.lblSampleMs.Anchor = AnchorStyles.Left;
            this.lblSampleMs.AutoSize = true;
            this.lblSampleMs.Location = new Point(168, 15);
            this.lblSampleMs.Margin = new Padding(3);
            this.lblSampleMs.Name = "lblSampleMs";
            this.lblSampleMs.Size = new Size(89, 12);
            this.lblSampleMs.TabIndex = 2;
            this.lblSampleMs.Text = "采样间隔(ms)：";
            // 
            // numSampleMs
            // 
            this.numSampleMs.Anchor = AnchorStyles.Left;
            this.numSampleMs.Location = new Point(263, 10);
            this.numSampleMs.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.numSampleMs.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            this.numSampleMs.Name = "numSampleMs";
            this.numSampleMs.Size = new Size(60, 21);
            this.numSampleMs.TabIndex = 3;
            this.numSampleMs.Value = new decimal(new int[] { 100, 0, 0, 0 });
            this.numSampleMs.ValueChanged += new EventHandler(this.numSampleMs_ValueChanged);
            // 
            // txtDisplay
            // 
            this.txtDisplay.BackColor = SystemColors.Window;
            this.txtDisplay.BorderStyle = BorderStyle.Fixed3D;
            this.txtDisplay.DetectUrls = false;
            this.txtDisplay.Dock = DockStyle.Fill;
            this.txtDisplay.Font = new Font("Consolas", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.txtDisplay.Location = new Point(0, 42);
            this.txtDisplay.Name = "txtDisplay";
            this.txtDisplay.ReadOnly = true;
            this.txtDisplay.ScrollBars = RichTextBoxScrollBars.Vertical;
            this.txtDisplay.Size = new Size(584, 319);
            this.txtDisplay.TabIndex = 1;
            this.txtDisplay.WordWrap = false;
            // 
            // pollTimer
            // 
            this.pollTimer.Interval = 100;
            this.pollTimer.Tick += new EventHandler(this.PollTimer_Tick);
            // 
            // StatusRequest1MonitorForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(584, 361);
            this.Controls.Add(this.txtDisplay);
            this.Controls.Add(this.panelTop);
            this.MinimumSize = new Size(400, 240);
            this.Name = "StatusRequest1MonitorForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "状态请求1";
            this.FormClosing += new FormClosingEventHandler(this.StatusRequest1MonitorForm_FormClosing);
            this.Load += new EventHandler(this.StatusRequest1MonitorForm_Load);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            ((ISupportInitialize)(this.numSampleMs)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
