/*
 * Shows a dialog listing every entry of img_resource_tools.altimglist as a thumbnail with its path
 * as a caption. Clicking an entry stores its 1-based position in Imageindex and sets DialogResult
 * to true, which the caller reads after ShowDialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using umsr50_API.Converter;


namespace DiagramDesigner
{
    /// <summary>
    /// AlternateImageSelectWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AlternateImageSelectWindow : Window
    {
        /// <summary>
        /// Stays 0 unless an entry is clicked, so 0 means no image was chosen.
        /// </summary>
        public int Imageindex = 0;
        public AlternateImageSelectWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            int count = 1;
            foreach (string image_path in img_resource_tools.altimglist)
            {

                StackPanel sp = new StackPanel();
                sp.Margin = new Thickness(10);

                Image imgd = new Image();
                // Each list entry is read as a path inside the umsrWPFResource assembly and
                // also shown as the caption.
                imgd.Source = new BitmapImage(new Uri(string.Format("pack://application:,,,/umsrWPFResource;component/{0}", image_path)));
                imgd.Width = 50;

                sp.Children.Add(imgd);

                TextBlock tb = new TextBlock();
                tb.Text = image_path;
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.HorizontalAlignment = HorizontalAlignment.Center;

                sp.Children.Add(tb);

                sp.MouseLeftButtonDown += sp_MouseLeftButtonDown;

                // Post-increment gives the first entry 1, the second 2, matching list order.
                sp.Tag = count++;

                IamgesWP.Children.Add(sp);
            }


        }

        private void sp_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            StackPanel sp = sender as StackPanel;
            if (sp != null)
            {

                // Tag was set to a boxed int when the panel was built, so this cast unboxes the
                // position.
                this.Imageindex = (int)sp.Tag;
                // For a window opened with ShowDialog, setting this closes it and makes ShowDialog
                // return true.
                this.DialogResult = true;
            }
        }
    }
}
