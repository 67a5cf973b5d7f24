/*
 * This test runs the parameter page online against a SimulatedDrive for one model. It goes through
 * read, write, a write the drive refuses, EEPROM save across a reboot, factory reset, and an XML
 * export and import that restores a value. Each step is started through the form's private click
 * handler and then waits for the status label to show the catalog text for that step. DriveValue
 * reads the drive directly, bypassing the form, so every assertion checks what the drive holds.
 */
using System.IO;
using System.Linq;
using Bravevia.IMotion.CAN;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Parameter;
using Bravevia.IMotion.Config;
using Bravevia.IMotion.Tests.BoardTest;
using Xunit;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>Job 5: the parameter page online.</summary>
    [Collection(SimulatedDrive.Collection)]
    public class ParameterPageTests
    {
        private static long DriveValue(HostComputer host, ParameterCatalogRow r)
        {
            var probe = new DataInfo(r.Index, r.SubIndex, r.DataLength);
            Assert.True(host.ReadParameterCurrentValuesEphemeral(0, new DataInfo[] { probe }));
            // The bytes are combined little-endian with no sign extension: {0x34, 0x12} gives
            // 0x1234 = 4660, and {0xFF, 0xFF} gives 65535, not -1.
            return probe.BufValue.Select((b, i) => (long)b << (8 * i)).Sum();
        }

        [Fact]
        public void ReadWriteLimitsEepromFactoryResetAndXmlRoundTrip()
        {
            var modelId = DriveConfig.GetDriveModel("CDA042").OriginalModel;
            var file = Path.Combine(Path.GetTempPath(), "param-" + System.Guid.NewGuid().ToString("N") + ".xml");
            using (var sim = new SimulatedDrive())
            using (var boxes = new Ui.MessageBoxes())
            using (var form = new ConfigParameterForm(modelId, sim.Host, 0))
            {
                form.Show();
                var status = Workbench.Get<DevComponents.DotNetBar.LabelX>(form, "lblStatus");
                var rows = Workbench.Get<System.Collections.Generic.List<ParameterCatalogRow>>(form, "rows");
                Assert.NotEmpty(rows);

                Workbench.Click(form, "btnRead_Click");
                // The expected status counts only the rows reachable over the bus, not every row.
                var readDone = Ican.F("ICAN.Param.Msg.ReadDoneFmt", rows.Count(r => r.SupportsCanBusAccess));
                Assert.True(Workbench.Pump(() => status.Text == readDone, 10), status.Text + " " + string.Join("|", boxes.Seen));

                // a writable row with room above its value: change it and write it
                var row = rows.First(r => r.SupportsCanBusAccess && r.Index == 1 && r.SubIndex == 0);
                // The baseline is read straight from the drive.
                var old = DriveValue(sim.Host, row);
                row.StagingValue = old + 1;
                Workbench.Click(form, "btnWrite_Click");
                // A count of 1 in the status means exactly one staged row was written.
                Assert.True(Workbench.Pump(() => status.Text == Ican.F("ICAN.Param.Msg.WriteDoneFmt", 1), 10), status.Text);
                Assert.Equal(old + 1, DriveValue(sim.Host, row));

                // out of the drive's limits: refused, the drive keeps its value
                row.StagingValue = 40000;
                Workbench.Click(form, "btnWrite_Click");
                // The write fails as a whole, and the readback on the next line still holds old +
                // 1.
                Assert.True(Workbench.Pump(() => status.Text == Ican.T("ICAN.Param.Msg.WriteFailed"), 10), status.Text);
                Assert.Equal(old + 1, DriveValue(sim.Host, row));
                // a typed value wider than an unsigned row is refused, not wrapped (70000 in two bytes is 4464)
                Assert.False(ParameterCatalogValueFormat.TryParseNumeric("70000", 2, false, true, out _));

                Workbench.Click(form, "btnSaveEeprom_Click");
                Assert.True(Workbench.Pump(() => status.Text == Ican.T("ICAN.DriveTest.Log.ParamEepromOk"), 10), status.Text);
                Assert.True(sim.Host.SoftReboot(0, 0, out _));                 // the saved value survives a reboot
                // Once the drive has restarted it answers a version read again, which the pump
                // waits for.
                Assert.True(Workbench.Pump(() => sim.Host.ReadVersion(0, out _), 3));
                Assert.Equal(old + 1, DriveValue(sim.Host, row));

                // export, factory reset (back to defaults), import the file back and write it
                Assert.True(ParameterCatalogFileExchange.TryExport(file, modelId, rows.Where(r => r.ShouldAppearOnParameterCatalogGrid())));
                Workbench.Click(form, "btnFactoryReset_Click");
                // Factory reset ends with a full re-read, which shows the same read-done status.
                Assert.True(Workbench.Pump(() => status.Text == readDone, 15), status.Text);
                // The value goes back to old, so the test relies on this row holding its default
                // when the simulator started.
                Assert.Equal(old, DriveValue(sim.Host, row));
                // Import sets staging values from the exported file, where this row still held old
                // + 1; updated counts the rows it changed.
                Assert.True(ParameterCatalogFileExchange.TryImport(file, rows, out var updated, out _));
                Assert.True(updated > 0);
                Workbench.Click(form, "btnWrite_Click");
                // This waits on the drive's value rather than the status text.
                Assert.True(Workbench.Pump(() => DriveValue(sim.Host, row) == old + 1, 10), status.Text);
                form.Close();
            }
            File.Delete(file);
        }
    }
}
