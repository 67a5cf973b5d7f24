/*
 * Turns sampled values from a monitor item into chart points, and keeps the raw samples so that
 * every point can be rebuilt when scaling, offsets or capacities change. AddRawDatas appends
 * samples, caps the raw list at DataCapacity and converts only the new samples. SetProperty
 * updates settings, and when a value actually changes, InitializePoints regenerates all points
 * from the stored samples. A point's X is the sample's absolute index times Interval plus OffsetX,
 * and its Y is the value times Magnification plus Offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevComponents.DotNetBar.Charts;
using Bravevia.IMotion.Lib;
using System.ComponentModel;

namespace Bravevia.IMotion.Component.WaveControl
{
    public class WaveFormChartSeries : LineChartSeries
    {
        /// <summary>
        /// Counts the samples trimmed from the front of RawDatas since construction or the last
        /// detach. Adding it to a list position gives a sample's absolute index, so X values keep
        /// increasing after old samples are dropped.
        /// </summary>
        private int droppedNumber = 0;

        public IMonitorItem MonitorItem { get; private set; }

        private _ChartXy chartXy { get { return Parent as _ChartXy; } }

        public double Offset { get; private set; }

        public double OffsetX { get; private set; }

        public bool IsCollecting { get; private set; }

        public List<double> RawDatas { get; private set; } = new List<double>();

        public double Interval { get; private set; } = 1;

        public double Magnification { get; private set; } = 1;

        public int ScreenCapacity { get; private set; } = 2000;

        public int DataCapacity { get; private set; } = 50000;

        public WaveFormChartSeries()
        {
        }

        public WaveFormChartSeries(IMonitorItem monitorItem)
        {
            MonitorItem = monitorItem ?? throw new ArgumentNullException(nameof(monitorItem));
            Name = monitorItem.CompleteName;
            Magnification = (double)(monitorItem.PickFactor * monitorItem.PickRate);
            Offset = monitorItem.Offset;
            OffsetX = monitorItem.OffsetX;
            Visible = monitorItem.Enabled;
            ParentChanged += ChartSeries_ParentChanged;
        }

        private void ChartSeries_ParentChanged(object sender, EventArgs e)
        {
            if (Parent != null)
            {
                // Removing the handler before adding it keeps exactly one subscription, even if
                // the parent changes several times.
                MonitorItem.PropertyChanged -= MonitorItem_PropertyChanged;
                MonitorItem.PropertyChanged += MonitorItem_PropertyChanged;
            }
        }

        protected override void OnDetachedFromChart()
        {
            if (MonitorItem != null)
            {
                MonitorItem.PropertyChanged -= this.MonitorItem_PropertyChanged;
            }
            // Clearing the samples and the dropped count makes a reattached series number its
            // samples from zero again.
            this.RawDatas.Clear();
            this.droppedNumber = 0;
            base.OnDetachedFromChart();
        }

        /// <summary>
        /// Occurs when a property value of the monitor item changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MonitorItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!object.Equals(this.MonitorItem, sender))
            {
                return;
            }
            switch (e.PropertyName)
            {
                case nameof(IMonitorItem.PickRate):
                case nameof(IMonitorItem.PickFactor):
                    // Magnification is the product of the two factors, so a change to either one
                    // leads to the same recalculation.
                    this.SetProperty(magnification: (double)(this.MonitorItem.PickFactor * this.MonitorItem.PickRate));
                    break;
                case nameof(IMonitorItem.Offset):
                    this.SetProperty(offset: this.MonitorItem.Offset);
                    break;
                case nameof(IMonitorItem.OffsetX):
                    this.SetProperty(offsetX: this.MonitorItem.OffsetX);
                    break;
                case nameof(IMonitorItem.IsHorizontalAxisTop):
                    this.chartXy.RefreshAxisX(this, null, null);
                    break;
                case nameof(IMonitorItem.Enabled):
                    this.Visible = this.MonitorItem.Enabled;
                    break;
                case nameof(IMonitorItem.Classification):
                    this.chartXy.RefreshAxisY(this, null, null);
                    break;
            }
        }

        public void AddRawDatas(IList<double> values)
        {
            // Null or empty input returns without refreshing the series.
            if (values == null || values.Count <= 0)
            {
                return;
            }
            this.RawDatas.AddRange(values);
            // Example: with DataCapacity 50000, 49990 stored samples and 20 new ones, the count
            // reaches 50010 and the oldest 10 samples are removed.
            int num = Math.Max(0, this.RawDatas.Count - this.DataCapacity);
            this.RawDatas.RemoveRange(0, num);
            // Math.Min keeps RemoveRange from throwing when the point list is shorter than the raw
            // list, as it is after screen trimming.
            this.SeriesPoints.RemoveRange(0, Math.Min(num, this.SeriesPoints.Count));
            this.droppedNumber += num;
            // Continuing the example with droppedNumber previously 0, the result is 10 + 50000 -
            // 20 = 49990, so the new samples take absolute indices 49990 to 50009.
            int firstIndex = this.droppedNumber + this.RawDatas.Count - values.Count;
            this.SeriesPoints.AddRange(values.Select((p, i) => new SeriesPoint((firstIndex + i) * this.Interval + this.OffsetX, p * this.Magnification + this.Offset)));
            if (this.IsCollecting)
            {
                // While collecting, only the newest ScreenCapacity points stay plotted, giving a
                // scrolling view. The raw samples are kept.
                num = Math.Max(0, this.SeriesPoints.Count - this.ScreenCapacity);
                this.SeriesPoints.RemoveRange(0, num);
            }
            this.RefreshSeries();
        }

        public void SetProperty(bool? isCollecting = null, double? interval = null, double? magnification = null, double? offset = null, double? offsetX = null, int? screenCapacity = null, int? dataCapacity = null, bool? isHorizontalAxisTop = null, bool forced = false)
        {
            if (isCollecting != null && this.IsCollecting != isCollecting.Value)
            {
                this.IsCollecting = isCollecting.Value;
                forced = true;
            }
            if (interval != null && this.Interval != interval.Value)
            {
                this.Interval = interval.Value;
                forced = true;
            }
            if (magnification != null && this.Magnification != magnification.Value)
            {
                this.Magnification = magnification.Value;
                forced = true;
            }
            if (offset != null && this.Offset != offset.Value)
            {
                this.Offset = offset.Value;
                forced = true;
            }
            if (offsetX != null && this.OffsetX != offsetX.Value)
            {
                this.OffsetX = offsetX.Value;
                forced = true;
            }
            if (screenCapacity != null && this.ScreenCapacity != screenCapacity.Value)
            {
                this.ScreenCapacity = screenCapacity.Value;
                forced = true;
            }
            if (dataCapacity != null && this.DataCapacity != dataCapacity.Value)
            {
                this.DataCapacity = dataCapacity.Value;
                forced = true;
            }
            if (forced)
            {
                this.InitializePoints();
            }
        }

        private void InitializePoints()
        {
            // In collecting mode at most ScreenCapacity points are rebuilt, otherwise up to
            // DataCapacity.
            int takeNum = this.IsCollecting ? this.ScreenCapacity : this.DataCapacity;
            var last = this.RawDatas.Last(takeNum).ToList();
            this.SeriesPoints.Clear();
            // The index comes from how many samples were taken, treating them as the tail of
            // RawDatas, so rebuilt points land on the same X values as points added incrementally.
            int firstIndex = this.droppedNumber + this.RawDatas.Count - last.Count;
            SeriesPoint[] points = last.Select((p, i) => new SeriesPoint((firstIndex + i) * this.Interval + this.OffsetX, p * this.Magnification + this.Offset)).ToArray();
            this.SeriesPoints.AddRange(points);
            int num = Math.Max(0, this.SeriesPoints.Count - takeNum);
            this.SeriesPoints.RemoveRange(0, num);
            this.Repaintable = true;
        }
    }
}
