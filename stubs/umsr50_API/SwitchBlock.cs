// Stand-in for the device vendor's umsr50_API (not available): the switch (designer) items of a
// device's program, an in-memory model written from the callers in src/.
using System.ComponentModel;
using System.Linq;
using umsr50_API.Converter;
using umsr50_API.umsrSystem;

namespace umsr50_API.Blocks.Designer
{
    /// <summary>
    /// Kinds of switch items. Sources (no input, output 1 feeds input ValSel of block BlockId):
    /// the events, timers, error monitors, VarToHistVisu and Block_Control_Set. Target (input 1 is
    /// fed by output ValSel of block BlockId): Block_Control_Get. ProgramComment has no connection.
    /// </summary>
    public enum DesignerItemType
    {
        ProgramComment,
        EventUMVir,
        EventVarChange,
        Timer200ms,
        Timer60s,
        MonDetectErrorBlockchange,
        MonDetectErrorSwitchConnection,
        MonDetectErrorUMVariablechange,
        VarToHistVisu,
        Block_Control_Set,
        Block_Control_Get,
    }

    /// <summary>A switch item on a sheet: sets an input of a block, or shows an output of one.</summary>
    public class SwitchBlock : umsrBlock
    {
        private byte _blockId = InConnections.NotConnected;
        private byte _valSel;
        private bool _showConnectionAsLabel;

        public SwitchBlock(umsrDevice device, byte id, DesignerItemType type)
            : base(device, id, UMSR_BLOCKFUNCTION_CODE.None)
        {
            DesignerTyp = type;
            switch (type)
            {
                case DesignerItemType.ProgramComment:
                    FunctionName = "Kommentar";
                    break;
                case DesignerItemType.Block_Control_Get:
                    FunctionName = "Anzeige";
                    umsrBlockFactory.In(this, "Wert", BlockConnectionDataTyp.Analog, false);
                    break;
                case DesignerItemType.Block_Control_Set:
                    FunctionName = "Schaltzeit";
                    umsrBlockFactory.Out(this, "Zeit", BlockConnectionDataTyp.DtValue);
                    break;
                case DesignerItemType.VarToHistVisu:
                    FunctionName = "Wert";
                    umsrBlockFactory.Out(this, "Wert", BlockConnectionDataTyp.Analog);
                    break;
                default: // events, timers, error monitors: a logic signal
                    FunctionName = type.ToString();
                    umsrBlockFactory.Out(this, "Ereignis", BlockConnectionDataTyp.Logic);
                    break;
            }
        }

        public override BlockCodes BlockCode { get { return BlockCodes.InfoBlock; } }
        public DesignerItemType DesignerTyp { get; }
        public bool IsControlBlock { get; set; }

        /// <summary>A source item: it has no input and its output sets an input of block BlockId.</summary>
        public bool IsSetSwitchBlock
        {
            get { return InConnectionList.Count == 0 && OutConnectionList.Count > 0; }
        }

        /// <summary>Source: the target block. Target: the source block. NotConnected when unwired.</summary>
        public byte BlockId { get { return _blockId; } }
        /// <summary>Source: InIndex of the target input. Target: InIndex of the source output.</summary>
        public byte ValSel { get { return _valSel; } }

        public bool ShowConnectionAsLabel
        {
            get { return _showConnectionAsLabel; }
            set { _showConnectionAsLabel = value; OnPropertyChanged("ShowConnectionAsLabel"); }
        }

        /// <summary>The connection that carries the item's value: output 1 (source) or input 1 (target).</summary>
        private umsrBlockConnection ValueCon
        {
            get { return IsSetSwitchBlock ? OutConnectionList[0] : InConnectionList.FirstOrDefault(); }
        }

        /// <summary>Source: its own value. Target: the value its input sees.</summary>
        private double Value
        {
            get
            {
                umsrBlockConnection c = ValueCon;
                if (c == null) return 0;
                return c.IsIn ? InValue(c) : c.Raw;
            }
            set
            {
                umsrBlockConnection c = ValueCon;
                if (c == null) return;
                c.Raw = value;
                NotifyValues();
                if (IsSetSwitchBlock) TargetInput?.NotifyValue();
            }
        }

        public bool OutSet { get { return Value != 0; } set { Value = value ? 1 : 0; } }
        public int IntValue { get { return (int)Value; } set { Value = value; } }
        public float FloatValue { get { return (float)Value; } set { Value = value; } }
        public string InIntValueFormat
        {
            get
            {
                umsrBlockConnection c = ValueCon;
                return c != null && c.DataType == BlockConnectionDataTyp.DtValue ? umsrDT.ToText(IntValue) : IntValue.ToString();
            }
        }
        public string InFloatValueFormat { get { return FloatValue.ToString("0.###"); } }

        private void NotifyValues()
        {
            foreach (string n in new[] { "OutSet", "IntValue", "FloatValue", "InIntValueFormat", "InFloatValueFormat" })
                OnPropertyChanged(n);
        }

        /// <summary>The input a source item drives, null when it drives none.</summary>
        private umsrBlockConnection TargetInput
        {
            get
            {
                if (!IsSetSwitchBlock || _blockId == InConnections.NotConnected || Device == null) return null;
                return Device.BlockList.FirstOrDefault(b => b.Id == _blockId)?.In(_valSel);
            }
        }

        /// <summary>
        /// Wires the item to block blockId: a source to its input (int)mode, a target from its
        /// output (int)mode. NotConnected (or CONSTVALUE_0) unwires it.
        /// </summary>
        public void SetConnection(byte blockId, PORTMODE mode)
        {
            umsrBlockConnection oldTarget = TargetInput;
            bool free = blockId == InConnections.NotConnected || mode == PORTMODE.CONSTVALUE_0;
            _blockId = free ? InConnections.NotConnected : blockId;
            _valSel = free ? (byte)0 : (byte)mode;
            if (!IsSetSwitchBlock && InConnectionList.Count > 0)
            {
                InConnectionList[0].BlockId = _blockId;
                InConnectionList[0].ValSel = _valSel;
                InConnectionList[0].NotifyConnection();
            }
            OnPropertyChanged("BlockId");
            OnPropertyChanged("ValSel");
            NotifyValues();
            NotifyTarget(oldTarget);
            NotifyTarget(TargetInput);
        }

        internal static void NotifyTarget(umsrBlockConnection input)
        {
            if (input == null) return;
            input.NotifyValue();
            input.Owner.OnInConnectionChange();
        }

        internal void NotifyTarget()
        {
            NotifyTarget(TargetInput);
        }

        public void RemoveConnection()
        {
            SetConnection(InConnections.NotConnected, PORTMODE.CONSTVALUE_0);
        }

        /// <summary>
        /// Would send a pulse on the item's output in the device. No device is reached here, and a
        /// pulse leaves no lasting value, so the in-memory model is unchanged.
        /// </summary>
        public void DoImpuls()
        {
        }
    }
}
