using System.Windows;

namespace DiagramDesigner
{
    /// <summary>
    /// Edits a switch-time value. dtwert is set before ShowDialog; after OK (true) it holds the
    /// edited value, after Cancel it is unchanged.
    /// </summary>
    public partial class DTEditWindow : Window
    {
        public DTEditWindow()
        {
            InitializeComponent();
        }

        private int _dtwert;
        public int dtwert
        {
            get { return _dtwert; }
            set
            {
                _dtwert = value;
                dtEdit.Int32Wert = value;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            _dtwert = dtEdit.Int32Wert;
            DialogResult = true;
        }
    }
}
