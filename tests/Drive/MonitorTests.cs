using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.CanTraffic;
using Bravevia.IMotion.CAN.Common.Device;
using Bravevia.IMotion.CAN.StatusMonitor;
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
                var display = Ui.Field<RichTextBox>(form, "txtDisplay");
                Assert.True(Ui.WaitUntil(() => display.Text.Length > 0), sim.Log);
                Ui.Set(form, "numSampleMs", "Value", 150m);
                Assert.Equal(150, Ui.Field<Timer>(form, "pollTimer").Interval);

                var before = display.Text;
                Assert.True(sim.Host.SpeedControl(0, 1, new[] { 300, 50, 50 }));
                Assert.True(Ui.WaitUntil(() => display.Text != before && display.Text.Contains("300")), display.Text);
                Ui.Click(form, "btnStop_Click");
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
                sim.Analyzer.TrafficRecorder = recorder;
                form.Show();
                form.EnsureCaptureRunning();
                Assert.True(sim.Host.ReadVersion(0, out _));
                Assert.True(Ui.WaitUntil(() => Ui.Field<CanTrafficLogRow[]>(form, "_displayRows").Length >= 2));
                var rows = Ui.Field<CanTrafficLogRow[]>(form, "_displayRows");
                Assert.Contains(rows, r => r.IsTransmit && r.IdHex.Contains("1B301"));
                Assert.Contains(rows, r => !r.IsTransmit && r.IdHex.Contains("2B301"));

                Ui.Field<ComboBox>(form, "cboFilterDirection").SelectedIndex = 2;   // transmit only
                Assert.True(Ui.WaitUntil(() => Ui.Field<CanTrafficLogRow[]>(form, "_displayRows").All(r => r.IsTransmit)));

                var grid = Ui.Field<DataGridView>(form, "grid");
                Ui.Call(form, "Grid_CellDoubleClick", grid, new DataGridViewCellEventArgs(grid.Columns["colData"].Index, 0));
                Assert.True(Ui.WaitUntil(() => boxes.Seen.Count == 1));

                Ui.Click(form, "BtnClear_Click");
                Assert.Empty(Ui.Field<CanTrafficLogRow[]>(form, "_displayRows"));
                Assert.Empty(recorder.GetSnapshot());
                form.Close();
            }
        }
    }
}
