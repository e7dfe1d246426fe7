/*
 * A WPF control draws one wire on a diagram sheet, running from an output of a umsrBlock to an
 * input connector of a DesignerItem_Block. When the control loads, it finds the target connector
 * inside the block's template and makes it the Sink. From then on it follows that connector's
 * Position changes through AnchorPositionSink, and the bound template redraws the wire. The live
 * value text and its background brush are raised as PropertyChanged notifications. Mouse clicks
 * put the wire into the DesignerCanvas selection together with other ISelectable items.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using umsr50_API.Blocks;
using Point = System.Windows.Point;

namespace DiagramDesigner
{
    /// <summary>
    /// Raises its own PropertyChanged for plain CLR properties, so template bindings can follow
    /// DataType, values, anchor and selection.
    /// </summary>
    public class SheetConnection : System.Windows.Controls.Control, ISelectable, INotifyPropertyChanged
    {
        private Connector source;
        private Connector sink;
        private bool isdigtalon = false;

        /// <summary>
        /// The point where the wire ends on the sink connector; OnConnectorPositionChanged and the
        /// Sink setter keep it current.
        /// </summary>
        private Point anchorPositionSink;
        private bool isSelected;

        public umsrBlock FromBlock { get; set; }
        public int FromPos { get; set; }
        public DesignerItem_Block To { get; set; }
        public int ToPos { get; set; }


        public override string ToString()
        {
            return ToolTipText;
        }
        /// <summary>
        /// The ReadOnly attribute only stops property grids from editing the value; code can still
        /// set it, and Loaded copies it from the sink connector.
        /// </summary>
        private BlockConnectionDataTyp _datatype = BlockConnectionDataTyp.Analog;
        [System.ComponentModel.ReadOnly(true)]
        public BlockConnectionDataTyp DataType
        {
            get { return _datatype; }
            set { _datatype = value; OnPropertyChanged("DataType"); }
        }
        public string ToolTipText
        {
            get
            {
                return String.Format("von {0} nach {1}", FromBlock.NameIdText, To?.block?.NameIdText);
            }
        }

        public int ConnectionID { get; set; }

        public string ToLabel { get { return "From.block.Label"; } set { } }

        public bool IsAnalogConnection { get; set; }
        
        /// <summary>
        /// Writes the output text of FromBlock at FromPos into both value properties, so each
        /// raises its own notification and ValueColor is raised twice.
        /// </summary>
        public void UpdateValue()
        {
            CurrentValueConnection = CurrentValue = FromBlock.GetConValueText(FromPos);
        }
        public string LabelText
        {
            get { return String.Format("Blatt{0} :   {1}, Ausgang: \"{2}\"",FromBlock.MetaInfo.BlattNummer, FromBlock.NameOrIdText, FromBlock.GetOutLabel(FromPos)); }
        }
        private string _currentValue = "test";
        public string CurrentValue
        {
            get => _currentValue;
            set
            {
                _currentValue = value;
                OnPropertyChanged("CurrentValue");
                OnPropertyChanged("ValueColor");
            }
        }
        private string _currentValueConnection = "";
        public string CurrentValueConnection
        {
            get => _currentValueConnection;
            set
            {
                _currentValueConnection = value;
                OnPropertyChanged("CurrentValueConnection");
                OnPropertyChanged("ValueColor");
            }
        }
        /// <summary>
        /// Background of the live value: green for a logic "On", red for "Off", none for a number.
        /// </summary>
        public Brush ValueColor
        {
            get { return CurrentValue == "On" ? Brushes.LightGreen : CurrentValue == "Off" ? Brushes.Red : Brushes.Transparent; }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the event into a local first, so a handler removed between the null check and the
        /// call cannot null the delegate under it.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        static SheetConnection()
        {
            // Points the default style key at this type, so the theme style keyed by
            // SheetConnection supplies the control template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SheetConnection), new FrameworkPropertyMetadata(typeof(SheetConnection)));
        }

        /// <summary>
        /// This constructor identifies the wire by its two ends and registers the Loaded handler
        /// that later resolves the sink connector.
        /// </summary>
        public SheetConnection(umsrBlock _fromblock, int _frompos, DesignerItem_Block _to, int _topos)
        {
            FromBlock = _fromblock;
            FromPos = _frompos;
            To = _to;
            ToPos = _topos;
            if (To != null)
            {
                // 255 stands in for the target id when the target item has no block.
                byte _toid = 255;
                if (To.block != null)
                {
                    _toid = To.block.Id;
                }
                // Packs the ends into one int, one byte each: source id, source pin, target id,
                // target pin. For example ids 3 and 7 with pins 1 and 2 give 0x03010702. A source
                // id of 128 or more sets the top bit, so the ID turns negative.
                ConnectionID = ((FromBlock.Id & 0xFF) << 24) | ((FromPos & 0xFF) << 16) | ((_toid & 0xFF) << 8) | ToPos & 0xFF;
            }
            else
            {
                ConnectionID = -1;
            }
            // Loaded can fire more than once as the item leaves and re-enters the visual tree;
            // Unloaded removes the position handlers each time.
            Loaded += ConnectionItem_Loaded;
            Unloaded += Connection_Unloaded;
        }

        private void ConnectionItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unloaded detached the sink's handler; releasing the sink lets the search below
                // attach it again when the connection is loaded anew.
                Sink = null;
                // Takes the first visual child of the PART_ConnectorDecorator in the target's
                // template and searches it for the input connector.
                UIElement element = VisualTreeHelper.GetChild(To.Template.FindName("PART_ConnectorDecorator", To) as System.Windows.Controls.Control, 0) as UIElement;
                if (element != null)
                {
                    Grid grid = element as Grid;
                    if (grid != null)
                    {
                        foreach (var item in grid.Children)
                        {
                            var connector = item as Connector;
                            // Input connectors are matched by name, so ToPos 2 selects the
                            // connector named InChList2. If no child matches, Sink stays null.
                            if (connector != null && connector.Name == string.Format("InChList{0}", ToPos))
                            {
                                Sink = connector;
                            }
                        }
                    }             
                }
                else
                {
                    // When the decorator has no child, the handler goes on only if both ends are
                    // already set; otherwise it ends here.
                    if (Source == null || Sink == null)
                    {
                        return;
                    }
                }

                // If no connector was found, reading Sink.DataType throws, and the empty catch
                // ends the handler, leaving DataType unchanged.
                DataType = Sink.DataType;
            }
            catch (Exception)
            {
              
            }
        }

        /// <summary>
        /// The setter ignores its value, so source is only ever its default.
        /// </summary>
        public Connector Source
        {
            get { return source; }
            set {
            }
        }

        

        public Connector Sink
        {
            get { return sink; }
            set
            {
                // Moving to a new connector detaches the handler from the old one and clears its
                // HasConnection flag before attaching to the new one. It also takes the new
                // connector's current position at once, so the wire does not wait for a later
                // Position change.
                if (sink != value)
                {
                    if (sink != null)
                    {
                        sink.PropertyChanged -= OnConnectorPositionChanged;
                        sink.HasConnection = false;
                    }

                    sink = value;
                    if (sink != null)
                    {
                        sink.PropertyChanged += OnConnectorPositionChanged;
                        sink.HasConnection = true;
                        AnchorPositionSink = sink.GetInfo().Position;
                    }
                }
            }
        }
        /// <summary>
        /// Before the wire is removed, each connector that is set recomputes its HasConnection
        /// through its own UpdateHasConnection.
        /// </summary>
        public void ClearForRemove()
        {
            if (Source != null)
                Source.UpdateHasConnection();
            if(Sink!= null)
                Sink.UpdateHasConnection();
        }
        public Point AnchorPositionSink
        {
            get { return anchorPositionSink; }
            set
            {
                if (anchorPositionSink != value)
                {
                    anchorPositionSink = value;
                    OnPropertyChanged("AnchorPositionSink");
                }
            }
        }
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// This constructor starts from an existing input connector and takes the target item, pin
        /// and data type from it. It registers only Unloaded, so the Loaded lookup never runs for
        /// wires made this way.
        /// </summary>
        public SheetConnection(Connector sink)
        {
            Source = source;
            Sink = sink;
            DataType = sink.DataType;
            To = (DesignerItem_Block)sink.ParentDesignerItem;
            ToPos = sink.ConPos;
            Unloaded += Connection_Unloaded;
        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.ChangedButton == MouseButton.Right)
                return; // is handled by context menu of canvas

            var canvas = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            if (canvas != null)
            {
                // With Ctrl or Shift held, a click toggles only this wire in the canvas selection.
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != ModifierKeys.None)
                {
                    if (IsSelected)
                    {
                        IsSelected = false;
                        canvas.SelectedItems.Remove(this);
                    }
                    else
                    {
                        IsSelected = true;
                        canvas.SelectedItems.Add(this);
                    }
                }
                else
                {
                    // A plain click on a wire that is not selected replaces the whole selection. A
                    // plain click on a wire that is already selected keeps the current
                    // multi-selection.
                    if (!IsSelected)
                    {
                        foreach (var item in canvas.SelectedItems)
                        {
                            item.IsSelected = false;
                        }
                        canvas.SelectedItems.Clear();

                        IsSelected = true;
                        canvas.SelectedItems.Add(this);
                    }
                }
            }

            canvas?.Focus();
            // Leaving Handled false lets the press keep bubbling to parent elements after the
            // selection change.
            e.Handled = false;
        }
        void OnConnectorPositionChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the Position property moves the anchor; other connector notifications are
            // ignored.
            if (e.PropertyName.Equals("Position"))
            {
                AnchorPositionSink = sink.GetInfo().Position;
            }
        }
        /// <summary>
        /// Detaches the position handlers but leaves the connectors' HasConnection flags as they
        /// are.
        /// </summary>
        void Connection_Unloaded(object sender, RoutedEventArgs e)
        {
            if (source != null)
            {
                source.PropertyChanged -= OnConnectorPositionChanged;
            }
            if (sink != null)
            {
                sink.PropertyChanged -= OnConnectorPositionChanged;
            }
        }
    }
    /// <summary>
    /// A block item that adds its own PropertyChanged event, and a virtual raiser that takes
    /// ready-made event args.
    /// </summary>
    public class DesignerItem_Error : DesignerItem_Block, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

    }
}
