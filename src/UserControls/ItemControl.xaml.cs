/*
 * Forwards double-clicks and right-button releases caught by the drag thumb to the first visual
 * child of the content presenter, so the hosted content still receives them. It also exposes a
 * TemplatedContent dependency property that defaults to null.
 */
using DiagramDesigner.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DiagramDesigner.UserControls
{
    public partial class ItemControl : UserControl
    {
        public ItemControl()
        {
            InitializeComponent();

            // Both mouse events share one handler, which re-raises whichever one fired.
            PartDragThumb.MouseDoubleClick += PartDragThumbOnMouseEvent;
            PartDragThumb.MouseRightButtonUp += PartDragThumbOnMouseEvent;
        }

        public static readonly DependencyProperty TemplatedContentProperty =
            DependencyProperty.Register("TemplatedContent", typeof (object), typeof (ItemControl), new PropertyMetadata(null));

        public object TemplatedContent
        {
            get { return GetValue(TemplatedContentProperty); }
            set { SetValue(TemplatedContentProperty, value); }
        }

        /// <summary>
        /// Only the child at index 0 is checked, not deeper descendants; this returns null when
        /// there are no visual children or the child is not a UIElement.
        /// </summary>
        private UIElement FindFirstChild(FrameworkElement element)
        {
            if (VisualTreeHelper.GetChildrenCount(element) > 0)
            {
                return VisualTreeHelper.GetChild(element, 0) as UIElement;
            }
            return null;
        }

        private void PartDragThumbOnMouseEvent(object sender, MouseButtonEventArgs e)
        {
            var firstChild = FindFirstChild(PartContentPresenter);
            if (firstChild != null)
            {
                // The same event args are re-raised, so the child sees the original routed event
                // and its button data.
                firstChild.RaiseEvent(e);
            }
        }
    }
}
