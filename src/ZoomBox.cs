using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DiagramDesigner
{
    /// <summary>
    /// Zoom of a DesignerCanvas inside its ScrollViewer (the host sets both).
    /// </summary>
    public class ZoomBox
    {
        public DesignerCanvas DesignerCanvas { get; set; }
        public ScrollViewer ScrollViewer { get; set; }

        /// <summary>
        /// Scales the canvas so that all its items fit into the visible area; it never enlarges
        /// beyond 1.
        /// </summary>
        public void ZoomAll()
        {
            if (DesignerCanvas == null || ScrollViewer == null || ScrollViewer.ViewportWidth <= 0 || ScrollViewer.ViewportHeight <= 0)
            {
                return;
            }
            double right = 0, bottom = 0;
            foreach (UIElement element in DesignerCanvas.Children)
            {
                double left = Canvas.GetLeft(element), top = Canvas.GetTop(element);
                right = Math.Max(right, (double.IsNaN(left) ? 0 : left) + element.RenderSize.Width);
                bottom = Math.Max(bottom, (double.IsNaN(top) ? 0 : top) + element.RenderSize.Height);
            }
            double scale = 1;
            if (right > 0 && bottom > 0)
            {
                scale = Math.Min(1, Math.Min(ScrollViewer.ViewportWidth / right, ScrollViewer.ViewportHeight / bottom));
            }
            DesignerCanvas.LayoutTransform = new ScaleTransform(scale, scale);
            ScrollViewer.ScrollToHome();
        }
    }
}
