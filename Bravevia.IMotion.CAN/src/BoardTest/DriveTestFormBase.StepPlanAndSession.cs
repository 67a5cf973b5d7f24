/*
 * Builds the ordered step plan for a drive-test run and shows it as numbered step labels, whose
 * colour and text then track each step as it becomes active, passes or fails. _activeStepKinds,
 * _stepDefaultTexts and _encoderZeroStepUiIndex are always rebuilt together here, and the label
 * methods read _stepDefaultTexts, so a new plan must be applied through the title methods before
 * the labels are touched. The product-number box is held to 13 digits, and a 13-digit code is
 * packed from, or split into, year, month, order and serial fields. Each session gets a
 * time-stamped folder under local app data, where the waveform CSV and the result-list text are
 * written; importing a CSV reads the result text back from that folder. SafeUi and SafeUiBegin run
 * UI work from other threads and ignore disposal races.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Charts;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.StatusMonitor;

namespace Bravevia.IMotion.CAN.BoardTest
{
    /// <summary>
    /// 单驱测试窗口的公共逻辑层（<b>整机测试 / 整机测试二</b> 均继承）。
    /// 步骤说明文案与步骤报错放在此处。
    /// <para>本地化变更时 <see cref="ApplyIcanLocalizedResourcesCore"/> 刷新步骤条与波形图图例标题。</para>
    /// </summary>
    public partial class DriveTestFormBase : CanOffice2007FormBase
    {
        private static string BaseTitleForStepKind(DriveTestStepKind kind)
        {
            // Each kind maps to a localization key passed to Ican.T. FactoryReset and
            // ParameterImportFromFile share one key, so both show the same base title. An unlisted
            // kind falls back to its enum name, so a newly added kind still shows a label.
            switch (kind)
            {
                case DriveTestStepKind.WriteDriverNumber:
                    return Ican.T("ICAN.DriveTest.Step.WriteDriverNumber");
                case DriveTestStepKind.DriverFactoryReset:
                case DriveTestStepKind.ParameterImportFromFile:
                    return Ican.T("ICAN.DriveTest.Step.ParameterSetup");
                case DriveTestStepKind.SoftReboot:
                    return Ican.T("ICAN.DriveTest.Step.SoftReboot");
                case DriveTestStepKind.EncoderZero:
                    return Ican.T("ICAN.DriveTest.Step.EncoderZero");
                case DriveTestStepKind.LowSpeedForwardReverse:
                    return Ican.T("ICAN.DriveTest.Step.LowSpeedForwardReverse");
                case DriveTestStepKind.RunLowSpeed:
                    return Ican.T("ICAN.DriveTest.Step.RunLowSpeed");
                case DriveTestStepKind.RunMediumSpeed:
                    return Ican.T("ICAN.DriveTest.Step.RunMediumSpeed");
                case DriveTestStepKind.RunHighSpeed:
                    return Ican.T("ICAN.DriveTest.Step.RunHighSpeed");
                case DriveTestStepKind.ParameterReset:
                    return Ican.T("ICAN.DriveTest.Step.ParameterReset");
                default:
                    return kind.ToString();
            }
        }

        private static string[] BuildNumberedStepTitles(IReadOnlyList<DriveTestStepKind> kinds)
        {
            // With a null or empty plan the result is an empty array, so
            // ApplyRuntimeStepTitlesToUi hides every step label.
            if (kinds == null || kinds.Count == 0)
                return new string[0];
            var arr = new string[kinds.Count];
            for (var i = 0; i < kinds.Count; i++)
            {
                // Numbering is 1-based. For a plan of [WriteDriverNumber, SoftReboot], the second
                // entry is built from the NumberedFmt key with 2 and the SoftReboot title.
                arr[i] = Ican.F("ICAN.DriveTest.Step.NumberedFmt", i + 1, BaseTitleForStepKind(kinds[i]));
            }

            return arr;
        }

        private void ResetActiveStepPlanToBoardDefault()
        {
            // The sequence is cloned so that later writes to the active array cannot change
            // BoardTestStepSequence. A shallow copy is enough because the elements are enum
            // values.
            _activeStepKinds = (DriveTestStepKind[])BoardTestStepSequence.Clone();
            _stepDefaultTexts = BuildNumberedStepTitles(_activeStepKinds);
            // This is -1 when the plan has no EncoderZero step. SetStepActive checks for this.
            _encoderZeroStepUiIndex = Array.IndexOf(_activeStepKinds, DriveTestStepKind.EncoderZero);
        }

        /// <summary>每次开始测试前按当前 UI（测试版本、参数文件路径）生成本轮步骤序列与编号标题。</summary>
        private void BuildActiveTestPlanForNextRun(out DriveTestStepKind[] kinds, out string[] numberedTitles, out int encoderZeroUiIndex)
        {
            // The WholeMachine2 check runs first, so it wins if IsWholeMachine is also true.
            // Results leave only through the out parameters, and the three plan fields are not
            // changed here.
            if (IsWholeMachine2)
            {
                BuildActiveTestPlanForWholeMachine2(out kinds, out numberedTitles, out encoderZeroUiIndex);
                return;
            }

            if (IsWholeMachine)
            {
                // A null, empty or whitespace-only parameter path selects the sequence meant for
                // no parameter file. Any other text selects the other sequence, whether or not the
                // file exists.
                var path = (txtParamFile.Text ?? string.Empty).Trim();
                kinds = (DriveTestStepKind[])(string.IsNullOrEmpty(path)
                    ? SupplierWholeStepSequenceParamPathEmpty.Clone()
                    : SupplierWholeStepSequenceParamPathSet.Clone());
            }
            else
            {
                kinds = (DriveTestStepKind[])BoardTestStepSequence.Clone();
            }

            numberedTitles = BuildNumberedStepTitles(kinds);
            // This gives -1 when the chosen sequence has no EncoderZero step, matching what
            // SetStepActive expects.
            encoderZeroUiIndex = Array.IndexOf(kinds, DriveTestStepKind.EncoderZero);
        }

        protected void ApplyBoardTestWorkspaceChrome()
        {
            lblParamFile.Visible = true;
            txtParamFile.Visible = true;
            btnBrowseParamFile.Visible = true;
            lblCurrentMax1000.Visible = false;
            numCurrentMax1000.Visible = false;
            lblCurrentMean1000.Visible = false;
            numCurrentMean1000.Visible = false;
            lblCurrentMax10000.Visible = false;
            numCurrentMax10000.Visible = false;
            lblCurrentMean10000.Visible = false;
            numCurrentMean10000.Visible = false;
            lblSpeedBandLower1000.Visible = false;
            numSpeedBandLower1000.Visible = false;
            lblSpeedBandUpper1000.Visible = false;
            numSpeedBandUpper1000.Visible = false;
            // Rows 4 to 9 are collapsed to zero height, and every control placed in them is hidden
            // as well, not only the ones listed above.
            SetTableSettingsRowCollapsed(4, true);
            SetTableSettingsRowCollapsed(5, true);
            SetTableSettingsRowCollapsed(6, true);
            SetTableSettingsRowCollapsed(7, true);
            SetTableSettingsRowCollapsed(8, true);
            SetTableSettingsRowCollapsed(9, true);
        }

        private void SetTableSettingsRowCollapsed(int row, bool collapsed)
        {
            // A row index outside the table is ignored rather than throwing.
            if (row < 0 || row >= tableSettings.RowCount)
                return;
            if (collapsed)
            {
                // Collapsing edits the existing style in place to a fixed zero height. Expanding
                // (below) replaces the style with AutoSize, so any height the row had before
                // collapsing is not restored.
                tableSettings.RowStyles[row].SizeType = SizeType.Absolute;
                tableSettings.RowStyles[row].Height = 0f;
            }
            else
            {
                tableSettings.RowStyles[row] = new RowStyle(SizeType.AutoSize);
            }

            // Cells with no control are skipped. Only the control at the cell's own position is
            // affected, so a control spanning into this row from another row is not found.
            for (var c = 0; c < tableSettings.ColumnCount; c++)
            {
                var ctl = tableSettings.GetControlFromPosition(c, row);
                if (ctl == null)
                    continue;
                ctl.Visible = !collapsed;
            }
        }

        protected void ApplySupplierWholeMachineWorkspaceChrome()
        {
            btnLoad.Visible = false;
            chkAutoStartAfterProductNo.Visible = false;
            lblTargetModel.Visible = false;
            txtTargetModel.Visible = false;
            btnPickTargetModel.Visible = false;
            lblProductNo.Visible = false;
            txtProductNo.Visible = false;

            lblParamFile.Visible = true;
            txtParamFile.Visible = true;
            btnBrowseParamFile.Visible = true;
            lblCurrentMax1000.Visible = true;
            numCurrentMax1000.Visible = true;
            lblCurrentMean1000.Visible = true;
            numCurrentMean1000.Visible = true;
            lblCurrentMax10000.Visible = true;
            numCurrentMax10000.Visible = true;
            lblCurrentMean10000.Visible = true;
            numCurrentMean10000.Visible = true;
            lblSpeedBandLower1000.Visible = true;
            numSpeedBandLower1000.Visible = true;
            lblSpeedBandUpper1000.Visible = true;
            numSpeedBandUpper1000.Visible = true;
            SetTableSettingsRowCollapsed(4, false);
            SetTableSettingsRowCollapsed(5, false);
            SetTableSettingsRowCollapsed(6, false);
            SetTableSettingsRowCollapsed(7, false);
            SetTableSettingsRowCollapsed(8, false);
            SetTableSettingsRowCollapsed(9, false);

            // The plan starts from the sequence used when no parameter file is chosen.
            // BuildActiveTestPlanForNextRun picks the final sequence from the path box when a run
            // starts.
            _activeStepKinds = (DriveTestStepKind[])SupplierWholeStepSequenceParamPathEmpty.Clone();
            _stepDefaultTexts = BuildNumberedStepTitles(_activeStepKinds);
            _encoderZeroStepUiIndex = Array.IndexOf(_activeStepKinds, DriveTestStepKind.EncoderZero);
            // This pushes the new titles to the labels straight away and hides any labels beyond
            // the new step count.
            ApplyRuntimeStepTitlesToUi();
        }

        private void btnBrowseParamFile_Click(object sender, EventArgs e)
        {
            // The last folder is used only if it still exists. Otherwise the dialog opens at its
            // own default location.
            var initialDir = LastParamFileBrowseDirectory;
            using (var dlg = new OpenFileDialog())
            {
                dlg.Title = Ican.T("ICAN.DriveTest.Msg.SelectParamFile");
                dlg.Filter = Ican.T("ICAN.DriveTest.Msg.ParamFileFilter");
                // With CheckFileExists off, a typed name of a file that does not exist is
                // accepted. That path only surfaces later, when the parameter file is used.
                dlg.CheckFileExists = false;
                if (!string.IsNullOrEmpty(initialDir) && Directory.Exists(initialDir))
                    dlg.InitialDirectory = initialDir;

                if (dlg.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(dlg.FileName))
                    return;

                txtParamFile.Text = dlg.FileName;
                // Only a confirmed, non-empty selection updates the box and the remembered folder.
                // Cancelling leaves both unchanged.
                LastParamFileBrowseDirectory = Path.GetDirectoryName(dlg.FileName);
            }
        }

        protected override void ApplyIcanLocalizedResourcesCore()
        {
            // Titles are rebuilt from the current plan, not the default one, so switching language
            // mid-session keeps the step list. WholeMachine2 uses its own title builder.
            _stepDefaultTexts = IsWholeMachine2
                ? BuildWholeMachine2NumberedStepTitles(_activeStepKinds)
                : BuildNumberedStepTitles(_activeStepKinds);
            // Only label text is reset, not colours. A failed step therefore keeps its red colour
            // but loses its error suffix until SetStepFailed runs again.
            ApplyRuntimeStepTitlesToUi();
            ApplyWholeMachine2LocalizedLabels();
            SyncDriveTestWaveChartLocalizedLabels();
        }

        private void ApplyRuntimeStepTitlesToUi()
        {
            // Labels with an index at or above the title count are cleared and hidden. For
            // example, with 10 labels and 7 titles, labels 7 to 9 are hidden.
            var nVis = _stepDefaultTexts.Length;
            for (var i = 0; i < _stepLabels.Count; i++)
            {
                var lbl = _stepLabels[i];
                if (i < nVis)
                {
                    lbl.Text = _stepDefaultTexts[i];
                    lbl.Visible = true;
                }
                else
                {
                    lbl.Text = string.Empty;
                    lbl.Visible = false;
                }
            }
        }

        private void TxtProductNo_KeyDown(object sender, KeyEventArgs e)
        {
            // This reacts only to Enter, and only when auto-start after entering a product number
            // is checked.
            if (e.KeyCode != Keys.Return || !chkAutoStartAfterProductNo.Checked)
                return;

            // The keypress is suppressed even when the start is refused below, so Enter never
            // reaches the text box as input.
            e.SuppressKeyPress = true;
            if (_testRunning || !btnStart.Enabled)
                return;

            // PerformClick goes through the Start button's normal click handler rather than
            // starting the test directly. It is skipped while a test runs or the button is
            // disabled.
            btnStart.PerformClick();
        }

        private void TxtProductNo_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!RestrictProductNoToDigits13)
                return;
            // Control characters such as Backspace and Ctrl+V pass through. Pasted text is cleaned
            // afterwards in TxtProductNo_TextChanged.
            if (char.IsControl(e.KeyChar))
                return;
            if (!char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
                return;
            }

            var tb = (TextBox)sender;
            // At 13 characters a new digit is refused unless a selection exists, because typing
            // would replace the selection instead of lengthening the text.
            if (tb.SelectionLength == 0 && tb.TextLength >= 13)
                e.Handled = true;
        }

        private void TxtProductNo_TextChanged(object sender, EventArgs e)
        {
            if (!RestrictProductNoToDigits13)
                return;

            var tb = (TextBox)sender;
            // Every non-digit is removed and the result is cut to 13 digits. For example, pasting
            // "12-34 56" gives "123456".
            var digits = new string((tb.Text ?? string.Empty).Where(char.IsDigit).ToArray());
            if (digits.Length > 13)
                digits = digits.Substring(0, 13);
            // Setting tb.Text below raises this event again. This equality check ends that second
            // pass, so the handler does not loop.
            if (digits == (tb.Text ?? string.Empty))
                return;

            var start = tb.SelectionStart;
            tb.Text = digits;
            // The caret is kept where it was but clamped into the new, possibly shorter, text.
            tb.SelectionStart = Math.Min(Math.Max(0, start), digits.Length);
        }

        private static string ExtractValueAfterColon(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return "--";
            // A full-width colon is looked for first and an ASCII colon second, and the last
            // occurrence counts. "Speed: 1200" gives "1200".
            var idx = line.LastIndexOf('：');
            if (idx < 0)
                idx = line.LastIndexOf(':');
            if (idx >= 0 && idx < line.Length - 1)
                return line.Substring(idx + 1).Trim();
            // A line whose only colon is its last character, such as "Mode:", is returned whole
            // after trimming. A blank line gives "--".
            return line.Trim();
        }

        /// <summary>
        /// 将生产年份、月份、生产工序编号、流水号写成 13 位数字：
        /// 年两位、月两位、工序四位、流水五位，不足前补 0。
        /// 例如：年 18、月 1、工序 508、流水 496 → <c>1801</c>+<c>0508</c>+<c>00496</c> = <c>1801050800496</c>。
        /// </summary>
        internal static string FormatDriveProductionNumber(byte year, byte month, ushort productionOrder, ushort serialNumber)
        {
            // D2, D2, D4 and D5 pad each field with zeros, so the result is 13 digits only while
            // year and month are at most 99, the order at most 9999 and the serial at most 99999.
            // InvariantCulture keeps the digits plain.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0:D2}{1:D2}{2:D4}{3:D5}",
                year,
                month,
                productionOrder,
                serialNumber);
        }

        /// <summary>
        /// 解析产品条码中的年、月、工序编号、流水号；条码须为 13 位数字（见 <see cref="FormatDriveProductionNumber"/>）。
        /// </summary>
        internal static bool TryParseProductionInput(string text, out byte year, out byte month, out ushort order, out ushort serial)
        {
            year = 0;
            month = 0;
            order = 0;
            serial = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;

            // Non-digits are removed first, so "18-01-0508-00496" parses the same as
            // "1801050800496".
            var digits = new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
            if (digits.Length != 13)
                return false;
            // NumberStyles.None accepts digits only. Two digits always fit a byte (00 to 99) and
            // four digits always fit a ushort (0000 to 9999), so these parses fail only on bad
            // input.
            if (!byte.TryParse(digits.Substring(0, 2), NumberStyles.None, CultureInfo.InvariantCulture, out year))
                return false;
            if (!byte.TryParse(digits.Substring(2, 2), NumberStyles.None, CultureInfo.InvariantCulture, out month))
                return false;
            if (!ushort.TryParse(digits.Substring(4, 4), NumberStyles.None, CultureInfo.InvariantCulture, out order))
                return false;
            // Five digits can reach 99999, which is above ushort's maximum, so the serial is
            // parsed as an int and range-checked. For example, "1801050800496" gives serial 496,
            // while "...70000" is rejected.
            if (!int.TryParse(digits.Substring(8, 5), NumberStyles.None, CultureInfo.InvariantCulture, out var serialInt) || serialInt < 0 || serialInt > 65535)
                return false;
            serial = (ushort)serialInt;
            return true;
        }

        private static bool StatusPayloadHasAlarm(byte[] status)
        {
            // A null payload counts as no alarm. Otherwise any non-zero code from
            // StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian counts as an alarm.
            return status != null && StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(status) != 0;
        }

        private static string GetSpeedLogDirectory()
        {
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Logs live under the per-user local application data folder, in
            // Bravevia.IMotion.CAN\DriveTestSpeedLogs.
            return Path.Combine(localAppData, "Bravevia.IMotion.CAN", "DriveTestSpeedLogs");
        }

        private static string SanitizeDriveTestPathSegment(string text, int maxLen)
        {
            if (string.IsNullOrWhiteSpace(text))
                return "NoModel";

            var sb = new StringBuilder(Math.Min(text.Trim().Length, maxLen));
            var t = text.Trim();
            for (var i = 0; i < t.Length; i++)
            {
                var c = t[i];
                // Path separators, the volume separator, wildcard and quoting characters, and all
                // whitespace each become '_'. For example, "AB 12/X" becomes "AB_12_X".
                if (c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar || c == Path.VolumeSeparatorChar
                    || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|')
                    sb.Append('_');
                else if (char.IsWhiteSpace(c))
                    sb.Append('_');
                else
                    sb.Append(c);
                // The check runs after each append, so the result stops at exactly maxLen
                // characters.
                if (sb.Length >= maxLen)
                    break;
            }

            // Leading and trailing underscores are trimmed, so input made only of separators or
            // spaces, such as " / ", falls back to "NoModel".
            var raw = sb.ToString().Trim('_');
            return string.IsNullOrEmpty(raw) ? "NoModel" : raw;
        }

        private string GetDriveTestSessionModelFolderSegment()
        {
            // In either whole-machine mode the folder segment comes from the parameter file name,
            // not the target model. For example, "...\Motor A.par" gives "Motor_A".
            if (IsAnySupplierWholeMachine)
            {
                var p = (txtParamFile.Text ?? string.Empty).Trim();
                if (string.IsNullOrEmpty(p))
                    return IsWholeMachine2 ? "WholeMachineTest2" : "FactoryReset";

                var baseName = Path.GetFileNameWithoutExtension(p);
                // A path with no file-name part, such as one ending in a separator, falls back to
                // "ParamImport".
                return SanitizeDriveTestPathSegment(string.IsNullOrEmpty(baseName) ? "ParamImport" : baseName, 60);
            }

            return SanitizeDriveTestPathSegment(txtTargetModel.Text ?? string.Empty, 60);
        }

        private bool TryPrepareDriveTestSessionDirectory(HostComputer host, int driveIndex, out string directory, out string errorMessage)
        {
            directory = null;
            errorMessage = null;
            try
            {
                var logRoot = GetSpeedLogDirectory();
                Directory.CreateDirectory(logRoot);
                var now = DateTime.Now;
                var monthPart = now.ToString("yyyy-MM", CultureInfo.InvariantCulture);
                var datePart = now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                var nodeId = host.GetAssignedNodeId(driveIndex);
                // "NA" is used when the host has no node id assigned for this drive.
                var nodePart = nodeId.HasValue ? nodeId.Value.ToString(CultureInfo.InvariantCulture) : "NA";
                var modelSeg = GetDriveTestSessionModelFolderSegment();
                // The millisecond timestamp keeps folders for runs started in the same second
                // apart. The layout is
                // root\yyyy-MM\yyyy-MM-dd\yyyyMMdd_HHmmss_fff_Node{id}_{model}.
                var timePart = now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture);
                var sessionFolderName =
                    string.Format(CultureInfo.InvariantCulture, "{0}_Node{1}_{2}", timePart, nodePart, modelSeg);
                // The directory is assigned before it is created, so on a false return it may
                // still hold the computed path. Callers should go by the return value.
                directory = Path.Combine(logRoot, monthPart, datePart, sessionFolderName);
                Directory.CreateDirectory(directory);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as creating the folder or querying the node id, is reported
                // through the message rather than thrown.
                errorMessage = ex.Message;
                return false;
            }
        }

        private static string TrySaveDriveTestWaveCsv(IReadOnlyList<WaveSampleRow> rows, string directory, string fileNameWithoutExtension)
        {
            // This returns null, without writing anything, when there are no rows or the folder or
            // name is blank. Callers treat null as "not saved".
            if (rows == null || rows.Count == 0 || string.IsNullOrWhiteSpace(directory) || string.IsNullOrWhiteSpace(fileNameWithoutExtension))
                return null;

            try
            {
                Directory.CreateDirectory(directory);
                var path = Path.Combine(directory, fileNameWithoutExtension + ".csv");
                // The file is overwritten each time. UTF8Encoding(true) writes a byte-order mark.
                using (var writer = new StreamWriter(path, false, new UTF8Encoding(true)))
                {
                    writer.WriteLine("Index,ElapsedMs,SpeedFeedbackRpm,TorqueCommandPct,CurrentA");
                    for (var i = 0; i < rows.Count; i++)
                    {
                        var r = rows[i];
                        // InvariantCulture keeps '.' as the decimal mark, so commas appear only as
                        // field separators. Current is formatted by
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

                return path;
            }
            catch
            {
                // Any write failure returns null rather than interrupting the test.
                return null;
            }
        }

        /// <summary>将测试结果列表（含配色）保存为双击测试记录可读取的 UTF-8 文本。</summary>
        private void TrySaveDriveTestResultText(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory) || IsDisposed)
                return;

            var lines = new List<TestResultListItem>();
            // The list items are copied first. Items that are not TestResultListItem are saved as
            // their invariant-culture text with Normal emphasis.
            foreach (var o in listTestResults.Items)
            {
                if (o is TestResultListItem tr)
                {
                    lines.Add(new TestResultListItem { Text = tr.Text ?? string.Empty, Emphasis = tr.Emphasis });
                    continue;
                }

                lines.Add(new TestResultListItem
                {
                    Text = Convert.ToString(o, CultureInfo.InvariantCulture) ?? string.Empty,
                    Emphasis = TestResultEmphasis.Normal
                });
            }

            // An empty list writes nothing, so any result file already in the folder is left as it
            // is.
            if (lines.Count == 0)
                return;

            try
            {
                Directory.CreateDirectory(directory);
                var path = Path.Combine(directory, DriveTestResultTextFileName);
                using (var writer = new StreamWriter(path, false, new UTF8Encoding(true)))
                {
                    writer.WriteLine(DriveTestResultTextMarker);
                    foreach (var line in lines)
                    {
                        // Each line is the emphasis as an integer, a tab, then the text.
                        // TryLoadDriveTestResultText splits on the first tab, so tabs inside the
                        // text survive a round trip.
                        writer.WriteLine(string.Format(
                            CultureInfo.InvariantCulture,
                            "{0}\t{1}",
                            (int)line.Emphasis,
                            line.Text ?? string.Empty));
                    }
                }
            }
            catch
            {
                // 结果文本保存失败不影响测试主流程。
            }
        }

        /// <summary>从测试记录目录读取列表文本；不存在返回 false。</summary>
        private bool TryLoadDriveTestResultText(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
                return false;

            var path = Path.Combine(directory, DriveTestResultTextFileName);
            if (!File.Exists(path))
                return false;

            var parsed = new List<TestResultListItem>();
            try
            {
                using (var reader = new StreamReader(path, new UTF8Encoding(true)))
                {
                    string line;
                    var first = true;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (first)
                        {
                            first = false;
                            // The marker is skipped only on the first line, compared after
                            // trimming and ignoring case. A file without it has its first line
                            // read as data.
                            if (line.Trim().Equals(DriveTestResultTextMarker, StringComparison.OrdinalIgnoreCase))
                                continue;
                        }

                        var emphasis = TestResultEmphasis.Normal;
                        var text = line;
                        var tab = line.IndexOf('\t');
                        // A line with no tab, a non-numeric prefix or an undefined emphasis value
                        // is kept whole as Normal text. For example, "2\tSpeed OK" gives the text
                        // "Speed OK" only if 2 is a defined TestResultEmphasis value.
                        if (tab >= 0 && int.TryParse(line.Substring(0, tab), NumberStyles.Integer, CultureInfo.InvariantCulture, out var em))
                        {
                            if (Enum.IsDefined(typeof(TestResultEmphasis), em))
                            {
                                emphasis = (TestResultEmphasis)em;
                                text = line.Substring(tab + 1);
                            }
                        }

                        parsed.Add(new TestResultListItem { Text = text, Emphasis = emphasis });
                    }
                }
            }
            catch
            {
                // Lines are collected before any are shown, so a read failure partway through adds
                // nothing to the list.
                return false;
            }

            // A file holding only the marker counts as not found.
            if (parsed.Count == 0)
                return false;

            // Rows are appended to the list, not swapped in. LoadImportedDriveTestResultText
            // clears the list first.
            foreach (var row in parsed)
                AppendTestResult(row.Text, row.Emphasis);

            return true;
        }

        /// <summary>双击测试记录导入后：从同目录下读取 TestResult.txt（含配色）。</summary>
        private void LoadImportedDriveTestResultText(string waveCsvPath)
        {
            // The list and its horizontal scroll width are reset even when the path is blank or no
            // result file is found, so no results from a previous session remain.
            listTestResults.Items.Clear();
            listTestResults.HorizontalExtent = 0;
            if (string.IsNullOrWhiteSpace(waveCsvPath))
                return;

            try
            {
                var dir = Path.GetDirectoryName(waveCsvPath);
                // The result file is looked for in the CSV's own folder, which is the session
                // folder that both files are saved into.
                TryLoadDriveTestResultText(dir);
            }
            catch
            {
                // 忽略读取异常
            }
        }

        private LabelX StepLabel(int index)
        {
            // A bad index throws here. The SetStep methods also index _stepDefaultTexts, so the
            // index must also be below the current title count.
            if (index < 0 || index >= _stepLabels.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            return _stepLabels[index];
        }

        private void ResetAllStepVisuals()
        {
            var nVis = _stepDefaultTexts.Length;
            for (var i = 0; i < _stepLabels.Count; i++)
            {
                var lbl = _stepLabels[i];
                // Labels past the title count are only hidden here, and their text is left as it
                // is.
                if (i >= nVis)
                {
                    lbl.Visible = false;
                    continue;
                }

                lbl.Visible = true;
                lbl.ForeColor = SystemColors.ControlText;
                lbl.Text = _stepDefaultTexts[i];
            }
        }

        private void SetStepActive(int index)
        {
            var lbl = StepLabel(index);
            lbl.ForeColor = Color.Red;
            // The EncoderZero step turns red but keeps whatever text it currently shows, instead
            // of being reset to its title.
            if (_encoderZeroStepUiIndex >= 0 && index == _encoderZeroStepUiIndex)
                return;
            lbl.Text = _stepDefaultTexts[index];
        }

        private void SetStepDone(int index)
        {
            var lbl = StepLabel(index);
            lbl.ForeColor = Color.Green;
            lbl.Text = _stepDefaultTexts[index];
        }

        private void SetStepFailed(int index)
        {
            var lbl = StepLabel(index);
            lbl.ForeColor = Color.Red;
            // The failure suffix comes from a localization key and is appended to the numbered
            // title. ApplyRuntimeStepTitlesToUi or SetStepDone resets the text.
            lbl.Text = _stepDefaultTexts[index] + Ican.T("ICAN.DriveTest.Step.ErrorSuffix");
        }

        private void SafeUi(Action action)
        {
            if (IsDisposed)
                return;
            try
            {
                // Invoke blocks the calling thread until the UI thread has run the action. On the
                // UI thread the action runs inline.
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

        private void SafeUiBegin(Action action)
        {
            if (IsDisposed || action == null)
                return;
            try
            {
                // BeginInvoke queues the action without waiting, so the caller cannot assume the
                // UI has changed on return. On the UI thread the action still runs synchronously.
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
    }
}
