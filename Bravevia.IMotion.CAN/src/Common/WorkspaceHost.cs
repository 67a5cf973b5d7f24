/*
 * Manages a tabbed document workspace of up to three side-by-side columns, each made of a custom
 * row of tab buttons over a tab control whose own strip stays hidden. Documents are embedded forms
 * kept in a key-to-slot dictionary. Each slot ties together one button, one tab item, one panel
 * and its form, and every open, select, move or close keeps those four in step. Tab buttons drag
 * by their key string onto another bar, onto a column body, or onto the free part of the tab row,
 * which moves the document into an empty column. Column widths follow which columns hold buttons:
 * a change in that set resets them to equal percents, and the splitters then shift percent between
 * two neighbours.
 */
using DevComponents.DotNetBar;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Parameter;

namespace Bravevia.IMotion.CAN.Common
{
    /// <summary>
    /// Hosts embedded document forms in up to three columns (primary, middle, secondary). Each column has its own
    /// tab button bar above a <see cref="SuperTabControl"/> whose built-in tab strip is hidden.
    /// </summary>
    internal sealed class WorkspaceHost : UserControl
    {
        /// <summary>Minimum width of a tab button.</summary>
        private const int MinTabButtonWidth = 75;

        /// <summary>
        /// Height of every tab button created at runtime; with the 3-pixel top and bottom margins
        /// it fills the 36-pixel bar row exactly (30 + 3 + 3).
        /// </summary>
        private const int TabButtonHeight = 30;

        /// <summary>
        /// Maximum height of each tab bar flow, and the base of the fallback tab-row hit height (36
        /// + 12 = 48 pixels) used when no bar reports a bottom edge.
        /// </summary>
        private const int TabBarRowHeight = 36;
        /// <summary>
        /// Added to the measured caption width; a 40-pixel caption gives 68, which is then raised
        /// to the 75 minimum.
        /// </summary>
        private const int HorizontalTabPadding = 28;
        /// <summary>
        /// Width of grid columns 1 and 3 when their splitter shows; also subtracted from the grid
        /// width before pixel drags are turned into percents.
        /// </summary>
        private const int SplitterColumnWidth = 9;
        /// <summary>
        /// Bottom padding shared by the three tab controls and each new tab panel.
        /// </summary>
        private const int SuperTabContentPaddingBottom = 9;
        /// <summary>
        /// Lower bound, in percent, that a splitter drag leaves to either of its two panes.
        /// </summary>
        private const float MinPanePercentWhenResizing = 8f;

        /// <summary>
        /// Maps pane index 0, 1, 2 to grid columns 0, 2, 4; the odd columns hold the splitters.
        /// </summary>
        private static readonly int[] ContentPaneGridColumns = { 0, 2, 4 };

        /// <summary>
        /// One slot per document key, compared ordinally; closing removes the entry, so an open
        /// document can be found and reused by its key.
        /// </summary>
        private readonly Dictionary<string, WorkspaceDocumentSlot> slotsByKey =
            new Dictionary<string, WorkspaceDocumentSlot>(StringComparer.Ordinal);

        /// <summary>Percent widths for visible panes only; zero when a pane is collapsed.</summary>
        private readonly float[] contentColumnPercents = { 100f, 0f, 0f };

        /// <summary>
        /// Slot whose button got a left press; cleared as soon as a drag starts, so one press
        /// starts at most one drag.
        /// </summary>
        private WorkspaceDocumentSlot dragSlot;
        /// <summary>
        /// Screen position of that press, compared with the current mouse position to detect a
        /// drag.
        /// </summary>
        private Point dragStartScreen;
        /// <summary>
        /// Slot whose button opened the context menu, read by the Close item.
        /// </summary>
        private WorkspaceDocumentSlot contextMenuSlot;
        /// <summary>
        /// Bit mask of columns that had tab buttons at the last width pass (bit 0 primary, bit 1
        /// middle, bit 2 secondary); -1 matches no real mask, so the first pass always rebalances.
        /// </summary>
        private int lastActivePaneMask = -1;

        /// <summary>
        /// Both pane percents as they were when a splitter drag began; each delta is added to
        /// these, so the splitter's delta is read as the total offset since the drag began.
        /// </summary>
        private float splitDragLeftStartPercent;
        private float splitDragRightStartPercent;
        /// <summary>
        /// Pane pair the drag resolved to at its start; deltas that resolve to another pair are
        /// ignored.
        /// </summary>
        private int splitDragLeftPaneIndex;
        private int splitDragRightPaneIndex;

        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel workspaceGrid;
        private FlowLayoutPanel flowTabBarPrimary;
        private FlowLayoutPanel flowTabBarMiddle;
        private FlowLayoutPanel flowTabBarSecondary;
        private WorkspaceColumnSplitter splitterPrimaryMiddle;
        private WorkspaceColumnSplitter splitterMiddleSecondary;
        private SuperTabControl stcPrimary;
        private SuperTabControl stcMiddle;
        private SuperTabControl stcSecondary;
        private ContextMenuStrip tabContextMenu;
        private ToolStripMenuItem tabContextMenuCloseItem;
        /// <summary>
        /// Design-time preview buttons; the constructor removes them at runtime by their name
        /// prefix.
        /// </summary>
        private ButtonX tabDesignBtnCanLog;
        private ButtonX tabDesignBtnParam;
        private ButtonX tabDesignBtnStatus;

        /// <summary>
        /// Raised with the embedded form just before CloseSlot disposes it.
        /// </summary>
        public event Action<Form> EmbeddedFormDisposing;

        public WorkspaceHost()
        {
            InitializeComponent();
            // Keeps each bar to a single row before anything is added to it.
            ConfigureTabBarFlows();
            WireTabBarHostDebugBorders();

            // In design mode the preview buttons stay, so only the column widths and borders are
            // set up.
            if (DesignMode)
            {
                ApplyWorkspaceColumnWidths();
                InvalidateTabBarHostDebugBorders();
                return;
            }

            // Must run before the first ApplyWorkspaceColumnWidths: a column counts as occupied
            // when its flow holds any ButtonX, so leftover preview buttons would keep all three
            // columns open.
            ClearDesignTimeTabButtons();
            WireTabFlowDragDrop(flowTabBarPrimary, WorkspacePane.Primary);
            WireTabFlowDragDrop(flowTabBarMiddle, WorkspacePane.Middle);
            WireTabFlowDragDrop(flowTabBarSecondary, WorkspacePane.Secondary);
            // The grid itself takes drops on the free part of the tab row, outside the three bars.
            WireWorkspaceGridTabRowDragDrop();
            WireContentPaneDragDrop(stcPrimary, WorkspacePane.Primary);
            WireContentPaneDragDrop(stcMiddle, WorkspacePane.Middle);
            WireContentPaneDragDrop(stcSecondary, WorkspacePane.Secondary);
            WireColumnSplitters();
            // With no tab strips shown, the custom buttons are the only way to switch tabs.
            HideBuiltInSuperTabStrips();
            ConfigureSuperTabContentPadding();
            // With no documents yet, every content column is set to zero width and both splitters
            // hide.
            ApplyWorkspaceColumnWidths();
        }

        /// <summary>Re-applies localized strings for this control and its tab context menu.</summary>
        internal void ApplyIcanLocalizedResources()
        {
            // Applies the control's own localized resources through the shared applier.
            IcanWinFormsResourceApplier.Apply(this, typeof(WorkspaceHost));

            // The close item sits in the context menu's item collection, not among the child
            // controls, and is given its resources here under its own name.
            var rm = new System.ComponentModel.ComponentResourceManager(typeof(WorkspaceHost));
            rm.ApplyResources(tabContextMenuCloseItem, "tabContextMenuCloseItem");
        }

        private void ConfigureSuperTabContentPadding()
        {
            // Left, top and right stay at 3 pixels; only the bottom uses the wider padding.
            var superTabContentPadding = new Padding(3, 3, 3, SuperTabContentPaddingBottom);
            stcPrimary.Padding = superTabContentPadding;
            stcMiddle.Padding = superTabContentPadding;
            stcSecondary.Padding = superTabContentPadding;
        }

        private void ConfigureTabBarFlows()
        {
            foreach (var flow in new[] { flowTabBarPrimary, flowTabBarMiddle, flowTabBarSecondary })
            {
                flow.WrapContents = false;
                // A maximum width of 0 leaves the width unlimited, so a bar can grow sideways but
                // never taller than one row.
                flow.MaximumSize = new Size(0, TabBarRowHeight);
            }
        }

        private void WireTabBarHostDebugBorders()
        {
            // Each bar gets its own border colour, drawn by its Paint handler.
            AttachTabBarFlowPaintBorder(flowTabBarPrimary, Color.Red);
            AttachTabBarFlowPaintBorder(flowTabBarMiddle, Color.Green);
            AttachTabBarFlowPaintBorder(flowTabBarSecondary, Color.Yellow);
            // Bars move and resize with the grid, so their borders are repainted after each grid
            // resize.
            workspaceGrid.Resize += (s, e) => InvalidateTabBarHostDebugBorders();
            InvalidateTabBarHostDebugBorders();
        }

        private void AttachTabBarFlowPaintBorder(FlowLayoutPanel flow, Color borderColor)
        {
            flow.Paint += (sender, e) =>
            {
                var rect = flow.ClientRectangle;
                // DrawRectangle covers Width + 1 by Height + 1 pixels, so the rectangle is shrunk
                // by one to stay inside the client area; a bar collapsed to zero width draws
                // nothing.
                rect.Width -= 1;
                rect.Height -= 1;
                if (rect.Width <= 0 || rect.Height <= 0)
                    return;

                using (var pen = new Pen(borderColor, 3f))
                    e.Graphics.DrawRectangle(pen, rect);
            };
        }

        /// <summary>
        /// Makes the border Paint handlers run again; called after each width pass and each
        /// splitter move.
        /// </summary>
        private void InvalidateTabBarHostDebugBorders()
        {
            flowTabBarPrimary.Invalidate();
            flowTabBarMiddle.Invalidate();
            flowTabBarSecondary.Invalidate();
        }

        private void HideBuiltInSuperTabStrips()
        {
            HideBuiltInSuperTabStrip(stcPrimary);
            HideBuiltInSuperTabStrip(stcMiddle);
            HideBuiltInSuperTabStrip(stcSecondary);
        }

        private void HideBuiltInSuperTabStrip(SuperTabControl stc)
        {
            // Tolerates a missing control; the internal callers pass one of the three fixed tab
            // controls.
            if (stc == null) return;
            // Hides the strip and turns off tab dragging inside it, leaving tab order to the
            // custom buttons.
            stc.TabsVisible = false;
            stc.ReorderTabsEnabled = false;
            if (stc.TabStrip != null)
                stc.TabStrip.Visible = false;
            if (stc.ControlBox != null)
                stc.ControlBox.Visible = false;
        }

        private void ClearDesignTimeTabButtons()
        {
            ClearDesignTimeTabButtonsInFlow(flowTabBarPrimary);
            ClearDesignTimeTabButtonsInFlow(flowTabBarMiddle);
            ClearDesignTimeTabButtonsInFlow(flowTabBarSecondary);
        }

        private void ClearDesignTimeTabButtonsInFlow(FlowLayoutPanel flow)
        {
            // Walks backwards so that removing a button does not shift the ones still to be
            // checked.
            for (int i = flow.Controls.Count - 1; i >= 0; i--)
            {
                var btn = flow.Controls[i] as ButtonX;
                if (btn == null) continue;
                // Only preview buttons, named with this prefix, are removed; other controls in the
                // bar are left in place.
                if (!btn.Name.StartsWith("tabDesign", StringComparison.Ordinal)) continue;
                flow.Controls.RemoveAt(i);
                btn.Dispose();
            }
        }

        public bool IsDocumentOpen(string key)
        {
            // TryOpenDocument refuses null or empty keys, so they report closed here.
            if (string.IsNullOrEmpty(key)) return false;
            WorkspaceDocumentSlot slot;
            return slotsByKey.TryGetValue(key, out slot) && slot.IsOpen;
        }

        /// <summary>Sets the tab bar button caption for an already-open document.</summary>
        public void UpdateDocumentTabTitle(string key, string tabTitle)
        {
            // An empty caption is ignored rather than blanking the tab.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(tabTitle)) return;
            WorkspaceDocumentSlot slot;
            // Unknown or closed documents are left alone.
            if (!slotsByKey.TryGetValue(key, out slot) || !slot.IsOpen) return;
            // Button and tab item captions are kept equal.
            slot.TabButton.Text = tabTitle;
            slot.TabItem.Text = tabTitle;
            // A new caption can change the button width, and through it the layout.
            FitTabButtonWidths();
        }

        /// <summary>
        /// Returns true when the document is shown, whether reused or newly created; false on an
        /// empty key, a null factory, a factory that returns null, or a failed pre-show check.
        /// </summary>
        public bool TryOpenDocument(string key, string tabTitle, Func<Form> createForm, IWin32Window messageOwner)
        {
            if (string.IsNullOrEmpty(key) || createForm == null) return false;

            WorkspaceDocumentSlot existing;
            // An open document is not created twice: its captions take the new title and it is
            // selected in whichever column it now sits in.
            if (slotsByKey.TryGetValue(key, out existing) && existing.IsOpen)
            {
                existing.TabButton.Text = tabTitle;
                existing.TabItem.Text = tabTitle;
                SelectSlot(existing);
                FitTabButtonWidths();
                ApplyWorkspaceColumnWidths();
                ApplyHostedActiveStates();
                return true;
            }

            // Drops a slot for this key that is no longer open, so the new slot replaces it.
            slotsByKey.Remove(key);
            var embedded = createForm();
            // The factory may return null; nothing has been added to the workspace at that point.
            if (embedded == null) return false;

            var prevalidate = embedded as IWorkspaceDocumentPreShowValidation;
            if (prevalidate != null)
            {
                string prevalidateMsg;
                // Forms with the pre-show check can refuse to open; the message box uses the tab
                // title as its caption.
                if (!prevalidate.TryValidateBeforeWorkspaceShow(out prevalidateMsg))
                {
                    // A blank message falls back to the localized not-supported text.
                    string body = string.IsNullOrWhiteSpace(prevalidateMsg)
                        ? Ican.T("ICAN.Host.Msg.FeatureNotSupported")
                        : prevalidateMsg.Trim();
                    MessageBox.Show(messageOwner, body, tabTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // The refused form is disposed here because no slot owns it.
                    embedded.Dispose();
                    return false;
                }
            }

            // New documents always open in the primary column, at the end of its bar.
            var slot = CreateSlot(key, tabTitle, WorkspacePane.Primary, embedded);
            slotsByKey[key] = slot;
            SelectSlot(slot);
            FitTabButtonWidths();
            ApplyWorkspaceColumnWidths();
            // Shown once its pane column has its width: under Mono a borderless embedded form that is
            // visible while its column grows from zero width recurses until the stack overflows.
            embedded.Show();
            ApplyHostedActiveStates();
            return true;
        }

        public void ClearDocuments(string preserveOpenDocumentKeyOrNull)
        {
            // Keys are copied first because CloseSlot removes entries from the dictionary being
            // walked.
            var keys = slotsByKey.Keys.ToList();
            foreach (var key in keys)
            {
                // The preserved document, if any, stays open in its column and position.
                if (preserveOpenDocumentKeyOrNull != null &&
                    string.Equals(key, preserveOpenDocumentKeyOrNull, StringComparison.Ordinal))
                    continue;

                WorkspaceDocumentSlot slot;
                if (slotsByKey.TryGetValue(key, out slot))
                    CloseSlot(slot);
            }

            // Run once more so hosted forms see the final selection.
            ApplyHostedActiveStates();
        }

        public void ApplyHostedActiveStates()
        {
            // Each column has at most one selected panel, so up to three documents can be active
            // at once.
            var activePanels = new HashSet<SuperTabControlPanel>();
            AddSelectedPanelIfAny(stcPrimary, activePanels);
            AddSelectedPanelIfAny(stcMiddle, activePanels);
            AddSelectedPanelIfAny(stcSecondary, activePanels);

            foreach (var slot in slotsByKey.Values)
            {
                // Slots that are not open or have no form are skipped; forms without the
                // hosted-panel interface are not told anything.
                if (!slot.IsOpen || slot.EmbeddedForm == null) continue;
                var hosted = slot.EmbeddedForm as IMainFormHostedPanel;
                if (hosted != null)
                    hosted.SetHostedActive(activePanels.Contains(slot.Panel));
            }
        }

        public void EnsureCanTrafficLogCapturingIfOpen(string canLogKey)
        {
            WorkspaceDocumentSlot slot;
            // Does nothing unless the key is open and its form is a CAN traffic log form.
            if (!slotsByKey.TryGetValue(canLogKey, out slot) || !slot.IsOpen || slot.EmbeddedForm == null) return;
            (slot.EmbeddedForm as Bravevia.IMotion.CAN.CanTraffic.CanTrafficLogForm)?.EnsureCaptureRunning();
        }

        /// <summary>
        /// Returns the catalog model id of the first open parameter tab for the given drive that has one.
        /// </summary>
        public bool TryGetOpenParameterCatalogModelForDrive(int driveIndex, out string catalogModelId)
        {
            catalogModelId = null;
            // Matches keys that start with the drive index and "|param|": drive 2 gives the prefix
            // "2|param|", formatted with the invariant culture.
            var prefix = string.Format(CultureInfo.InvariantCulture, "{0}|param|", driveIndex);
            // Returns the first match met while enumerating the dictionary; tabs whose form is not
            // a parameter form, or whose model id is blank, are passed over.
            foreach (var pair in slotsByKey)
            {
                if (!pair.Key.StartsWith(prefix, StringComparison.Ordinal)) continue;
                if (!pair.Value.IsOpen || pair.Value.EmbeddedForm == null) continue;
                var paramForm = pair.Value.EmbeddedForm as ConfigParameterForm;
                if (paramForm == null) continue;
                var cat = paramForm.CatalogModelId;
                if (string.IsNullOrWhiteSpace(cat)) continue;
                // The id is trimmed before it is returned.
                catalogModelId = cat.Trim();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds all four parts of a slot in the given column and links them; the caller stores
        /// the returned slot in the dictionary.
        /// </summary>
        private WorkspaceDocumentSlot CreateSlot(string key, string title, WorkspacePane pane, Form embedded)
        {
            var stc = GetSuperTab(pane);
            var flow = GetTabFlow(pane);

            var panel = new SuperTabControlPanel
            {
                Dock = DockStyle.Fill,
                BackColor = SystemColors.Window,
                Padding = new Padding(3, 3, 3, SuperTabContentPaddingBottom)
            };
            // The tab item's Tag holds the key.
            var item = new SuperTabItem { Text = title, Tag = key };
            item.AttachedControl = panel;
            // Item and panel point at each other; AddSelectedPanelIfAny later reads the panel back
            // through AttachedControl.
            panel.TabItem = item;

            // A form must stop being top-level before it can be added to another control; it then
            // fills the panel with no border and no caption.
            embedded.TopLevel = false;
            embedded.FormBorderStyle = FormBorderStyle.None;
            embedded.Dock = DockStyle.Fill;
            embedded.Text = string.Empty;
            panel.Controls.Add(embedded);

            // Register the panel and tab item before the tab button; the button selects its tab through Click only.
            stc.Controls.Add(panel);
            stc.Tabs.Add(item);
            // Re-applied after each tab is added so the built-in strip stays hidden.
            HideBuiltInSuperTabStrip(stc);

            var button = CreateTabButton(title);
            button.Tag = key;
            flow.Controls.Add(button);

            var slot = new WorkspaceDocumentSlot
            {
                Key = key,
                Pane = pane,
                TabButton = button,
                TabItem = item,
                Panel = panel,
                Owner = stc,
                EmbeddedForm = embedded
            };

            // Final Tag value: the button handlers read the slot from it.
            button.Tag = slot;
            button.Click += TabButton_Click;
            button.MouseDown += TabButton_MouseDown;
            button.MouseUp += TabButton_MouseUp;
            button.MouseMove += TabButton_MouseMove;

            return slot;
        }

        private ButtonX CreateTabButton(string text)
        {
            // Starts at the minimum width; FitTabButtonWidths sizes it to its caption afterwards.
            var button = new ButtonX
            {
                Text = text,
                Size = new Size(MinTabButtonWidth, TabButtonHeight),
                Margin = new Padding(3, 3, 3, 3),
                ColorTable = eButtonColor.Orange,
                Style = eDotNetBarStyle.StyleManagerControlled,
                AccessibleRole = AccessibleRole.PushButton,
                TabStop = false,
                Checked = false,
                FocusCuesEnabled = false,
                Shape = new RoundRectangleShapeDescriptor(0)
            };
            return button;
        }

        private void TabButton_Click(object sender, EventArgs e)
        {
            var button = sender as ButtonX;
            WorkspaceDocumentSlot slot;
            // A plain click selects the document and refreshes the active states.
            if (button != null && (slot = button.Tag as WorkspaceDocumentSlot) != null)
            {
                SelectSlot(slot);
                ApplyHostedActiveStates();
            }
        }

        private void TabButton_MouseDown(object sender, MouseEventArgs e)
        {
            var button = sender as ButtonX;
            WorkspaceDocumentSlot slot;
            if (button == null || (slot = button.Tag as WorkspaceDocumentSlot) == null) return;

            // Right press: remembers the slot for the menu's Close item and shows the menu at the
            // press point.
            if (e.Button == MouseButtons.Right)
            {
                contextMenuSlot = slot;
                tabContextMenu.Show(button, e.Location);
                return;
            }

            // A left press only arms a drag; the drag starts in MouseMove once the pointer has
            // moved far enough.
            if (e.Button == MouseButtons.Left)
            {
                dragSlot = slot;
                dragStartScreen = Control.MousePosition;
            }
        }

        // Closed on the release: under Mono a button disposed in its own MouseDown never sees the release,
        // and every later press then reports that button as still held.
        private void TabButton_MouseUp(object sender, MouseEventArgs e)
        {
            WorkspaceDocumentSlot slot;
            if (e.Button == MouseButtons.Middle && (slot = (sender as ButtonX)?.Tag as WorkspaceDocumentSlot) != null) CloseSlot(slot);
        }

        private void TabButton_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves with the left button up, or after a drag has already begun, do nothing.
            if (e.Button != MouseButtons.Left || dragSlot == null) return;

            var button = sender as ButtonX;
            if (button == null) return;

            var moveX = Math.Abs(Control.MousePosition.X - dragStartScreen.X);
            var moveY = Math.Abs(Control.MousePosition.Y - dragStartScreen.Y);
            // The pointer must leave half of the system drag rectangle on either axis; with a 4 by
            // 4 drag size, a move of 3 pixels sideways starts the drag.
            if (moveX <= SystemInformation.DragSize.Width / 2 && moveY <= SystemInformation.DragSize.Height / 2)
                return;

            var key = dragSlot.Key;
            // Cleared before DoDragDrop, which blocks until the drop ends, so moves during and
            // after it do not start another drag.
            dragSlot = null;
            // The drag data is the plain key string; drop targets look the slot up again by key.
            button.DoDragDrop(key, DragDropEffects.Move);
        }

        private void TabContextMenu_Close_Click(object sender, EventArgs e)
        {
            // The remembered slot is closed once and then forgotten.
            if (contextMenuSlot != null)
            {
                CloseSlot(contextMenuSlot);
                contextMenuSlot = null;
            }
        }

        private void WireWorkspaceGridTabRowDragDrop()
        {
            // The grid handles drops only on the tab row outside the bars, where a tab can be sent
            // to an empty column.
            workspaceGrid.AllowDrop = true;
            workspaceGrid.DragEnter += TabBar_DragEnter;
            workspaceGrid.DragOver += (s, e) =>
            {
                // Over such a gutter spot, while some column is empty, the Move effect is set.
                if (!TryAcceptTabDrag(e)) return;
                var gridPt = workspaceGrid.PointToClient(new Point(e.X, e.Y));
                WorkspacePane gutterPane;
                if (TryGetGutterDropPane(gridPt, out gutterPane))
                    e.Effect = DragDropEffects.Move;
            };
            workspaceGrid.DragDrop += (s, e) =>
            {
                var gridPt = workspaceGrid.PointToClient(new Point(e.X, e.Y));
                WorkspacePane insidePane;
                // Drops inside a bar belong to that bar's own handler and are ignored here.
                if (TryHitTabFlowPane(gridPt, out insidePane))
                    return;

                WorkspacePane gutterPane;
                if (!TryGetGutterDropPane(gridPt, out gutterPane))
                    return;

                // The tab moves to the first empty column found by TryGetGutterDropPane.
                CompleteTabDragDrop(e, gutterPane);
            };
        }

        private void WireContentPaneDragDrop(Control pane, WorkspacePane targetPane)
        {
            // Dropping on a column's body moves the tab to that column, placed in its bar by the
            // drop's horizontal position.
            pane.AllowDrop = true;
            pane.DragEnter += TabBar_DragEnter;
            pane.DragOver += (s, e) =>
            {
                if (!TryAcceptTabDrag(e)) return;
                e.Effect = DragDropEffects.Move;
            };
            pane.DragDrop += (s, e) =>
            {
                CompleteTabDragDrop(e, targetPane);
            };
        }

        private void WireColumnSplitters()
        {
            // Both splitters share the handlers; each passes its own pane pair, which
            // TryResolveSplitDragPanePair checks.
            splitterPrimaryMiddle.SplitDragBegin += OnColumnSplitDragBegin;
            splitterPrimaryMiddle.SplitDragDelta += OnColumnSplitDragDelta;
            splitterPrimaryMiddle.SplitDragEnd += OnColumnSplitDragEnd;
            splitterMiddleSecondary.SplitDragBegin += OnColumnSplitDragBegin;
            splitterMiddleSecondary.SplitDragDelta += OnColumnSplitDragDelta;
            splitterMiddleSecondary.SplitDragEnd += OnColumnSplitDragEnd;
        }

        private void WireTabFlowDragDrop(Control dropTarget, WorkspacePane pane)
        {
            dropTarget.AllowDrop = true;
            dropTarget.DragEnter += TabBar_DragEnter;
            dropTarget.DragOver += (s, e) =>
            {
                if (!TryAcceptTabDrag(e)) return;
                e.Effect = DragDropEffects.Move;
            };
            dropTarget.DragDrop += (s, e) =>
            {
                CompleteTabDragDrop(e, pane);
            };
        }

        private void TabBar_DragEnter(object sender, DragEventArgs e)
        {
            // Any string payload is accepted on enter; keys without a slot are dropped silently in
            // CompleteTabDragDrop.
            if (TryAcceptTabDrag(e))
                e.Effect = DragDropEffects.Move;
        }

        private bool TryAcceptTabDrag(DragEventArgs e)
        {
            return e.Data.GetDataPresent(DataFormats.StringFormat);
        }

        private void CompleteTabDragDrop(DragEventArgs e, WorkspacePane pane)
        {
            var key = e.Data.GetData(DataFormats.StringFormat) as string;
            WorkspaceDocumentSlot slot;
            // Unknown or empty keys end the drop with no change.
            if (string.IsNullOrEmpty(key) || !slotsByKey.TryGetValue(key, out slot)) return;

            var flow = GetTabFlow(pane);
            // The drop point is taken relative to the target bar, even when the drop landed on the
            // column body.
            var client = flow.PointToClient(new Point(e.X, e.Y));
            var insertIndex = GetFlowInsertIndex(flow, client);
            MoveSlot(slot, pane, insertIndex);
        }

        private bool TryHitTabFlowPane(Point clientOnWorkspaceGrid, out WorkspacePane pane)
        {
            // Returns the first bar, in pane order, whose bounds in grid coordinates hold the
            // point; bars not hosted by the grid or collapsed to no size are skipped.
            foreach (var p in new[] { WorkspacePane.Primary, WorkspacePane.Middle, WorkspacePane.Secondary })
            {
                var flow = GetTabFlow(p);
                if (!ReferenceEquals(flow.Parent, workspaceGrid)) continue;
                var r = flow.Bounds;
                if (r.Width <= 0 || r.Height <= 0) continue;
                if (!r.Contains(clientOnWorkspaceGrid)) continue;
                pane = p;
                return true;
            }

            pane = WorkspacePane.Primary;
            return false;
        }

        private bool TryGetGutterDropPane(Point clientOnWorkspaceGrid, out WorkspacePane pane)
        {
            // Primary is only a default for the out value when no gutter is found.
            pane = WorkspacePane.Primary;

            // The point must lie above the bottom of the tab row.
            if (!IsPointOnTabBarRow(clientOnWorkspaceGrid))
                return false;

            WorkspacePane flowPane;
            // Points inside a bar are not gutters.
            if (TryHitTabFlowPane(clientOnWorkspaceGrid, out flowPane))
                return false;

            // Picks the first column, in pane order, with no tab buttons; when all three have tabs
            // there is no gutter target.
            foreach (var p in new[] { WorkspacePane.Primary, WorkspacePane.Middle, WorkspacePane.Secondary })
            {
                if (PaneHasTabButtons(p)) continue;
                pane = p;
                return true;
            }

            return false;
        }

        private int GetFlowInsertIndex(FlowLayoutPanel flow, Point clientPoint)
        {
            // Returns the index of the first control whose horizontal midpoint lies right of the
            // point, or the count when none does. With buttons at Left 3 and 84, both 75 wide, the
            // midpoints are 40 and 121, so X = 100 gives index 1.
            for (var i = 0; i < flow.Controls.Count; i++)
            {
                var button = flow.Controls[i];
                if (clientPoint.X < button.Left + button.Width / 2)
                    return i;
            }

            return flow.Controls.Count;
        }

        private void MoveSlot(WorkspaceDocumentSlot slot, WorkspacePane targetPane, int insertIndex)
        {
            // Closed or null slots are ignored.
            if (slot == null || !slot.IsOpen) return;

            var targetFlow = GetTabFlow(targetPane);
            // A drop into the slot's own column only reorders it.
            if (slot.Pane == targetPane)
            {
                ReorderWithinPane(slot, targetFlow, insertIndex);
                return;
            }

            var oldStc = slot.Owner;
            var item = slot.TabItem;
            // The form is hidden before its panel leaves the old column and shown again after the
            // new widths apply.
            slot.EmbeddedForm?.Hide();
            var panel = slot.Panel;
            var oldFlow = GetTabFlow(slot.Pane);

            // Tab item, panel and button leave the old column together, so the old column can
            // collapse if that was its last tab.
            oldStc.Tabs.Remove(item);
            oldStc.Controls.Remove(panel);
            oldFlow.Controls.Remove(slot.TabButton);

            var newStc = GetSuperTab(targetPane);
            // The index is clamped to the target's tab count before the tab item is inserted.
            if (insertIndex < 0) insertIndex = 0;
            if (insertIndex > newStc.Tabs.Count) insertIndex = newStc.Tabs.Count;

            newStc.Tabs.Insert(insertIndex, item);
            newStc.Controls.Add(panel);
            panel.TabItem = item;
            // The button index is clamped separately against the bar's control count.
            if (insertIndex > targetFlow.Controls.Count)
                insertIndex = targetFlow.Controls.Count;
            targetFlow.Controls.Add(slot.TabButton);
            // Add appends the button; SetChildIndex then moves it to the insert position.
            targetFlow.Controls.SetChildIndex(slot.TabButton, insertIndex);
            // Pane and Owner are updated here; GetTabFlow, SelectSlot and later closes depend on
            // them.
            slot.Pane = targetPane;
            slot.Owner = newStc;

            SelectSlot(slot);
            FitTabButtonWidths();
            ApplyWorkspaceColumnWidths();
            // Hidden while its panel changes column, as in TryOpenDocument (Mono overflow).
            slot.EmbeddedForm?.Show();
            ApplyHostedActiveStates();
        }

        private void ReorderWithinPane(WorkspaceDocumentSlot slot, FlowLayoutPanel flow, int insertIndex)
        {
            var stc = slot.Owner;
            // Tab items and buttons are kept in the same order, so one insert index serves both; a
            // tab item missing from its control ends the reorder.
            var tabIndex = stc.Tabs.IndexOf(slot.TabItem);
            if (tabIndex < 0) return;

            if (insertIndex > flow.Controls.Count) insertIndex = flow.Controls.Count;
            var fromFlow = flow.Controls.GetChildIndex(slot.TabButton);
            // Dropping on its own place, or just right of itself, would leave the order unchanged,
            // so nothing happens.
            if (fromFlow == insertIndex || (fromFlow < insertIndex && insertIndex == fromFlow + 1))
                return;

            stc.Tabs.Remove(slot.TabItem);
            // The index was counted with the tab still in place, and removing it shifts later
            // positions down by one. Dragging the first of A, B, C to the end gives insert index
            // 3, reduced to 2, so the order becomes B, C, A.
            if (insertIndex > tabIndex) insertIndex--;
            if (insertIndex < 0) insertIndex = 0;
            if (insertIndex > stc.Tabs.Count) insertIndex = stc.Tabs.Count;

            stc.Tabs.Insert(insertIndex, slot.TabItem);
            // SetChildIndex takes the same final index, so the button order matches the tab order.
            flow.Controls.SetChildIndex(slot.TabButton, insertIndex);
            SelectSlot(slot);
            FitTabButtonWidths();
            ApplyHostedActiveStates();
        }

        private void SelectSlot(WorkspaceDocumentSlot slot)
        {
            if (slot == null || !slot.IsOpen) return;
            // Selecting through the tab control shows that panel; the buttons then take their
            // checked state from the selection.
            slot.Owner.SelectedTab = slot.TabItem;
            UpdateTabButtonCheckedStates();
        }

        private void UpdateTabButtonCheckedStates()
        {
            foreach (var slot in slotsByKey.Values)
            {
                if (slot.TabButton == null || slot.TabButton.IsDisposed) continue;
                // A button is checked only while its slot's tab item is the selected tab of its
                // own column, so each column has at most one checked button.
                var selected = slot.IsOpen && slot.Owner != null && ReferenceEquals(slot.Owner.SelectedTab, slot.TabItem);
                slot.TabButton.Checked = selected;
                // Selected buttons use the blue colour table, others orange.
                slot.TabButton.ColorTable = selected ? eButtonColor.Blue : eButtonColor.Orange;
            }
        }

        private void CloseSlot(WorkspaceDocumentSlot slot)
        {
            if (slot == null) return;

            // The slot leaves the dictionary first, so the refresh passes below no longer see it.
            slotsByKey.Remove(slot.Key);

            var flow = GetTabFlow(slot.Pane);
            flow.Controls.Remove(slot.TabButton);
            slot.TabButton.Dispose();

            if (slot.EmbeddedForm != null)
            {
                // Subscribers get the form while it is still alive.
                EmbeddedFormDisposing?.Invoke(slot.EmbeddedForm);
                slot.EmbeddedForm.Dispose();
            }

            // The tab item and panel are removed from the column after the form is disposed, and
            // the panel is then disposed too.
            slot.Owner.Tabs.Remove(slot.TabItem);
            slot.Owner.Controls.Remove(slot.Panel);
            slot.Panel.Dispose();

            // Removing a column's last button makes it count as empty, so the width pass below
            // collapses it and rebalances the others.
            UpdateTabButtonCheckedStates();
            FitTabButtonWidths();
            ApplyWorkspaceColumnWidths();
            ApplyHostedActiveStates();
        }

        private void AddSelectedPanelIfAny(SuperTabControl stc, HashSet<SuperTabControlPanel> activePanels)
        {
            // Null-safe: a column with no selected tab adds nothing.
            var panel = stc?.SelectedTab?.AttachedControl as SuperTabControlPanel;
            if (panel != null)
                activePanels.Add(panel);
        }

        private void ApplyWorkspaceColumnWidths()
        {
            // Occupancy is judged by the tab buttons in each bar, not by the tab controls.
            var activeMask = GetActivePaneMask();
            var activeCount = CountActivePanes(activeMask);

            // Percents are reset only when the set of occupied columns changes; retitles, reorders
            // and selections keep widths set by dragging a splitter.
            if (activeMask != lastActivePaneMask)
            {
                RebalanceContentColumnPercents(activeMask, activeCount);
                lastActivePaneMask = activeMask;
            }

            ApplyContentColumnStylesToGrid(activeMask, activeCount);
            InvalidateTabBarHostDebugBorders();
        }

        private void RebalanceContentColumnPercents(int activeMask, int activeCount)
        {
            // With no occupied column the percents go back to 100, 0, 0.
            if (activeCount <= 0)
            {
                contentColumnPercents[0] = 100f;
                contentColumnPercents[1] = 0f;
                contentColumnPercents[2] = 0f;
                return;
            }

            // Each occupied column gets an equal share: mask 0b101 has two columns, giving 50, 0,
            // 50.
            var equal = 100f / activeCount;
            for (int i = 0; i < 3; i++)
            {
                var occupied = (activeMask & (1 << i)) != 0;
                contentColumnPercents[i] = occupied ? equal : 0f;
            }
        }

        private void ApplyContentColumnStylesToGrid(int activeMask, int activeCount)
        {
            for (int i = 0; i < 3; i++)
            {
                var gridCol = ContentPaneGridColumns[i];
                var occupied = PaneIndexHasTabButtons(i);

                // An empty column becomes a zero-width absolute column, hiding both its bar and
                // its tab control.
                if (!occupied)
                {
                    workspaceGrid.ColumnStyles[gridCol].SizeType = SizeType.Absolute;
                    workspaceGrid.ColumnStyles[gridCol].Width = 0f;
                    continue;
                }

                // Occupied columns use percent widths; the grid shares the space left after the
                // absolute columns in proportion to these values.
                workspaceGrid.ColumnStyles[gridCol].SizeType = SizeType.Percent;
                workspaceGrid.ColumnStyles[gridCol].Width = contentColumnPercents[i];
            }

            bool showPrimaryMiddle;
            bool showMiddleSecondary;
            ResolveSplitterVisibility(activeMask, activeCount, out showPrimaryMiddle, out showMiddleSecondary);

            splitterPrimaryMiddle.Visible = showPrimaryMiddle;
            splitterMiddleSecondary.Visible = showMiddleSecondary;

            // Splitter columns are 9 pixels wide when their splitter shows and 0 otherwise.
            workspaceGrid.ColumnStyles[1].SizeType = SizeType.Absolute;
            workspaceGrid.ColumnStyles[1].Width = showPrimaryMiddle ? SplitterColumnWidth : 0f;
            workspaceGrid.ColumnStyles[3].SizeType = SizeType.Absolute;
            workspaceGrid.ColumnStyles[3].Width = showMiddleSecondary ? SplitterColumnWidth : 0f;

            // Lays the grid out at once with the new styles.
            workspaceGrid.PerformLayout();
        }

        private void ResolveSplitterVisibility(int activeMask, int activeCount, out bool showPrimaryMiddle, out bool showMiddleSecondary)
        {
            showPrimaryMiddle = false;
            showMiddleSecondary = false;

            // No splitter shows with one or no occupied column.
            if (activeCount <= 1) return;

            var left = (activeMask & 1) != 0;
            var middle = (activeMask & 2) != 0;
            var right = (activeMask & 4) != 0;

            if (activeCount >= 3)
            {
                showPrimaryMiddle = true;
                showMiddleSecondary = true;
                return;
            }

            // With two columns one splitter shows; when primary and secondary are the pair, the
            // primary|middle splitter is used, since the empty middle column has zero width and
            // that splitter sits between them.
            if (left && middle)
                showPrimaryMiddle = true;
            else if (middle && right)
                showMiddleSecondary = true;
            else if (left && right)
                showPrimaryMiddle = true;
        }

        private bool PaneHasTabButtons(WorkspacePane pane)
        {
            return PaneIndexHasTabButtons((int)pane);
        }

        private bool IsPointOnTabBarRow(Point clientOnWorkspaceGrid)
        {
            // Finds the lowest bar bottom among the bars hosted by the grid.
            var barBottom = 0;
            foreach (var flow in new[] { flowTabBarPrimary, flowTabBarMiddle, flowTabBarSecondary })
            {
                if (!ReferenceEquals(flow.Parent, workspaceGrid)) continue;
                barBottom = Math.Max(barBottom, flow.Bottom);
            }

            // When no bar has a bottom edge yet, a fixed 48-pixel tab row is assumed.
            if (barBottom <= 0)
                return clientOnWorkspaceGrid.Y < TabBarRowHeight + 12;

            return clientOnWorkspaceGrid.Y < barBottom;
        }

        private bool PaneIndexHasTabButtons(int paneIndex)
        {
            var flow = GetTabFlow((WorkspacePane)paneIndex);
            // Any ButtonX in the bar counts as a tab.
            foreach (Control control in flow.Controls)
            {
                if (control is ButtonX)
                    return true;
            }

            return false;
        }

        private int GetActivePaneMask()
        {
            // Bit i is set when pane i has a tab button; primary and secondary occupied gives
            // 0b101.
            var mask = 0;
            for (int i = 0; i < 3; i++)
            {
                if (PaneIndexHasTabButtons(i))
                    mask |= 1 << i;
            }

            return mask;
        }

        private int GetActivePaneCount()
        {
            return CountActivePanes(GetActivePaneMask());
        }

        private static int CountActivePanes(int activeMask)
        {
            var count = 0;
            var mask = activeMask;
            while (mask != 0)
            {
                // Counts set bits one at a time: 0b101 gives 2.
                count += mask & 1;
                mask >>= 1;
            }

            return count;
        }

        private void OnColumnSplitDragBegin(int leftPaneIndex, int rightPaneIndex)
        {
            int resolvedLeft;
            int resolvedRight;
            if (!TryResolveSplitDragPanePair(leftPaneIndex, rightPaneIndex, out resolvedLeft, out resolvedRight))
                return;

            // Stores the resolved pair and its starting percents; when the pair cannot be resolved
            // nothing is stored, and deltas for it fail the same check.
            splitDragLeftPaneIndex = resolvedLeft;
            splitDragRightPaneIndex = resolvedRight;
            splitDragLeftStartPercent = contentColumnPercents[resolvedLeft];
            splitDragRightStartPercent = contentColumnPercents[resolvedRight];
        }

        private void OnColumnSplitDragDelta(int leftPaneIndex, int rightPaneIndex, int deltaPixels)
        {
            int resolvedLeft;
            int resolvedRight;
            // A delta counts only when it resolves to the pair recorded at drag begin.
            if (!TryResolveSplitDragPanePair(leftPaneIndex, rightPaneIndex, out resolvedLeft, out resolvedRight) ||
                resolvedLeft != splitDragLeftPaneIndex || resolvedRight != splitDragRightPaneIndex)
                return;

            var columnsClientWidth = GetContentColumnsClientWidth();
            if (columnsClientWidth <= 0) return;

            // The two panes together keep their starting total; only the split between them moves.
            var combinedPercent = splitDragLeftStartPercent + splitDragRightStartPercent;
            // Pixels become a percent of the content width: with 1000 pixels and a 50/50 start, a
            // +200 delta gives 70 and 30.
            var deltaPercent = (float)deltaPixels / columnsClientWidth * 100f;
            var newLeft = splitDragLeftStartPercent + deltaPercent;
            var newRight = combinedPercent - newLeft;

            // Each side keeps at least 8 percent: a -460 delta from 50/50 would give 4, so the
            // split becomes 8 and 92.
            if (newLeft < MinPanePercentWhenResizing)
            {
                newLeft = MinPanePercentWhenResizing;
                newRight = combinedPercent - newLeft;
            }

            if (newRight < MinPanePercentWhenResizing)
            {
                newRight = MinPanePercentWhenResizing;
                newLeft = combinedPercent - newRight;
            }

            // Only these two percents change, and the grid is restyled without a rebalance, so the
            // new split lasts until the set of occupied columns changes.
            contentColumnPercents[resolvedLeft] = newLeft;
            contentColumnPercents[resolvedRight] = newRight;
            ApplyContentColumnStylesToGrid(GetActivePaneMask(), GetActivePaneCount());
            InvalidateTabBarHostDebugBorders();
        }

        /// <summary>
        /// Splitters sit between visible panes. When the middle pane is empty while the primary and secondary
        /// panes are active, the primary|middle splitter (indices 0|1) separates panes 0|2.
        /// </summary>
        private bool TryResolveSplitDragPanePair(int leftPaneIndex, int rightPaneIndex, out int effectiveLeft, out int effectiveRight)
        {
            effectiveLeft = leftPaneIndex;
            effectiveRight = rightPaneIndex;

            // A splitter between two occupied panes applies to them as given.
            if (PaneIndexHasTabButtons(leftPaneIndex) && PaneIndexHasTabButtons(rightPaneIndex))
                return true;

            var activeMask = GetActivePaneMask();
            // With only primary and secondary occupied, the primary|middle splitter is the one
            // shown, so its drag resizes panes 0 and 2; any other pair with an empty pane is
            // refused.
            if (leftPaneIndex == 0 && rightPaneIndex == 1 &&
                (activeMask & 0b101) == 0b101 && !PaneIndexHasTabButtons(1))
            {
                effectiveLeft = 0;
                effectiveRight = 2;
                return true;
            }

            return false;
        }

        private void OnColumnSplitDragEnd()
        {
        }

        private int GetContentColumnsClientWidth()
        {
            // Width left for content columns after the visible splitter columns, kept at least 1
            // so the percent division never divides by zero.
            var clientWidth = workspaceGrid.ClientSize.Width;
            if (splitterPrimaryMiddle.Visible)
                clientWidth -= SplitterColumnWidth;
            if (splitterMiddleSecondary.Visible)
                clientWidth -= SplitterColumnWidth;

            return Math.Max(clientWidth, 1);
        }

        private void FitTabButtonWidths()
        {
            FitFlowTabButtonWidths(flowTabBarPrimary);
            FitFlowTabButtonWidths(flowTabBarMiddle);
            FitFlowTabButtonWidths(flowTabBarSecondary);
            ApplyWorkspaceColumnWidths();
        }

        private void FitFlowTabButtonWidths(FlowLayoutPanel flow)
        {
            foreach (Control c in flow.Controls)
            {
                var button = c as ButtonX;
                if (button == null) continue;

                // Width is the measured caption plus 28 pixels, never below 75: a 120-pixel
                // caption gives 148.
                var labelSize = TextRenderer.MeasureText(button.Text, button.Font);
                var width = labelSize.Width + HorizontalTabPadding;
                if (width < MinTabButtonWidth)
                    width = MinTabButtonWidth;

                // Width is set only when it changes, sparing a relayout.
                if (button.Width != width)
                    button.Width = width;
            }
        }

        private SuperTabControl GetSuperTab(WorkspacePane pane)
        {
            // Any value other than Middle or Secondary maps to the primary column, as in
            // GetTabFlow.
            switch (pane)
            {
                case WorkspacePane.Middle:
                    return stcMiddle;
                case WorkspacePane.Secondary:
                    return stcSecondary;
                default:
                    return stcPrimary;
            }
        }

        private FlowLayoutPanel GetTabFlow(WorkspacePane pane)
        {
            switch (pane)
            {
                case WorkspacePane.Middle:
                    return flowTabBarMiddle;
                case WorkspacePane.Secondary:
                    return flowTabBarSecondary;
                default:
                    return flowTabBarPrimary;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the context menu, so disposing it releases the menu too.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a 5 by 2 grid: row 0 sizes to the three tab bars, row 1 fills with the three
        /// tab controls, and the two splitters span both rows in columns 1 and 3; the starting
        /// styles give column 0 the only percent share.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            workspaceGrid = new TableLayoutPanel();
            flowTabBarPrimary = new FlowLayoutPanel();
            tabDesignBtnCanLog = new ButtonX();
            flowTabBarMiddle = new FlowLayoutPanel();
            tabDesignBtnParam = new ButtonX();
            flowTabBarSecondary = new FlowLayoutPanel();
            tabDesignBtnStatus = new ButtonX();
            stcPrimary = new SuperTabControl();
            stcMiddle = new SuperTabControl();
            stcSecondary = new SuperTabControl();
            tabContextMenu = new ContextMenuStrip(components);
            tabContextMenuCloseItem = new ToolStripMenuItem();
            splitterPrimaryMiddle = new WorkspaceColumnSplitter();
            splitterMiddleSecondary = new WorkspaceColumnSplitter();
            workspaceGrid.SuspendLayout();
            flowTabBarPrimary.SuspendLayout();
            flowTabBarMiddle.SuspendLayout();
            flowTabBarSecondary.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)stcPrimary).BeginInit();
            ((System.ComponentModel.ISupportInitialize)stcMiddle).BeginInit();
            ((System.ComponentModel.ISupportInitialize)stcSecondary).BeginInit();
            tabContextMenu.SuspendLayout();
            SuspendLayout();
            //
            // workspaceGrid
            //
            workspaceGrid.BackColor = Color.FromArgb(194, 217, 247);
            workspaceGrid.ColumnCount = 5;
            workspaceGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            workspaceGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 9f));
            workspaceGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0f));
            workspaceGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 9f));
            workspaceGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0f));
            workspaceGrid.Controls.Add(flowTabBarPrimary, 0, 0);
            workspaceGrid.Controls.Add(splitterPrimaryMiddle, 1, 0);
            workspaceGrid.Controls.Add(flowTabBarMiddle, 2, 0);
            workspaceGrid.Controls.Add(splitterMiddleSecondary, 3, 0);
            workspaceGrid.Controls.Add(flowTabBarSecondary, 4, 0);
            workspaceGrid.Controls.Add(stcPrimary, 0, 1);
            workspaceGrid.Controls.Add(stcMiddle, 2, 1);
            workspaceGrid.Controls.Add(stcSecondary, 4, 1);
            workspaceGrid.Dock = DockStyle.Fill;
            workspaceGrid.Location = new Point(0, 0);
            workspaceGrid.Margin = new Padding(0);
            workspaceGrid.Name = "workspaceGrid";
            workspaceGrid.RowCount = 2;
            workspaceGrid.RowStyles.Add(new RowStyle());
            workspaceGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            workspaceGrid.Size = new Size(400, 300);
            workspaceGrid.TabIndex = 0;
            //
            // flowTabBarPrimary
            //
            flowTabBarPrimary.AllowDrop = true;
            flowTabBarPrimary.AutoSize = true;
            flowTabBarPrimary.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowTabBarPrimary.BackColor = Color.FromArgb(194, 217, 247);
            flowTabBarPrimary.Controls.Add(tabDesignBtnCanLog);
            flowTabBarPrimary.Location = new Point(3, 3);
            flowTabBarPrimary.Name = "flowTabBarPrimary";
            flowTabBarPrimary.Size = new Size(136, TabBarRowHeight);
            flowTabBarPrimary.TabIndex = 0;
            flowTabBarPrimary.WrapContents = false;
            //
            // tabDesignBtnCanLog
            //
            tabDesignBtnCanLog.AccessibleRole = AccessibleRole.PushButton;
            tabDesignBtnCanLog.FocusCuesEnabled = false;
            tabDesignBtnCanLog.Location = new Point(3, 3);
            tabDesignBtnCanLog.Name = "tabDesignBtnCanLog";
            tabDesignBtnCanLog.Shape = new RoundRectangleShapeDescriptor();
            tabDesignBtnCanLog.Size = new Size(130, TabButtonHeight);
            tabDesignBtnCanLog.Style = eDotNetBarStyle.StyleManagerControlled;
            tabDesignBtnCanLog.TabIndex = 0;
            tabDesignBtnCanLog.TabStop = false;
            tabDesignBtnCanLog.Text = "全局 - CAN报文记录";
            //
            // flowTabBarMiddle
            //
            flowTabBarMiddle.AllowDrop = true;
            flowTabBarMiddle.AutoSize = true;
            flowTabBarMiddle.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowTabBarMiddle.BackColor = Color.FromArgb(194, 217, 247);
            flowTabBarMiddle.Controls.Add(tabDesignBtnParam);
            flowTabBarMiddle.Location = new Point(394, 3);
            flowTabBarMiddle.Name = "flowTabBarMiddle";
            flowTabBarMiddle.Size = new Size(1, TabBarRowHeight);
            flowTabBarMiddle.TabIndex = 0;
            flowTabBarMiddle.WrapContents = false;
            //
            // tabDesignBtnParam
            //
            tabDesignBtnParam.AccessibleRole = AccessibleRole.PushButton;
            tabDesignBtnParam.Checked = true;
            tabDesignBtnParam.ColorTable = eButtonColor.Blue;
            tabDesignBtnParam.FocusCuesEnabled = false;
            tabDesignBtnParam.Location = new Point(3, 3);
            tabDesignBtnParam.Name = "tabDesignBtnParam";
            tabDesignBtnParam.Shape = new RoundRectangleShapeDescriptor();
            tabDesignBtnParam.Size = new Size(85, TabButtonHeight);
            tabDesignBtnParam.Style = eDotNetBarStyle.StyleManagerControlled;
            tabDesignBtnParam.TabIndex = 0;
            tabDesignBtnParam.TabStop = false;
            tabDesignBtnParam.Text = "1 - 参数";
            //
            // flowTabBarSecondary
            //
            flowTabBarSecondary.AllowDrop = true;
            flowTabBarSecondary.AutoSize = true;
            flowTabBarSecondary.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flowTabBarSecondary.BackColor = Color.FromArgb(194, 217, 247);
            flowTabBarSecondary.Controls.Add(tabDesignBtnStatus);
            flowTabBarSecondary.Location = new Point(403, 3);
            flowTabBarSecondary.Name = "flowTabBarSecondary";
            flowTabBarSecondary.Size = new Size(1, TabBarRowHeight);
            flowTabBarSecondary.TabIndex = 0;
            flowTabBarSecondary.WrapContents = false;
            //
            // tabDesignBtnStatus
            //
            tabDesignBtnStatus.AccessibleRole = AccessibleRole.PushButton;
            tabDesignBtnStatus.FocusCuesEnabled = false;
            tabDesignBtnStatus.Location = new Point(3, 3);
            tabDesignBtnStatus.Name = "tabDesignBtnStatus";
            tabDesignBtnStatus.Shape = new RoundRectangleShapeDescriptor();
            tabDesignBtnStatus.Size = new Size(100, TabButtonHeight);
            tabDesignBtnStatus.Style = eDotNetBarStyle.StyleManagerControlled;
            tabDesignBtnStatus.TabIndex = 0;
            tabDesignBtnStatus.TabStop = false;
            tabDesignBtnStatus.Text = "1 - 状态请求";
            //
            // stcPrimary
            //
            stcPrimary.BackColor = Color.FromArgb(194, 217, 247);
            stcPrimary.ControlBox.CloseBox.Name = "";
            stcPrimary.ControlBox.MenuBox.Name = "";
            stcPrimary.ControlBox.Name = "";
            stcPrimary.ControlBox.SubItems.AddRange(new BaseItem[] { stcPrimary.ControlBox.MenuBox, stcPrimary.ControlBox.CloseBox });
            stcPrimary.ControlBox.Visible = false;
            stcPrimary.Dock = DockStyle.Fill;
            stcPrimary.Location = new Point(3, 45);
            stcPrimary.Name = "stcPrimary";
            stcPrimary.ReorderTabsEnabled = false;
            stcPrimary.SelectedTabIndex = -1;
            stcPrimary.Size = new Size(376, 252);
            stcPrimary.TabIndex = 0;
            stcPrimary.TabsVisible = false;
            //
            // stcMiddle
            //
            stcMiddle.BackColor = Color.FromArgb(194, 217, 247);
            stcMiddle.ControlBox.CloseBox.Name = "";
            stcMiddle.ControlBox.MenuBox.Name = "";
            stcMiddle.ControlBox.Name = "";
            stcMiddle.ControlBox.SubItems.AddRange(new BaseItem[] { stcMiddle.ControlBox.MenuBox, stcMiddle.ControlBox.CloseBox });
            stcMiddle.ControlBox.Visible = false;
            stcMiddle.Dock = DockStyle.Fill;
            stcMiddle.Location = new Point(394, 45);
            stcMiddle.Name = "stcMiddle";
            stcMiddle.ReorderTabsEnabled = false;
            stcMiddle.SelectedTabIndex = -1;
            stcMiddle.Size = new Size(1, 252);
            stcMiddle.TabIndex = 0;
            stcMiddle.TabsVisible = false;
            //
            // stcSecondary
            //
            stcSecondary.BackColor = Color.FromArgb(194, 217, 247);
            stcSecondary.ControlBox.CloseBox.Name = "";
            stcSecondary.ControlBox.MenuBox.Name = "";
            stcSecondary.ControlBox.Name = "";
            stcSecondary.ControlBox.SubItems.AddRange(new BaseItem[] { stcSecondary.ControlBox.MenuBox, stcSecondary.ControlBox.CloseBox });
            stcSecondary.ControlBox.Visible = false;
            stcSecondary.Dock = DockStyle.Fill;
            stcSecondary.Location = new Point(403, 45);
            stcSecondary.Name = "stcSecondary";
            stcSecondary.ReorderTabsEnabled = false;
            stcSecondary.SelectedTabIndex = -1;
            stcSecondary.Size = new Size(1, 252);
            stcSecondary.TabIndex = 0;
            stcSecondary.TabsVisible = false;
            //
            // tabContextMenu
            //
            tabContextMenu.Items.AddRange(new ToolStripItem[] { tabContextMenuCloseItem });
            tabContextMenu.Name = "tabContextMenu";
            tabContextMenu.Size = new Size(101, 26);
            //
            // tabContextMenuCloseItem
            //
            tabContextMenuCloseItem.Name = "tabContextMenuCloseItem";
            tabContextMenuCloseItem.Size = new Size(100, 22);
            tabContextMenuCloseItem.Text = "关闭";
            tabContextMenuCloseItem.Click += TabContextMenu_Close_Click;
            //
            // splitterPrimaryMiddle
            //
            splitterPrimaryMiddle.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            splitterPrimaryMiddle.BackColor = Color.FromArgb(150, 180, 220);
            splitterPrimaryMiddle.Cursor = Cursors.VSplit;
            splitterPrimaryMiddle.LeftPaneIndex = 0;
            splitterPrimaryMiddle.Location = new Point(385, 0);
            splitterPrimaryMiddle.Margin = new Padding(3, 0, 3, 0);
            splitterPrimaryMiddle.MaximumSize = new Size(3, 0);
            splitterPrimaryMiddle.MinimumSize = new Size(3, 0);
            splitterPrimaryMiddle.Name = "splitterPrimaryMiddle";
            splitterPrimaryMiddle.RightPaneIndex = 1;
            workspaceGrid.SetRowSpan(splitterPrimaryMiddle, 2);
            splitterPrimaryMiddle.Size = new Size(3, 300);
            splitterPrimaryMiddle.TabIndex = 1;
            //
            // splitterMiddleSecondary
            //
            splitterMiddleSecondary.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            splitterMiddleSecondary.BackColor = Color.FromArgb(150, 180, 220);
            splitterMiddleSecondary.Cursor = Cursors.VSplit;
            splitterMiddleSecondary.LeftPaneIndex = 1;
            splitterMiddleSecondary.Location = new Point(394, 0);
            splitterMiddleSecondary.Margin = new Padding(3, 0, 3, 0);
            splitterMiddleSecondary.MaximumSize = new Size(3, 0);
            splitterMiddleSecondary.MinimumSize = new Size(3, 0);
            splitterMiddleSecondary.Name = "splitterMiddleSecondary";
            splitterMiddleSecondary.RightPaneIndex = 2;
            workspaceGrid.SetRowSpan(splitterMiddleSecondary, 2);
            splitterMiddleSecondary.Size = new Size(3, 300);
            splitterMiddleSecondary.TabIndex = 1;
            //
            // WorkspaceHost
            //
            AutoScaleDimensions = new SizeF(6f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(194, 217, 247);
            Controls.Add(workspaceGrid);
            Name = "WorkspaceHost";
            Size = new Size(400, 300);
            workspaceGrid.ResumeLayout(false);
            workspaceGrid.PerformLayout();
            flowTabBarPrimary.ResumeLayout(false);
            flowTabBarMiddle.ResumeLayout(false);
            flowTabBarSecondary.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)stcPrimary).EndInit();
            ((System.ComponentModel.ISupportInitialize)stcMiddle).EndInit();
            ((System.ComponentModel.ISupportInitialize)stcSecondary).EndInit();
            tabContextMenu.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
