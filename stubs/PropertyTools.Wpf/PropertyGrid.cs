// Stand-in for PropertyTools.Wpf (not served by NuGet): a small working property grid.
// SelectedObject builds one label/editor row per browsable property: the label from the
// Operator's display name, the editor from ControlFactory.CreateControl, bound to the object.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PropertyTools.Wpf
{
    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            "SelectedObject", typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).Build()));

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        public PropertyGridControlFactory ControlFactory { get; set; } = new PropertyGridControlFactory();
        public PropertyGridOperator Operator { get; set; } = new PropertyGridOperator();

        /// <summary>
        /// Builds a single flat two-column grid of label/editor rows, whereas PropertyTools groups
        /// properties by category into tabs and expanders, which this stub never does.
        /// </summary>
        private void Build()
        {
            var obj = SelectedObject;
            if (obj == null)
            {
                Content = null;
                return;
            }
            var g = new Grid { DataContext = obj };
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition());
            // PropertyControlFactoryOptions has no members in this stub, so CreateControl receives
            // no settings from it, unlike PropertyTools, whose factory reads editor settings from
            // these options.
            var options = new PropertyControlFactoryOptions();
            foreach (var pi in Operator.CreatePropertyItems(obj))
            {
                g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                int row = g.RowDefinitions.Count - 1;
                var label = new TextBlock { Text = pi.DisplayName, Margin = new Thickness(4, 2, 8, 2),
                    VerticalAlignment = VerticalAlignment.Center };
                Grid.SetRow(label, row);
                g.Children.Add(label);
                var editor = ControlFactory.CreateControl(pi, options);
                if (editor == null) continue;
                editor.Margin = new Thickness(0, 2, 4, 2);
                Grid.SetRow(editor, row);
                Grid.SetColumn(editor, 1);
                g.Children.Add(editor);
            }
            Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = g };
        }
    }

    public class PropertyItem
    {
        public PropertyDescriptor Descriptor { get; }
        public string DisplayName { get; set; }

        public PropertyItem(PropertyDescriptor descriptor)
        {
            Descriptor = descriptor;
            DisplayName = descriptor.DisplayName;
        }
    }

    public class PropertyControlFactoryOptions
    {
    }

    public class PropertyGridOperator
    {
        /// <summary>One item per browsable property of the instance, labelled by GetDisplayName.</summary>
        public virtual IEnumerable<PropertyItem> CreatePropertyItems(object instance)
        {
            var properties = TypeDescriptor.GetProperties(instance);
            foreach (PropertyDescriptor pd in properties)
            {
                if (!pd.IsBrowsable) continue;
                var pi = CreateCore(pd, properties);
                if (pi == null) continue;
                pi.DisplayName = GetDisplayName(pd, pd.ComponentType);
                yield return pi;
            }
        }

        protected virtual PropertyItem CreateCore(PropertyDescriptor pd, PropertyDescriptorCollection properties)
        {
            return new PropertyItem(pd);
        }

        protected virtual string GetDisplayName(PropertyDescriptor pd, Type declaringType)
        {
            return GetLocalizedString(pd.DisplayName, declaringType);
        }

        protected virtual string GetLocalizedString(string key, Type declaringType)
        {
            return key;
        }
    }

    public class PropertyGridControlFactory
    {
        public PropertyGridControlFactory()
        {
        }

        /// <summary>CheckBox for bool, ComboBox for an enum, TextBox otherwise, bound to the property.</summary>
        public virtual FrameworkElement CreateControl(PropertyItem pi, PropertyControlFactoryOptions options)
        {
            var pd = pi.Descriptor;
            var b = new Binding(pd.Name) { Mode = pd.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
            var t = Nullable.GetUnderlyingType(pd.PropertyType) ?? pd.PropertyType;
            if (t == typeof(bool))
            {
                var cb = new CheckBox { IsEnabled = !pd.IsReadOnly, VerticalAlignment = VerticalAlignment.Center };
                cb.SetBinding(CheckBox.IsCheckedProperty, b);
                return cb;
            }
            if (t.IsEnum)
            {
                var combo = new ComboBox { ItemsSource = Enum.GetValues(t), IsEnabled = !pd.IsReadOnly };
                combo.SetBinding(ComboBox.SelectedItemProperty, b);
                return combo;
            }
            var tb = new TextBox { IsReadOnly = pd.IsReadOnly };
            tb.SetBinding(TextBox.TextProperty, b);
            return tb;
        }
    }

    public static class PropertyDescriptorExtensions
    {
        public static T GetFirstAttributeOrDefault<T>(this PropertyDescriptor pd) where T : Attribute
        {
            return pd.Attributes.OfType<T>().FirstOrDefault();
        }
    }
}
