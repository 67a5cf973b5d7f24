/*
 * Draws the major tick marks and text labels of a vertical chart axis in place of the library's
 * own rendering. RenderOverride draws the marks when the style allows it, then the labels if the
 * tick layout reports any major ticks. Most of the state this needs is read through the reflection
 * helper GetProperty. That state includes the tick layout, scroll offset, label bounds, axis line
 * bounds and scroll bars. Both passes shift each tick point by the offset from
 * GetLocalAdjustedPoint, so marks and labels move with chart scrolling. Each pass changes the
 * Graphics smoothing mode and puts the previous mode back before returning.
 */
using DevComponents.DotNetBar.Charts;
using DevComponents.DotNetBar.Charts.Style;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;

namespace Bravevia.IMotion.Component.WaveControl
{
    public class BaseMajorTickmarksY : MajorTickmarksY
    {
        #region Helper

        /// <summary>
        /// Starts from obj's runtime type and steps `generation` times to BaseType, then returns
        /// the value of a property of that name, public or not, or else of a field, or null when
        /// neither exists. Callers unbox the result straight to int, bool, Point or Rectangle, so a
        /// missing member throws NullReferenceException there.
        /// </summary>
        private object GetProperty(object obj, string name, int generation = 0)
        {
            Type type = obj.GetType();

            for (int i = 0; i < generation; i++)
                type = type.BaseType;

            var property = type.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

            if (property != null)
            {
                return property.GetValue(obj);
            }
            else
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

                if (field != null)
                    return field.GetValue(obj);
            }

            return null;

        }

        #endregion Helper

        /// <summary>
        /// Marks come first and labels are drawn over them; labels are skipped entirely when the
        /// layout's MajorCount is zero.
        /// </summary>
        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            Graphics g = renderInfo.Graphics;
            ChartAxis axis = this.Parent as ChartAxis;
            ChartTickmarkVisualStyle tstyle = this.EffectiveStyle;
            if (CanRenderTickmarks(tstyle))
                RenderTickmarks(g, tstyle, axis);
            // TickmarkLayout is looked up two types above the runtime type, the same depth used
            // for ScrollOffset and LabelBounds elsewhere in this class.
            int tickCount = (int)GetProperty(GetProperty(this, "TickmarkLayout", 2), "MajorCount");
            if (tickCount > 0)
                RenderTickmarkLabels(g, axis);
        }

        /// <summary>
        /// The two conditions pick the side of the axis line on which marks appear. Center
        /// satisfies both, so marks are drawn on each side. For example, Inside on a Near axis only
        /// takes the second branch and draws leftwards.
        /// </summary>
        private void RenderTickmarks(Graphics g, ChartTickmarkVisualStyle tstyle, ChartAxis chartAxis)
        {
            var mode = g.SmoothingMode;
            // Antialiasing is switched off while the one-pen horizontal marks are drawn; the
            // caller's mode is restored at the end.
            g.SmoothingMode = SmoothingMode.None;
            using (Pen pen = new Pen(tstyle.TickmarkColor, Dpi.Height(tstyle.TickmarkThickness)))
            {
                int tickLength = Dpi.Height(tstyle.TickmarkLength);
                // A 1-pixel pen shortens each mark by one pixel: length 5 gives 4 drawn pixels at
                // thickness 1 but 5 at thickness 2.
                int skipFirst = tstyle.TickmarkThickness > 1 ? 0 : 1;
                int tickLengthToRender = tickLength - skipFirst;
                Point pt = GetLocalAdjustedPoint(Point.Empty);
                AxisAlignment axisAlignment = GetAxisAlignment(chartAxis);
                if (tstyle.TickmarkAlignment == LineAlignment.Inside && axisAlignment == AxisAlignment.Far ||
                    tstyle.TickmarkAlignment == LineAlignment.Center ||
                    tstyle.TickmarkAlignment == LineAlignment.Outside && axisAlignment == AxisAlignment.Near)
                {
                    // With hoff 0 each mark starts at the tick X and runs right by the rendered
                    // length; on a Far axis the mark with index 0 is left out.
                    RenderMarks(g, pen, chartAxis, pt, 0, tickLengthToRender, axisAlignment == AxisAlignment.Far);
                }
                if (tstyle.TickmarkAlignment == LineAlignment.Outside && axisAlignment == AxisAlignment.Far ||
                    tstyle.TickmarkAlignment == LineAlignment.Center ||
                    tstyle.TickmarkAlignment == LineAlignment.Inside && axisAlignment == AxisAlignment.Near)
                {
                    ChartXy chartXy = chartAxis.Parent as ChartXy;
                    if (axisAlignment == AxisAlignment.Near)
                    {
                        // The left-side gap is 1 pixel unless the axis sits at the chart edge. In
                        // that case it also spans the right border and any visible vertical scroll
                        // bar. Example: border 1, scroll bar hidden, at 100% scaling gives skip 2;
                        // with length 4, marks run from X-6 to X-2.
                        int skipPixels = 1;
                        bool edgeAxis = (bool)GetProperty(chartAxis, "EdgeAxis");
                        if (edgeAxis)
                        {
                            skipPixels = GetScBorderThickness(chartXy, XyAlignment.Right) + 1;
                        }
                        RenderMarks(g, pen, chartAxis, pt, -(skipPixels + tickLengthToRender), tickLengthToRender, true);
                    }
                    else
                    {
                        // On a Far axis the left-side marks use a fixed 2-pixel gap and still
                        // include the index-0 mark.
                        int skipPixels = 2;
                        RenderMarks(g, pen, chartAxis, pt, -(skipPixels + tickLengthToRender), tickLengthToRender, false);
                    }
                }
            }
            g.SmoothingMode = mode;
        }

        /// <summary>
        /// Subtracts the axis ScrollOffset and then the chart's own scroll offset. For an X
        /// orientation only HScrollOffset applies. Otherwise VScrollOffset is added when the
        /// vertical scroll bar is inverted and subtracted when it is not. When the axis parent is
        /// not a ChartXy, pt comes back unchanged.
        /// </summary>
        internal Point GetLocalAdjustedPoint(Point pt)
        {
            var axis = this.Parent as ChartAxis;
            var chart = axis.Parent as ChartXy;
            Point scrollOffset = (Point)GetProperty(this, "ScrollOffset", 2);
            if (chart != null)
            {
                pt.X -= scrollOffset.X;
                pt.Y -= scrollOffset.Y;
                var axisOrientation = (AxisOrientation)GetProperty(this, "_AxisOrientation", 1);
                bool inverted = (bool)GetProperty(chart.VScrollBar, "Inverted");

                if (axisOrientation == AxisOrientation.X)
                {
                    pt.X -= chart.HScrollOffset;
                }
                else if (inverted)
                {
                    pt.Y += chart.VScrollOffset;
                }
                else
                {
                    pt.Y -= chart.VScrollOffset;
                }
            }

            return pt;
        }
        /// <summary>
        /// An unset alignment resolves to Near for the primary axis and Far for any other.
        /// </summary>
        internal AxisAlignment GetAxisAlignment(ChartAxis chartAxis)
        {
            if (chartAxis.AxisAlignment == AxisAlignment.NotSet)
            {
                if (!chartAxis.IsPrimaryAxis)
                {
                    return AxisAlignment.Far;
                }
                return AxisAlignment.Near;
            }
            return chartAxis.AxisAlignment;
        }
        /// <summary>
        /// Returns the chart border width on one side. For Bottom and Right it also adds the scroll
        /// bar height or width plus one pixel while that bar is visible. Example: right border 1
        /// with a visible 10-pixel bar gives 12 before Dpi.Width scaling.
        /// </summary>
        internal int GetScBorderThickness(ChartXy chartXy, XyAlignment side)
        {
            ChartXyVisualStyle style = chartXy.EffectiveChartStyle;
            int result = 0;
            switch (side)
            {
                case XyAlignment.Top:
                    result = style.BorderThickness.Top;
                    break;
                case XyAlignment.Left:
                    result = style.BorderThickness.Left;
                    break;
                case XyAlignment.Bottom:
                    {
                        ScrollBarLite hScrollBar = (ScrollBarLite)GetProperty(chartXy, "HScrollBar", 2);
                        var height = (int)GetProperty(hScrollBar, "Height");
                        result = style.BorderThickness.Bottom + (hScrollBar.Visible ? (height + 1) : 0);
                        break;
                    }
                case XyAlignment.Right:
                    {
                        ScrollBarLite vScrollBar = (ScrollBarLite)GetProperty(chartXy, "VScrollBar", 2);
                        var width = (int)GetProperty(vScrollBar, "Width");

                        result = style.BorderThickness.Right + (vScrollBar.Visible ? (width + 1) : 0);
                        break;
                    }
            }
            return Dpi.Width(result);
        }


        /// <summary>
        /// Each tick's TickPoint is shifted by pt horizontally plus hoff and vertically by pt.Y,
        /// then drawn as a horizontal line len pixels long. Example: axis line bounds at Y 10,
        /// height 100, scroll 0 accept Y 10 through 109.
        /// </summary>
        private void RenderMarks(Graphics g, Pen pen, ChartAxis chartAxis, Point pt, int hoff, int len, bool skipFirst)
        {
            System.Collections.IEnumerable ticks = (System.Collections.IEnumerable)GetProperty(GetProperty(this, "TickmarkLayout", 2), "Ticks");
            foreach (object tmi in ticks)
            {
                Point ptTick = (Point)GetProperty(tmi, "TickPoint");
                ptTick.X += pt.X + hoff;
                ptTick.Y += pt.Y;

                // Axis line bounds and scroll offset are re-read through reflection for every
                // tick.
                Rectangle chartAxisLineBounds = (Rectangle)GetProperty(chartAxis, "AxisLineBounds");
                Point scrollOffset = (Point)GetProperty(this, "ScrollOffset", 2);
                int index = (int)GetProperty(tmi, "Index");
                if (
                    (ptTick.Y >= chartAxisLineBounds.Y - scrollOffset.Y && ptTick.Y < (chartAxisLineBounds.Bottom - scrollOffset.Y))
                    && (index > 0 || !skipFirst)
                    )
                {
                    Point ptTickEnd = ptTick;
                    ptTickEnd.X += len;
                    g.DrawLine(pen, ptTick, ptTickEnd);
                }
            }
        }

        /// <summary>
        /// Nothing is drawn while the label bounds are empty.
        /// </summary>
        private void RenderTickmarkLabels(Graphics g, ChartAxis chartAxis)
        {
            if (((Rectangle)GetProperty(this, "LabelBounds", 2)).IsEmpty)
                return;

            TickmarkLabelVisualStyle tlstyle = this.EffectiveLabelStyle;
            Point pt = GetLocalAdjustedPoint(Point.Empty);
            AxisAlignment axisAlignment = GetAxisAlignment(chartAxis);
            float angle = this.GetLabelAngle();
            using (SolidBrush br = new SolidBrush(tlstyle.TextColor))
            {
                var mode = g.SmoothingMode;
                // High-quality smoothing applies to the label text, including rotated labels.
                g.SmoothingMode = SmoothingMode.HighQuality;
                Rectangle chartAxisBounds = chartAxis.Bounds;
                System.Collections.IEnumerable ticks = (System.Collections.IEnumerable)GetProperty(GetProperty(this, "TickmarkLayout", 2), "Ticks");
                foreach (object tmi in ticks)
                {
                    bool labelVisible = (bool)GetProperty(tmi, "LabelVisible");
                    if (!labelVisible)
                        continue;
                    Point ptTick = (Point)GetProperty(tmi, "TickPoint");
                    // A tick above the axis top ends the loop for all remaining ticks, while one
                    // below the bottom is only skipped, so the loop depends on ticks arriving in
                    // order of decreasing Y.
                    if (ptTick.Y + pt.Y < chartAxisBounds.Y)
                        break;
                    if (ptTick.Y + pt.Y > chartAxisBounds.Bottom)
                        continue;
                    Color labelColor = (Color)GetProperty(tmi, "LabelColor");
                    // Color.Empty means the shared style brush is used; any other colour gets its
                    // own brush, disposed right after that one label.
                    if (labelColor == Color.Empty)
                    {
                        RenderLabel(g, tmi, pt, axisAlignment, angle, br, tlstyle.Font);
                    }
                    else
                    {
                        using (SolidBrush csbr = new SolidBrush(labelColor))
                        {
                            RenderLabel(g, tmi, pt, axisAlignment, angle, csbr, tlstyle.Font);
                        }
                    }
                }
                g.SmoothingMode = mode;
            }
        }
        /// <summary>
        /// Builds the label rectangle from the tick's LabelPoint and LabelSize shifted by pt.
        /// Unrotated text is drawn into that rectangle. Rotated text is drawn at an origin on the
        /// rectangle's top edge, and the transform is reset after each label.
        /// </summary>
        private void RenderLabel(Graphics g, object tmi, Point pt, AxisAlignment axisAlignment, float angle, Brush br, Font font)
        {
            Point ptLabel = (Point)GetProperty(tmi, "LabelPoint");
            Size labelSize = (Size)GetProperty(tmi, "LabelSize");
            Rectangle rectLabel = new Rectangle(ptLabel, labelSize);
            rectLabel.X += pt.X;
            rectLabel.Y += pt.Y;
            Size textSize = (Size)GetProperty(tmi, "TextSize");
            string Label = (string)GetProperty(tmi, "Label");
            // Integer division: a text height of 15 gives 7.
            int halfFontHeight = (int)(textSize.Height / 2);
            if (angle == 0)
            {
                // Moving up by half the text height centres the line of text on the tick.
                rectLabel.Y -= halfFontHeight;
                g.DrawString(Label, font, br, rectLabel);
            }
            else
            {
                Point locationOffset = new Point(0, 0);
                if (angle > 0)
                {
                    // Angles past 90 are folded by 180 so text stays upright. Example: 120 becomes
                    // -60, and with a font height of 16 the offset is (30/90)*8 = 2.67, truncated
                    // to 2 pixels up.
                    if (angle > 90)
                    {
                        angle -= 180;
                        //当是底部axises时0 ～ 90度的显示偏移已经可以了，大于90度需要修正显示位置
                        // 90 - 0:  tanα = h / w
                        // 180-90:  tanα = h' / (w - h')
                        locationOffset.Y -= (int)(((float)(90 + angle) / 90) * (font.Height / 2));
                    }
                    else
                    {
                        // Example: angle 45, text height 14, font height 16 gives 7 + 0.5*8 = 11
                        // pixels up.
                        locationOffset.Y -= halfFontHeight + (int)(((float)Math.Abs(angle) / 90) * (font.Height / 2));
                    }
                    // Positive angles rotate around the label's top-left corner.
                    g.TranslateTransform(rectLabel.X, rectLabel.Y);
                }
                else
                {
                    if (angle < -90)
                    {
                        angle += 180;
                        // Example: -120 becomes 60, and with text height 14 the offset is
                        // (30/90)*7 = 2.33, truncated to 2 pixels up.
                        locationOffset.Y -= (int)(((float)Math.Abs(90 - angle) / 90) * (textSize.Height / 2f));
                    }
                    else
                    {
                        locationOffset.Y -= halfFontHeight + (int)(((float)Math.Abs(angle) / 90) * (font.Height / 2));
                    }
                    locationOffset.X = -textSize.Width;//从右往左写

                    // Negative angles rotate around the top-right corner, so the text, shifted
                    // left by its own width, ends at the label's right edge.
                    g.TranslateTransform(rectLabel.Right, rectLabel.Y);
                }
                g.RotateTransform(angle);
                g.DrawString(Label, font, br, locationOffset);
                g.ResetTransform();
            }
        }
    }
}
