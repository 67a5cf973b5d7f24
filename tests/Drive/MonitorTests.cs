/*
 * These tests drive two monitoring forms against a SimulatedDrive: the status monitor, which polls
 * the drive and shows its values, and the CAN traffic log, which lists the frames a recorder
 * captured. Workbench reaches private controls and handlers through reflection and pumps the
 * message loop until a condition holds or a time-out runs out. Ui.MessageBoxes closes any message
 * box a handler opens and records its text.
 */
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.CanTraffic;
using Bravevia.IMotion.CAN.Common.Device;
using Bravevia.IMotion.CAN.StatusMonitor;
using Bravevia.IMotion.Tests.BoardTest;
using Xunit;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>Job 4: status monitor (0x120) and CAN traffic log.</summary>
    [Collection(SimulatedDrive.Collection)]
    public class MonitorTests
    {
        [Fact]
        public void StatusMonitorShowsLiveValuesAtItsSampleInterval()
        {
            using (var sim = new SimulatedDrive())
            using (var form = new StatusRequest1MonitorForm(sim.Host, 0))
            {
                form.Show();
                var display = Workbench.Get<RichTextBox>(form, "txtDisplay");
                // The first poll must fill the display; if it never does, the simulator's printed
                // log becomes the failure message.
                Assert.True(Workbench.Pump(() => display.Text.Length > 0, 10), sim.Log);
                // Value is set through reflection on the private numeric control, and the next
                // assertion shows that the form copies it straight into its poll timer's Interval,
                // 150 here.
                Workbench.Set(Workbench.Get(form, "numSampleMs"), "Value", 150m);
                Assert.Equal(150, Workbench.Get<Timer>(form, "pollTimer").Interval);

                var before = display.Text;
                Assert.True(sim.Host.SpeedControl(0, 1, new[] { 300, 50, 50 }));
                // This passes only once a later poll has replaced the captured text and shows the
                // commanded 300; the current text is the failure message.
                Assert.True(Workbench.Pump(() => display.Text != before && display.Text.Contains("300"), 10), display.Text);
                Workbench.Click(form, "btnStop_Click");
                form.Close();
            }
        }

        [Fact]
        public void TrafficLogRecordsFiltersClearsAndShowsData()
        {
            using (var sim = new SimulatedDrive())
            using (var recorder = new CanTrafficRecorder())
            using (var boxes = new Ui.MessageBoxes())
            using (var form = new CanTrafficLogForm(recorder))
            {
                // The recorder sees the analyzer's frames only after this assignment, so it must
                // come before any traffic that should appear in the log.
                sim.Analyzer.TrafficRecorder = recorder;
                form.Show();
                form.EnsureCaptureRunning();
                Assert.True(sim.Host.ReadVersion(0, out _));
                // One version read is a request and its answer, hence at least two rows.
                Assert.True(Workbench.Pump(() => Workbench.Get<CanTrafficLogRow[]>(form, "_displayRows").Length >= 2, 10));
                var rows = Workbench.Get<CanTrafficLogRow[]>(form, "_displayRows");
                Assert.Contains(rows, r => r.IsTransmit && r.IdHex.Contains("1B301"));
                Assert.Contains(rows, r => !r.IsTransmit && r.IdHex.Contains("2B301"));

                Workbench.Get<ComboBox>(form, "cboFilterDirection").SelectedIndex = 2;   // transmit only
                Assert.True(Workbench.Pump(() => Workbench.Get<CanTrafficLogRow[]>(form, "_displayRows").All(r => r.IsTransmit), 10));

                var grid = Workbench.Get<DataGridView>(form, "grid");
                // This double-clicks the data cell of the first displayed row, a transmitted frame
                // after the filter; the form is expected to open exactly one message box, which
                // boxes records.
                Workbench.Call(form, "Grid_CellDoubleClick", grid, new DataGridViewCellEventArgs(grid.Columns["colData"].Index, 0));
                Assert.True(Workbench.Pump(() => boxes.Seen.Count == 1, 10));

                Workbench.Click(form, "BtnClear_Click");
                // Clear empties both the form's rows and the recorder itself.
                Assert.Empty(Workbench.Get<CanTrafficLogRow[]>(form, "_displayRows"));
                Assert.Empty(recorder.GetSnapshot());
                form.Close();
            }
        }
    }
}
