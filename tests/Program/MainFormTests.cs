/*
 * These tests start MainForm as the program does and check its screen: catalog text in the title
 * and toolbar, the adapter list's right-click menu, moving workspace tabs between columns, and
 * whether the status monitor polls while its page is in front. They also check locale lookup and
 * the offline parameter page. They share the SimulatedDrive collection, so forms are made on one
 * thread one test at a time. Private members are reached through Workbench. Several assertions
 * compare zh-CN catalog text, which is why the locale is put back to zh-CN whenever a test changes
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Analyzer;
using Bravevia.IMotion.CAN.CanTraffic;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Parameter;
using Bravevia.IMotion.CAN.StatusMonitor;
using Bravevia.IMotion.Tests.BoardTest;
using DevComponents.DotNetBar;
using Xunit;

namespace Bravevia.IMotion.Tests.Program
{
    /// <summary>
    /// The program's first screen, started as Program.Main starts it (string catalog, then MainForm), under Xvfb.
    /// </summary>
    [Collection(Bravevia.IMotion.Tests.Drive.SimulatedDrive.Collection)]
    public class MainFormTests
    {
        [Fact]
        public void ProgramStartsWithCatalogTextAndTheToolbar()
        {
            IcanLocalization.Initialize();
            IcanLocalization.SetLocale("zh-CN", false);   // a known start, whatever locale was saved
            using (var form = new MainForm())
            {
                form.Show();
                Application.DoEvents();

                Assert.StartsWith(Ican.T("ICAN.Main.Title.Customer"), form.Text);
                // No raw catalog key may remain in the title.
                Assert.DoesNotContain("ICAN.", form.Text);
                var visible = Workbench.All(form).OfType<ButtonX>().Where(p => p.Visible).Select(p => p.Text).ToList();
                Assert.Contains("搜索设备", visible);
                Assert.Contains("连接设备", visible);
                Assert.Contains("参数", visible);
                form.Close();
            }
        }

        [Fact]
        public void AdapterListRightClickShowsTheVendorsSupportedDevices()
        {
            IcanLocalization.Initialize();
            using (var sim = new Bravevia.IMotion.Tests.Drive.SimulatedDrive(open: false))
            using (var form = new MainForm())
            {
                form.Show();
                var combo = Workbench.Get<ComboBox>(form, "comboAnalyzerVendor");
                Assert.True(Workbench.Pump(() => combo.Items.Count > 0, 20), "no adapter found");
                string shown = null;
                // A timer, not code after the click, closes the supported-devices window and keeps
                // its title.
                var closer = new Timer { Interval = 100 };
                closer.Tick += (s, e) =>
                {
                    foreach (var f in Application.OpenForms.OfType<AnalyzerVendorSupportedDevicesForm>().ToList())
                    {
                        shown = f.Text;
                        f.Close();
                    }
                };
                closer.Start();

                // This calls the combo's protected OnMouseDown through reflection, with the right
                // button at (10, 5).
                Workbench.Call(combo, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 10, 5, 0));   // as a right press on the list
                var menu = Workbench.Get<ContextMenuStrip>(form, "_analyzerVendorRowContextMenu");
                // A right press must open the row menu without dropping the list down.
                Assert.False(combo.DroppedDown);
                Assert.True(menu.Visible);
                menu.Items[0].PerformClick();
                closer.Stop();
                Assert.StartsWith("支持设备 — ", shown);
                form.Close();
            }
        }

        [Fact]
        public void TabDraggedToTheGutterOpensInTheNextColumnAndComesBack()
        {
            IcanLocalization.Initialize();
            using (var sim = new Bravevia.IMotion.Tests.Drive.SimulatedDrive())
            using (var form = new MainForm())
            {
                form.Show();
                Workbench.Set(form, "HostComputer", sim.Host);
                Workbench.Call(form, "EnsureDriveTab", 0, sim.Node);
                Workbench.Click(form, "btnMotionControl_Click");
                Workbench.Click(form, "btnCanTrafficLog_Click");
                var host = Workbench.Get<Control>(form, "workspaceHost");
                var slots = Workbench.Get<Dictionary<string, WorkspaceDocumentSlot>>(host, "slotsByKey").Values;   // the host's open tabs, live
                var log = slots.Single(s => s.EmbeddedForm is CanTrafficLogForm);
                var motion = slots.Single(s => s != log);
                // The drag data carries the slot's key as a string, with the log slot as the
                // default; x is the drop position within the pane.
                DragEventArgs Drop(WorkspaceDocumentSlot slot = null, int x = 0) => new DragEventArgs(new DataObject(DataFormats.StringFormat, (slot ?? log).Key), 0, x, 0, DragDropEffects.Move, DragDropEffects.Move);

                Workbench.Call(host, "CompleteTabDragDrop", Drop(), WorkspacePane.Middle);   // the gutter's pane: the next empty column
                Application.DoEvents();
                Assert.Equal(WorkspacePane.Middle, log.Pane);
                // Both columns must have a width after the move, and the moved page must be
                // visible.
                Assert.True(log.EmbeddedForm.Visible && log.Panel.Width > 0 && motion.Panel.Width > 0);

                Workbench.Call(host, "CompleteTabDragDrop", Drop(), WorkspacePane.Primary);   // back into the first column
                Assert.Equal(WorkspacePane.Primary, log.Pane);
                Assert.True(log.EmbeddedForm.Visible && log.TabButton.Checked);
                // A middle-button release on the log's tab; afterwards the page left shown must
                // have its tab marked.
                Workbench.Call(host, "TabButton_MouseUp", log.TabButton, new MouseEventArgs(MouseButtons.Middle, 1, 0, 0, 0));
                Assert.True(motion.TabButton.Checked, "the page left shown has no marked tab");

                Workbench.Click(form, "btnSvcStatus1_Click");   // the status monitor polls while in front
                var status = slots.Single(s => s.EmbeddedForm is StatusRequest1MonitorForm);
                bool Polling() => Workbench.Get<bool>(status.EmbeddedForm, "_monitoring");
                Assert.True(Polling());
                Workbench.Call(host, "CompleteTabDragDrop", Drop(motion, 5000), WorkspacePane.Primary);   // 运动控制 reordered behind it, and shown
                // The page sent behind must have stopped polling.
                Assert.False(Polling(), "the status page sent behind still polls");
                Workbench.Call(host, "CompleteTabDragDrop", Drop(motion), WorkspacePane.Primary);   // 运动控制 to the front, still shown: a second pause
                Workbench.Call(host, "CompleteTabDragDrop", Drop(status), WorkspacePane.Primary);   // and back to the front
                // Moving the status page back to the front resumes polling, even after the motion
                // page has taken the front twice in a row.
                Assert.True(Polling(), "the status page brought to the front does not poll");
                form.Close();
            }
        }

        [Fact]
        public void CatalogResolvesKeysPerLocaleAndFallsBackToTheKey()
        {
            IcanLocalization.Initialize();
            try
            {
                IcanLocalization.SetLocale("zh-CN", persist: false);
                Assert.Equal("关于", Ican.T("ICAN.Main.Caption.About"));
                IcanLocalization.SetLocale("en-US", persist: false);
                Assert.Equal("About", Ican.T("ICAN.Main.Caption.About"));
                Assert.Equal("ICAN.No.Such.Key", Ican.T("ICAN.No.Such.Key"));
            }
            finally
            {
                // The locale goes back to zh-CN even if an assertion fails, since other tests
                // compare Chinese text.
                IcanLocalization.SetLocale("zh-CN", persist: false);
            }
        }

        [Fact]
        public void ParameterPageOfflineListsTheModelCatalog()
        {
            IcanLocalization.Initialize();
            // A null host and index -1 give the offline form, which lists the model's catalog
            // without reading a drive.
            using (var form = new ConfigParameterForm("CDA072", null, -1))
            {
                Assert.True(form.TryValidateBeforeWorkspaceShow(out _));
                form.Show();

                var grid = Workbench.All(form).OfType<DataGridView>().Single();
                // This model's catalog fills the grid with 21 rows, and the first row's second
                // cell holds the first parameter's name.
                Assert.Equal(21, grid.Rows.Count);
                Assert.Equal("控制模式", grid.Rows[0].Cells[1].Value);
                form.Close();
            }
        }
    }
}
