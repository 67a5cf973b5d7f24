/*
 * Turns left-button drags on a narrow vertical bar between two workspace columns into events that
 * carry the bar's pane indices. A press raises the begin event, each move raises the horizontal
 * offset, and release or loss of mouse capture raises the end event. The mouse is captured on
 * press so moves outside the bar still arrive. The dragging flag ensures the end event fires once
 * per drag, whichever way the drag ends.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Bravevia.IMotion.CAN.Common
{
    /// <summary>
    /// 工作区两栏之间的可拖拽窄分隔条（3px）。
    /// 鼠标按下后进入拖拽模式：鼠标移动时通过 <see cref="SplitDragDelta"/> 报告
    /// 相对按下位置的水平位移，松开后通过 <see cref="SplitDragEnd"/> 通知拖拽结束。
    /// </summary>
    internal sealed class WorkspaceColumnSplitter : Panel
    {
        /// <summary>
        /// Width is pinned by equal minimum and maximum sizes. A maximum height of 0 leaves the
        /// height unconstrained, and the same value is used as the left and right margin.
        /// </summary>
        private const int SplitterHitWidth = 3;

        /// <summary>左侧 Pane 的索引。</summary>
        public int LeftPaneIndex { get; set; }

        /// <summary>右侧 Pane 的索引。</summary>
        public int RightPaneIndex { get; set; }

        /// <summary>
        /// 拖拽过程中鼠标位移 delta (X 方向像素)。
        /// </summary>
        public event Action<int, int, int> SplitDragDelta;

        /// <summary>
        /// 拖拽开始事件。
        /// </summary>
        public event Action<int, int> SplitDragBegin;

        /// <summary>
        /// 拖拽松开事件。
        /// </summary>
        public event Action SplitDragEnd;

        private bool dragging;
        private int dragStartScreenX;

        public WorkspaceColumnSplitter()
        {
            Width = SplitterHitWidth;
            MinimumSize = new Size(SplitterHitWidth, 0);
            MaximumSize = new Size(SplitterHitWidth, 0);
            Margin = new Padding(SplitterHitWidth, 0, SplitterHitWidth, 0);
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            Cursor = Cursors.VSplit;
            TabStop = false;
            BackColor = Color.FromArgb(150, 180, 220);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            dragging = true;
            // Screen X is used instead of e.X, so the offset does not depend on where the bar
            // itself sits while the panes resize.
            dragStartScreenX = Cursor.Position.X;
            if (SplitDragBegin != null)
            {
                SplitDragBegin(LeftPaneIndex, RightPaneIndex);
            }

            // Capture is taken after the begin handlers run, so moves outside the bar keep
            // arriving until release.
            Capture = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!dragging)
            {
                return;
            }

            // The offset is cumulative from the press point, not per move: pressed at screen X 400
            // and now at 385 gives -15.
            int delta = Cursor.Position.X - dragStartScreenX;
            if (SplitDragDelta != null)
            {
                SplitDragDelta(LeftPaneIndex, RightPaneIndex, delta);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!dragging)
            {
                return;
            }

            // The flag is cleared before capture is released, so the OnMouseCaptureChanged that
            // follows sees no drag and does not raise SplitDragEnd a second time.
            dragging = false;
            Capture = false;
            if (SplitDragEnd != null)
            {
                SplitDragEnd();
            }
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            base.OnMouseCaptureChanged(e);
            // Covers capture taken away without a mouse-up; if Capture is still true, capture was
            // not lost and nothing ends.
            if (!dragging || Capture)
            {
                return;
            }

            dragging = false;
            if (SplitDragEnd != null)
            {
                SplitDragEnd();
            }
        }
    }
}
