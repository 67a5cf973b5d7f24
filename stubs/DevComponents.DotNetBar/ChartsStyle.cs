// Part of a stand-in for the DotNetBar library, written from this project's use of it.
// Namespace DevComponents.DotNetBar.Charts.Style: the style objects of the chart elements. Every style object
// the code reaches into has a default instance.
using System.Drawing;

namespace DevComponents.DotNetBar.Charts.Style
{
    public enum Alignment
    {
        NotSet,
        MiddleCenter,
        BottomRight
    }

    public enum Tbool
    {
        NotSet,
        True,
        False
    }

    public enum LineAlignment
    {
        NotSet,
        Inside,
        Center,
        Outside
    }

    public enum LinePattern
    {
        NotSet,
        DashDotDot
    }

    public class Padding
    {
        public Padding()
        {
        }

        public Padding(int all)
        {
            Left = Top = Right = Bottom = all;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }
    }

    public class Thickness
    {
        public Thickness(int all)
        {
            Left = Top = Right = Bottom = all;
        }

        public int Left { get; }

        public int Top { get; }

        public int Right { get; }

        public int Bottom { get; }
    }

    public class Background
    {
        public Background(Color color)
        {
            Color1 = color;
        }

        public Color Color1 { get; set; }
    }

    public class BorderColor
    {
        public BorderColor(Color color)
        {
            Color = color;
        }

        internal Color Color { get; }
    }

    public class DropShadowVisualStyle
    {
        public Tbool Enabled { get; set; }
    }

    public class ContainerVisualStyle
    {
        public Background Background { get; set; } = new Background(Color.White);

        public BorderColor BorderColor { get; set; } = new BorderColor(Color.Empty);

        public Thickness BorderThickness { get; set; } = new Thickness(0);

        public Padding Padding { get; set; } = new Padding(0);

        public Padding Margin { get; set; } = new Padding(0);

        public DropShadowVisualStyle DropShadow { get; } = new DropShadowVisualStyle();
    }

    public class ChartXyVisualStyle : ContainerVisualStyle
    {
    }

    public class ContainerVisualStyles
    {
        public ContainerVisualStyle Default { get; } = new ContainerVisualStyle();
    }

    public class ChartTitleVisualStyle
    {
        public Alignment Alignment { get; set; }

        public Padding Padding { get; set; } = new Padding(0);

        public Color TextColor { get; set; } = Color.Black;
    }

    public class GridLinesVisualStyle
    {
        public Color LineColor { get; set; } = Color.Gainsboro;
    }

    public class ReferenceLineVisualStyle
    {
        public int LineWidth { get; set; } = 1;

        public LinePattern LinePattern { get; set; }

        public Color TextColor { get; set; } = Color.Red;

        public Alignment TextAlignment { get; set; }

        public Padding TextPadding { get; set; } = new Padding(0);
    }

    public class CrosshairVisualStyle
    {
        public Background Background { get; set; } = new Background(Color.White);
    }

    public class PointMarkerVisualStyle
    {
        public Background Background { get; set; } = new Background(Color.Empty);

        public Size Size { get; set; }

        public PointMarkerType Type { get; set; }
    }

    public class ChartLineVisualStyle
    {
        public Color LineColor { get; set; }
    }

    public class ChartSeriesVisualStyle
    {
        public ChartLineVisualStyle LineStyle { get; } = new ChartLineVisualStyle();

        public PointMarkerVisualStyle MarkerHighlightVisualStyle { get; } = new PointMarkerVisualStyle();
    }

    public class ChartAxisVisualStyle
    {
        public Color AxisColor { get; set; } = Color.Black;
    }

    public class ChartTickmarkVisualStyle
    {
        public Color TickmarkColor { get; set; } = Color.Black;

        public int TickmarkThickness { get; set; } = 1;

        public int TickmarkLength { get; set; } = 5;

        public LineAlignment TickmarkAlignment { get; set; } = LineAlignment.Outside;
    }

    public class TickmarkLabelVisualStyle
    {
        public Color TextColor { get; set; } = Color.Black;

        public Font Font { get; } = SystemFonts.DefaultFont;

        public Tbool AllowWrap { get; set; }
    }
}
