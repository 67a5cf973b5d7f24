/*
 * Presents one wave variable to the chart with a single mutable name that serves every name
 * property, unit scaling and zero offsets. Samples either go straight into the chart through
 * AppendSeries, or are buffered by AppendDataValues and later drained by TakePendingDataValues.
 * PropertyChanged reports changes of Enabled and of the name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.CAN.Wave
{
    /// <summary>
    /// CAN 采集的波形变量项（板测 / 速度波动曲线），实现 <see cref="IMonitorItem"/>；显示名可随界面语言刷新。
    /// </summary>
    internal sealed class CanWaveMonitorItem : IMonitorItem, INotifyPropertyChanged
    {
        private string name;
        private bool enabled = true;
        /// <summary>
        /// Filled by AppendDataValues and emptied only by TakePendingDataValues, so it keeps
        /// growing until it is drained.
        /// </summary>
        private readonly List<double> pendingDataValues = new List<double>();

        public CanWaveMonitorItem(string name)
        {
            this.name = name ?? string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name => name;

        public string CompleteName => name;

        public string SimpleName => name;

        public string Classification => name;

        public decimal PickRate => 1M;

        public decimal PickFactor => 1M;

        public double Offset => 0;

        public double OffsetX => 0;

        public bool IsHorizontalAxisTop => false;

        public bool Enabled
        {
            get => enabled;
            set
            {
                // Raising the event only on a real change stops listeners from reacting to
                // repeated assignments of the same value.
                if (enabled == value)
                {
                    return;
                }
                enabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Enabled)));
            }
        }

        /// <summary>
        /// 把一批采样直接追加到 <paramref name="chartXy"/> 上本项对应的曲线（从 <paramref name="startIndex"/> 起）。
        /// X 由曲线采样间隔推算，<paramref name="xValues"/> 不参与绘制。
        /// </summary>
        public void AppendSeries(IList<double> values, IList<double> xValues, int startIndex, _ChartXy chartXy)
        {
            if (chartXy == null || values == null || startIndex >= values.Count)
            {
                return;
            }
            // A negative start is treated as 0. For example, 5 values with startIndex 2 append
            // values[2..4]; a start at or past the end has already returned above without calling
            // the chart.
            chartXy.AddPoints(this, values.Skip(startIndex < 0 ? 0 : startIndex).ToList());
        }

        /// <summary>暂存一批采样，等界面刷新时（<see cref="TakePendingDataValues"/>）一次写入本项对应的曲线（按监控项查找，不用序号）。</summary>
        public void AppendDataValues(int seriesOrdinal, IList<double> values)
        {
            // seriesOrdinal is not used, and a null batch is ignored.
            if (values != null)
            {
                pendingDataValues.AddRange(values);
            }
        }

        /// <summary>取出并清空暂存的采样。</summary>
        public List<double> TakePendingDataValues()
        {
            // The copy is made before the buffer is cleared, so the caller owns the returned list
            // and later appends do not change it.
            var list = new List<double>(pendingDataValues);
            pendingDataValues.Clear();
            return list;
        }

        /// <summary>更新显示名（界面语言切换时调用）。</summary>
        public void SetDisplayName(string displayName)
        {
            displayName = displayName ?? string.Empty;
            if (name == displayName)
            {
                return;
            }
            name = displayName;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
        }
    }
}
