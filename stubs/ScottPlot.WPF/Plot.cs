// Stand-in for ScottPlot.WPF 4.x (not served by NuGet): keeps the plot state that
// Chart/BlockDataChartControl sets (plottables, styles, ticks, legend, axis bounds and limits).
// It is no plotting renderer; WpfPlot draws only the plotted lines.
using System.Collections.Generic;
using System.Drawing;

namespace ScottPlot
{
    public enum Style { Default, Gray1 }
    public enum legendLocation { none, lowerRight }
    public enum shadowDirection { none, lowerRight }

    public class PlottableSignalXY
    {
        public double[] xs;
        public double[] ys;
        public int maxRenderIndex;
        public double lineWidth = 1;
        public bool visible = true;
        public Color color;

        public PlottableSignalXY(double[] xs, double[] ys, Color color)
        {
            this.xs = xs;
            this.ys = ys;
            this.color = color;
            maxRenderIndex = System.Math.Min(xs.Length, ys.Length) - 1;
        }
    }

    public class Plot
    {
        /// <summary>
        /// PlotSignalXY cycles through these eight named colors in the order lines are added,
        /// whereas ScottPlot 4 takes line colors from its Category10 palette, so colors here differ
        /// from the library's.
        /// </summary>
        static readonly Color[] palette = { Color.DodgerBlue, Color.OrangeRed, Color.LimeGreen, Color.Gold,
            Color.MediumOrchid, Color.Cyan, Color.HotPink, Color.SandyBrown };

        public readonly List<PlottableSignalXY> plottables = new List<PlottableSignalXY>();
        public Color figureBackground = Color.White, dataBackground = Color.White, tickColor = Color.Black;
        public string xLabel;
        public bool legendEnabled;
        public legendLocation legendLocation = legendLocation.lowerRight;
        public shadowDirection legendShadow = shadowDirection.lowerRight;
        public bool displayTicksX = true, dateTimeX;
        public string dateTimeFormatStringX;
        // AxisBounds: the limits are kept inside these.
        public double boundXMin = double.NegativeInfinity, boundXMax = double.PositiveInfinity,
            boundYMin = double.NegativeInfinity, boundYMax = double.PositiveInfinity;
        // Current axis limits.
        public double xMin = -10, xMax = 10, yMin = -10, yMax = 10;

        public void Style(ScottPlot.Style style)
        {
            if (style == ScottPlot.Style.Gray1)
            {
                figureBackground = Color.FromArgb(255, 49, 51, 53);
                dataBackground = Color.FromArgb(255, 62, 64, 66);
                tickColor = Color.FromArgb(255, 181, 181, 181);
            }
            else
            {
                figureBackground = dataBackground = Color.White;
                tickColor = Color.Black;
            }
        }

        public void Style(Color figBg, Color dataBg)
        {
            figureBackground = figBg;
            dataBackground = dataBg;
        }

        public void XLabel(string xLabel = null) { this.xLabel = xLabel; }

        public void Legend(bool enableLegend = true, legendLocation location = legendLocation.lowerRight,
            shadowDirection shadowDirection = shadowDirection.lowerRight)
        {
            legendEnabled = enableLegend;
            legendLocation = location;
            legendShadow = shadowDirection;
        }

        public void Ticks(bool? displayTicksX = null, bool? dateTimeX = null, string dateTimeFormatStringX = null)
        {
            if (displayTicksX != null) this.displayTicksX = displayTicksX.Value;
            if (dateTimeX != null) this.dateTimeX = dateTimeX.Value;
            if (dateTimeFormatStringX != null) this.dateTimeFormatStringX = dateTimeFormatStringX;
        }

        public void AxisBounds(double xMin = double.NegativeInfinity, double xMax = double.PositiveInfinity,
            double yMin = double.NegativeInfinity, double yMax = double.PositiveInfinity)
        {
            boundXMin = xMin; boundXMax = xMax; boundYMin = yMin; boundYMax = yMax;
            SetLimits(this.xMin, this.xMax, this.yMin, this.yMax);
        }

        public void Clear() { plottables.Clear(); }

        public PlottableSignalXY PlotSignalXY(double[] xs, double[] ys)
        {
            var p = new PlottableSignalXY(xs, ys, palette[plottables.Count % palette.Length]);
            plottables.Add(p);
            return p;
        }

        /// <summary>
        /// Fits the limits to the visible data up to each line's maxRenderIndex, plus the given
        /// fractions of the span as margins. With expandOnly the current limits are only widened.
        /// </summary>
        public void AxisAuto(double horizontalMargin = .05, double verticalMargin = .1,
            bool xExpandOnly = false, bool yExpandOnly = false, bool tightenLayout = true)
        {
            // The tightenLayout argument is never read in this stub, whereas ScottPlot also
            // tightens the layout around the data area when it is true.
            double x1 = double.PositiveInfinity, x2 = double.NegativeInfinity, y1 = x1, y2 = x2;
            foreach (var p in plottables)
            {
                if (!p.visible) continue;
                int n = System.Math.Min(p.maxRenderIndex, System.Math.Min(p.xs.Length, p.ys.Length) - 1);
                for (int i = 0; i <= n; i++)
                {
                    double x = p.xs[i], y = p.ys[i];
                    if (x < x1) x1 = x;
                    if (x > x2) x2 = x;
                    if (y < y1) y1 = y;
                    if (y > y2) y2 = y;
                }
            }
            if (x1 > x2) return;
            double dx = x2 - x1, dy = y2 - y1;
            if (dx == 0) dx = System.Math.Max(System.Math.Abs(x1), 1) * 0.01;
            if (dy == 0) dy = System.Math.Max(System.Math.Abs(y1), 1);
            x1 -= dx * horizontalMargin / 2; x2 += dx * horizontalMargin / 2;
            y1 -= dy * verticalMargin / 2; y2 += dy * verticalMargin / 2;
            if (xExpandOnly) { x1 = System.Math.Min(x1, xMin); x2 = System.Math.Max(x2, xMax); }
            if (yExpandOnly) { y1 = System.Math.Min(y1, yMin); y2 = System.Math.Max(y2, yMax); }
            SetLimits(x1, x2, y1, y2);
        }

        public void MatchAxis(Plot sourcePlot, bool horizontal = true, bool vertical = true)
        {
            SetLimits(horizontal ? sourcePlot.xMin : xMin, horizontal ? sourcePlot.xMax : xMax,
                vertical ? sourcePlot.yMin : yMin, vertical ? sourcePlot.yMax : yMax);
        }

        /// <summary>Sets the limits, kept inside the AxisBounds.</summary>
        public void SetLimits(double x1, double x2, double y1, double y2)
        {
            xMin = System.Math.Max(x1, boundXMin); xMax = System.Math.Min(x2, boundXMax);
            yMin = System.Math.Max(y1, boundYMin); yMax = System.Math.Min(y2, boundYMax);
            if (xMax <= xMin) xMax = xMin + 1e-9;
            if (yMax <= yMin) yMax = yMin + 1e-9;
        }
    }
}
