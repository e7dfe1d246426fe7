using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using umsr50_API.Blocks;

namespace DiagramDesigner
{
    /// <summary>
    /// What the route of a connection needs to know about one of its ends.
    /// </summary>
    public struct ConnectorInfo
    {
        public double DesignerItemLeft { get; set; }
        public double DesignerItemTop { get; set; }
        public Size DesignerItemSize { get; set; }
        public Point Position { get; set; }
        public ConnectorOrientation Orientation { get; set; }
    }

    /// <summary>
    /// An input or output of a block item, created by the item's generated connector template.
    /// </summary>
    public class Connector : Control, INotifyPropertyChanged
    {
        static Connector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Connector), new FrameworkPropertyMetadata(typeof(Connector)));
        }

        public Connector()
        {
            LayoutUpdated += Connector_LayoutUpdated;
        }

        public bool IsAnalog { get; set; }
        public bool IsIn { get; set; }
        public ConnectorOrientation Orientation { get; set; }
        public BlockConnectionDataTyp DataType { get; set; }
        /// <summary>The block's 1-based channel number (InIndex).</summary>
        public int ConPos { get; set; }
        public bool IsfullBlockSelect { get; set; }
        /// <summary>Row of the connector on its item (from 1) and the number of channels on that side.</summary>
        public int BlockConIndex { get; set; }
        public int BlockConCount { get; set; }
        public bool CanInSet { get; set; }
        public bool AllowHide { get; set; }
        public string ConnectorLabel { get; set; }
        public bool RisingEdgeIn { get; set; }
        public bool FallingEdgeIn { get; set; }
        public bool IsNot { get; set; }
        public bool ImpulsOut { get; set; }

        public List<Connection> Connections { get; } = new List<Connection>();

        private bool hasConnection;
        public bool HasConnection
        {
            get { return hasConnection; }
            set { hasConnection = value; OnPropertyChanged("HasConnection"); }
        }

        public void UpdateHasConnection()
        {
            HasConnection = Connections.Count > 0;
        }

        private Point position;
        /// <summary>
        /// Centre of the connector on the DesignerCanvas. Raised as "Position" whenever a layout pass
        /// moves it, so the connections follow their items.
        /// </summary>
        public Point Position
        {
            get { return position; }
            private set
            {
                if (position != value)
                {
                    position = value;
                    OnPropertyChanged("Position");
                }
            }
        }

        public DesignerItem ParentDesignerItem
        {
            get
            {
                DependencyObject d = this;
                while (d != null && !(d is DesignerItem))
                {
                    d = VisualTreeHelper.GetParent(d);
                }
                return d as DesignerItem;
            }
        }

        public ConnectorInfo GetInfo()
        {
            DesignerItem item = ParentDesignerItem;
            ConnectorInfo info = new ConnectorInfo { Orientation = Orientation, Position = CurrentPosition() ?? Position };
            if (item != null)
            {
                info.DesignerItemLeft = Canvas.GetLeft(item);
                info.DesignerItemTop = Canvas.GetTop(item);
                info.DesignerItemSize = new Size(item.ActualWidth, item.ActualHeight);
            }
            return info;
        }

        /// <summary>
        /// The centre in canvas coordinates, or null while the connector is not on a DesignerCanvas.
        /// </summary>
        private Point? CurrentPosition()
        {
            DesignerItem item = ParentDesignerItem;
            DesignerCanvas canvas = item == null ? null : VisualTreeHelper.GetParent(item) as DesignerCanvas;
            if (canvas == null)
            {
                return null;
            }
            return TransformToAncestor(canvas).Transform(new Point(ActualWidth / 2, ActualHeight / 2));
        }

        private void Connector_LayoutUpdated(object sender, System.EventArgs e)
        {
            Point? p = CurrentPosition();
            if (p.HasValue)
            {
                Position = p.Value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
