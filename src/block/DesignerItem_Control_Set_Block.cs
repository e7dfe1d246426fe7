/*
 * Wraps a SwitchBlock as a designer item that sets a value, exposing its integer, float, time and
 * OutSet values plus a command that fires the block's impulse. Getters and setters pass straight
 * through to the block, cast on each call. UpdateValues raises the block's and this item's change
 * notifications so bindings re-read after the block changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using umsr50_API.Converter;
using umsr50_API.Blocks.Designer;
using umsr50_API.Blocks;

namespace DiagramDesigner.block
{
    public class DesignerItem_Control_Set_Block : DesignerItem_Block
    {        
        static DesignerItem_Control_Set_Block()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItem_Control_Set_Block), new FrameworkPropertyMetadata(typeof(DesignerItem_Control_Set_Block)));
        }
      
        public DesignerItemType DType { get { 
                return (this.block as SwitchBlock).DesignerTyp; 
            } 
        }
        
        /// <summary>
        /// Created on first access and cached, so every binding gets the same command object.
        /// </summary>
        ICommand _SwitchButtonCommand;
        public ICommand SwitchButtonCommand
        {
            get
            {
                // Runs SwitchOutConection and is enabled while CanExecute is true.
                return _SwitchButtonCommand ?? (_SwitchButtonCommand = new DesignerItemCommandHandler(() => SwitchOutConection(), () => CanExecute));
            }
        }
        public override void UpdateValues()
        {
            // The null check guards only the block notifications; this item's own notifications
            // are raised in any case.
            SwitchBlock s =  (this.block as SwitchBlock);
            if (s != null)
            {
                s.OnPropertyChanged(new PropertyChangedEventArgs("IntValue"));
                s.OnPropertyChanged(new PropertyChangedEventArgs("OutSet"));
                s.OnPropertyChanged(new PropertyChangedEventArgs("FloatValue"));
                s.OnPropertyChanged(new PropertyChangedEventArgs("InIntValueFormat"));
            }
            OnPropertyChanged("OutSet");
            OnPropertyChanged("InIntValue");
            OnPropertyChanged("InFloatValue");
            // InDtValue is raised as well, because it is derived from IntValue.
            OnPropertyChanged("InDtValue");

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

        /// <summary>
        /// One umsrDT instance is reused: each read copies the block's IntValue into it and returns
        /// that same object.
        /// </summary>
        umsrDT _InDtValue = new umsrDT();
        public umsrDT InDtValue
        {
            get
            {
                _InDtValue.umsrDTValue_int32 = (this.block as SwitchBlock).IntValue;
                return _InDtValue;
            }
            set
            {
               (this.block as SwitchBlock).IntValue = value.umsrDTValue_int32;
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
        /// <summary>
        /// Does nothing without a block; otherwise it triggers the block's impulse.
        /// </summary>
        public void SwitchOutConection()
        {
            if (this.block == null)
                return;
            (this.block as SwitchBlock).DoImpuls();            
        }
        public string test
        {
            get
            {
                return "AAAQ";
            }
        }
        /// <summary>
        /// The type of the first output connection; the block needs at least one output.
        /// </summary>
        public BlockConnectionDataTyp DataType
        {
            get
            {
                return (this.block as SwitchBlock).OutConnectionList[0].DataType;
            }
        }
        public bool OutSet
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
    }
}
