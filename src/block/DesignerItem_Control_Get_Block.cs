/*
 * Wraps a SwitchBlock as a designer item that reads a value, exposing the block's OutSet, integer,
 * float and format values under In* names for XAML binding. Every property casts this.block to
 * SwitchBlock, so the block must be one or each access throws. UpdateValues pushes change
 * notifications on the block and on this item so both sets of bindings refresh.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using umsr50_API.Converter;
using umsr50_API.Blocks.Designer;
using umsr50_API.Blocks;

namespace DiagramDesigner.block
{
    public class DesignerItem_Control_Get_Block : DesignerItem_Block
    {        
        static DesignerItem_Control_Get_Block()
        {
            // Makes WPF look for a default style keyed by this type, so the item gets its own
            // template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItem_Control_Get_Block), new FrameworkPropertyMetadata(typeof(DesignerItem_Control_Get_Block)));
        }
        public DesignerItemType DType { get { 
                return (this.block as SwitchBlock).DesignerTyp; 
            }
        }
        /// <summary>
        /// Both the block's property names and this item's wrapper names are raised, because XAML
        /// may bind to either.
        /// </summary>
        public override void UpdateValues()
        {
            OnPropertyChanged("InSet");
            (this.block as SwitchBlock).OnPropertyChanged(new PropertyChangedEventArgs("OutSet"));
            (this.block as SwitchBlock).OnPropertyChanged(new PropertyChangedEventArgs("IntValue"));
            (this.block as SwitchBlock).OnPropertyChanged(new PropertyChangedEventArgs("InIntValueFormat"));
            (this.block as SwitchBlock).OnPropertyChanged(new PropertyChangedEventArgs("InFloatValueFormat"));
            (this.block as SwitchBlock).OnPropertyChanged(new PropertyChangedEventArgs("FloatValue"));
            OnPropertyChanged("InIntValue");
            OnPropertyChanged("InIntValueFormat");
            OnPropertyChanged("InFloatValue");
            OnPropertyChanged("InFloatValueFormat");
        }
        /// <summary>
        /// Exposed as InSet here but stored in the block's OutSet flag.
        /// </summary>
        public bool InSet
        {
            get
            {
                return (this.block as SwitchBlock).OutSet;
            }
            set
            {
                (this.block as SwitchBlock).OutSet = value;
            }
        }
        /// <summary>
        /// The type of the first input connection; the block needs at least one input or this
        /// throws.
        /// </summary>
        public BlockConnectionDataTyp DataType
        {
            get
            {
                return (this.block as SwitchBlock).InConnectionList[0].DataType;
            }
        }
       
        public int InIntValue
        {
            get
            {
                return (this.block as SwitchBlock).IntValue;
            }
            set
            {
                (this.block as SwitchBlock).IntValue = value;
            }
        }

        public string InIntValueFormat
        {
           get
            {
                return (this.block as SwitchBlock).InIntValueFormat;
            }
        }

        public float InFloatValue
        {
            get
            {
                return (this.block as SwitchBlock).FloatValue;
            }
            set
            {
                (this.block as SwitchBlock).FloatValue = value;
            }
        }
        public string InFloatValueFormat
        {
            get
            {
                return (this.block as SwitchBlock).InFloatValueFormat;
            }
        }
    }

  
}
