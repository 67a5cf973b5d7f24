/*
 * Lets the user choose one of three ways to change a drive node's CAN bit timing, then sends the
 * result through HostComputer.ModifyNodeBaud. Case 0 sends a fixed data field. Case 1 maps two
 * dropdown rate labels to codes. Case 2 takes eight timing values from numeric fields, checks
 * their ranges, previews the resulting rates and sample points, and packs them. On load, when the
 * analyzer is open and a drive index is set, a background task reads the drive's current eight
 * values and posts them to the case 2 fields on the UI thread. Apply validates the input and
 * builds the data field before it checks the connection and sends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Common.Protocol;

namespace Bravevia.IMotion.CAN.NodeBaud
{
    /// <summary>
    /// Can be shown as a top-level dialog or embedded with TopLevel false, and only the top-level
    /// case rewrites the title in Load. host and driveIndex are fixed at construction. Every online
    /// action tests the same four conditions: host and Analyzer are non-null, Analyzer is open, and
    /// driveIndex is not negative.
    /// </summary>
    public class NodeBaudRateAdjustForm : CanOffice2007FormBase, IWorkspaceDocumentPreShowValidation
    {
        private readonly HostComputer host;
        /// <summary>
        /// Zero-based drive slot. The online title shows driveIndex + 1, so slot 0 appears as 1. A
        /// negative value means offline.
        /// </summary>
        private readonly int driveIndex;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
        private DevComponents.DotNetBar.LabelX lblMode;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelCaseRadios;
        private System.Windows.Forms.RadioButton radioCase0;
        private System.Windows.Forms.RadioButton radioCase1;
        private System.Windows.Forms.RadioButton radioCase2;
        private DevComponents.DotNetBar.LabelX lblCase0Hint;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelCase1;
        private DevComponents.DotNetBar.LabelX lblCase1Nom;
        private DevComponents.DotNetBar.Controls.ComboBoxEx comboCase1Nom;
        private DevComponents.DotNetBar.LabelX lblCase1Dat;
        private DevComponents.DotNetBar.Controls.ComboBoxEx comboCase1Dat;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelCase2;
        private DevComponents.DotNetBar.LabelX lblCase2ArbBrp;
        private System.Windows.Forms.NumericUpDown nudCase2ArbBrp;
        private DevComponents.DotNetBar.LabelX lblCase2ArbSjw;
        private System.Windows.Forms.NumericUpDown nudCase2ArbSjw;
        private DevComponents.DotNetBar.LabelX lblCase2ArbTseg1;
        private System.Windows.Forms.NumericUpDown nudCase2ArbTseg1;
        private DevComponents.DotNetBar.LabelX lblCase2ArbTseg2;
        private System.Windows.Forms.NumericUpDown nudCase2ArbTseg2;
        private DevComponents.DotNetBar.LabelX lblCase2DatBrp;
        private System.Windows.Forms.NumericUpDown nudCase2DatBrp;
        private DevComponents.DotNetBar.LabelX lblCase2DatSjw;
        private System.Windows.Forms.NumericUpDown nudCase2DatSjw;
        private DevComponents.DotNetBar.LabelX lblCase2DatTseg1;
        private System.Windows.Forms.NumericUpDown nudCase2DatTseg1;
        private DevComponents.DotNetBar.LabelX lblCase2DatTseg2;
        private System.Windows.Forms.NumericUpDown nudCase2DatTseg2;
        private DevComponents.DotNetBar.LabelX lblCustomResult;
        private DevComponents.DotNetBar.ButtonX btnApply;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// A null host and an index of -1 make every online check fail. No register read starts,
        /// and Apply stops at the connect-and-select-slot message once validation passes.
        /// </summary>
        public NodeBaudRateAdjustForm() : this(null, -1)
        {
        }

        public NodeBaudRateAdjustForm(HostComputer host, int driveIndex)
        {
            InitializeComponent();
            this.host = host;
            this.driveIndex = driveIndex;
        }

        /// <summary>
        /// The order matters. The combos get their items and default selections first, and the
        /// background read is only scheduled, since its values arrive later through BeginInvoke.
        /// Panel visibility then follows the designer's default radio, which is case 1. The preview
        /// comes last and does nothing unless case 2 is selected.
        /// </summary>
        private void NodeBaudRateAdjustForm_Load(object sender, EventArgs e)
        {
            if (TopLevel)
            {
                if (host != null && host.Analyzer != null && host.Analyzer.IsOpen && driveIndex >= 0)
                {
                    Text = Ican.F("ICAN.NodeBaud.Title.OnlineFmt", driveIndex + 1);
                }
                else
                {
                    Text = Ican.T("ICAN.NodeBaud.Title.Offline");
                }
            }
            FillCase1Combos();
            ScheduleCase2TimingReadFromDrive();
            ApplyCasePanelVisibility();
            UpdateCustomTimingPreview();
        }

        /// <summary>在线时后台读取仲裁/数据段寄存器并填入自定义（方式2）控件，不切换当前已选方式。</summary>
        private void ScheduleCase2TimingReadFromDrive()
        {
            // This is the same online condition Apply uses; offline, the case 2 fields keep their
            // designer defaults.
            if (host == null || host.Analyzer == null || !host.Analyzer.IsOpen || driveIndex < 0)
            {
                return;
            }

            HostComputer h = host;
            int di = driveIndex;
            System.Threading.Tasks.Task.Run(delegate
            {
                try
                {
                    // Eight reads, each with first argument 11 and second argument 1 through 8.
                    // The first four carry 2 as third argument and are decoded as words, and the
                    // last four carry 1 and are decoded as bytes. The readList indexes below must
                    // stay aligned with this order.
                    List<DataInfo> readList = new List<DataInfo>
                    {
                        new DataInfo(11, 1, 2),
                        new DataInfo(11, 2, 2),
                        new DataInfo(11, 3, 2),
                        new DataInfo(11, 4, 2),
                        new DataInfo(11, 5, 1),
                        new DataInfo(11, 6, 1),
                        new DataInfo(11, 7, 1),
                        new DataInfo(11, 8, 1)
                    };
                    // A failed read returns silently and nothing on the form changes.
                    if (!h.ReadParameterCurrentValuesEphemeral(di, readList))
                    {
                        return;
                    }
                    ushort p1101, p1102, p1103, p1104;
                    byte p1105, p1106, p1107, p1108;
                    // All eight values must decode or none is applied. A null or short buffer in
                    // any entry abandons the whole update rather than filling only some fields.
                    if (!TryDecodeReadParamWord(readList[0], out p1101) ||
                        !TryDecodeReadParamWord(readList[1], out p1102) ||
                        !TryDecodeReadParamWord(readList[2], out p1103) ||
                        !TryDecodeReadParamWord(readList[3], out p1104) ||
                        !TryDecodeReadParamByte(readList[4], out p1105) ||
                        !TryDecodeReadParamByte(readList[5], out p1106) ||
                        !TryDecodeReadParamByte(readList[6], out p1107) ||
                        !TryDecodeReadParamByte(readList[7], out p1108))
                    {
                        return;
                    }
                    ushort c1101 = p1101, c1102 = p1102, c1103 = p1103, c1104 = p1104;
                    byte c1105 = p1105, c1106 = p1106, c1107 = p1107, c1108 = p1108;
                    // BeginInvoke needs a live window handle, so a form closed during the read
                    // skips posting. The second check inside the delegate covers the form closing
                    // between the post and its run on the UI thread.
                    if (IsDisposed)
                    {
                        return;
                    }
                    BeginInvoke(new Action(delegate
                    {
                        if (IsDisposed)
                        {
                            return;
                        }
                        // Only the numeric fields change, not the selected radio. Each assignment
                        // raises ValueChanged, so while case 2 is showing the preview label
                        // updates by itself.
                        ApplyCase2RegisterValuesToControls(c1101, c1102, c1103, c1104, c1105, c1106, c1107, c1108);
                    }));
                }
                catch (InvalidOperationException)
                {
                    // 线程池中断等
                }
                catch (Exception)
                {
                    // 通讯失败时保持控件默认值
                }
            });
        }

        /// <summary>
        /// Little-endian: BufValue {0x34, 0x12} gives 0x1234 (4660). Bytes past the second are
        /// ignored, and value stays 0 on failure.
        /// </summary>
        private static bool TryDecodeReadParamWord(DataInfo di, out ushort value)
        {
            value = 0;
            byte[] b = di != null ? di.BufValue : null;
            if (b == null || b.Length < 2)
            {
                return false;
            }
            value = (ushort)(b[0] | (b[1] << 8));
            return true;
        }

        /// <summary>
        /// Takes the first byte only. A null DataInfo, a null buffer or an empty buffer returns
        /// false with value 0.
        /// </summary>
        private static bool TryDecodeReadParamByte(DataInfo di, out byte value)
        {
            value = 0;
            byte[] b = di != null ? di.BufValue : null;
            if (b == null || b.Length < 1)
            {
                return false;
            }
            value = b[0];
            return true;
        }

        /// <summary>
        /// The parameter order maps 1101–1104 to the arbitration prescaler, sync width, segment 1
        /// and segment 2, and 1105–1108 to the same four for the data phase. This matches
        /// TryGetCase2Registers and the case 2 builder call.
        /// </summary>
        private void ApplyCase2RegisterValuesToControls(
            ushort p1101, ushort p1102, ushort p1103, ushort p1104,
            byte p1105, byte p1106, byte p1107, byte p1108)
        {
            SetNumericUpDownClamped(nudCase2ArbBrp, p1101);
            SetNumericUpDownClamped(nudCase2ArbSjw, p1102);
            SetNumericUpDownClamped(nudCase2ArbTseg1, p1103);
            SetNumericUpDownClamped(nudCase2ArbTseg2, p1104);
            SetNumericUpDownClamped(nudCase2DatBrp, p1105);
            SetNumericUpDownClamped(nudCase2DatSjw, p1106);
            SetNumericUpDownClamped(nudCase2DatTseg1, p1107);
            SetNumericUpDownClamped(nudCase2DatTseg2, p1108);
        }

        /// <summary>
        /// Assigning NumericUpDown.Value outside Minimum..Maximum throws
        /// ArgumentOutOfRangeException, so drive values are clamped first. A prescaler read as 600
        /// shows 512, and one read as 0 shows 1. The clamped value is what a later Apply sends.
        /// </summary>
        private void SetNumericUpDownClamped(NumericUpDown nud, decimal raw)
        {
            if (nud == null) { return; }
            decimal v = raw;
            if (v < nud.Minimum) { v = nud.Minimum; }
            if (v > nud.Maximum) { v = nud.Maximum; }
            nud.Value = v;
        }

        /// <summary>
        /// Always reports the form as showable, with a null message.
        /// </summary>
        bool IWorkspaceDocumentPreShowValidation.TryValidateBeforeWorkspaceShow(out string unsupportedMessage)
        {
            unsupportedMessage = null;
            return true;
        }

        /// <summary>
        /// The label is trimmed and upper-cased before matching, so " 1m " yields 1000000. Only the
        /// two labels FillCase1Combos adds are accepted, so a new combo item needs a matching case
        /// here.
        /// </summary>
        private static bool TryParseNomBaudLabel(string label, out uint bps)
        {
            bps = 0;
            string s = (label ?? string.Empty).Trim().ToUpperInvariant();
            switch (s)
            {
                case "500K":
                    bps = 500000;
                    return true;
                case "1M":
                    bps = 1000000;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Accepts exactly the four data-phase labels from FillCase1Combos, ignoring case. For
        /// example, "4m" gives 4000000 and "3M" fails.
        /// </summary>
        private static bool TryParseDatBaudLabel(string label, out uint bps)
        {
            bps = 0;
            string s = (label ?? string.Empty).Trim().ToUpperInvariant();
            switch (s)
            {
                case "1M":
                    bps = 1000000;
                    return true;
                case "2M":
                    bps = 2000000;
                    return true;
                case "4M":
                    bps = 4000000;
                    return true;
                case "5M":
                    bps = 5000000;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>将波特率（bit/s）换算为带单位的可读文本。</summary>
        private static string FormatBpsReadable(double bps)
        {
            // The megabit branch starts at 999999 rather than 1e6, so 999999 prints as "1 Mbit/s"
            // because 0.999999 rounds to 1 under "0.###". 1500 gives "1.5 kbit/s" and 250 gives
            // "250 bit/s". Invariant culture keeps the decimal point whatever the locale.
            if (bps >= 999999d)
            {
                return (bps / 1e6).ToString("0.###", CultureInfo.InvariantCulture) + " Mbit/s";
            }
            if (bps >= 1000d)
            {
                return (bps / 1e3).ToString("0.###", CultureInfo.InvariantCulture) + " kbit/s";
            }
            return bps.ToString("0.##", CultureInfo.InvariantCulture) + " bit/s";
        }

        /// <summary>
        /// 结算结果的紧凑展示：优先对齐 500K/1M/2M/4M/5M 等名义档位（±1.2%），否则回退原始 bit/s 单位换算。
        /// </summary>
        private static string FormatBpsDisplayShorthand(double bps)
        {
            // Zero or negative rates show a dash instead of a figure.
            if (bps <= 0d)
            {
                return "—";
            }

            // A relative tolerance of 1.2% is checked against each nominal rate. 1010000 is 1%
            // from 1M and shows "1M", while 1020000 is 2% away, matches nothing and falls through
            // to "1.02 Mbit/s". The bands do not overlap, so the order of the tests does not
            // change the result.
            const double tol = 0.012d;
            if (Math.Abs(bps - 500000d) / 500000d < tol)
            {
                return "500K";
            }
            if (Math.Abs(bps - 1000000d) / 1000000d < tol)
            {
                return "1M";
            }
            if (Math.Abs(bps - 2000000d) / 2000000d < tol)
            {
                return "2M";
            }
            if (Math.Abs(bps - 4000000d) / 4000000d < tol)
            {
                return "4M";
            }
            if (Math.Abs(bps - 5000000d) / 5000000d < tol)
            {
                return "5M";
            }

            return FormatBpsReadable(bps);
        }

        private void FillCase1Combos()
        {
            // Clearing first means a repeat call adds no duplicate items. The defaults are 1M
            // nominal (index 1) and 1M data (index 0). The item text is what TryBuildDataField
            // parses.
            comboCase1Nom.Items.Clear();
            comboCase1Nom.Items.Add("500K");
            comboCase1Nom.Items.Add("1M");
            comboCase1Nom.SelectedIndex = 1;

            comboCase1Dat.Items.Clear();
            comboCase1Dat.Items.Add("1M");
            comboCase1Dat.Items.Add("2M");
            comboCase1Dat.Items.Add("4M");
            comboCase1Dat.Items.Add("5M");
            comboCase1Dat.SelectedIndex = 0;
        }

        /// <summary>
        /// Fires for both the radio losing the check and the one gaining it, so one switch runs
        /// this twice. Both calls give the same result.
        /// </summary>
        private void RadioCase_CheckedChanged(object sender, EventArgs e)
        {
            ApplyCasePanelVisibility();
            UpdateCustomTimingPreview();
        }

        private void CustomTimingInputs_Changed(object sender, EventArgs e)
        {
            UpdateCustomTimingPreview();
        }

        /// <summary>
        /// Each panel's visibility mirrors its own radio. Only the hint label is null-checked; the
        /// two panels are assumed to exist.
        /// </summary>
        private void ApplyCasePanelVisibility()
        {
            if (lblCase0Hint != null)
            {
                lblCase0Hint.Visible = radioCase0.Checked;
            }

            tableLayoutPanelCase1.Visible = radioCase1.Checked;
            tableLayoutPanelCase2.Visible = radioCase2.Checked;
        }

        private void UpdateCustomTimingPreview()
        {
            // Returns early when case 2 is not selected. The label then keeps the text from the
            // last time case 2 was showing, until reselecting case 2 recomputes it.
            if (lblCustomResult == null || !radioCase2.Checked)
            {
                return;
            }

            double nomBps, nomSp, datBps, datSp;
            string err;
            ushort p1101, p1102, p1103, p1104;
            byte p1105, p1106, p1107, p1108;
            if (!TryGetCase2Registers(out p1101, out p1102, out p1103, out p1104,
                    out p1105, out p1106, out p1107, out p1108,
                    out nomBps, out nomSp, out datBps, out datSp, out err))
            {
                // Invalid input shows the localized validation message in place of the preview.
                lblCustomResult.Text = string.IsNullOrEmpty(err) ? "—" : err;
                return;
            }

            // A rate near a nominal value is shown in shorthand such as "1M", and sample points
            // are shown with one decimal place.
            lblCustomResult.Text = Ican.F("ICAN.NodeBaud.PreviewFmt",
                FormatBpsDisplayShorthand(nomBps),
                nomSp.ToString("0.0", CultureInfo.InvariantCulture),
                FormatBpsDisplayShorthand(datBps),
                datSp.ToString("0.0", CultureInfo.InvariantCulture));
        }

        private bool TryGetCase2Registers(
            out ushort p1101, out ushort p1102, out ushort p1103, out ushort p1104,
            out byte p1105, out byte p1106, out byte p1107, out byte p1108,
            out double nomBpsAchieved, out double nomSamplePct,
            out double datBpsAchieved, out double datSamplePct,
            out string errorMessage)
        {
            p1101 = p1102 = p1103 = p1104 = 0;
            p1105 = p1106 = p1107 = p1108 = 0;
            nomBpsAchieved = nomSamplePct = datBpsAchieved = datSamplePct = 0;
            errorMessage = null;

            // Only the first and last fields are null-checked before all eight are read.
            if (nudCase2ArbBrp == null || nudCase2DatTseg2 == null)
            {
                errorMessage = Ican.T("ICAN.NodeBaud.Err.NotInitialized");
                return false;
            }

            // The decimal-to-int cast truncates, but the fields use the default of zero decimal
            // places, so their values are whole numbers.
            int nomBrp = (int)nudCase2ArbBrp.Value;
            int nomSjw = (int)nudCase2ArbSjw.Value;
            int nomT1 = (int)nudCase2ArbTseg1.Value;
            int nomT2 = (int)nudCase2ArbTseg2.Value;
            int datBrp = (int)nudCase2DatBrp.Value;
            int datSjw = (int)nudCase2DatSjw.Value;
            int datT1 = (int)nudCase2DatTseg1.Value;
            int datT2 = (int)nudCase2DatTseg2.Value;

            // These ranges equal each field's Minimum and Maximum from InitializeComponent, so
            // they fail only if those limits change. They also keep the later casts lossless,
            // since arbitration values fit a ushort and data values, at most 32, fit a byte.
            // Checks run in order and the first failure's message is returned.
            if (nomBrp < 1 || nomBrp > 512)
            {
                errorMessage = Ican.T("ICAN.NodeBaud.Err.ArbPrescaler");
                return false;
            }
            if (nomSjw < 1 || nomSjw > 128)
            {
                errorMessage = Ican.T("ICAN.NodeBaud.Err.ArbSyncWidth");
                return false;
            }
            if (nomT1 < 1 || nomT1 > 256 || nomT2 < 1 || nomT2 > 128)
            {
                errorMessage = Ican.T("ICAN.NodeBaud.Err.ArbSegments");
                return false;
            }
            if (datBrp < 1 || datBrp > 32)
            {
                errorMessage = Ican.T("ICAN.NodeBaud.Err.DataPrescaler");
                return false;
            }
            if (datSjw < 1 || datSjw > 16)
            {
                errorMessage = Ican.T("ICAN.NodeBaud.Err.DataSyncWidth");
                return false;
            }
            if (datT1 < 1 || datT1 > 32 || datT2 < 1 || datT2 > 16)
            {
                errorMessage = Ican.T("ICAN.NodeBaud.Err.DataSegments");
                return false;
            }

            p1101 = (ushort)nomBrp;
            p1102 = (ushort)nomSjw;
            p1103 = (ushort)nomT1;
            p1104 = (ushort)nomT2;
            p1105 = (byte)datBrp;
            p1106 = (byte)datSjw;
            p1107 = (byte)datT1;
            p1108 = (byte)datT2;

            // Bit rates and sample points come from NodeBaudCase2TimingResolver from prescaler and
            // segments only. Sync width is not passed to it, so it does not affect the preview or
            // the sample-point warning.
            nomBpsAchieved = NodeBaudCase2TimingResolver.ComputeBitRateBps(p1101, nomT1, nomT2);
            nomSamplePct = NodeBaudCase2TimingResolver.ComputeSamplePointPercent(nomT1, nomT2);
            datBpsAchieved = NodeBaudCase2TimingResolver.ComputeBitRateBps((ushort)datBrp, datT1, datT2);
            datSamplePct = NodeBaudCase2TimingResolver.ComputeSamplePointPercent(datT1, datT2);

            // A non-positive computed rate fails the whole set, even though every field was in
            // range.
            if (nomBpsAchieved <= 0 || datBpsAchieved <= 0)
            {
                errorMessage = Ican.T("ICAN.NodeBaud.Err.InvalidBaudFromTiming");
                return false;
            }

            return true;
        }

        private bool TryBuildDataField(out byte[] dataField, out string errorMessage)
        {
            dataField = null;
            errorMessage = null;

            // Any exception from the payload builders or encoders becomes the error message
            // instead of reaching the click handler.
            try
            {
                // The radios are tested in the order 0, 1, 2. They share one container, so at most
                // one is checked, and none checked ends with the select-mode error.
                if (radioCase0.Checked)
                {
                    dataField = NodeProtocolPayload.BuildModifyNodeBaudCase0DataField();
                    return true;
                }

                if (radioCase1.Checked)
                {
                    if (comboCase1Nom.SelectedItem == null || comboCase1Dat.SelectedItem == null)
                    {
                        errorMessage = Ican.T("ICAN.NodeBaud.Err.SelectNominalRates");
                        return false;
                    }

                    uint nomBps, datBps;
                    if (!TryParseNomBaudLabel(comboCase1Nom.SelectedItem.ToString(), out nomBps) ||
                        !TryParseDatBaudLabel(comboCase1Dat.SelectedItem.ToString(), out datBps))
                    {
                        errorMessage = Ican.T("ICAN.NodeBaud.Err.ParseNominal");
                        return false;
                    }

                    // The rates are parsed back from the label text and turned into one-byte codes
                    // by the protocol helpers. For example, "1M" and "2M" become 1000000 and
                    // 2000000 before encoding.
                    byte nomCode = NodeProtocolPayload.EncodeModifyNodeBaudNominalArbitrationCode(nomBps);
                    byte datCode = NodeProtocolPayload.EncodeModifyNodeBaudNominalDataPhaseCode(datBps);
                    dataField = NodeProtocolPayload.BuildModifyNodeBaudCase1DataField(nomCode, datCode);
                    return true;
                }

                if (radioCase2.Checked)
                {
                    ushort p1101, p1102, p1103, p1104;
                    byte p1105, p1106, p1107, p1108;
                    double achNom, spNom, achDat, spDat;
                    string err;
                    // Recomputes and revalidates from the current field values, so the packed
                    // registers are exactly the ones that were checked. An error with no message
                    // falls back to the generic solve text.
                    if (!TryGetCase2Registers(out p1101, out p1102, out p1103, out p1104,
                            out p1105, out p1106, out p1107, out p1108,
                            out achNom, out spNom, out achDat, out spDat, out err))
                    {
                        errorMessage = err ?? Ican.T("ICAN.NodeBaud.Err.CustomTimingSolve");
                        return false;
                    }

                    dataField = NodeProtocolPayload.BuildModifyNodeBaudCase2DataField(
                        p1101, p1102, p1103, p1104,
                        p1105, p1106, p1107, p1108);
                    return true;
                }

                errorMessage = Ican.T("ICAN.NodeBaud.Err.SelectMode");
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // Case 2 is validated here first, so an invalid set or a low sample point stops before
            // anything is built. TryBuildDataField repeats the same validation.
            if (radioCase2.Checked)
            {
                ushort cp1, cp2, cp3, cp4;
                byte cp5, cp6, cp7, cp8;
                double nomBpsAchieved, nomSamplePct, datBpsAchieved, datSamplePct;
                string cerr;
                if (!TryGetCase2Registers(out cp1, out cp2, out cp3, out cp4, out cp5, out cp6, out cp7, out cp8, out nomBpsAchieved, out nomSamplePct, out datBpsAchieved, out datSamplePct, out cerr))
                {
                    MessageBox.Show(this, string.IsNullOrEmpty(cerr) ? Ican.T("ICAN.NodeBaud.Err.CustomInvalid") : cerr, Ican.T("ICAN.NodeBaud.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // A sample point below 80% in either phase asks for confirmation, with No as the
                // default button. Any answer other than Yes cancels.
                if (nomSamplePct < 80d || datSamplePct < 80d)
                {
                    DialogResult dr = MessageBox.Show(this,
                        Ican.T("ICAN.NodeBaud.Warn.LowSamplePoint"),
                        Ican.T("ICAN.NodeBaud.Caption"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button2);
                    if (dr != DialogResult.Yes)
                    {
                        return;
                    }
                }
            }

            byte[] modifyDataField;
            string buildError;
            if (!TryBuildDataField(out modifyDataField, out buildError))
            {
                MessageBox.Show(this, buildError ?? Ican.T("ICAN.NodeBaud.Err.PackFail"), Ican.T("ICAN.NodeBaud.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The connection is checked only after the data field builds, so an offline user still
            // sees input errors first.
            if (host == null || host.Analyzer == null || !host.Analyzer.IsOpen || driveIndex < 0)
            {
                MessageBox.Show(this, Ican.T("ICAN.NodeBaud.Msg.ConnectAndSlot"), Ican.T("ICAN.NodeBaud.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                // resultPost is the code reported back. On failure, 0xFF selects the timeout text,
                // and any other value is shown through the result format.
                bool ok = host.ModifyNodeBaud(driveIndex, modifyDataField, out byte resultPost);
                if (!ok)
                {
                    string resultText = resultPost == 0xFF
                        ? Ican.T("ICAN.NodeBaud.Msg.IncompleteTimeoutFmt")
                        : Ican.F("ICAN.NodeBaud.Msg.SetResultFmt", resultPost);
                    MessageBox.Show(this, Ican.T("ICAN.NodeBaud.Msg.NotCompletedPrefix") + resultText, Ican.T("ICAN.NodeBaud.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                MessageBox.Show(this,
                    Ican.T("ICAN.NodeBaud.Msg.Success"),
                    Ican.T("ICAN.NodeBaud.Caption"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Ican.T("ICAN.NodeBaud.Caption"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Disposes the designer container on explicit disposal, then lets the base form release
        /// its controls.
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
        /// A 3-column main table holds the mode label, radio strip and Apply button in row 0, with
        /// the case 0 hint and the case 1 and case 2 panels spanning all columns below. radioCase1
        /// starts checked, and the hint and case 2 panel start hidden. Each numeric field gets its
        /// range and default (for example arbitration segments 63 and 16, data segments 15 and 4)
        /// before its ValueChanged is wired, so the defaults fire no preview.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.lblMode = new DevComponents.DotNetBar.LabelX();
            this.flowLayoutPanelCaseRadios = new System.Windows.Forms.FlowLayoutPanel();
            this.radioCase0 = new System.Windows.Forms.RadioButton();
            this.radioCase1 = new System.Windows.Forms.RadioButton();
            this.radioCase2 = new System.Windows.Forms.RadioButton();
            this.btnApply = new DevComponents.DotNetBar.ButtonX();
            this.lblCase0Hint = new DevComponents.DotNetBar.LabelX();
            this.tableLayoutPanelCase1 = new System.Windows.Forms.TableLayoutPanel();
            this.lblCase1Nom = new DevComponents.DotNetBar.LabelX();
            this.comboCase1Nom = new DevComponents.DotNetBar.Controls.ComboBoxEx();
            this.lblCase1Dat = new DevComponents.DotNetBar.LabelX();
            this.comboCase1Dat = new DevComponents.DotNetBar.Controls.ComboBoxEx();
            this.tableLayoutPanelCase2 = new System.Windows.Forms.TableLayoutPanel();
            this.lblCase2ArbBrp = new DevComponents.DotNetBar.LabelX();
            this.nudCase2ArbBrp = new System.Windows.Forms.NumericUpDown();
            this.lblCase2ArbSjw = new DevComponents.DotNetBar.LabelX();
            this.nudCase2ArbSjw = new System.Windows.Forms.NumericUpDown();
            this.lblCase2ArbTseg1 = new DevComponents.DotNetBar.LabelX();
            this.nudCase2ArbTseg1 = new System.Windows.Forms.NumericUpDown();
            this.lblCase2ArbTseg2 = new DevComponents.DotNetBar.LabelX();
            this.nudCase2ArbTseg2 = new System.Windows.Forms.NumericUpDown();
            this.lblCase2DatBrp = new DevComponents.DotNetBar.LabelX();
            this.nudCase2DatBrp = new System.Windows.Forms.NumericUpDown();
            this.lblCase2DatSjw = new DevComponents.DotNetBar.LabelX();
            this.nudCase2DatSjw = new System.Windows.Forms.NumericUpDown();
            this.lblCase2DatTseg1 = new DevComponents.DotNetBar.LabelX();
            this.nudCase2DatTseg1 = new System.Windows.Forms.NumericUpDown();
            this.lblCase2DatTseg2 = new DevComponents.DotNetBar.LabelX();
            this.nudCase2DatTseg2 = new System.Windows.Forms.NumericUpDown();
            this.lblCustomResult = new DevComponents.DotNetBar.LabelX();

            this.tableLayoutPanelMain.SuspendLayout();
            this.flowLayoutPanelCaseRadios.SuspendLayout();
            this.tableLayoutPanelCase1.SuspendLayout();
            this.tableLayoutPanelCase2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2ArbBrp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2ArbSjw)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2ArbTseg1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2ArbTseg2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2DatBrp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2DatSjw)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2DatTseg1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2DatTseg2)).BeginInit();
            this.SuspendLayout();

            this.tableLayoutPanelMain.ColumnCount = 3;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelMain.Controls.Add(this.lblMode, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.flowLayoutPanelCaseRadios, 1, 0);
            this.tableLayoutPanelMain.Controls.Add(this.btnApply, 2, 0);
            this.tableLayoutPanelMain.Controls.Add(this.lblCase0Hint, 0, 1);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelCase1, 0, 2);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelCase2, 0, 3);
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
            this.tableLayoutPanelMain.Padding = new System.Windows.Forms.Padding(3);
            this.tableLayoutPanelMain.RowCount = 4;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(434, 382);
            this.tableLayoutPanelMain.TabIndex = 0;

            this.lblMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblMode.AutoSize = true;
            this.lblMode.Location = new System.Drawing.Point(9, 15);
            this.lblMode.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.lblMode.Name = "lblMode";
            this.lblMode.Size = new System.Drawing.Size(65, 12);
            this.lblMode.TabIndex = 0;
            this.lblMode.Text = "修改方式：";
            this.lblMode.TextLineAlignment = System.Drawing.StringAlignment.Center;
            this.lblMode.TextAlignment = System.Drawing.StringAlignment.Near;

            this.flowLayoutPanelCaseRadios.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.flowLayoutPanelCaseRadios.AutoSize = true;
            this.flowLayoutPanelCaseRadios.Controls.Add(this.radioCase0);
            this.flowLayoutPanelCaseRadios.Controls.Add(this.radioCase1);
            this.flowLayoutPanelCaseRadios.Controls.Add(this.radioCase2);
            this.flowLayoutPanelCaseRadios.Location = new System.Drawing.Point(80, 10);
            this.flowLayoutPanelCaseRadios.Name = "flowLayoutPanelCaseRadios";
            this.flowLayoutPanelCaseRadios.Size = new System.Drawing.Size(183, 22);
            this.flowLayoutPanelCaseRadios.TabIndex = 2;
            this.flowLayoutPanelCaseRadios.WrapContents = false;

            this.radioCase0.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radioCase0.AutoSize = true;
            this.radioCase0.Location = new System.Drawing.Point(3, 3);
            this.radioCase0.Margin = new System.Windows.Forms.Padding(3, 3, 9, 3);
            this.radioCase0.Name = "radioCase0";
            this.radioCase0.Size = new System.Drawing.Size(47, 16);
            this.radioCase0.TabIndex = 0;
            this.radioCase0.TabStop = true;
            this.radioCase0.Text = "默认";
            this.radioCase0.CheckedChanged += new System.EventHandler(this.RadioCase_CheckedChanged);

            this.radioCase1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radioCase1.AutoSize = true;
            this.radioCase1.Checked = true;
            this.radioCase1.Location = new System.Drawing.Point(62, 3);
            this.radioCase1.Margin = new System.Windows.Forms.Padding(3, 3, 9, 3);
            this.radioCase1.Name = "radioCase1";
            this.radioCase1.Size = new System.Drawing.Size(47, 16);
            this.radioCase1.TabIndex = 1;
            this.radioCase1.TabStop = true;
            this.radioCase1.Text = "标称";
            this.radioCase1.CheckedChanged += new System.EventHandler(this.RadioCase_CheckedChanged);

            this.radioCase2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.radioCase2.AutoSize = true;
            this.radioCase2.Location = new System.Drawing.Point(121, 3);
            this.radioCase2.Name = "radioCase2";
            this.radioCase2.Size = new System.Drawing.Size(59, 16);
            this.radioCase2.TabIndex = 2;
            this.radioCase2.Text = "自定义";
            this.radioCase2.CheckedChanged += new System.EventHandler(this.RadioCase_CheckedChanged);

            this.btnApply.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btnApply.AutoSize = true;
            this.btnApply.Location = new System.Drawing.Point(353, 6);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 30);
            this.btnApply.TabIndex = 3;
            this.btnApply.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnApply.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueWithBackground;
            this.btnApply.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.btnApply.Text = "下发";
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);

            this.lblCase0Hint.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCase0Hint.AutoSize = true;
            this.tableLayoutPanelMain.SetColumnSpan(this.lblCase0Hint, 3);
            this.lblCase0Hint.Location = new System.Drawing.Point(9, 42);
            this.lblCase0Hint.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.lblCase0Hint.Name = "lblCase0Hint";
            this.lblCase0Hint.Size = new System.Drawing.Size(419, 24);
            this.lblCase0Hint.TabIndex = 3;
            this.lblCase0Hint.Text = "选择「默认」时：仲裁段与数据段均为 1M（由驱动器内部恢复为出厂默认位时序）。";
            this.lblCase0Hint.Visible = false;

            this.tableLayoutPanelCase1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tableLayoutPanelCase1.AutoSize = true;
            this.tableLayoutPanelCase1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelCase1.ColumnCount = 2;
            this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelCase1, 3);
            this.tableLayoutPanelCase1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelCase1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableLayoutPanelCase1.Controls.Add(this.lblCase1Nom, 0, 0);
            this.tableLayoutPanelCase1.Controls.Add(this.comboCase1Nom, 1, 0);
            this.tableLayoutPanelCase1.Controls.Add(this.lblCase1Dat, 0, 1);
            this.tableLayoutPanelCase1.Controls.Add(this.comboCase1Dat, 1, 1);
            this.tableLayoutPanelCase1.Location = new System.Drawing.Point(6, 72);
            this.tableLayoutPanelCase1.Name = "tableLayoutPanelCase1";
            this.tableLayoutPanelCase1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.tableLayoutPanelCase1.RowCount = 2;
            this.tableLayoutPanelCase1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCase1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCase1.Size = new System.Drawing.Size(422, 55);
            this.tableLayoutPanelCase1.TabIndex = 4;

            this.lblCase1Nom.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCase1Nom.AutoSize = true;
            this.lblCase1Nom.Location = new System.Drawing.Point(3, 7);
            this.lblCase1Nom.Margin = new System.Windows.Forms.Padding(3);
            this.lblCase1Nom.Name = "lblCase1Nom";
            this.lblCase1Nom.Size = new System.Drawing.Size(53, 12);
            this.lblCase1Nom.TabIndex = 0;
            this.lblCase1Nom.Text = "仲裁段：";
            this.lblCase1Nom.TextLineAlignment = System.Drawing.StringAlignment.Center;
            this.lblCase1Nom.TextAlignment = System.Drawing.StringAlignment.Near;

            this.comboCase1Nom.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.comboCase1Nom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboCase1Nom.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.comboCase1Nom.FormattingEnabled = true;
            this.comboCase1Nom.Location = new System.Drawing.Point(62, 3);
            this.comboCase1Nom.Name = "comboCase1Nom";
            this.comboCase1Nom.Size = new System.Drawing.Size(357, 20);
            this.comboCase1Nom.TabIndex = 1;

            this.lblCase1Dat.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCase1Dat.AutoSize = true;
            this.lblCase1Dat.Location = new System.Drawing.Point(3, 33);
            this.lblCase1Dat.Margin = new System.Windows.Forms.Padding(3);
            this.lblCase1Dat.Name = "lblCase1Dat";
            this.lblCase1Dat.Size = new System.Drawing.Size(53, 12);
            this.lblCase1Dat.TabIndex = 2;
            this.lblCase1Dat.Text = "数据段：";
            this.lblCase1Dat.TextLineAlignment = System.Drawing.StringAlignment.Center;
            this.lblCase1Dat.TextAlignment = System.Drawing.StringAlignment.Near;

            this.comboCase1Dat.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.comboCase1Dat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboCase1Dat.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
            this.comboCase1Dat.FormattingEnabled = true;
            this.comboCase1Dat.Location = new System.Drawing.Point(62, 29);
            this.comboCase1Dat.Name = "comboCase1Dat";
            this.comboCase1Dat.Size = new System.Drawing.Size(357, 20);
            this.comboCase1Dat.TabIndex = 3;

            this.tableLayoutPanelCase2.AutoSize = true;
            this.tableLayoutPanelCase2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelCase2.ColumnCount = 2;
            this.tableLayoutPanelMain.SetColumnSpan(this.tableLayoutPanelCase2, 3);
            this.tableLayoutPanelCase2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelCase2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
            this.tableLayoutPanelCase2.Controls.Add(this.lblCase2ArbBrp, 0, 0);
            this.tableLayoutPanelCase2.Controls.Add(this.nudCase2ArbBrp, 1, 0);
            this.tableLayoutPanelCase2.Controls.Add(this.lblCase2ArbSjw, 0, 1);
            this.tableLayoutPanelCase2.Controls.Add(this.nudCase2ArbSjw, 1, 1);
            this.tableLayoutPanelCase2.Controls.Add(this.lblCase2ArbTseg1, 0, 2);
            this.tableLayoutPanelCase2.Controls.Add(this.nudCase2ArbTseg1, 1, 2);
            this.tableLayoutPanelCase2.Controls.Add(this.lblCase2ArbTseg2, 0, 3);
            this.tableLayoutPanelCase2.Controls.Add(this.nudCase2ArbTseg2, 1, 3);
            this.tableLayoutPanelCase2.Controls.Add(this.lblCase2DatBrp, 0, 4);
            this.tableLayoutPanelCase2.Controls.Add(this.nudCase2DatBrp, 1, 4);
            this.tableLayoutPanelCase2.Controls.Add(this.lblCase2DatSjw, 0, 5);
            this.tableLayoutPanelCase2.Controls.Add(this.nudCase2DatSjw, 1, 5);
            this.tableLayoutPanelCase2.Controls.Add(this.lblCase2DatTseg1, 0, 6);
            this.tableLayoutPanelCase2.Controls.Add(this.nudCase2DatTseg1, 1, 6);
            this.tableLayoutPanelCase2.Controls.Add(this.lblCase2DatTseg2, 0, 7);
            this.tableLayoutPanelCase2.Controls.Add(this.nudCase2DatTseg2, 1, 7);
            this.tableLayoutPanelCase2.Controls.Add(this.lblCustomResult, 0, 8);
            this.tableLayoutPanelCase2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelCase2.Location = new System.Drawing.Point(6, 133);
            this.tableLayoutPanelCase2.Name = "tableLayoutPanelCase2";
            this.tableLayoutPanelCase2.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.tableLayoutPanelCase2.RowCount = 9;
            this.tableLayoutPanelCase2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCase2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCase2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCase2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCase2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCase2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCase2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCase2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCase2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanelCase2.Size = new System.Drawing.Size(422, 243);
            this.tableLayoutPanelCase2.TabIndex = 5;
            this.tableLayoutPanelCase2.Visible = false;

            this.lblCase2ArbBrp.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCase2ArbBrp.AutoSize = true;
            this.lblCase2ArbBrp.Location = new System.Drawing.Point(3, 7);
            this.lblCase2ArbBrp.Margin = new System.Windows.Forms.Padding(3);
            this.lblCase2ArbBrp.Name = "lblCase2ArbBrp";
            this.lblCase2ArbBrp.Size = new System.Drawing.Size(149, 12);
            this.lblCase2ArbBrp.TabIndex = 0;
            this.lblCase2ArbBrp.Text = "仲裁段分频数（1～512）：";
            this.lblCase2ArbBrp.TextLineAlignment = System.Drawing.StringAlignment.Center;
            this.lblCase2ArbBrp.TextAlignment = System.Drawing.StringAlignment.Near;

            this.nudCase2ArbBrp.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.nudCase2ArbBrp.Location = new System.Drawing.Point(170, 3);
            this.nudCase2ArbBrp.Maximum = new decimal(new int[] { 512, 0, 0, 0 });
            this.nudCase2ArbBrp.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2ArbBrp.Name = "nudCase2ArbBrp";
            this.nudCase2ArbBrp.Size = new System.Drawing.Size(249, 21);
            this.nudCase2ArbBrp.TabIndex = 1;
            this.nudCase2ArbBrp.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2ArbBrp.ValueChanged += new System.EventHandler(this.CustomTimingInputs_Changed);

            this.lblCase2ArbSjw.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCase2ArbSjw.AutoSize = true;
            this.lblCase2ArbSjw.Location = new System.Drawing.Point(3, 34);
            this.lblCase2ArbSjw.Margin = new System.Windows.Forms.Padding(3);
            this.lblCase2ArbSjw.Name = "lblCase2ArbSjw";
            this.lblCase2ArbSjw.Size = new System.Drawing.Size(161, 12);
            this.lblCase2ArbSjw.TabIndex = 2;
            this.lblCase2ArbSjw.Text = "仲裁段同步位宽（1～128）：";
            this.lblCase2ArbSjw.TextLineAlignment = System.Drawing.StringAlignment.Center;
            this.lblCase2ArbSjw.TextAlignment = System.Drawing.StringAlignment.Near;

            this.nudCase2ArbSjw.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.nudCase2ArbSjw.Location = new System.Drawing.Point(170, 30);
            this.nudCase2ArbSjw.Maximum = new decimal(new int[] { 128, 0, 0, 0 });
            this.nudCase2ArbSjw.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2ArbSjw.Name = "nudCase2ArbSjw";
            this.nudCase2ArbSjw.Size = new System.Drawing.Size(249, 21);
            this.nudCase2ArbSjw.TabIndex = 3;
            this.nudCase2ArbSjw.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2ArbSjw.ValueChanged += new System.EventHandler(this.CustomTimingInputs_Changed);

            this.lblCase2ArbTseg1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCase2ArbTseg1.AutoSize = true;
            this.lblCase2ArbTseg1.Location = new System.Drawing.Point(3, 61);
            this.lblCase2ArbTseg1.Margin = new System.Windows.Forms.Padding(3);
            this.lblCase2ArbTseg1.Name = "lblCase2ArbTseg1";
            this.lblCase2ArbTseg1.Size = new System.Drawing.Size(161, 12);
            this.lblCase2ArbTseg1.TabIndex = 4;
            this.lblCase2ArbTseg1.Text = "仲裁段时间段 1（1～256）：";
            this.lblCase2ArbTseg1.TextLineAlignment = System.Drawing.StringAlignment.Center;
            this.lblCase2ArbTseg1.TextAlignment = System.Drawing.StringAlignment.Near;

            this.nudCase2ArbTseg1.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.nudCase2ArbTseg1.Location = new System.Drawing.Point(170, 57);
            this.nudCase2ArbTseg1.Maximum = new decimal(new int[] { 256, 0, 0, 0 });
            this.nudCase2ArbTseg1.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2ArbTseg1.Name = "nudCase2ArbTseg1";
            this.nudCase2ArbTseg1.Size = new System.Drawing.Size(249, 21);
            this.nudCase2ArbTseg1.TabIndex = 5;
            this.nudCase2ArbTseg1.Value = new decimal(new int[] { 63, 0, 0, 0 });
            this.nudCase2ArbTseg1.ValueChanged += new System.EventHandler(this.CustomTimingInputs_Changed);

            this.lblCase2ArbTseg2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCase2ArbTseg2.AutoSize = true;
            this.lblCase2ArbTseg2.Location = new System.Drawing.Point(3, 88);
            this.lblCase2ArbTseg2.Margin = new System.Windows.Forms.Padding(3);
            this.lblCase2ArbTseg2.Name = "lblCase2ArbTseg2";
            this.lblCase2ArbTseg2.Size = new System.Drawing.Size(161, 12);
            this.lblCase2ArbTseg2.TabIndex = 6;
            this.lblCase2ArbTseg2.Text = "仲裁段时间段 2（1～128）：";
            this.lblCase2ArbTseg2.TextLineAlignment = System.Drawing.StringAlignment.Center;
            this.lblCase2ArbTseg2.TextAlignment = System.Drawing.StringAlignment.Near;

            this.nudCase2ArbTseg2.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.nudCase2ArbTseg2.Location = new System.Drawing.Point(170, 84);
            this.nudCase2ArbTseg2.Maximum = new decimal(new int[] { 128, 0, 0, 0 });
            this.nudCase2ArbTseg2.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2ArbTseg2.Name = "nudCase2ArbTseg2";
            this.nudCase2ArbTseg2.Size = new System.Drawing.Size(249, 21);
            this.nudCase2ArbTseg2.TabIndex = 7;
            this.nudCase2ArbTseg2.Value = new decimal(new int[] { 16, 0, 0, 0 });
            this.nudCase2ArbTseg2.ValueChanged += new System.EventHandler(this.CustomTimingInputs_Changed);

            this.lblCase2DatBrp.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCase2DatBrp.AutoSize = true;
            this.lblCase2DatBrp.Location = new System.Drawing.Point(3, 115);
            this.lblCase2DatBrp.Margin = new System.Windows.Forms.Padding(3);
            this.lblCase2DatBrp.Name = "lblCase2DatBrp";
            this.lblCase2DatBrp.Size = new System.Drawing.Size(143, 12);
            this.lblCase2DatBrp.TabIndex = 8;
            this.lblCase2DatBrp.Text = "数据段分频数（1～32）：";
            this.lblCase2DatBrp.TextLineAlignment = System.Drawing.StringAlignment.Center;
            this.lblCase2DatBrp.TextAlignment = System.Drawing.StringAlignment.Near;

            this.nudCase2DatBrp.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.nudCase2DatBrp.Location = new System.Drawing.Point(170, 111);
            this.nudCase2DatBrp.Maximum = new decimal(new int[] { 32, 0, 0, 0 });
            this.nudCase2DatBrp.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2DatBrp.Name = "nudCase2DatBrp";
            this.nudCase2DatBrp.Size = new System.Drawing.Size(249, 21);
            this.nudCase2DatBrp.TabIndex = 9;
            this.nudCase2DatBrp.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2DatBrp.ValueChanged += new System.EventHandler(this.CustomTimingInputs_Changed);

            this.lblCase2DatSjw.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCase2DatSjw.AutoSize = true;
            this.lblCase2DatSjw.Location = new System.Drawing.Point(3, 142);
            this.lblCase2DatSjw.Margin = new System.Windows.Forms.Padding(3);
            this.lblCase2DatSjw.Name = "lblCase2DatSjw";
            this.lblCase2DatSjw.Size = new System.Drawing.Size(155, 12);
            this.lblCase2DatSjw.TabIndex = 10;
            this.lblCase2DatSjw.Text = "数据段同步位宽（1～16）：";
            this.lblCase2DatSjw.TextLineAlignment = System.Drawing.StringAlignment.Center;
            this.lblCase2DatSjw.TextAlignment = System.Drawing.StringAlignment.Near;

            this.nudCase2DatSjw.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.nudCase2DatSjw.Location = new System.Drawing.Point(170, 138);
            this.nudCase2DatSjw.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.nudCase2DatSjw.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2DatSjw.Name = "nudCase2DatSjw";
            this.nudCase2DatSjw.Size = new System.Drawing.Size(249, 21);
            this.nudCase2DatSjw.TabIndex = 11;
            this.nudCase2DatSjw.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2DatSjw.ValueChanged += new System.EventHandler(this.CustomTimingInputs_Changed);

            this.lblCase2DatTseg1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCase2DatTseg1.AutoSize = true;
            this.lblCase2DatTseg1.Location = new System.Drawing.Point(3, 169);
            this.lblCase2DatTseg1.Margin = new System.Windows.Forms.Padding(3);
            this.lblCase2DatTseg1.Name = "lblCase2DatTseg1";
            this.lblCase2DatTseg1.Size = new System.Drawing.Size(155, 12);
            this.lblCase2DatTseg1.TabIndex = 12;
            this.lblCase2DatTseg1.Text = "数据段时间段 1（1～32）：";
            this.lblCase2DatTseg1.TextLineAlignment = System.Drawing.StringAlignment.Center;
            this.lblCase2DatTseg1.TextAlignment = System.Drawing.StringAlignment.Near;

            this.nudCase2DatTseg1.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.nudCase2DatTseg1.Location = new System.Drawing.Point(170, 165);
            this.nudCase2DatTseg1.Maximum = new decimal(new int[] { 32, 0, 0, 0 });
            this.nudCase2DatTseg1.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2DatTseg1.Name = "nudCase2DatTseg1";
            this.nudCase2DatTseg1.Size = new System.Drawing.Size(249, 21);
            this.nudCase2DatTseg1.TabIndex = 13;
            this.nudCase2DatTseg1.Value = new decimal(new int[] { 15, 0, 0, 0 });
            this.nudCase2DatTseg1.ValueChanged += new System.EventHandler(this.CustomTimingInputs_Changed);

            this.lblCase2DatTseg2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lblCase2DatTseg2.AutoSize = true;
            this.lblCase2DatTseg2.Location = new System.Drawing.Point(3, 196);
            this.lblCase2DatTseg2.Margin = new System.Windows.Forms.Padding(3);
            this.lblCase2DatTseg2.Name = "lblCase2DatTseg2";
            this.lblCase2DatTseg2.Size = new System.Drawing.Size(155, 12);
            this.lblCase2DatTseg2.TabIndex = 14;
            this.lblCase2DatTseg2.Text = "数据段时间段 2（1～16）：";
            this.lblCase2DatTseg2.TextLineAlignment = System.Drawing.StringAlignment.Center;
            this.lblCase2DatTseg2.TextAlignment = System.Drawing.StringAlignment.Near;

            this.nudCase2DatTseg2.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.nudCase2DatTseg2.Location = new System.Drawing.Point(170, 192);
            this.nudCase2DatTseg2.Maximum = new decimal(new int[] { 16, 0, 0, 0 });
            this.nudCase2DatTseg2.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCase2DatTseg2.Name = "nudCase2DatTseg2";
            this.nudCase2DatTseg2.Size = new System.Drawing.Size(249, 21);
            this.nudCase2DatTseg2.TabIndex = 15;
            this.nudCase2DatTseg2.Value = new decimal(new int[] { 4, 0, 0, 0 });
            this.nudCase2DatTseg2.ValueChanged += new System.EventHandler(this.CustomTimingInputs_Changed);

            this.lblCustomResult.AutoSize = true;
            this.tableLayoutPanelCase2.SetColumnSpan(this.lblCustomResult, 2);
            this.lblCustomResult.Location = new System.Drawing.Point(3, 219);
            this.lblCustomResult.Margin = new System.Windows.Forms.Padding(3);
            this.lblCustomResult.Name = "lblCustomResult";
            this.lblCustomResult.Size = new System.Drawing.Size(17, 12);
            this.lblCustomResult.TabIndex = 16;
            this.lblCustomResult.Text = "—";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(440, 388);
            this.MinimizeBox = false;
            this.Controls.Add(this.tableLayoutPanelMain);
            this.Name = "NodeBaudRateAdjustForm";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "波特率调整";
            this.Load += new System.EventHandler(this.NodeBaudRateAdjustForm_Load);

            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelMain.PerformLayout();
            this.flowLayoutPanelCaseRadios.ResumeLayout(false);
            this.flowLayoutPanelCaseRadios.PerformLayout();
            this.tableLayoutPanelCase1.ResumeLayout(false);
            this.tableLayoutPanelCase1.PerformLayout();
            this.tableLayoutPanelCase2.ResumeLayout(false);
            this.tableLayoutPanelCase2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2ArbBrp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2ArbSjw)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2ArbTseg1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2ArbTseg2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2DatBrp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2DatSjw)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2DatTseg1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCase2DatTseg2)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
