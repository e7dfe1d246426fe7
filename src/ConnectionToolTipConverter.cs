using System;
using System.Globalization;
using System.Windows.Data;

namespace DiagramDesigner.blocks
{
    /// <summary>
    /// Tooltip text of a connection from its LabelText (the source output) and LabelToText (the
    /// target input).
    /// </summary>
    public class ConnectionToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format("von {0}\nnach {1}", values[0], values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
