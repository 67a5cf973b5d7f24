/*
 * Renders a line series as a polyline drawn into a bitmap that can be reused between paints.
 * RenderOverride builds a Snapshot of the bounds, axes, visible X and Y ranges, point count,
 * filter level and line colour, then passes it the previous snapshot. Points and bitmap are copied
 * from that snapshot when Repaintable is false and the inputs match, and are rebuilt otherwise. Y
 * values come from GetYValue, a trailing average over FilterLevel points. Points falling in the
 * same pixel column shrink to their top, bottom and last Y. The series remembers the legend items
 * it joined, so it can leave them when ShowInLegend is off or it loses its parent; on losing its
 * parent it clears its axes and styles and disposes itself.
 */
using DevComponents.DotNetBar.Charts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Bravevia.IMotion.Component.WaveControl
{
    /// <summary>
    /// 浪涌线性图图表
    /// </summary>
    public class LineChartSeries : ChartSeries, IFilterChartSeries
    {

        #region Memebers

        /// <summary>
        /// Items returned by base.GetLegendItem, kept so DetachAllLegendItems can take this series
        /// out of their ChartItems.
        /// </summary>
        private readonly List<ChartLegendItem> legendItemRefs = new List<ChartLegendItem>();
        /// <summary>
        /// Set from ParentChanged; lets DetachAllLegendItems also scan the owning chart's legend.
        /// </summary>
        private ChartXy ownerChartXy;
        /// <summary>
        /// Makes the teardown in OnDetachedFromChart run at most once.
        /// </summary>
        private bool isDetachedFromChart = false;

        /// <summary>
        /// The last rendered snapshot, whose Points and Image may be reused; its Image is disposed
        /// once a new one replaces it.
        /// </summary>
        private LineChartSeries.Snapshot snapshot;

        /// <summary>
        /// When true the next render rebuilds both points and bitmap; RenderOverride sets it back
        /// to false after drawing.
        /// </summary>
        public bool Repaintable { get; set; }

        private int filterLevel = 1;
        /// <summary>
        /// Window size for GetYValue, clamped so 0 or negative values become 1, meaning no
        /// smoothing.
        /// </summary>
        public int FilterLevel
        {
            get => filterLevel; set => filterLevel = Math.Max(1, value);
        }

        #endregion Members

        #region Constructors (2)

        public LineChartSeries()
               : base(SeriesType.Line)
        {
            // Both constructors hook ParentChanged so attach and detach from a chart are tracked.
            ParentChanged += LineChartSeries_ParentChanged;
        }

        public LineChartSeries(string name)
               : base(name, SeriesType.Line)
        {
            ParentChanged += LineChartSeries_ParentChanged;
        }

        #endregion Constructors (2)

        #region Methods (7)

        // Protected Methods (4) 

        public override ChartLegendItem GetLegendItem()
        {
            // With ShowInLegend off the series leaves every legend item it knows of and reports
            // none.
            if (!ShowInLegend)
            {
                DetachAllLegendItems();
                return null;
            }

            // An assigned LegendItem is refreshed with the series name and legend text, and gets
            // "(Series)" when the name is empty. The series is added to its ChartItems only once.
            // Otherwise the base item is returned and remembered without duplicates.
            ChartLegendItem result = LegendItem;
            if (result != null)
            {
                result.Name = base.Name;
                result.ItemText = LegendText;
                if (string.IsNullOrEmpty(result.Name))
                {
                    result.Name = "(Series)";
                }

                if (!result.ChartItems.Contains(this))
                {
                    result.ChartItems.Add(this);
                }

                return result;
            }
            result = base.GetLegendItem();
            if (result != null && !legendItemRefs.Contains(result))
            {
                legendItemRefs.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Called when the parent becomes null. It hides the series from the legend, detaches it
        /// from all legend items and drops the axes and styles before disposing. Because the flag
        /// stays set, any later call returns at once.
        /// </summary>
        protected virtual void OnDetachedFromChart()
        {
            if (isDetachedFromChart)
            {
                return;
            }

            isDetachedFromChart = true;
            ShowInLegend = false;
            DetachAllLegendItems();
            AxisX = null;
            AxisY = null;
            ChartLegendItemVisualStyles = null;
            ChartSeriesVisualStyle = null;
            DataLabelVisualStyle = null;

            Dispose();
        }


        /// <summary>
        /// Removes this series from three places: the remembered items, the assigned LegendItem,
        /// and every item in the owner chart's legend.
        /// </summary>
        private void DetachAllLegendItems()
        {
            foreach (ChartLegendItem item in legendItemRefs)
            {
                item.ChartItems.Remove(this);
            }
            legendItemRefs.Clear();

            ChartLegendItem legendItem = LegendItem;
            legendItem?.ChartItems.Remove(this);

            //可能单独使用没有通过Legend指定Showinlegend功能
            if (ownerChartXy?.Legend?.LegendItems != null)
            {
                foreach (ChartLegendItem item in ownerChartXy.Legend.LegendItems)
                {
                    item.ChartItems.Remove(this);
                }
            }
        }

        /// <summary>
        /// The snapshot bitmap covers the chart bounds and was drawn translated by their top-left
        /// corner, so it is painted at chart.Bounds.Location.
        /// </summary>
        protected override void RenderOverride(ChartRenderInfo renderInfo)
        {
            ChartXy chart = (ChartXy)this.Parent;
            Snapshot current = new Snapshot(this);
            current.ComputePoints(this.snapshot);
            current.ComputeImage(this.snapshot);

            renderInfo.Graphics.DrawImage(current.Image, chart.Bounds.Location);
            // The old bitmap is disposed only when it was not reused, since a reused snapshot
            // shares the same Image object.
            if (this.snapshot?.Image != null && this.snapshot.Image != current.Image)
            {
                this.snapshot.Image.Dispose();
            }
            this.snapshot = current;

            this.Repaintable = false;
        }

        /// <summary>
        /// Averages the first element of each ValueY, which must be an object array with a numeric
        /// first item. It covers the point at index and up to FilterLevel-1 points before it.
        /// Indices below zero are skipped, so early points average fewer values. Example:
        /// FilterLevel 3 at index 1 averages points 0 and 1; at index 5 it averages 3, 4 and 5.
        /// </summary>
        public double GetYValue(int index)
        {
            List<double> values = new List<double>()
            {
                Convert.ToDouble(((object[])this.SeriesPoints[index].ValueY)[0])
            };

            for (int i = index - this.FilterLevel + 1; i < index; i++)
            {
                if (i < 0)
                    continue;

                if (i >= this.SeriesPoints.Count)
                    break;

                values.Add(Convert.ToDouble(((object[])this.SeriesPoints[i].ValueY)[0]));
            }

            return values.Average();
        }

        // Private Methods (1) 

        private void LineChartSeries_ParentChanged(object sender, EventArgs e)
        {
            // A null parent means the series was removed from its chart, which triggers the
            // one-time teardown.
            if (this.Parent != null)
            {
                ownerChartXy = this.Parent as ChartXy;
            }
            else
            {
                OnDetachedFromChart();
                ownerChartXy = null;
            }
        }

        #endregion Methods

        /// <summary>
        /// Holds the inputs of one render together with the point list and bitmap they produced, so
        /// the next render can compare against it.
        /// </summary>
        public class Snapshot
        {
            #region Constructors (1)

            public Snapshot(LineChartSeries chartSeries)
            {
                this.Series = chartSeries ?? throw new ArgumentNullException("chartSeries");

                this.LineColor = chartSeries.EffectiveChartSeriesStyle.LineStyle.LineColor;

                // Throws InvalidCastException if the container is not a ChartXy.
                this.Chart = (ChartXy)chartSeries.ParentChartContainer;

                this.Bounds = this.Chart.Bounds;

                // Series-specific axes take precedence over the chart's default axes.
                this.AxisX = chartSeries.AxisX ?? this.Chart.AxisX;
                this.AxisY = chartSeries.AxisY ?? this.Chart.AxisY;

                // The X range is read one pixel beyond each edge, so Width + 2 pixels map onto
                // MaxXValue - MinXValue, matching the factor in ComputePoints.
                this.MinXValue = Convert.ToDouble(this.AxisX.GetValueFromPoint(new Point(Bounds.Left - 1, 0)));
                this.MaxXValue = Convert.ToDouble(this.AxisX.GetValueFromPoint(new Point(Bounds.Right + 1, 0)));

                // Explicit axis limits win over the actual ones.
                this.MinYValue = Convert.ToDouble(this.AxisY.MinValue ?? this.AxisY.ActualMinValue);
                this.MaxYValue = Convert.ToDouble(this.AxisY.MaxValue ?? this.AxisY.ActualMaxValue);

                this.Count = chartSeries.SeriesPoints.Count;

                if (chartSeries is IFilterChartSeries filter)
                {
                    this.FilterLevel = filter.FilterLevel;
                }
            }

            #endregion Constructors (1)

            #region Properties (8)

            public LineChartSeries Series { get; }

            public ChartXy Chart { get; }

            public Rectangle Bounds { get; set; }

            public ChartAxis AxisX { get; set; }

            public ChartAxis AxisY { get; set; }

            public double MinXValue { get; set; }

            public double MaxXValue { get; set; }

            public double MinYValue { get; set; }

            public double MaxYValue { get; set; }

            public int Count { get; set; }

            public int FilterLevel { get; set; }

            public List<Point> Points { get; set; }

            public Color LineColor { get; set; }

            public Image Image { get; set; }

            #endregion Properties (8)


            #region Methods (3)

            // Public Methods (3) 

            /// <summary>
            /// 因为图表比较固定，所以为了性能（核心是为了降低图像进行点同比例缩放处理），要求一下条件
            /// AxisMax、AxisMin、图像长宽、点数据均一致当前才能使用快照，否则重写构建
            /// </summary>
            public bool ComputePoints(Snapshot other = null)
            {
                // Returns false when the previous point list is copied and true when points are
                // rebuilt. ToList gives this snapshot its own list rather than sharing the
                // previous one.
                if (!this.Series.Repaintable
                    && other != null
                    && other.Points != null
                    && this.Bounds == other.Bounds
                     && this.AxisX == other.AxisX
                     && this.AxisY == other.AxisY
                     && this.MinXValue == other.MinXValue
                     && this.MaxXValue == other.MaxXValue
                     && this.MinYValue == other.MinYValue
                     && this.MaxYValue == other.MaxYValue
                     && this.Count == other.Count
                     && this.FilterLevel == other.FilterLevel)
                {
                    this.Points = other.Points.ToList();
                    return false;
                }
                else
                {
                    return ComputePoints(this.MinXValue, this.MaxXValue);
                }
            }

            /// <summary>
            /// Example: Bounds.Left 50, width 198, range 0 to 100 gives factor 2, so X value 25
            /// maps to pixel 50 - 1 + 50 = 99.
            /// </summary>
            private bool ComputePoints(double minxvalue, double maxxvalue)
            {
                this.Points = new List<Point>();
                //x轴使用的是等比例

                double factor = (Bounds.Width + 2) / (maxxvalue - minxvalue);

                bool added = false;
                int prevx = 0;
                int upperY = 0, lowerY = 0, lastY = 0;


                Dictionary<double, int> originalValueYs = new Dictionary<double, int>();
                for (int i = 0; i < Series.SeriesPoints.Count; i++)
                {
                    double xvalue = Series.GetXValue(i);
                    // Example with range 0 to 100 and points at 95, 105, 110. The point at 105 is
                    // kept because its neighbour 95 is inside. The point at 110 is dropped because
                    // 105 is outside and it has no next point.
                    if (xvalue < minxvalue || xvalue > maxxvalue)
                    {
                        //线图是按点顺序绘制折线，当前点在边界外需要检查是否需要绘制边界外的1个点
                        bool skip = true;
                        if (i - 1 >= 0)
                        {
                            double prevXValue = this.Series.GetXValue(i - 1);
                            skip &= (prevXValue < minxvalue || prevXValue > maxxvalue);
                        }
                        if (i + 1 < Series.SeriesPoints.Count)
                        {
                            double nextXValue = this.Series.GetXValue(i + 1);
                            skip &= (nextXValue < minxvalue || nextXValue > maxxvalue);
                        }
                        if (skip)
                        {
                            continue;
                        }
                    }
                    double yvalue = Series.GetYValue(i);
                    // Only the Y of GetPointFromValue is used; it is cached per distinct Y value
                    // so repeated values skip the call.
                    if (!originalValueYs.ContainsKey(yvalue))
                    {
                        originalValueYs[yvalue] = Chart.GetPointFromValue(Series, xvalue, yvalue).Y;
                    }

                    double px = Bounds.Left - 1 + (xvalue - minxvalue) * factor;
                    var p = new Point((int)px, originalValueYs[yvalue]);


                    // Example: Y pixels 40, 30, 50 in column 10 and then 45 in column 11. The
                    // output is (10,40), then (10,30), (10,50), (10,50) when column 11 starts,
                    // then (11,45).
                    if (prevx != p.X)
                    {
                        if (added)
                        {
                            Points.Add(new Point(prevx, upperY));
                            Points.Add(new Point(prevx, lowerY));

                            Points.Add(new Point(prevx, lastY));
                        }
                        Points.Add(new Point((prevx = p.X), (upperY = (lowerY = (lastY = p.Y)))));

                        added = true;
                    }
                    else
                    {
                        // Inside one column only the smallest pixel Y, the largest, and the latest
                        // are kept.
                        upperY = Math.Min(upperY, p.Y);
                        lowerY = Math.Max(lowerY, p.Y);
                        lastY = p.Y;
                        added = true;
                    }
                }
                // Closes the last column the same way a column change does.
                if (added)
                {
                    Points.Add(new Point(prevx, upperY));
                    Points.Add(new Point(prevx, lowerY));

                    Points.Add(new Point(prevx, lastY));
                }
                return true;
            }
            /// <summary>
            /// Finds the pixel of X value 0 on the linear scale, replaces the range ends by their
            /// logarithms (non-positive ends become 0), and spreads the width beyond that pixel
            /// over the log range. The loop then places points from that pixel.
            /// </summary>
            private bool ComputePoints(double minxvalue, double maxxvalue, double logarithmbase)
            {
                double factor = (Bounds.Width + 2) / (maxxvalue - minxvalue);
                double zero = Bounds.Left - 1 - minxvalue * factor;

                minxvalue = minxvalue > 0 ? Math.Log(minxvalue, logarithmbase) : 0;
                maxxvalue = maxxvalue > 0 ? Math.Log(maxxvalue, logarithmbase) : 0;
                factor = (Bounds.Width + 2 - zero) / (maxxvalue - minxvalue);

                this.Points = new List<Point>();
                //x轴使用的是等比例


                bool added = false;
                int prevx = 0;
                int upperY = 0, lowerY = 0, lastY = 0;


                Dictionary<double, int> originalValueYs = new Dictionary<double, int>();
                for (int i = 0; i < Series.SeriesPoints.Count; i++)
                {
                    double xvalue = Series.GetXValue(i);
                    if (xvalue < minxvalue || xvalue > maxxvalue)
                    {
                        //线图是按点顺序绘制折线，当前点在边界外需要检查是否需要绘制边界外的1个点
                        bool skip = true;
                        if (i - 1 >= 0)
                        {
                            double prevXValue = this.Series.GetXValue(i - 1);
                            skip &= (prevXValue < minxvalue || prevXValue > maxxvalue);
                        }
                        if (i + 1 < Series.SeriesPoints.Count)
                        {
                            double nextXValue = this.Series.GetXValue(i + 1);
                            skip &= (nextXValue < minxvalue || nextXValue > maxxvalue);
                        }
                        if (skip)
                        {
                            continue;
                        }
                    }
                    double yvalue = Series.GetYValue(i);
                    if (!originalValueYs.ContainsKey(yvalue))
                    {
                        originalValueYs[yvalue] = Chart.GetPointFromValue(Series, xvalue, yvalue).Y;
                    }

                    double px = zero + (xvalue - minxvalue) * factor;
                    var p = new Point((int)px, originalValueYs[yvalue]);


                    if (prevx != p.X)
                    {
                        if (added)
                        {
                            Points.Add(new Point(prevx, upperY));
                            Points.Add(new Point(prevx, lowerY));

                            Points.Add(new Point(prevx, lastY));
                        }
                        Points.Add(new Point((prevx = p.X), (upperY = (lowerY = (lastY = p.Y)))));

                        added = true;
                    }
                    else
                    {
                        upperY = Math.Min(upperY, p.Y);
                        lowerY = Math.Max(lowerY, p.Y);
                        lastY = p.Y;
                        added = true;
                    }
                }
                if (added)
                {
                    Points.Add(new Point(prevx, upperY));
                    Points.Add(new Point(prevx, lowerY));

                    Points.Add(new Point(prevx, lastY));
                }
                return true;
            }

            /// <summary>
            /// Returns false when the previous bitmap is reused, which needs the same colour and an
            /// equal point sequence even if the points were rebuilt. Points must already be set by
            /// ComputePoints, so that call comes first. An empty point list yields a blank bitmap
            /// of the bounds size.
            /// </summary>
            public bool ComputeImage(Snapshot other = null)
            {
                bool repaintable = this.Series.Repaintable;
                if (!repaintable
                    && other != null
                    && other.Image != null
                    && this.LineColor == other.LineColor
                    && this.Points.SequenceEqual(other.Points))
                {
                    this.Image = other.Image;
                    return false;
                }
                else
                {
                    this.Image = new Bitmap(Bounds.Width, Bounds.Height);

                    if (Points != null && Points.Count > 0)
                    {
                        using (Graphics g = Graphics.FromImage(this.Image))
                        {
                            g.SmoothingMode = SmoothingMode.AntiAlias;

                            // Points are in chart coordinates, so drawing is shifted by the
                            // bounds' top-left corner to land inside the bitmap.
                            g.TranslateTransform(-Bounds.Left, -Bounds.Top);

                            using (var path = new GraphicsPath())
                            using (var pen = new Pen(this.LineColor))
                            {
                                path.AddLines(Points.ToArray());

                                g.DrawPath(pen, path);
                            }

                            g.ResetTransform();
                        }
                    }
                    return true;
                }
            }

            /// <summary>
            /// Saves the image as BMP into memory and returns the MD5 hash of those bytes as
            /// lowercase hex without separators.
            /// </summary>
            private string GetImageMD5String(Image image)
            {
                using (var md5 = MD5.Create())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                        ms.Position = 0;

                        byte[] result = md5.ComputeHash(ms);
                        string strResult = BitConverter.ToString(result);
                        strResult = strResult.Replace("-", "");

                        return strResult.ToLower();
                    }
                }
            }

            #endregion Methods (3)
        }

    }
}
