/*
 * Switches the UI language with MainForm and a CAN traffic log form open and checks that the open
 * forms are relabelled, along with a form opened after each switch. A second test checks that the
 * website and update handlers return within 10 seconds and that the help dialog shows the assembly
 * version. Message boxes are captured by Ui.MessageBoxes instead of being shown. The locale in
 * effect before the test is restored in finally.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.CanTraffic;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Common.Device;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.Tests.BoardTest;
using Xunit;

namespace Bravevia.IMotion.Tests.Drive
{
    /// <summary>Job 8: language switch relabels open forms; website, about and check-for-update answer without hanging.</summary>
    [Collection(SimulatedDrive.Collection)]
    public class LanguageAndLinksTests
    {
        [Fact]
        public void LanguageSwitchRelabelsOpenForms()
        {
            IcanLocalization.Initialize();
            var original = IcanLocalization.CurrentLocale;
            try
            {
                // The second argument is false here, while the restore in finally passes true.
                IcanLocalization.SetLocale("zh-CN", false);   // a known start, whatever locale was saved
                using (var boxes = new Ui.MessageBoxes())
                using (var recorder = new CanTrafficRecorder())
                using (var main = new MainForm())
                using (var log = new CanTrafficLogForm(recorder))
                {
                    main.Show();
                    log.Show();
                    var search = Workbench.All(main).Single(c => c.Name == "btnSearch");
                    var filter = Workbench.Get<ComboBox>(log, "cboFilterDirection");
                    var seen = new System.Collections.Generic.List<string>();
                    foreach (var locale in new[] { "en-US", "ja-JP", "zh-CN" })
                    {
                        // TrySetCaptionLanguage is called as the menu would call it. DoEvents then
                        // lets the forms process the relabelling before their texts are read.
                        Workbench.Call(main, "TrySetCaptionLanguage", locale);
                        Application.DoEvents();
                        Assert.Equal(locale, IcanLocalization.CurrentLocale);
                        Assert.Equal(Ican.T("ICAN.CanLog.Filter.All"), filter.Items[0]);
                        Assert.StartsWith(Ican.T("ICAN.Main.Title.Customer"), main.Text);
                        using (var motion = new Bravevia.IMotion.CAN.MotionControl.MotionControlForm(main))   // a page opened after the switch
                        {
                            motion.Show();
                            // Four texts are recorded per locale: the main toolbar button, the
                            // log's Clear button, the log filter's first item, and a button on the
                            // page just opened.
                            seen.Add(search.Text + "|" + Workbench.All(log).Single(c => c.Name == "btnClear").Text + "|" + filter.Items[0]
                                + "|" + Workbench.All(motion).Single(c => c.Name == "btnSvcMotionControl").Text);
                        }
                    }
                    for (var i = 0; i < 4; i++)                              // toolbar, open page, catalog and new page: one text per locale
                        Assert.Equal(3, seen.Select(s => s.Split('|')[i]).Distinct().Count());
                    Assert.Equal(3, boxes.Seen.Count);                   // "language changed" each time
                    // The loop ended on zh-CN, so the toolbar shows the Chinese label again.
                    Assert.Equal("搜索设备", search.Text);
                }
            }
            finally
            {
                // The saved locale is restored even if an assertion fails.
                IcanLocalization.SetLocale(original, true);
            }
        }

        [Fact]
        public void WebsiteAboutAndUpdateDoNotHang()
        {
            IcanLocalization.Initialize();
            using (var boxes = new Ui.MessageBoxes())
            using (var main = new MainForm())
            {
                main.Show();
                // Each handler must return within 10 s, whether it opens a browser or reports that
                // it cannot.
                foreach (var handler in new[] { "CaptionWebsite_Click", "btnUpdate_Click" })
                {
                    var watch = Stopwatch.StartNew();
                    Workbench.Click(main, handler);                            // opens a browser, or says it cannot
                    Assert.True(watch.ElapsedMilliseconds < 10000, handler);
                }
                Workbench.Call(main, "ShowSoftwareHelpDialog");
                // The help dialog's text includes the executing MainForm assembly's version.
                Assert.Contains(typeof(MainForm).Assembly.GetName().Version.ToString(), boxes.Seen.Last());
            }
        }
    }
}
