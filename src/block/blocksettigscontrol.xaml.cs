/*
 * Builds the settings panel for the umsrBlock in the DataContext. It makes one row per settable
 * input: a checkbox for a digital bit, a clickable time display, a numeric box or a text box, each
 * bound to the block. A row is disabled when the input is driven by another block or by a
 * set-switch item. The block's ParamBitField goes into a property grid with non-admin access.
 * BoolToDigiStateInBitPos1Converter maps each checkbox to one bit of DigiStateIn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using umsr50_API.Converter;
using umsr50_API.Blocks;
using umsr50_GUITools;
using umsr50_API.Config;
using umsr50_API.Blocks.Designer;
using PropertyTools.Wpf;
using System.Windows.Controls.Primitives;

namespace DiagramDesigner.block
{
    /// <summary>
    /// Interaction logic for BlockSettigsControl.xaml
    /// </summary>
    public partial class BlockSettigsControl : UserControl
    {
        /// <summary>
        /// White with alpha 0x99, so the row labels are dimmed.
        /// </summary>
        SolidColorBrush tbforeground = new SolidColorBrush(Color.FromArgb(0x99, 0xff, 0xff, 0xff));
        
        /// <summary>
        /// Holds the block the rows were built for; Currentblock_InConnectionChange reads it again
        /// later.
        /// </summary>
        private umsrBlock currentblock;
        public BlockSettigsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds every row whenever the DataContext changes. Anything other than an umsrBlock
        /// hides the control.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext == null || !(this.DataContext is umsrBlock))
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }
            this.Visibility = Visibility.Visible;
            currentblock = DataContext as umsrBlock;
            if (currentblock is SwitchBlock) {
                ParamItemsCtr.ItemsSource = null;
                // The parameter grid of a block shown before is hidden and cleared too.
                propGrid.DataContext = null;
                propGrid.Visibility = Visibility.Collapsed;
                return;
            }

            // With no device, the method returns before rebuilding, and the rows shown earlier
            // stay in place.
            if(currentblock.Device == null)
            {
                return;
            }

            List<StackPanel> pl = new List<StackPanel>();
            // Set-switch items on the same device that target this block; their ValSel names the
            // input they drive.
            List<SwitchBlock> switchitems = (from b in currentblock.Device.DesignerItems where b.BlockId == currentblock.Id && b.IsSetSwitchBlock select b).ToList();
            double fsize = 11;
            if (currentblock != null)
            {
                // Only inputs with CanInSet get a row.
                foreach (umsrBlockConnection con in (from b in currentblock.InConnectionList where b.CanInSet select b))
                {
                    // The connection is stored in Tag so Currentblock_InConnectionChange can find
                    // it again.
                    StackPanel sp = new StackPanel() { Orientation = Orientation.Horizontal ,Tag = con};
                    TextBlock tb = new TextBlock() { Text = con.Label, Width = 100,Foreground =tbforeground,FontSize = fsize };
                    sp.Children.Add(tb);

                    if (con.DataType == BlockConnectionDataTyp.DigiIO)
                    {
                        CheckBox chkbox = new CheckBox();
                        // The path is relative to the DataContext, which is the block.
                        Binding bdgstate = new Binding("DigiStateIn");
                        bdgstate.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                        bdgstate.Mode = BindingMode.TwoWay;
                        // Each checkbox owns one bit of the 16-bit DigiStateIn: InIndex 2 gives
                        // mask 0x04.
                        bdgstate.Converter = new BoolToDigiStateInBitPos1Converter() { bitmsk = (ushort)(1 << con.InIndex) ,cblock = currentblock };
                        chkbox.SetBinding(ToggleButton.IsCheckedProperty, bdgstate);
                        sp.Children.Add(chkbox);
                    } else if (con.DataType == BlockConnectionDataTyp.DtValue) {
                        TextBlock tbdt = new TextBlock() { FontSize = fsize };
                        // The negative margin pulls the time text left into the 100-wide label
                        // column.
                        tbdt.Margin = new Thickness(-50, 0, 0, 0);
                        if (con.BindingVar != null && con.BindingVar.Length > 0)
                        {
                            Binding b = new Binding(con.BindingVar);
                            b.Mode = BindingMode.OneWay;
                            tbdt.SetBinding(TextBlock.TextProperty, b);
                            // Tag is bound to the raw value behind the display text: for a
                            // BindingVar of "X_text" the path is "X". EditDTValue writes Tag, and
                            // the two-way binding pushes it to the block.
                            Binding b1 = new Binding(con.BindingVar.Replace("_text", ""));
                            b1.Mode = BindingMode.TwoWay;
                            b1.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            tbdt.SetBinding(TextBlock.TagProperty, b1);
                            tbdt.MouseDown += EditDTValue;
                            tbdt.ToolTip = "Klicken um den Schalt-Zeit-Wert anzupassen";
                        }
                        sp.Children.Add(tbdt);
                    }
                    else if (con.DataType == BlockConnectionDataTyp.Int32)
                    {
                        NumTextBox txb = new NumTextBox() { Width = 90, FontSize = fsize};
                        if (con.BindingVar != null && con.BindingVar.Length > 0)
                        {
                            Binding bd = new Binding(con.BindingVar);
                            bd.Mode = BindingMode.TwoWay;
                            // Integer input is written back only when the box loses focus.
                            bd.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                            txb.SetBinding(TextBox.TextProperty, bd);
                        }
                        sp.Children.Add(txb);
                    } else
                    {
                        TextBox txb = new TextBox() { Width = 90, FontSize = fsize };
                        if (con.BindingVar != null && con.BindingVar.Length > 0)
                        {
                            Binding bd = new Binding(con.BindingVar);
                            bd.Mode = BindingMode.TwoWay;
                            // Free-text input is written back on every keystroke.
                            bd.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                            txb.SetBinding(TextBox.TextProperty, bd);
                        }
                        sp.Children.Add(txb);
                    }
                    pl.Add(sp);
                    
                    // A non-time input is locked when another block feeds it (BlockId is not
                    // NotConnected) or a set-switch item selects its index.
                    if(con.DataType != BlockConnectionDataTyp.DtValue) { 
                        if (con.BlockId != InConnections.NotConnected || switchitems != null && switchitems.Where(b => b.ValSel == con.InIndex).Count() > 0)
                        {
                            sp.IsEnabled = false;
                        }
                    }

                    // IsEnabled then follows the connection object's HasNoConnection flag,
                    // one-way.
                    var b2 = new Binding(con.BindingConnectionVar + ".HasNoConnection");
                    b2.Mode = BindingMode.OneWay;
                    sp.SetBinding(StackPanel.IsEnabledProperty, b2);

                }

                if (currentblock.ParamBitField != null)
                {
                    // The false argument denies admin access, so admin-restricted parameters show
                    // the permission label.
                    propGrid.ControlFactory = new CustomPropertyGridControlFactory(false);
                    propGrid.Operator = new CustomPropertyGridOperator();
                    propGrid.DataContext = currentblock.ParamBitField;
                    propGrid.Visibility = Visibility.Visible;
                    
                }
                else
                {
                    propGrid.DataContext = null;
                    propGrid.Visibility = Visibility.Collapsed;
                }
                // Assigned once all rows are built, so the list is shown in one update.
                ParamItemsCtr.ItemsSource = pl;
                return;
             }
           
        }

        /// <summary>
        /// Opens a modal DTEditWindow with the int held in Tag; Tag must contain a boxed int or the
        /// cast throws. Only a true dialog result writes the edited value back to Tag, and the Tag
        /// binding passes it to the block. Cancel leaves the value unchanged.
        /// </summary>
        private void EditDTValue(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            if (tb == null || tb.Tag == null) {
                return;
            }
            int val = (int)tb.Tag;
            var t = new DTEditWindow();
            t.dtwert = val;
            var res =t.ShowDialog();
            if(!res.HasValue || res.Value == false)
            {
                return;
            }
            tb.Tag = t.dtwert;
        }

       
        /// <summary>
        /// Recomputes the enabled state of every row with the same rule used when the rows were
        /// built: a row is disabled if its input is connected or a set-switch item selects its
        /// InIndex, and enabled otherwise. Rows without a connection in Tag are skipped.
        /// ItemsSource and the block's Device must be non-null.
        /// </summary>
        private void Currentblock_InConnectionChange()
        {
            
            List<StackPanel> sl = ParamItemsCtr.ItemsSource.OfType<StackPanel>().ToList();
            List<SwitchBlock> switchitems = (from b in currentblock.Device.DesignerItems where b.BlockId == currentblock.Id && b.IsSetSwitchBlock select b).ToList();

            foreach (StackPanel s in sl)
            {
                var con = s.Tag as umsrBlockConnection;
                if (con != null)
                {
                    if (con.BlockId != InConnections.NotConnected || switchitems != null && switchitems.Where(b => b.ValSel == con.InIndex).Count() > 0)
                    {
                        s.IsEnabled = false;
                    }
                    else
                    {
                        s.IsEnabled = true;
                    }
                }
            }
           
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
        }
    }

    

    /// <summary>
    /// Maps one bit of the block's 16-bit DigiStateIn to a checkbox state and back.
    /// </summary>
    public class BoolToDigiStateInBitPos1Converter : IValueConverter
    {
        /// <summary>
        /// The block whose current DigiStateIn is merged with the new bit in ConvertBack.
        /// </summary>
        public umsrBlock cblock;
        public ushort bitmsk = 0x01;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null && !(value is ushort))
                return false;
            // DigiStateIn 0x05 with mask 0x04 gives 0x04, which is greater than 0, so true; with
            // mask 0x02 it gives false.
            return (((ushort)value & bitmsk) > 0);
            
        }

        /// <summary>
        /// Returns the whole new DigiStateIn, not only the bit, so the other bits survive the
        /// write. For a state of 0x05, checking mask 0x02 gives 0x07, and unchecking mask 0x04
        /// gives 0x01.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null && !(value is bool))
                return 0;
            bool chec = (bool)value;
            ushort val = cblock.DigiStateIn;
            if (cblock != null)
            {
                if (chec) {
                    val |= bitmsk;
                } else {
                    val &= (ushort)~bitmsk; 
                }
            }
            return val;
        }
    }

}
