using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DiagramDesigner.Controls
{
    /// <summary>
    /// The grip of an item: dragging it moves every selected item of the canvas (the click on the
    /// item has already selected it). When a drag that moved them ends, block items store their new
    /// place in their block, snapped to the grid as OnDrop does; a plain click moves nothing.
    /// </summary>
    public class DragThumb : Thumb
    {
        static DragThumb()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DragThumb), new FrameworkPropertyMetadata(typeof(DragThumb)));
        }

        private bool moved;

        public DragThumb()
        {
            DragDelta += DragThumb_DragDelta;
            DragCompleted += DragThumb_DragCompleted;
        }

        private DesignerCanvas GetCanvas()
        {
            DependencyObject d = this;
            while (d != null && !(d is DesignerItem))
            {
                d = VisualTreeHelper.GetParent(d);
            }
            return d == null ? null : VisualTreeHelper.GetParent(d) as DesignerCanvas;
        }

        private static double Left(UIElement item)
        {
            double x = Canvas.GetLeft(item);
            return double.IsNaN(x) ? 0 : x;
        }

        private static double Top(UIElement item)
        {
            double y = Canvas.GetTop(item);
            return double.IsNaN(y) ? 0 : y;
        }

        private void DragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            DesignerCanvas canvas = GetCanvas();
            if (canvas == null)
            {
                return;
            }
            // An item that stands in SelectedItems twice moves once.
            var items = canvas.SelectedItems.OfType<DesignerItem>().Distinct().ToList();
            if (items.Count == 0)
            {
                return;
            }
            // The move is cut so that no item leaves the canvas at the left or top.
            double dx = Math.Max(-items.Min(Left), e.HorizontalChange);
            double dy = Math.Max(-items.Min(Top), e.VerticalChange);
            foreach (DesignerItem item in items)
            {
                Canvas.SetLeft(item, Left(item) + dx);
                Canvas.SetTop(item, Top(item) + dy);
            }
            moved |= dx != 0 || dy != 0;
            canvas.InvalidateMeasure();
            e.Handled = true;
        }

        private void DragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            DesignerCanvas canvas = GetCanvas();
            if (canvas == null || !moved)
            {
                return;
            }
            moved = false;
            foreach (DesignerItem item in canvas.SelectedItems.OfType<DesignerItem>().Distinct().ToList())
            {
                if (DesignerCanvas.UseRasterFang)
                {
                    Canvas.SetLeft(item, Math.Round(Left(item) / 25, 0) * 25);
                    Canvas.SetTop(item, Math.Round(Top(item) / 25, 0) * 25);
                }
                DesignerItem_Block blockItem = item as DesignerItem_Block;
                if (blockItem != null && blockItem.block != null)
                {
                    blockItem.block.MetaInfo.PosX = (ushort)Canvas.GetLeft(item);
                    blockItem.block.MetaInfo.PosY = (ushort)Canvas.GetTop(item);
                }
            }
        }
    }
}
