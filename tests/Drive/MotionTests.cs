/*
 * These tests command a SimulatedDrive through HostComputer and check the results in status-1
 * replies. They cover position moves in both directions, a speed command, torque mode, encoder
 * zeroing through its form, and the node baud-rate form in all three of its cases. Position and
 * Speed each take a fresh status read and fail the test at once if that read fails. After each
 * baud change the host is reopened at the new rates, so the next case starts on a bus the drive
 * answers on.
 */
using System;
using System.Linq;
using Bravevia.IMotion.CAN.EncoderZero;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.NodeBaud;
using Bravevia.IMotion.CAN.StatusMonitor;
using Bravevia.IMotion.Tests.BoardTest;
using Xunit;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>Job 6: motion control, position moves both ways, encoder zeroing, node baud-rate adjust.</summary>
    [Collection(SimulatedDrive.Collection)]
    public class MotionTests
    {
        /// <summary>
        /// The presentation helper decodes the position from a fresh status-1 reply; a failed read
        /// or decode fails the test instead of returning a value.
        /// </summary>
        private static int Position(SimulatedDrive sim)
        {
            Assert.True(sim.Host.ReadStatus1(0, out var s));
            Assert.True(StatusRequest1Presentation.TryGetPositionFeedbackInt32LittleEndian(s, out var p));
            return p;
        }

        internal static int Speed(SimulatedDrive sim)
        {
            Assert.True(sim.Host.ReadStatus1(0, out var s));
            // Speed is the four bytes starting at offset 7 of the same reply, read in the
            // machine's byte order as BitConverter reads it.
            return BitConverter.ToInt32(s, 7);
        }

        [Fact]
        public void PositionSpeedTorqueAndEncoderZeroing()
        {
            using (var sim = new SimulatedDrive())
            using (var boxes = new Ui.MessageBoxes())
            {
                // Each target is sent only after the previous one has settled, so the second move
                // runs backwards from 20000 to -5000, a distance of 25000 counts.
                foreach (var target in new[] { 20000, -5000 })   // A, then B
                {
                    Assert.True(sim.Host.PositionControl(0, 1, new[] { target, 0, 3000, 100, 100 }));
                    // Settled means within 4 counts of the target: 19996 passes, while 19995, off
                    // by 5, does not.
                    Assert.True(Workbench.Pump(() => Math.Abs(Position(sim) - target) < 5, 10), Position(sim).ToString());
                }
                Assert.True(sim.Host.SpeedControl(0, 1, new[] { 500, 100, 100 }));
                Assert.True(Workbench.Pump(() => Math.Abs(Speed(sim) - 500) <= 5, 10), Speed(sim).ToString());
                Assert.True(sim.Host.TorqueControl(0, 1, new[] { 20, 300 }));
                Assert.True(sim.Host.ReadStatus1(0, out var s));
                Assert.Equal(3, s[0]);                                   // run mode: torque
                // After a torque command with zero values, the test expects the motor to run down
                // to within 10 of zero speed, and it allows the longer 15 time-out for this.
                Assert.True(sim.Host.TorqueControl(0, 0, new[] { 0, 0 }));
                Assert.True(Workbench.Pump(() => Math.Abs(Speed(sim)) <= 10, 15), Speed(sim).ToString());

                using (var form = new EncoderZeroingForm(sim.Host, 0))
                {
                    form.Show();
                    Workbench.Click(form, "btnStart_Click");
                    // The zeroing form reports that it has finished with one message box, and only
                    // after that must the position read back as exactly 0.
                    Assert.True(Workbench.Pump(() => boxes.Seen.Count == 1, 15));
                    Assert.Equal(0, Position(sim));
                }
            }
        }

        [Fact]
        public void BaudRateAdjustAllThreeCasesWithSamplePointWarning()
        {
            using (var sim = new SimulatedDrive())
            using (var boxes = new Ui.MessageBoxes())
            {
                var success = Ican.T("ICAN.NodeBaud.Msg.Success");
                var warning = Ican.T("ICAN.NodeBaud.Warn.LowSamplePoint");
                // Open makes a fresh form for each case; because its condition is never true, the
                // pump waits out the whole time-out.
                NodeBaudRateAdjustForm Open()
                {
                    var f = new NodeBaudRateAdjustForm(sim.Host, 0);
                    f.Show();
                    Workbench.Pump(() => false, 0.8);                     // its background read of the drive's timing
                    return f;
                }
                // After Apply the drive runs at the new rates, so the host has to be closed and
                // reopened at those rates before the drive answers again; the version read proves
                // that it does.
                void Reopen(uint nom, uint dat)
                {
                    sim.Host.Close();
                    Assert.True(sim.Host.Open(nom, dat));
                    Assert.True(sim.Host.ReadVersion(0, out _), $"no answer at {nom}/{dat}");
                }

                using (var form = Open())                               // case 1: 500K / 2M from the lists
                {
                    // A case is chosen by setting its radio's Checked through reflection, then the
                    // inputs that case reads.
                    Workbench.Set(Workbench.Get(form, "radioCase1"), "Checked", true);
                    Workbench.Set(Workbench.Get(form, "comboCase1Nom"), "SelectedIndex", 0);
                    Workbench.Set(Workbench.Get(form, "comboCase1Dat"), "SelectedIndex", 1);
                    Workbench.Click(form, "btnApply_Click");
                    // Success is checked against the end of the last recorded text, because
                    // MessageBoxes records the title, a colon, then the text.
                    Assert.EndsWith(success, boxes.Seen.Last());
                }
                // 500K nominal and 2M data, the list entries at indexes 0 and 1 chosen above.
                Reopen(500000, 2000000);

                using (var form = Open())                               // case 0: back to the default
                {
                    Workbench.Set(Workbench.Get(form, "radioCase0"), "Checked", true);
                    Workbench.Click(form, "btnApply_Click");
                    Assert.EndsWith(success, boxes.Seen.Last());
                }
                Reopen(1000000, 5000000);

                using (var form = Open())                               // case 2: 500K at a 75 % sample point
                {
                    Workbench.Set(Workbench.Get(form, "radioCase2"), "Checked", true);
                    // With one sync quantum, (1 + 29) / (1 + 29 + 10) = 30/40 puts the nominal
                    // sample point at 75 %, and (1 + 11) / (1 + 11 + 4) = 12/16 gives the same
                    // point in the data phase; the form warns about this and asks before it
                    // applies.
                    Workbench.Set(Workbench.Get(form, "nudCase2ArbBrp"), "Value", 4m);
                    Workbench.Set(Workbench.Get(form, "nudCase2ArbTseg1"), "Value", 29m);
                    Workbench.Set(Workbench.Get(form, "nudCase2ArbTseg2"), "Value", 10m);
                    Workbench.Set(Workbench.Get(form, "nudCase2DatBrp"), "Value", 1m);
                    Workbench.Set(Workbench.Get(form, "nudCase2DatTseg1"), "Value", 11m);
                    Workbench.Set(Workbench.Get(form, "nudCase2DatTseg2"), "Value", 4m);
                    // Answering No to the warning must stop Apply, so the drive stays at 1M/5M.
                    boxes.Answer = System.Windows.Forms.DialogResult.No;
                    Workbench.Click(form, "btnApply_Click");
                    Assert.EndsWith(warning, boxes.Seen.Last());
                    Assert.True(sim.Host.ReadVersion(0, out _));          // refused: nothing sent
                    boxes.Answer = System.Windows.Forms.DialogResult.Yes;
                    Workbench.Click(form, "btnApply_Click");
                    Assert.EndsWith(success, boxes.Seen.Last());
                }
                // The host reopens at the rates this case's values are expected to give.
                Reopen(500000, 5000000);
            }
        }
    }
}
