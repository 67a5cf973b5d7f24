/*
 * Shared helpers for the drive-board test form. The 13-digit production number is checked as the
 * operator types, then split into year, month, order and serial or rebuilt from them. Each run
 * gets a log folder under local app data, nested by month and day, and its sampled speed, torque
 * and current rows are written there as CSV. Step labels take their colour and title from
 * _stepDefaultTexts. UI updates are marshalled onto the form's thread. The wave chart is set up
 * once by EnsureDriveTestWaveChartShell, which fills _driveWaveChartXy; the reference-line and
 * series lookups read that field and do nothing or return a fallback until it is set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Bravevia.IMotion.CAN.Common;
using System.IO;
using Bravevia.IMotion.CAN.StatusMonitor;
using Bravevia.IMotion.CAN.Wave;
using Bravevia.IMotion.Lib;
using Bravevia.IMotion.Component.WaveControl;
using DevComponents.DotNetBar.Charts;
using Bravevia.IMotion.CAN.Localization;
using Background = DevComponents.DotNetBar.Charts.Style.Background;
using BorderColor = DevComponents.DotNetBar.Charts.Style.BorderColor;
using Padding = DevComponents.DotNetBar.Charts.Style.Padding;
using Tbool = DevComponents.DotNetBar.Charts.Style.Tbool;
using Thickness = DevComponents.DotNetBar.Charts.Style.Thickness;
namespace Bravevia.IMotion.CAN.BoardTest
{
    public partial class DriveBoardMachineTestForm : CanOffice2007FormBase
    {
        /// <summary>按当前步骤标题刷新标签；条数减少时隐藏多余标签。</summary>
        private void ApplyRuntimeStepTitlesToUi()
        {
            // The loop runs over the labels, not the titles, so titles beyond the label count are
            // never shown. With 8 labels and 6 titles, labels 6 and 7 are emptied and hidden.
            int n = _stepDefaultTexts.Length;
            for (int i = 0; i < _stepLabels.Count; i++)
            {
                LabelX lx = _stepLabels[i];
                if (i < n)
                {
                    lx.Text = _stepDefaultTexts[i];
                    lx.Visible = true;
                }
                else
                {
                    lx.Text = string.Empty;
                    lx.Visible = false;
                }
            }
        }

        /// <summary>
        /// Enter starts a test only when auto-start is ticked. Once it is ticked, the key press is
        /// suppressed even if no start follows. PerformClick goes through the Start button's own
        /// click handler. The running and enabled checks keep a second Enter from starting a second
        /// run.
        /// </summary>
        private void TxtProductNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
            {
                return;
            }

            if (!chkAutoStartAfterProductNo.Checked)
            {
                return;
            }

            e.SuppressKeyPress = true;
            if (_testRunning || !btnStart.Enabled)
            {
                return;
            }

            btnStart.PerformClick();
        }

        /// <summary>
        /// In supplier mode no filtering is done. Otherwise control characters such as Backspace
        /// pass, and other non-digits are dropped. At 13 characters a digit is refused unless text
        /// is selected, because a typed digit replaces the selection and the length does not grow.
        /// Pasted text does not pass through here, so TextChanged cleans it.
        /// </summary>
        private void TxtProductNo_KeyPress(object? sender, KeyPressEventArgs e)
        {
            if (_supplierWholeMachineChrome)
            {
                return;
            }

            if (char.IsControl(e.KeyChar))
            {
                return;
            }

            if (!char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
                return;
            }

            TextBox box = (TextBox)sender!;
            if (box.SelectionLength == 0 && box.TextLength >= 13)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Cleans text that bypassed KeyPress, such as a paste. "26-03-0012-00045" becomes
        /// "2603001200045", and anything past 13 digits is cut off. The early return is needed
        /// because setting Text raises TextChanged again; without it the handler would recurse.
        /// </summary>
        private void TxtProductNo_TextChanged(object? sender, EventArgs e)
        {
            if (_supplierWholeMachineChrome)
            {
                return;
            }

            TextBox box = (TextBox)sender!;
            string raw = box.Text ?? string.Empty;
            string digits = new string(raw.Where(char.IsDigit).ToArray());
            if (digits.Length > 13)
            {
                digits = digits.Substring(0, 13);
            }

            if (digits == (box.Text ?? string.Empty))
            {
                return;
            }

            // The caret position is taken from before the non-digits were stripped, so it is
            // clamped to the new length and can land a little off its old place.
            int caret = box.SelectionStart;
            box.Text = digits;
            box.SelectionStart = Math.Min(Math.Max(0, caret), digits.Length);
        }

        /// <summary>
        /// Returns the text after the last full-width colon or, if there is none, after the last
        /// ASCII colon. The full-width colon is preferred even when an ASCII colon comes later.
        /// "Speed: 1500" gives "1500". A line ending in a colon, or with no colon, is returned
        /// trimmed as a whole. A blank line gives "--".
        /// </summary>
        private static string ExtractValueAfterColon(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return "--";
            int idx = line.LastIndexOf('：');
            if (idx < 0)
                idx = line.LastIndexOf(':');
            if (idx >= 0 && idx < line.Length - 1)
                return line.Substring(idx + 1).Trim();
            return line.Trim();
        }

        /// <summary>年(2)+月(2)+生产顺序(4)+流水号(5)，共 13 位。</summary>
        private static string FormatDriveProductionNumber(byte year, byte month, ushort productionOrder, ushort serialNumber)
        {
            // Year 26, month 3, order 12 and serial 45 give "2603001200045". The format pads but
            // never truncates: order 12345 or serial 70000 yields 14 digits, which
            // TryParseProductionInput then rejects.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0:D2}{1:D2}{2:D4}{3:D5}",
                year,
                month,
                productionOrder,
                serialNumber);
        }

        /// <summary>
        /// 解析界面「产品号」：前 2 位年、第 3～4 位月、第 5～8 位生产顺序、后 5 位流水号。
        /// 允许中间含 '-' 等非数字（内部只取十进制数字字符）。
        /// </summary>
        private static bool TryParseProductionInput(string text, out byte year, out byte month, out ushort order, out ushort serial)
        {
            // All outputs are zeroed first, so on failure the caller sees zeros, not partial
            // values. Year and month are not range-checked, so "00" and "13" are accepted as
            // months.
            year = 0;
            month = 0;
            order = 0;
            serial = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            string digits = new string(text.Where(char.IsDigit).ToArray());
            if (digits.Length != 13)
                return false;
            // NumberStyles.None allows no sign or whitespace. The substrings are all digits
            // anyway, and two or four digits always fit a byte or ushort.
            if (!byte.TryParse(digits.Substring(0, 2), NumberStyles.None, CultureInfo.InvariantCulture, out year))
                return false;
            if (!byte.TryParse(digits.Substring(2, 2), NumberStyles.None, CultureInfo.InvariantCulture, out month))
                return false;
            if (!ushort.TryParse(digits.Substring(4, 4), NumberStyles.None, CultureInfo.InvariantCulture, out order))
                return false;
            // The serial is parsed as an int because five digits can exceed ushort. "70000" fails
            // here, while "65535" passes.
            if (!int.TryParse(digits.Substring(8, 5), NumberStyles.None, CultureInfo.InvariantCulture, out int s) || s < 0 || s > ushort.MaxValue)
                return false;
            serial = (ushort)s;
            return true;
        }

        /// <summary>状态请求1 的报警码非零则视为有报警。</summary>
        private static bool StatusPayloadHasAlarm(byte[]? status)
        {
            // A null payload counts as no alarm. Otherwise the helper reads the alarm code as a
            // little-endian 16-bit value, and any non-zero code counts as an alarm.
            return status != null && StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(status) != 0;
        }

        private static string GetSpeedLogDirectory()
        {
            // The folder is per user and is not created here; TryPrepareDriveTestSessionDirectory
            // creates it before use.
            string dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Bravevia.IMotion.CAN",
                "DriveTestSpeedLogs");
            return dir;
        }

        /// <summary>
        /// 单段路径名清洗：非法文件名字符与空白替换为 '_'，并限制长度。
        /// </summary>
        private static string SanitizeDriveTestPathSegment(string? text, int maxLen)
        {
            // Blank input gives "NoModel". Characters invalid in Windows file names, and all
            // whitespace, become '_'. Copying stops once maxLen characters are appended. Edge
            // underscores are then trimmed, so " A/B 2 " gives "A_B_2". Input such as "///" trims
            // down to nothing and falls back to "NoModel".
            if (string.IsNullOrWhiteSpace(text))
                return "NoModel";
            var sb = new StringBuilder(Math.Min(text.Trim().Length, maxLen));
            string trimmed = text.Trim();
            for (int i = 0; i < trimmed.Length; i++)
            {
                char c = trimmed[i];
                if (c == '\\' || c == '/' || c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|')
                    sb.Append('_');
                else if (char.IsWhiteSpace(c))
                    sb.Append('_');
                else
                    sb.Append(c);
                if (sb.Length >= maxLen)
                    break;
            }

            string result = sb.ToString().Trim('_');
            return string.IsNullOrEmpty(result) ? "NoModel" : result;
        }

        /// <summary>
        /// 默认：目标机型为路径段。
        /// 技术供应商：使用参数导入文件名（无扩展名）；为空时为 FactoryReset。
        /// </summary>
        private string GetDriveTestSessionModelFolderSegment()
        {
            // In supplier mode the segment is the parameter file's name without its extension. An
            // empty box gives "FactoryReset". A path whose base name is empty, such as ".json",
            // gives "ParamImport". Both branches pass EncoderZeroTotalWaitSeconds as the length
            // cap.
            if (_supplierWholeMachineChrome)
            {
                string f = (txtParamFile.Text ?? string.Empty).Trim();
                if (string.IsNullOrEmpty(f))
                    return "FactoryReset";
                string baseName = Path.GetFileNameWithoutExtension(f);
                return SanitizeDriveTestPathSegment(
                    string.IsNullOrEmpty(baseName) ? "ParamImport" : baseName,
                    EncoderZeroTotalWaitSeconds);
            }

            return SanitizeDriveTestPathSegment(txtTargetModel.Text ?? string.Empty, EncoderZeroTotalWaitSeconds);
        }

        /// <summary>
        /// 在 <see cref="GetSpeedLogDirectory"/> 下外加两级日期文件夹（<c>yyyy-MM</c>、<c>yyyy-MM-dd</c>），
        /// 下挂「本次测试」子目录，名为 <c>yyyyMMdd_HHmmss_fff</c> + <c>_Node</c> + 节点号 + <c>_</c> + 机型段。
        /// </summary>
        private bool TryPrepareDriveTestSessionDirectory(HostComputer host, int driveIndex, out string directory, out string? errorMessage)
        {
            // On failure, directory is null and errorMessage holds the exception text, so callers
            // must check the return value before using the path.
            directory = null!;
            errorMessage = null;
            try
            {
                string baseDir = GetSpeedLogDirectory();
                Directory.CreateDirectory(baseDir);
                // DateTime.Now is read once, so the month folder, day folder and timestamp always
                // agree, even for a run started at midnight.
                DateTime now = DateTime.Now;
                string yearMonthFolder = now.ToString("yyyy-MM", CultureInfo.InvariantCulture);
                string dayFolder = now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                // A drive with no assigned node id gets "NA" in the folder name.
                byte? nodeNullable = host.GetAssignedNodeId(driveIndex);
                string nodeSeg = nodeNullable.HasValue
                    ? nodeNullable.Value.ToString(CultureInfo.InvariantCulture)
                    : "NA";
                string modelFoldNoExt = GetDriveTestSessionModelFolderSegment();
                // The result is base\yyyy-MM\yyyy-MM-dd\yyyyMMdd_HHmmss_fff_Node5_ModelX. The
                // milliseconds keep two runs started within the same second apart. CreateDirectory
                // builds all missing levels and does nothing for ones that already exist.
                string ts = now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture);
                string runFolderName = $"{ts}_Node{nodeSeg}_{modelFoldNoExt}";
                directory = Path.Combine(
                    baseDir,
                    yearMonthFolder,
                    dayFolder,
                    runFolderName);
                Directory.CreateDirectory(directory);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 将波形采样点写入 UTF-8 带 BOM 的 CSV，返回文件路径；写文件失败时返回 null。
        /// </summary>
        private static string? TrySaveDriveTestWaveCsv(
            IReadOnlyList<WaveSampleRow> rows,
            string directory,
            string fileNameWithoutExtension)
        {
            // Empty rows or blank arguments return null, just like a write failure, so the caller
            // cannot tell the two apart.
            if (rows == null || rows.Count == 0 || string.IsNullOrWhiteSpace(directory) ||
                string.IsNullOrWhiteSpace(fileNameWithoutExtension))
                return null;
            try
            {
                Directory.CreateDirectory(directory);
                string filePath = Path.Combine(directory, fileNameWithoutExtension + ".csv");
                // The false argument overwrites any existing file of the same name.
                // UTF8Encoding(true) writes a byte-order mark at the start of the file.
                using (var writer = new StreamWriter(filePath, false, new UTF8Encoding(true)))
                {
                    writer.WriteLine("Index,ElapsedMs,SpeedFeedbackRpm,TorqueCommandPct,CurrentA");
                    for (int i = 0; i < rows.Count; i++)
                    {
                        WaveSampleRow r = rows[i];
                        // Invariant culture keeps '.' as the decimal mark, so values never add
                        // extra commas that would break the CSV columns. Current is formatted by
                        // DriveTestWaveCurrentPresentation.FormatCurrentA.
                        writer.WriteLine(string.Format(
                            CultureInfo.InvariantCulture,
                            "{0},{1},{2},{3},{4}",
                            r.SampleIndex,
                            r.ElapsedMs,
                            r.SpeedRpm,
                            r.TorquePct,
                            DriveTestWaveCurrentPresentation.FormatCurrentA(r.CurrentA)));
                    }
                }

                return filePath;
            }
            catch
            {
                // Any exception gives null. If it happens mid-loop, the rows written so far stay
                // in the file.
                return null;
            }
        }

        private LabelX StepLabel(int index)
        {
            // Only the label count is checked. Callers that then index _stepDefaultTexts with the
            // same index also need it to be below that array's length, or the array access throws.
            if (index < 0 || index >= _stepLabels.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            return _stepLabels[index];
        }

        /// <summary>所有步骤标签恢复默认颜色与标题；多余标签隐藏。</summary>
        private void ResetAllStepVisuals()
        {
            // Unlike ApplyRuntimeStepTitlesToUi, labels past the title count are hidden but keep
            // their old text and colour.
            int n = _stepDefaultTexts.Length;
            for (int i = 0; i < _stepLabels.Count; i++)
            {
                LabelX lx = _stepLabels[i];
                if (i < n)
                {
                    lx.Visible = true;
                    lx.ForeColor = SystemColors.ControlText;
                    lx.Text = _stepDefaultTexts[i];
                }
                else
                {
                    lx.Visible = false;
                }
            }
        }

        /// <summary>
        /// Active and failed steps are both red and differ only by the failure suffix.
        /// _encoderZeroStepUiIndex is negative when no step runs the encoder-zero flow, and then
        /// every title is reset.
        /// </summary>
        private void SetStepActive(int index)
        {
            LabelX lx = StepLabel(index);
            lx.ForeColor = Color.Red;
            // 编码器清零步骤的标题由其自身流程更新，这里不覆盖
            if (_encoderZeroStepUiIndex < 0 || index != _encoderZeroStepUiIndex)
            {
                lx.Text = _stepDefaultTexts[index];
            }
        }

        /// <summary>
        /// Restoring the default title clears any progress text the encoder-zero flow wrote into
        /// the label.
        /// </summary>
        private void SetStepDone(int index)
        {
            LabelX lx = StepLabel(index);
            lx.ForeColor = Color.Green;
            lx.Text = _stepDefaultTexts[index];
        }

        /// <summary>
        /// The suffix is always appended to the default title, not to the current text, so repeated
        /// calls do not stack suffixes.
        /// </summary>
        private void SetStepFailed(int index)
        {
            LabelX lx = StepLabel(index);
            lx.ForeColor = Color.Red;
            lx.Text = _stepDefaultTexts[index] + Ican.T("ICAN.DriveTest.Step.ErrorSuffix");
        }

        /// <summary>在 UI 线程同步执行；窗体已释放时忽略。</summary>
        private void SafeUi(Action action)
        {
            // From a worker thread, Invoke blocks until the action has run on the UI thread; on
            // the UI thread the action runs inline. The catches cover the form being closed or
            // losing its handle between the IsDisposed check and the call. They also swallow those
            // two exception types if the action itself throws them.
            if (IsDisposed)
                return;
            try
            {
                if (InvokeRequired)
                    Invoke(action);
                else
                    action();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>在 UI 线程异步执行；窗体已释放时忽略。</summary>
        private void SafeUiBegin(Action action)
        {
            // BeginInvoke queues the action and returns at once, so an exception the action throws
            // later surfaces on the UI thread and is not caught here. A null action is ignored.
            if (IsDisposed || action == null)
                return;
            try
            {
                if (InvokeRequired)
                    BeginInvoke(action);
                else
                    action();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// 设置波形图外壳（横纵轴、标尺、背景白、十字光标、图例等），不绑定监视项。
        /// </summary>
        private void ApplyDriveTestWaveChartShellAppearance(_ChartXy chartXy)
        {
            // Only the look is set: grid lines off, crosshair hidden, a 30-pixel Y-axis margin,
            // and legend checkboxes so the operator can hide series. Enlarge and vernier are
            // enabled on the container.
            if (chartXy == null)
                return;
            chartXy.VerticalMode = VerticalMode.Vertical;
            chartXy.ChartLineDisplayMode = (ChartLineDisplayMode)18;
            chartXy.ChartVisualStyle.Background = new Background(Color.White);
            chartXy.ChartVisualStyle.BorderColor = new BorderColor(Color.Black);
            chartXy.ChartVisualStyle.BorderThickness = new Thickness(1);
            chartXy.ContainerVisualStyles.Default.BorderColor = new BorderColor(Color.DimGray);
            chartXy.ContainerVisualStyles.Default.BorderThickness = new Thickness(1);
            chartXy.ContainerVisualStyles.Default.DropShadow.Enabled = Tbool.True;
            chartXy.ContainerVisualStyles.Default.Padding = new Padding(6);
            chartXy.AxisX.AxisMargins = 0;
            chartXy.AxisX.MajorTickmarks.LabelVisualStyle.AllowWrap = Tbool.True;
            chartXy.AxisX.MinGridInterval = 100;
            chartXy.AxisX.MajorGridLines.Visible = false;
            chartXy.AxisX.MinorGridLines.Visible = false;
            chartXy.AxisY.AxisAlignment = (AxisAlignment)1;
            chartXy.AxisY.AxisMargins = 30;
            chartXy.AxisY.MajorGridLines.Visible = false;
            chartXy.AxisY.MajorTickmarks.Visible = false;
            chartXy.AxisY.MinorGridLines.Visible = false;
            chartXy.AxisY.MinorTickmarks.Visible = false;
            chartXy.ShowGridLine = false;
            chartXy.ChartCrosshair.CrosshairLabelMode = (CrosshairLabelMode)1;
            chartXy.ChartCrosshair.CrosshairVisualStyle.Background = new Background(Color.White);
            chartXy.ChartCrosshair.ShowCrosshairLabelMarkers = false;
            chartXy.ChartCrosshair.ShowGroupHeaders = false;
            chartXy.ChartCrosshair.Visible = false;
            chartXy.ChartSeriesVisualStyle.MarkerHighlightVisualStyle.Background = new Background(Color.Yellow);
            chartXy.ChartSeriesVisualStyle.MarkerHighlightVisualStyle.Size = new Size(15, 15);
            chartXy.ChartSeriesVisualStyle.MarkerHighlightVisualStyle.Type = (PointMarkerType)3;
            chartXy.Legend.ChartLegendVisualStyles.Default.Background = new Background(Color.FromArgb(200, 255, 255, 255));
            chartXy.Legend.ChartLegendVisualStyles.Default.BorderColor = new BorderColor(Color.Black);
            chartXy.Legend.ChartLegendVisualStyles.Default.BorderThickness = new Thickness(1);
            chartXy.Legend.ChartLegendVisualStyles.Default.Margin = new Padding(8);
            chartXy.Legend.ChartLegendVisualStyles.Default.Padding = new Padding(4);
            chartXy.Legend.ShowCheckBoxes = true;
            chartXy.AllowEnlarge = true;
            chartXy.AllowVernier = true;
        }

        /// <summary>
        /// 确保图表控件有 <see cref="_ChartXy"/>：
        /// 若已有则只补外壳；否则建一条标准外壳并写入 <see cref="_driveWaveChartXy"/>。
        /// </summary>
        private void EnsureDriveTestWaveChartShell()
        {
            // A container that already exists, from the designer or an earlier call, is reused. If
            // the first container is not a _ChartXy, _driveWaveChartXy becomes null, and later
            // lookups return null or DimGray.
            if (chartDriveTest.ChartPanel.ChartContainers.Count > 0)
            {
                _driveWaveChartXy = chartDriveTest.ChartPanel.ChartContainers[0] as _ChartXy;
                if (_driveWaveChartXy != null)
                {
                    ApplyDriveTestWaveChartShellAppearance(_driveWaveChartXy);
                }

                return;
            }

            chartDriveTest.LicenseKey = "<DOTNETBAR_LICENSE_KEY>";
            // Only a newly built chart gets the control-level flags, the panel legend switched
            // off, and ApplyDriveTestWaveChartStyles; a reused container gets only the shell
            // appearance.
            _ChartXy xy = new _ChartXy
            {
                Name = "ChartXyDriveTest",
                AllowPan = false,
                AllowMeasure = false
            };
            ApplyDriveTestWaveChartShellAppearance(xy);
            chartDriveTest.ChartPanel.ChartContainers.Add(xy);
            chartDriveTest.ChartPanel.Legend.Visible = false;
            chartDriveTest.EnableEnlarge = true;
            chartDriveTest.EnablePan = false;
            chartDriveTest.EnableVernier = false;
            chartDriveTest.EnableMeasure = false;
            ApplyDriveTestWaveChartStyles(xy);
            _driveWaveChartXy = xy;
        }

        private void ClearDriveTestWaveReferenceLines()
        {
            // Does nothing until the chart shell exists.
            _ChartXy? xy = _driveWaveChartXy;
            if (xy == null)
                return;
            // The X axis, the primary Y axis and every Y axis the helper returns are all cleared.
            // The primary axis may be cleared twice, which leaves it just as empty.
            CustomCollectionHelper.ClearEx(xy.AxisX.ReferenceLines);
            CustomCollectionHelper.ClearEx(xy.AxisY.ReferenceLines);
            foreach (ChartAxisY aY in BaseChartControlHelper.GetAllAxesY(xy))
            {
                if (aY == null)
                    continue;
                CustomCollectionHelper.ClearEx(aY.ReferenceLines);
            }
        }

        /// <summary>速度序列所在的 Y 轴；未找到时返回 null。</summary>
        private ChartAxisY? TryGetDriveTestSpeedSeriesAxisY(_ChartXy? xy)
        {
            // A series matches only when its monitor item is the very same object as
            // _driveWaveMonSpeed; an equal but separate item does not match. The method also
            // returns null when the matching series' axis is not a ChartAxisY.
            if (xy == null || _driveWaveMonSpeed == null)
                return null;
            foreach (WaveFormChartSeries? s in xy.ChartSeries.OfType<WaveFormChartSeries>())
            {
                if (s != null && ReferenceEquals(s.MonitorItem, _driveWaveMonSpeed))
                    return s.AxisY as ChartAxisY;
            }

            return null;
        }

        private ChartAxisY? TryGetDriveTestTorqueSeriesAxisY(_ChartXy? xy)
        {
            // This works the same way as the speed lookup, but matches _driveWaveMonTorque.
            if (xy == null || _driveWaveMonTorque == null)
                return null;
            foreach (WaveFormChartSeries? s in xy.ChartSeries.OfType<WaveFormChartSeries>())
            {
                if (s != null && ReferenceEquals(s.MonitorItem, _driveWaveMonTorque))
                    return s.AxisY as ChartAxisY;
            }

            return null;
        }

        /// <summary>取监视项对应折线的颜色；未找到时为 DimGray。</summary>
        private static Color GetDriveTestSeriesLineColor(_ChartXy? xy, CanWaveMonitorItem? monitorItem)
        {
            // The colour is read from the series' effective style. DimGray is also returned when
            // the series has not been created yet.
            if (xy == null || monitorItem == null)
                return Color.DimGray;
            foreach (WaveFormChartSeries? s in xy.ChartSeries.OfType<WaveFormChartSeries>())
            {
                if (s != null && ReferenceEquals(s.MonitorItem, monitorItem))
                    return s.EffectiveChartSeriesStyle.LineStyle.LineColor;
            }

            return Color.DimGray;
        }
    }
}
