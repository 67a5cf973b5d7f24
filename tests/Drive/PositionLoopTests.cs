/*
 * This test starts the position loop form from a MainForm bound to a SimulatedDrive and lets it
 * cycle between two targets, 30000 and -30000. It watches the form's feedback text until the
 * position has come near A and then near B, checking that the loop is still running and has shown
 * no message box. It then stops the loop and checks that the form re-enabled Start and that the
 * loop left the drive disabled.
 */
using System;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.MotionControl;
using Bravevia.IMotion.Tests.BoardTest;
using Xunit;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>Job 6: the position loop runs A/B cycles through its own handlers until stopped.</summary>
    [Collection(SimulatedDrive.Collection)]
    public class PositionLoopTests
    {
        [Fact]
        public void CyclesBetweenAAndBUntilStopped()
        {
            const int a = 30000, b = -30000;
            using (var sim = new SimulatedDrive())
            using (var boxes = new Ui.MessageBoxes())
            using (var main = new MainForm())
            {
                main.Show();
                // The host is assigned through reflection, and EnsureDriveTab binds the drive's
                // node and selects it, so the current drive index becomes 0.
                Workbench.Set(main, "HostComputer", sim.Host);
                Workbench.Call(main, "EnsureDriveTab", 0, sim.Node);            // the drive's node radio, selected
                Assert.True(main.TryGetCurrentDriveIndex(out var driveIndex));
                Assert.Equal(0, driveIndex);

                using (var form = new PositionLoopForm(main))
                {
                    form.Show();
                    Workbench.Set(Workbench.Get(form, "numTargetA"), "Value", (decimal)a);
                    Workbench.Set(Workbench.Get(form, "numTargetB"), "Value", (decimal)b);
                    var feedback = Workbench.Get<TextBox>(form, "txtCurrentPosFb");
                    bool atA = false, atB = false;
                    int Visits() => (atA ? 1 : 0) + (atB ? 1 : 0);
                    Workbench.Click(form, "btnStart_Click");
                    Assert.True(Workbench.Pump(() =>
                    {
                        if (int.TryParse(feedback.Text, out var p))
                        {
                            atA |= Math.Abs(p - a) <= 2000;
                            // For example, feedback "29500" is 500 from A and sets atA; a later
                            // "-28800" is 1200 from B and sets atB. A reading near B that comes
                            // before any reading near A counts for nothing.
                            atB |= atA && Math.Abs(p - b) <= 2000;   // A first, then back to B
                        }
                        // The wait also ends if the loop stops on its own, so a loop that ended
                        // early fails on the next assertions instead of running out the whole 90.
                        return atB || !Workbench.Get<bool>(form, "_loopRunning");
                    }, 90), "feedback " + feedback.Text);
                    Assert.Equal(2, Visits());
                    Assert.True(Workbench.Get<bool>(form, "_loopRunning"));   // still cycling: nothing ended it
                    Assert.Empty(boxes.Seen);

                    Workbench.Click(form, "btnStop_Click");
                    // Stop clears the running flag later, not at once, hence the pump.
                    Assert.True(Workbench.Pump(() => !Workbench.Get<bool>(form, "_loopRunning"), 10));
                    Assert.True(Workbench.Get<Control>(form, "btnStart").Enabled);
                    Assert.True(sim.Host.ReadStatus1(0, out var s));
                    Assert.Equal(0, s[0]);                                 // the loop disabled the drive on its way out
                }
            }
        }
    }
}
