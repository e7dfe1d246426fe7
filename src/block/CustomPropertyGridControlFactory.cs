/*
 * Supplies the property-grid editor for each property and, unless the factory was built with admin
 * access, shows a notice label in place of the editor for properties whose AdminAttribute is not
 * AdminAttribute.AllAccess. Properties marked read-only get a one-way bound text display. All
 * other properties get the base editor inside a grid. The admin flag is fixed when the factory is
 * constructed, so one instance serves one access level.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using PropertyTools.Wpf;
using umsr50_API.Config;

namespace DiagramDesigner.block
{
    public class CustomPropertyGridControlFactory : PropertyGridControlFactory
    {
        /// <summary>
        /// Decides whether admin-restricted properties are editable; the constructor overwrites the
        /// false default.
        /// </summary>
        public bool IsAdmin { get; set; } = false;
        public CustomPropertyGridControlFactory(bool adminaccess) : base()
        {
            IsAdmin = adminaccess;
        }
        /// <summary>
        /// Order matters: the admin check runs first, then the read-only check, then the editable
        /// layout, so an admin-restricted read-only property still shows the permission label.
        /// </summary>
        public override FrameworkElement CreateControl(PropertyItem pi, PropertyControlFactoryOptions options)
        {

            try
            {
                // The base editor is built before any check, so it is created even when the label
                // or the read-only text block is returned instead.
                FrameworkElement fe = base.CreateControl(pi, options);
                // The attribute is looked up by type on the property descriptor and compared with
                // AllAccess; anything else needs IsAdmin to be true.
                if(((AdminAttribute)pi.Descriptor.Attributes[typeof(AdminAttribute)]) != AdminAttribute.AllAccess && this.IsAdmin == false)
                {
                    return new Label() { Content = "Keine Berechtigung zum Änder dieses Parameters.", Foreground = new SolidColorBrush(Colors.YellowGreen)};
                }
                var isreadonly =  (ReadOnlyAttribute)pi.Descriptor.Attributes[typeof(ReadOnlyAttribute)];
                // ReadOnlyAttribute needs both presence and IsReadOnly true; a ReadOnly(false)
                // attribute falls through to the editable layout.
                if (isreadonly != null && isreadonly.IsReadOnly)
                {
                    TextBlock rotb = new TextBlock();
                    // The path is the property name, resolved against the DataContext the text
                    // block inherits from the grid.
                    Binding b = new Binding(pi.Descriptor.Name);
                    b.Mode = BindingMode.OneWay;
                    // Builds property items with the base logic but shows raw property names and
                    // leaves lookup keys unlocalized.
                    rotb.SetBinding(TextBlock.TextProperty, b);
                    return rotb;
                }
                // The first column takes the remaining width by default, and the two Auto columns
                // added next size to their content.
                Grid g = new Grid()
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(),
                    }
                };
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                

                TextBox t = new TextBox();
                t.SetBinding(TextBox.TextProperty, new Binding(pi.Descriptor.Name));  
                // Only the base editor is placed in the grid, and it sits in column 0.
                g.Children.Add(fe);
                
                Grid.SetColumn(t, 1);

                return g;              
                
            }
            catch (Exception)
            {
                throw;
            }
            
        }


        /// <summary>
        /// Expects the button's Tag to hold the PropertyDescriptor and puts that property's
        /// DefaultValueAttribute value into the button's DataContext. A Tag that is not a
        /// descriptor does nothing.
        /// </summary>
        private void DefaultBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button b = sender as Button;
            var p = b.Tag as PropertyDescriptor;
            if(p != null)
            {
                var d = (DefaultValueAttribute)p.Attributes[typeof(DefaultValueAttribute)];
                b.DataContext = d.Value;
            }
        }

        /// <summary>
        /// Builds a horizontal row with a "..." button followed by a label that shows the current
        /// property value.
        /// </summary>
        protected virtual FrameworkElement CreateButtonControl(PropertyItem pi, PropertyControlFactoryOptions options)
        {
            StackPanel p = new StackPanel() { Orientation = Orientation.Horizontal };
            
            Button b = new Button();
            // The button's DataContext carries the property value, so a click handler can reach it
            // through sender.
            b.SetBinding(Button.DataContextProperty, new Binding(pi.Descriptor.Name));
            b.Content = "...";
            b.Padding = new Thickness(15,0,15,0);
            b.Click += B_Click;
            Label l = new Label();
            l.Margin = new Thickness(10,0,10,0);
             l.SetBinding(Label.ContentProperty, new Binding(pi.Descriptor.Name));

            p.Children.Add(b);
            p.Children.Add(l);


            return p;

        }

        private void B_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
