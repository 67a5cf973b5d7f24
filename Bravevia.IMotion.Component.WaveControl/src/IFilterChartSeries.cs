/*
 * Contract for a chart series with a settable filter level and per-index Y values.
 */
using DevComponents.DotNetBar.Charts;
using Newtonsoft.Json;

namespace Bravevia.IMotion.Component.WaveControl
{
    public interface IFilterChartSeries
    {
        int FilterLevel { get; set; }

        double GetYValue(int index);
    }
}
