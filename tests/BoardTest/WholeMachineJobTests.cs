/*
 * Runs both whole-machine tests on the simulated drive through MainForm's handlers, using a
 * two-parameter XML file written to the temp folder. Plan 1 runs once with the file, expecting the
 * import, two passing speed runs and the saved result files. It then runs again without a file and
 * with a near-zero mean-current limit, expecting no import, no pass line and a current verdict.
 * Plan 2 checks its summary CSV row, then stops a run while the motor turns and waits for the
 * simulated speed to fall near zero.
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
    /// The whole-machine tests started from MainForm's handlers: plan 1 with a parameter file imported and the current
    /// thresholds and 700 rpm speed band applied (a tight current limit fails the run); plan 2 with its forward/reverse step
    /// and WholeMachineTest2Summary.csv.
    /// </summary>
    [Collection(SimulatedDrive.Collection)]
    public class WholeMachineJobTests
    {
        /// <summary>
        /// Both tests write to the same fixed temp path, and each deletes the file once its
        /// workbench is disposed.
        /// </summary>
        static string ParamFile()
        {
            var path = Path.Combine(Path.GetTempPath(), "wm-test-params.xml");
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><Drive><Parameters>" +
                "<Parameter Type=\"Parameter\"><PrIndex>1</PrIndex><PrSubIndex>1</PrSubIndex><EEPValue>300</EEPValue><Attribute>0</Attribute><DataLength>4</DataLength></Parameter>" +
                // Read-only P3.00 (attribute bits 0 and 8), as the Parameter page exports it: the drive refuses it, the import skips it.
                "<Parameter Type=\"Parameter\"><PrIndex>3</PrIndex><PrSubIndex>0</PrSubIndex><EEPValue>1</EEPValue><Attribute>257</Attribute><DataLength>4</DataLength></Parameter>" +
                "</Parameters></Drive>");
            return path;
        }

        [Fact]
        public void WholeMachine_ImportsParams_AppliesThresholds_TightLimitFails() => Workbench.OnUiThread(() =>
        {
            var param = ParamFile();
            using (var wb = new Workbench())
            {
                Workbench.Click(wb.Main, "btnDriveTestSupplier_Click");
                var form = wb.Hosted<DriveWholeMachineTestForm>();
                Assert.NotNull(form);
                Workbench.Get<TextBox>(form, "txtParamFile").Text = param;
                // The value returned holds the run's result text, which the checks below search
                // line by line.
                var results = BoardTestJobTests.RunToEnd(wb, form, 120);
                Assert.Contains(Workbench.Txt("ICAN.DriveTest.Msg.AllTestStepsDone"), wb.Messages.Last());
                Assert.Contains(Workbench.Txt("ICAN.DriveTest.Log.ParamImportDoneFmt"), results);
                // The step list of this form must not include the step that writes the driver
                // number.
                Assert.DoesNotContain(Workbench.Txt("ICAN.DriveTest.Step.WriteDriverNumber"), string.Join("|", Workbench.Get<string[]>(form, "_stepDefaultTexts")));
                // Exactly two result lines carry the pass prefix, one for each speed run.
                Assert.Equal(2, results.Split('\n').Count(l => l.StartsWith(DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix)));
                var dir = Workbench.Get<string>(form, "LastRecordsBrowseDirectory");
                var saved = File.ReadAllLines(Path.Combine(dir, "TestResult.txt"));
                // TrimStart tolerates a leading byte-order mark on the header line.
                Assert.Equal("#ICAN DriveTestResult v1", saved[0].TrimStart('\uFEFF'));
                Assert.True(File.Exists(Path.Combine(dir, "Slot0_Target700rpm_Waveform.csv")));
                Directory.Delete(dir, true);

                // A mean-current limit far below the motor's current fails the 700 rpm run; no import without a file.
                Workbench.Get<TextBox>(form, "txtParamFile").Text = "";
                // A mean-current limit of 0.0001 is far below any current the motor draws, so the
                // run's current check must fail.
                Workbench.Get<NumericUpDown>(form, "numCurrentMean1000").Value = 0.0001m;
                results = BoardTestJobTests.RunToEnd(wb, form, 120);
                Assert.DoesNotContain(Workbench.Txt("ICAN.DriveTest.Log.ParamImportDoneFmt"), results);
                // With the limit failing, no result line may carry the pass prefix.
                Assert.DoesNotContain(results.Split('\n'), l => l.StartsWith(DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix));
                Assert.Contains(Workbench.Txt("ICAN.DriveTest.Verdict.CurrentMeanFmt"), wb.Messages.Last());
                Directory.Delete(Workbench.Get<string>(form, "LastRecordsBrowseDirectory"), true);
            }
            File.Delete(param);
        });

        [Fact]
        public void WholeMachine2_RunsForwardReverse_WritesSummaryCsv() => Workbench.OnUiThread(() =>
        {
            var param = ParamFile();
            using (var wb = new Workbench())
            {
                Workbench.Click(wb.Main, "btnDriveTest2Supplier_Click");
                var form = wb.Hosted<DriveWholeMachineTest2Form>();
                Assert.NotNull(form);
                Workbench.Get<TextBox>(form, "txtParamFile").Text = param;
                // The motor number must come back as the first column of the summary row.
                Workbench.Get<TextBox>(form, "_txtMotorNo").Text = "M42";
                var results = BoardTestJobTests.RunToEnd(wb, form, 150);
                Assert.Contains(Workbench.Txt("ICAN.DriveTest.Msg.AllTestStepsDone"), wb.Messages.Last());
                Assert.Contains(Workbench.Txt("ICAN.DriveTest.Log.ParamImportDoneFmt"), results);
                var dir = Workbench.Get<string>(form, "LastRecordsBrowseDirectory");
                var csv = File.ReadAllLines(Path.Combine(dir, "WholeMachineTest2Summary.csv"));
                Assert.Equal("MotorNumber,LowSpeedMaxCurrent_mA,ConstantSpeedAvgCurrent_mA,ParameterFile,TestTime", csv[0].TrimStart('\uFEFF'));
                // Splitting on commas reads the columns by position: motor number, both currents,
                // parameter file, time.
                var row = csv[1].Split(',');
                Assert.Equal("M42", row[0]);
                // Both measured currents must be positive; the row is the failure text.
                Assert.True(double.Parse(row[1]) > 0 && double.Parse(row[2]) > 0, csv[1]);
                Assert.Equal(param, row[3]);
                Directory.Delete(dir, true);

                // Stop while the motor turns forward: the motor is switched off on the way out.
                int before = wb.MessageCount;
                Workbench.Click(form, "btnStart_Click");
                // The bidirectional-run log line marks the motor turning, and Stop is clicked only
                // after it appears.
                Assert.True(Workbench.Pump(() => BoardTestJobTests.Results(form).Contains(Workbench.Txt("ICAN.DriveTest.Log.WholeMachine2BidirectionalRunFmt")), 90));
                Workbench.Click(form, "btnStop_Click");
                // Stopping must end the run and show a message box within 30 s.
                Assert.True(Workbench.Pump(() => wb.MessageCount > before && !Workbench.Get<bool>(form, "_testRunning"), 30));
                // The simulated speed must settle within 10 rpm of zero, which shows the motor was
                // switched off.
                Assert.True(Workbench.Pump(() => Math.Abs(MotionTests.Speed(wb.Sim)) <= 10, 15), MotionTests.Speed(wb.Sim).ToString());
                var stopped = Workbench.Get<string>(form, "LastRecordsBrowseDirectory");
                // A stopped run may leave no directory, so it is removed only if present.
                if (stopped != null && Directory.Exists(stopped)) Directory.Delete(stopped, true);
            }
            File.Delete(param);
        });
    }
}
