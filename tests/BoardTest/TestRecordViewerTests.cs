/*
 * Builds a temporary waveform record, a speed log and a result file, then opens them through the
 * board test's view button. The first answer to the file dialog picks the waveform. The test
 * checks that the saved result text comes back and that the speed series equals the written
 * samples, with every other series the same length. The second answer picks the speed log. The
 * dialog callback captures the log viewer's row count and analysis text before closing it, and no
 * message box may appear.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.BoardTest;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.Tests.Drive;
using Xunit;

namespace Bravevia.IMotion.Tests.BoardTest
{
    /// <summary>
    /// The test record viewer (the board test's view button): a saved waveform record re-plotted with its result text, and
    /// a speed log opened in <see cref="DriveTestSpeedLogViewerForm"/> with its plateau analysis.
    /// </summary>
    [Collection(SimulatedDrive.Collection)]
    public class TestRecordViewerTests
    {
        [Fact]
        public void RecordViewer_ReplotsSavedRecord_OpensSpeedLog() => Workbench.OnUiThread(() =>
        {
            // A unique directory per run; the finally block removes it even when an assertion
            // fails.
            var dir = Path.Combine(Path.GetTempPath(), "drive-record-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            const int n = 700;
            // The ramp runs 0, 7, …, 693 over the first 100 samples, then cycles 700, 701, 699
            // (i=100 gives 700 + 1 - 1), which is the plateau the viewer must find.
            short Speed(int i) => (short)(i < 100 ? i * 7 : 700 + (i % 3) - 1);
            var wave = new StringBuilder("Index,ElapsedMs,SpeedFeedbackRpm,TorqueCommandPct,CurrentA\n");
            var log = new StringBuilder("Index,ElapsedMs,SpeedFeedbackRpm\n");
            for (int i = 0; i < n; i++)
            {
                // Elapsed time is twice the index; torque and current stay constant so only their
                // series length is checked.
                wave.Append($"{i},{i * 2},{Speed(i)},5,0.25\n");
                log.Append($"{i},{i * 2},{Speed(i)}\n");
            }
            var wavePath = Path.Combine(dir, "Slot0_Target700rpm_Waveform.csv");
            var logPath = Path.Combine(dir, "Slot0_Target700rpm_SpeedLog.csv");
            // UTF8Encoding(true) writes a byte-order mark, so the record files start with one.
            File.WriteAllText(wavePath, wave.ToString(), new UTF8Encoding(true));
            File.WriteAllText(logPath, log.ToString(), new UTF8Encoding(true));
            // A header line and then tab-separated lines; the view shows only the text after each
            // tab, as the assertion below expects.
            File.WriteAllText(Path.Combine(dir, "TestResult.txt"), "#ICAN DriveTestResult v1\n0\tsaved line one\n0\tsaved line two\n", new UTF8Encoding(true));
            try
            {
                using (var wb = new Workbench())
                {
                    Workbench.Click(wb.Main, "btnDriveTest_Click");
                    var form = wb.Hosted<DriveBoardTestForm>();

                    // Saved record: result text loaded back, speed/torque/current re-plotted.
                    wb.OnDialog = f => Workbench.AnswerFileDialog(f, wavePath);
                    Workbench.Click(form, "btnViewSpeedLog_Click");
                    Assert.Equal("saved line one\nsaved line two", BoardTestJobTests.Results(form));
                    // The chart's series list is read through private members, and the speed
                    // series is found by its monitor item.
                    var series = ((IEnumerable)Workbench.Get(Workbench.Get(form, "_driveWaveChartXy"), "_ChartSeries")).Cast<WaveFormChartSeries>().ToList();
                    var speed = series.First(s => ReferenceEquals(s.MonitorItem, Workbench.Get(form, "_driveWaveMonSpeed")));
                    Assert.Equal(Enumerable.Range(0, n).Select(i => (double)Speed(i)), speed.RawDatas);
                    Assert.True(series.Where(s => s != speed).All(s => s.RawDatas.Count == n));

                    // Speed log: rows listed and the 700 rpm plateau found.
                    DriveTestSpeedLogViewerForm viewer = null;
                    int rows = 0;
                    string analysis = null;
                    // The callback returns true after answering the file dialog with the log path.
                    // The next dialog, the viewer, has its grid and analysis read before it is
                    // closed. Any other form returns false and is cancelled by the workbench.
                    wb.OnDialog = f =>
                    {
                        if (Workbench.AnswerFileDialog(f, logPath)) return true;
                        if (!(f is DriveTestSpeedLogViewerForm v)) return false;
                        viewer = v;
                        rows = Workbench.Get<DataGridView>(v, "grid").Rows.Count;
                        analysis = Workbench.Get<Control>(v, "lblAnalysis").Text;
                        v.Close();
                        return true;
                    };
                    int before = wb.MessageCount;
                    Workbench.Click(form, "btnViewSpeedLog_Click");
                    Assert.NotNull(viewer);
                    Assert.Equal(before, wb.MessageCount);
                    Assert.Equal(n, rows);
                    // Txt keeps the catalog text up to its first format argument, so this checks
                    // the fixed wording of the plateau line.
                    Assert.Contains(Workbench.Txt("ICAN.DriveTest.Verdict.PlateauSpeedFmt"), analysis);
                    Assert.StartsWith(DriveTestSpeedRunAnalysis.SpeedRunPassLinePrefix, analysis);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        });
    }
}
