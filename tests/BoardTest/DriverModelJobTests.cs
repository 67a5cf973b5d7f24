/*
 * Drives the drive model number dialog through a staged callback that the workbench calls again
 * for each open dialog while it stays up. Stage 0 waits for the read on open, keeps the production
 * number and writes new values. Stage 1 waits for the write's message box, clears the boxes and
 * reads again. Stage 2 captures the read-back and closes the dialog so that the opening click
 * returns.
 */
using Bravevia.IMotion.CAN.DriverModel;
using Bravevia.IMotion.Tests.Drive;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Xunit;

namespace Bravevia.IMotion.Tests.BoardTest
{
    /// <summary>The drive model number dialog from MainForm's handler: read on open, write model + production number, read back.</summary>
    [Collection(SimulatedDrive.Collection)]
    public class DriverModelJobTests
    {
        [Fact]
        public void ModelNumber_WrittenAndReadBack() => Workbench.OnUiThread(() =>
        {
            using (var wb = new Workbench())
            {
                // The stage lives outside the callback so it carries across calls; every call that
                // returns true keeps the workbench from cancelling the dialog.
                int stage = 0;
                string first = null, model = null, prod = null;
                wb.OnDialog = f =>
                {
                    if (!(f is DriverModelForm)) return false;
                    var m = Workbench.Get<TextBoxX>(f, "txtModel");
                    var p = Workbench.Get<TextBoxX>(f, "txtProductionNo");
                    // While the read button is disabled an operation is still running, so the call
                    // ends here and the same stage is tried on a later call.
                    if (!Workbench.Get<ButtonX>(f, "btnRead").Enabled) return true;   // busy
                    switch (stage)
                    {
                        case 0:   // read when shown
                            if (m.Text.Length == 0) return true;
                            first = p.Text;
                            m.Text = "CDA042-MN";
                            p.Text = "2411000700321";
                            stage = 1;
                            Workbench.Click(f, "btnWrite_Click");
                            break;
                        case 1:   // written (message answered): read again
                            // A message count of zero means the write's confirmation box has not
                            // been answered yet.
                            if (wb.MessageCount == 0) return true;
                            m.Text = p.Text = "";
                            stage = 2;
                            Workbench.Click(f, "btnRead_Click");
                            break;
                        case 2:
                            if (m.Text.Length == 0) return true;
                            model = m.Text;
                            prod = p.Text;
                            stage = 3;
                            f.Close();
                            break;
                    }
                    return true;
                };
                Workbench.Click(wb.Main, "btnModelNumber_Click");   // returns when the dialog closes
                // Reaching 3 proves all three stages ran before the dialog closed.
                Assert.Equal(3, stage);
                Assert.Equal("2501000100001", first);                 // the simulated drive's own number
                Assert.Contains(Workbench.Txt("ICAN.DriveTest.Log.WriteNoOk"), wb.Messages[0]);
                Assert.Equal("CDA042-MN", model.TrimEnd('0'));        // model field padded with ASCII zeros
                Assert.Equal("2411000700321", prod);
            }
        });
    }
}
