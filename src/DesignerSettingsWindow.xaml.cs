using System.Windows;
using umsr50_API.umsrSystem;

namespace DiagramDesigner
{
    /// <summary>
    /// Hosts the device settings panel; its Save writes the device data.
    /// </summary>
    public partial class DesignerSettingsWindow : Window
    {
        public DesignerSettingsWindow()
        {
            InitializeComponent();
        }

        private umsrDevice _umsr_device;
        public umsrDevice umsr_device
        {
            get { return _umsr_device; }
            set
            {
                _umsr_device = value;
                systemCtrl.DataContext = value;
            }
        }
    }
}
