using System;
using System.Linq;
using Bravevia.IMotion.CAN.Wave;
using Bravevia.IMotion.Component.WaveControl;
using Bravevia.IMotion.Lib;

namespace Bravevia.IMotion.CAN.Common
{
    /// <summary>板测实时波形：速度 / 转矩 / 电流三条曲线叠加显示在同一图表上。</summary>
    internal static class DriveChartBand
    {
        /// <summary>确保三条曲线都处于显示状态（叠加在同一图表）。</summary>
        public static void EnsureAllEnabled(CanWaveMonitorItem speed, CanWaveMonitorItem torque, CanWaveMonitorItem current)
        {
            foreach (var m in new[] { speed, torque, current })
            {
                if (m != null && !m.Enabled)
                {
                    m.Enabled = true;
                }
            }
        }
    }

    /// <summary>板测实时波形曲线序号：按速度、转矩、电流顺序给出各监控项在图表中的曲线序号。</summary>
    internal static class DriveWaveComponentLanguage
    {
        /// <summary>按顺序为非空的监控项编号（0 起）；空项为 null。</summary>
        public static int?[] ResolveSeriesOrdinals(CanWaveMonitorItem speed, CanWaveMonitorItem torque, CanWaveMonitorItem current)
        {
            var items = new[] { speed, torque, current };
            var orders = new int?[items.Length];
            var next = 0;
            for (var i = 0; i < items.Length; i++)
            {
                if (items[i] != null)
                {
                    orders[i] = next++;
                }
            }
            return orders;
        }

        /// <summary>第 <paramref name="position"/> 个监控项的曲线序号；无则 null。</summary>
        public static int? TryGetSeriesOrdinal(int?[] orders, int position)
        {
            if (orders == null || position < 0 || position >= orders.Length)
            {
                return null;
            }
            return orders[position];
        }
    }

    /// <summary>实时波形横轴窗口预设。</summary>
    internal static class AbscissaWindowPreset
    {
        /// <summary>横轴滑动窗口宽度（秒）：一个测速段的采集时长 9 s。</summary>
        private const double SlideWindowSpanSeconds = 9.0;

        public static double GetSlideWindowSpanSeconds()
        {
            return SlideWindowSpanSeconds;
        }
    }

    /// <summary>实时波形横轴范围：跟随最新采样点固定宽度的窗口。</summary>
    internal static class DriveChartAbscissaXRange
    {
        /// <summary>
        /// <paramref name="follow"/> 为真时把横轴固定为 [max(0, 最新X − 窗口), max(窗口, 最新X)]（毫秒）；
        /// 最新 X 取各曲线（<paramref name="excludeFromValueAxis"/> 除外）的最后一个点。暂停滚动时不改动横轴并返回 false。
        /// </summary>
        public static bool TryPinXAxisToLatestWindow(BaseChartControl chart, _ChartXy xy, bool follow, long windowMs,
            IMonitorItem excludeFromValueAxis = null)
        {
            if (!follow || xy == null || windowMs <= 0)
            {
                return false;
            }

            double latestX = 0;
            var any = false;
            foreach (var s in xy._ChartSeries)
            {
                if (s == null || s.MonitorItem == null || ReferenceEquals(s.MonitorItem, excludeFromValueAxis))
                {
                    continue;
                }
                var last = s.SeriesPoints.LastOrDefault();
                if (last?.ValueX == null)
                {
                    continue;
                }
                latestX = Math.Max(latestX, Convert.ToDouble(last.ValueX));
                any = true;
            }

            if (!any)
            {
                return false;
            }

            xy.AxisX.MinValue = Math.Max(0d, latestX - windowMs);
            xy.AxisX.MaxValue = Math.Max(windowMs, latestX);
            chart?.Invalidate();
            return true;
        }
    }
}
