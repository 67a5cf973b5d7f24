/*
 * Builds and restyles the drive test's single XY chart container, and marks it up after a run.
 * EnsureDriveTestWaveChartShell either adopts the first existing container or creates one, then
 * stores it in _driveWaveChartXy; every other method reads that field and does nothing when it is
 * null. ApplyDriveTestPlateauReferenceLines clears old reference lines. It then adds vertical
 * markers at the steady-phase sample indices and horizontal average lines on the Y axis of the
 * speed or torque series, colored like that series. SyncDriveTestWaveChartLocalizedLabels pushes
 * translated names into monitor items, series and axis titles, and a static helper pads the time
 * from drive disable to about 1500 ms.
 */
#region

using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using DevComponents.DotNetBar.Charts;
using DevComponents.DotNetBar.Charts.Style;
using Bravevia.IMotion.CAN.Common;
using Bravevia.IMotion.CAN.Localization;
using Bravevia.IMotion.CAN.Wave;
using Bravevia.IMotion.Component.WaveControl;
using Task = System.Threading.Tasks.Task;

#endregion

namespace Bravevia.IMotion.CAN.BoardTest
{
    public partial class DriveTestFormBase : CanOffice2007FormBase
    {
        #region 系统框架

        /// <summary>
        /// Finds the Y axis of the series whose monitor item is the same instance as
        /// _driveWaveMonSpeed, matched by reference rather than by name. Returns null when the
        /// chart, the monitor or a matching series is missing, and callers then fall back to the
        /// primary AxisY.
        /// </summary>
        private DevComponents.DotNetBar.Charts.ChartAxisY TryGetDriveTestSpeedSeriesAxisY(_ChartXy xy)
        {
            if (xy == null || _driveWaveMonSpeed == null)
                return null;
            foreach (var s in xy.ChartSeries.OfType<WaveFormChartSeries>())
            {
                if (s != null && ReferenceEquals(s.MonitorItem, _driveWaveMonSpeed))
                {
                    return (DevComponents.DotNetBar.Charts.ChartAxisY)s.AxisY;
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as the speed variant, matched against the _driveWaveMonTorque instance
        /// instead.
        /// </summary>
        private DevComponents.DotNetBar.Charts.ChartAxisY TryGetDriveTestTorqueSeriesAxisY(_ChartXy xy)
        {
            if (xy == null || _driveWaveMonTorque == null)
                return null;
            foreach (var s in xy.ChartSeries.OfType<WaveFormChartSeries>())
            {
                if (s != null && ReferenceEquals(s.MonitorItem, _driveWaveMonTorque))
                {
                    return (DevComponents.DotNetBar.Charts.ChartAxisY)s.AxisY;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the resolved effective line color of the first series bound to the given monitor
        /// item, so reference-line text matches its curve. DimGray is returned when the chart or
        /// item is null or no series is bound to it.
        /// </summary>
        private static Color GetDriveTestSeriesLineColor(_ChartXy xy, CanWaveMonitorItem monitorItem)
        {
            if (xy == null || monitorItem == null)
                return Color.DimGray;
            foreach (var s in xy.ChartSeries.OfType<WaveFormChartSeries>())
            {
                if (s == null || !ReferenceEquals(s.MonitorItem, monitorItem))
                    continue;
                return s.EffectiveChartSeriesStyle.LineStyle.LineColor;
            }

            return Color.DimGray;
        }

        /// <summary>
        ///     须在 ApplyDriveTestWaveChartStyles 之后调用。
        /// </summary>
        private void ApplyDriveTestPlateauReferenceLines(
            double? speedPlateauAverageRpm,
            double? torquePlateauAveragePct,
            int plateauFirstIndex = -1,
            int plateauLastIndex = -1)
        {
            var xy = _driveWaveChartXy;
            if (xy == null)
                return;
            // Clearing first stops repeated calls from stacking lines left by earlier runs. With
            // null averages and negative indices, this call only removes the old marks.
            ClearDriveTestWaveReferenceLines();
            AddDriveTestPlateauVerticalLine(xy, plateauFirstIndex, @"ValidStart");
            AddDriveTestPlateauVerticalLine(xy, plateauLastIndex, @"ValidEnd");

            if (speedPlateauAverageRpm.HasValue)
            {
                var sV = speedPlateauAverageRpm.Value;
                // NaN or infinite averages are skipped along with null, so a run without usable
                // samples draws no speed line.
                if (!double.IsNaN(sV) && !double.IsInfinity(sV))
                {
                    // AxisValue is read on the scale of the axis the line is added to. It
                    // therefore goes on the speed series' own axis, and the primary AxisY is used
                    // only when that series is not found.
                    var spAxis = TryGetDriveTestSpeedSeriesAxisY(xy) ?? xy.AxisY;
                    var spLineColor = GetDriveTestSeriesLineColor(xy, _driveWaveMonSpeed);
                    var rl = new ReferenceLine
                    {
                        Name = Ican.T(@"ICAN.DriveTest.Wave.SpeedFeedback"),
                        AxisValue = sV,
                        ShowInLegend = false
                    };
                    rl.ReferenceLineVisualStyle.LineWidth = 1;
                    rl.ReferenceLineVisualStyle.LinePattern = LinePattern.DashDotDot;
                    rl.ReferenceLineVisualStyle.TextColor = spLineColor;
                    rl.ReferenceLineVisualStyle.TextAlignment = Alignment.MiddleCenter;
                    rl.ReferenceLineVisualStyle.TextPadding = new DevComponents.DotNetBar.Charts.Style.Padding(6);
                    // The raw average is passed unrounded into a localized format string, so any
                    // rounding of a value like 1498.73 depends on that format.
                    rl.Text = Ican.F(@"ICAN.DriveTest.Wave.RefSpeedAvgFmt", sV);
                    spAxis.ReferenceLines.Add(rl);
                }
            }

            if (torquePlateauAveragePct.HasValue)
            {
                var tqV = torquePlateauAveragePct.Value;
                if (!double.IsNaN(tqV) && !double.IsInfinity(tqV))
                {
                    // Torque mirrors the speed path: its own series axis if found, else the
                    // primary axis, with the torque curve's color.
                    var tqAxis = TryGetDriveTestTorqueSeriesAxisY(xy) ?? xy.AxisY;
                    var tqLineColor = GetDriveTestSeriesLineColor(xy, _driveWaveMonTorque);
                    var rl = new ReferenceLine
                    {
                        Name = Ican.T(@"ICAN.DriveTest.Wave.TorqueCommand"),
                        AxisValue = tqV,
                        ShowInLegend = false
                    };
                    rl.ReferenceLineVisualStyle.LineWidth = 1;
                    rl.ReferenceLineVisualStyle.LinePattern = LinePattern.DashDotDot;
                    rl.ReferenceLineVisualStyle.TextColor = tqLineColor;
                    rl.ReferenceLineVisualStyle.TextAlignment = Alignment.MiddleCenter;
                    rl.ReferenceLineVisualStyle.TextPadding = new DevComponents.DotNetBar.Charts.Style.Padding(6);
                    rl.Text = Ican.F(@"ICAN.DriveTest.Wave.RefTorqueAvgFmt", tqV);
                    tqAxis.ReferenceLines.Add(rl);
                }
            }

            // Recomputes the Y axes with the new lines, then repaints the control.
            xy.RefreshAxesY(null, null);
            chartDriveTest.Refresh();
        }

        /// <summary>
        /// X values are time, so the sample index is scaled by DriveTestWaveIntervalMs; index 250
        /// lands at 250 times that interval. A negative index means no marker, and the given name
        /// is used unlocalized with red text.
        /// </summary>
        private static void AddDriveTestPlateauVerticalLine(_ChartXy xy, int sampleIndex, string name)
        {
            if (xy == null || sampleIndex < 0)
                return;
            var rl = new ReferenceLine
            {
                Name = name,
                AxisValue = sampleIndex * DriveTestWaveIntervalMs,
                ShowInLegend = false
            };
            rl.ReferenceLineVisualStyle.LineWidth = 1;
            rl.ReferenceLineVisualStyle.LinePattern = LinePattern.DashDotDot;
            rl.ReferenceLineVisualStyle.TextColor = Color.Red;
            xy.AxisX.ReferenceLines.Add(rl);
        }

        /// <summary>
        ///     等待至「使能关」起约 1500ms。
        /// </summary>
        private static async Task WaitRemainingMsAfterEnableOffBeforeWaveStopAsync(DateTime? utcWhenEnableOff, CancellationToken ct)
        {
            // Without a recorded disable time there is nothing to wait for.
            if (utcWhenEnableOff == null)
                return;
            var elapsed = (DateTime.UtcNow - utcWhenEnableOff.Value).TotalMilliseconds;
            // Elapsed time is rounded up before subtracting. For example, 412.3 ms elapsed becomes
            // 413 and gives a 1087 ms delay, while 1500 ms or more already passed returns at once.
            var remain = DriveTestDelayMsAfterEnableOffBeforeWaveStop - (int)Math.Ceiling(elapsed);
            if (remain <= 0)
                return;
            // Cancellation only ends the delay early; the exception is absorbed so the caller sees
            // a normal completion.
            try
            {
                await Task.Delay(remain, ct);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// When the chart already has a container, only the first one is adopted and re-styled; it
        /// becomes null here if that container is not a _ChartXy. ApplyDriveTestWaveChartStyles
        /// runs only on the creation path.
        /// </summary>
        private void EnsureDriveTestWaveChartShell()
        {
            if (chartDriveTest.ChartPanel.ChartContainers.Count > 0)
            {
                _driveWaveChartXy = chartDriveTest.ChartPanel.ChartContainers[0] as _ChartXy;
                if (_driveWaveChartXy != null)
                    ApplyDriveTestWaveChartShellAppearance(_driveWaveChartXy);
                return;
            }

            chartDriveTest.LicenseKey = @"YOUR-DOTNETBAR-LICENSE-KEY";
            var xy = new _ChartXy
            {
                Name = @"ChartXyDriveTest",
                AllowPan = false,
                AllowMeasure = false
            };
            ApplyDriveTestWaveChartShellAppearance(xy);
            // The container is added before the styles are applied, and the field is assigned
            // last, so _driveWaveChartXy stays null if styling throws.
            chartDriveTest.ChartPanel.ChartContainers.Add(xy);
            chartDriveTest.ChartPanel.Legend.Visible = false;
            chartDriveTest.EnableEnlarge = true;
            chartDriveTest.EnablePan = false;
            chartDriveTest.EnableVernier = false;
            chartDriveTest.EnableMeasure = false;
            ApplyDriveTestWaveChartStyles(xy);
            _driveWaveChartXy = xy;
        }

        private void ApplyDriveTestWaveChartShellAppearance(_ChartXy chartXy)
        {
            if (chartXy == null)
                return;
            // Independent vertical mode gives each series its own Y scale, which is why the
            // average lines look up each series' axis instead of using the primary one.
            chartXy.VerticalMode = VerticalMode.Alone;
            chartXy.ChartLineDisplayMode =
                ChartLineDisplayMode.XUnion | ChartLineDisplayMode.XYIntersect;
            //背景颜色
            chartXy.ChartVisualStyle.Background = new Background(Color.White);
            //边框颜色
            chartXy.ChartVisualStyle.BorderColor = new BorderColor(Color.Black);
            //边框厚度
            chartXy.ChartVisualStyle.BorderThickness = new Thickness(1);

            //边框颜色
            chartXy.ContainerVisualStyles.Default.BorderColor = new BorderColor(Color.DimGray);
            //边框厚度
            chartXy.ContainerVisualStyles.Default.BorderThickness = new Thickness(1);
            chartXy.ContainerVisualStyles.Default.DropShadow.Enabled = Tbool.True;

            chartXy.ContainerVisualStyles.Default.Padding = new DevComponents.DotNetBar.Charts.Style.Padding(6);

            chartXy.AxisX.AxisMargins = 0;

            //文本换行
            chartXy.AxisX.MajorTickmarks.LabelVisualStyle.AllowWrap = Tbool.True;


            chartXy.AxisX.MinGridInterval = 100;
            chartXy.AxisX.MajorGridLines.Visible = false;
            chartXy.AxisX.MinorGridLines.Visible = false;

            chartXy.AxisY.AxisAlignment = AxisAlignment.Near;
            chartXy.AxisY.AxisMargins = 30;
            chartXy.AxisY.MajorGridLines.Visible =false;
            chartXy.AxisY.MajorTickmarks.Visible = false;
            chartXy.AxisY.MinorGridLines.Visible = false;
            chartXy.AxisY.MinorTickmarks.Visible = false;

            //是否显示网格线
            chartXy.ShowGridLine = false;

            //是否显示游标 ChartCrosshair
            chartXy.ChartCrosshair.CrosshairLabelMode = CrosshairLabelMode.EachSeries;
            chartXy.ChartCrosshair.CrosshairVisualStyle.Background = new Background(Color.White);
            chartXy.ChartCrosshair.ShowCrosshairLabelMarkers = false;
            chartXy.ChartCrosshair.ShowGroupHeaders = false;
            // Crosshair labels are set up per series, but the crosshair starts hidden.
            chartXy.ChartCrosshair.Visible = false;


            chartXy.ChartSeriesVisualStyle.MarkerHighlightVisualStyle.Background = new Background(Color.Yellow);
            chartXy.ChartSeriesVisualStyle.MarkerHighlightVisualStyle.Size = new Size(15, 15);
            chartXy.ChartSeriesVisualStyle.MarkerHighlightVisualStyle.Type = PointMarkerType.Rectangle;

            chartXy.Legend.ChartLegendVisualStyles.Default.Background = new Background(Color.FromArgb(200, 255, 255, 255));
            chartXy.Legend.ChartLegendVisualStyles.Default.BorderColor = new BorderColor(Color.Black);
            chartXy.Legend.ChartLegendVisualStyles.Default.BorderThickness = new Thickness(1);
            chartXy.Legend.ChartLegendVisualStyles.Default.Margin = new DevComponents.DotNetBar.Charts.Style.Padding(8);
            chartXy.Legend.ChartLegendVisualStyles.Default.Padding = new DevComponents.DotNetBar.Charts.Style.Padding(4);
            chartXy.Legend.ShowCheckBoxes = true;

            // Enlarge and vernier are allowed on the container. At control level,
            // EnsureDriveTestWaveChartShell enables enlarge but turns vernier off.
            chartXy.AllowEnlarge = true;
            chartXy.AllowVernier = true;
        }

        /// <summary>
        /// Clears the X axis, the primary Y axis and every Y axis returned by GetAllAxesY, because
        /// average lines live on per-series axes. A null chart is a no-op.
        /// </summary>
        private void ClearDriveTestWaveReferenceLines()
        {
            var xy = _driveWaveChartXy;
            if (xy == null) return;
            CustomCollectionHelper.ClearEx(xy.AxisX.ReferenceLines);
            CustomCollectionHelper.ClearEx(xy.AxisY.ReferenceLines);
            foreach (var axY in BaseChartControlHelper.GetAllAxesY(xy))
            {
                if (axY != null)
                    CustomCollectionHelper.ClearEx(axY.ReferenceLines);
            }
        }

        /// <summary>
        /// The speed and torque keys here are the same ones used to name the average reference
        /// lines.
        /// </summary>
        private static void GetDriveTestWaveMonitorDisplayNames(out string speed, out string torque, out string current)
        {
            speed = Ican.T(@"ICAN.DriveTest.Wave.SpeedFeedback");
            torque = Ican.T(@"ICAN.DriveTest.Wave.TorqueCommand");
            current = Ican.T(@"ICAN.DriveTest.Wave.Current");
        }

        /// <summary>
        ///     曲线监控项显示名随界面语言刷新。
        /// </summary>
        private void SyncDriveTestWaveChartLocalizedLabels()
        {
            // Ensuring the shell first means a language change before any run still creates the
            // container.
            EnsureDriveTestWaveChartShell();
            var xy = _driveWaveChartXy;
            if (xy == null)
                return;

            GetDriveTestWaveMonitorDisplayNames(out var nSp, out var nTq, out var nCur);
            _driveWaveMonSpeed?.SetDisplayName(nSp);
            _driveWaveMonTorque?.SetDisplayName(nTq);
            _driveWaveMonCurrent?.SetDisplayName(nCur);

            // Series names and their Y axis titles are read from each monitor item's Name after
            // the SetDisplayName calls above. Series without a monitor item keep their current
            // labels.
            foreach (var ser in xy.ChartSeries.OfType<WaveFormChartSeries>())
            {
                if (ser?.MonitorItem == null)
                    continue;
                var display = ser.MonitorItem.Name;
                ser.Name = display;
                if (ser.AxisY != null) ser.AxisY.Title.Text = display;
                if (ser.AxisY != null) ser.AxisY.Name = display;
            }

            var axisXTitle = Ican.T(@"ICAN.Wave.AxisX");
            xy.HorizontalAxisName = axisXTitle;
            xy.AxisX.Title.Text = axisXTitle;
            // Ancillary X axes share the main X title.
            foreach (var axX in xy.AncillaryAxesX)
            {
                if (axX?.Title != null)
                    axX.Title.Text = axisXTitle;
            }

            // Only the primary Y axis gets the generic title; per-series axes were titled in the
            // loop above.
            xy.AxisY.Title.Text = Ican.T(@"ICAN.Wave.AxisY");
            chartDriveTest.Refresh();
        }

        #endregion
    }
}
