using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DiagramDesigner
{
    /// <summary>
    /// Body of a block item: a dark box with the block's name. Its DataContext is the umsrBlock.
    /// It takes no mouse input, so clicks and drags reach the item's drag thumb beneath.
    /// </summary>
    public class BlockItemControl : Border
    {
        public BlockItemControl()
        {
            Background = new SolidColorBrush(Color.FromRgb(0x3C, 0x3C, 0x46));
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            CornerRadius = new CornerRadius(3);
            Padding = new Thickness(8, 2, 8, 2);
            IsHitTestVisible = false;
            TextBlock name = new TextBlock
            {
                Foreground = Brushes.White,
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
            };
            name.SetBinding(TextBlock.TextProperty, new Binding("NameIdText") { Mode = BindingMode.OneWay });
            Child = name;
        }
    }
}
