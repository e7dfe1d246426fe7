/*
 * Draws the connection's current route geometry with a fixed dashed pen, and redraws whenever the
 * connection reports a new PathGeometry.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DiagramDesigner
{
    /// <summary>
    /// Marks a selected connection: its route drawn thick and dashed over the canvas. Connection
    /// shows and hides it.
    /// </summary>
    public class ConnectionAdorner : Adorner
    {
        private readonly Connection connection;
        private readonly Pen pen = new Pen(Brushes.DodgerBlue, 3) { DashStyle = DashStyles.Dash };

        public ConnectionAdorner(DesignerCanvas designer, Connection connection) : base(designer)
        {
            this.connection = connection;
            // The adorner takes no mouse input, so clicks over the dashed line still reach the
            // connection and canvas beneath.
            IsHitTestVisible = false;
            connection.PropertyChanged += (s, e) =>
            {
                // Other property changes leave the drawing as it is; only a new route needs a
                // redraw.
                if (e.PropertyName == "PathGeometry")
                {
                    InvalidateVisual();
                }
            };
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Until a route exists nothing is drawn.
            if (connection.PathGeometry != null)
            {
                dc.DrawGeometry(null, pen, connection.PathGeometry);
            }
        }
    }
}
