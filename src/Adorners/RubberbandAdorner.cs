using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DiagramDesigner
{
    /// <summary>
    /// The selection band on the canvas: it follows the mouse from the start point and, when the
    /// left button is released, selects every item and connection it touches and removes itself.
    /// </summary>
    public class RubberbandAdorner : Adorner
    {
        private readonly DesignerCanvas designer;
        private readonly Point start;
        private Point? end;
        private bool finished;
        private readonly Pen pen = new Pen(Brushes.LightSlateGray, 1) { DashStyle = DashStyles.Dash };
        private readonly Brush fill = new SolidColorBrush(Color.FromArgb(0x30, 0x70, 0x80, 0x90));

        public RubberbandAdorner(DesignerCanvas designer, Point? dragStartPoint) : base(designer)
        {
            this.designer = designer;
            start = dragStartPoint ?? new Point();
        }

        /// <summary>
        /// The mouse is captured as soon as the band is on the adorner layer, so the canvas starts
        /// no second band.
        /// </summary>
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (VisualParent != null)
            {
                CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!IsMouseCaptured)
                {
                    CaptureMouse();
                }
                end = e.GetPosition(this);
                InvalidateVisual();
            }
            else
            {
                Finish();
            }
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            Finish();
            e.Handled = true;
        }

        private void Finish()
        {
            // Releasing the capture can raise one more mouse event here.
            if (finished)
            {
                return;
            }
            finished = true;
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
            if (end.HasValue)
            {
                SelectInside(new Rect(start, end.Value));
            }
            AdornerLayer.GetAdornerLayer(designer)?.Remove(this);
        }

        private void SelectInside(Rect band)
        {
            RectangleGeometry bandGeometry = new RectangleGeometry(band);
            foreach (UIElement element in designer.Children.OfType<UIElement>().ToList())
            {
                ISelectable item = element as ISelectable;
                if (item == null)
                {
                    continue;
                }
                bool hit;
                Connection connection = element as Connection;
                if (connection != null && connection.PathGeometry != null && !connection.ShowAsLabel)
                {
                    // A line counts only where it really runs through the band.
                    Geometry line = connection.PathGeometry.GetWidenedPathGeometry(new Pen(Brushes.Black, 1));
                    hit = bandGeometry.FillContainsWithDetail(line) != IntersectionDetail.Empty;
                }
                else
                {
                    Rect bounds = VisualTreeHelper.GetDescendantBounds(element);
                    hit = !bounds.IsEmpty && element.TransformToAncestor(designer).TransformBounds(bounds).IntersectsWith(band);
                }
                if (hit && !designer.SelectedItems.Contains(item))
                {
                    item.IsSelected = true;
                    designer.SelectedItems.Add(item);
                }
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // The transparent area lets the band receive the mouse over the whole canvas.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            if (end.HasValue)
            {
                dc.DrawRectangle(fill, pen, new Rect(start, end.Value));
            }
        }
    }
}
