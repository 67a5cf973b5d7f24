using System;
using System.Linq;
using Bravevia.IMotion.CAN.EncoderZero;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.NodeBaud;
using Bravevia.IMotion.CAN.StatusMonitor;
using Xunit;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>Job 6: motion control, position moves both ways, encoder zeroing, node baud-rate adjust.</summary>
    [Collection(SimulatedDrive.Collection)]
    public class MotionTests
    {
        private static int Position(SimulatedDrive sim)
        {
            Assert.True(sim.Host.ReadStatus1(0, out var s));
            Assert.True(StatusRequest1Presentation.TryGetPositionFeedbackInt32LittleEndian(s, out var p));
            return p;
        }

        private static int Speed(SimulatedDrive sim)
        {
            Assert.True(sim.Host.ReadStatus1(0, out var s));
            return BitConverter.ToInt32(s, 7);
        }

        [Fact]
        public void PositionSpeedTorqueAndEncoderZeroing()
        {
            using (var sim = new SimulatedDrive())
            using (var boxes = new Ui.MessageBoxes())
            {
                foreach (var target in new[] { 20000, -5000 })   // A, then B
                {
                    Assert.True(sim.Host.PositionControl(0, 1, new[] { target, 0, 3000, 100, 100 }));
                    Assert.True(Ui.WaitUntil(() => Math.Abs(Position(sim) - target) < 5, 10000), Position(sim).ToString());
                }
                Assert.True(sim.Host.SpeedControl(0, 1, new[] { 500, 100, 100 }));
                Assert.True(Ui.WaitUntil(() => Math.Abs(Speed(sim) - 500) <= 5), Speed(sim).ToString());
                Assert.True(sim.Host.TorqueControl(0, 1, new[] { 20, 300 }));
                Assert.True(sim.Host.ReadStatus1(0, out var s));
                Assert.Equal(3, s[0]);                                   // run mode: torque
                Assert.True(sim.Host.TorqueControl(0, 0, new[] { 0, 0 }));
                Assert.True(Ui.WaitUntil(() => Math.Abs(Speed(sim)) <= 10, 15000), Speed(sim).ToString());

                using (var form = new EncoderZeroingForm(sim.Host, 0))
                {
                    form.Show();
                    Ui.Click(form, "btnStart_Click");
                    Assert.True(Ui.WaitUntil(() => boxes.Seen.Count == 1, 15000));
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
                NodeBaudRateAdjustForm Open()
                {
                    var f = new NodeBaudRateAdjustForm(sim.Host, 0);
                    f.Show();
                    Ui.WaitUntil(() => false, 800);                     // its background read of the drive's timing
                    return f;
                }
                void Reopen(uint nom, uint dat)
                {
                    sim.Host.Close();
                    Assert.True(sim.Host.Open(nom, dat));
                    Assert.True(sim.Host.ReadVersion(0, out _), $"no answer at {nom}/{dat}");
                }

                using (var form = Open())                               // case 1: 500K / 2M from the lists
                {
                    Ui.Set(form, "radioCase1", "Checked", true);
                    Ui.Set(form, "comboCase1Nom", "SelectedIndex", 0);
                    Ui.Set(form, "comboCase1Dat", "SelectedIndex", 1);
                    Ui.Click(form, "btnApply_Click");
                    Assert.EndsWith(success, boxes.Seen.Last());
                }
                Reopen(500000, 2000000);

                using (var form = Open())                               // case 0: back to the default
                {
                    Ui.Set(form, "radioCase0", "Checked", true);
                    Ui.Click(form, "btnApply_Click");
                    Assert.EndsWith(success, boxes.Seen.Last());
                }
                Reopen(1000000, 5000000);

                using (var form = Open())                               // case 2: 500K at a 75 % sample point
                {
                    Ui.Set(form, "radioCase2", "Checked", true);
                    Ui.Set(form, "nudCase2ArbBrp", "Value", 4m);
                    Ui.Set(form, "nudCase2ArbTseg1", "Value", 29m);
                    Ui.Set(form, "nudCase2ArbTseg2", "Value", 10m);
                    Ui.Set(form, "nudCase2DatBrp", "Value", 1m);
                    Ui.Set(form, "nudCase2DatTseg1", "Value", 11m);
                    Ui.Set(form, "nudCase2DatTseg2", "Value", 4m);
                    boxes.Answer = System.Windows.Forms.DialogResult.No;
                    Ui.Click(form, "btnApply_Click");
                    Assert.EndsWith(warning, boxes.Seen.Last());
                    Assert.True(sim.Host.ReadVersion(0, out _));          // refused: nothing sent
                    boxes.Answer = System.Windows.Forms.DialogResult.Yes;
                    Ui.Click(form, "btnApply_Click");
                    Assert.EndsWith(success, boxes.Seen.Last());
                }
                Reopen(500000, 5000000);
            }
        }
    }
}
