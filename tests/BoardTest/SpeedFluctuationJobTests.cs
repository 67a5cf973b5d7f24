/*
 * Runs the speed-fluctuation test on the simulated drive through MainForm's handler. The first
 * test lets a forward and reverse run finish and reloads the saved summary. It checks that both
 * direction windows sit near the target and that the average and fluctuation, recomputed from the
 * record's samples, match the record and the labels. It then loads the record back into a cleared
 * form. The second test caps the simulated speed below the target, so the run ends with a timeout
 * message and a single not-reached log line.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.BoardTest;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.Tests.Drive;
using Xunit;

namespace Bravevia.IMotion.Tests.BoardTest
{
    /// <summary>
    /// The speed-fluctuation test started from MainForm's handler: a forward and a reverse run at the target, the average
    /// and fluctuation % shown and saved in SpeedFluctuationTest.csv, and that record loaded back into a fresh display.
    /// </summary>
    [Collection(SimulatedDrive.Collection)]
    public class SpeedFluctuationJobTests
    {
        [Fact]
        public void SpeedFluctuation_RunsBothDirections_SavesRecord_LoadsItBack() => Workbench.OnUiThread(() =>
        {
            using (var wb = new Workbench())
            {
                Workbench.Click(wb.Main, "btnSpeedFluctuationTest_Click");
                var form = wb.Hosted<SpeedFluctuationTestForm>();
                Assert.NotNull(form);
                Workbench.Get<NumericUpDown>(form, "numTargetSpeed").Value = 1000;
                Workbench.Get<NumericUpDown>(form, "numHoldTimeMs").Value = 2000;
                // A successful run must add no message box; the count taken here is compared once
                // the run ends.
                int before = wb.MessageCount;
                Workbench.Click(form, "btnStartTest_Click");
                // The first wait gives the run 5 s to start and the second gives it 90 s to
                // finish; the simulator's log becomes the failure text.
                Assert.True(Workbench.Pump(() => Workbench.Get<bool>(form, "_testRunning"), 5));
                Assert.True(Workbench.Pump(() => !Workbench.Get<bool>(form, "_testRunning"), 90), wb.Sim.Log);
                Assert.Equal(before, wb.MessageCount);
                string avg = Workbench.Get<Label>(form, "lblAvgSpeedValue").Text, fluct = Workbench.Get<Label>(form, "lblFluctuationValue").Text;

                // The saved record: both direction windows at the target, its figures those shown and computed from its samples.
                var dir = Workbench.Get<string>(form, "s_lastSpeedFluctRecordsBrowseDirectory");
                // The summary file sits in the directory the form last used for records.
                var path = Path.Combine(dir, SpeedFluctuationTestRecord.DefaultSummaryFileName);
                Assert.True(SpeedFluctuationTestRecord.TryLoad(path, out var rec, out var err), err);
                Assert.Equal((1000, 2000), (rec.TargetSpeedRpm, rec.HoldTimeMs));
                var s = rec.SpeedSamples;
                Assert.True(rec.ForwardWindowFirstIndex >= 0 && rec.ReverseWindowFirstIndex > rec.ForwardWindowLastIndex);
                // Each window is inclusive at both ends; for example, first 10 and last 19 give
                // Take(10). Forward samples must lie within 100 rpm of +1000 and reverse samples
                // within 100 rpm of -1000.
                Assert.All(s.Skip(rec.ForwardWindowFirstIndex).Take(rec.ForwardWindowLastIndex - rec.ForwardWindowFirstIndex + 1), v => Assert.InRange(v, 900, 1100));
                Assert.All(s.Skip(rec.ReverseWindowFirstIndex).Take(rec.ReverseWindowLastIndex - rec.ReverseWindowFirstIndex + 1), v => Assert.InRange(v, -1100, -900));
                // Only the window indices are set, which is all that the combined computation is
                // given besides the samples.
                var fw = new SpeedFluctuationDirectionResult { WindowFirstIndex = rec.ForwardWindowFirstIndex, WindowLastIndex = rec.ForwardWindowLastIndex };
                var rv = new SpeedFluctuationDirectionResult { WindowFirstIndex = rec.ReverseWindowFirstIndex, WindowLastIndex = rec.ReverseWindowLastIndex };
                Assert.True(SpeedFluctuationRunAnalysis.TryComputeCombined(s, fw, rv, out var a, out var f, out err), err);
                // The figures are compared as formatted text, so differences below display
                // precision do not fail the test.
                Assert.Equal(SpeedFluctuationRunAnalysis.FormatRpm(a), SpeedFluctuationRunAnalysis.FormatRpm(rec.AvgSpeedRpm));
                Assert.Equal(SpeedFluctuationRunAnalysis.FormatFluctuationPct(f), SpeedFluctuationRunAnalysis.FormatFluctuationPct(rec.FluctuationPct));
                Assert.Equal((SpeedFluctuationRunAnalysis.FormatRpm(a), SpeedFluctuationRunAnalysis.FormatFluctuationPct(f)), (avg, fluct));
                Assert.InRange(a, 950, 1050);
                Assert.InRange(f, 0.0, 10.0);

                // Loading it back into a cleared display restores the settings, figures and log.
                var log = Workbench.Get<ListBox>(form, "listTestResults");
                int lines = log.Items.Count;
                // The hold time is changed and the results cleared so that the load visibly
                // restores 2000 and the figures.
                Workbench.Get<NumericUpDown>(form, "numHoldTimeMs").Value = 5000;
                Workbench.Call(form, "ClearResultsUi");
                // The file dialog opened by the export-results handler is answered with the
                // record's path, and the record is then loaded into the form.
                wb.OnDialog = d => Workbench.AnswerFileDialog(d, path);
                Workbench.Click(form, "btnExportResults_Click");
                Assert.Equal(2000, Workbench.Get<NumericUpDown>(form, "numHoldTimeMs").Value);
                Assert.Equal((avg, fluct), (Workbench.Get<Label>(form, "lblAvgSpeedValue").Text, Workbench.Get<Label>(form, "lblFluctuationValue").Text));
                // Empty lines in the record are not listed, and the reloaded list must be no more
                // than two lines shorter than the list from the run.
                Assert.Equal(rec.LogLines.Count(l => l.Length > 0), log.Items.Count);
                Assert.InRange(log.Items.Count, lines - 2, lines);
                Directory.Delete(dir, true);
            }
        });

        [Fact]
        public void SpeedFluctuation_TargetNotReached_Reported() => Workbench.OnUiThread(() =>
        {
            // The speed cap keeps the simulated drive below the form's target speed, so the target
            // is never reached.
            using (var wb = new Workbench("--speed-cap 500"))
            {
                Workbench.Click(wb.Main, "btnSpeedFluctuationTest_Click");
                var form = wb.Hosted<SpeedFluctuationTestForm>();
                Workbench.Get<NumericUpDown>(form, "numHoldTimeMs").Value = 1000;
                int before = wb.MessageCount;
                Workbench.Click(form, "btnStartTest_Click");
                Assert.True(Workbench.Pump(() => Workbench.Get<bool>(form, "_testRunning"), 5));
                // This waits for the run to end and for a new message box, because both belong to
                // the failure path.
                Assert.True(Workbench.Pump(() => !Workbench.Get<bool>(form, "_testRunning") && wb.MessageCount > before, 60), wb.Sim.Log);
                // "_" is the label's text when no fluctuation figure was produced.
                Assert.Equal("_", Workbench.Get<Label>(form, "lblFluctuationValue").Text);
                var log = BoardTestJobTests.Results(form);
                // The not-reached line is logged once, and the box shows the timeout, not "no speed data".
                var notReached = Ican.F("ICAN.SpeedFluct.Log.TargetNotReachedEndFmt", (int)Workbench.Get<NumericUpDown>(form, "numTargetSpeed").Value);
                Assert.Single(log.Split('\n'), l => l.Contains(notReached));
                // The list is locked just as the workbench locks it when adding a message box
                // text.
                lock (wb.Messages) Assert.Contains(Workbench.Txt("ICAN.SpeedFluct.Err.ReachTargetTimeoutFmt"), wb.Messages.Last());
                var dir = Workbench.Get<string>(form, "s_lastSpeedFluctRecordsBrowseDirectory");
                // A failed run may have saved nothing, so the directory is removed only when it
                // exists.
                if (dir != null && Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        });
    }
}
