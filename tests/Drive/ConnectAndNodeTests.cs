/*
 * Covers the CAN side against a simulated drive: discovery per bit rate, opening and closing the
 * host, the add-node dialog's id checks, node assignment, and reading the model and production
 * number. Each test creates its own SimulatedDrive. The collection attribute keeps these tests
 * from running in parallel with others that use the same simulated drive.
 */
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Discovery;
using Bravevia.IMotion.Tests.BoardTest;
using Xunit;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>Jobs 1-2: search, connect, release; add, assign and delete nodes; the drive's model and production number.</summary>
    [Collection(SimulatedDrive.Collection)]
    public class ConnectAndNodeTests
    {
        [Fact]
        public void SearchFindsTheDriveConnectAtItsBitRatesAndRelease()
        {
            // With open: false, this test builds and opens its own HostComputer from the discovery
            // result.
            using (var sim = new SimulatedDrive(open: false))
            {
                // Discovery probes each listed bit rate and records, per rate, which node ids
                // answered.
                var rows = new CXCANFDDiscoveryProvider().DiscoverChannels(new uint[] { 1000000, 500000 });
                var row = rows.Single(r => r.ChannelIndexInInstance == 1);
                // Only node 1 answers at 1 Mbit/s; at 500 kbit/s the entry is either missing or
                // empty.
                Assert.Equal(new byte[] { 1 }, row.RespondersByArbitrationAndDataBaud[1000000]);
                Assert.False(row.RespondersByArbitrationAndDataBaud.TryGetValue(500000, out var none) && none.Count > 0);

                var host = new HostComputer(row.CreateAnalyzer(row.GlobalDevIndex));
                // A short reply timeout keeps the expected failed read at the wrong rate quick.
                host.ReplyTimeoutMs = 300;
                Assert.True(host.Open(500000, 2000000));           // a bit rate the drive does not use: no answer
                // Slot 0 is pointed at node 1, the id discovery found, so the reads below address
                // that node.
                host.PreseedDriveSlotFromDiscovery(0, 1);
                Assert.False(host.ReadVersion(0, out _));
                Assert.True(host.Close());
                Assert.False(host.Analyzer.IsOpen);

                Assert.True(host.Open(1000000, 5000000));
                Assert.True(host.ReadVersion(0, out var version));
                Assert.Equal(new byte[] { 1, 2, 3 }, version.Take(3));
                host.Close();
                Assert.False(host.Analyzer.IsOpen);
            }
        }

        [Fact]
        public void AddNodeDialogRefusesWrongIdsThenAssignAndDeleteNode()
        {
            using (var sim = new SimulatedDrive())
            using (var boxes = new Ui.MessageBoxes())
            using (var dlg = new AddNodeDialogForm())
            {
                dlg.Show();
                var id = Workbench.Get<TextBox>(dlg, "txtNodeId");
                // Each refused id keeps the dialog open and shows one message box, so three boxes
                // are counted afterwards.
                foreach (var wrong in new[] { "0", "255", "" })
                {
                    id.Text = wrong;
                    Workbench.Click(dlg, "btnOk_Click");
                    Assert.NotEqual(DialogResult.OK, dlg.DialogResult);
                }
                Assert.Equal(3, boxes.Seen.Count);
                id.Text = "7";
                Workbench.Click(dlg, "btnOk_Click");
                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                Assert.Equal(7, dlg.NodeId);

                // Slot 1 is assigned to node 7, and reads through slot 1 then reach the drive.
                Assert.True(sim.Host.AssignNode(1, dlg.NodeId));
                Assert.Equal((byte?)7, sim.Host.GetAssignedNodeId(1));
                Assert.True(sim.Host.ReadVersion(1, out _));
                // The two calls differ only in the argument's type, int or byte, which selects a
                // different ReadVersion overload.
                Assert.False(sim.Host.ReadVersion((byte)1, out _));   // the drive answers on its new id only
                sim.Host.ClearDriveAssignment(1);
                Assert.Null(sim.Host.GetAssignedNodeId(1));
            }
        }

        [Fact]
        public void ModelAndProductionNumberComeFrom0x1AC()
        {
            // The model named on the simulated drive's command line comes back in the 0x1AC reply,
            // together with the month and year fields.
            using (var sim = new SimulatedDrive("--model CDA075"))
            {
                Assert.True(sim.Host.ReadDriverModel(0, out var month, out var year, out var order, out var serial, out var model));
                Assert.Equal("CDA075", model);
                Assert.Equal(1, month);
                Assert.Equal(25, year);
            }
        }
    }
}
