/*
 * Plots live values of one block's connections over time, with numeric connections in the upper
 * plot and logical ones in the lower plot. When the data context becomes a umsrBlock, the control
 * builds one LineData per connection. Each line is drawn against a shared array of sampling
 * timestamps, and the control subscribes to the block's DataChanged event. Each event appends one
 * timestamp and one value per line, and once the window is full it shifts every array left by one.
 * A 500 ms DispatcherTimer redraws both plots, and UpdateData, Render, ClearPlot and the rebuild
 * all share myLock; panning or zooming one plot turns auto scaling off and copies its time axis to
 * the other.
 */
using ScottPlot;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using umsr50_API.Blocks;

namespace DiagramDesigner.Chart
{
    /// <summary>
    /// Interaktionslogik für BlockDataChartControl
    /// </summary>
    public partial class BlockDataChartControl : UserControl
    {

        /// <summary>
        /// X values shared by every line: the sampling time of each slot as an OLE Automation date.
        /// Only slots 0 to datacount are ever written.
        /// </summary>
        public double[] data ;
        /// <summary>
        /// Slot the next sample is written to; it also caps how far each line is drawn.
        /// </summary>
        private int nextDataIndex;

        private umsrBlock block;

        public BlockDataChartControl()
        {
            // 5000 slots, though the window only uses indices 0 to datacount (3000).
            data = new double[5000];
            // The rebuild in UserControl_DataContextChanged sets this to 0 before any sample is
            // taken.
            nextDataIndex  = 1;
            xdat = new List<double>();
            ydat = new List<double>();
            digindat = new List<List<double>>();
            myLock = new object();
            today = System.DateTime.Now.ToOADate();

            linelist= new List<LineData>();

            // Highest slot index of the sliding window, so the window holds datacount + 1 samples,
            // slots 0 to 3000.
            datacount = 3000;

            InitializeComponent();

            // Redraws every 500 ms on the dispatcher thread, so the draw rate does not follow the
            // sample rate.
            var dt = new DispatcherTimer();
            dt.Interval = System.TimeSpan.FromMilliseconds(500);
            dt.Tick += new System.EventHandler(Render);
            dt.Start();

            var item1 = new MenuItem();
            item1.Header = "Clear Plot";
            item1.Click += ClearPlot;

            var item2 = new MenuItem();
            item2.Header = "auto scale";
            item2.Click += AutoMenuItem_Click;

            // configure right-click behavior
            var menu = new ContextMenu();
            menu.Items.Add(item2);
            menu.Items.Add(item1);


            // Both plots share this one menu instance.
            wpfPlot1.ContextMenu = menu;

            wpfPlot2.ContextMenu = menu;

        }
        private void AutoMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // While this box is checked, Render refits the axes on every tick.
            AutoAxisCheckbox.IsChecked = true;
        }
        private void ClearPlot(object sender, RoutedEventArgs e)
        {
            lock (myLock)
            {
                try
                {
                    // Writing restarts at the first slot and stops shifting until the window is
                    // full again. The next sample limits drawing to that index, so older samples
                    // drop out of view.
                    nextDataIndex = 0;
                    movedata = false;

                    AutoAxisCheckbox.IsChecked = true;

                    // Render takes myLock again; Monitor locks are re-entrant on the same thread,
                    // so this call does not block.
                    Render(null, null);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
          
            
            // Applies the Gray1 theme, then passes two colors with alpha 0, making those
            // backgrounds fully transparent.
            wpfPlot1.plt.Style(ScottPlot.Style.Gray1);
            wpfPlot1.plt.Style(System.Drawing.Color.FromArgb(0, 42, 50, 58),
                System.Drawing.Color.FromArgb(0, 42, 50, 58));


            wpfPlot2.plt.Style(ScottPlot.Style.Gray1);
            wpfPlot2.plt.Style(System.Drawing.Color.FromArgb(0, 42, 50, 58),
                System.Drawing.Color.FromArgb(0, 42, 50, 58));
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribes first, so the previous block stops feeding samples into lists that are
            // about to be rebuilt.
            if (this.block != null)
            {
                block.DataChanged -= UpdateData;
            }
            try
            {
                LegendeLB.ItemsSource = null;
                // A context that is not a umsrBlock leaves block null, which also makes UpdateData
                // return at once.
                block = this.DataContext as umsrBlock;

                if (block == null)
                {
                    this.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    this.Visibility = Visibility.Visible;
                }

                // wpfPlot1 configuration
                wpfPlot1.plt.XLabel();
                wpfPlot1.plt.Legend(enableLegend: true, location: legendLocation.lowerRight,
                    shadowDirection: shadowDirection.none);


                // Time ticks on the upper plot are off by default because the lower plot shows
                // them; the digcount check further down revisits this.
                wpfPlot1.plt.Ticks(displayTicksX: false);

                wpfPlot1?.Configure(lockVerticalAxis: false);
                wpfPlot2?.Configure(lockVerticalAxis: true);


                // Fixes the lower plot's vertical range; with its vertical axis locked above, only
                // its time axis follows the data and the user.
                wpfPlot2.plt.AxisBounds(yMin: -0.1, yMax: 1.5);

                // Under the lock UpdateData takes, so a sample still running for the previous block
                // never meets the lists and arrays half reset or half built.
                lock (myLock)
                {
                    digindat.Clear();
                    xdat.Clear();
                    ydat.Clear();

                    nextDataIndex = 0;
                    linelist.Clear();
                    wpfPlot1.plt.Clear();
                    wpfPlot2.plt.Clear();

                    // Zeroes the shared timestamp array so no timestamps from the previous block
                    // remain.
                    System.Array.Clear(data, 0, data.Length);

                    int digcount, numcount;

                    numcount = digcount = 0;

                    // Numeric lines are added before digital ones, so every numeric line precedes
                    // every digital line in linelist, which sets the offsets UpdateData gives the
                    // digital lines.
                    foreach (var con in block.InConnectionList)
                    {
                        // Camera connections are skipped here and are also not logical, so they
                        // are plotted in neither chart.
                        if (con.DataType != BlockConnectionDataTyp.logical && con.DataType != BlockConnectionDataTyp.camera)
                        {
                            var line = new LineData() { plotter = wpfPlot1, IsIn = true, valsel = con.InIndex, connection = con };



                            // Every line uses the same data array as X and its own line.data as Y.
                            line.PlottableSignalXY = wpfPlot1.plt.PlotSignalXY(data, line.data);
                            line.Name = "num In-" + con.Label;
                            linelist.Add(line);
                            numcount++;
                        }
                    }

                    foreach (var con in block.OutConnectionList)
                    {
                        if (con.DataType != BlockConnectionDataTyp.logical && con.DataType != BlockConnectionDataTyp.camera)
                        {
                            var line = new LineData() { plotter = wpfPlot1, valsel = con.InIndex, connection = con };

                            line.PlottableSignalXY = wpfPlot1.plt.PlotSignalXY(data, line.data);
                            line.Name = "num Out-" + con.Label;
                            linelist.Add(line);
                            numcount++;
                        }
                    }

                    foreach (var con in block.InConnectionList)
                    {
                        if (con.DataType == BlockConnectionDataTyp.logical)
                        {
                            var line = new LineData() { plotter = wpfPlot2, IsIn = true, valsel = con.InIndex, IsDigital = true, connection = con };

                            line.PlottableSignalXY = wpfPlot2.plt.PlotSignalXY(data, line.data);
                            line.Name = "dig In-" + con.Label;
                            linelist.Add(line);
                            digcount++;
                        }
                    }


                    foreach (var con in block.OutConnectionList)
                    {
                        if (con.DataType == BlockConnectionDataTyp.logical)
                        {
                            var line = new LineData() { plotter = wpfPlot2, valsel = con.InIndex, IsDigital = true, connection = con };

                            line.PlottableSignalXY = wpfPlot2.plt.PlotSignalXY(data, line.data);
                            // Outputs with IsNot start hidden until the first sample, when
                            // UpdateData sets every line's visibility from its connection's
                            // ShowDiagramLine.
                            if (con.IsNot)
                            {
                                line.LineVisible = false;
                            }

                            line.Name = "dig Out-" + con.Label;
                            linelist.Add(line);
                            digcount++;
                        }
                    }

                    movedata = false;
                    LegendeLB.ItemsSource = linelist;

                

                    // Subscribed only after linelist is complete and still under the lock, so the
                    // first sample sees every line.
                    block.DataChanged += UpdateData;


                    if(numcount == 0)
                    {
                        wpfPlot1.Visibility = Visibility.Collapsed;
                    } else
                    {
                        wpfPlot1.Visibility = Visibility.Visible;
                    }

                    // With no digital lines, the lower chart is hidden and the upper chart must show
                    // its own time ticks.
                    if (digcount == 0)
                    {
                        wpfPlot2.Visibility = Visibility.Collapsed;
                        wpfPlot1.plt.Ticks(displayTicksX: true);
                    }
                    else
                    {
                        wpfPlot2.Visibility = Visibility.Visible;
                        wpfPlot1.plt.Ticks(displayTicksX: false);

                    }
                }
              
                AutoAxisCheckbox.IsChecked = true;


                // The X values are OLE Automation dates, so date-time ticks show them as clock
                // times.
                wpfPlot1.plt.Ticks(dateTimeX: true, dateTimeFormatStringX: "HH:mm:ss.ff");
                wpfPlot2.plt.Ticks(dateTimeX: true, dateTimeFormatStringX: "HH:mm:ss.ff");



                // Tells the next UpdateData to apply each connection's ShowDiagramLine to its
                // line.
                IsNewDataContext = true;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

        }

        private bool IsNewDataContext;

        private List<double> xdat;
        private List<double> ydat;
        private List<List<double>> digindat;

        object myLock;
        private double today;
        List<LineData> linelist;
        private int datacount;
        /// <summary>
        /// False while the window is filling; true once nextDataIndex has reached datacount, after
        /// which each sample shifts all arrays left by one.
        /// </summary>
        private bool movedata;

        /// <summary>
        /// Handler for the block's DataChanged event; it records one sample across all lines. Trace
        /// with datacount 3000: slots 0 to 2999 are filled while the index advances, and the sample
        /// written at 3000 sets movedata. Each later sample drops slot 0 by shifting slots 1 to
        /// 3000 down to 0 to 2999, then writes at 3000.
        /// </summary>
        private void UpdateData()
        {
            if (block == null)
            {
                return;
            }
            lock (myLock)
            {
                try
                {
                    float val = 0;
                    int dig = 0;

                    if (movedata)
                    {
                        // The timestamps are shifted before writing, so the new one lands in the
                        // freed last slot.
                        System.Array.Copy(data, 1, data, 0, datacount);
                    }
                    data[nextDataIndex] = System.DateTime.Now.ToOADate();
                    foreach (var line in linelist)
                    {
                        if (movedata)
                        {
                            System.Array.Copy(line.data, 1, line.data, 0, datacount);
                        }
                        if (line.IsIn)
                        {
                            // The value is read into val by reference, and val is reused for every
                            // line.
                            block.GetInConValue(line.valsel, ref val);
                        }
                        else
                        {
                            block.GetConValue(line.valsel, ref val);
                        }

                        // dig counts every line processed so far, numeric ones included. With two
                        // numeric lines, the first digital line gets +0.04 and the next +0.06, so
                        // lines at the same level are drawn slightly apart.
                        if (line.IsDigital)
                        {
                            val = val + (float)(dig * 0.02);
                        }

                        line.data[nextDataIndex] = val;
                        // Limits drawing to the slots written so far, so the zeroed slots past the
                        // index are not plotted.
                        line.PlottableSignalXY.maxRenderIndex = nextDataIndex;
                        dig++;
                    }

                    if (nextDataIndex >= datacount)
                    {
                        nextDataIndex = datacount;
                        movedata = true;
                    }
                    else
                    {
                        nextDataIndex++;
                    }

                    var app = Application.Current;
                    if (IsNewDataContext)
                    {
                        foreach (var item in linelist)
                        {
                            // Posted asynchronously to the application's dispatcher; each closure
                            // captures its own item, since a foreach variable is fresh on every
                            // iteration.
                            app.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                item.LineVisible = item.connection.ShowDiagramLine;
                            }));
                        }
                        IsNewDataContext = false;
                    }
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Timer handler, also called directly by ClearPlot with null arguments.
        /// </summary>
        private void Render(object sender, System.EventArgs e)
        {
            try
            {
                // The same lock UpdateData takes, so the arrays and render indices are not read
                // while a sample shifts them.
                lock (myLock)
                {
                    if (AutoAxisCheckbox.IsChecked == true)
                    {
                        // Refits both plots to the data on each tick while auto scaling is on.
                        wpfPlot1.plt.AxisAuto(0.01, 0.1, false, false, true);
                        wpfPlot2.plt.AxisAuto(0.01, 0.1, false, false, true);
                    }


                    // skipIfCurrentlyRendering drops this frame if a render is already under way.
                    wpfPlot1.Render(skipIfCurrentlyRendering: true);
                    wpfPlot2.Render(skipIfCurrentlyRendering: true);
                }

            }
            catch (System.Exception ex)
            {
                throw ex;
            }

        }
        private void DisableAutoAxis(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// On a zoom or pan of the upper plot, auto scaling stops so Render does not undo it. The
        /// lower plot then takes the same time range, so both stay aligned.
        /// </summary>
        private void wpfPlot1_AxisChanged(object sender, System.EventArgs e)
        {
                AutoAxisCheckbox.IsChecked = false;
            

                wpfPlot2.plt.MatchAxis(wpfPlot1.plt, horizontal: true, vertical: false);
                // Rendered at once rather than on the next timer tick.
                wpfPlot2.Render(skipIfCurrentlyRendering: false);

            
        }

        /// <summary>
        /// Mirror of wpfPlot1_AxisChanged in the other direction.
        /// </summary>
        private void wpfPlot2_AxisChanged(object sender, System.EventArgs e)
        {

                AutoAxisCheckbox.IsChecked = false;

                wpfPlot1.plt.MatchAxis(wpfPlot2.plt, horizontal: true, vertical: false);
                wpfPlot1.Render(skipIfCurrentlyRendering:false);

            
        }

        private void LegendeLB_Selected(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Highlights the selected legend entry: all lines go back to width 1, then the selection,
        /// if any, gets width 3, which appears on the next render.
        /// </summary>
        private void LegendeLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = LegendeLB.SelectedItem as LineData;
            foreach (var line in linelist)
            {
                line.PlottableSignalXY.lineWidth = 1;
            }
            if(item != null)
            {
                item.PlottableSignalXY.lineWidth = 3;
            }

        
        }

        /// <summary>
        /// Performs the same reset as the context menu's Clear Plot.
        /// </summary>
        private void ResetDataCheckbox_Click(object sender, RoutedEventArgs e)
        {
            ClearPlot(null, null);

        }

        /// <summary>
        /// This and the Hide/Show handlers below set LineVisible for one group of lines: all lines,
        /// numeric (not IsDigital), digital, inputs (IsIn) or outputs (IsOut).
        /// </summary>
        private void HideAllLines_Click(object sender, RoutedEventArgs e)
        {
            if (linelist != null)
            {
                foreach (var line in linelist)
                {
                    line.LineVisible = false;
                }
            }
        }

        private void ShowAllLines_Click(object sender, RoutedEventArgs e)
        {
            if (linelist != null)
            {
                foreach (var line in linelist)
                {
                    line.LineVisible = true;
                }
            }
        }

        private void HideNumLines_Click(object sender, RoutedEventArgs e)
        {
            if (linelist != null)
            {
                foreach (var line in linelist.Where(b => b.IsDigital == false))
                {
                    line.LineVisible = false;
                }
            }
        }

        private void ShowNumLines_Click(object sender, RoutedEventArgs e)
        {
            if (linelist != null)
            {
                foreach (var line in linelist.Where(b => b.IsDigital == false))
                {
                    line.LineVisible = true;
                }
            }
        }

        private void HideDigLines_Click(object sender, RoutedEventArgs e)
        {
            if(linelist != null)
            {
                foreach (var line in linelist.Where(b => b.IsDigital == true))
                {
                    line.LineVisible = false;
                }
            }
        }

        private void ShowDigLines_Click(object sender, RoutedEventArgs e)
        {
            if (linelist != null)
            {
                foreach (var line in linelist.Where(b => b.IsDigital == true))
                {
                    line.LineVisible = true;
                }
            }
        }

        private void HideInLines_Click(object sender, RoutedEventArgs e)
        {
            if (linelist != null)
            {
                // Output lines are never given IsIn, so this leaves them as they are.
                foreach (var line in linelist.Where(b => b.IsIn == true))
                {
                    line.LineVisible = false;
                }
            }
        }

        private void ShowInLines_Click(object sender, RoutedEventArgs e)
        {
            if (linelist != null)
            {
                foreach (var line in linelist.Where(b => b.IsIn == true))
                {
                    line.LineVisible = true;
                }
            }
        }

        private void HideOutLines_Click(object sender, RoutedEventArgs e)
        {
            if (linelist != null)
            {
                foreach (var line in linelist.Where(b => b.IsOut == true))
                {
                    line.LineVisible = false;
                }
            }
        }

        private void ShowOutLines_Click(object sender, RoutedEventArgs e)
        {
            if (linelist != null)
            {
                foreach (var line in linelist.Where(b => b.IsOut == true))
                {
                    line.LineVisible = true;
                }
            }
        }
    }
}
