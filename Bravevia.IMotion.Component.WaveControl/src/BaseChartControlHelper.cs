/*
 * Extension helpers for DevComponents charts that gather charts, series and axes, read point
 * values, recolor backgrounds and axes, export a control as an image, and fetch or create named
 * ancillary axes. Collection helpers build on one another: series and axis lookups go through
 * GetCharts and GetAllAxesX/Y, and SetBackgroundColor relies on GetAllAxes and SetAxisColor to
 * recolor every axis. GetChartAxisX and GetChartAxisY restyle the axis they return on every call,
 * so calling them again with a different color recolors an existing axis.
 */
using DevComponents.DotNetBar.Charts;
using DevComponents.DotNetBar.Charts.Style;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace Bravevia.IMotion.Component.WaveControl
{
    /// <summary>
    /// Bundles a point with a chart, an axis and two flags named for measures A and B; it has no
    /// behavior of its own.
    /// </summary>
    public class LocationInfo
    {
        public Point Location { get; set; }
        public ChartXy ChartXy { get; set; }
        public ChartAxis ChartAxis { get; set; }
        public bool HitMeasureA { get; set; }
        public bool HitMeasureB { get; set; }
    }

    public static class BaseChartControlHelper
    {
        public static T[] GetCharts<T>(this ChartControl chartControl) where T : ChartXy
        {
            return chartControl.ChartPanel.ChartContainers.OfType<T>().ToArray();
        }

        public static T GetChart<T>(this ChartControl chartControl) where T : ChartXy
        {
            // Returns null when the control holds no chart of type T; otherwise the first one in
            // container order.
            return chartControl.GetCharts<T>().FirstOrDefault();
        }

        public static T[] GetSerieses<T>(this ChartXy chartXy) where T : ChartSeries
        {
            return chartXy.ChartSeries.OfType<T>().ToArray();
        }

        public static T[] GetSerieses<T>(this ChartControl chartControl) where T : ChartSeries
        {
            // Flattens the series of every ChartXy in the control into one array, keeping chart
            // order and then series order.
            return chartControl.GetCharts<ChartXy>()
                .SelectMany(p => p.GetSerieses<T>()).ToArray();
        }

        public static ChartAxisX[] GetAllAxesX(this ChartXy chartXy)
        {
            // The main axis comes first, then the ancillary axes; OfType also drops a null main
            // axis.
            return (new ChartAxisX[]{
                chartXy.AxisX
            }).Concat(chartXy.AncillaryAxesX)
            .OfType<ChartAxisX>()
            .ToArray();
        }

        public static ChartAxisY[] GetAllAxesY(this ChartXy chartXy)
        {
            return (new ChartAxisY[]{
                chartXy.AxisY
            }).Concat(chartXy.AncillaryAxesY)
            .OfType<ChartAxisY>()
            .ToArray();
        }

        public static ChartAxis[] GetAllAxes(this ChartXy chartXy)
        {
            // The array cast relies on array covariance, so X axes precede Y axes in the result.
            return (chartXy.GetAllAxesX() as ChartAxis[]).Concat(chartXy.GetAllAxesY())
                .OfType<ChartAxis>()
                .ToArray();
        }


        public static double GetXValue(this ChartSeries chartSeries, int index)
        {
            // An index outside the point list yields 0 instead of throwing, so callers cannot tell
            // it apart from a real zero.
            if (index < 0 || index >= chartSeries.SeriesPoints.Count)
            {
                return 0;
            }
            return Convert.ToDouble(chartSeries.SeriesPoints[index].ValueX);
        }

        public static double GetYValue(this ChartSeries chartSeries, int index)
        {
            if (index < 0 || index >= chartSeries.SeriesPoints.Count)
            {
                return 0;
            }

            // Filtering series supply their own Y value; all others must store ValueY as an object
            // array, and only its first element is read.
            if (chartSeries is IFilterChartSeries cs)
                return cs.GetYValue(index);
            return Convert.ToDouble((chartSeries.SeriesPoints[index].ValueY as object[])[0]);
        }

        public static void SetBackgroundColor(this ChartXy chartXy, Color backgroundColor)
        {
            chartXy.ChartVisualStyle.Background.Color1 = chartXy.ContainerVisualStyles.Default.Background.Color1 = backgroundColor;
            // Inverts each channel at full opacity, e.g. a background of (30, 60, 200) gives axes
            // of (225, 195, 55).
            var contrastColor = Color.FromArgb(255 - backgroundColor.R, 255 - backgroundColor.G, 255 - backgroundColor.B);
            Array.ForEach(chartXy.GetAllAxes(), p => p.SetAxisColor(contrastColor));
        }

        public static void SetAxisColor(this ChartAxis axis, Color color)
        {
            axis.ChartAxisVisualStyle.AxisColor = color;
            axis.MajorTickmarks.ChartTickmarkVisualStyle.TickmarkColor = color;
            axis.MajorTickmarks.LabelVisualStyle.TextColor = color;
            axis.Title.ChartTitleVisualStyle.TextColor = color;
        }

        public static Color GetContrastColor(this Color color)
        {
            return Color.FromArgb(255 - color.R, 255 - color.G, 255 - color.B);
        }


        public static void SaveAsImage(this ChartControl chartControl, string fileName, ImageFormat format=null)
        {
            // A null format falls back to BMP.
            format = format ?? ImageFormat.Bmp;
            // The bitmap matches the control's current size, and DrawToBitmap renders the whole
            // control into it.
            using (var bitmap = new Bitmap(chartControl.Width, chartControl.Height))
            {
                chartControl.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                bitmap.Save(fileName, format);
            }
        }

        /// <summary>
        /// The default color is the empty, fully transparent Color.
        /// </summary>
        public static ChartAxisX GetChartAxisX(this ChartXy chartXy, string name, Color color = new Color())
        {
            // A null or empty name, or the main axis's name, returns the main X axis untouched;
            // none of the styling below is applied to it.
            if (string.IsNullOrEmpty(name) || chartXy.AxisX.Name == name)
            {
                return chartXy.AxisX;
            }

            var axis = chartXy.AncillaryAxesX.FirstOrDefault(p => p.Name == name);
            // An unknown name creates and registers a new ancillary axis, so repeated calls with
            // one name reuse a single axis.
            if (axis == null)
            {
                axis = new BaseChartAxisX(name);
                chartXy.AncillaryAxesX.Add(axis);
            }
            axis.AxisAlignment = AxisAlignment.Far;
            // Ancillary X axes sit on the far side with no margins and without grid lines, leaving
            // grid lines to the main axis.
            axis.AxisNearMargin = axis.AxisFarMargin = 0;
            axis.MajorGridLines.Visible = false;
            axis.MinorGridLines.Visible = false;
            axis.MajorTickmarks.ChartTickmarkVisualStyle.TickmarkColor = color;
            axis.MajorTickmarks.LabelVisualStyle.TextColor = color;
            axis.MinorTickmarks.ChartTickmarkVisualStyle.TickmarkColor = color;
            axis.Title.ChartTitleVisualStyle.TextColor = color;
            axis.Title.ChartTitleVisualStyle.Alignment = Alignment.MiddleCenter;
            axis.Title.Name = name;
            axis.Title.Text = name;

            return (ChartAxisX)axis;
        }

        public static ChartAxisY GetChartAxisY(this ChartXy chartXy, string name, Color color=new Color())
        {
            if (string.IsNullOrEmpty(name) || chartXy.AxisY.Name == name)
            {
                return chartXy.AxisY;
            }

            var axis = chartXy.AncillaryAxesY.FirstOrDefault(p => p.Name == name);
            if (axis == null)
            {
                axis = new BaseChartAxisY(name);
                chartXy.AncillaryAxesY.Add(axis);
            }
            // Alternates sides by position in the ancillary list: index 0 goes near, 1 far, 2
            // near, so successive Y axes do not stack on one edge.
            axis.AxisAlignment = chartXy.AncillaryAxesY.IndexOf(axis) % 2 == 0 ? AxisAlignment.Near : AxisAlignment.Far;
            // Unlike the X variant, this also colors the axis line itself.
            axis.ChartAxisVisualStyle.AxisColor = color;
            axis.MajorGridLines.Visible = false;
            axis.MinorGridLines.Visible = false;
            axis.MajorTickmarks.ChartTickmarkVisualStyle.TickmarkColor = color;
            axis.MajorTickmarks.LabelVisualStyle.TextColor = color;
            axis.MinorTickmarks.ChartTickmarkVisualStyle.TickmarkColor = color;
            axis.Title.ChartTitleVisualStyle.TextColor = color;
            axis.Title.ChartTitleVisualStyle.Alignment = Alignment.MiddleCenter;
            axis.Title.Name = name;
            axis.Title.Text = name;

            return (ChartAxisY)axis;
        }
    }
}
