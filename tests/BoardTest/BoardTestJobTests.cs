/*
 * Drives the board-test form end to end through MainForm against the simulated drive, using
 * Workbench to click handlers, read private fields and pump the UI loop until a condition holds.
 * Open fills the form's model, product-number and parameter-file boxes. RunToEnd presses Start and
 * waits for a new message box and for _testRunning to clear, then returns the result list via
 * Results. The good-drive fact checks the drive's stored number, the waveform CSVs for 700 and
 * 10000 rpm and TestResult.txt. The capped-drive fact reuses one form for a refused number, a Stop
 * and a run whose 10000 rpm step fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.BoardTest;
using Bravevia.IMotion.Tests.Drive;
using Xunit;

namespace Bravevia.IMotion.Tests.BoardTest
{
    /// <summary>
    /// The board test started from MainForm's handler against the simulated drive: the whole step plan to the pass report
    /// and the session files; a faulty drive (motor capped below 10000 rpm) reported as failed; a wrong product
    /// number refused; Stop.
    /// </summary>
    [Collection(SimulatedDrive.Collection)]
    public class BoardTestJobTests
    {
        /// <summary>
        /// Written to the drive during the run and compared on read-back after its trailing '0'
        /// padding is trimmed.
        /// </summary>
        const string Model = "CDA042-BT";
        const string ProductNo = "2503012300045";   // year 25, month 03, order 0123, serial 00045

        internal static DriveBoardTestForm Open(Workbench wb, string productNo)
        {
            // Opened through MainForm's handler, so the form is hosted as it is in the program;
            // Hosted then fetches it.
            Workbench.Click(wb.Main, "btnDriveTest_Click");
            var form = wb.Hosted<DriveBoardTestForm>();
            Assert.NotNull(form);
            Workbench.Get<TextBox>(form, "txtTargetModel").Text = Model;
            Workbench.Get<TextBox>(form, "txtProductNo").Text = productNo;
            Workbench.Get<TextBox>(form, "txtParamFile").Text = "";
            return form;
        }

        /// <summary>Starts the test and waits for its closing message box; the result list as text.</summary>
        internal static string RunToEnd(Workbench wb, Form form, double seconds)
        {
            // Taken before Start, so only a message shown by this run can end the wait.
            int before = wb.MessageCount;
            Workbench.Click(form, "btnStart_Click");
            // Also waits for the running flag to clear, so an earlier message does not end the
            // wait; on timeout the failure text carries the result list and the simulator log.
            Assert.True(Workbench.Pump(() => wb.MessageCount > before && !Workbench.Get<bool>(form, "_testRunning"), seconds),
                "test did not end:\n" + Results(form) + "\n" + wb.Sim.Log);
            return Results(form);
        }

        internal static string Results(Form form) =>
            string.Join("\n", Workbench.Get<ListBox>(form, "listTestResults").Items.Cast<object>().Select(o => Workbench.Get(o, "Text") as string ?? o.ToString()));

        [Fact]
        public void BoardTest_GoodDrive_PassesEveryStep_WritesSessionFiles() => Workbench.OnUiThread(() =>
        {
            // Post-reset import: a rule for this model and its parameter file beside the program.
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var cfgDir = Path.Combine(baseDir, "BoardTest");
            var paramDir = Path.Combine(cfgDir, "BoardTestParams");
            Directory.CreateDirectory(paramDir);
            var cfg = Path.Combine(cfgDir, "BoardTestPostFactoryResetParams.json");
            // The pattern CDA042* matches Model, so the run should import bt-test.xml after the
            // factory reset.
            File.WriteAllText(cfg, "{\"Entries\":[{\"ModelPattern\":\"CDA042*\",\"ParameterFile\":\"bt-test.xml\"}]}");
            File.WriteAllText(Path.Combine(paramDir, "bt-test.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><Drive><Parameters>" +
                "<Parameter Type=\"Parameter\"><PrIndex>1</PrIndex><PrSubIndex>1</PrSubIndex><EEPValue>300</EEPValue><Attribute>0</Attribute><DataLength>4</DataLength></Parameter>" +
                "<Parameter Type=\"Parameter\"><PrIndex>1</PrIndex><PrSubIndex>2</PrSubIndex><EEPValue>250</EEPValue><Attribute>0</Attribute><DataLength>4</DataLength></Parameter>" +
                "</Parameters></Drive>");
            // The finally removes the rule and parameter files even when an assertion fails, so
            // later runs do not pick them up.
            try
            {
                using (var wb = new Workbench())
                {
                    var form = Open(wb, ProductNo);
                    var results = RunToEnd(wb, form, 120);
                    Assert.Contains(Workbench.Txt("ICAN.DriveTest.Msg.AllTestStepsDone"), wb.Messages.Last());

                    // Number written and read back from the drive (the model field is padded with ASCII zeros).
                    Assert.True(wb.Sim.Host.ReadDriverModel(0, out var month, out var year, out var order, out var serial, out var model));
                    // Month, year, order and serial must match the fields of ProductNo.
                    Assert.Equal(new object[] { (byte)3, (byte)25, (ushort)123, (ushort)45, Model }, new object[] { month, year, order, serial, model.TrimEnd('0') });

                    // The private field holding the session folder that the run wrote its records
                    // to.
                    var dir = Workbench.Get<string>(form, "LastRecordsBrowseDirectory");
                    Assert.True(Directory.Exists(dir), dir);
                    foreach (var rpm in new[] { 700, 10000 })
                    {
                        var csv = File.ReadAllLines(Path.Combine(dir, $"Slot0_Target{rpm}rpm_Waveform.csv"));
                        // A byte-order mark is stripped before the header is compared.
                        Assert.StartsWith("Index,ElapsedMs,SpeedFeedbackRpm,TorqueCommandPct,CurrentA", csv[0].TrimStart('\uFEFF'));
                        // Column 2 is SpeedFeedbackRpm; the recorded series must pass the same
                        // analysis with its mean within 150 rpm of the target.
                        var speeds = csv.Skip(1).Select(l => short.Parse(l.Split(',')[2])).ToList();
                        Assert.True(DriveTestSpeedRunAnalysis.TryAnalyzeSpeedRun(speeds, rpm, out _, out _, out _, out _, out _, out var avg));
                        Assert.InRange(avg, rpm - 150, rpm + 150);
                    }
                    var saved = File.ReadAllLines(Path.Combine(dir, "TestResult.txt"));
                    Assert.Equal("#ICAN DriveTestResult v1", saved[0].TrimStart('\uFEFF'));
                    Assert.Contains(saved, l => l.Contains("bt-test.xml"));      // the post-reset import ran
                    Assert.DoesNotContain(DriveTestSpeedRunAnalysis.SpeedRunFailLinePrefix, results);
                    // Exactly one pass line per target, 700 and 10000.
                    Assert.Equal(2, results.Split('\n').Count(l => l.Contains(DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix)));
                    Directory.Delete(dir, true);
                }
            }
            finally
            {
                File.Delete(cfg);
                Directory.Delete(paramDir, true);
            }
        });

        [Fact]
        public void BoardTest_FaultyDriveFailsTheHighSpeedRun_WrongNumberRefused_StopCancels() => Workbench.OnUiThread(() =>
        {
            // The simulated motor is capped at 9000 rpm, so the 10000 rpm step cannot reach its
            // target.
            using (var wb = new Workbench("--speed-cap 9000"))
            {
                // Wrong product number: refused at the first step, the drive's number stays.
                var form = Open(wb, "12345");
                var results = RunToEnd(wb, form, 20);
                Assert.Contains(Workbench.Txt("ICAN.DriveTest.Err.BadProductionNo"), wb.Messages.Last());
                Assert.True(wb.Sim.Host.ReadDriverModel(0, out _, out _, out _, out var serial, out _));
                // The drive keeps its serial of 1 because the number was refused before anything
                // was written.
                Assert.Equal(1, serial);

                // Stop during the run.
                Workbench.Get<TextBox>(form, "txtProductNo").Text = ProductNo;
                int before = wb.MessageCount;
                Workbench.Click(form, "btnStart_Click");
                // Waits until the factory reset is logged, so Stop lands in the middle of the run.
                Assert.True(Workbench.Pump(() => Results(form).Contains(Workbench.Txt("ICAN.DriveTest.Log.FactoryResetOk")), 20));
                Workbench.Click(form, "btnStop_Click");
                Assert.True(Workbench.Pump(() => wb.MessageCount > before && !Workbench.Get<bool>(form, "_testRunning"), 30));
                Assert.Contains(Workbench.Txt("ICAN.DriveTest.Msg.TestStopped"), wb.Messages.Last());

                // The capped motor never reaches 10000 rpm: 700 passes, 10000 fails.
                results = RunToEnd(wb, form, 120);
                // StartsWith counts only pass lines, and just the 700 rpm run passes.
                Assert.Equal(1, results.Split('\n').Count(l => l.StartsWith(DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix)));
                Assert.Contains(Workbench.Txt("ICAN.DriveTest.Verdict.NoPlateauFmt"), wb.Messages.Last());
                var dir = Workbench.Get<string>(form, "LastRecordsBrowseDirectory");
                // The failed run still leaves its waveform file for inspection.
                Assert.True(File.Exists(Path.Combine(dir, "Slot0_Target10000rpm_Waveform.csv")));
                Directory.Delete(dir, true);
            }
        });
    }
}
