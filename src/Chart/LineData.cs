using System.ComponentModel;
using ScottPlot;
using umsr50_API.Blocks;

namespace DiagramDesigner.Chart
{
    /// <summary>
    /// One line of BlockDataChartControl: which connection of the block it samples, its values and
    /// the plottable that draws them. The legend checkbox binds LineVisible two way.
    /// </summary>
    public class LineData : INotifyPropertyChanged
    {
        public WpfPlot plotter;
        public bool IsIn;
        public bool IsOut { get { return !IsIn; } }
        public byte valsel;
        public umsrBlockConnection connection;
        public bool IsDigital;
        public string Name { get; set; }
        public PlottableSignalXY PlottableSignalXY;
        // As long as the chart's time axis.
        public double[] data = new double[5000];

        public bool LineVisible
        {
            get { return PlottableSignalXY.visible; }
            set
            {
                PlottableSignalXY.visible = value;
                OnPropertyChanged("LineVisible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
