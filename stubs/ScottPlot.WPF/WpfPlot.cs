// Stand-in for ScottPlot.WPF 4.x's WpfPlot control (not served by NuGet): a plain element that
// holds a Plot, draws its visible lines, as the last Render read them, inside the current limits
// (no axes, ticks or legend), and lets the user zoom (mouse wheel) and pan (left drag), raising
// AxisChanged.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ScottPlot
{
    public class WpfPlot : FrameworkElement
    {
        public Plot plt { get; } = new Plot();
        public event EventHandler AxisChanged;

        private bool lockVerticalAxis;
        private Point? dragStart;
        private double dragX1, dragX2, dragY1, dragY2;

        public void Configure(bool lockVerticalAxis = false)
        {
            this.lockVerticalAxis = lockVerticalAxis;
        }

        // The lines as the last Render read them; OnRender draws these copies.
        private PlottableSignalXY[] drawn = new PlottableSignalXY[0];

        public void Render(bool skipIfCurrentlyRendering = false)
        {
            // Like the real control, the data is read during this call, while a caller may hold
            // the lock that guards its arrays.
            drawn = plt.plottables.Select(p =>
            {
                int n = Math.Min(p.maxRenderIndex, Math.Min(p.xs.Length, p.ys.Length) - 1) + 1;
                return new PlottableSignalXY(p.xs.Take(n).ToArray(), p.ys.Take(n).ToArray(), p.color)
                    { lineWidth = p.lineWidth, visible = p.visible };
            }).ToArray();
            InvalidateVisual();
        }

        static Brush ToBrush(System.Drawing.Color c)
        {
            var b = new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B));
            b.Freeze();
            return b;
        }

        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth, h = ActualHeight;
            // Drawn even when fully transparent, so the whole area takes mouse input.
            dc.DrawRectangle(ToBrush(plt.dataBackground), null, new Rect(0, 0, w, h));
            if (w <= 0 || h <= 0) return;
            double sx = w / (plt.xMax - plt.xMin), sy = h / (plt.yMax - plt.yMin);
            dc.PushClip(new RectangleGeometry(new Rect(0, 0, w, h)));
            foreach (var p in drawn)
            {
                int n = Math.Min(p.maxRenderIndex, Math.Min(p.xs.Length, p.ys.Length) - 1);
                if (!p.visible || n < 1) continue;
                var g = new StreamGeometry();
                using (var ctx = g.Open())
                {
                    ctx.BeginFigure(new Point((p.xs[0] - plt.xMin) * sx, h - (p.ys[0] - plt.yMin) * sy), false, false);
                    for (int i = 1; i <= n; i++)
                        ctx.LineTo(new Point((p.xs[i] - plt.xMin) * sx, h - (p.ys[i] - plt.yMin) * sy), true, false);
                }
                g.Freeze();
                dc.DrawGeometry(null, new Pen(ToBrush(p.color), p.lineWidth), g);
            }
            dc.Pop();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (ActualWidth <= 0 || ActualHeight <= 0) return;
            double f = e.Delta > 0 ? 0.8 : 1.25;
            var pos = e.GetPosition(this);
            double cx = plt.xMin + pos.X / ActualWidth * (plt.xMax - plt.xMin);
            double cy = plt.yMax - pos.Y / ActualHeight * (plt.yMax - plt.yMin);
            double y1 = plt.yMin, y2 = plt.yMax;
            if (!lockVerticalAxis) { y1 = cy - (cy - y1) * f; y2 = cy + (y2 - cy) * f; }
            plt.SetLimits(cx - (cx - plt.xMin) * f, cx + (plt.xMax - cx) * f, y1, y2);
            InvalidateVisual();
            AxisChanged?.Invoke(this, EventArgs.Empty);
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            dragStart = e.GetPosition(this);
            dragX1 = plt.xMin; dragX2 = plt.xMax; dragY1 = plt.yMin; dragY2 = plt.yMax;
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragStart == null || ActualWidth <= 0 || ActualHeight <= 0) return;
            var pos = e.GetPosition(this);
            double dx = (pos.X - dragStart.Value.X) / ActualWidth * (dragX2 - dragX1);
            double dy = lockVerticalAxis ? 0 : (pos.Y - dragStart.Value.Y) / ActualHeight * (dragY2 - dragY1);
            plt.SetLimits(dragX1 - dx, dragX2 - dx, dragY1 + dy, dragY2 + dy);
            InvalidateVisual();
            AxisChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            dragStart = null;
            ReleaseMouseCapture();
        }
    }
}
