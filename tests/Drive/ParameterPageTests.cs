using System.IO;
using System.Linq;
using Bravevia.IMotion.CAN;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Parameter;
using Bravevia.IMotion.Config;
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
                var status = Ui.Field<DevComponents.DotNetBar.LabelX>(form, "lblStatus");
                var rows = Ui.Field<System.Collections.Generic.List<ParameterCatalogRow>>(form, "rows");
                Assert.NotEmpty(rows);

                Ui.Click(form, "btnRead_Click");
                var readDone = Ican.F("ICAN.Param.Msg.ReadDoneFmt", rows.Count(r => r.SupportsCanBusAccess));
                Assert.True(Ui.WaitUntil(() => status.Text == readDone), status.Text + " " + string.Join("|", boxes.Seen));

                // a writable row with room above its value: change it and write it
                var row = rows.First(r => r.SupportsCanBusAccess && r.Index == 1 && r.SubIndex == 0);
                var old = DriveValue(sim.Host, row);
                row.StagingValue = old + 1;
                Ui.Click(form, "btnWrite_Click");
                Assert.True(Ui.WaitUntil(() => status.Text == Ican.F("ICAN.Param.Msg.WriteDoneFmt", 1)), status.Text);
                Assert.Equal(old + 1, DriveValue(sim.Host, row));

                // out of the drive's limits: refused, the drive keeps its value
                row.StagingValue = 40000;
                Ui.Click(form, "btnWrite_Click");
                Assert.True(Ui.WaitUntil(() => status.Text == Ican.T("ICAN.Param.Msg.WriteFailed")), status.Text);
                Assert.Equal(old + 1, DriveValue(sim.Host, row));

                Ui.Click(form, "btnSaveEeprom_Click");
                Assert.True(Ui.WaitUntil(() => status.Text == Ican.T("ICAN.DriveTest.Log.ParamEepromOk")), status.Text);
                Assert.True(sim.Host.SoftReboot(0, 0, out _));                 // the saved value survives a reboot
                Assert.True(Ui.WaitUntil(() => sim.Host.ReadVersion(0, out _), 3000));
                Assert.Equal(old + 1, DriveValue(sim.Host, row));

                // export, factory reset (back to defaults), import the file back and write it
                Assert.True(ParameterCatalogFileExchange.TryExport(file, modelId, rows.Where(r => r.ShouldAppearOnParameterCatalogGrid())));
                Ui.Click(form, "btnFactoryReset_Click");
                Assert.True(Ui.WaitUntil(() => status.Text == readDone, 15000), status.Text);
                Assert.Equal(old, DriveValue(sim.Host, row));
                Assert.True(ParameterCatalogFileExchange.TryImport(file, rows, out var updated, out _));
                Assert.True(updated > 0);
                Ui.Click(form, "btnWrite_Click");
                Assert.True(Ui.WaitUntil(() => DriveValue(sim.Host, row) == old + 1), status.Text);
                form.Close();
            }
            File.Delete(file);
        }
    }
}
