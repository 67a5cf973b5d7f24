/*
 * Runs the waveform page end to end on the UI thread against the simulated drive. It opens the
 * page from the main form, sets two capture channels and a trigger, turns the motor and captures
 * until the page stops, then saves a CSV, checks the merge rule and loads the file back. Finally
 * it applies the settings dialog and checks that the UI state survives closing and reopening the
 * tab. Workbench reaches private fields and handlers by their names, so renaming any of them
 * breaks this test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Wave;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.Lib;
using Bravevia.IMotion.Tests.BoardTest;
using Bravevia.IMotion.Tests.Drive;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Xunit;

namespace Bravevia.IMotion.Tests.Wave
{
    /// <summary>
    /// The waveform page opened from MainForm's handler against the simulated drive: two channels and a trigger, live
    /// capture of a turning motor, CSV saved and loaded back, the settings dialog applied, the drive remembered.
    /// </summary>
    [Collection(SimulatedDrive.Collection)]
    public class WaveFormJobTests
    {
        [Fact]
        public void Waveform_CapturesSavesLoadsAndAppliesSettings() => Workbench.OnUiThread(() =>
        {
            // A new file name each run; the file is deleted only if every assert before the end
            // passes.
            var csv = Path.Combine(Path.GetTempPath(), "wave-" + Guid.NewGuid().ToString("N") + ".csv");
            using (var wb = new Workbench())
            {
                Workbench.Click(wb.Main, "btnWaveform_Click");
                var form = wb.Hosted<WaveForm>();
                Assert.NotNull(form);
                var chk = Workbench.Get<CheckBoxX[]>(form, "chkCap");
                var addr = Workbench.Get<TextBoxX[]>(form, "txtCapAddr");
                var fmt = Workbench.Get<ComboBoxEx[]>(form, "cmbCapFmt");
                // Unchecks every channel so that only the two set below are captured.
                for (int i = 0; i < chk.Length; i++) chk[i].Checked = false;
                chk[0].Checked = true; addr[0].Text = "0xFF000005"; fmt[0].SelectedIndex = 0;   // speed, INT16
                chk[1].Checked = true; addr[1].Text = "0xFF000007"; fmt[1].SelectedIndex = 0;   // torque, INT16
                Workbench.Get<CheckBoxX>(form, "chkEnableTrigger").Checked = true;
                Workbench.Get<ComboBoxEx>(form, "cmbTrigMode").SelectedIndex = 1;             // trigger A
                Workbench.Get<TextBoxX[]>(form, "txtTrigObject")[0].Text = "0xFF000005";
                Workbench.Get<NumericUpDown>(form, "numSamplePeriod").Value = 40;
                Workbench.Get<CheckBoxX>(form, "chkLimitAcquirePoints").Checked = true;
                // With the limit on, capture ends by itself after about 3000 points.
                Workbench.Get<NumericUpDown>(form, "numLimitAcquirePoints").Value = 3000;

                // The motor is turning at 1500 before the capture starts, so the speed channel
                // records a curve.
                Assert.True(wb.Sim.Host.SpeedControl(0, 1, new[] { 1500, 50, 50 }));
                Workbench.Click(form, "btnStart_Click");
                // Pumps UI messages until the private capturing flag clears; the point limit is
                // what ends the capture.
                Assert.True(Workbench.Pump(() => !Workbench.Get<bool>(form, "capturing"), 60), "capture did not stop");
                wb.Sim.Host.SpeedControl(0, 0, new[] { 0, 50, 50 });
                var chart = Workbench.Get<_ChartXy>(form, "chartXy");
                var series = chart._ChartSeries;
                Assert.Equal(2, series.Count);
                int points = series[0].RawDatas.Count;
                // The range allows up to 100 points above the limit.
                Assert.InRange(points, 3000, 3100);
                Assert.True(series[0].RawDatas.Max() > 1400, "speed curve should reach the commanded speed: " + series[0].RawDatas.Max());

                // Save, then load back into the chart.
                wb.OnDialog = f => Workbench.AnswerFileDialog(f, csv);
                Workbench.Click(form, "btnSaveCsv_Click");
                Assert.True(File.Exists(csv), "not saved: " + string.Join("; ", wb.Messages));
                Assert.True(WaveCsvExchange.TryParseFile(csv, out var ctx), "unreadable: " + File.ReadAllText(csv).Substring(0, 300));
                // Files whose A-or-B triggers differ in B are not merged.
                WaveCsvExchange.WaveCsvContext With(WaveTrigger t) => new WaveCsvExchange.WaveCsvContext(ctx.Interval, ctx.Items, ctx.YValues, t, true);
                // A non-null result is the refusal; the two contexts differ only in trigger B's
                // level.
                Assert.NotNull(WaveCsvExchange.ValidateContextsForMerge(new[] { With(new WaveTrigger { Condition = 4 }), With(new WaveTrigger { Condition = 4, TriggerB = { Level = 1 } }) }));
                // Clearing first means the two series counted below come from the file.
                chart.ClearSeries();
                Workbench.Click(form, "btnLoadCsv_Click");
                series = chart._ChartSeries;
                Assert.Equal(2, series.Count);
                Assert.Equal(points, series[0].RawDatas.Count);
                // Loading also restores the trigger stored in the file.
                Assert.NotNull(Workbench.Get(form, "lastTrigger"));

                // Settings dialog: joint vertical mode, no grid lines, stop when over capacity.
                wb.OnDialog = f =>
                {
                    // Any other form is left unhandled.
                    if (!(f is WaveSettingForm)) return false;
                    Workbench.Get<ComboBoxEx>(f, "cmbVerticalMode").SelectedValue = VerticalMode.Joint;
                    Workbench.Get<RadioButton>(f, "radioHideGridLine").Checked = true;
                    Workbench.Get<RadioButton>(f, "radioStopCollecting").Checked = true;
                    // Saving inside the handler applies the dialog's choices before the settings
                    // click returns, so the chart can be checked right after.
                    Workbench.Click(f, "btnSave_Click");
                    return true;
                };
                Workbench.Click(form, "btnSetting_Click");
                Assert.Equal(VerticalMode.Joint, chart.VerticalMode);
                Assert.False(chart.ShowGridLine);
                Assert.False(Workbench.Get<bool>(Workbench.Get(form, "setting"), "ContinueWhenOverCapacitySum"));

                // The drive (index) is remembered for the next waveform page.
                Assert.True(WaveFormUiPersistence.TryLoad(out var ui));
                Assert.Equal(0, ui.DriveIndex);
                Assert.Equal("0xFF000007", ui.CapAddress[1]);

                // A third channel and trigger B chosen after the capture come back when the tab is closed and opened again.
                chk[2].Checked = true; addr[2].Text = "0xFF00000A";
                Workbench.Get<ComboBoxEx>(form, "cmbTrigMode").SelectedIndex = 2;
                var host = Workbench.Get<Control>(wb.Main, "workspaceHost");
                // Finds the tab button whose document slot embeds this form.
                var tab = Workbench.All(host).OfType<ButtonX>().Single(b => (b.Tag as Bravevia.IMotion.CAN.Common.WorkspaceDocumentSlot)?.EmbeddedForm == form);
                Workbench.Call(host, "TabButton_MouseUp", tab, new MouseEventArgs(MouseButtons.Middle, 1, 0, 0, 0));   // middle click closes
                Assert.True(form.IsDisposed);
                Workbench.Click(wb.Main, "btnWaveform_Click");
                form = wb.Hosted<WaveForm>();
                // The new page instance reloads the state saved when the tab closed, including a
                // channel that was never captured.
                Assert.True(Workbench.Get<CheckBoxX[]>(form, "chkCap")[2].Checked);
                Assert.Equal("0xFF00000A", Workbench.Get<TextBoxX[]>(form, "txtCapAddr")[2].Text);
                Assert.Equal(2, Workbench.Get<ComboBoxEx>(form, "cmbTrigMode").SelectedIndex);
            }
            // Runs only when every assert has passed.
            File.Delete(csv);
        });
    }
}
