// Part of a stand-in for the DotNetBar library, written from this project's use of it.
// Namespace DevComponents.DotNetBar.Charts: a plain XY chart. It keeps the containers, axes, series and points the
// code gives it, maps values to pixels, and draws grid lines, axes, reference lines, series as lines and a legend.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar.Charts.Style;
using Padding = DevComponents.DotNetBar.Charts.Style.Padding;

namespace DevComponents.DotNetBar.Charts
{
    public enum AxisAlignment
    {
        NotSet,
        Near,
        Far
    }

    public enum XyAlignment
    {
        Top,
        Left,
        Bottom,
        Right
    }

    public enum AxisOrientation
    {
        X,
        Y
    }

    [Flags]
    public enum ChartLineDisplayMode
    {
        NotSet = 0,
        DisplayLine = 1,
        DisplayMarkers = 2,
        XUnion = 4,
        XYIntersect = 8
    }

    public enum CrosshairLabelMode
    {
        NotSet,
        EachSeries
    }

    public enum PointMarkerType
    {
        NotSet,
        Rectangle
    }

    public enum Placement
    {
        NotSet,
        Inside,
        Outside
    }

    public enum PaletteGroup
    {
        NotSet
    }

    [Flags]
    public enum Direction
    {
        Default = 0,
        Up = 1,
        Down = 2,
        Left = 4,
        Right = 8,
        RightToLeftTop = 16,
        Horizontal = 32,
        Proportional = 64,
        LeftToRight = 128,
        TopToBottom = 256,
        RightThenDown = 512
    }

    public enum NotifyCollectionChangedAction
    {
        Add,
        Remove
    }

    public class NotifyCollectionChangedEventArgs : EventArgs
    {
        internal NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList items)
        {
            Action = action;
            if (action == NotifyCollectionChangedAction.Add)
            {
                NewItems = items;
            }
            else
            {
                OldItems = items;
            }
        }

        public NotifyCollectionChangedAction Action { get; }

        public IList NewItems { get; }

        internal IList OldItems { get; }
    }

    /// <summary>A list that reports additions and removals.</summary>
    public class CustomCollection<T> : Collection<T>
    {
        public event EventHandler<NotifyCollectionChangedEventArgs> CollectionChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Raise(NotifyCollectionChangedAction.Add, new List<T> { item });
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            Raise(NotifyCollectionChangedAction.Remove, new List<T> { item });
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            Raise(NotifyCollectionChangedAction.Remove, new List<T> { old });
            Raise(NotifyCollectionChangedAction.Add, new List<T> { item });
        }

        protected override void ClearItems()
        {
            List<T> old = this.ToList();
            base.ClearItems();
            if (old.Count > 0)
            {
                Raise(NotifyCollectionChangedAction.Remove, old);
            }
        }

        private void Raise(NotifyCollectionChangedAction action, IList items)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, items));
        }
    }

    public class ChartRenderInfo
    {
        internal ChartRenderInfo(Graphics graphics)
        {
            Graphics = graphics;
        }

        public Graphics Graphics { get; }
    }

    /// <summary>Scaling for screen density; this stand-in works at 96 dpi, so values pass through.</summary>
    public static class Dpi
    {
        public static int Height(int value)
        {
            return value;
        }

        public static int Width(int value)
        {
            return value;
        }
    }

    /// <summary>The chart draws no scroll bars; this only answers questions about them.</summary>
    public class ScrollBarLite
    {
        public bool Visible { get; internal set; }

        public bool Inverted { get; internal set; }

        public int Height { get; internal set; } = SystemInformation.HorizontalScrollBarHeight;

        public int Width { get; internal set; } = SystemInformation.VerticalScrollBarWidth;
    }

    public class SeriesPoint
    {
        public SeriesPoint(object valueX, params object[] valueY)
        {
            ValueX = valueX;
            ValueY = valueY;
        }

        public object ValueX { get; set; }

        public object[] ValueY { get; set; }
    }

    public class ChartCrosshair
    {
        public CrosshairLabelMode CrosshairLabelMode { get; set; }

        public CrosshairVisualStyle CrosshairVisualStyle { get; } = new CrosshairVisualStyle();

        public bool ShowCrosshairLabelMarkers { get; set; }

        public bool ShowGroupHeaders { get; set; }

        public bool Visible { get; set; }
    }

    /// <summary>Common base of everything in the chart tree.</summary>
    public abstract class ChartVisualElement : IDisposable, INotifyPropertyChanged
    {
        private bool visible = true;
        private ChartVisualElement parent;

        public string Name { get; set; }

        public object Tag { get; set; }

        public Rectangle Bounds { get; internal set; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                {
                    return;
                }
                visible = value;
                OnPropertyChanged(nameof(Visible));
            }
        }

        public ChartVisualElement Parent
        {
            get { return parent; }
            internal set
            {
                if (parent == value)
                {
                    return;
                }
                parent = value;
                ParentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ChartControl ChartControl
        {
            get
            {
                ChartVisualElement root = this;
                while (root.parent != null)
                {
                    root = root.parent;
                }
                return (root as ChartPanel)?.Owner;
            }
        }

        public event EventHandler ParentChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
            ParentChanged = null;
            PropertyChanged = null;
        }

        protected virtual void RenderOverride(ChartRenderInfo renderInfo)
        {
        }

        internal void Render(ChartRenderInfo renderInfo)
        {
            if (visible)
            {
                RenderOverride(renderInfo);
            }
        }

        internal void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Makes this element the parent of whatever is added to the collection.</summary>
        internal void Adopt<T>(CustomCollection<T> collection) where T : ChartVisualElement
        {
            collection.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (T item in e.NewItems)
                    {
                        item.Parent = this;
                    }
                }
                else
                {
                    foreach (T item in e.OldItems)
                    {
                        if (item.Parent == this)
                        {
                            item.Parent = null;
                        }
                    }
                }
            };
        }

        internal void InvalidateControl()
        {
            ChartControl control = ChartControl;
            if (control == null || !control.IsHandleCreated || control.IsDisposed)
            {
                return;
            }
            if (control.InvokeRequired)
            {
                control.BeginInvoke(new Action(control.Invalidate));
            }
            else
            {
                control.Invalidate();
            }
        }
    }

    public abstract class ChartContainer : ChartVisualElement
    {
        protected ChartContainer()
        {
            Legend = new ChartLegend { Parent = this };
        }

        /// <summary>The plot area.</summary>
        public Rectangle ContentBounds { get; internal set; }

        public ContainerVisualStyles ContainerVisualStyles { get; } = new ContainerVisualStyles();

        public ChartLegend Legend { get; }

        public ScrollBarLite HScrollBar { get; } = new ScrollBarLite();

        public ScrollBarLite VScrollBar { get; } = new ScrollBarLite();
    }

    /// <summary>The root of a ChartControl's tree; it stacks its containers top to bottom.</summary>
    public class ChartPanel : ChartContainer
    {
        internal ChartPanel(ChartControl owner)
        {
            Owner = owner;
            Adopt(ChartContainers);
        }

        public CustomCollection<ChartContainer> ChartContainers { get; } = new CustomCollection<ChartContainer>();

        internal ChartControl Owner { get; }

        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            ContentBounds = Bounds;
            List<ChartContainer> shown = ChartContainers.Where(c => c.Visible).ToList();
            for (int i = 0; i < shown.Count; i++)
            {
                int top = Bounds.Top + Bounds.Height * i / shown.Count;
                int bottom = Bounds.Top + Bounds.Height * (i + 1) / shown.Count;
                shown[i].Bounds = new Rectangle(Bounds.Left, top, Bounds.Width, bottom - top);
                shown[i].Render(renderInfo);
            }
        }
    }

    /// <summary>Double-buffered control that paints its ChartPanel.</summary>
    public class ChartControl : Control
    {
        public ChartControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            ChartPanel = new ChartPanel(this);
        }

        public ChartPanel ChartPanel { get; }

        /// <summary>Stored only; nothing is checked.</summary>
        public string LicenseKey { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ChartPanel.Bounds = ClientRectangle;
            ChartPanel.Render(new ChartRenderInfo(e.Graphics));
        }

        /// <summary>A click on a legend entry with a check box ticks or unticks that entry.</summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            foreach (ChartContainer container in ChartPanel.ChartContainers)
            {
                ChartLegend legend = container.Legend;
                if (!container.Visible || !legend.Visible || !legend.ShowCheckBoxes)
                {
                    continue;
                }
                foreach (ChartLegendItem item in legend.LegendItems)
                {
                    if (item.Bounds.Contains(e.Location))
                    {
                        item.CheckState = item.CheckState == CheckState.Unchecked ? CheckState.Checked : CheckState.Unchecked;
                        Invalidate();
                        return;
                    }
                }
            }
        }
    }

    public class ChartXy : ChartContainer
    {
        private static readonly Color[] Palette =
        {
            Color.RoyalBlue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple, Color.Teal,
            Color.Brown, Color.Magenta, Color.Olive, Color.Navy, Color.DarkCyan, Color.Crimson
        };

        public ChartXy()
        {
            AxisX = new ChartAxisX { Parent = this, IsPrimaryAxis = true };
            AxisY = new ChartAxisY { Parent = this, IsPrimaryAxis = true };
            Adopt(AncillaryAxesX);
            Adopt(AncillaryAxesY);
            Adopt(ChartSeries);
            ChartSeries.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (ChartSeries series in e.NewItems)
                    {
                        AssignPaletteColor(series);
                    }
                }
            };
        }

        public ChartAxisX AxisX { get; }

        public ChartAxisY AxisY { get; }

        public CustomCollection<ChartAxisX> AncillaryAxesX { get; } = new CustomCollection<ChartAxisX>();

        public CustomCollection<ChartAxisY> AncillaryAxesY { get; } = new CustomCollection<ChartAxisY>();

        public CustomCollection<ChartSeries> ChartSeries { get; } = new CustomCollection<ChartSeries>();

        public ChartXyVisualStyle ChartVisualStyle { get; } = new ChartXyVisualStyle();

        public ChartXyVisualStyle EffectiveChartStyle
        {
            get { return ChartVisualStyle; }
        }

        public ChartSeriesVisualStyle ChartSeriesVisualStyle { get; } = new ChartSeriesVisualStyle();

        /// <summary>
        /// Kept only for its settings: this stub draws no crosshair, whereas DotNetBar shows one
        /// over the plot when Visible is set.
        /// </summary>
        public ChartCrosshair ChartCrosshair { get; } = new ChartCrosshair();

        /// <summary>
        /// Stored but never read: every series is drawn as a plain line, or a small square for a
        /// single point, whereas DotNetBar draws point markers when DisplayMarkers is set.
        /// </summary>
        public ChartLineDisplayMode ChartLineDisplayMode { get; set; }

        /// <summary>
        /// Always 0, since this stub never scrolls; in DotNetBar these follow the chart's scroll
        /// position.
        /// </summary>
        public int HScrollOffset { get; }

        public int VScrollOffset { get; }

        public Point GetPointFromValue(ChartSeries series, double x, double y)
        {
            ChartAxis axisX = series?.AxisX ?? AxisX;
            ChartAxis axisY = series?.AxisY ?? AxisY;
            return new Point(axisX.ValueToPixel(this, x), axisY.ValueToPixel(this, y));
        }

        internal IEnumerable<ChartAxis> AllAxes
        {
            get
            {
                yield return AxisX;
                foreach (ChartAxis axis in AncillaryAxesX)
                {
                    yield return axis;
                }
                yield return AxisY;
                foreach (ChartAxis axis in AncillaryAxesY)
                {
                    yield return axis;
                }
            }
        }

        internal bool IsSeriesShown(ChartSeries series)
        {
            return series.Visible && (series.LegendItem == null || series.LegendItem.CheckState != CheckState.Unchecked);
        }

        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            Graphics g = renderInfo.Graphics;
            ContainerVisualStyle frameStyle = ContainerVisualStyles.Default;
            Rectangle frame = ChartPaint.Deflate(Bounds, frameStyle.Margin);
            if (frame.Width <= 0 || frame.Height <= 0)
            {
                return;
            }
            ChartPaint.Fill(g, frame, frameStyle.Background);
            ChartPaint.Border(g, frame, frameStyle.BorderColor, frameStyle.BorderThickness);

            DoLayout(g, frame);
            if (ContentBounds.Width <= 0 || ContentBounds.Height <= 0)
            {
                return;
            }
            ChartPaint.Fill(g, ContentBounds, ChartVisualStyle.Background);

            List<ChartAxis> shownAxes = AllAxes.Where(a => a.Visible).ToList();
            foreach (ChartAxis axis in shownAxes)
            {
                axis.MinorGridLines.Render(renderInfo);
                axis.MajorGridLines.Render(renderInfo);
            }
            foreach (ChartAxis axis in shownAxes)
            {
                axis.Render(renderInfo);
            }
            foreach (ChartAxis axis in AllAxes)
            {
                foreach (ReferenceLine line in axis.ReferenceLines)
                {
                    line.Render(renderInfo);
                }
            }

            GraphicsState state = g.Save();
            g.SetClip(ContentBounds);
            foreach (ChartSeries series in ChartSeries.ToList())
            {
                if (IsSeriesShown(series))
                {
                    series.Render(renderInfo);
                }
            }
            g.Restore(state);

            ChartPaint.Border(g, ContentBounds, ChartVisualStyle.BorderColor, ChartVisualStyle.BorderThickness);
            UpdateLegendItems();
            Legend.Render(renderInfo);
        }

        /// <summary>Sets ContentBounds and the bounds, ranges and tick marks of every shown axis.</summary>
        private void DoLayout(Graphics g, Rectangle frame)
        {
            Rectangle inner = ChartPaint.Deflate(frame, ContainerVisualStyles.Default.BorderThickness);
            inner = ChartPaint.Deflate(inner, ContainerVisualStyles.Default.Padding);
            inner = ChartPaint.Deflate(inner, ChartVisualStyle.Padding);

            foreach (ChartAxis axis in AllAxes)
            {
                axis.UpdateAutoRange(this);
            }

            List<ChartAxis> axesX = AllAxes.Where(a => a.Visible && a.Orientation == AxisOrientation.X).ToList();
            List<ChartAxis> axesY = AllAxes.Where(a => a.Visible && a.Orientation == AxisOrientation.Y).ToList();

            int bottom = 0, top = 0, left = 0, right = 0;
            foreach (ChartAxis axis in axesX)
            {
                axis.Thickness = axis.MeasureThickness(g, this, inner.Width);
                if (axis.EffectiveAlignment == AxisAlignment.Far)
                {
                    top += axis.Thickness;
                }
                else
                {
                    bottom += axis.Thickness;
                }
            }
            foreach (ChartAxis axis in axesY)
            {
                axis.Thickness = axis.MeasureThickness(g, this, inner.Height - top - bottom);
                if (axis.EffectiveAlignment == AxisAlignment.Far)
                {
                    right += axis.Thickness;
                }
                else
                {
                    left += axis.Thickness;
                }
            }

            Rectangle content = Rectangle.FromLTRB(inner.Left + left, inner.Top + top, inner.Right - right, inner.Bottom - bottom);
            ContentBounds = content;

            int nearEdge = 0, farEdge = 0;
            foreach (ChartAxis axis in axesX)
            {
                bool far = axis.EffectiveAlignment == AxisAlignment.Far;
                int line = far ? content.Top - farEdge : content.Bottom + nearEdge;
                axis.EdgeAxis = (far ? farEdge : nearEdge) == 0;
                axis.Bounds = far
                    ? new Rectangle(content.Left, line - axis.Thickness, content.Width, axis.Thickness)
                    : new Rectangle(content.Left, line, content.Width, axis.Thickness);
                axis.AxisLineBounds = new Rectangle(content.Left, line, content.Width, 1);
                if (far)
                {
                    farEdge += axis.Thickness;
                }
                else
                {
                    nearEdge += axis.Thickness;
                }
            }
            nearEdge = farEdge = 0;
            foreach (ChartAxis axis in axesY)
            {
                bool far = axis.EffectiveAlignment == AxisAlignment.Far;
                int line = far ? content.Right + farEdge : content.Left - nearEdge;
                axis.EdgeAxis = (far ? farEdge : nearEdge) == 0;
                axis.Bounds = far
                    ? new Rectangle(line, content.Top, axis.Thickness, content.Height)
                    : new Rectangle(line - axis.Thickness, content.Top, axis.Thickness, content.Height);
                axis.AxisLineBounds = new Rectangle(line, content.Top, 1, content.Height);
                if (far)
                {
                    farEdge += axis.Thickness;
                }
                else
                {
                    nearEdge += axis.Thickness;
                }
            }
            foreach (ChartAxis axis in axesX.Concat(axesY))
            {
                axis.LayoutTicks(g, this);
            }
        }

        private void UpdateLegendItems()
        {
            List<ChartLegendItem> items = ChartSeries
                .Where(s => s.Visible && s.ShowInLegend)
                .Select(s => s.GetLegendItem())
                .Where(item => item != null)
                .Distinct()
                .ToList();
            if (!items.SequenceEqual(Legend.LegendItems))
            {
                Legend.LegendItems.Clear();
                foreach (ChartLegendItem item in items)
                {
                    Legend.LegendItems.Add(item);
                }
            }
        }

        private void AssignPaletteColor(ChartSeries series)
        {
            if (!series.PaletteColor.IsEmpty)
            {
                return;
            }
            List<Color> used = ChartSeries.Where(s => s != series).Select(s => s.PaletteColor).ToList();
            Color free = Palette.FirstOrDefault(c => !used.Contains(c));
            series.PaletteColor = free.IsEmpty ? Palette[(ChartSeries.Count - 1) % Palette.Length] : free;
        }
    }

    public abstract class ChartAxis : ChartVisualElement
    {
        private object minValue;
        private object maxValue;
        private bool autoRangeKnown;
        private double autoMin;
        private double autoMax;

        internal ChartAxis(AxisOrientation orientation, MajorTickmarks majorTickmarks)
        {
            Orientation = orientation;
            MajorTickmarks = majorTickmarks;
            MajorTickmarks._AxisOrientation = orientation;
            MajorTickmarks.Parent = this;
            MinorTickmarks.Parent = this;
            MajorGridLines.Parent = this;
            MinorGridLines.Parent = this;
            MinorGridLines.Visible = false;
            Title.Parent = this;
            Adopt(ReferenceLines);
        }

        public object MinValue
        {
            get { return minValue; }
            set
            {
                minValue = value;
                OnPropertyChanged(nameof(MinValue));
            }
        }

        public object MaxValue
        {
            get { return maxValue; }
            set
            {
                maxValue = value;
                OnPropertyChanged(nameof(MaxValue));
            }
        }

        /// <summary>The range of the shown points on this axis, as a boxed double (as found at the last layout, or now before the first).</summary>
        public object ActualMinValue
        {
            get
            {
                EnsureAutoRange();
                return autoMin;
            }
        }

        public object ActualMaxValue
        {
            get
            {
                EnsureAutoRange();
                return autoMax;
            }
        }

        private void EnsureAutoRange()
        {
            if (!autoRangeKnown)
            {
                ComputeAutoRange(Parent as ChartXy, out autoMin, out autoMax);
            }
        }

        public AxisAlignment AxisAlignment { get; set; }

        /// <summary>Pixels kept free at both ends of the axis.</summary>
        public int AxisMargins { get; set; }

        public int AxisNearMargin { get; set; }

        public int AxisFarMargin { get; set; }

        /// <summary>Smallest distance in pixels between two major ticks.</summary>
        public int MinGridInterval { get; set; } = 50;

        public bool IsPrimaryAxis { get; internal set; }

        public ChartTitle Title { get; } = new ChartTitle();

        public MajorTickmarks MajorTickmarks { get; }

        public MinorTickmarks MinorTickmarks { get; } = new MinorTickmarks();

        public ChartGridLines MajorGridLines { get; } = new ChartGridLines();

        public ChartGridLines MinorGridLines { get; } = new ChartGridLines();

        public ChartAxisVisualStyle ChartAxisVisualStyle { get; } = new ChartAxisVisualStyle();

        public CustomCollection<ReferenceLine> ReferenceLines { get; } = new CustomCollection<ReferenceLine>();

        internal AxisOrientation Orientation { get; }

        internal bool EdgeAxis { get; set; }

        internal Rectangle AxisLineBounds { get; set; }

        internal int Thickness { get; set; }

        internal AxisAlignment EffectiveAlignment
        {
            get
            {
                if (AxisAlignment != AxisAlignment.NotSet)
                {
                    return AxisAlignment;
                }
                return IsPrimaryAxis ? AxisAlignment.Near : AxisAlignment.Far;
            }
        }

        /// <summary>The axis value at a point of the parent chart (boxed double), or null without a chart.</summary>
        public object GetValueFromPoint(Point point)
        {
            ChartXy chart = Parent as ChartXy;
            if (chart == null)
            {
                return null;
            }
            GetRange(chart, out double min, out double max);
            GetSpan(chart, out int start, out int length);
            double fraction = Orientation == AxisOrientation.X
                ? (point.X - start) / (double)length
                : (start - point.Y) / (double)length;
            return min + fraction * (max - min);
        }

        internal int ValueToPixel(ChartXy chart, double value)
        {
            GetRange(chart, out double min, out double max);
            GetSpan(chart, out int start, out int length);
            double offset = (value - min) / (max - min) * length;
            double pixel = Orientation == AxisOrientation.X ? start + offset : start - offset;
            if (double.IsNaN(pixel))
            {
                return start;
            }
            return (int)Math.Max(-1000000, Math.Min(1000000, pixel));
        }

        /// <summary>Start pixel (left for X, bottom for Y) and length of the value range on screen.</summary>
        private void GetSpan(ChartXy chart, out int start, out int length)
        {
            Rectangle content = chart.ContentBounds;
            if (Orientation == AxisOrientation.X)
            {
                start = content.Left + AxisMargins;
                length = content.Width - 2 * AxisMargins;
            }
            else
            {
                start = content.Bottom - AxisMargins;
                length = content.Height - 2 * AxisMargins;
            }
            length = Math.Max(1, length);
        }

        /// <summary>MinValue/MaxValue where set, else the range found at the last layout (or now).</summary>
        internal void GetRange(ChartXy chart, out double min, out double max)
        {
            if (!autoRangeKnown && (minValue == null || maxValue == null))
            {
                ComputeAutoRange(chart, out autoMin, out autoMax);
            }
            min = minValue != null ? ChartPaint.ToDouble(minValue) : autoMin;
            max = maxValue != null ? ChartPaint.ToDouble(maxValue) : autoMax;
            if (!(max > min))
            {
                max = min + 1;
            }
        }

        internal void UpdateAutoRange(ChartXy chart)
        {
            ComputeAutoRange(chart, out autoMin, out autoMax);
            autoRangeKnown = true;
        }

        private void ComputeAutoRange(ChartXy chart, out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            if (chart != null)
            {
                foreach (ChartSeries series in chart.ChartSeries)
                {
                    ChartAxis axis = Orientation == AxisOrientation.X ? (ChartAxis)(series.AxisX ?? chart.AxisX) : series.AxisY ?? chart.AxisY;
                    if (axis != this || !series.Visible)
                    {
                        continue;
                    }
                    // Indexed so that points added meanwhile by another thread do not break the loop.
                    List<SeriesPoint> points = series.SeriesPoints;
                    for (int i = 0; i < points.Count; i++)
                    {
                        SeriesPoint point = points[i];
                        double value = Orientation == AxisOrientation.X
                            ? ChartPaint.ToDouble(point.ValueX)
                            : ChartPaint.ToDouble(point.ValueY != null && point.ValueY.Length > 0 ? point.ValueY[0] : null);
                        if (double.IsNaN(value) || double.IsInfinity(value))
                        {
                            continue;
                        }
                        min = Math.Min(min, value);
                        max = Math.Max(max, value);
                    }
                }
            }
            if (min > max)
            {
                min = 0;
                max = 1;
            }
            else if (min == max)
            {
                min -= 1;
                max += 1;
            }
        }

        /// <summary>Width (Y) or height (X) the axis needs for tick marks, labels and title.</summary>
        internal int MeasureThickness(Graphics g, ChartXy chart, int length)
        {
            int size = 2;
            if (MajorTickmarks.Visible)
            {
                size += MajorTickmarks.ChartTickmarkVisualStyle.TickmarkLength + 2;
                Font font = MajorTickmarks.LabelVisualStyle.Font;
                if (Orientation == AxisOrientation.X)
                {
                    size += font.Height + 2;
                }
                else
                {
                    GetRange(chart, out double min, out double max);
                    double step = ChartPaint.NiceStep(max - min, length / Math.Max(10, MinGridInterval));
                    int width = 0;
                    foreach (double value in ChartPaint.TickValues(min, max, step))
                    {
                        width = Math.Max(width, (int)Math.Ceiling(g.MeasureString(ChartPaint.Format(value, step), font).Width));
                    }
                    size += width + 2;
                }
            }
            if (Title.Visible && !string.IsNullOrEmpty(Title.Text))
            {
                Padding padding = Title.ChartTitleVisualStyle.Padding;
                size += MajorTickmarks.LabelVisualStyle.Font.Height
                    + (Orientation == AxisOrientation.X ? padding.Top + padding.Bottom : padding.Left + padding.Right);
            }
            return size;
        }

        internal void LayoutTicks(Graphics g, ChartXy chart)
        {
            GetRange(chart, out double min, out double max);
            GetSpan(chart, out int start, out int length);
            double step = ChartPaint.NiceStep(max - min, length / Math.Max(10, MinGridInterval));
            bool far = EffectiveAlignment == AxisAlignment.Far;
            int tickLength = MajorTickmarks.ChartTickmarkVisualStyle.TickmarkLength;
            Font font = MajorTickmarks.LabelVisualStyle.Font;
            var layout = new MajorTickmarks.TickLayout();
            foreach (double value in ChartPaint.TickValues(min, max, step))
            {
                var tick = new MajorTickmarks.TickInfo { Index = layout.Ticks.Count, Label = ChartPaint.Format(value, step), LabelVisible = true };
                Size text = Size.Ceiling(g.MeasureString(tick.Label, font));
                tick.TextSize = text;
                tick.LabelSize = text;
                int pixel = ValueToPixel(chart, value);
                if (Orientation == AxisOrientation.X)
                {
                    int line = AxisLineBounds.Top;
                    tick.TickPoint = new Point(pixel, line);
                    tick.TickEnd = new Point(pixel, far ? line - tickLength : line + tickLength);
                    tick.LabelPoint = new Point(pixel - text.Width / 2, far ? line - tickLength - 2 - text.Height : line + tickLength + 2);
                }
                else
                {
                    int line = AxisLineBounds.Left;
                    tick.TickPoint = new Point(line, pixel);
                    tick.TickEnd = new Point(far ? line + tickLength : line - tickLength, pixel);
                    // For Y axes the label point is vertically centred on the tick.
                    tick.LabelPoint = new Point(far ? line + tickLength + 2 : line - tickLength - 2 - text.Width, pixel);
                }
                layout.Ticks.Add(tick);
            }
            layout.MajorCount = layout.Ticks.Count;
            MajorTickmarks.TickmarkLayout = layout;
            MajorTickmarks.LabelBounds = MajorTickmarks.Visible ? Bounds : Rectangle.Empty;
        }

        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            Graphics g = renderInfo.Graphics;
            Rectangle line = AxisLineBounds;
            using (Pen pen = new Pen(ChartAxisVisualStyle.AxisColor))
            {
                if (Orientation == AxisOrientation.X)
                {
                    g.DrawLine(pen, line.Left, line.Top, line.Right, line.Top);
                }
                else
                {
                    g.DrawLine(pen, line.Left, line.Top, line.Left, line.Bottom);
                }
            }
            MajorTickmarks.Render(renderInfo);
            Title.Render(renderInfo);
        }
    }

    public class ChartAxisX : ChartAxis
    {
        public ChartAxisX()
            : base(AxisOrientation.X, new MajorTickmarks())
        {
        }

        public ChartAxisX(string name)
            : this()
        {
            Name = name;
        }
    }

    public class ChartAxisY : ChartAxis
    {
        public ChartAxisY()
            : base(AxisOrientation.Y, new MajorTickmarksY())
        {
        }

        public ChartAxisY(string name)
            : this()
        {
            Name = name;
        }

        public ChartAxisY(string name, object minValue, object maxValue)
            : this(name)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }

    public class ChartTitle : ChartVisualElement
    {
        public string Text { get; set; }

        public ChartTitleVisualStyle ChartTitleVisualStyle { get; } = new ChartTitleVisualStyle();

        /// <summary>Draws an axis title along the outer edge of the axis.</summary>
        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            ChartAxis axis = Parent as ChartAxis;
            if (axis == null || string.IsNullOrEmpty(Text))
            {
                return;
            }
            Graphics g = renderInfo.Graphics;
            Font font = axis.MajorTickmarks.LabelVisualStyle.Font;
            Padding padding = ChartTitleVisualStyle.Padding;
            bool far = axis.EffectiveAlignment == AxisAlignment.Far;
            Rectangle r = axis.Bounds;
            using (Brush brush = new SolidBrush(ChartTitleVisualStyle.TextColor))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                if (axis.Orientation == AxisOrientation.X)
                {
                    int y = far ? r.Top + padding.Top : r.Bottom - padding.Bottom - font.Height;
                    g.DrawString(Text, font, brush, new RectangleF(r.Left, y, r.Width, font.Height), format);
                }
                else
                {
                    int x = far ? r.Right - padding.Right - font.Height : r.Left + padding.Left;
                    GraphicsState state = g.Save();
                    g.TranslateTransform(x + font.Height / 2f, r.Top + r.Height / 2f);
                    g.RotateTransform(-90);
                    g.DrawString(Text, font, brush, new RectangleF(-r.Height / 2f, -font.Height / 2f, r.Height, font.Height), format);
                    g.Restore(state);
                }
            }
        }
    }

    public class ChartGridLines : ChartVisualElement
    {
        public GridLinesVisualStyle GridLinesVisualStyle { get; } = new GridLinesVisualStyle();

        /// <summary>Major grid lines run through the major ticks; minor ones halfway between them.</summary>
        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            ChartAxis axis = Parent as ChartAxis;
            ChartXy chart = axis?.Parent as ChartXy;
            if (chart == null)
            {
                return;
            }
            bool isX = axis.Orientation == AxisOrientation.X;
            List<int> positions = axis.MajorTickmarks.TickmarkLayout.Ticks.Select(t => isX ? t.TickPoint.X : t.TickPoint.Y).ToList();
            if (this == axis.MinorGridLines)
            {
                positions = positions.Zip(positions.Skip(1), (a, b) => (a + b) / 2).ToList();
            }
            Graphics g = renderInfo.Graphics;
            Rectangle content = chart.ContentBounds;
            using (Pen pen = new Pen(GridLinesVisualStyle.LineColor))
            {
                foreach (int p in positions)
                {
                    if (isX)
                    {
                        g.DrawLine(pen, p, content.Top, p, content.Bottom);
                    }
                    else
                    {
                        g.DrawLine(pen, content.Left, p, content.Right, p);
                    }
                }
            }
        }
    }

    public class MajorTickmarks : ChartVisualElement
    {
        internal AxisOrientation _AxisOrientation;

        internal MajorTickmarks()
        {
        }

        public ChartTickmarkVisualStyle ChartTickmarkVisualStyle { get; } = new ChartTickmarkVisualStyle();

        public TickmarkLabelVisualStyle LabelVisualStyle { get; } = new TickmarkLabelVisualStyle();

        protected ChartTickmarkVisualStyle EffectiveStyle
        {
            get { return ChartTickmarkVisualStyle; }
        }

        protected TickmarkLabelVisualStyle EffectiveLabelStyle
        {
            get { return LabelVisualStyle; }
        }

        internal TickLayout TickmarkLayout { get; set; } = new TickLayout();

        internal Point ScrollOffset { get; set; }

        internal Rectangle LabelBounds { get; set; }

        protected float GetLabelAngle()
        {
            return 0;
        }

        protected bool CanRenderTickmarks(ChartTickmarkVisualStyle style)
        {
            return style != null && style.TickmarkLength > 0 && style.TickmarkThickness > 0;
        }

        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            Graphics g = renderInfo.Graphics;
            ChartTickmarkVisualStyle style = EffectiveStyle;
            TickmarkLabelVisualStyle labelStyle = EffectiveLabelStyle;
            using (Pen pen = new Pen(style.TickmarkColor, style.TickmarkThickness))
            using (Brush brush = new SolidBrush(labelStyle.TextColor))
            {
                foreach (TickInfo tick in TickmarkLayout.Ticks)
                {
                    if (CanRenderTickmarks(style))
                    {
                        g.DrawLine(pen, tick.TickPoint, tick.TickEnd);
                    }
                    if (!tick.LabelVisible)
                    {
                        continue;
                    }
                    Point location = tick.LabelPoint;
                    if (_AxisOrientation == AxisOrientation.Y)
                    {
                        location.Y -= tick.TextSize.Height / 2;
                    }
                    g.DrawString(tick.Label, labelStyle.Font, brush, location);
                }
            }
        }

        /// <summary>Where the major ticks of the last layout are.</summary>
        internal class TickLayout
        {
            public int MajorCount;
            public List<TickInfo> Ticks = new List<TickInfo>();
        }

        internal class TickInfo
        {
            public int Index;
            public Point TickPoint;
            public Point TickEnd;
            public bool LabelVisible;
            public Color LabelColor = Color.Empty;
            public Point LabelPoint;
            public Size LabelSize;
            public Size TextSize;
            public string Label;
        }
    }

    public class MajorTickmarksY : MajorTickmarks
    {
        public MajorTickmarksY()
        {
            _AxisOrientation = AxisOrientation.Y;
        }
    }

    /// <summary>Stored only; minor tick marks are not drawn.</summary>
    public class MinorTickmarks : ChartVisualElement
    {
        public int TickmarkCount { get; set; }

        public ChartTickmarkVisualStyle ChartTickmarkVisualStyle { get; } = new ChartTickmarkVisualStyle();
    }

    public class ReferenceLine : ChartVisualElement
    {
        public object AxisValue { get; set; }

        public bool ShowInLegend { get; set; } = true;

        public string Text { get; set; }

        public ReferenceLineVisualStyle ReferenceLineVisualStyle { get; } = new ReferenceLineVisualStyle();

        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            ChartAxis axis = Parent as ChartAxis;
            ChartXy chart = axis?.Parent as ChartXy;
            if (chart == null || AxisValue == null)
            {
                return;
            }
            Graphics g = renderInfo.Graphics;
            ReferenceLineVisualStyle style = ReferenceLineVisualStyle;
            Rectangle content = chart.ContentBounds;
            int pixel = axis.ValueToPixel(chart, ChartPaint.ToDouble(AxisValue));
            bool isX = axis.Orientation == AxisOrientation.X;
            if (isX ? pixel < content.Left || pixel > content.Right : pixel < content.Top || pixel > content.Bottom)
            {
                return;
            }
            using (Pen pen = new Pen(style.TextColor, Math.Max(1, style.LineWidth)))
            {
                pen.DashStyle = style.LinePattern == LinePattern.DashDotDot ? DashStyle.DashDotDot : DashStyle.Solid;
                if (isX)
                {
                    g.DrawLine(pen, pixel, content.Top, pixel, content.Bottom);
                }
                else
                {
                    g.DrawLine(pen, content.Left, pixel, content.Right, pixel);
                }
            }
            if (string.IsNullOrEmpty(Text) || isX)
            {
                return;
            }
            Font font = axis.MajorTickmarks.LabelVisualStyle.Font;
            Padding padding = style.TextPadding;
            bool right = style.TextAlignment == Alignment.BottomRight;
            var area = new RectangleF(content.Left + padding.Left, pixel - font.Height - padding.Bottom,
                content.Width - padding.Left - padding.Right, font.Height);
            if (right)
            {
                area.Y = pixel + padding.Top;
            }
            using (Brush brush = new SolidBrush(style.TextColor))
            using (var format = new StringFormat { Alignment = right ? StringAlignment.Far : StringAlignment.Center })
            {
                g.DrawString(Text, font, brush, area, format);
            }
        }
    }

    public class ChartSeries : ChartVisualElement
    {
        private readonly SeriesType seriesType;
        private readonly ChartSeriesVisualStyle effectiveStyle = new ChartSeriesVisualStyle();
        private ChartLegendItem legendItem;
        private string legendText;

        public enum SeriesType
        {
            Line
        }

        public ChartSeries(SeriesType seriesType)
        {
            this.seriesType = seriesType;
        }

        public ChartSeries(string name, SeriesType seriesType)
            : this(seriesType)
        {
            Name = name;
        }

        public List<SeriesPoint> SeriesPoints { get; } = new List<SeriesPoint>();

        /// <summary>Null means the chart's primary axis.</summary>
        public ChartAxisX AxisX { get; set; }

        /// <summary>Null means the chart's primary axis.</summary>
        public ChartAxisY AxisY { get; set; }

        public ChartSeriesVisualStyle ChartSeriesVisualStyle { get; set; } = new ChartSeriesVisualStyle();

        public object ChartLegendItemVisualStyles { get; set; }

        public object DataLabelVisualStyle { get; set; }

        /// <summary>The style in use: the own line colour if set, else this series' palette colour.</summary>
        public ChartSeriesVisualStyle EffectiveChartSeriesStyle
        {
            get
            {
                Color own = ChartSeriesVisualStyle?.LineStyle.LineColor ?? Color.Empty;
                effectiveStyle.LineStyle.LineColor = !own.IsEmpty ? own : PaletteColor.IsEmpty ? Color.RoyalBlue : PaletteColor;
                return effectiveStyle;
            }
        }

        public ChartLegendItem LegendItem
        {
            get { return legendItem; }
        }

        public string LegendText
        {
            get { return legendText ?? Name; }
            set { legendText = value; }
        }

        public bool ShowInLegend { get; set; } = true;

        public ChartContainer ParentChartContainer
        {
            get { return Parent as ChartContainer; }
        }

        internal Color PaletteColor { get; set; }

        public virtual ChartLegendItem GetLegendItem()
        {
            if (!ShowInLegend)
            {
                return null;
            }
            if (legendItem == null)
            {
                legendItem = new ChartLegendItem();
            }
            legendItem.Name = Name;
            legendItem.ItemText = LegendText;
            if (!legendItem.ChartItems.Contains(this))
            {
                legendItem.ChartItems.Add(this);
            }
            return legendItem;
        }

        /// <summary>Asks the hosting control to repaint after the points changed.</summary>
        public void RefreshSeries()
        {
            InvalidateControl();
        }

        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            ChartXy chart = Parent as ChartXy;
            if (chart == null || SeriesPoints.Count == 0)
            {
                return;
            }
            var points = new List<Point>(SeriesPoints.Count);
            for (int i = 0; i < SeriesPoints.Count; i++)
            {
                SeriesPoint point = SeriesPoints[i];
                double x = ChartPaint.ToDouble(point.ValueX);
                double y = ChartPaint.ToDouble(point.ValueY != null && point.ValueY.Length > 0 ? point.ValueY[0] : null);
                if (!double.IsNaN(x) && !double.IsNaN(y))
                {
                    points.Add(chart.GetPointFromValue(this, x, y));
                }
            }
            using (Pen pen = new Pen(EffectiveChartSeriesStyle.LineStyle.LineColor))
            {
                if (points.Count > 1)
                {
                    renderInfo.Graphics.DrawLines(pen, points.ToArray());
                }
                else if (points.Count == 1)
                {
                    renderInfo.Graphics.DrawRectangle(pen, points[0].X - 1, points[0].Y - 1, 2, 2);
                }
            }
        }
    }

    public class ChartLegendItem : ChartVisualElement
    {
        public List<ChartVisualElement> ChartItems { get; } = new List<ChartVisualElement>();

        public string ItemText { get; set; }

        public CheckState CheckState { get; set; } = CheckState.Checked;
    }

    /// <summary>A list of the legend items, drawn as a column in a corner of the plot area.</summary>
    public class ChartLegend : ChartVisualElement
    {
        private const int MarkWidth = 16;
        private const int BoxSize = 11;

        internal ChartLegend()
        {
            Adopt(LegendItems);
        }

        public CustomCollection<ChartLegendItem> LegendItems { get; } = new CustomCollection<ChartLegendItem>();

        public bool ShowCheckBoxes { get; set; }

        /// <summary>
        /// Placement, AlignVerticalItems, Direction and MaxHorizontalPct leave the layout unchanged
        /// here, and Alignment only picks bottom or top: the legend is always one column at the
        /// right of the plot area, whereas DotNetBar arranges it by these settings.
        /// </summary>
        public Placement Placement { get; set; }

        public Alignment Alignment { get; set; }

        public bool AlignVerticalItems { get; set; }

        public Direction Direction { get; set; }

        public double MaxHorizontalPct { get; set; }

        public ContainerVisualStyles ChartLegendVisualStyles { get; } = new ContainerVisualStyles();

        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            ChartContainer container = Parent as ChartContainer;
            if (container == null || LegendItems.Count == 0)
            {
                return;
            }
            Graphics g = renderInfo.Graphics;
            Font font = SystemFonts.DefaultFont;
            ContainerVisualStyle style = ChartLegendVisualStyles.Default;
            Padding padding = style.Padding ?? new Padding(0);
            Padding margin = style.Margin ?? new Padding(0);
            int lineHeight = Math.Max(font.Height, BoxSize) + 2;
            int lead = (ShowCheckBoxes ? BoxSize + 4 : 0) + MarkWidth + 4;
            int textWidth = LegendItems.Max(item => (int)Math.Ceiling(g.MeasureString(item.ItemText ?? item.Name ?? string.Empty, font).Width));
            int width = padding.Left + lead + textWidth + padding.Right;
            int height = padding.Top + lineHeight * LegendItems.Count + padding.Bottom;

            Rectangle area = container.ContentBounds;
            int x = area.Right - margin.Right - width;
            int y = Alignment == Alignment.BottomRight ? area.Bottom - margin.Bottom - height : area.Top + margin.Top;
            Bounds = new Rectangle(x, y, width, height);
            ChartPaint.Fill(g, Bounds, style.Background);
            ChartPaint.Border(g, Bounds, style.BorderColor, style.BorderThickness);

            int top = y + padding.Top;
            foreach (ChartLegendItem item in LegendItems)
            {
                item.Bounds = new Rectangle(x, top, width, lineHeight);
                int left = x + padding.Left;
                int middle = top + lineHeight / 2;
                if (ShowCheckBoxes)
                {
                    var box = new Rectangle(left, middle - BoxSize / 2, BoxSize, BoxSize);
                    ControlPaint.DrawCheckBox(g, box, item.CheckState == CheckState.Unchecked ? ButtonState.Normal : ButtonState.Checked);
                    left += BoxSize + 4;
                }
                ChartSeries series = item.ChartItems.OfType<ChartSeries>().FirstOrDefault();
                Color color = series?.EffectiveChartSeriesStyle.LineStyle.LineColor ?? Color.Gray;
                using (Pen pen = new Pen(color, 2))
                {
                    g.DrawLine(pen, left, middle, left + MarkWidth, middle);
                }
                left += MarkWidth + 4;
                g.DrawString(item.ItemText ?? item.Name ?? string.Empty, font, Brushes.Black, left, middle - font.Height / 2f);
                top += lineHeight;
            }
        }
    }

    /// <summary>Drawing and number helpers shared by the chart elements.</summary>
    internal static class ChartPaint
    {
        internal static double ToDouble(object value)
        {
            if (value is double d)
            {
                return d;
            }
            if (value == null)
            {
                return double.NaN;
            }
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return double.NaN;
            }
        }

        internal static Rectangle Deflate(Rectangle r, Padding padding)
        {
            if (padding == null)
            {
                return r;
            }
            return Rectangle.FromLTRB(r.Left + padding.Left, r.Top + padding.Top,
                Math.Max(r.Left + padding.Left, r.Right - padding.Right), Math.Max(r.Top + padding.Top, r.Bottom - padding.Bottom));
        }

        internal static Rectangle Deflate(Rectangle r, Thickness thickness)
        {
            if (thickness == null)
            {
                return r;
            }
            return Rectangle.FromLTRB(r.Left + thickness.Left, r.Top + thickness.Top,
                Math.Max(r.Left + thickness.Left, r.Right - thickness.Right), Math.Max(r.Top + thickness.Top, r.Bottom - thickness.Bottom));
        }

        internal static void Fill(Graphics g, Rectangle r, Background background)
        {
            if (background == null || background.Color1.IsEmpty)
            {
                return;
            }
            using (Brush brush = new SolidBrush(background.Color1))
            {
                g.FillRectangle(brush, r);
            }
        }

        internal static void Border(Graphics g, Rectangle r, BorderColor color, Thickness thickness)
        {
            if (color == null || color.Color.IsEmpty || thickness == null)
            {
                return;
            }
            using (Brush brush = new SolidBrush(color.Color))
            {
                g.FillRectangle(brush, r.Left, r.Top, r.Width, thickness.Top);
                g.FillRectangle(brush, r.Left, r.Bottom - thickness.Bottom, r.Width, thickness.Bottom);
                g.FillRectangle(brush, r.Left, r.Top, thickness.Left, r.Height);
                g.FillRectangle(brush, r.Right - thickness.Right, r.Top, thickness.Right, r.Height);
            }
        }

        /// <summary>A step of 1, 2 or 5 times a power of ten giving at most about maxTicks ticks.</summary>
        internal static double NiceStep(double range, int maxTicks)
        {
            double raw = range / Math.Max(1, maxTicks);
            if (!(raw > 0) || double.IsInfinity(raw))
            {
                return 1;
            }
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double n = raw / magnitude;
            return (n <= 1 ? 1 : n <= 2 ? 2 : n <= 5 ? 5 : 10) * magnitude;
        }

        internal static IEnumerable<double> TickValues(double min, double max, double step)
        {
            double first = Math.Ceiling(min / step) * step;
            for (int i = 0; i < 200; i++)
            {
                double value = first + i * step;
                if (value > max + step * 1e-9)
                {
                    yield break;
                }
                yield return value;
            }
        }

        internal static string Format(double value, double step)
        {
            int decimals = step >= 1 ? 0 : Math.Min(10, (int)Math.Ceiling(-Math.Log10(step) - 1e-9));
            if (Math.Abs(value) < step * 1e-9)
            {
                value = 0;
            }
            return value.ToString("F" + decimals, CultureInfo.CurrentCulture);
        }
    }
}
