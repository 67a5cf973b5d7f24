/*
 * Chart control that keeps five interaction flags (enlarge, measure, pan, vernier, locked measure
 * spacing) and copies them onto every BaseChartXy it holds. The copy runs whenever a flag is set
 * and whenever the chart container collection changes, so charts added later also receive the
 * current flags. Mouse down, move and up are first handled by the base control and then offered to
 * the visible charts in turn until one reports it handled the event, after which the control is
 * repainted. While IsCollecting is true, the charts receive no mouse input at all. The two axis
 * classes only pass their constructor arguments to the library base types.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar.Charts;

namespace Bravevia.IMotion.Component.WaveControl
{
    /// <summary>
    /// 波形图控件：把测量、平移、放大、游标开关交给其中的每个 BaseChartXy，并把鼠标操作转给它们
    /// </summary>
    public class BaseChartControl : ChartControl
    {
        /// <summary>
        /// Backing fields hold the current flags so that charts created after a flag was set still
        /// get it from ApplyToCharts.
        /// </summary>
        private bool enableEnlarge;
        private bool enableMeasure;
        private bool enablePan;
        private bool enableVernier;
        private bool isLockMeasureSpace;

        public BaseChartControl()
        {
            // Subscribing to the container collection means adding or removing a chart re-applies
            // every flag, without the caller setting them again.
            ChartPanel.ChartContainers.CollectionChanged += (sender, e) => ApplyToCharts();
        }

        /// <summary>
        /// Each setter stores the value and then pushes all five flags, not only the changed one,
        /// to every chart.
        /// </summary>
        public bool EnableEnlarge { get => enableEnlarge; set { enableEnlarge = value; ApplyToCharts(); } }

        public bool EnableMeasure { get => enableMeasure; set { enableMeasure = value; ApplyToCharts(); } }

        public bool EnablePan { get => enablePan; set { enablePan = value; ApplyToCharts(); } }

        public bool EnableVernier { get => enableVernier; set { enableVernier = value; ApplyToCharts(); } }

        /// <summary>
        /// 测量线A、B间距锁定
        /// </summary>
        public bool IsLockMeasureSpace { get => isLockMeasureSpace; set { isLockMeasureSpace = value; ApplyToCharts(); } }

        /// <summary>
        /// 采集中：鼠标不操作图表
        /// </summary>
        public bool IsCollecting { get; set; }

        public Direction Direction { get; set; }


        /// <summary>
        /// Copies all five flags onto each chart that GetCharts yields as BaseChartXy; charts of
        /// any other type are left alone.
        /// </summary>
        private void ApplyToCharts()
        {
            foreach (var chart in this.GetCharts<BaseChartXy>())
            {
                chart.AllowEnlarge = enableEnlarge;
                chart.AllowMeasure = enableMeasure;
                chart.AllowPan = enablePan;
                chart.AllowVernier = enableVernier;
                chart.LockMeasureSpacing = isLockMeasureSpace;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Base handling runs first; the charts only see the event afterwards through Forward.
            base.OnMouseDown(e);
            Forward(chart => chart.MouseDown(e.Location));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Forward(chart => chart.MouseMove(e.Location));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Forward(chart => chart.MouseUp(e.Location));
        }

        /// <summary>
        /// The handler returns true when a chart has consumed the event; only visible charts are
        /// asked, in collection order. Example: with charts A and B visible, if A returns true, B
        /// is never called for that event.
        /// </summary>
        private void Forward(System.Func<BaseChartXy, bool> handler)
        {
            // During collection nothing is forwarded and no repaint is requested here.
            if (IsCollecting)
            {
                return;
            }
            foreach (var chart in this.GetCharts<BaseChartXy>().Where(p => p.Visible))
            {
                if (handler(chart))
                {
                    break;
                }
            }
            // The control is repainted after every forwarded event, whether or not any chart
            // handled it.
            Invalidate();
        }
    }

    /// <summary>
    /// Thin subclasses of the library axis types; each constructor only forwards its arguments to
    /// the base constructor.
    /// </summary>
    public class BaseChartAxisX : ChartAxisX
    {
        public BaseChartAxisX()
        {
        }

        public BaseChartAxisX(string name)
            : base(name)
        {
        }
    }

    public class BaseChartAxisY : ChartAxisY
    {
        public BaseChartAxisY()
        {
        }

        public BaseChartAxisY(string name)
            : base(name)
        {
        }

        public BaseChartAxisY(string name, object minValue, object maxValue)
            : base(name, minValue, maxValue)
        {
        }
    }
}
