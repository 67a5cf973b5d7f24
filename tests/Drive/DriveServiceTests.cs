/*
 * Reads the version, soft-reboots, and clears alarms on a simulated drive through its
 * HostComputer. Alarm presence is judged from the status-1 reply, whose alarm code is read as a
 * little-endian 16-bit value.
 */
using System.Linq;
using System.Threading;
using Bravevia.IMotion.CAN.StatusMonitor;
using Xunit;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>Job 3: read version, soft reboot, clear alarm.</summary>
    [Collection(SimulatedDrive.Collection)]
    public class DriveServiceTests
    {
        [Fact]
        public void ReadVersionAndSoftReboot()
        {
            using (var sim = new SimulatedDrive())
            {
                Assert.True(sim.Host.ReadVersion(0, out var v));
                Assert.Equal(new byte[] { 1, 2, 3 }, v.Take(3));
                // After the soft reboot, the same version comes back.
                Assert.True(sim.Host.SoftReboot(0, 0, out _));
                Assert.True(sim.Host.ReadVersion(0, out v));      // back in the application
                Assert.Equal(new byte[] { 1, 2, 3 }, v.Take(3));
            }
        }

        [Fact]
        public void ClearAlarmWithAndWithoutAnAlarm()
        {
            using (var sim = new SimulatedDrive())
            {
                // Clearing succeeds even when no alarm is active.
                Assert.True(sim.Host.TryClearAlarmThenConfirmNoAlarm(0, out var why), why);

                // A speed of 99999 makes the command fail and leaves an alarm code in the status.
                Assert.False(sim.Host.SpeedControl(0, 1, new[] { 99999, 10, 10 }));   // over the speed limit: the drive alarms
                Assert.True(sim.Host.ReadStatus1(0, out var status));
                Assert.NotEqual(0, StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(status));

                // The same clear now removes the alarm, and the status code returns to 0.
                Assert.True(sim.Host.TryClearAlarmThenConfirmNoAlarm(0, out why), why);
                Assert.True(sim.Host.ReadStatus1(0, out status));
                Assert.Equal(0, StatusRequest1Presentation.GetAlarmCodeUInt16LittleEndian(status));
            }
        }
    }
}
