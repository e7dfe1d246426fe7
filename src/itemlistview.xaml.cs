/*
 * A ListView whose rows can be dragged out as copies and whose columns sort when their headers are
 * clicked. A left-button press records the pointer position. A later mouse move with the button
 * still held finds the row under the pointer, serializes its content to XAML and starts a copy
 * drag carrying that markup and ItemSize. Header clicks keep the last header and direction, so
 * repeated clicks on one header flip the sort on the list's default collection view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace DiagramDesigner
{
    /// <summary>
    /// ItemListView
    /// </summary>
    public partial class ItemListView : ListView
    {
        /// <summary>
        /// Null whenever no press is pending, which blocks a drag from starting.
        /// </summary>
        private Point? dragStartPoint;
        /// <summary>
        /// Together with m_LastDirection, remembers the previous header click so the next click on
        /// the same header can reverse the order.
        /// </summary>
        private GridViewColumnHeader m_LastHeaderClicked;
        private ListSortDirection m_LastDirection;

        private Size _ItemSize;
        public Size ItemSize
        {
            get
            {
                return _ItemSize;
            }
            set
            {
                _ItemSize = value;
            }
        }

        public ItemListView()
        {
            PreviewMouseLeftButtonDown += ItemListView_PreviewMouseLeftButtonDown;
            MouseMove += OnMouseMove;
            dragStartPoint = null;
            m_LastHeaderClicked = null;
            m_LastDirection = ListSortDirection.Ascending;

            // Every dragged row carries 80 by 80 as its DesiredSize unless a caller sets ItemSize
            // to something else.
            this.ItemSize = new Size(80, 80);
            InitializeComponent();
        }

        private void ItemListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passing null measures from the window root; no distance threshold is applied later.
            dragStartPoint = e.GetPosition(null);
        }

        protected void OnMouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Clearing here keeps a plain hover after the button is released from starting a drag.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                dragStartPoint = null;
            }
            if (dragStartPoint.HasValue)
            {
                // Returns null when the pointer is over empty space or a header, so no drag
                // starts.
                var listViewItem = FindAnchestor<ListViewItem>((DependencyObject)e.OriginalSource);
                if (listViewItem != null)
                {
                    // The drop target receives only markup, not the live content object.
                    var elementDropInfo = XamlWriter.Save(listViewItem.Content);
                    var dragObject = new DragObject();
                    dragObject.Xaml = elementDropInfo;
                    dragObject.DesiredSize = new Size(ItemSize.Width, ItemSize.Height);
                    // This call blocks until the drop finishes or is cancelled.
                    DragDrop.DoDragDrop(this, dragObject, DragDropEffects.Copy);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Checks the start element itself first, then each visual parent, and returns null after
        /// passing the root.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);

            return null;
        }

        /// <summary>
        /// Clicking A gives ascending, clicking A again gives descending, and a third click gives
        /// ascending; clicking B at any point gives ascending.
        /// </summary>
        public void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
                ListSortDirection direction = ListSortDirection.Ascending;
                // The Padding header is the filler area to the right of the last column.
                if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    if (headerClicked == m_LastHeaderClicked && m_LastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    try
                    {
                        // Works only for columns bound through DisplayMemberBinding; for any other
                        // column the sort is skipped, but the header and direction below are still
                        // recorded.
                        string bindingPath = (headerClicked.Column.DisplayMemberBinding as Binding).Path.Path;
                        SortColumns(this, bindingPath, direction);
                    }
                    catch (Exception)
                    {
                    }

                    if (m_LastHeaderClicked != null && m_LastHeaderClicked != headerClicked)
                    {
                        // Removes the previous header's template once a different header becomes
                        // the sort key.
                        m_LastHeaderClicked.Column.HeaderTemplate = null;
                    }
                    m_LastHeaderClicked = headerClicked;
                    m_LastDirection = direction;
                }
            }
            catch (Exception)
            {
            }
        }

        private void SortColumns(ListView lv, string sortBy, ListSortDirection direction)
        {
            try
            {
                // Sorting the default view reorders the display without changing the source
                // collection.
                ICollectionView dataView = CollectionViewSource.GetDefaultView(lv.ItemsSource);
                if (dataView != null)
                {
                    // Clearing first leaves exactly one sort key.
                    dataView.SortDescriptions.Clear();
                    dataView.SortDescriptions.Add(new SortDescription(sortBy, direction));
                    dataView.Refresh();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
