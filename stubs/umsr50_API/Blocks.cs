// Stand-in for the device vendor's umsr50_API (not available): the function blocks of one
// device's program and their in/out connections, an in-memory model written from the callers in src/.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using umsr50_API.Blocks.Designer;
using umsr50_API.Config;
using umsr50_API.Converter;
using umsr50_API.umsrSystem;

namespace umsr50_API.Blocks
{
    public enum UMSR_BLOCKFUNCTION_CODE : byte
    {
        None = 0,
        UND = 1,        // logic AND: Logic in/out, one inverted output; ext = number of inputs (2..8)
        ZEITGLIED = 2,  // timer: logical in/out, DtValue time input, Int32 rest time; has parameters
        ADDITION = 3,   // Analog in/out
        ZAEHLER = 4,    // counter: edge inputs, Int32 preset and value, impulse output
        DIGITAL_IO = 5, // DigiIO outputs set from DigiStateIn, logical inputs of the terminal
        KAMERA = 6,     // camera output
    }

    public enum BlockCodes { NotUsed, FunctionBlock, InfoBlock }

    /// <summary>Logic and logical are two names of one logic type.</summary>
    public enum BlockConnectionDataTyp { Logic, logical = Logic, camera, DigiIO, DtValue, Int32, Analog }

    /// <summary>
    /// Where an input is wired: CONSTVALUE_0 = not wired (its own set value is used), OUTPUT_n = the
    /// output with InIndex n of the source block. For a set switch item, n names the target input.
    /// </summary>
    public enum PORTMODE : byte { CONSTVALUE_0 = 0, OUTPUT_1, OUTPUT_2, OUTPUT_3, OUTPUT_4, OUTPUT_5, OUTPUT_6, OUTPUT_7, OUTPUT_8 }

    public static class InConnections
    {
        public const byte NotConnected = 255;
    }

    public class BlockMetaInfo
    {
        public int BlattNummer { get; set; }
        public int PosX { get; set; }
        public int PosY { get; set; }
        /// <summary>Bit n-1 set: the wire into input n is shown as a label.</summary>
        public uint Property { get; set; }
        public bool ShowConnectionLabel { get; set; } = true;
    }

    /// <summary>
    /// One input or output of a block. It holds its value (for an input: its own set value, used
    /// while nothing drives it). The typed value properties are views of that one value, for the
    /// bindings that BindingVar names.
    /// </summary>
    public class umsrBlockConnection : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        internal readonly umsrBlock Owner;
        private double _value;

        public umsrBlockConnection(umsrBlock owner, bool isIn, byte inIndex, string label, BlockConnectionDataTyp type, string desc = "")
        {
            Owner = owner;
            IsIn = isIn;
            InIndex = inIndex;
            Label = label;
            DataType = type;
            Desc = desc;
            string list = isIn ? "InConnectionList" : "OutConnectionList";
            BindingConnectionVar = string.Format("{0}[{1}]", list, inIndex - 1);
            string prop;
            switch (type)
            {
                case BlockConnectionDataTyp.DtValue: prop = "DtValue_text"; break;
                case BlockConnectionDataTyp.Analog: prop = "FloatValue"; break;
                case BlockConnectionDataTyp.DigiIO: prop = "BoolValue"; break;
                case BlockConnectionDataTyp.camera: prop = null; break;
                default: prop = "IntValue"; break; // Int32, and 0/1 for Logic/logical
            }
            BindingVar = prop == null ? "" : BindingConnectionVar + "." + prop;
        }

        public bool IsIn { get; }
        public byte InIndex { get; }
        public string Label { get; }
        public string Desc { get; }
        public string DescXAML { get { return SecurityElement.Escape(Desc ?? ""); } }
        public BlockConnectionDataTyp DataType { get; }
        public string DataTypeText
        {
            get
            {
                switch (DataType)
                {
                    case BlockConnectionDataTyp.Logic: return "Digital";
                    case BlockConnectionDataTyp.DigiIO: return "DigiIO";
                    case BlockConnectionDataTyp.DtValue: return "Zeit";
                    case BlockConnectionDataTyp.Int32: return "Int32";
                    case BlockConnectionDataTyp.camera: return "Kamera";
                    default: return "Analog";
                }
            }
        }
        internal bool IsLogic
        {
            get { return DataType == BlockConnectionDataTyp.Logic || DataType == BlockConnectionDataTyp.DigiIO; }
        }
        public bool CanInSet { get; internal set; }
        public string BindingVar { get; }
        public string BindingConnectionVar { get; }
        public bool RisingEdgeIn { get; internal set; }
        public bool FallingEdgeIn { get; internal set; }
        public bool IsNot { get; internal set; }
        public bool ImpulsOut { get; internal set; }
        public bool ShowDiagramLine { get; set; } = true;

        /// <summary>Source block id (NotConnected when the input is not wired).</summary>
        public byte BlockId { get; internal set; } = InConnections.NotConnected;
        /// <summary>InIndex of the source block's output (0 when not wired).</summary>
        public byte ValSel { get; internal set; }

        /// <summary>False while another block or a set switch item drives this input.</summary>
        public bool HasNoConnection
        {
            get { return BlockId == InConnections.NotConnected && DrivingSwitch == null; }
        }

        /// <summary>The set switch item that drives this input, if any.</summary>
        internal SwitchBlock DrivingSwitch
        {
            get
            {
                if (!IsIn || Owner is SwitchBlock || Owner.Device == null) return null;
                return Owner.Device.DesignerItems.FirstOrDefault(s => s.IsSetSwitchBlock && s.BlockId == Owner.Id && s.ValSel == InIndex);
            }
        }

        /// <summary>The value held here (a DigiIO input keeps it in its bit of the block's DigiStateIn).</summary>
        internal double Raw
        {
            get
            {
                if (IsIn && DataType == BlockConnectionDataTyp.DigiIO) return (Owner.DigiStateIn >> InIndex) & 1;
                return _value;
            }
            set
            {
                if (IsIn && DataType == BlockConnectionDataTyp.DigiIO)
                {
                    ushort msk = (ushort)(1 << InIndex);
                    Owner.DigiStateIn = (ushort)(value != 0 ? Owner.DigiStateIn | msk : Owner.DigiStateIn & ~msk);
                    return;
                }
                if (IsLogic) value = value != 0 ? 1 : 0;
                _value = value;
                NotifyValue();
            }
        }

        public bool BoolValue { get { return Raw != 0; } set { Raw = value ? 1 : 0; } }
        public int IntValue { get { return (int)Raw; } set { Raw = value; } }
        public float FloatValue { get { return (float)Raw; } set { Raw = value; } }
        public int DtValue { get { return (int)Raw; } set { Raw = value; } }
        public string DtValue_text { get { return umsrDT.ToText(DtValue); } }

        internal void NotifyValue()
        {
            foreach (string n in new[] { "BoolValue", "IntValue", "FloatValue", "DtValue", "DtValue_text" })
                OnPropertyChanged(n);
        }

        internal void NotifyConnection()
        {
            OnPropertyChanged("BlockId");
            OnPropertyChanged("ValSel");
            OnPropertyChanged("HasNoConnection");
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", Label, InIndex);
        }
    }

    /// <summary>A function block of the device's program.</summary>
    public class umsrBlock : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>New data was read from the device (raised by BlockList.UpdateBlockData, on its thread).</summary>
        public event Action DataChanged;

        private byte _id;
        private string _label = "";
        private ushort _digiStateIn;
        internal string FunctionName = "";
        internal string FunctionDesc = "";

        public umsrBlock(umsrDevice device, byte id, UMSR_BLOCKFUNCTION_CODE code)
        {
            Device = device;
            _id = id;
            FunctionCode = code;
        }

        public umsrDevice Device { get; internal set; }
        public byte Id
        {
            get { return _id; }
            internal set { _id = value; OnPropertyChanged("Id"); OnPropertyChanged("NameIdText"); OnPropertyChanged("NameOrIdText"); OnPropertyChanged("ToolTipTitel"); }
        }
        public UMSR_BLOCKFUNCTION_CODE FunctionCode { get; }
        public virtual BlockCodes BlockCode
        {
            get { return FunctionCode == UMSR_BLOCKFUNCTION_CODE.None ? BlockCodes.NotUsed : BlockCodes.FunctionBlock; }
        }
        /// <summary>True while the block is in its device's BlockList.</summary>
        public bool IsBlockUse { get; internal set; }
        public BlockMetaInfo MetaInfo { get; } = new BlockMetaInfo();
        public List<umsrBlockConnection> InConnectionList { get; } = new List<umsrBlockConnection>();
        public List<umsrBlockConnection> OutConnectionList { get; } = new List<umsrBlockConnection>();
        /// <summary>The block's parameters (an object for the property grid), null when it has none.</summary>
        public object ParamBitField { get; internal set; }

        public string Label
        {
            get { return _label; }
            set { _label = value ?? ""; OnPropertyChanged("Label"); OnPropertyChanged("NameOrIdText"); }
        }
        public string NameIdText { get { return string.Format("{0} {1}", FunctionName, Id); } }
        public string NameOrIdText { get { return _label.Length > 0 ? _label : NameIdText; } }
        public string ToolTipTitel { get { return NameIdText; } }
        public string ToolTipDesc { get { return FunctionDesc; } }

        /// <summary>One bit per DigiIO input: bit n is the set state of the input with InIndex n.</summary>
        public ushort DigiStateIn
        {
            get { return _digiStateIn; }
            set
            {
                _digiStateIn = value;
                OnPropertyChanged("DigiStateIn");
                foreach (var c in InConnectionList.Where(c => c.DataType == BlockConnectionDataTyp.DigiIO)) c.NotifyValue();
            }
        }

        public override string ToString()
        {
            return NameOrIdText;
        }

        internal umsrBlockConnection In(int inIndex)
        {
            return InConnectionList.FirstOrDefault(c => c.InIndex == inIndex);
        }

        internal umsrBlockConnection Out(int inIndex)
        {
            return OutConnectionList.FirstOrDefault(c => c.InIndex == inIndex);
        }

        /// <summary>
        /// The value an input sees: the output it is wired to, else the set switch item driving it,
        /// else its own set value.
        /// </summary>
        internal double InValue(umsrBlockConnection c)
        {
            if (c == null) return 0;
            if (c.BlockId != InConnections.NotConnected)
            {
                umsrBlock src = Device?.BlockList.FirstOrDefault(b => b.Id == c.BlockId);
                return src?.Out(c.ValSel)?.Raw ?? 0;
            }
            SwitchBlock sw = c.DrivingSwitch;
            if (sw != null) return sw.OutConnectionList[0].Raw;
            return c.Raw;
        }

        public void GetConValue(int inIndex, ref bool value)
        {
            value = (Out(inIndex)?.Raw ?? 0) != 0;
        }

        public void GetConValue(int inIndex, ref float value)
        {
            value = (float)(Out(inIndex)?.Raw ?? 0);
        }

        /// <summary>"On"/"Off" for a logic output, else the number as text.</summary>
        public string GetConValueText(int inIndex)
        {
            umsrBlockConnection c = Out(inIndex);
            if (c == null) return "";
            return ValueText(c, c.Raw);
        }

        internal static string ValueText(umsrBlockConnection c, double v)
        {
            if (c.IsLogic) return v != 0 ? "On" : "Off";
            if (c.DataType == BlockConnectionDataTyp.Analog) return ((float)v).ToString("0.###");
            return ((int)v).ToString();
        }

        public void GetInConValue(int inIndex, ref bool value)
        {
            value = InValue(In(inIndex)) != 0;
        }

        public void GetInConValue(int inIndex, ref float value)
        {
            value = (float)InValue(In(inIndex));
        }

        public float GetInConValue(int inIndex)
        {
            return (float)InValue(In(inIndex));
        }

        public string GetOutLabel(int inIndex)
        {
            return Out(inIndex)?.Label ?? "";
        }

        public string GetInLabel(int inIndex)
        {
            return In(inIndex)?.Label ?? "";
        }

        /// <summary>
        /// Wires input inIndex to output (int)mode of block blockId; NotConnected (or CONSTVALUE_0)
        /// unwires it, so it uses its own set value again.
        /// </summary>
        public void SetInToBlock(int inIndex, byte blockId, PORTMODE mode)
        {
            umsrBlockConnection c = In(inIndex);
            if (c == null) return;
            bool free = blockId == InConnections.NotConnected || mode == PORTMODE.CONSTVALUE_0;
            c.BlockId = free ? InConnections.NotConnected : blockId;
            c.ValSel = free ? (byte)0 : (byte)mode;
            c.NotifyConnection();
            c.NotifyValue();
            OnInConnectionChange();
        }

        /// <summary>Tells the listeners that the wiring of the inputs changed.</summary>
        public void OnInConnectionChange()
        {
            foreach (var c in InConnectionList) c.NotifyConnection();
        }

        /// <summary>
        /// Takes the lowest id that no other block of the device uses; false when all
        /// umsrDevice.MaxBlocks ids are taken.
        /// </summary>
        public bool InitNewBlock()
        {
            if (Device == null) return false;
            for (int id = 1; id <= umsrDevice.MaxBlocks; id++)
            {
                if (!Device.BlockList.Any(b => b != this && b.Id == id))
                {
                    Id = (byte)id;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Would write the block's meta data (label, position, sheet) to the device. No device is
        /// reached here: the data stays in this in-memory model.
        /// </summary>
        public void WriteMetaParameter()
        {
        }

        internal void RaiseDataChanged()
        {
            DataChanged?.Invoke();
        }

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        protected void OnPropertyChanged(string name)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(name));
        }
    }

    public enum TimerModus { Einschaltverzoegerung, Ausschaltverzoegerung, Impuls }

    /// <summary>Parameters of a ZEITGLIED block (its ParamBitField).</summary>
    public class ZeitgliedParameter
    {
        public TimerModus Modus { get; set; }
        public bool Remanent { get; set; }
        [Admin(AdminLevel.Service)]
        public int Aufloesung_ms { get; set; } = 100;
        /// <summary>The device keeps 4 history channels, one bit each.</summary>
        [Array(4)]
        public ushort HistoryMaske { get; set; }
        [ReadOnly(true)]
        public int Version { get; set; } = 1;
    }

    public static class umsrBlockFactory
    {
        /// <summary>Builds a block of the function code with its inputs and outputs.</summary>
        public static umsrBlock GetBlock(umsrDevice device, byte id, UMSR_BLOCKFUNCTION_CODE code, byte ext)
        {
            umsrBlock b = new umsrBlock(device, id, code);
            switch (code)
            {
                case UMSR_BLOCKFUNCTION_CODE.UND:
                    Def(b, "UND", "Logisches UND der Eingänge");
                    int n = Math.Max(2, Math.Min(8, (int)ext));
                    for (int i = 1; i <= n; i++) In(b, "E" + i, BlockConnectionDataTyp.Logic, true);
                    Out(b, "Q", BlockConnectionDataTyp.Logic);
                    Out(b, "Q neg", BlockConnectionDataTyp.Logic, "Q invertiert").IsNot = true;
                    break;
                case UMSR_BLOCKFUNCTION_CODE.ZEITGLIED:
                    Def(b, "Zeitglied", "Verzögert oder verlängert das Startsignal um die eingestellte Zeit");
                    In(b, "Start", BlockConnectionDataTyp.logical, false);
                    In(b, "Zeit", BlockConnectionDataTyp.DtValue, true, "Zeit in hh:mm:ss");
                    Out(b, "Q", BlockConnectionDataTyp.logical);
                    Out(b, "Restzeit", BlockConnectionDataTyp.Int32, "Restzeit in Sekunden");
                    b.ParamBitField = new ZeitgliedParameter();
                    break;
                case UMSR_BLOCKFUNCTION_CODE.ADDITION:
                    Def(b, "Addition", "Summe der Eingänge");
                    In(b, "A", BlockConnectionDataTyp.Analog, true);
                    In(b, "B", BlockConnectionDataTyp.Analog, true);
                    Out(b, "Summe", BlockConnectionDataTyp.Analog);
                    break;
                case UMSR_BLOCKFUNCTION_CODE.ZAEHLER:
                    Def(b, "Zähler", "Zählt steigende Flanken bis zum Sollwert");
                    In(b, "Takt", BlockConnectionDataTyp.Logic, false).RisingEdgeIn = true;
                    In(b, "Reset", BlockConnectionDataTyp.Logic, false, "Setzt bei fallender Flanke zurück").FallingEdgeIn = true;
                    In(b, "Sollwert", BlockConnectionDataTyp.Int32, true);
                    Out(b, "Wert", BlockConnectionDataTyp.Int32);
                    Out(b, "Erreicht", BlockConnectionDataTyp.Logic, "Impuls beim Erreichen des Sollwerts").ImpulsOut = true;
                    break;
                case UMSR_BLOCKFUNCTION_CODE.DIGITAL_IO:
                    Def(b, "Digital-IO", "Digitale Ein- und Ausgänge der Klemme");
                    for (int i = 1; i <= 4; i++) In(b, "DO" + i, BlockConnectionDataTyp.DigiIO, true);
                    Out(b, "DI1", BlockConnectionDataTyp.logical);
                    Out(b, "DI2", BlockConnectionDataTyp.logical);
                    break;
                case UMSR_BLOCKFUNCTION_CODE.KAMERA:
                    Def(b, "Kamera", "Nimmt bei steigender Flanke ein Bild auf");
                    In(b, "Auslösen", BlockConnectionDataTyp.Logic, false).RisingEdgeIn = true;
                    Out(b, "Bild", BlockConnectionDataTyp.camera);
                    break;
                default:
                    Def(b, "Leer", "");
                    break;
            }
            return b;
        }

        private static void Def(umsrBlock b, string name, string desc)
        {
            b.FunctionName = name;
            b.FunctionDesc = desc;
        }

        internal static umsrBlockConnection In(umsrBlock b, string label, BlockConnectionDataTyp type, bool canInSet, string desc = "")
        {
            var c = new umsrBlockConnection(b, true, (byte)(b.InConnectionList.Count + 1), label, type, desc) { CanInSet = canInSet };
            b.InConnectionList.Add(c);
            return c;
        }

        internal static umsrBlockConnection Out(umsrBlock b, string label, BlockConnectionDataTyp type, string desc = "")
        {
            var c = new umsrBlockConnection(b, false, (byte)(b.OutConnectionList.Count + 1), label, type, desc);
            b.OutConnectionList.Add(c);
            return c;
        }
    }
}
