/*
 * Hosts the waveform page, reading up to four capture channels and an optional two-part trigger
 * from the left panel. A background task sends the trigger and then the start command, and the
 * click handler keeps polling for sample chunks, splitting each into per-channel lists that are
 * appended to one chart series per checked channel. Capture ends on Stop, a point or capacity
 * limit, an error or disposal, and a stop command is sent every time. Panel settings are saved
 * before each start and on dispose, then restored in the constructor; charts can also be saved to
 * or merged from CSV.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Charts;
using DevComponents.DotNetBar.Controls;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Protocol;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.Lib;
using CaptureValueFormat = Bravevia.IMotion.CAN.Wave.Waveform02A7PayloadPresentation.CaptureValueFormat;

namespace Bravevia.IMotion.CAN.Wave
{
    /// <summary>
    /// 波形页：设置触发条件（0x01A8），启动/停止采集（0x01A6），轮询（0x01A7）取回采样行并画到图表；
    /// 可把图表存为 CSV 或从 CSV 载入，显示设置见 <see cref="WaveSettingForm"/>。
    /// </summary>
    internal sealed class WaveForm : CanOffice2007FormBase
    {
        /// <summary>
        /// Sizes the chkCap, txtCapAddr and cmbCapFmt arrays and bounds every loop over them.
        /// </summary>
        private const int ChannelCount = 4;
        /// <summary>
        /// Control bytes for the 0x01A6 payload. Start is sent together with the cycle and the
        /// channel list; Stop is sent alone in the finally block of btnStart_Click.
        /// </summary>
        private const byte WaveControlStart = 1;
        private const byte WaveControlStop = 0;

        /// <summary>采集周期单位（ms）：周期参数 40 对应 2 ms 一个采样（见板测）。</summary>
        private const double SamplePeriodUnitMs = 0.05;

        /// <summary>通道值格式：显示名、字节宽度、解析方式。</summary>
        private static readonly (string Name, byte Width, CaptureValueFormat Format)[] CaptureFormats =
        {
            ("INT16", 2, CaptureValueFormat.SignedInteger),
            ("UINT16", 2, CaptureValueFormat.UnsignedInteger),
            ("INT32", 4, CaptureValueFormat.SignedInteger),
            ("UINT32", 4, CaptureValueFormat.UnsignedInteger),
            ("FLOAT32", 4, CaptureValueFormat.Float32),
            ("INT8", 1, CaptureValueFormat.SignedInteger),
            ("UINT8", 1, CaptureValueFormat.UnsignedInteger),
        };

        /// <summary>
        /// Entries line up with the items of cmbTrigWidth. ApplyTriggerToUi maps a stored bit count
        /// back with IndexOf, and a count not in this list yields -1, which SelectIndex ignores.
        /// </summary>
        private static readonly byte[] TriggerDataBits = { 8, 16, 32 };

        private readonly HostComputer host;
        private readonly int driveIndex;
        /// <summary>
        /// The page's single settings object. It is handed to WaveSettingForm and read again for
        /// capacities, colours and the stop-at-capacity rule.
        /// </summary>
        private readonly WaveDisplaySetting setting = new WaveDisplaySetting();
        private _ChartXy chartXy;
        /// <summary>
        /// A new source is made for each capture. Stop and Dispose cancel it, and the polling loop
        /// checks its token once per pass.
        /// </summary>
        private CancellationTokenSource captureCts;
        /// <summary>
        /// True from before the first await of a capture until its stop command has been sent. It
        /// blocks a second start and drives UpdateButtons.
        /// </summary>
        private bool capturing;
        /// <summary>
        /// Holds the trigger of the latest capture, or of the first loaded CSV file, or null. It is
        /// written into the CSV on save.
        /// </summary>
        private WaveTrigger lastTrigger;

        /// <summary>
        /// The chart container must exist before ApplySettingToChart runs. Saved panel state is
        /// applied only after InitializeComponent has created the controls it writes to.
        /// </summary>
        public WaveForm(HostComputer host, int driveIndex)
        {
            this.host = host ?? throw new ArgumentNullException(nameof(host));
            this.driveIndex = driveIndex;
            InitializeComponent();
            chartXy = new _ChartXy { Name = "ChartXyWave" };
            chartWave.ChartPanel.ChartContainers.Add(chartXy);
            chartWave.ChartPanel.Legend.Visible = true;
            ApplySettingToChart();
            if (WaveFormUiPersistence.TryLoad(out var ui) && ui != null)
            {
                ApplyUiState(ui);
            }

            UpdateButtons();
        }

        /// <summary>
        /// Combo items are rebuilt through SetItemsKeepIndex so that a language change keeps the
        /// user's selections.
        /// </summary>
        protected override void ApplyIcanLocalizedResources()
        {
            Text = Ican.T("ICAN.Main.Action.Waveform");
            btnStart.Text = Ican.T("ICAN.Wave.Btn.Start");
            btnStop.Text = Ican.T("ICAN.Wave.Btn.Stop");
            btnLoadCsv.Text = Ican.T("ICAN.Wave.Btn.LoadCsv");
            btnSaveCsv.Text = Ican.T("ICAN.Wave.Btn.SaveCsv");
            btnSetting.Text = Ican.T("ICAN.Wave.Btn.Settings");
            lblSamplePeriod.Text = Ican.T("ICAN.Wave.Lbl.SamplePeriod");
            chkLimitAcquirePoints.Text = Ican.T("ICAN.Wave.Chk.LimitAcquirePoints");
            groupCapture.Text = Ican.T("ICAN.Wave.Grp.Capture");
            groupTrigger.Text = Ican.T("ICAN.Wave.Grp.Trigger");
            chkEnableTrigger.Text = Ican.T("ICAN.Wave.Chk.EnableTrigger");
            for (int i = 0; i < ChannelCount; i++)
            {
                chkCap[i].Text = Ican.F("ICAN.Wave.Lbl.ChannelFmt", i + 1);
            }

            lblTrigPosition.Text = Ican.T("ICAN.Wave.Lbl.TriggerPosition");
            lblTrigSingle.Text = Ican.T("ICAN.Wave.Lbl.TriggerSingle");
            lblTrigMode.Text = Ican.T("ICAN.Wave.Lbl.TriggerMode");
            lblTrigA.Text = Ican.T("ICAN.Wave.Lbl.TriggerA");
            lblTrigB.Text = Ican.T("ICAN.Wave.Lbl.TriggerB");
            lblTrigObject.Text = Ican.T("ICAN.Wave.Lbl.TriggerObject");
            lblTrigWidth.Text = Ican.T("ICAN.Wave.Lbl.TriggerWidth");
            lblTrigLevel.Text = Ican.T("ICAN.Wave.Lbl.TriggerLevel");
            lblTrigSlope.Text = Ican.T("ICAN.Wave.Lbl.TriggerSlope");
            lblTrigFilter.Text = Ican.T("ICAN.Wave.Lbl.TriggerFilter");
            SetItemsKeepIndex(cmbTrigMode, new[]
            {
                Ican.T("ICAN.Wave.TriggerMode.None"),
                Ican.T("ICAN.Wave.TriggerMode.A"),
                Ican.T("ICAN.Wave.TriggerMode.B"),
                Ican.T("ICAN.Wave.TriggerMode.AAndB"),
                Ican.T("ICAN.Wave.TriggerMode.AOrB"),
            });
            var slopes = new[]
            {
                Ican.T("ICAN.Wave.TriggerSlope.Rising"),
                Ican.T("ICAN.Wave.TriggerSlope.Falling"),
                Ican.T("ICAN.Wave.TriggerSlope.Unanimous"),
                Ican.T("ICAN.Wave.TriggerSlope.Inconsistent"),
                Ican.T("ICAN.Wave.TriggerSlope.LevelAbove"),
                Ican.T("ICAN.Wave.TriggerSlope.LevelBelow"),
            };
            SetItemsKeepIndex(cmbTrigSlope[0], slopes);
            SetItemsKeepIndex(cmbTrigSlope[1], slopes);
            var axisX = Ican.T("ICAN.Wave.AxisX");
            chartXy.HorizontalAxisName = axisX;
            chartXy.AxisX.Title.Text = axisX;
            chartXy.AxisY.Title.Text = Ican.T("ICAN.Wave.AxisY");
        }

        /// <summary>
        /// A missing selection (-1) becomes 0, and an index beyond the new list is cut to its last
        /// item. For example, index 5 with three new items becomes 2.
        /// </summary>
        private static void SetItemsKeepIndex(ComboBoxEx combo, string[] items)
        {
            int index = Math.Max(0, combo.SelectedIndex);
            combo.Items.Clear();
            combo.Items.AddRange(items);
            combo.SelectedIndex = Math.Min(index, items.Length - 1);
        }

        /// <summary>A workspace tab disposes its page without closing it, so the settings are kept here.</summary>
        protected override void Dispose(bool disposing)
        {
            // Cancelling lets a running capture leave its loop and send its stop command. The
            // state is saved here, while the controls still hold their values and before base
            // disposal.
            if (disposing && !IsDisposed)
            {
                captureCts?.Cancel();
                WaveFormUiPersistence.Save(BuildUiState());
            }

            base.Dispose(disposing);
        }

        #region 采集

        /// <summary>
        /// The command exchange and each poll run on the thread pool. Chart and label updates
        /// resume on the UI thread after each await.
        /// </summary>
        private async void btnStart_Click(object sender, EventArgs e)
        {
            if (capturing)
            {
                return;
            }

            var addresses = new List<uint>();
            var widths = new List<byte>();
            var formats = new List<CaptureValueFormat>();
            var names = new List<string>();
            // Only checked channels are collected, in channel order, so a payload column is linked
            // to its series by list position, not by channel number. For example, with CH2 and CH4
            // checked, index 1 is CH4.
            for (int i = 0; i < ChannelCount; i++)
            {
                if (!chkCap[i].Checked)
                {
                    continue;
                }

                // One bad address cancels the whole start before anything is sent, and the message
                // names the channel.
                if (!TryParseAddress(txtCapAddr[i].Text, out var addr))
                {
                    ShowMessage(Ican.F("ICAN.Wave.Msg.BadAddressFmt", chkCap[i].Text));
                    return;
                }

                // cmbCapFmt items come from CaptureFormats in the same order, so the selected
                // index picks its entry directly. For example, 4 means FLOAT32 read as 4 bytes,
                // and no selection (-1) falls back to INT16.
                var fmt = CaptureFormats[Math.Max(0, cmbCapFmt[i].SelectedIndex)];
                addresses.Add(addr);
                widths.Add(fmt.Width);
                formats.Add(fmt.Format);
                // Series name example: channel 2 at address 0x1234 gives "CH2 0x00001234".
                names.Add(string.Format(CultureInfo.InvariantCulture, "CH{0} 0x{1:X8}", i + 1, addr));
            }

            if (addresses.Count == 0)
            {
                ShowMessage(Ican.T("ICAN.Wave.Msg.NoChannel"));
                return;
            }

            WaveTrigger trigger = null;
            // A disabled trigger leaves trigger null, which is sent as null trigger bytes. An
            // enabled trigger with a bad address aborts the start after TryFillTriggerItem has
            // shown its message.
            if (chkEnableTrigger.Checked && !TryBuildTrigger(out trigger))
            {
                return;
            }

            WaveFormUiPersistence.Save(BuildUiState());
            // numSamplePeriod is limited to 1..255, so the cast to byte cannot wrap.
            byte cycle = (byte)numSamplePeriod.Value;
            // Sample spacing is the cycle times 0.05 ms. The default cycle 20 gives 1 ms per
            // sample and the maximum 255 gives 12.75 ms; this value becomes each series' X
            // interval.
            double intervalMs = cycle * SamplePeriodUnitMs;
            var addrArray = addresses.ToArray();
            var widthArray = widths.ToArray();
            var formatArray = formats.ToArray();
            var seriesList = new List<WaveFormChartSeries>();
            // Earlier series are dropped. Each new series gets the sample interval and the current
            // screen and data capacities, in the same order as the address array.
            chartXy.ClearSeries();
            for (int i = 0; i < addrArray.Length; i++)
            {
                var item = new CsvWaveMonitorItem(names[i], addrArray[i], 1M, 1M, names[i]);
                var series = chartXy.AddChartSeries(item);
                series.SetProperty(true, intervalMs, null, null, null, setting.MaxShowSum, setting.MaxPickSum, null, true);
                seriesList.Add(series);
            }

            ApplySettingToChart();
            // Zooming is off while points stream in and is turned back on after the capture.
            chartWave.IsCollecting = true;
            chartWave.EnableEnlarge = false;
            // These are set before the first await, so a second click returns at once and Stop
            // already has a token to cancel.
            lastTrigger = trigger;
            capturing = true;
            captureCts = new CancellationTokenSource();
            var ct = captureCts.Token;
            UpdateButtons();
            string error = null;
            long total = 0;
            try
            {
                var triggerBytes = trigger == null ? null : BuildTriggerBytes(trigger);
                // The trigger is sent first, and the start command only if the trigger was
                // accepted. The lambda returns a localized error text or null.
                error = await Task.Run(() =>
                {
                    if (!host.WaveformSetTrigger(driveIndex, triggerBytes))
                    {
                        return Ican.T("ICAN.DriveTest.Err.WaveTriggerFail");
                    }

                    var start = NodeProtocolPayload.BuildWaveform01A6Payload(WaveControlStart, cycle, addrArray, widthArray);
                    return host.WaveformControl01A6(driveIndex, start) ? null : Ican.T("ICAN.DriveTest.Err.WaveStartFail");
                });
                // The loop ends on a start error, on cancellation, or when the form was disposed
                // while waiting. The limit checks below leave it with break.
                while (error == null && !ct.IsCancellationRequested && !IsDisposed)
                {
                    // A failed poll yields null, which counts as a pass with no rows.
                    var chunk = await Task.Run(() => host.WaveformTransferPoll(driveIndex, out var c) ? c : null);
                    if (IsDisposed)
                    {
                        break;
                    }

                    // Fresh lists are made each pass. The parser fills perChannel[i] for the
                    // channel whose width and format sit at index i, and rows is the number of
                    // sample rows decoded.
                    var perChannel = addrArray.Select(_ => new List<double>()).ToArray();
                    if (chunk != null && chunk.Length > 0
                        && Waveform02A7PayloadPresentation.TryParseMultiWavePayload(chunk, widthArray, formatArray, perChannel, out int rows)
                        && rows > 0)
                    {
                        for (int i = 0; i < seriesList.Count; i++)
                        {
                            seriesList[i].AddRawDatas(perChannel[i]);
                        }

                        // total counts rows, i.e. samples per channel, not single values. For
                        // example, three channels and 100 rows add 100.
                        total += rows;
                        lblStatus.Text = Ican.F("ICAN.Wave.Status.PointsFmt", total);
                        chartWave.Refresh();
                        // With the limit enabled, capture stops once the row count reaches it
                        // (500000 by default).
                        if (chkLimitAcquirePoints.Checked && total >= numLimitAcquirePoints.Value)
                        {
                            break;
                        }

                        // When continuing past capacity is switched off, capture also stops at
                        // MaxPickSum rows (100000 by default).
                        if (!setting.ContinueWhenOverCapacitySum && total >= setting.MaxPickSum)
                        {
                            break;
                        }
                    }

                    // The short pause also runs after empty polls, so a quiet device does not keep
                    // the loop spinning.
                    await Task.Delay(5);
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes the message shown after the chart has been finalized.
                error = ex.Message;
            }
            finally
            {
                try
                {
                    // The stop command is sent whatever ended the loop: cancellation, a limit, an
                    // error or disposal.
                    await Task.Run(() => host.WaveformControl01A6(driveIndex, NodeProtocolPayload.BuildWaveformControlPayload(WaveControlStop)));
                }
                catch (Exception)
                {
                    // 分析仪已断开时停止命令发不出去，采集已在本端结束。
                }

                capturing = false;
            }

            // After disposal the controls must not be touched, so the final UI update is skipped.
            if (IsDisposed)
            {
                return;
            }

            foreach (var s in seriesList)
            {
                // Series leave collecting mode before the chart is redrawn. Zooming then comes
                // back and the buttons return to the idle state.
                s.SetProperty(isCollecting: false);
            }

            chartWave.IsCollecting = false;
            chartWave.EnableEnlarge = true;
            chartWave.Refresh();
            UpdateButtons();
            if (error != null)
            {
                ShowMessage(error);
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            // Only requests cancellation. The capture loop notices at its next check, and its
            // finally block sends the stop command.
            captureCts?.Cancel();
        }

        /// <summary>
        /// Accepts hex with or without a 0x prefix in any letter case, e.g. "0x1A" and "1a" both
        /// give 26. A lone "0x", more than eight hex digits or any non-hex character fails.
        /// </summary>
        private static bool TryParseAddress(string text, out uint address)
        {
            text = (text ?? string.Empty).Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }

            return uint.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out address) && text.Length > 0;
        }

        #endregion

        #region 触发

        /// <summary>
        /// Combo indexes become the protocol bytes directly. The mode order None, A, B, A and B, A
        /// or B means A is needed for 1, 3 and 4, and B for 2, 3 and 4. B is filled only when A
        /// succeeded.
        /// </summary>
        private bool TryBuildTrigger(out WaveTrigger trigger)
        {
            trigger = new WaveTrigger
            {
                Position = (byte)Math.Max(0, cmbTrigPosition.SelectedIndex),
                Single = (byte)Math.Max(0, cmbTrigSingle.SelectedIndex),
                Condition = (byte)Math.Max(0, cmbTrigMode.SelectedIndex),
            };
            bool useA = trigger.Condition == 1 || trigger.Condition == 3 || trigger.Condition == 4;
            bool useB = trigger.Condition == 2 || trigger.Condition == 3 || trigger.Condition == 4;
            return TryFillTriggerItem(trigger.TriggerA, 0, useA, lblTrigA.Text)
                && TryFillTriggerItem(trigger.TriggerB, 1, useB, lblTrigB.Text);
        }

        private bool TryFillTriggerItem(WaveTriggerItem item, int i, bool used, string caption)
        {
            uint addr = 0;
            // The address is parsed only for a used item. An unused item gets address 0, while its
            // width, level, slope and filter are still copied from the panel.
            if (used && !TryParseAddress(txtTrigObject[i].Text, out addr))
            {
                ShowMessage(Ican.F("ICAN.Wave.Msg.BadAddressFmt", caption));
                return false;
            }

            item.Address = addr;
            // A missing width selection falls back to 8 bits.
            item.DataBits = TriggerDataBits[Math.Max(0, cmbTrigWidth[i].SelectedIndex)];
            item.Level = (int)numTrigLevel[i].Value;
            item.Slope = (byte)Math.Max(0, cmbTrigSlope[i].SelectedIndex);
            item.Filter = (byte)Math.Max(0, cmbTrigFilter[i].SelectedIndex);
            return true;
        }

        /// <summary>
        /// 0x01A8 正文：位置、单次、条件各 1 B，其后触发 A、B 各为地址（4 B 小端）、数据位数、滤波次数、
        /// 电平（4 B 小端）、边沿方式，顺序同 <see cref="WaveTrigger"/> 与波形 CSV 的 Trigger 段。
        /// </summary>
        private static byte[] BuildTriggerBytes(WaveTrigger t)
        {
            // Each item adds 4 + 1 + 1 + 4 + 1 = 11 bytes, so the body is 3 + 22 = 25 bytes.
            // Filter comes before level here even though the panel lists level first, so the byte
            // order follows this method, not the layout. BitConverter writes in host byte order.
            var bytes = new List<byte> { t.Position, t.Single, t.Condition };
            foreach (var item in new[] { t.TriggerA, t.TriggerB })
            {
                bytes.AddRange(BitConverter.GetBytes(item.Address));
                bytes.Add(item.DataBits);
                bytes.Add(item.Filter);
                bytes.AddRange(BitConverter.GetBytes(item.Level));
                bytes.Add(item.Slope);
            }

            return bytes.ToArray();
        }

        private void ApplyTriggerToUi(WaveTrigger t)
        {
            // The trigger is enabled whenever the condition is not None.
            chkEnableTrigger.Checked = t.Condition != 0;
            SelectIndex(cmbTrigPosition, t.Position);
            SelectIndex(cmbTrigSingle, t.Single);
            SelectIndex(cmbTrigMode, t.Condition);
            var triggerItems = new[] { t.TriggerA, t.TriggerB };
            for (int i = 0; i < 2; i++)
            {
                var item = triggerItems[i];
                // Addresses are written as 0x plus eight hex digits, a form that TryParseAddress
                // reads back unchanged.
                txtTrigObject[i].Text = string.Format(CultureInfo.InvariantCulture, "0x{0:X8}", item.Address);
                SelectIndex(cmbTrigWidth[i], Array.IndexOf(TriggerDataBits, item.DataBits));
                // The level control spans the whole int range, so any stored level fits.
                numTrigLevel[i].Value = item.Level;
                SelectIndex(cmbTrigSlope[i], item.Slope);
                SelectIndex(cmbTrigFilter[i], item.Filter);
            }
        }

        /// <summary>
        /// Out-of-range indexes, including -1, leave the current selection in place instead of
        /// throwing.
        /// </summary>
        private static void SelectIndex(ComboBoxEx combo, int index)
        {
            if (index >= 0 && index < combo.Items.Count)
            {
                combo.SelectedIndex = index;
            }
        }

        #endregion

        #region CSV

        /// <summary>
        /// Several files can be picked; they are loaded, checked together for merging and drawn on
        /// one chart. The trigger and the status text come from the first file only.
        /// </summary>
        private void btnLoadCsv_Click(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = Ican.T("ICAN.DriveTest.Msg.CsvFilter");
                dlg.Multiselect = true;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                var contexts = WaveCsvExchange.LoadContexts(dlg.FileNames);
                if (contexts.Count == 0)
                {
                    ShowMessage(Ican.T("ICAN.DriveTest.Msg.WaveFileNoData"));
                    return;
                }

                var mergeError = WaveCsvExchange.ValidateContextsForMerge(contexts);
                if (mergeError != null)
                {
                    ShowMessage(mergeError);
                    return;
                }

                WaveCsvExchange.ApplyContextsToChart(chartXy, contexts, setting.MaxPickSum);
                // If the first file has no trigger section, lastTrigger is cleared, so a later
                // save writes no trigger, while the panel keeps its current trigger values.
                lastTrigger = contexts[0].HadTriggerSection ? contexts[0].Trigger : null;
                if (lastTrigger != null)
                {
                    ApplyTriggerToUi(lastTrigger);
                }

                ApplySettingToChart();
                lblStatus.Text = Path.GetFileName(dlg.FileNames[0]);
            }
        }

        private void btnSaveCsv_Click(object sender, EventArgs e)
        {
            // The CSV is built before the dialog opens, so the user is not asked for a file name
            // when the chart holds no data.
            var csv = WaveCsvExchange.BuildCsv(chartXy, lastTrigger);
            if (string.IsNullOrEmpty(csv))
            {
                ShowMessage(Ican.T("ICAN.Wave.Msg.NothingToSave"));
                return;
            }

            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = Ican.T("ICAN.DriveTest.Msg.CsvFilter");
                dlg.FileName = "Wave_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".csv";
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    // 与 WaveCsvExchange 读取时的编码一致。
                    File.WriteAllText(dlg.FileName, csv, Encoding.GetEncoding("GB2312"));
                    // The reported count is the largest raw data count of any series, or 0 when
                    // there are no series.
                    var points = chartXy._ChartSeries.Select(s => s.RawDatas.Count).DefaultIfEmpty(0).Max();
                    lblStatus.Text = Ican.F("ICAN.DriveTest.Log.WaveSavedFmt", points, dlg.FileName);
                }
                catch (Exception ex)
                {
                    ShowMessage(Ican.T("ICAN.DriveTest.Log.WaveSaveFail") + Environment.NewLine + ex.Message);
                }
            }
        }

        #endregion

        #region 显示设置

        private void btnSetting_Click(object sender, EventArgs e)
        {
            // The dialog receives the page's setting object. Only after OK are its capacities
            // pushed to the existing series and its colours and modes applied.
            using (var dlg = new WaveSettingForm(setting))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
            }

            foreach (var s in chartXy._ChartSeries)
            {
                s.SetProperty(screenCapacity: setting.MaxShowSum, dataCapacity: setting.MaxPickSum);
            }

            ApplySettingToChart();
        }

        /// <summary>
        /// Reapplies colours and modes to the chart and its series. The palette is cycled, so with
        /// three colours series 3 takes palette[0]; an empty palette leaves line colours unchanged.
        /// </summary>
        private void ApplySettingToChart()
        {
            chartXy.SetBackgroundColor(setting.BackColor);
            chartXy.VerticalMode = setting.VerticalMode;
            chartXy.ShowGridLine = setting.ShowGridLine;
            var palette = setting.CustomPalette ?? new Color[0];
            var seriesList = chartXy._ChartSeries;
            for (int i = 0; i < seriesList.Count && palette.Length > 0; i++)
            {
                seriesList[i].ChartSeriesVisualStyle.LineStyle.LineColor = palette[i % palette.Length];
            }

            chartXy.RefreshAxesX();
            chartXy.RefreshAxesY();
            chartWave.Refresh();
        }

        /// <summary>图表显示设置（本页内有效）。</summary>
        private sealed class WaveDisplaySetting : IWaveSetting
        {
            /// <summary>
            /// Defaults are 2000 points on screen, 100000 kept, capture continuing past capacity,
            /// white background, joint vertical mode and no grid lines.
            /// </summary>
            public int MaxShowSum { get; set; } = 2000;

            public int MaxPickSum { get; set; } = 100000;

            public bool ContinueWhenOverCapacitySum { get; set; } = true;

            public Color BackColor { get; set; } = Color.White;

            public Color[] CustomPalette { get; set; } = new Color[0];

            public PaletteGroup PaletteGroup { get; set; }

            public VerticalMode VerticalMode { get; set; } = VerticalMode.Joint;

            public bool ShowGridLine { get; set; }
        }

        #endregion

        #region 界面状态

        /// <summary>
        /// Selected indexes are stored as they are, including -1, because ApplyUiState passes them
        /// through SelectIndex, which skips out-of-range values.
        /// </summary>
        private WaveFormUiState BuildUiState()
        {
            return new WaveFormUiState
            {
                DriveIndex = driveIndex,
                SamplePeriod = (int)numSamplePeriod.Value,
                LimitAcquirePoints = (int)numLimitAcquirePoints.Value,
                LimitAcquirePointsEnabled = chkLimitAcquirePoints.Checked,
                EnableTrigger = chkEnableTrigger.Checked,
                CapEnabled = chkCap.Select(c => c.Checked).ToArray(),
                CapAddress = txtCapAddr.Select(t => t.Text).ToArray(),
                CapFormatIndex = cmbCapFmt.Select(c => c.SelectedIndex).ToArray(),
                TrigCommonPosition = cmbTrigPosition.SelectedIndex,
                TrigCommonSingleIndex = cmbTrigSingle.SelectedIndex,
                TrigCommonModeIndex = cmbTrigMode.SelectedIndex,
                Trig1Object = txtTrigObject[0].Text,
                Trig1WidthIndex = cmbTrigWidth[0].SelectedIndex,
                Trig1Level = (int)numTrigLevel[0].Value,
                Trig1SlopeIndex = cmbTrigSlope[0].SelectedIndex,
                Trig1FilterIndex = cmbTrigFilter[0].SelectedIndex,
                Trig2Object = txtTrigObject[1].Text,
                Trig2WidthIndex = cmbTrigWidth[1].SelectedIndex,
                Trig2Level = (int)numTrigLevel[1].Value,
                Trig2SlopeIndex = cmbTrigSlope[1].SelectedIndex,
                Trig2FilterIndex = cmbTrigFilter[1].SelectedIndex,
            };
        }

        private void ApplyUiState(WaveFormUiState ui)
        {
            // Saved numbers are clamped to each control's range, since NumericUpDown.Value rejects
            // values outside Minimum..Maximum.
            numSamplePeriod.Value = Math.Max(numSamplePeriod.Minimum, Math.Min(numSamplePeriod.Maximum, ui.SamplePeriod));
            numLimitAcquirePoints.Value = Math.Max(numLimitAcquirePoints.Minimum, Math.Min(numLimitAcquirePoints.Maximum, ui.LimitAcquirePoints));
            chkLimitAcquirePoints.Checked = ui.LimitAcquirePointsEnabled;
            chkEnableTrigger.Checked = ui.EnableTrigger;
            for (int i = 0; i < ChannelCount; i++)
            {
                // Saved arrays may be null or shorter than ChannelCount; for missing entries the
                // control keeps its current value.
                if (ui.CapEnabled != null && i < ui.CapEnabled.Length)
                {
                    chkCap[i].Checked = ui.CapEnabled[i];
                }

                if (ui.CapAddress != null && i < ui.CapAddress.Length)
                {
                    txtCapAddr[i].Text = ui.CapAddress[i];
                }

                if (ui.CapFormatIndex != null && i < ui.CapFormatIndex.Length)
                {
                    SelectIndex(cmbCapFmt[i], ui.CapFormatIndex[i]);
                }
            }

            SelectIndex(cmbTrigPosition, ui.TrigCommonPosition);
            SelectIndex(cmbTrigSingle, ui.TrigCommonSingleIndex);
            SelectIndex(cmbTrigMode, ui.TrigCommonModeIndex);
            txtTrigObject[0].Text = ui.Trig1Object;
            SelectIndex(cmbTrigWidth[0], ui.Trig1WidthIndex);
            numTrigLevel[0].Value = ui.Trig1Level;
            SelectIndex(cmbTrigSlope[0], ui.Trig1SlopeIndex);
            SelectIndex(cmbTrigFilter[0], ui.Trig1FilterIndex);
            txtTrigObject[1].Text = ui.Trig2Object;
            SelectIndex(cmbTrigWidth[1], ui.Trig2WidthIndex);
            numTrigLevel[1].Value = ui.Trig2Level;
            SelectIndex(cmbTrigSlope[1], ui.Trig2SlopeIndex);
            SelectIndex(cmbTrigFilter[1], ui.Trig2FilterIndex);
        }

        #endregion

        /// <summary>
        /// While capturing, only Stop is enabled, and the whole left panel is locked so channels
        /// and trigger cannot change mid-capture.
        /// </summary>
        private void UpdateButtons()
        {
            btnStart.Enabled = !capturing;
            btnStop.Enabled = capturing;
            btnLoadCsv.Enabled = !capturing;
            btnSaveCsv.Enabled = !capturing;
            btnSetting.Enabled = !capturing;
            panelLeft.Enabled = !capturing;
        }

        /// <summary>
        /// Warnings use the page title as their caption.
        /// </summary>
        private void ShowMessage(string message)
        {
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        #region Designer-style layout

        private FlowLayoutPanel flowToolbar;
        private ButtonX btnStart;
        private ButtonX btnStop;
        private ButtonX btnLoadCsv;
        private ButtonX btnSaveCsv;
        private ButtonX btnSetting;
        private LabelX lblSamplePeriod;
        private NumericUpDown numSamplePeriod;
        private CheckBoxX chkLimitAcquirePoints;
        private NumericUpDown numLimitAcquirePoints;
        private LabelX lblStatus;
        private Panel panelLeft;
        private GroupBox groupCapture;
        private TableLayoutPanel tableCapture;
        /// <summary>
        /// Indexed by channel, 0 for CH1 up to ChannelCount - 1.
        /// </summary>
        private CheckBoxX[] chkCap;
        private TextBoxX[] txtCapAddr;
        private ComboBoxEx[] cmbCapFmt;
        private GroupBox groupTrigger;
        private TableLayoutPanel tableTrigger;
        private CheckBoxX chkEnableTrigger;
        private LabelX lblTrigPosition;
        private ComboBoxEx cmbTrigPosition;
        private LabelX lblTrigSingle;
        private ComboBoxEx cmbTrigSingle;
        private LabelX lblTrigMode;
        private ComboBoxEx cmbTrigMode;
        private LabelX lblTrigA;
        private LabelX lblTrigB;
        private LabelX lblTrigObject;
        private LabelX lblTrigWidth;
        private LabelX lblTrigLevel;
        private LabelX lblTrigSlope;
        private LabelX lblTrigFilter;
        /// <summary>
        /// In the trigger arrays, index 0 is trigger A and index 1 is trigger B.
        /// </summary>
        private TextBoxX[] txtTrigObject;
        private ComboBoxEx[] cmbTrigWidth;
        private NumericUpDown[] numTrigLevel;
        private ComboBoxEx[] cmbTrigSlope;
        private ComboBoxEx[] cmbTrigFilter;
        private BaseChartControl chartWave;

        private static ButtonX CreateButton(string name, string text, EventHandler click)
        {
            var b = new ButtonX();
            b.AccessibleRole = AccessibleRole.PushButton;
            b.ColorTable = eButtonColor.OrangeWithBackground;
            b.Margin = new Padding(3);
            b.Name = name;
            b.Size = new Size(80, 28);
            b.Style = eDotNetBarStyle.Office2007;
            b.Text = text;
            b.Click += click;
            return b;
        }

        private static LabelX CreateLabel(string name, string text)
        {
            var l = new LabelX();
            l.Anchor = AnchorStyles.Left;
            l.AutoSize = true;
            l.BackgroundStyle.CornerType = eCornerType.Square;
            l.Margin = new Padding(3, 6, 3, 3);
            l.Name = name;
            l.Text = text;
            return l;
        }

        /// <summary>
        /// The first item is preselected when there is one, so code reading the index sees 0 rather
        /// than -1 on a fresh page.
        /// </summary>
        private static ComboBoxEx CreateCombo(string name, IEnumerable<string> items, int width)
        {
            var c = new ComboBoxEx { Name = name, DropDownStyle = ComboBoxStyle.DropDownList, Width = width, Margin = new Padding(3) };
            c.Items.AddRange(items.Cast<object>().ToArray());
            if (c.Items.Count > 0)
            {
                c.SelectedIndex = 0;
            }

            return c;
        }

        private static CheckBoxX CreateCheck(string name, string text)
        {
            var c = new CheckBoxX { AutoSize = true, Name = name, Text = text, Margin = new Padding(3, 5, 3, 3) };
            c.BackgroundStyle.CornerType = eCornerType.Square;
            return c;
        }

        private static NumericUpDown CreateNumber(string name, decimal min, decimal max, decimal value)
        {
            return new NumericUpDown { Name = name, Minimum = min, Maximum = max, Value = value, Width = 90, Margin = new Padding(3) };
        }

        /// <summary>
        /// Builds the page in code, and ApplyIcanLocalizedResources overwrites most of these texts.
        /// In the trigger combos the item index is the protocol value: position 0..7 means 0 to
        /// 7/8, and filter runs 0..8. Docked controls are added fill-first, so the toolbar takes
        /// the top, the left panel comes next and the chart fills the rest. Inside panelLeft the
        /// capture group ends up above the trigger group.
        /// </summary>
        private void InitializeComponent()
        {
            // 工具栏
            btnStart = CreateButton("btnStart", "开始", btnStart_Click);
            btnStop = CreateButton("btnStop", "停止", btnStop_Click);
            btnLoadCsv = CreateButton("btnLoadCsv", "打开", btnLoadCsv_Click);
            btnSaveCsv = CreateButton("btnSaveCsv", "保存", btnSaveCsv_Click);
            btnSetting = CreateButton("btnSetting", "设置", btnSetting_Click);
            lblSamplePeriod = CreateLabel("lblSamplePeriod", "采样周期：");
            numSamplePeriod = CreateNumber("numSamplePeriod", 1, 255, 20);
            chkLimitAcquirePoints = CreateCheck("chkLimitAcquirePoints", "限制采集点数：");
            numLimitAcquirePoints = CreateNumber("numLimitAcquirePoints", 1, int.MaxValue, 500000);
            lblStatus = CreateLabel("lblStatus", string.Empty);
            flowToolbar = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Top, Name = "flowToolbar", Padding = new Padding(3) };
            flowToolbar.Controls.AddRange(new Control[] { btnStart, btnStop, btnLoadCsv, btnSaveCsv, btnSetting, lblSamplePeriod, numSamplePeriod, chkLimitAcquirePoints, numLimitAcquirePoints, lblStatus });

            // 采集通道
            chkCap = new CheckBoxX[ChannelCount];
            txtCapAddr = new TextBoxX[ChannelCount];
            cmbCapFmt = new ComboBoxEx[ChannelCount];
            tableCapture = new TableLayoutPanel { AutoSize = true, ColumnCount = 3, Dock = DockStyle.Top, Name = "tableCapture", RowCount = ChannelCount };
            for (int i = 0; i < ChannelCount; i++)
            {
                chkCap[i] = CreateCheck("chkCap" + (i + 1), "CH" + (i + 1));
                txtCapAddr[i] = new TextBoxX { Name = "txtCapAddr" + (i + 1), Width = 110, Margin = new Padding(3), Text = "0x00000000" };
                cmbCapFmt[i] = CreateCombo("cmbCapFmt" + (i + 1), CaptureFormats.Select(f => f.Name), 90);
                tableCapture.RowStyles.Add(new RowStyle());
                tableCapture.Controls.Add(chkCap[i], 0, i);
                tableCapture.Controls.Add(txtCapAddr[i], 1, i);
                tableCapture.Controls.Add(cmbCapFmt[i], 2, i);
            }

            groupCapture = new GroupBox { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Top, Name = "groupCapture", Text = "采集通道", Padding = new Padding(6) };
            groupCapture.Controls.Add(tableCapture);

            // 触发条件
            chkEnableTrigger = CreateCheck("chkEnableTrigger", "启用触发");
            lblTrigPosition = CreateLabel("lblTrigPosition", "触发位置：");
            cmbTrigPosition = CreateCombo("cmbTrigPosition", new[] { "0", "1/8", "2/8", "3/8", "4/8", "5/8", "6/8", "7/8" }, 90);
            lblTrigSingle = CreateLabel("lblTrigSingle", "单次触发：");
            cmbTrigSingle = CreateCombo("cmbTrigSingle", new[] { "OFF", "ON" }, 90);
            lblTrigMode = CreateLabel("lblTrigMode", "触发条件：");
            cmbTrigMode = CreateCombo("cmbTrigMode", new[] { "无", "A", "B", "A与B", "A或B" }, 90);
            lblTrigA = CreateLabel("lblTrigA", "触发A");
            lblTrigB = CreateLabel("lblTrigB", "触发B");
            lblTrigObject = CreateLabel("lblTrigObject", "触发对象：");
            lblTrigWidth = CreateLabel("lblTrigWidth", "数据位数：");
            lblTrigLevel = CreateLabel("lblTrigLevel", "触发电平：");
            lblTrigSlope = CreateLabel("lblTrigSlope", "触发方式：");
            lblTrigFilter = CreateLabel("lblTrigFilter", "滤波次数：");
            txtTrigObject = new TextBoxX[2];
            cmbTrigWidth = new ComboBoxEx[2];
            numTrigLevel = new NumericUpDown[2];
            cmbTrigSlope = new ComboBoxEx[2];
            cmbTrigFilter = new ComboBoxEx[2];
            for (int i = 0; i < 2; i++)
            {
                var n = (i + 1).ToString(CultureInfo.InvariantCulture);
                txtTrigObject[i] = new TextBoxX { Name = "txtTrig" + n + "Object", Width = 90, Margin = new Padding(3), Text = "0x00000000" };
                cmbTrigWidth[i] = CreateCombo("cmbTrig" + n + "Width", TriggerDataBits.Select(b => b.ToString(CultureInfo.InvariantCulture)), 90);
                numTrigLevel[i] = CreateNumber("numTrig" + n + "Level", int.MinValue, int.MaxValue, 0);
                cmbTrigSlope[i] = CreateCombo("cmbTrig" + n + "Slope", new[] { "上升沿", "下降沿", "同向", "异向", "高于电平", "低于电平" }, 90);
                cmbTrigFilter[i] = CreateCombo("cmbTrig" + n + "Filter", Enumerable.Range(0, 9).Select(v => v.ToString(CultureInfo.InvariantCulture)), 90);
            }

            tableTrigger = new TableLayoutPanel { AutoSize = true, ColumnCount = 3, Dock = DockStyle.Top, Name = "tableTrigger" };
            var triggerRows = new Control[][]
            {
                new Control[] { chkEnableTrigger, null, null },
                new Control[] { lblTrigPosition, cmbTrigPosition, null },
                new Control[] { lblTrigSingle, cmbTrigSingle, null },
                new Control[] { lblTrigMode, cmbTrigMode, null },
                new Control[] { null, lblTrigA, lblTrigB },
                new Control[] { lblTrigObject, txtTrigObject[0], txtTrigObject[1] },
                new Control[] { lblTrigWidth, cmbTrigWidth[0], cmbTrigWidth[1] },
                new Control[] { lblTrigLevel, numTrigLevel[0], numTrigLevel[1] },
                new Control[] { lblTrigSlope, cmbTrigSlope[0], cmbTrigSlope[1] },
                new Control[] { lblTrigFilter, cmbTrigFilter[0], cmbTrigFilter[1] },
            };
            tableTrigger.RowCount = triggerRows.Length;
            for (int r = 0; r < triggerRows.Length; r++)
            {
                tableTrigger.RowStyles.Add(new RowStyle());
                for (int c = 0; c < 3; c++)
                {
                    if (triggerRows[r][c] != null)
                    {
                        tableTrigger.Controls.Add(triggerRows[r][c], c, r);
                    }
                }
            }

            tableTrigger.SetColumnSpan(chkEnableTrigger, 3);
            groupTrigger = new GroupBox { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Top, Name = "groupTrigger", Text = "触发条件", Padding = new Padding(6) };
            groupTrigger.Controls.Add(tableTrigger);

            panelLeft = new Panel { AutoScroll = true, Dock = DockStyle.Left, Name = "panelLeft", Width = 400 };
            panelLeft.Controls.Add(groupTrigger);
            panelLeft.Controls.Add(groupCapture);

            // 图表
            chartWave = new BaseChartControl();
            chartWave.Direction = Direction.Default;
            chartWave.Dock = DockStyle.Fill;
            chartWave.EnableEnlarge = true;
            chartWave.EnableMeasure = false;
            chartWave.EnablePan = false;
            chartWave.EnableVernier = false;
            chartWave.IsCollecting = false;
            chartWave.Name = "chartWave";

            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1000, 600);
            Controls.Add(chartWave);
            Controls.Add(panelLeft);
            Controls.Add(flowToolbar);
            Name = "WaveForm";
            Text = "波形";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
