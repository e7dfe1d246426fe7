/*
 * Edits a umsrDT value: the control creates its own instance, binds itself to it once loaded, and
 * exposes its int32 field as Int32Wert.
 */
using DiagramDesigner.block;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DiagramDesigner.block
{
    /// <summary>
    /// Interaction logic for DTIEditControl.xaml
    /// </summary>
    public partial class DTIEditControl : UserControl
    {
        /// <summary>
        /// Reassigning this after Loaded leaves DataContext pointing at the earlier instance.
        /// </summary>
        public umsr50_API.Converter.umsrDT umsrDT { get; set; } = new umsr50_API.Converter.umsrDT();

        public int Int32Wert
        {
            get
            {
                return this.umsrDT.umsrDTValue_int32;
            }
            set
            {
                this.umsrDT.umsrDTValue_int32 = value;
            }

        }

        public DTIEditControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // XAML bindings resolve against umsrDT only from Loaded onward.
            this.DataContext = this.umsrDT;

        }
    }
}
