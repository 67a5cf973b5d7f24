/*
 * Manages the axes of a chart that draws one WaveFormChartSeries per IMonitorItem, deciding which
 * X and Y axis each series uses and keeping axis visibility, side placement and grid lines
 * consistent. AddChartSeries creates a series and passes it through RefreshAxisX and RefreshAxisY;
 * RefreshAxesX and RefreshAxesY rerun those steps for every series, and the VerticalMode setter
 * triggers the Y pass. Y axes can be shared by all series, one per series, or one per
 * classification name, with the extra axes held in AncillaryAxesY. Y axes created here are
 * subscribed to AxisY_PropertyChanged, so visibility changes re-lay-out the axes through
 * RefreshGridLine, and ClearSeries tears the whole arrangement down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevComponents.DotNetBar.Charts;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.Component.WaveControl
{
    public class _ChartXy : BaseChartXy
    {
        /// <summary>
        /// Builds a new filtered list on every read, so it reflects the current ChartSeries; series
        /// of any other type are skipped by all lookups that use it.
        /// </summary>
        public List<WaveFormChartSeries> _ChartSeries { get { return ChartSeries.OfType<WaveFormChartSeries>().ToList(); } }
        public _ChartXy()
        {
            // Every axis tag starts as a pair of nulls because AxesYTags casts Tag to a two-object
            // tuple, and a tag of any other shape would make that cast throw.
            AxisX.Tag = (default(object), default(object));
            AxisY.Tag = (default(object), default(object));
            AxisY.PropertyChanged += AxisY_PropertyChanged;
        }
        private void AxisY_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only visibility matters here, since the alternating sides and grid line choice in
            // RefreshGridLine depend on which Y axes are visible.
            if(e.PropertyName == "Visible")
            {
                RefreshGridLine();
            }
        }
        #region axes
        public ReadOnlyDictionary<IMonitorItem, (object Min, object Max)> AxesYTags
        {
            get
            {
                Dictionary<IMonitorItem, (object, object)> dict = new Dictionary<IMonitorItem, (object, object)>();
                foreach (var chartSeries in ChartSeries.OfType<WaveFormChartSeries>())
                {
                    // A series without its own Y axis reports the main AxisY tag; if two series
                    // share a monitor item, the later one overwrites the entry.
                    dict[chartSeries.MonitorItem] = ((object, object))(chartSeries.AxisY ?? AxisY).Tag;
                }
                return dict.ToReadOnlyDictionary();
            }
        }
        VerticalMode verticalMode = VerticalMode.Joint;
        public VerticalMode VerticalMode
        {
            get { return verticalMode; }
            set
            {
                // Skips the Y pass when the mode is unchanged; ShowGridLine below has no such
                // check and always refreshes.
                if (verticalMode == value)
                {
                    return;
                }
                verticalMode = value;
                RefreshAxesY();
            }
        }
        bool showGridLine = false;
        public bool ShowGridLine
        {
            get { return showGridLine; }
            set
            {
                showGridLine = value;
                RefreshGridLine();
            }
        }
        public override void ClearSeries()
        {
            while (ChartSeries.Count > 0)//清除 chartSeries
            {
                ChartSeries.RemoveAt(0);
            }
            // Legend items may still hold the removed series, so their references are cleared
            // along with the items.
            ClearLegendReferences();
            AncillaryAxesX.ClearEx();
            AxisX.Visible = false;
            AxisX.MinValue = AxisX.MaxValue = null;

            while (AncillaryAxesY.Count > 0)//清除chartAxisY
            {
                // Each ancillary Y axis is unsubscribed before removal; the main AxisY keeps the
                // handler attached in the constructor because it stays on the chart.
                AncillaryAxesY[0].PropertyChanged -= AxisY_PropertyChanged;
                AncillaryAxesY.RemoveAt(0);
            }
            AxisY.Visible = false;
            AxisY.MinValue = AxisY.MaxValue = null;
        }

        private void ClearLegendReferences()
        {
            if (Legend?.LegendItems == null)
            {
                return;
            }
            foreach (var item in Legend.LegendItems)
            {
                item.ChartItems.Clear();
            }
            Legend.LegendItems.Clear();
        }
        public override WaveFormChartSeries AddChartSeries(IMonitorItem monitorItem, object minXValue = null, object maxXValue = null, object minYValue = null, object maxYValue = null)
        {
            var chartSeries = new WaveFormChartSeries(monitorItem);
            ChartSeries.Add(chartSeries);
            RefreshAxisX(chartSeries, minXValue, maxXValue);
            RefreshAxisY(chartSeries, minYValue, maxYValue);
            return chartSeries;
        }
        public void SetChartSeriesProperty(IMonitorItem monitorItem, bool? isCollecting = null, double? interval = null, double? factor = null, int? screenCapacity = null, int? dataCapacity = null, bool? isHorizontalAxisTop = null, bool forced = false)
        {
            // Does nothing when no series matches the monitor item; the two nulls fill positional
            // parameters this method does not expose.
            var chartSeries = _ChartSeries.FirstOrDefault(p => p.MonitorItem == monitorItem);
            chartSeries?.SetProperty(isCollecting, interval, factor, null, null, screenCapacity, dataCapacity, isHorizontalAxisTop, forced);
        }
        public void AddPoints(IMonitorItem monitorItem, List<double> values)
        {
            var chartSeries = _ChartSeries.FirstOrDefault(p => p.MonitorItem == monitorItem);
            chartSeries?.AddRawDatas(values);
        }
        public string HorizontalAxisName { get; set; }
        public void RefreshAxesX(object minValue = null, object maxValue = null)
        {
            AxisX.Visible = false;
            foreach (var chartSeries in _ChartSeries)
            {
                RefreshAxisX(chartSeries, minValue, maxValue);
            }
        }
        public void RefreshAxisX(WaveFormChartSeries chartSeries, object minValue = null, object maxValue = null)
        {
            // Top-placed series all share AncillaryAxesX[0], which is created on first need, so
            // there is at most one top axis.
            if (chartSeries.MonitorItem.IsHorizontalAxisTop)
            {
                #region CHECK AncillaryAxesX
                if (AncillaryAxesX.Count == 0)
                {
                    AncillaryAxesX.Add(GenerateChartAxisX());
                }
                chartSeries.AxisX = AncillaryAxesX[0];
                #endregion
            }
            else
            {
                chartSeries.AxisX = AxisX;
            }
            // The range is written to the chosen, possibly shared, axis, so the last series
            // refreshed decides the range for every series on that axis.
            chartSeries.AxisX.MinValue = minValue;
            chartSeries.AxisX.MaxValue = maxValue;

            // The main X axis is shown only while at least one visible series draws against it.
            AxisX.Visible = _ChartSeries.Any(p => p.Visible && p.AxisX == AxisX);
            if (AncillaryAxesX.Count > 0)
            {
                var series = _ChartSeries.Where(p => p.AxisX == AncillaryAxesX[0]).ToArray();
                if (series.Length != 0)
                {
                    AncillaryAxesX[0].Visible = series.Any(p => p.Visible);
                }
                else
                {
                    // Once no series uses the top axis it is removed, and the next top-placed
                    // series gets a freshly generated one.
                    AncillaryAxesX.ClearEx();
                }
            }
        }
        ChartAxisX GenerateChartAxisX(object minValue = null, object maxValue = null)
        {
            ChartAxisX chartAxisX = new ChartAxisX();

            // Copies the main axis colour so the top axis looks the same.
            chartAxisX.SetAxisColor(AxisX.ChartAxisVisualStyle.AxisColor);
            chartAxisX.AxisMargins = 0;

            chartAxisX.MajorGridLines.GridLinesVisualStyle.LineColor = System.Drawing.Color.Gainsboro;
            chartAxisX.MajorGridLines.Visible = false;//默认隐藏
            chartAxisX.MinGridInterval = 100;
            chartAxisX.MinorGridLines.GridLinesVisualStyle.LineColor = System.Drawing.Color.WhiteSmoke;//淡烟白
            chartAxisX.MinorGridLines.Visible = false;
            chartAxisX.MinorTickmarks.TickmarkCount = 0;
            chartAxisX.Title.ChartTitleVisualStyle.Alignment = DevComponents.DotNetBar.Charts.Style.Alignment.MiddleCenter;
            chartAxisX.Title.ChartTitleVisualStyle.Padding = new DevComponents.DotNetBar.Charts.Style.Padding(10);
            chartAxisX.Title.Name = null;
            chartAxisX.Title.Text = this.HorizontalAxisName;
            chartAxisX.MinValue = minValue;
            chartAxisX.MaxValue = maxValue;
            chartAxisX.Tag = (default(object), default(object));
            chartAxisX.Visible = true;
            return chartAxisX;
        }
        #endregion
        #region axesY
        public void RefreshAxesY(object minValue = null, object maxValue = null)
        {
            AxisY.Visible = false;
            foreach (WaveFormChartSeries chartSeries in _ChartSeries)
            {
                RefreshAxisY(chartSeries, minValue, maxValue);
            }
        }
        public void RefreshAxisY(WaveFormChartSeries chartSeries, object minValue = null, object maxValue = null)
        {
            var monitorItem = chartSeries.MonitorItem;
            switch (VerticalMode)
            {
                case VerticalMode.Joint:
                    // Drops any dedicated axis the series had before pointing it at the shared
                    // AxisY, which RefreshAxesY hid first and is made visible again here.
                    AncillaryAxesY.Remove(chartSeries.AxisY);
                    chartSeries.AxisY = AxisY;
                    chartSeries.AxisY.Visible = true;
                    // Returns rather than breaking, so this branch does not reach the
                    // RefreshGridLine call at the end.
                    return;
                case VerticalMode.Alone:
                    // Each call discards the series' previous axis and builds a new one titled
                    // with the item name, even when the series already had its own axis.
                    AncillaryAxesY.Remove(chartSeries.AxisY);

                    var chartAxisY = GenerateChartAxisY(monitorItem.Name,minValue,maxValue);
                    chartAxisY.MonitorItems.Add(monitorItem);

                    AncillaryAxesY.Add(chartAxisY);
                    chartSeries.AxisY = chartAxisY;
                    chartSeries.AxisY.Visible = true;
                    break;
                case VerticalMode.Classified:
                    // Items with a classification share an axis named after it, otherwise the item
                    // name is used; matching ignores case, so items classified "Speed" and "speed"
                    // land on one axis.
                    string name = string.IsNullOrEmpty(monitorItem.Classification) ? monitorItem.Name : monitorItem.Classification;
                    var axisY = BaseChartControlHelper.GetAllAxesY(this)
                        .OfType<_ChartAxisY>()
                        .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.CurrentCultureIgnoreCase));
                    if (axisY == null)
                    {
                        axisY = GenerateChartAxisY(name,minValue,maxValue);
                        AncillaryAxesY.Add(axisY);
                    }
                    if (axisY != chartSeries.AxisY)
                    {
                        // The old axis is removed only if no other series still uses it, so a
                        // shared classification axis survives until its last series moves away.
                        if (!_ChartSeries.Any(p => p != chartSeries && p.AxisY == chartSeries.AxisY))
                        {
                            AncillaryAxesY.Remove(chartSeries.AxisY);
                        }
                        (chartSeries.AxisY as _ChartAxisY)?.MonitorItems.Remove(monitorItem);
                        axisY.MonitorItems.Add(monitorItem);
                    }
                    chartSeries.AxisY = axisY;
                    chartSeries.AxisY.Visible = true;
                    break;
                default: break;
            }
            RefreshGridLine();
        }
        _ChartAxisY GenerateChartAxisY(string name, object minValue = null, object maxValue = null)
        {
            var chartAxisY = new _ChartAxisY(name);

            chartAxisY.AxisMargins = 30;
            chartAxisY.MajorGridLines.Visible = false;
            chartAxisY.MajorTickmarks.Visible = false;
            chartAxisY.MinorGridLines.Visible = false;
            chartAxisY.MinorTickmarks.Visible = false;
            chartAxisY.Title.ChartTitleVisualStyle.Alignment = DevComponents.DotNetBar.Charts.Style.Alignment.MiddleCenter;
            chartAxisY.Title.ChartTitleVisualStyle.Padding = new DevComponents.DotNetBar.Charts.Style.Padding(10);
            chartAxisY.Name = name;
            chartAxisY.Title.Text = name;
            chartAxisY.MinValue = minValue;
            chartAxisY.MaxValue = maxValue;
            chartAxisY.Tag = (default(object), default(object));
            // Subscribing here lets a later visibility change on this axis trigger RefreshGridLine
            // like the main axis does.
            chartAxisY.PropertyChanged += AxisY_PropertyChanged;
            return chartAxisY;
        }
        public void RefreshGridLine()
        {
            AxisAlignment axisAlignmentY = AxisAlignment.Near;
            // Only visible axes take part, so hidden axes keep whatever alignment they last had.
            var axesY = BaseChartControlHelper.GetAllAxesY(this).Where(p => p.Visible).ToArray();
            for (int i = 0; i < axesY.Length; i++)
            {
                var it = axesY[i];
                // Sides alternate starting from Far: with three visible axes the first goes Far,
                // the second Near, the third Far.
                var newAxisAlignmentY = axisAlignmentY == AxisAlignment.Near ? AxisAlignment.Far : AxisAlignment.Near;
                axisAlignmentY = newAxisAlignmentY;
                it.AxisAlignment = newAxisAlignmentY;
                // Major grid lines appear only on the first visible axis and only while
                // ShowGridLine is set, so lines from several axes never overlap.
                it.MajorGridLines.Visible = showGridLine && i == 0;
            }
        }
        #endregion
    }
}
