/*
 * Tests check how WaveFormChartSeries turns a monitor item's raw samples into scaled chart points,
 * and how _ChartXy assigns Y axes to its series. The Item stub supplies fixed scaling values and
 * can raise PropertyChanged on demand, so a test can change a value and then notify the series.
 * Each test configures a series with SetProperty, feeds it samples through AddRawDatas, and then
 * inspects the points, the raw data or the axis objects.
 */
using System.ComponentModel;
using System.Linq;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.Lib;
using Xunit;

namespace Bravevia.IMotion.Tests.WaveControl
{
    public class WaveFormChartSeriesTests
    {
        /// <summary>
        /// The default values give a gain of PickRate × PickFactor = 1, a Y offset of 10 and an X
        /// start of 100.
        /// </summary>
        private sealed class Item : IMonitorItem
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public string Name { get; set; } = "Speed";
            public string CompleteName => Name;
            public string SimpleName => Name;
            public string Classification { get; set; } = "rpm";
            public decimal PickRate { get; set; } = 2;
            public decimal PickFactor { get; set; } = 0.5M;
            public double Offset { get; set; } = 10;
            public double OffsetX => 100;
            public bool IsHorizontalAxisTop => false;
            public bool Enabled => true;
            /// <summary>
            /// The setters raise nothing, so a test calls this after changing a value.
            /// </summary>
            public void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        [Fact]
        public void RawSamplesBecomeScaledPointsAndFollowTheMonitorItem()
        {
            var item = new Item();
            var chart = new _ChartXy();
            var series = new WaveFormChartSeries(item);
            chart.ChartSeries.Add(series);
            series.SetProperty(interval: 2);

            series.AddRawDatas(new double[] { 1, 2, 3 });

            // X is OffsetX plus index × interval, so the points are 100, 102 and 104.
            Assert.Equal(new[] { 100.0, 102.0, 104.0 }, series.SeriesPoints.Select(p => (double)p.ValueX));
            // Y is raw × 2 × 0.5 + 10, so a sample of 1 becomes 11.
            Assert.Equal(new[] { 11.0, 12.0, 13.0 }, series.SeriesPoints.Select(p => series.GetYValue(series.SeriesPoints.IndexOf(p))));

            item.PickRate = 4;
            item.Raise(nameof(IMonitorItem.PickRate));

            // After the notification, Y uses the new rate: 1 × 4 × 0.5 + 10 = 12.
            Assert.Equal(new[] { 12.0, 14.0, 16.0 }, Enumerable.Range(0, 3).Select(series.GetYValue));
        }

        [Fact]
        public void CollectingKeepsOnlyTheScreenCapacity()
        {
            var series = new WaveFormChartSeries(new Item());
            series.SetProperty(isCollecting: true, screenCapacity: 2);

            series.AddRawDatas(new double[] { 1, 2, 3 });

            // Every raw sample is kept, and only the plotted points are limited to the capacity.
            Assert.Equal(3, series.RawDatas.Count);
            // The two newest samples keep their index positions 1 and 2 instead of restarting at
            // 100.
            Assert.Equal(new[] { 101.0, 102.0 }, series.SeriesPoints.Select(p => (double)p.ValueX));
        }
    
        [Fact]
        public void VerticalModeDecidesWhichYAxisEachSeriesUses()
        {
            var chart = new _ChartXy();
            var speed = chart.AddChartSeries(new Item { Name = "Speed", Classification = "rpm" });
            var command = chart.AddChartSeries(new Item { Name = "Command", Classification = "rpm" });
            var torque = chart.AddChartSeries(new Item { Name = "Torque", Classification = "%" });

            // By default, all series share the chart's main Y axis.
            Assert.All(new[] { speed, command, torque }, p => Assert.Same(chart.AxisY, p.AxisY));

            // Classified groups series by Classification, so the two rpm series share an axis and
            // % gets a separate one.
            chart.VerticalMode = VerticalMode.Classified;
            Assert.Same(speed.AxisY, command.AxisY);
            Assert.NotSame(speed.AxisY, torque.AxisY);
            Assert.Equal(2, chart.AncillaryAxesY.Count);

            // Alone gives each series its own axis.
            chart.VerticalMode = VerticalMode.Alone;
            Assert.Equal(3, new[] { speed.AxisY, command.AxisY, torque.AxisY }.Distinct().Count());
        }
    }
}
