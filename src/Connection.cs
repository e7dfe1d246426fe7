/*
 * Represents one wire on the diagram canvas between an output of one block item and an input of
 * another, drawn as a routed polyline that shows live values. Each end is held twice: as a block
 * item plus a position (From/FromPos, To/ToPos) and as a Connector (Source, Sink), which is either
 * passed to a constructor or found by name in the item templates when the control loads. Setting
 * Source or Sink registers the connection with that connector and listens to its position. Any
 * move then re-runs UpdatePathGeometry, whose result sets PathGeometry and, from it, the anchor
 * angles and label position. UpdateValue pulls the block's current value, which the colour and
 * text properties expose to bindings through PropertyChanged.
 */
namespace DiagramDesigner
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Collections.Generic;
    using DiagramDesigner.block;
    using DiagramDesigner.blocks;

    public class Connection : Control, ISelectable, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first selection by ShowAdorner. Deselecting only hides it.
        /// Connection_Unloaded removes it from the adorner layer and clears this field, so the next
        /// selection builds a new one.
        /// </summary>
        private Adorner connectionAdorner;
        
        private bool _showAsLabel = false;

        /// <summary>
        /// FromPos is an output number on the From item and ToPos an input number on the To item.
        /// On load they pick the connectors named OutChList{FromPos} and InChList{ToPos}.
        /// </summary>
        public DesignerItem_Block From { get; set; }
        public int FromPos { get; set; }
        public DesignerItem_Block To { get; set; }
        public int ToPos { get; set; } 

        /// <summary>
        /// Goes through ToolTipText, so both From and To, with their blocks, must be set before
        /// this is called.
        /// </summary>
        public override string ToString()
        {
            return ToolTipText;
        }
        /// <summary>
        /// Starts as Logic. It is overwritten with the sink connector's DataType by the Connector
        /// constructor and on load.
        /// </summary>
        private umsr50_API.Blocks.BlockConnectionDataTyp _datatype = umsr50_API.Blocks.BlockConnectionDataTyp.Logic;
        [ReadOnly(true)]
        public umsr50_API.Blocks.BlockConnectionDataTyp DataType
        {
            get
            {
                return _datatype;
            }
            set
            {
                _datatype = value;
                OnPropertyChanged("DataType");
            }
        }

        public string ToolTipText
        {
            get
            {

                // Formats the name/id text of the source block and then of the target block into
                // the fixed pattern.
                return string.Format("von {0} nach {1}", From.block.NameIdText, To.block.NameIdText);
            }
        }

        /// <summary>
        /// Set by the block-item constructor as four bytes packed high to low: source block id,
        /// FromPos, target block id, ToPos. For example, ids 3 and 7 with positions 1 and 2 give
        /// 0x03010702. A source id of 128 or more sets the sign bit, so the value goes negative. It
        /// is -1 when an end is missing, and the Connector constructor leaves it at 0.
        /// </summary>
        public int ConnectionID { get; set; }

        public string FromLabel 
        { 
            get 
            {
                return FromPos.ToString();
            } 
            // Assignments are discarded, and the getter always derives the text from FromPos.
            set { } 
        }
        public string ToLabel 
        { 
            get 
            { 
                return From.block.Label; 
            } 
            set { } }



        /// <summary>
        /// Read only by ValueColor, where true gives the transparent brush instead of the on/off
        /// colours.
        /// </summary>
        public bool IsAnalogConnection { get; set; } = false;

        /// <summary>
        /// Does nothing, not even notify, while either end is missing. The flag is stored on a
        /// SwitchBlock when one end is one, with the target checked first. Otherwise it is stored
        /// as one bit of the target block's MetaInfo.Property.
        /// </summary>
        public bool ShowAsLabel { get => _showAsLabel; 
            set {
                    if (To == null || From == null)
                {
                    return;
                }

                _showAsLabel = value;
                if (To.block is umsr50_API.Blocks.Designer.SwitchBlock)
                {
                    (To.block as umsr50_API.Blocks.Designer.SwitchBlock).ShowConnectionAsLabel = _showAsLabel;
                }
                else if (From.block is umsr50_API.Blocks.Designer.SwitchBlock)
                {
                    (From.block as umsr50_API.Blocks.Designer.SwitchBlock).ShowConnectionAsLabel = _showAsLabel;
                }
                else
                {
                    // Input positions count from 1, so ToPos 3 maps to bit 2 (mask 4). A ToPos of
                    // 0 gives a shift count of -1, which C# masks to 31, so it touches the top
                    // bit.
                    int bitpos = ToPos - 1;
                    if (_showAsLabel)
                    {
                        To.block.MetaInfo.Property |= (uint)(1 << bitpos);
                    }
                    else
                    {
                        To.block.MetaInfo.Property &= (uint)~(1 << bitpos);
                    }
                }

                // Labelled connections are raised to Z-index 100 and others sit at 10, so a label
                // draws above plain wires on the same panel.
                if (_showAsLabel)
                {
                    Panel.SetZIndex(this, 100);
                }
                else
                {
                    Panel.SetZIndex(this, 10);
                }

                OnPropertyChanged("ShowAsLabel");
                OnPropertyChanged("ShowAsLabel");
                // LabelText is raised as well, so templates that switch to label display re-read
                // the source text.
                OnPropertyChanged("LabelText");
            }
        }

        bool _showCenterLabel = true;

        /// <summary>
        /// Raises CenterLabelVisiblity together with the flag because that property is computed
        /// from it and has no setter of its own.
        /// </summary>
        public bool ShowCenterLabel { get => _showCenterLabel;
            set { 
                _showCenterLabel = value;
                OnPropertyChanged("ShowCenterLabel");
                OnPropertyChanged("CenterLabelVisiblity");
            } }
        public Visibility CenterLabelVisiblity { get { 
                if(!_showCenterLabel)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible; } }

        /// <summary>
        /// Written only through the ref argument in UpdateValue and read by ValueConnectionColor.
        /// It holds the digital on/off state of the last value fetched.
        /// </summary>
        bool isdigtalon = false;

        /// <summary>
        /// If the source is not a SwitchBlock, the output value at FromPos is read from the source.
        /// Otherwise, if the target is not a SwitchBlock, the input value at ToPos is read from the
        /// target. When both ends are SwitchBlocks nothing changes. Both From and To must be set.
        /// </summary>
        public virtual void UpdateValue()
        {

            if(!(From.block is umsr50_API.Blocks.Designer.SwitchBlock))
            {
           
            // The return value is not used here. Only the ref flag for the wire colour and the
            // text fetched below matter.
            From.block.GetConValue(FromPos, ref isdigtalon);
            // Raised after isdigtalon has been refreshed, so a binding re-reading
            // ValueConnectionColor sees the new state.
            OnPropertyChanged("ValueConnectionColor");
            CurrentValueConnection = CurrentValue = From.block.GetConValueText(FromPos);
         
            }
            else if (!(To.block is umsr50_API.Blocks.Designer.SwitchBlock))
            {
                // The source is a SwitchBlock in this branch, so the value is taken from the
                // target's input side instead.
                To.block.GetInConValue(ToPos, ref isdigtalon);
                OnPropertyChanged("ValueConnectionColor");

                if (From.block is umsr50_API.Blocks.Designer.SwitchBlock)
                {
                    // A control-set source shows the text of its own InDtValue field and leaves
                    // the on-wire text empty. Any other switch source shows the target input with
                    // three decimals, for example 2.5 becomes "2.500".
                    if ((From.block as umsr50_API.Blocks.Designer.SwitchBlock).DesignerTyp == umsr50_API.Blocks.Designer.DesignerItemType.Block_Control_Set)
                    {
                        // Assumes From is a DesignerItem_Control_Set_Block whenever its block
                        // reports the Block_Control_Set type. Otherwise the cast yields null and
                        // the property access throws.
                        CurrentValue = (From as block.DesignerItem_Control_Set_Block).InDtValue.Text;
                        CurrentValueConnection = "";
                    }
                    else
                        CurrentValueConnection = CurrentValue = To.block.GetInConValue(ToPos).ToString("F3");
                }

            }

        }
        /// <summary>
        /// Source block name/id plus the label of output FromPos. It feeds the tooltip binding
        /// built on load and is re-raised by ShowAsLabel.
        /// </summary>
        public string LabelText
        {
            get
            {
                // Returns fixed text instead of throwing while the source item is unset.
                if (From == null)
                {
                    return "problem1";
                }
                return string.Format("{0} \"{1}\"", From.block.NameOrIdText, From.block.GetOutLabel(FromPos));
            }
        }
        /// <summary>
        /// Target block name/id plus the label of input ToPos. It is the second value in the
        /// tooltip MultiBinding.
        /// </summary>
        public string LabelToText
        {
            get
            {
                if (To == null)
                {
                    return "problem2";
                }
                return string.Format("{0}, Eingang: \"{1}\"", To.block.NameOrIdText, To.block.GetInLabel(ToPos));
            }
        }
        /// <summary>
        /// One set of brushes per connection, shared by ValueConnectionColor and ValueColor and
        /// returned as the same instances on every call.
        /// </summary>
        SolidColorBrush numericCB = new SolidColorBrush(Colors.Transparent);
        SolidColorBrush DigitalOnCB = new SolidColorBrush(Colors.LightGreen);
        SolidColorBrush DigitalOffCB = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// Non-Logic data types always get the transparent brush. Logic wires are green when
        /// isdigtalon is set and red otherwise.
        /// </summary>
        public SolidColorBrush ValueConnectionColor { get {
                if (DataType != umsr50_API.Blocks.BlockConnectionDataTyp.Logic)
                {
                    return numericCB;
                }
                else {
                    if (isdigtalon)
                    {
                        return DigitalOnCB;
                    }
                    else
                        return DigitalOffCB;
                }
             } 
        }

       
        string _currentValue = "";
        public string CurrentValue
        {
            get { return _currentValue; }
            // ValueColor is raised with each text change because it compares CurrentValue against
            // "On".
            set { _currentValue = value; OnPropertyChanged("CurrentValue"); OnPropertyChanged("ValueColor"); }
        }

        string _currentValueConnection = "";
        public string CurrentValueConnection
        {
            get { return _currentValueConnection; }
            set { _currentValueConnection = value; OnPropertyChanged("CurrentValueConnection"); OnPropertyChanged("ValueColor"); }
        }


        /// <summary>
        /// Unlike ValueConnectionColor, this looks at IsAnalogConnection and the text value, not at
        /// DataType. Any text other than exactly "On", including the empty start value, gives the
        /// red brush.
        /// </summary>
        public SolidColorBrush ValueColor
        {
            get
            {

                if (IsAnalogConnection)
                {
                    return numericCB;
                }
                else if (CurrentValue == "On")
                    return DigitalOnCB;
                else
                    return DigitalOffCB;

            }
        }

        bool _isfullBlockSelect = false;

        public bool IsfullBlockSelect
        {
            get
            {
                return _isfullBlockSelect;
            }
            set
            {
                _isfullBlockSelect = value;
                OnPropertyChanged("IsfullBlockSelect");
            }
        }
        #region ArrowSymbol enum

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public enum ArrowSymbol
        {
            None,
            Arrow,
            Diamond,
            Circle
        }

        #endregion


        ArrowSymbol sourceArrowSymbol = ArrowSymbol.Diamond;
        /// <summary>
        /// A public field. Writing it directly bypasses SinkArrowSymbol and raises no
        /// PropertyChanged.
        /// </summary>
        public ArrowSymbol sinkArrowSymbol = ArrowSymbol.Arrow;
        static Connection()
        {
            // Makes WPF resolve the default template from the theme style keyed by the Connection
            // type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Connection), new FrameworkPropertyMetadata(typeof(Connection)));
        }
        public Connection()
        {

        }
        /// <summary>
        /// Used when the ends are known only as block items and positions. The Connector objects
        /// are resolved later in ConnectionItem_Loaded, once the item templates exist.
        /// </summary>
        public Connection(DesignerItem_Block _from, int _frompos, DesignerItem_Block _to, int _topos)
        {
            From = _from;
            FromPos= _frompos;
                To= _to;
            ToPos= _topos;

            if(From != null && To != null)
            {
                byte blockToID = 255;
                if (To.block != null)
                {
                    blockToID = To.block.Id;
                }
                // The source block id is masked to a byte, and a missing target block uses 255 as
                // its id byte.
                ConnectionID = ((From.block.Id & 0xFF) << 24) | ((FromPos & 0xFF) << 16) | ((blockToID & 0xFF) << 8) | (ToPos & 0xFF);
            }
            else
            {
                ConnectionID = -1; 
            }

            // Subscribed here, so a connection built this way looks up its connectors on every
            // load.
            Loaded += ConnectionItem_Loaded;
            Unloaded += Connection_Unloaded;
        }

        /// <summary>
        /// Looks up the connectors only when both items have templates, because the names are
        /// resolved inside those templates. A connection whose From and To are the same item uses
        /// its sink connector as the source too. Any exception ends the handler with whatever ends
        /// were set so far.
        /// </summary>
        private void ConnectionItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
            // Get the DesignerItem related to source or sink Connector.
            // From this item, the Template is then used to resolve the PART_ConnectorDecorator
            if ((From == null) || (From.Template == null) || (To == null) || (To.Template == null)) return;

                // Unloaded detached both ends' handlers; releasing the ends lets the search below
                // attach them again when the connection is loaded anew.
                Source = null;
                Sink = null;

                if (From == To)
                {
                    Console.WriteLine();
                }

                // FindName searches the named part inside the item's applied template. Its first
                // visual child is expected to be a Grid holding the connectors.
                Control sourceItem = From.Template.FindName("PART_ConnectorDecorator", From) as Control;
                Control sinkItem = To.Template.FindName("PART_ConnectorDecorator", To) as Control;

                // Find Source
                UIElement sourceElement = VisualTreeHelper.GetChild(sourceItem, 0) as UIElement;
                if (sourceElement != null)
                {
                    var c = sourceElement as Grid;
                    if (c != null)
                        foreach (var e2 in c.Children)
                        {
                            // The scan does not stop at a match, so if two children share the
                            // name, the last one wins.
                            Connector c2 =  e2 as Connector;
                            if (c2 != null)
                            if (c2.Name == $"OutChList{FromPos}")
                            {
                                Source = c2;
                            }
                            
                        }
                }

                // Find Sink
                UIElement sinkElement = VisualTreeHelper.GetChild(sinkItem, 0) as UIElement;
                if (sinkElement != null)
                {
                    var c = sinkElement as Grid;
                    if (c != null)
                        foreach (var child in c.Children)
                        {
                            Connector c2 = child as Connector;
                            if (c2 != null)
                                if (c2.Name == $"InChList{ToPos}")
                                {
                                    Sink = c2;
                                }
                        }
                }

                if (From == To)
                {

                    Console.WriteLine();
                    // When both ends sit on one item, both ends point at the same connector.
                    Source = Sink;
                }
                else
                    if (Source == null || Sink == null) return;

                // The connection inherits its data type from the input it feeds, which then drives
                // ValueConnectionColor.
                DataType = Sink.DataType;


                if (To != null &&  From != null)
                {
                    // The tooltip is built from LabelText and LabelToText through the converter,
                    // so it follows changes to either text.
                    MultiBinding multi = new MultiBinding();
                    multi.Converter = new ConnectionToolTipConverter();
                    multi.Bindings.Add(new Binding("LabelText")
                    {
                        Source = this
                    });
                    multi.Bindings.Add(new Binding("LabelToText")
                    {
                        Source = this
                    });
                    this.SetBinding(Connection.ToolTipProperty, multi);
                }
            }
            catch (Exception)
            {
            }
        }

        #region Connector Property

        // Source Connector
        public Connector Source
        {
            get
            {
                return source;
            }
            // Handles the old connector before the new one: it unsubscribes, leaves that
            // connector's Connections, and refreshes its connected state. Only then does it attach
            // to the new connector. Assigning the same connector does nothing.
            set
            {
                if (source != value)
                {
                    // remove handler for position changed from old source connector
                    if (source != null)
                    {
                        source.PropertyChanged -= this.OnConnectorPositionChanged;
                        source.Connections.Remove(this);
                        source.UpdateHasConnection();
                    }
                    source = value;
                    // add handler for position changed to new source connector
                    if (source != null)
                    {
                        source.Connections.Add(this);
                        source.PropertyChanged += this.OnConnectorPositionChanged;
                    }
                    source?.UpdateHasConnection();
                    // Has no effect until both ends are set, so the first of the two assignments
                    // never draws.
                    UpdatePathGeometry();
                }
            }
        }
        private Connector source = null;

        // Sink Connector
        public Connector Sink
        {
            get
            {
                return sink;
            }
            // Mirrors the Source setter for the input end, with the same detach-then-attach order.
            set
            {
                if (sink != value)
                {
                    // remove handler for position changed from old sink connector
                    if (sink != null)
                    {
                        sink.PropertyChanged -= this.OnConnectorPositionChanged;
                        sink.Connections.Remove(this);
                        sink.UpdateHasConnection();
                    }
                    sink = value;
                    // add handler for position changed to new sink connector
                    if (sink != null)
                    {
                        sink.Connections.Add(this);
                        sink.PropertyChanged += this.OnConnectorPositionChanged;
                    }
                    UpdatePathGeometry();
                    sink?.UpdateHasConnection();
                }
            }
        }
        private Connector sink = null;

        /// <summary>
        /// clear the connection
        /// </summary>
        public void ClearForRemove()
        {

            if (Source != null)
            { 
                Source.Connections.Remove(this);
                Source.UpdateHasConnection();
            }
            if (Sink != null)
            {
                Sink.Connections.Remove(this);
                Sink.UpdateHasConnection();
            }
        }

        #endregion Connector Property

        #region properties

        public PathGeometry PathGeometry
        {
            get
            {
                return pathGeometry;
            }
            // Assigning a new geometry immediately recomputes the anchors and label position from
            // it, before bindings are notified.
            set
            {
                if (pathGeometry != value)
                {
                    pathGeometry = value;
                    UpdateAnchorPosition();
                    OnPropertyChanged("PathGeometry");
                }
            }
        }
        private PathGeometry pathGeometry = null;

        public Point AnchorPositionSource
        {
            get
            {
                return anchorPositionSource;
            }
            set
            {
                if (anchorPositionSource != value)
                {
                    anchorPositionSource = value;
                    OnPropertyChanged("AnchorPositionSource");
                }
            }
        }
        private Point anchorPositionSource = new Point();

        public double AnchorAngleSource
        {
            get
            {
                return anchorAngleSource;
            }
            set
            {
                if (anchorAngleSource != value)
                {
                    anchorAngleSource = value;
                    OnPropertyChanged("AnchorAngleSource");
                }
            }
        }
        private double anchorAngleSource = 0;
        
        public Point AnchorPositionSink
        {
            get
            {
                return anchorPositionSink;
            }
            set
            {
                if (anchorPositionSink != value)
                {
                    anchorPositionSink = value;
                    OnPropertyChanged("AnchorPositionSink");
                }
            }
        }
        private Point anchorPositionSink = new Point();

        public double AnchorAngleSink
        {
            get
            {
                return anchorAngleSink;
            }
            set
            {
                if (anchorAngleSink != value)
                {
                    anchorAngleSink = value;
                    OnPropertyChanged("AnchorAngleSink");
                }
            }
        }
        /// <summary>
        /// Start values only. UpdateAnchorPosition overwrites all three angles once a geometry
        /// exists.
        /// </summary>
        private double anchorAngleSink = 100;

        public double AnchorAngleMid
        {
            get
            {
                return anchorAngleMid;
            }
            set
            {
                if (anchorAngleMid != value)
                {
                    anchorAngleMid = value;
                    OnPropertyChanged("AnchorAngleMid");
                }
            }
        }
        private double anchorAngleMid = 100;

        public ArrowSymbol SourceArrowSymbol
        {
            get
            {
                return sourceArrowSymbol;
            }
            set
            {
                if (sourceArrowSymbol != value)
                {
                    sourceArrowSymbol = value;
                    OnPropertyChanged("SourceArrowSymbol");
                }
            }
        }

        public ArrowSymbol SinkArrowSymbol
        {
            get
            {
                return sinkArrowSymbol;
            }
            set
            {
                if (sinkArrowSymbol != value)
                {
                    sinkArrowSymbol = value;
                    OnPropertyChanged("SinkArrowSymbol");
                }
            }
        }

        public Point LabelPosition
        {
            get
            {
                return labelPosition;
            }
            set
            {
                if (labelPosition != value)
                {
                    labelPosition = value;
                    OnPropertyChanged("LabelPosition");
                }
            }
        }
        private Point labelPosition = new Point();

        public DoubleCollection StrokeDashArray
        {
            get
            {
                return strokeDashArray;
            }
            set
            {
                if (strokeDashArray != value)
                {
                    strokeDashArray = value;
                    OnPropertyChanged("StrokeDashArray");
                }
            }
        }
        private DoubleCollection strokeDashArray = new DoubleCollection();
        #endregion Properties 

        #region Selection Property

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            // Selecting shows the adorner and deselecting hides it. The adorner is only shown or
            // hidden here; adding the connection to the canvas's SelectedItems is left to the
            // caller.
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                    if (isSelected)
                        ShowAdorner();
                    else
                        HideAdorner();
                }
            }
        }
        private bool isSelected = false;

        #endregion Selection Property

        #region Constructor
        /// <summary>
        /// Used when both connectors are known. Source and Sink are assigned first, so the path is
        /// built as soon as the sink is set. The items are then taken from the connectors and must
        /// be DesignerItem_Block, or the cast throws. This path never subscribes Loaded, so the
        /// template lookup does not run.
        /// </summary>
        public Connection(Connector source, Connector sink)
        {
            Source = source;
            Sink = sink;

            // propagate dataType from sink to connection 

            DataType = sink.DataType;

            From = (DesignerItem_Block)source.ParentDesignerItem;
            FromPos = source.ConPos;
            To = (DesignerItem_Block)sink.ParentDesignerItem;
            ToPos = sink.ConPos;


            this.Unloaded += new RoutedEventHandler(Connection_Unloaded);
        }
        #endregion Constructor

        #region event handling

        /// <summary>
        /// The right button returns early, leaving the selection and focus unchanged. Ctrl or Shift
        /// toggles this connection in the canvas selection. A plain click on an unselected
        /// connection replaces the whole selection. A plain click on an already selected one keeps
        /// the selection as it is.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ChangedButton == MouseButton.Right)
            {
                return;
            }

            DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            if (designer != null)
            {
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
                {
                    if (this.IsSelected)
                    {
                        this.IsSelected = false;
                        designer.SelectedItems.Remove(this);
                    }
                    else
                    {
                        this.IsSelected = true;
                        designer.SelectedItems.Add(this);
                    }
                }
                else
                {
                    if (!this.IsSelected)
                    {
                        foreach (ISelectable item in designer.SelectedItems)
                        {
                            item.IsSelected = false;
                        }
                        designer.SelectedItems.Clear();
                        this.IsSelected = true;
                        designer.SelectedItems.Add(this);
                    }
                }

                TextBlock tb = e.OriginalSource as TextBlock; ;
                Path path = e.OriginalSource as Path;

                // A click on a tagged TextBlock, or on a Path tagged "StartConnection", also
                // selects every connection leaving the same output of the same block. ToList takes
                // a snapshot of the canvas children before any selection changes.
                if ((tb != null && tb.Tag != null) || (path != null && path.Tag !=null && path.Tag.ToString() == "StartConnection"))
                {
                    foreach (Connection ds in designer.Children.OfType<Connection>().ToList().Where(b=> b.FromPos == FromPos && b.From.block == From.block))
                    {
                        if(!ds.IsSealed)
                        {
                            ds.IsSelected = true;
                            designer.SelectedItems.Add(ds);
                        }
                    }
                }
            }
            designer?.Focus();
            // Left unhandled so the event keeps bubbling to the canvas.
            e.Handled = false;
        }


        private void OnConnectorPositionChanged(object sender, PropertyChangedEventArgs e)
        {
            // Connectors raise PropertyChanged for other properties too. Only "Position" re-routes
            // the wire.
            if (e.PropertyName.Equals("Position"))
            {
                UpdatePathGeometry();
            }
        }

        #endregion event handling

        /// <summary>
        /// Create points for curved connection
        /// </summary>
        Point[] MakeCurvePoints(Point[] points, double tension)
        {
            // Returns null for fewer than two points. Otherwise the output is the first point
            // followed by three points per segment (control, control, end), so 4 input points give
            // 10.
            if (points.Length < 2) return null;
            // Tension 0.5 gives a factor of 0.175. Each control point is offset along the chord
            // between the neighbouring points, with indexes clamped at the ends.
            var delt = ((tension / 0.5) * 0.175);
            List<Point> ans = new List<Point>();
            ans.Add(points[0]);
            for (int i = 0; i < points.Length - 1; ++i)
            {
                var idxs = Math.Max(i - 1, 0);
                var idxa = i;
                var idxb = i + 1;
                var idxe = Math.Min(i + 2, points.Length - 1);

                var x1 = points[idxs].X;
                var x2 = points[idxb].X;
                var y1 = points[idxs].Y;
                var y2 = points[idxb].Y;
                Point p0 = points[idxa];
                Point p3 = points[idxb];
                var deltx = (x2 - x1);
                var delty = (y2 - y1);

                // For (0,0) to (10,0) with tension 0.5, this gives (1.75,0), and addPoint2 below
                // gives (8.25,0).
                Point addPoint1 = new Point(p0.X + delt * deltx, p0.Y + delt * delty);

                deltx = points[idxe].X - p0.X;
                delty = points[idxe].Y - p0.Y;

                Point addPoint2 = new Point(p3.X - delt * deltx, p3.Y - delt * delty);

                ans.Add(addPoint1);

                ans.Add(addPoint2);
                ans.Add(p3);
            }

            return ans.ToArray();
        }

        /// <summary>
        /// Update the path geometry of the connection from the info provided by the source and sink connectors
        /// </summary>
        private void UpdatePathGeometry()
        {
            // Does nothing until both ends are set or while the route is empty. PathFinder is
            // asked for the route between the two connectors' info.
            if (this.Source != null && this.Sink != null)
            {
                PathGeometry geometry = new PathGeometry();

                var connectionPoints = PathFinder.GetConnectionLine(Source.GetInfo(), Sink.GetInfo(), true);

                if (connectionPoints.Count > 0)
                {
                    PathFigure figure = new PathFigure();
                    figure.StartPoint = connectionPoints[0];

                    try
                    {
                        // With six points and a vertical middle run, the two bends are pushed
                        // apart in steps of the run width divided by each block's connector count
                        // plus one, scaled by the connector index. This keeps wires from one block
                        // from stacking. For example, width 40, 3 connectors and index 2 on a
                        // downward run move the source bend 20 to the left.
                        if(connectionPoints.Count == 6)
                        {
                            if(connectionPoints[2].X == connectionPoints[3].X)
                            {
                                double difx = connectionPoints[2].X - connectionPoints[1].X;

                                var dx1 = difx / (Source.BlockConCount + 1);
                                var dx2 = difx / (Sink.BlockConCount + 1);

                                // An upward run uses count minus index for the source and index
                                // for the sink, which mirrors the spacing.
                                if (connectionPoints[2].Y > connectionPoints[3].Y)
                                {
                                    dx2 *= Sink.BlockConIndex;
                                    dx1 *= (Source.BlockConCount - Source.BlockConIndex);
                                }
                                else
                                {
                                    dx2 *= (Sink.BlockConCount - Sink.BlockConIndex);
                                    dx1 *= Source.BlockConIndex;
                                }


                                connectionPoints[2] = new Point(connectionPoints[2].X - dx1,
                                    connectionPoints[2].Y);
                                connectionPoints[3] = new Point(connectionPoints[3].X + dx2,
                                    connectionPoints[3].Y);
                            }
                        }
                        // For six or seven points where point 2 lies right of point 5, the
                        // vertical gap between points 2 and 3 is shrunk to 20%. For example, Y
                        // values 100 and 150 give h = 40, which moves point 3 up to 110 and point
                        // 4 down by 40.
                        if (connectionPoints.Count >= 6 && connectionPoints.Count <8)
                        {
                            if (connectionPoints[2].X > connectionPoints[5].X)
                            {
                                double h = connectionPoints[3].Y - connectionPoints[2].Y;

                                h *= 0.8;

                                connectionPoints[3] = new Point(
                                   connectionPoints[3].X,
                                    connectionPoints[3].Y - h);

                                connectionPoints[4] = new Point(
                                   connectionPoints[4].X,
                                    connectionPoints[4].Y + h);
                            }
                        }
                        // The first point is already the figure's StartPoint, so it is dropped
                        // from the polyline.
                        connectionPoints.Remove(connectionPoints[0]);
                        figure.Segments.Add(new PolyLineSegment(connectionPoints, true));

                        geometry.Figures.Add(figure);
                        // Goes through the property setter, which refreshes the anchors and
                        // notifies bindings.
                        this.PathGeometry = geometry;
                    }
                    catch(Exception)
                    { 
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the point and tangent at the start, at the end and at 60% of the length. The
        /// source angle uses the reversed start tangent, so the source symbol faces away from the
        /// line. Angles are in degrees from Atan2.
        /// </summary>
        private void UpdateAnchorPosition()
        {
            // position and tangent at the start
            Point p1, p2;

            PathGeometry.GetPointAtFractionLength(0, out p1, out p2);
            // position and tangent at the end
            Point p, tangent;

            PathGeometry.GetPointAtFractionLength(1, out p, out tangent);
            // label position
            Point m, midle;

            PathGeometry.GetPointAtFractionLength(0.6, out m, out midle);
            AnchorAngleSource = Math.Atan2(-p2.Y, -p2.X) * 180 / Math.PI;
            AnchorAngleSink = Math.Atan2(tangent.Y, tangent.X) * 180 / Math.PI;
            AnchorAngleMid = Math.Atan2(midle.Y, midle.X) * 180 / Math.PI;


            // Each end symbol is moved 5 times its tangent outward: back from the start and past
            // the end.
            p1.Offset(p2.X * -5, p2.Y * -5);
            p.Offset(tangent.X * 5, tangent.Y * 5);

            AnchorPositionSource = p1;
            AnchorPositionSink = p;
            LabelPosition = m;
        }

        /// <summary>
        /// Creates the adorner on first use on the parent canvas's adorner layer. Later calls only
        /// make it visible again.
        /// </summary>
        private void ShowAdorner()
        {
            if (connectionAdorner == null)
            {
                DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(designer);
                if (layer != null)
                {
                    connectionAdorner = new ConnectionAdorner(designer, this);
                    layer.Add(connectionAdorner);
                }
            }
            connectionAdorner.Visibility = Visibility.Visible;
        }

        internal void HideAdorner()
        {
            if (connectionAdorner != null)
            {
                connectionAdorner.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Stops listening to connector moves and removes the adorner from the canvas layer. The
        /// connection stays in the connectors' Connections lists.
        /// </summary>
        private void Connection_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.source != null)
            {
                this.source.PropertyChanged -= this.OnConnectorPositionChanged;
            }
            if (this.sink != null)
            {
                this.sink.PropertyChanged -= this.OnConnectorPositionChanged;
            }
            if (this.connectionAdorner != null)
            {
                DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;
                if (designer != null)
                {
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(designer);
                    if (layer != null)
                    {
                        layer.Remove(connectionAdorner);
                        connectionAdorner = null;
                    }
                }
            }
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot leave a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion PropertyChanged

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
                            // Toggles the label display, which the ShowAsLabel setter ignores
                            // while either end is missing.
                            ShowAsLabel = !ShowAsLabel;
        }
    }
}
