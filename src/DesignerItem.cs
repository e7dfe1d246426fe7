using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DiagramDesigner
{
    /// <summary>
    /// Holder of an item's connectors (PART_ConnectorDecorator). It carries the item's showlabel,
    /// which the trigger of the generated connector template reads from its templated parent.
    /// </summary>
    public class ConnectorDecorator : Control
    {
        public static readonly DependencyProperty showlabelProperty =
            DependencyProperty.Register("showlabel", typeof(bool), typeof(ConnectorDecorator), new PropertyMetadata(true));

        public bool showlabel
        {
            get { return (bool)GetValue(showlabelProperty); }
            set { SetValue(showlabelProperty, value); }
        }
    }

    /// <summary>
    /// Base of every item on the DesignerCanvas. Its DataContext is the item itself, so the
    /// template, the connectors and dropped toolbox content bind the item's members.
    /// </summary>
    public class DesignerItem : ContentControl, ISelectable, INotifyPropertyChanged
    {
        static DesignerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItem), new FrameworkPropertyMetadata(typeof(DesignerItem)));
        }

        public DesignerItem()
        {
            DataContext = this;
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Fills the connector decorator of the template. Items without connectors leave it empty.
        /// </summary>
        public virtual void InsertConnectorTemplate(Control connectorDecorator)
        {
        }

        /// <summary>
        /// The connectors are built here, before the Loaded handlers of the connections search them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Control decorator = GetTemplateChild("PART_ConnectorDecorator") as Control;
            if (decorator != null)
            {
                InsertConnectorTemplate(decorator);
            }
        }

        /// <summary>
        /// Selects like a click on a connection: Ctrl or Shift toggles this item, a plain click on an
        /// unselected item makes it the only selected one. A right click keeps the selection. The
        /// event stays unhandled so the drag thumb still starts a drag.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            if (e.ChangedButton == MouseButton.Right)
            {
                return;
            }
            DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            if (designer == null)
            {
                return;
            }
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != ModifierKeys.None)
            {
                IsSelected = !IsSelected;
                if (IsSelected)
                {
                    designer.SelectedItems.Add(this);
                }
                else
                {
                    designer.SelectedItems.Remove(this);
                }
            }
            else if (!IsSelected)
            {
                foreach (ISelectable item in designer.SelectedItems)
                {
                    item.IsSelected = false;
                }
                designer.SelectedItems.Clear();
                IsSelected = true;
                designer.SelectedItems.Add(this);
            }
            // The canvas receives the shortcut keys only while it has the focus.
            designer.Focus();
        }
    }
}
