using System;
using System.Windows;
using System.Windows.Data;

namespace DiagramDesigner.operation
{
    /// <summary>
    /// Live data and inputs of the canvas's current block. DataContext is the device; the panel's
    /// DataContext follows parent.SelectedBlock.
    /// </summary>
    public partial class OperationWindow : Window
    {
        public OperationWindow()
        {
            InitializeComponent();
        }

        private DesignerCanvas _parent;
        public DesignerCanvas parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                BlockPanel.SetBinding(FrameworkElement.DataContextProperty, new Binding("SelectedBlock") { Source = value });
            }
        }

        /// <summary>
        /// Releases the block (the chart stops sampling it) and tells the canvas, so its next
        /// command opens a new window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            BlockPanel.DataContext = null;
            if (_parent != null)
            {
                _parent.CloseOpertionWindow();
            }
        }
    }
}
