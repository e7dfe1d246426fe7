using System;
using System.Collections.Generic;
using System.Windows;

namespace DiagramDesigner
{
    /// <summary>
    /// Orthogonal routes between two connectors.
    /// </summary>
    public static class PathFinder
    {
        private const double margin = 15;

        /// <summary>
        /// The route leaves the source and enters the sink straight through a short stub in the
        /// direction the connector faces. When the sink stub lies right of the source stub, the
        /// route is [source, stub, (midX, sourceY), (midX, sinkY), stub, sink]: its middle part is
        /// vertical. Otherwise it turns back along a horizontal part between the two items, or
        /// below both when they overlap in height. Without showLastLine the sink point is left out.
        /// </summary>
        public static List<Point> GetConnectionLine(ConnectorInfo source, ConnectorInfo sink, bool showLastLine)
        {
            Point s = source.Position;
            Point t = sink.Position;
            Point s1 = Stub(source);
            Point t1 = Stub(sink);
            List<Point> points = new List<Point> { s, s1 };
            if (s1.X <= t1.X)
            {
                double midX = (s1.X + t1.X) / 2;
                points.Add(new Point(midX, s1.Y));
                points.Add(new Point(midX, t1.Y));
            }
            else
            {
                double sourceBottom = source.DesignerItemTop + source.DesignerItemSize.Height;
                double sinkBottom = sink.DesignerItemTop + sink.DesignerItemSize.Height;
                double midY;
                if (sourceBottom + margin <= sink.DesignerItemTop)
                {
                    midY = (sourceBottom + sink.DesignerItemTop) / 2;
                }
                else if (sinkBottom + margin <= source.DesignerItemTop)
                {
                    midY = (sinkBottom + source.DesignerItemTop) / 2;
                }
                else
                {
                    midY = Math.Max(sourceBottom, sinkBottom) + margin;
                }
                points.Add(new Point(s1.X, midY));
                points.Add(new Point(t1.X, midY));
            }
            points.Add(t1);
            if (showLastLine)
            {
                points.Add(t);
            }
            return points;
        }

        private static Point Stub(ConnectorInfo info)
        {
            Point p = info.Position;
            switch (info.Orientation)
            {
                case ConnectorOrientation.Left: return new Point(p.X - margin, p.Y);
                case ConnectorOrientation.Right: return new Point(p.X + margin, p.Y);
                case ConnectorOrientation.Top: return new Point(p.X, p.Y - margin);
                case ConnectorOrientation.Bottom: return new Point(p.X, p.Y + margin);
                default: return p;
            }
        }
    }
}
