using System.Windows;
using umsr50_API.Blocks;

namespace DiagramDesigner
{
    /// <summary>
    /// Shows the settings panel of one block. The caller writes the block's parameters after the
    /// dialog closes.
    /// </summary>
    public partial class BlockSettingsWindow : Window
    {
        public BlockSettingsWindow()
        {
            InitializeComponent();
        }

        private umsrBlock _block;
        public umsrBlock block
        {
            get { return _block; }
            set
            {
                _block = value;
                settingsCtrl.DataContext = value;
            }
        }

        public bool CanTypEdit { get; set; }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
