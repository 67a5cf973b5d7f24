/*
 * Adds interactive tools to a DevComponents ChartXy: two draggable measure lines (A and B),
 * drag-panning of axes, rubber-band zoom to a selected rectangle, zoom and restore by code, and a
 * vernier crosshair that snaps to the nearest data points and shows their values in a box. Callers
 * forward mouse events to MouseDown, MouseMove and MouseUp, and each one tries the tools in a
 * fixed order through a short-circuit OR, so the first tool that claims the event hides it from
 * the tools after it. Mouse-down sets each tool's state (the IsMoving flags, IsPanning with
 * PanningPoint and PanningAxes, IsEnlarging with StartEnlargingPoint). Mouse-move and
 * RenderOverride read that state, and mouse-up clears it. Measure dragging, the enlarge rectangle
 * and the vernier read the live cursor position during rendering, so they only update when the
 * chart repaints.
 */
using DevComponents.DotNetBar.Charts;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using DevComponents.DotNetBar.Charts.Style;

using Direction = DevComponents.DotNetBar.Charts.Direction;
using Padding = DevComponents.DotNetBar.Charts.Style.Padding;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Component.WaveControl
{
    /// <summary>
    /// A chart that keeps two measure markers and its per-tool drag state, and draws each tool's
    /// overlay after the base chart has rendered.
    /// </summary>
    public class BaseChartXy : ChartXy
    {
        /// <summary>
        /// Used only when IsLogarithmic is set, to turn the vernier's x value back into linear
        /// units: base 10 and a value of 2.5 show as 316.
        /// </summary>
        public double LogarithmBase { get; set; } = 10;

        public BaseChartXy()
        {
            // Both markers exist from construction, so every tool method can use MeasureA and
            // MeasureB without null checks. The strings are the letters drawn in their head
            // squares.
            this.MeasureA = new ChartMeasure(this, "A");
            this.MeasureB = new ChartMeasure(this, "B");
        }

        public BaseChartXy(string name) : this()
        {
            this.Name = name;
        }

        /// <summary>
        /// 清空系列数据
        /// </summary>
        public virtual void ClearSeries()
        {
            // Removes the series and the extra axes, then hides the primary Y axis.
            this.ChartSeries.ClearEx();
            this.AncillaryAxesX.ClearEx();
            this.AncillaryAxesY.ClearEx();
            this.AxisY.Visible = false;
            // Nulling the limits puts the axis back on automatic range, so Zoom and pan fall back
            // to ActualMinValue and ActualMaxValue.
            this.AxisY.MinValue = this.AxisY.MaxValue = null;
        }

        /// <summary>
        /// 添加波形数据
        /// </summary>
        /// <param name="monitorItem"></param>
        public virtual WaveFormChartSeries AddChartSeries(IMonitorItem monitorItem)
        {
            // Delegates to the overload that takes range limits, passing null for all four.
            return AddChartSeries(monitorItem, null, null, null, null);
        }

        /// <summary>
        /// 添加波形数据
        /// </summary>
        /// <param name="monitorItem"></param>
        public virtual WaveFormChartSeries AddChartSeries(IMonitorItem monitorItem, object minXValue, object maxXValue, object minYValue, object maxYValue)
        {
            #region 创建新的数据

            // Wraps the monitor item in a new series. Once added to ChartSeries, that series takes
            // part in Zoom and in the vernier lookup.
            var chartSeries = new WaveFormChartSeries(monitorItem);

            this.ChartSeries.Add(chartSeries);

            #endregion

            return chartSeries;
        }

        #region 缩放、还原

        /// <summary>
        /// Shrinks or grows every axis range around its centre by the factor rate. With min 0, max
        /// 100 and rate 2: v1 = 100 and v2 = 50, so the new range is 25 to 75. A rate of 0.5 gives
        /// v2 = -100 and a range of -50 to 150. A rate of 1 leaves the range unchanged.
        /// </summary>
        public void Zoom(double rate)
        {
            // Distinct makes sure an X axis shared by several series is scaled only once.
            foreach (var axis in this.ChartSeries.Select(p => p.AxisX).Distinct())
            {
                // An explicit limit wins; if there is none, the range the chart computed is used
                // as the base.
                var minValue = (double)(axis.MinValue ?? axis.ActualMinValue);
                var maxValue = (double)(axis.MaxValue ?? axis.ActualMaxValue);
                var v1 = maxValue - minValue;
                var v2 = v1 - v1 / rate;

                axis.MinValue = minValue + v2 / 2;
                axis.MaxValue = maxValue - v2 / 2;
            }

            // A series without its own Y axis uses the primary AxisY, so that axis is zoomed for
            // it.
            foreach (var axis in this.ChartSeries.Select(p => p.AxisY ?? this.AxisY).Distinct())
            {
                var minValue = (double)(axis.MinValue ?? axis.ActualMinValue);
                var maxValue = (double)(axis.MaxValue ?? axis.ActualMaxValue);
                var v1 = maxValue - minValue;
                var v2 = v1 - v1 / rate;

                axis.MinValue = minValue + v2 / 2;
                axis.MaxValue = maxValue - v2 / 2;
            }
        }

        public void Restore()
        {
            // Restores every axis the helper returns, not only the axes that belong to series.
            Array.ForEach(BaseChartControlHelper.GetAllAxes(this), p => Restore(p));
        }

        private void Restore(ChartAxis chartAxis)
        {
            // With no Tag, the axis goes back to automatic range. Otherwise Tag must hold a (min,
            // max) tuple of the saved limits, and those are put back.
            if (chartAxis.Tag == null)
            {
                chartAxis.MinValue = chartAxis.MaxValue = null;
            }
            else
            {
                var (minValue, maxValue) = ((object, object))chartAxis.Tag;

                chartAxis.MinValue = minValue;
                chartAxis.MaxValue = maxValue;
            }
        }

        #endregion

        #region 鼠标事件

        public virtual bool MouseDown(Point point)
        {
            // Measure is tried first, so a press on a marker line drags the marker instead of
            // starting a pan or a zoom rectangle. A true result means one tool took the press.
            return VerifyMeasureOnMouseDown(point) || VerifyPanOnMouseDown(point) || VerifyEnlargeOnMouseDown(point) || VerifyVernierOnMouseDown(point);
        }

        public virtual bool MouseMove(Point point)
        {
            // The measure and enlarge handlers always return false on move, so in practice only an
            // active pan stops the chain.
            return VerifyMeasureOnMouseMove(point) || VerifyPanOnMouseMove(point) || VerifyEnlargeOnMouseMove(point) || VerifyVernierOnMouseMove(point);
        }

        public virtual bool MouseUp(Point point)
        {
            // Every tool except the vernier resets its drag state on release, and all of them
            // return false, so each one gets the release.
            return VerifyMeasureOnMouseUp(point) || VerifyPanOnMouseUp(point) || VerifyEnlargeOnMouseUp(point) || VerifyVernierOnMouseUp(point);
        }

        #endregion

        #region RenderOverride

        /// <summary>
        /// 重绘图像
        /// </summary>
        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            // The base chart is drawn first so the overlays appear on top of it.
            base.RenderOverride(renderInfo);

            // The short-circuit decides which overlays are drawn. RenderMeasure draws the markers
            // but returns true only while one is dragged. An active pan or zoom rectangle returns
            // true, which hides the vernier. The vernier always returns false.
            _ = this.RenderMeasure(renderInfo) || this.RenderPan(renderInfo) || this.RenderEnlarge(renderInfo) || this.RenderVernier(renderInfo);
        }

        #endregion

        #region 测量

        #region 属性
        /// <summary>
        /// Each setter below recomputes the chart padding and the direction of both markers.
        /// </summary>
        private bool allowMeasure;

        public bool AllowMeasure
        {
            get => this.allowMeasure;
            set
            {
                this.allowMeasure = value;
                OnAllowMeasureOrMeasureDirectionChanged();
            }
        }

        private Direction measureDirection;

        public Direction MeasureDirection
        {
            get => this.measureDirection;
            set
            {
                this.measureDirection = value;
                OnAllowMeasureOrMeasureDirectionChanged();
            }
        }

        /// <summary>
        /// Reserves 30 pixels on each side where marker heads sit outside the plot, and 6 pixels
        /// elsewhere, because the head squares are HeadWidth (25) wide and drawn beyond
        /// ContentBounds. For example, Direction.Up with measuring on gives Top 30 and the other
        /// three sides 6.
        /// </summary>
        private void OnAllowMeasureOrMeasureDirectionChanged()
        {
            var padding = new Padding(6);
            padding.Top = AllowMeasure && (MeasureDirection.HasFlag(Direction.Up) || MeasureDirection.HasFlag(Direction.RightToLeftTop)) ? 30 : 6;
            padding.Bottom = AllowMeasure && MeasureDirection.HasFlag(Direction.Down) ? 30 : 6;
            padding.Left = AllowMeasure && MeasureDirection.HasFlag(Direction.Left) ? 30 : 6;
            padding.Right = AllowMeasure && MeasureDirection.HasFlag(Direction.Right) ? 30 : 6;

            // Both markers always share one direction, which sets how each is laid out and
            // hit-tested.
            this.MeasureA.Direction = this.MeasureB.Direction = MeasureDirection;
            this.ChartVisualStyle.Padding = padding;
        }

        private bool lockMeasureSpacing;

        /// <summary>
        /// When true, dragging one marker moves the other by the same offset in RenderMeasure,
        /// which keeps the gap between them.
        /// </summary>
        public bool LockMeasureSpacing
        {
            get => this.lockMeasureSpacing;
            set
            {
                this.lockMeasureSpacing = value;
            }
        }

        #endregion

        #region ChartMeasure

        public ChartMeasure MeasureA { get; }

        public ChartMeasure MeasureB { get; }

        /// <summary>
        /// One measure marker: a dotted line across the plot area with a labelled head square just
        /// outside one edge of ContentBounds.
        /// </summary>
        public class ChartMeasure
        {
            public ChartXy ChartXy { get; }

            public ChartMeasure(ChartXy chartXy, string headMarker)
            {
                ChartXy = chartXy;
                HeadMarker = headMarker;
            }

            public string HeadMarker { get; set; }

            public Direction Direction { get; set; }

            /// <summary>
            /// Up, RightToLeftTop and Down give a vertical line positioned by X. Any other
            /// direction reads and writes the horizontal point, whose Y is the one that matters.
            /// </summary>
            public bool IsVertical => Direction == Direction.Up || Direction == Direction.RightToLeftTop || Direction == Direction.Down;

            /// <summary>
            /// Separate stored points for each orientation mean that switching direction brings
            /// back the last position used in that orientation.
            /// </summary>
            public Point Location
            {
                get => IsVertical ? VerticalLocation : HorizontalLocation;
                set
                {
                    if (IsVertical) VerticalLocation = value;
                    else HorizontalLocation = value;
                }
            }

            public Point HorizontalLocation { get; set; }

            public Point VerticalLocation { get; set; }

            public bool IsMoving { get; set; }

            public int HeadWidth { get; set; } = 25;

            public Font HeadMarkerFont { get; set; } = new Font("宋体", 9);

            /// <summary>
            /// Sets both the pen width and the thickness of the band used for hit-testing.
            /// </summary>
            public int LineWidth { get; set; } = 3;

            public void Render(Graphics graphics)
            {
                var contentBounds = ChartXy.ContentBounds;

                // Clamps the location into ContentBounds and writes it back, so rendering also
                // corrects the stored position. For example, X = 500 with Right = 450 becomes 450.
                Location = new Point(Math.Min(Math.Max(contentBounds.Left, Location.X), contentBounds.Right), Math.Min(Math.Max(contentBounds.Top, Location.Y), contentBounds.Bottom));

                GetRectangleInfo(Location, out var headR, out var lineR, out var p1, out var p2);

                graphics.FillRectangle(Brushes.DarkGray, headR);

                var size = graphics.MeasureString(HeadMarker, HeadMarkerFont);
                // Centres the marker letter inside the head square.
                graphics.DrawString(HeadMarker, HeadMarkerFont, Brushes.Red, headR.Left + (headR.Width - size.Width) / 2, headR.Top + (headR.Height - size.Height) / 2);

                using (var pen = new Pen(Color.DarkGray, LineWidth) { DashOffset = 1, DashStyle = DashStyle.Dot })
                    graphics.DrawLine(pen, p1, p2);
            }

            /// <summary>
            /// A point counts as a hit on the head square or anywhere in the line's band, which is
            /// LineWidth thick.
            /// </summary>
            public bool IsPointHit(Point point)
            {
                GetRectangleInfo(Location, out var headR, out var lineR, out var p1, out var p2);
                return headR.Contains(point) || lineR.Contains(point);
            }

            /// <summary>
            /// Left and Right give a horizontal line at location.Y across the full content width,
            /// with the head outside the left or right edge. Down puts the head below the bottom
            /// edge. Up, RightToLeftTop and every other value fall to the default, with the head
            /// above the top edge. With integer division, HeadWidth 25 and Y 100 give a head from
            /// 88 to 113, and LineWidth 3 gives a band from 99 to 102.
            /// </summary>
            private void GetRectangleInfo(Point location, out Rectangle head, out Rectangle line, out Point p1, out Point p2)
            {
                var contentBounds = ChartXy.ContentBounds;

                switch (Direction)
                {
                    case Direction.Left:
                        head = new Rectangle(contentBounds.Left - HeadWidth, location.Y - HeadWidth / 2, HeadWidth, HeadWidth);

                        line = new Rectangle(contentBounds.Left, location.Y - LineWidth / 2, contentBounds.Width, LineWidth);

                        p1 = new Point(contentBounds.Left, location.Y - LineWidth / 2);
                        p2 = new Point(contentBounds.Right, location.Y - LineWidth / 2);

                        break;
                    case Direction.Right:
                        head = new Rectangle(contentBounds.Right, location.Y - HeadWidth / 2, HeadWidth, HeadWidth);

                        line = new Rectangle(contentBounds.Left, location.Y - LineWidth / 2, contentBounds.Width, LineWidth);

                        p1 = new Point(contentBounds.Left, location.Y - LineWidth / 2);
                        p2 = new Point(contentBounds.Right, location.Y - LineWidth / 2);

                        break;
                    case Direction.Down:
                        head = new Rectangle(location.X - HeadWidth / 2, contentBounds.Bottom, HeadWidth, HeadWidth);

                        line = new Rectangle(location.X - LineWidth / 2, contentBounds.Top, LineWidth, contentBounds.Height);

                        p1 = new Point(location.X - LineWidth / 2, contentBounds.Top);
                        p2 = new Point(location.X - LineWidth / 2, contentBounds.Bottom);

                        break;
                    default:
                        head = new Rectangle(location.X - HeadWidth / 2, contentBounds.Top - HeadWidth, HeadWidth, HeadWidth);

                        line = new Rectangle(location.X - LineWidth / 2, contentBounds.Top, LineWidth, contentBounds.Height);

                        p1 = new Point(location.X - LineWidth / 2, contentBounds.Top);
                        p2 = new Point(location.X - LineWidth / 2, contentBounds.Bottom);

                        break;
                }
            }
        }

        #region 鼠标事件

        public bool VerifyMeasureOnMouseDown(Point point)
        {
            // When measuring is off, any leftover drag flags are cleared so RenderMeasure can't
            // keep moving a marker.
            if (AllowMeasure == false)
            {
                this.MeasureA.IsMoving = this.MeasureB.IsMoving = false;
                return false;
            }

            // B is checked first, so where the two markers overlap B is picked. A can only start
            // moving when B was not hit.
            this.MeasureB.IsMoving = this.MeasureB.IsPointHit(point);
            this.MeasureA.IsMoving = this.MeasureB.IsMoving == false && this.MeasureA.IsPointHit(point);

            return this.MeasureA.IsMoving || this.MeasureB.IsMoving;
        }

        public bool VerifyMeasureOnMouseMove(Point point)
        {
            if (AllowMeasure == false)
            {
                return false;
            }

            // Shows the hand cursor while dragging or hovering over a marker. It returns false so
            // the later tools still see the move.
            var b = this.MeasureA.IsMoving || this.MeasureB.IsMoving || this.MeasureA.IsPointHit(point) || this.MeasureB.IsPointHit(point);

            base.ChartControl.Cursor = b ? Cursors.Hand : Cursors.Default;

            return false;
        }

        public bool VerifyMeasureOnMouseUp(Point point)
        {
            // Clears both drag flags whether or not measuring is enabled.
            this.MeasureB.IsMoving = this.MeasureA.IsMoving = false;
            return false;
        }

        /// <summary>
        /// 测量
        /// </summary>
        public bool RenderMeasure(ChartRenderInfo renderInfo)
        {
            // Markers are drawn only when measuring is on and at least one series exists.
            if (AllowMeasure && this.ChartSeries.Count > 0)
            {
                // The drag is applied here from the live cursor position, not in the mouse-move
                // handler, so a marker moves only when the chart repaints.
                var point = this.ChartControl.PointToClient(Cursor.Position);

                var chartMeasure = this.MeasureA.IsMoving ? this.MeasureA : this.MeasureB.IsMoving ? this.MeasureB : null;

                if (chartMeasure != null)
                {
                    int diffX = point.X - chartMeasure.Location.X;
                    int diffY = point.Y - chartMeasure.Location.Y;

                    // Clamps the offset so the dragged marker stays inside ContentBounds. For
                    // example, Location.X 440, Right 450 and a cursor at 470 give an offset of 20,
                    // clamped to 10.
                    diffX = Math.Max(Math.Min(diffX, ContentBounds.Right - chartMeasure.Location.X), ContentBounds.Left - chartMeasure.Location.X);
                    diffY = Math.Max(Math.Min(diffY, ContentBounds.Bottom - chartMeasure.Location.Y), ContentBounds.Top - chartMeasure.Location.Y);

                    if (LockMeasureSpacing)
                    {
                        var chartMeasureX = chartMeasure == this.MeasureA ? this.MeasureB : this.MeasureA;

                        // With the spacing locked, the offset is clamped again against the partner
                        // marker. This keeps both markers in bounds and moves them by the same
                        // amount, so their gap doesn't change.
                        diffX = Math.Max(Math.Min(diffX, ContentBounds.Right - chartMeasureX.Location.X), ContentBounds.Left - chartMeasureX.Location.X);
                        diffY = Math.Max(Math.Min(diffY, ContentBounds.Bottom - chartMeasureX.Location.Y), ContentBounds.Top - chartMeasureX.Location.Y);

                        chartMeasureX.Location = new Point(chartMeasureX.Location.X + diffX, chartMeasureX.Location.Y + diffY);
                    }

                    chartMeasure.Location = new Point(chartMeasure.Location.X + diffX, chartMeasure.Location.Y + diffY);
                }

                this.MeasureA.Render(renderInfo.Graphics);
                this.MeasureB.Render(renderInfo.Graphics);

                // Returns true only during a drag, which stops the pan, enlarge and vernier
                // overlays for that frame.
                return this.MeasureA.IsMoving || this.MeasureB.IsMoving;
            }

            return false;
        }

        #endregion
        #endregion

        #region 平移

        #region 属性

        public bool AllowPan { get; set; }

        public bool IsPanning { get; set; }

        /// <summary>
        /// The last point seen during a pan. Each move applies only the movement made since this
        /// point.
        /// </summary>
        public Point PanningPoint { get; set; }

        /// <summary>
        /// The axes that take part in the current pan. Null when no pan is active.
        /// </summary>
        public ChartAxis[] PanningAxes { get; set; }
        #endregion

        #region 鼠标事件

        public bool VerifyPanOnMouseDown(Point point)
        {
            if (AllowPan)
            {
                // A press on an axis's own bounds pans only that axis. A press inside the plot
                // area pans every axis.
                PanningAxes = BaseChartControlHelper.GetAllAxes(this).Where(p => p.Bounds.Contains(point)).ToArray();

                if (PanningAxes.Length > 0 || ContentBounds.Contains(point))
                {
                    IsPanning = true;
                    PanningPoint = point;

                    if (PanningAxes.Length == 0)
                    {
                        PanningAxes = BaseChartControlHelper.GetAllAxes(this);
                    }

                    return true;
                }
            }

            // Any press that does not start a pan clears the pan state.
            IsPanning = false;
            PanningPoint = default(Point);
            PanningAxes = null;
            return false;
        }

        public bool VerifyPanOnMouseMove(Point point)
        {
            if (AllowPan && IsPanning && PanningAxes != null)
            {
                // Panning is incremental: the shift since PanningPoint is applied, then
                // PanningPoint moves to the current point.
                PanAxis(point, PanningAxes);

                PanningPoint = point;

                return true;
            }

            return false;
        }

        private void PanAxis(Point point, IEnumerable<ChartAxis> chartAxes)
        {
            // Hidden axes are skipped.
            foreach (var axisX in chartAxes.OfType<ChartAxisX>().Where(p => p.Visible))
            {
                var min = (double)(axisX.MinValue ?? axisX.ActualMinValue);
                var max = (double)(axisX.MaxValue ?? axisX.ActualMaxValue);

                // Converts the pixel drag into axis units using the axis's usable length, which is
                // its bounds minus a margin on each side. With a range of 0 to 100, width 220 and
                // margins 10, that is 0.5 per pixel. A drag of 20 pixels to the right gives v = 10
                // and a range of -10 to 90, so the data follows the mouse.
                var v = (max - min) / (axisX.Bounds.Width - axisX.AxisMargins * 2) * (point.X - PanningPoint.X);
                axisX.MinValue = min - v;
                axisX.MaxValue = max - v;
            }

            foreach (var axisY in chartAxes.OfType<ChartAxisY>().Where(p => p.Visible))
            {
                var min = (double)(axisY.MinValue ?? axisY.ActualMinValue);
                var max = (double)(axisY.MaxValue ?? axisY.ActualMaxValue);

                // Screen Y grows downward, so the shift is added. Dragging down raises the range,
                // and the data again follows the mouse.
                var v = (max - min) / (axisY.Bounds.Height - axisY.AxisMargins * 2) * (point.Y - PanningPoint.Y);
                axisY.MinValue = min + v;
                axisY.MaxValue = max + v;
            }
        }

        public bool VerifyPanOnMouseUp(Point point)
        {
            IsPanning = false;
            PanningPoint = default(Point);
            PanningAxes = null;

            return false;
        }
        #endregion

        #region RenderOverride

        public bool RenderPan(ChartRenderInfo renderInfo)
        {
            // Draws nothing. Returning true while panning hides the zoom rectangle and the
            // vernier.
            return AllowPan && IsPanning && PanningAxes != null;
        }

        #endregion
        #endregion

        #endregion

        #region 放大

        #region 属性

        public bool AllowEnlarge { get; set; }

        public bool IsEnlarging { get; set; }

        /// <summary>
        /// 放大起始点
        /// </summary>
        public Point StartEnlargingPoint { get; set; }
        #endregion

        #region
        public bool VerifyEnlargeOnMouseDown(Point point)
        {
            // A zoom rectangle can only start inside the plot area. Any other press clears the
            // enlarge state.
            if (ContentBounds.Contains(point) && AllowEnlarge)
            {
                IsEnlarging = true;
                StartEnlargingPoint = point;

                return true;
            }
            else
            {
                IsEnlarging = false;
                StartEnlargingPoint = default(Point);

                return false;
            }
        }

        public bool VerifyEnlargeOnMouseMove(Point point)
        {
            // Does nothing on move, because RenderEnlarge draws the rectangle from the live cursor
            // position.
            return false;
        }

        public bool VerifyEnlargeOnMouseUp(Point point)
        {
            // A selection must be more than 1 pixel wide and tall, so a plain click does not zoom.
            if (AllowEnlarge && IsEnlarging && Math.Abs(StartEnlargingPoint.X - point.X) > 1 && Math.Abs(StartEnlargingPoint.Y - point.Y) > 1)
            {
                EnlargeX(point, this.GetAllAxesX());
                EnlargeY(point, this.GetAllAxesY());
            }

            IsEnlarging = false;
            StartEnlargingPoint = default(Point);

            return false;
        }

        /// <summary>
        /// Sets every visible X axis's range to the values under the left and right edges of the
        /// selection.
        /// </summary>
        private void EnlargeX(Point point, IEnumerable<ChartAxis> axes)
        {
            foreach (var axis in axes.Where(p => p.Visible))
            {                
                var minX = Math.Min(StartEnlargingPoint.X, point.X);
                var maxX = Math.Max(StartEnlargingPoint.X, point.X);

                var valueA = axis.GetValueFromPoint(new Point(minX, 0));
                var valueB = axis.GetValueFromPoint(new Point(maxX, 0));

                axis.MinValue = valueA;
                axis.MaxValue = valueB;
            }
        }

        private void EnlargeY(Point point, IEnumerable<ChartAxis> axes)
        {
            foreach(var axis in axes.Where(p => p.Visible))
            {
                var maxY = Math.Max(StartEnlargingPoint.Y, point.Y);
                var minY = Math.Min(StartEnlargingPoint.Y, point.Y);
                
                // The larger pixel Y is the bottom of the selection and gives the lower value, so
                // it becomes MinValue. For a drag from y 80 to y 200, the value at 200 becomes
                // MinValue and the value at 80 becomes MaxValue.
                var valueA = axis.GetValueFromPoint(new Point(0, maxY));
                var valueB = axis.GetValueFromPoint(new Point(0, minY));

                axis.MinValue = valueA;
                axis.MaxValue = valueB;
            }
        }
        #endregion

        #region RenderOverride

        public bool RenderEnlarge(ChartRenderInfo renderInfo)
        {
            if (AllowEnlarge && IsEnlarging)
            {
                var currentPoint = ChartControl.PointToClient(Cursor.Position);
                var minX = Math.Min(StartEnlargingPoint.X, currentPoint.X);
                var maxX = Math.Max(StartEnlargingPoint.X, currentPoint.X);
                var minY = Math.Min(StartEnlargingPoint.Y, currentPoint.Y);
                var maxY = Math.Max(StartEnlargingPoint.Y, currentPoint.Y);

                // The rectangle runs from the start point to the current cursor, is clipped to the
                // plot area and is filled in translucent red (alpha 100).
                var rectangle = Rectangle.Intersect(ContentBounds, Rectangle.FromLTRB(minX, minY, maxX, maxY));

                using (var brush = new SolidBrush(Color.FromArgb(100, Color.Red)))
                    renderInfo.Graphics.FillRectangle(brush, rectangle);

                return true;
            }

            return false;
        }
        #endregion
        #endregion

        #region 游标

        public bool AllowVernier { get; set; }

        /// <summary>
        /// The vernier keeps no state between mouse events. It is driven only by the cursor
        /// position when the chart renders.
        /// </summary>
        public bool VerifyVernierOnMouseDown(Point point)
        {
            return false;
        }

        public bool VerifyVernierOnMouseMove(Point point)
        {
            return false;
        }

        public bool VerifyVernierOnMouseUp(Point point)
        {
            return false;
        }

        public bool RenderVernier(ChartRenderInfo renderInfo)
        {
            // Drawn only while the cursor is inside the plot area and at least one series has a
            // point near the cursor's x value.
            var point = this.ChartControl.PointToClient(Cursor.Position);
            var contentBounds = this.ContentBounds;

            if (AllowVernier && contentBounds.Contains(point))
            {
                var infos = GetVernierInfos(point);

                if (infos.Count == 0)
                {
                    return false;
                }

                var graphics = renderInfo.Graphics;

                // Keeps the crosshair one pixel inside the content edges.
                var x = Math.Max(contentBounds.Left, Math.Min(contentBounds.Right - 1, point.X));
                var y = Math.Max(contentBounds.Top, Math.Min(contentBounds.Bottom - 1, point.Y));

                graphics.DrawLine(Pens.Red, x, contentBounds.Top + 1, x, contentBounds.Bottom - 2);
                graphics.DrawLine(Pens.Red, contentBounds.Left + 1, y, contentBounds.Right - 2, y);

                // Marks each snapped point with a yellow dot 5 pixels wide and a red centre 3
                // pixels wide.
                foreach (var info in infos.SelectMany(p => p.Value))
                {
                    var (series, xValue, yValue) = info;

                    var location = base.GetPointFromValue(series, xValue, yValue);

                    graphics.FillEllipse(Brushes.Yellow, location.X - 2, location.Y - 2, 5, 5);
                    graphics.FillEllipse(Brushes.Red, location.X - 1, location.Y - 1, 3, 3);
                }

                var lines = GetVernierLines(infos);
                var font = new Font("宋体", 9);
                var lineSpace = 8;

                var size = GetVernierSize(lines, graphics, font, lineSpace);
                var width = size.Item1;
                var height = size.Item2;
                var padding = 15;

                graphics.TranslateTransform(point.X, point.Y);

                // True when the cursor is in the left half: 2x - L - R <= 0 holds when x is at or
                // left of the midpoint. With L 0, R 400 and x 150 the result is -100, so the box
                // goes to the right of the cursor. Otherwise it is shifted left by width + 3 *
                // padding.
                var draw1 = (2 * point.X - contentBounds.Left - contentBounds.Right) <= 0;
                var draw2 = (2 * point.Y - contentBounds.Top - contentBounds.Bottom) <= 0;

                graphics.TranslateTransform(draw1 ? padding : -width - padding * 3, 0);
                // Centres the box vertically on the cursor. Its full height is height + 2 *
                // padding.
                graphics.TranslateTransform(0, -height / 2 - padding);

                using (var brush = new SolidBrush(Color.FromArgb(190, Color.White)))
                    graphics.FillRectangle(brush, 0, 0, width + padding * 2, height + padding * 2);
                graphics.DrawRectangle(Pens.Gray, 0, 0, width + padding * 2, height + padding * 2);

                // Moves the text origin inside the box's inner padding.
                graphics.TranslateTransform(padding, padding);

                var y1 = 0f;
                foreach (var (text, color, bold) in lines)
                {
                    var sizeF = graphics.MeasureString(text, font);
                    using (var brush = new SolidBrush(color))
                        graphics.DrawString(text.ToString(), font, brush, 0, y1);

                    // Advances by each line's height plus lineSpace, the same sum GetVernierSize
                    // uses, so the text fits the box.
                    y1 += sizeF.Height + lineSpace;
                }

                // Clears the translations so later drawing on this Graphics is not offset.
                graphics.ResetTransform();
                font.Dispose();
            }

            return false;
        }

        /// <summary>
        /// For each X axis, turns the cursor into an x value. For each visible series on that axis
        /// whose legend item is not unchecked, it scans for the first segment whose x values
        /// enclose that value and keeps the nearer endpoint. Results are grouped by (axis, x
        /// value), and axes with no match are left out.
        /// </summary>
        private Dictionary<(ChartAxis axis, double xValue), List<(ChartSeries Series, double XValue, double YValue)>> GetVernierInfos(Point location)
        {
            var infos = new Dictionary<(ChartAxis axis, double xValue), List<(ChartSeries Series, double XValue, double YValue)>>();

            foreach(var axis in this.GetAllAxesX())
            {
                // The pattern match skips any axis whose value at the cursor is not a double.
                if (axis.GetValueFromPoint(location) is double xValue)
                {
                    var list = new List<(ChartSeries Series, double XValue, double YValue)>();

                    foreach(var series in this.ChartSeries.Where(p => p.AxisX == axis && p.Visible && (p.LegendItem == null || p.LegendItem.CheckState != CheckState.Unchecked)))
                    {
                        // A series with fewer than two points never matches. The scan expects x
                        // values to rise, since it only tests start <= x <= end.
                        for (int i2 = 0; i2 < series.SeriesPoints.Count - 1; i2++)
                        {
                            var startValue = series.GetXValue(i2);
                            var endValue = series.GetXValue(i2 + 1);

                            if (startValue <= xValue && xValue <= endValue)
                            {
                                double x, y;

                                // The nearer endpoint wins, and a tie goes to the start. With
                                // points at x 10 and 20, a value of 14 picks 10 and a value of 16
                                // picks 20.
                                if (xValue - startValue <= endValue - xValue)
                                {
                                    x = startValue;
                                    y = series.GetYValue(i2);
                                }
                                else
                                {
                                    x = endValue;
                                    y = series.GetYValue(i2 + 1);
                                }

                                list.Add((series, x, y));

                                break;
                            }
                        }
                    }

                    if (list.Count > 0)
                    {
                        infos[(axis, xValue)] = list;
                    }
                }
            }

            return infos;
        }

        public bool IsLogarithmic { get; set; }

        private (string, Color, bool)[] GetVernierLines(Dictionary<(ChartAxis axis, double xValue), List<(ChartSeries Series, double XValue, double YValue)>> infos)
        {
            var lines = new List<(string, Color, bool)>();

            foreach (var info in infos)
            {
                // The header line shows the cursor's x value, not the snapped one, rounded to a
                // whole number. In logarithmic mode it is first raised to LogarithmBase, so 2.5 in
                // base 10 shows as 316.
                lines.Add(((IsLogarithmic ? Math.Pow(LogarithmBase, info.Key.xValue) : info.Key.xValue).ToString("0"), Color.DimGray, false));

                foreach (var info2 in info.Value)
                {
                    var (series, xValue, yValue) = info2;

                    // Waveform series are labelled with their monitor item's short name. Any other
                    // series uses its Name.
                    var seriesName = series is WaveFormChartSeries chart ? chart.MonitorItem.SimpleName : series.Name;
                    // The y value is shown with three decimals, in the colour of the series line.
                    var text = $"{seriesName}   {yValue:0.000}";

                    lines.Add((text, series.EffectiveChartSeriesStyle.LineStyle.LineColor, false));
                }
            }

            return lines.ToArray();
        }

        /// <summary>
        /// Width is the widest line. Height is every line height plus the gaps between lines: three
        /// lines of 12 pixels with a spacing of 8 give 36 + 24 - 8 = 52. RenderVernier calls this
        /// only when infos is not empty, so the array holds at least a header and one series line,
        /// and Max is never given an empty sequence.
        /// </summary>
        private (float, float) GetVernierSize((string Text, Color Color, bool Bold)[] lines, Graphics graphics, Font font, float lineSpace)
        {
            var sizes = lines.Select(p => graphics.MeasureString(p.Text, font)).ToArray();

            var width = sizes.Max(p => p.Width);
            var height = sizes.Sum(p => p.Height + lineSpace) - lineSpace;

            return (width, height);
        }
        #endregion
    }
}
