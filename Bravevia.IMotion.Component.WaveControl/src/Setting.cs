/*
 * Defines three vertical modes and a settings interface holding display and pick limits, an
 * over-capacity flag, colours, palette choice, vertical mode and grid-line visibility.
 */
using System.ComponentModel;
using System.Drawing;
using DevComponents.DotNetBar.Charts;
using Newtonsoft.Json;

namespace Bravevia.IMotion.Component.WaveControl
{
    public enum VerticalMode
    {
        /// <summary>
        /// Each mode carries readable text through the Description attribute.
        /// </summary>
        [Description("Alone Mode")]
        Alone,
        [Description("Joint Mode")]
        Joint,
        [Description("Classified Mode")]
        Classified
    }

    public interface IWaveSetting
    {
        int MaxShowSum { get; set; }
        int MaxPickSum { get; set; }
        bool ContinueWhenOverCapacitySum { get; set; }
        Color BackColor { get; set; }
        Color[] CustomPalette { get; set; }
        PaletteGroup PaletteGroup { get; set; }
        VerticalMode VerticalMode { get; set; }
        bool ShowGridLine { get; set; }
    }
}
