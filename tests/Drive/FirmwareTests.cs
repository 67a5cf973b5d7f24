/*
 * Drives FirmwareUpgradeForm against a simulated drive, first through a full upgrade and then
 * through an upgrade cancelled right after it starts. The form is operated through its private
 * fields and handlers: the path and soft-reboot option are set, Start is clicked, and the UI is
 * pumped until _upgradeRunning turns false. The outcome is read from the last message box. After a
 * soft reboot, the version reply carries the installed image size as a 32-bit integer at byte 3.
 */
using System.IO;
using System.Linq;
using Bravevia.IMotion.CAN.Firmware;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.Tests.BoardTest;
using Xunit;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>Job 7: firmware upgrade through the CX adapter.</summary>
    [Collection(SimulatedDrive.Collection)]
    public class FirmwareUpgradeTests
    {
        [Fact]
        public void UpgradeWithProgressIntoBootAndCancel()
        {
            // A unique temp file prevents runs from colliding; it is deleted at the end.
            var file = Path.Combine(Path.GetTempPath(), "fw-" + System.Guid.NewGuid().ToString("N") + ".bin");
            var image = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();   // long enough for the form to show progress
            File.WriteAllBytes(file, image);
            using (var sim = new SimulatedDrive())
            using (var boxes = new Ui.MessageBoxes())
            using (var form = new FirmwareUpgradeForm(sim.Host, 0))
            {
                form.Show();
                Workbench.Set(Workbench.Get(form, "txtFirmwarePath"), "Text", file);
                // This option makes the form reboot the drive into boot mode before sending.
                Workbench.Set(Workbench.Get(form, "chkSoftRebootBoot"), "Checked", true);
                long maxSent = 0;
                Workbench.Click(form, "btnStart_Click");
                // While pumping, the largest _progressSent value seen is kept, proving that
                // progress reached the form before the upgrade ended.
                Assert.True(Workbench.Pump(() =>
                {
                    maxSent = System.Math.Max(maxSent, Workbench.Get<long>(form, "_progressSent"));
                    return !Workbench.Get<bool>(form, "_upgradeRunning");
                }, 60));
                Assert.Equal(Ican.T("ICAN.Firmware.Upgrade.Caption") + ": " + Ican.T("ICAN.Firmware.Upgrade.Success"), boxes.Seen.Last());
                Assert.True(maxSent > 0);

                Assert.True(sim.Host.SoftReboot(0, 0, out _));   // back to the application: it reports the installed image size
                // Version reads keep being retried until the drive answers again after the reboot.
                Assert.True(Workbench.Pump(() => sim.Host.ReadVersion(0, out _), 3));
                Assert.True(sim.Host.ReadVersion(0, out var v));
                // Bytes 3 to 6 of the version reply equal the image length, 200000.
                Assert.Equal(image.Length, System.BitConverter.ToInt32(v, 3));

                // Cancel right after Start: the image may go over the simulated bus faster than a progress report reaches the form.
                Workbench.Click(form, "btnStart_Click");
                Workbench.Click(form, "btnCancel_Click");
                Assert.True(Workbench.Pump(() => !Workbench.Get<bool>(form, "_upgradeRunning"), 20));
                Assert.Equal(Ican.T("ICAN.Firmware.Upgrade.Caption") + ": " + Ican.T("ICAN.Firmware.Upgrade.Cancelled"), boxes.Seen.Last());
            }
            // The temp file is removed once the forms and the simulated drive are disposed.
            File.Delete(file);
        }
    }
}
