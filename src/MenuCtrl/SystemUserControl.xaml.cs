/*
 * Code-behind for a system settings panel whose save button asks the device object bound as its
 * data context to write its data.
 */
namespace DiagramDesigner.MenuCtrl
{
    using System.Windows;
    using System.Windows.Controls;
    using umsr50_API.umsrSystem;

    /// <summary>
    /// 系统设置自定义用户控件的交互式操作逻辑
    /// </summary>
    public partial class SystemUserControl : UserControl
    {
        #region 构造和初始化

        /// <summary>
        /// 构造函数
        /// </summary>
        public SystemUserControl()
        {
            InitializeComponent();
        }

        #endregion

        #region 初始化加载和关闭释放

        /// <summary>
        /// 加载用户控件的时候触发
        /// </summary>
        /// <param name="sender">事件的发送对象</param>
        /// <param name="e">事件参数</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        private void ReStartConfig_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // The cast uses as, so a data context that is missing or is not a umsrDevice yields
            // null, and the click then does nothing instead of throwing.
            umsrDevice device = this.DataContext as umsrDevice;
            if (device != null)
            {
                // Both flag arguments are fixed literals, so every save makes the same write call.
                device.WriteDeviceData(false,true);
            }
        }
    }
}
