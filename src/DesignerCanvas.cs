/*
 * Shows one sheet of a device program as a WPF canvas and lets the user edit it. Setting
 * umsr_device clears the canvas and adds an item for each switch block and each in-use device
 * block whose sheet number equals BlattNr. It then flushes layout and draws Connection and
 * SheetConnection elements from the stored links, so BlattNr has to be set before the device. For
 * a live device, a DispatcherTimer starts a BackgroundWorker that refreshes block data off the UI
 * thread and then updates Get-block items and connections on it. Mouse input drives rubber-band
 * selection and dropping new blocks, while F1 to F8, Escape and Delete change labels,
 * SelectedItems and the model, with deletions written back to the device's BlockList or
 * DesignerItems.
 */
namespace DiagramDesigner
{
    using DiagramDesigner.block;
    using DiagramDesigner.operation;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Xml;
    using umsr50_API.Blocks;
    using umsr50_API.Blocks.Designer;
    using umsr50_API.Log;
    using umsr50_API.umsrSystem;

    /// <summary>
    /// Canvas which represents the DesignSurface for DesignerItems.
    /// This type of Canvas is able to deal with dragged ContentControls.
    /// </summary>
    public class DesignerCanvas : Canvas,INotifyPropertyChanged
    {
        /// <summary>
        /// Indicates whether or not the items on the canvas should be aligned onto a invisible grid. 
        /// </summary> 
        public static bool UseRasterFang = true;

        /// <summary>
        /// Registered under the name "CPos", not the field's name; it backs the CPos property,
        /// which OnMouseMove sets to the pointer position on every move.
        /// </summary>
        public static readonly DependencyProperty PosProperty =
DependencyProperty.Register("CPos", typeof(Point), typeof(DesignerCanvas));

        /// <summary>
        /// Created on first read of ShowConnectionAndLabelCommand and reused after that.
        /// </summary>
        private ICommand _ShowConnectionAndLabelCommand;

        public System.Windows.Input.ICommand ShowConnectionAndLabelCommand
        {
            get
            {
                // The ?? assignment builds the handler only once, so every binding gets the same
                // command instance; its can-execute callback returns CanExecute, which is always
                // true.
                return _ShowConnectionAndLabelCommand ??
                      (_ShowConnectionAndLabelCommand = new DesignerItemCommandHandler(() =>
                      {
                          ShowConnectionAndLabel();
                      },
                      () => {
                          return CanExecute;
                      }));
            }
        }

        /// <summary>
        /// Turns labels on for every block item on the canvas; each item whose block is a
        /// SwitchBlock keeps its current showlabel value.
        /// </summary>
        public void ShowConnectionAndLabel()
        {
            // ToList takes a snapshot of the children, so the loop does not enumerate Children
            // while item setters run.
            var designerItems = this.Children.OfType<DesignerItem_Block>().ToList();
            foreach (var designerItem in designerItems)
            {
                // An item with a null block fails the is test and is treated like a device block,
                // so its label is switched on too.
                if (!( designerItem.block is SwitchBlock))
                {
                    designerItem.showlabel = true;
                }
               
           }
          
        }

        private ICommand _HideConnectionAndLabelCommand;

        public System.Windows.Input.ICommand HideConnectionAndLabelCommand
        {
            get
            {
                return _HideConnectionAndLabelCommand ??
                      (_HideConnectionAndLabelCommand = new DesignerItemCommandHandler(() =>
                      {
                          HideConnectionAndLabel();
                      },
                      () => {
                          return CanExecute;
                      }));
            }
        }

        /// <summary>
        /// Counterpart of ShowConnectionAndLabel that sets showlabel to false on the same set of
        /// items and skips the same SwitchBlock items.
        /// </summary>
        public void HideConnectionAndLabel()
        {
            var designerItems = this.Children.OfType<DesignerItem_Block>().ToList();
            foreach (var designerItem in designerItems)
            {
                if (!(designerItem.block is SwitchBlock))
                {
                    designerItem.showlabel = false;
                }
              
            }

        }

        private ICommand _ShowOpertionWindowCommand;

        public System.Windows.Input.ICommand ShowOpertionWindowCommand
        {
            get
            {
                return _ShowOpertionWindowCommand ??
                      (_ShowOpertionWindowCommand = new DesignerItemCommandHandler(() =>
                      {
                          ShowOpertionWindow();
                      },
                      () => {
                          return CanExecute;
                      }));
            }
        }

        /// <summary>
        /// Holds the one open operation window; null means none is open, and the next
        /// ShowOpertionWindow call creates one.
        /// </summary>
        private OperationWindow _operationWindow = null;

        /// <summary>
        /// Opens at most one operation window per canvas: the first call creates it with the device
        /// as DataContext and this canvas as parent, and later calls restore and focus that same
        /// window.
        /// </summary>
        public void ShowOpertionWindow()
        {
            if (_operationWindow == null)
            {
                _operationWindow = new OperationWindow();
                _operationWindow.DataContext = umsr_device;
                _operationWindow.parent = this;
                _operationWindow.Show();
            }
            else
            {
                // Restores a minimised window before activating it, so a repeated command brings
                // the existing window to the front instead of opening a second one.
                _operationWindow.WindowState = WindowState.Normal;
                _operationWindow.Activate();
            }
        }

        /// <summary>
        /// Must be called when the operation window closes; otherwise the reference stays set and
        /// ShowOpertionWindow would take the restore branch with that window.
        /// </summary>
        public void CloseOpertionWindow()
        {
            _operationWindow = null;
        }

        private ICommand _ShowSettingWindowCommand;

        public System.Windows.Input.ICommand ShowSettingWindowCommand
        {
            get
            {
                return _ShowSettingWindowCommand ??
                      (_ShowSettingWindowCommand = new DesignerItemCommandHandler(() =>
                      {
                          ShowSettingWindow();
                      },
                      () => {
                          return CanExecute;
                      }));
            }
        }

        /// <summary>
        /// Opens a new settings window each time and passes it the current device; ShowDialog
        /// blocks until the user closes it.
        /// </summary>
        public void ShowSettingWindow()
        {
            DesignerSettingsWindow designerSettingsWindow = new DesignerSettingsWindow();
            designerSettingsWindow.umsr_device = this.umsr_device;
            designerSettingsWindow.ShowDialog();
           
        }

        /// <summary>
        /// Always true, so all four commands on this canvas are always enabled.
        /// </summary>
        public bool CanExecute
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Closes an open operation window when the canvas leaves the visual tree, so it does not
        /// outlive the canvas.
        /// </summary>
        private void DesignerCanvas_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_operationWindow != null)
            {
                _operationWindow.Close();
            }
        }
        public ZoomBox ZoomBoxCtrl { get; set; }

        /// <summary>
        /// UMSR
        /// </summary>
        /// 
        //backgroundworker für block update
        private BackgroundWorker updatebackgroundWorker;

        /// <summary>
        /// Backing field for umsr_device; the Tick and DoWork handlers read it.
        /// </summary>
        private umsrDevice _umsr_device;

        /// <summary>
        /// Rebuilds the canvas for a device. The order matters: items first, then a layout flush,
        /// then connections, because connections are built by looking up the items already in
        /// Children.
        /// </summary>
        public umsrDevice umsr_device
        {
            get { return _umsr_device; }
            set
            {
                _umsr_device = value;
                // Removes every item and connection of the previous device, even when the same
                // device is set again.
                Children.Clear();
                // A null or file-view device has nothing to refresh, so a timer that a live device
                // started stops.
                if (_umsr_device == null || _umsr_device.FileViewMode)
                {
                    update_signal_timer.Stop();
                }
                // With a null device the canvas stays empty and the timer stays stopped.
                if (_umsr_device == null)
                {
                    return;
                }
                // Switch-block items and device-block items are both placed before
                // initDesignerBlocksConnections, which needs both kinds to resolve the two ends of
                // a link.
                initDesignerBlocks();
                initUmsrBlocks();

                this.UpdateLayout();
                // An empty Invoke at Loaded priority returns only after the dispatcher has run
                // queued work of higher priority, such as layout and render. This means the new
                // items are laid out before connections between them are created.
                this.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Loaded);
                initDesignerBlocksConnections();

                if (_umsr_device.FileViewMode == false)
                {
                    // Resets the interval to 200 ms every time a live device is set, overriding
                    // any earlier UpdateTimeIntervall value.
                    update_signal_timer.Interval = TimeSpan.FromMilliseconds(200);
                    // Removed first, so a device set again does not subscribe the handler twice.
                    update_signal_timer.Tick -= Update_signal_timer_Tick;
                    update_signal_timer.Tick += Update_signal_timer_Tick;
                    // Only sheet 0 starts refreshing on its own; other sheets refresh only after
                    // StartUpdateTimer is called.
                    if (BlattNr == 0)
                    {
                        update_signal_timer.Start();
                    }
                   
                    // A new worker is created for each live device set; until a live device has
                    // been set, the field is null and no Tick handler is attached.
                    updatebackgroundWorker = new BackgroundWorker();
                    updatebackgroundWorker.DoWork += updatebackgroundWorker_DoWork;
                    updatebackgroundWorker.RunWorkerCompleted += updatebackgroundWorker_RunWorkerCompleted;
                    updatebackgroundWorker.WorkerReportsProgress = true;
                    updatebackgroundWorker.WorkerSupportsCancellation = true;
                }

                // Fits the view to the new content when a ZoomBox is attached; otherwise nothing
                // happens.
                ZoomBoxCtrl?.ZoomAll();
            }
        }

        /// <summary>
        /// Ticks on the UI thread; its handler is attached only in the umsr_device setter for a
        /// live device.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer update_signal_timer = new System.Windows.Threading.DispatcherTimer();
        private void Update_signal_timer_Tick(object sender, EventArgs e)
        {
            // Skips the tick while the previous refresh is still running, so at most one
            // UpdateBlockData call runs at a time. For example, if a refresh takes 500 ms, the
            // ticks at 200 and 400 ms are dropped.
            if (updatebackgroundWorker.IsBusy == false)
            {
                updatebackgroundWorker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Runs on a worker thread and only reads new values into the device's block list; the UI
        /// elements are updated afterwards in RunWorkerCompleted.
        /// </summary>
        private void updatebackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //update the values of the blocks
            if (this.IsVisible == true)
            {
                _umsr_device.BlockList.UpdateBlockData();
            }
        }

        /// <summary>
        /// Runs after DoWork on the thread that started the worker, which is the UI thread here, so
        /// it can touch canvas children. An error is only written to the console, leaving the shown
        /// values unchanged until the next tick.
        /// </summary>
        private void updatebackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                MessageBox.Show("Operation was canceled");
            }
            else if (e.Error != null)
            {

                Console.WriteLine(e.Error.Message);
            }
            else
            {
                //update the blocks with new Data
                foreach (var designerItem in Children.OfType<DesignerItem_Control_Get_Block>().ToList())
                {
                    // Only Get-block items are refreshed from the new data; Set-block items and
                    // plain device-block items are not updated here.
                    designerItem.UpdateValues();
                }
                //update the connections with new Data
                foreach (var connect in this.Children.OfType<Connection>().ToList())
                {
                    connect.UpdateValue();
                }

                // Connections to blocks on other sheets are refreshed as well as the ones within
                // this sheet.
                foreach (var connect in this.Children.OfType<SheetConnection>().ToList())
                {
                    connect.UpdateValue();
                }
            }
        }

        /// <summary>
        /// Stops periodic refreshes; the worker keeps any run that is already in progress.
        /// </summary>
        public void StopUpdateTimer()
        {
            update_signal_timer.Stop();
        }

        /// <summary>
        /// Has an effect only once a live device has been set, because the Tick handler is attached
        /// only then.
        /// </summary>
        public void StartUpdateTimer()
        {
            update_signal_timer.Start();
        }

        /// <summary>
        /// Interval of the refresh timer in milliseconds, for example 1000 for one refresh per
        /// second; setting a live device resets it to 200.
        /// </summary>
        public double UpdateTimeIntervall
        {
            get
            {
                return update_signal_timer.Interval.TotalMilliseconds ;
            }
            set
            {
                update_signal_timer.Interval = TimeSpan.FromMilliseconds(value);
            }
        }

        /// <summary>
        /// Sheet number used to filter blocks and switch items. It is read only while umsr_device
        /// is being set, so changing it later does not re-filter the canvas.
        /// </summary>
        public int BlattNr { get; set; }
        /// <summary>
        /// Adds the first item that holds a non-switch device block to the selection without
        /// clearing what is already selected or setting IsSelected, then raises SelectedBlock so
        /// that the data view switches to it.
        /// </summary>
        public  void SelectFirstBlock()
        {
            var designerItems = this.Children.OfType<DesignerItem_Block>().ToList();
            foreach (var designerItem in designerItems)
            {
                if (designerItem.block != null && !(designerItem.block is SwitchBlock) )
                {
                    SelectedItems.Add(designerItem);
                    this.OnPropertyChanged("SelectedBlock");
                    break;
                }
            }
        }
        public DesignerItem MouseOverItem { get; set; }

        /// <summary>
        /// converted die connection list des UMSR Systems into die DesignerItem Connections und fügt sie in die Canvas ein
        /// </summary>
        private void initDesignerBlocksConnections()
        {
            // Snapshot of all block items just placed; both loops below look up connection ends in
            // this list rather than in Children.
            List<DesignerItem_Block> designerItems = this.Children.OfType<DesignerItem_Block>().ToList();

            // First pass: switch items on this sheet, except program comments, that are linked to
            // a device block through BlockId.
            foreach (var sb in from b in this.umsr_device.DesignerItems
                     where b.MetaInfo.BlattNummer == BlattNr
                           && b.DesignerTyp != DesignerItemType.ProgramComment
                           && (b.BlockId != InConnections.NotConnected)
                         select b)
            {
                Connection conn = null;
                // A switch item with input connections receives data, so the link runs from output
                // ValSel of the linked block to input 1 of the switch item. Without inputs, the
                // switch item is the source, so its output 1 feeds input ValSel of the block.
                if (sb.InConnectionList.Count() > 0)
                {
                     
                    // The switch item is matched by Id among items whose BlockCode is InfoBlock,
                    // and the linked block among items whose code is not InfoBlock, so a switch
                    // item and a device block with the same Id are told apart.
                    DesignerItem_Block dblock = designerItems.Where(b => b.block.Id == sb.Id && b.block.BlockCode == BlockCodes.InfoBlock).FirstOrDefault();
                    DesignerItem_Block dblock2 = designerItems.Where(b => b.block.Id == sb.BlockId && b.block.BlockCode != BlockCodes.InfoBlock).FirstOrDefault();
                    if ((dblock == null) || (dblock2 == null))
                    {
                        // Either end is missing on this sheet, so the link is only logged and no
                        // connection is drawn.
                        Logging.LogErr(string.Format("Fehler To: {0} / {1}; From {2} / {3};  ", sb.Id, dblock, sb.BlockId, dblock2));
                    }
                    else
                    {
                        conn = new Connection(dblock2, sb.ValSel, dblock, 1);
                        conn.ShowAsLabel = (dblock.block as SwitchBlock).ShowConnectionAsLabel;
                    }

                }
                else
                {
                    DesignerItem_Block dblock = designerItems.Where(b => b.block.Id == sb.Id && b.block.BlockCode == BlockCodes.InfoBlock).FirstOrDefault();
                    DesignerItem_Block dblock2 = designerItems.Where(b => b.block.Id == sb.BlockId && b.block.BlockCode != BlockCodes.InfoBlock).FirstOrDefault();
                    if ((dblock == null) || (dblock2 == null))
                    {
                        Logging.LogErr(string.Format("Fehler To: {0} / {1}; From {2} / {3};  ", sb.Id, dblock2, sb.BlockId, dblock));
                    }
                    else
                    {
                        conn = new Connection(dblock, 1, dblock2, sb.ValSel);
                        conn.ShowAsLabel = (dblock.block as SwitchBlock).ShowConnectionAsLabel;
                    }
                }
                if (conn != null)
                {
                    // Connections drawn as labels get z-index 100, above the ordinary connections
                    // at 10.
                    if (conn.ShowAsLabel == true)
                    {
                        Panel.SetZIndex(conn, 100);
                    }
                    else
                    {
                        Panel.SetZIndex(conn, 10);
                    }
                 
                    this.Children.Add(conn);
                    conn.UpdateLayout();
                }
                   
            }

         
            // Second pass: the inputs of each in-use device block on this sheet, except blocks
            // coded NotUsed, with one connection per connected input.
            foreach (umsrBlock ub in (from b in this.umsr_device.BlockList where b.IsBlockUse && (b.MetaInfo.BlattNummer == BlattNr) && (b.BlockCode != BlockCodes.NotUsed) select b))
            {
                foreach (var con in ub.InConnectionList)
                { 
                    Connection conn = null;
                    if (con.BlockId != InConnections.NotConnected)
                    {
                     
                        DesignerItem_Block dblock = designerItems.Where(b => b.block.Id == ub.Id && b.block.BlockCode != BlockCodes.InfoBlock).FirstOrDefault();
                        DesignerItem_Block dblock2 = designerItems.Where(b => b.block.Id == con.BlockId && b.block.BlockCode != BlockCodes.InfoBlock).FirstOrDefault();
                        // A source missing from this canvas lies on another sheet, so a
                        // SheetConnection is drawn from the source block taken from the whole
                        // BlockList into input InIndex. Since dblock2 is non-null past this
                        // branch, the next branch logs only a missing target item.
                        if (dblock2 == null)
                        {
                            SheetConnection conn2 = new SheetConnection(this.umsr_device.BlockList.Where(b => b.Id == con.BlockId).FirstOrDefault(), con.ValSel, dblock, con.InIndex);
                            Panel.SetZIndex(conn2, 10);
                            this.Children.Add(conn2);
                        }
                        else if ((dblock == null) || (dblock2 == null))
                        {
                            Logging.LogErr(string.Format("Fehler To: {0} / {1}; From {2} / {3};  ", ub.Id, dblock, con.BlockId, dblock2));
                        }
                        else
                        {
                            conn = new Connection(dblock2, con.ValSel, dblock, con.InIndex);
                            // Input n is shown as a label when bit n-1 of the target block's
                            // MetaInfo.Property is set. For example, with Property 5 (binary 101),
                            // input 3 tests mask 4 and is a label, while input 2 tests mask 2 and
                            // is drawn as a line.
                            conn.ShowAsLabel =((dblock.block.MetaInfo.Property & (1 << (con.InIndex - 1))) != 0);
                        }

                    }
                    if (conn != null)
                    {
                        // Unlike the switch-item pass, these connections always use z-index 10,
                        // even when shown as a label.
                        Panel.SetZIndex(conn, 10);
                        this.Children.Add(conn);
                    }
                  
                }
            }
        }

        /// <summary>
        /// Draws the input connections of one block just dropped onto the canvas, following the
        /// same rules as the second pass of initDesignerBlocksConnections, except that every
        /// in-sheet connection is shown as a label.
        /// </summary>
        private void InsertConnectionsFromNewBlock(umsrBlock newblock)
        {
            List<DesignerItem_Block> designerItems = this.Children.OfType<DesignerItem_Block>().ToList();
            //inserting the connections in the canvas from the new block

            foreach (var con in newblock.InConnectionList)
            {
                Connection conn = null;
                if (con.BlockId != InConnections.NotConnected)
                {
                    DesignerItem_Block dblock = designerItems.Where(b => b.block.Id == newblock.Id && b.block.BlockCode != BlockCodes.InfoBlock).FirstOrDefault();
                    DesignerItem_Block dblock2 = designerItems.Where(b => b.block.Id == con.BlockId && b.block.BlockCode != BlockCodes.InfoBlock).FirstOrDefault();
                    // A source that is not on this sheet gets a SheetConnection, which is drawn in
                    // the same way as during initial loading.
                    if (dblock2 == null)
                    {
                        SheetConnection conn2 = new SheetConnection(this.umsr_device.BlockList.Where(b => b.Id == con.BlockId).FirstOrDefault(), con.ValSel, dblock, con.InIndex);
                        Panel.SetZIndex(conn2, 10);
                        this.Children.Add(conn2);
                    }
                    else if ((dblock == null) || (dblock2 == null))
                    {
                        Logging.LogErr(string.Format("Fehler To: {0} / {1}; From {2} / {3};  ", newblock.Id, dblock, con.BlockId, dblock2));
                    }
                    else
                    {

                        conn = new Connection(dblock2, con.ValSel, dblock, con.InIndex);
                        //immer als lable anzeigen
                        conn.ShowAsLabel = true;
                     }

                }
                if (conn != null)
                {
                    Panel.SetZIndex(conn, 10);
                    this.Children.Add(conn);
                }
  
            }
        }
        /// <summary>
        /// initialise DesignerItems for UMSR_Programs
        /// </summary>
        private void initDesignerBlocks()
        {
            //DesignerItem-Blocks
            foreach (SwitchBlock ub in from b in this.umsr_device.DesignerItems
                                       where b.MetaInfo.BlattNummer == BlattNr
                                       && b.DesignerTyp != DesignerItemType.ProgramComment
                                       select b)
            {
                // One item per switch block on this sheet; program comments are left out here and
                // in the connection pass.
                DesignerItem designerItem = null;
                {
                    // These nine designer types get Set items and all others get Get items. OnDrop
                    // repeats this same list, so the two lists must be changed together.
                    if (ub.DesignerTyp == DesignerItemType.EventUMVir
                        || ub.DesignerTyp == DesignerItemType.EventVarChange
                        || ub.DesignerTyp == DesignerItemType.Timer200ms
                        || ub.DesignerTyp == DesignerItemType.Timer60s    //Timer
                        || ub.DesignerTyp == DesignerItemType.MonDetectErrorBlockchange
                        || ub.DesignerTyp == DesignerItemType.MonDetectErrorSwitchConnection
                        || ub.DesignerTyp == DesignerItemType.MonDetectErrorUMVariablechange
                        || ub.DesignerTyp == DesignerItemType.VarToHistVisu
                        || ub.DesignerTyp == DesignerItemType.Block_Control_Set)

                    {
                        designerItem = new DesignerItem_Control_Set_Block();
                        (designerItem as DesignerItem_Control_Set_Block).block = ub;
                    }
                    else
                    {
                        designerItem = new DesignerItem_Control_Get_Block();
                        (designerItem as DesignerItem_Control_Get_Block).block = ub;
                    }
                }


                // Negative stored positions are clamped to 0, so no item is placed left of or
                // above the canvas origin.
                Canvas.SetLeft(designerItem, Math.Max(0, ub.MetaInfo.PosX));
                Canvas.SetTop(designerItem, Math.Max(0, ub.MetaInfo.PosY));
                Children.Add(designerItem);
            }

        }

        /// <summary>
        /// stellt die Blöcke auf die Canvas
        /// </summary>
        private void initUmsrBlocks()
        {
            // Places every in-use device block of this sheet; unlike the connection pass, this
            // loop does not exclude blocks coded NotUsed.
            foreach (umsrBlock ubx in (from b in this.umsr_device.BlockList where b.IsBlockUse && (b.MetaInfo.BlattNummer == BlattNr) select b))
            {
                DesignerItem_Block designerItem = new DesignerItem_Block();
                designerItem.block = ubx;
                BlockItemControl blockControl = new BlockItemControl();
                blockControl.DataContext = ubx;
                // The block item shows a BlockItemControl bound to the block itself, so the
                // control reads its values directly from the model.
                designerItem.Content = blockControl;

                Canvas.SetLeft(designerItem, Math.Max(0, ubx.MetaInfo.PosX));
                Canvas.SetTop(designerItem, Math.Max(0, ubx.MetaInfo.PosY));
                Children.Add(designerItem);
            }
        }



        #region RubberBand

        /// <summary>
        /// Start of a rubber-band drag in canvas coordinates. It is set when the left button goes
        /// down on empty canvas and reset to null by OnMouseMove once the left button is up.
        /// </summary>
        private Point? rubberbandSelectionStartPoint = null;
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Created lazily by the getter, which also attaches the CollectionChanged handler. A
        /// collection assigned through the setter gets no such handler, so its changes do not raise
        /// SelectedBlock.
        /// </summary>
        private ObservableCollection<ISelectable> selectedItems;
        public ObservableCollection<ISelectable> SelectedItems
        {
            get
            {
                if (selectedItems == null)
                {
                    selectedItems = new ObservableCollection<ISelectable>();
                    this.selectedItems.CollectionChanged += SelectedItems_CollectionChanged; 
                }

                return selectedItems;
            }
            set { selectedItems = value; }
        }

        /// <summary>
        /// Every add, remove or clear raises SelectedBlock, so bindings re-read the getter, which
        /// also moves the IsCurrentDataShowBlock marker.
        /// </summary>
        private void SelectedItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("SelectedBlock");
        }
        /// <summary>
        /// Last non-switch block that was selected; SelectedBlock returns it while the selection
        /// holds no block or only a switch block.
        /// </summary>
        public umsr50_API.Blocks.umsrBlock _selectedBlock;

        /// <summary>
        /// The getter has side effects. For the first selected block item it clears
        /// IsCurrentDataShowBlock on all block items, marks that item and caches its block. If a
        /// switch item is selected first, or no block at all, the previously cached block is
        /// returned unchanged.
        /// </summary>
        public  umsr50_API.Blocks.umsrBlock SelectedBlock
        {
            get
            {
             
                var selitem = SelectedItems.OfType<DesignerItem_Block>().FirstOrDefault();
                if (selitem != null)
                {
                    if (selitem.block is SwitchBlock)
                    {
                        return _selectedBlock;
                    }
                    
                    var designerItems = this.Children.OfType<DesignerItem_Block>().ToList();
                    foreach (var designerItem in designerItems)
                    {
                        designerItem.IsCurrentDataShowBlock = false;
                    }
                    _selectedBlock = selitem.block;
                    selitem.IsCurrentDataShowBlock = true;
                }
                return _selectedBlock;

            }
        }
      

        /// <summary>
        /// Wraps the static UseRasterFang, so turning snapping on or off here affects drops on
        /// every DesignerCanvas.
        /// </summary>
        public bool RasterFang
        {
            get
            {
                return UseRasterFang;
            }
            set
            {
                UseRasterFang = value;
            }
        }


        private bool _ShowRaster  = false;

        /// <summary>
        /// Only stores the flag and raises PropertyChanged; this class never draws the grid itself.
        /// </summary>
        public bool ShowRaster
        {
            get
            {
                return _ShowRaster;
            }
            set
            {
                _ShowRaster = value;
                this.OnPropertyChanged("ShowRaster");
            }
        }

        public Point CPos
        {
            get { return (Point)GetValue(PosProperty); }
            set { SetValue(PosProperty, value); }
        }

        /// <summary>
        /// AllowDrop enables OnDrop, Focusable lets the canvas receive KeyDown after OnMouseDown
        /// focuses it, and Unloaded closes the operation window.
        /// </summary>
        public DesignerCanvas()
        {
            this.AllowDrop = true;
            SizeChanged += DesignerCanvas_SizeChanged;
            this.UseLayoutRounding = true;
            this.Unloaded += DesignerCanvas_Unloaded;
            this.Focusable = true;
            this.KeyDown += DesignerCanvas_KeyDown;
        
        }

        private void DesignerCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }


        /// <summary>
        /// A click on the canvas itself rather than on a child starts a rubber band and clears the
        /// selection. A right click returns before that, leaving the selection as it was. Focus is
        /// taken in every case so that the key handler works.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Source == this)
            {
                if (e.ChangedButton == MouseButton.Right)
                {
                    return;
                }
                this.rubberbandSelectionStartPoint = e.GetPosition(this);

                foreach (var item in SelectedItems)
                {
                    item.IsSelected = false;
                }
                // The foreach above goes through the SelectedItems getter, which creates the
                // collection, so the field is non-null here.
                selectedItems.Clear();
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    e.Handled = true;
                }
            }
            this.Focus();
        }

        /// <summary>
        /// While the left button stays down after a start point was recorded, each move adds a
        /// RubberbandAdorner from that point to the adorner layer; CPos is updated on every move.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                this.rubberbandSelectionStartPoint = null;
            }

            if (this.rubberbandSelectionStartPoint.HasValue)
            {
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
                if (adornerLayer != null)
                {
                    RubberbandAdorner adorner = new RubberbandAdorner(this, rubberbandSelectionStartPoint);
                    if (adorner != null)
                    {
                        adornerLayer.Add(adorner);
                    }
                }
            }

            this.CPos = e.GetPosition(this);
        }

        /// <summary>
        /// Handles four kinds of DragObject: BlockType creates a new device block, DesignerItemType
        /// creates a new switch block, RealBlockType places an existing block object, and anything
        /// else becomes a plain DesignerItem showing the dragged XAML. The XAML is parsed in every
        /// case, even where its content is replaced.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            DragObject dragObject = e.Data.GetData(typeof(DragObject)) as DragObject;
            if (dragObject != null && !string.IsNullOrEmpty(dragObject.Xaml))
            {
                DesignerItem newItem = null;
                object content = XamlReader.Load(XmlReader.Create(new StringReader(dragObject.Xaml)));

                if (content != null)
                {
                    if (dragObject.BlockType != null)
                    {
                        // Checked before any block is created, so when the limit is reached
                        // nothing is added to the model or the canvas.
                        if (this.umsr_device.BlockList.CanBlockInsert() == false)
                        {
                            MessageBox.Show("Die maximale Anzahl an Blöcken wurde schon verwendet. Es können keine weiteren Blöcke hinzugefügt werden.");
                            return;
                        }
                        // DesignerItem for new block
                        newItem = new DesignerItem_Block();
                        var newblock = umsrBlockFactory.GetBlock(umsr_device, 10, dragObject.BlockType.FunctionCode, dragObject.BlockType.ExtCode);
                        BlockItemControl blockControl = new BlockItemControl();
                        blockControl.DataContext = newblock;
                        newItem.Content = blockControl;
                       
                        // The sheet number is set before InitNewBlock, so initialisation already
                        // sees the block on this sheet.
                        newblock.MetaInfo.BlattNummer = this.BlattNr;
                        //block speichern
                        if (newblock.InitNewBlock() == false)
                        {
                            // A block whose initialisation fails is dropped silently, and the drop
                            // is left unhandled.
                            return;
                        }
                        (newItem as DesignerItem_Block).block = newblock;

                        // Clearing DesiredSize sends positioning down the grid-snapping path, with
                        // the drop point as the top-left corner; the two other block branches do
                        // the same.
                        dragObject.DesiredSize = null;
                    }
                    else if (dragObject.DesignerItemType != null)
                    {
                        umsr50_API.Blocks.Designer.SwitchBlock switchBlock = new umsr50_API.Blocks.Designer.SwitchBlock(umsr_device, 1, dragObject.DesignerItemType.Type) { IsControlBlock = true, };
                        switchBlock.MetaInfo.BlattNummer = BlattNr;
                        // Same type list as in initDesignerBlocks; the Set or Get item class
                        // chosen here must match what a reload would create.
                        if ( (dragObject.DesignerItemType.Type == DesignerItemType.EventUMVir)
                            || (dragObject.DesignerItemType.Type == DesignerItemType.EventVarChange)
                            || (dragObject.DesignerItemType.Type == DesignerItemType.Timer200ms)
                            || (dragObject.DesignerItemType.Type == DesignerItemType.Timer60s)    //Timer
                            || (dragObject.DesignerItemType.Type == DesignerItemType.MonDetectErrorBlockchange)//EventErrorControl
                            || (dragObject.DesignerItemType.Type == DesignerItemType.MonDetectErrorSwitchConnection)
                            || (dragObject.DesignerItemType.Type == DesignerItemType.MonDetectErrorUMVariablechange)
                            || (dragObject.DesignerItemType.Type == DesignerItemType.VarToHistVisu)
                            || (dragObject.DesignerItemType.Type == DesignerItemType.Block_Control_Set))
                        {
                            // DesignerItem for new block
                            newItem = new DesignerItem_Control_Set_Block();
                            (newItem as DesignerItem_Control_Set_Block).block = switchBlock;
                        }
                        else
                        {
                            // DesignerItem for new block
                            newItem = new DesignerItem_Control_Get_Block();
                            (newItem as DesignerItem_Control_Get_Block).block = switchBlock;
                        }
                        // Switch items show the dragged XAML itself, while device blocks show a
                        // BlockItemControl.
                        newItem.Content = content;
                        dragObject.DesiredSize = null;
                    }
                    else if(dragObject.RealBlockType !=null)
                    { 
                        // DesignerItem for new block
                        newItem = new DesignerItem_Block();
                        // The dropped block object already exists, so later it is not inserted
                        // into BlockList again; only its sheet is set, and
                        // RefreshUnusedHarwarelist updates the device's list.
                        umsr50_API.Blocks.umsrBlock newblock = dragObject.RealBlockType;
                        BlockItemControl blockControl = new BlockItemControl();
                        blockControl.DataContext = dragObject.RealBlockType;
                        newItem.Content = blockControl;
                        newblock.MetaInfo.BlattNummer = BlattNr;
                        (newItem as DesignerItem_Block).block = newblock;

                        dragObject.DesiredSize = null;
                        umsr_device.BlockList.RefreshUnusedHarwarelist();
                    }
                    else
                    {
                        newItem = new DesignerItem();
                        newItem.Content = content;
                    }
                  
                    // set MetaInfo des Blockes to the Drop Position
                    Point position = e.GetPosition(this);
                    // Only the plain DesignerItem branch can still hold a size, and that item is
                    // centred on the drop point. For example, a 100 by 60 item dropped at (30,
                    // 200) gets left max(0, -20) = 0 and top 170.
                    if (dragObject.DesiredSize.HasValue)
                    {
                        System.Windows.Size size = dragObject.DesiredSize.Value;
                        newItem.Width = size.Width;
                        newItem.Height = size.Height;
                        Canvas.SetLeft(newItem, Math.Max(0, position.X - newItem.Width / 2));
                        Canvas.SetTop(newItem, Math.Max(0, position.Y - newItem.Height / 2));
                    }
                    else
                    {
                        
                        var PosX = Math.Max(0, position.X);
                        var PosY = Math.Max(0, position.Y);
                        if (UseRasterFang)
                        {
                            // Snaps to a 25-pixel grid: (137, 62) becomes (125, 50). Math.Round
                            // rounds halves to even, so 62.5 gives 2.5, which becomes 2 and then
                            // 50, while 87.5 gives 3.5, which becomes 4 and then 100.
                            PosX = Math.Round(PosX/25,0) * 25;
                            PosY = Math.Round(PosY/25,0) * 25;
                        }
                        Canvas.SetLeft(newItem, PosX);
                        Canvas.SetTop(newItem, PosY);
                    }
                  
                    this.Children.Add(newItem);

                    // Same layout flush as in the umsr_device setter, so the new item is laid out
                    // before its position is read and its connections are drawn.
                    this.UpdateLayout();
                    this.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Loaded);
                    if (newItem is DesignerItem_Block)
                    {
                        //Die Position im Block speichern
                        umsrBlock block = (newItem as DesignerItem_Block).block;
                        // Positions are stored as ushort, so fractions are dropped (137.6 is
                        // stored as 137); they are never negative because of the clamping above.
                        block.MetaInfo.PosX = (ushort)Canvas.GetLeft(newItem);
                        block.MetaInfo.PosY = (ushort)Canvas.GetTop(newItem);

                        // Switch blocks go into DesignerItems. Device blocks go into BlockList
                        // only when newly created, and then get their input connections drawn.
                        if (block is SwitchBlock)
                        {
                            this.umsr_device.DesignerItems.InsertNewItem(block as SwitchBlock);
                        }
                        else
                        {
                            if (dragObject.RealBlockType == null)
                            {
                                this.umsr_device.BlockList.InsertNewBlock(block);
                            }
                            InsertConnectionsFromNewBlock(block);
                        }
                    }

                    // update selection
                    foreach (ISelectable item in SelectedItems)
                    {
                        // The selection is replaced by the new item alone.
                        item.IsSelected = false;
                    }
                    SelectedItems.Clear();
                    newItem.IsSelected = true;
                    SelectedItems.Add(newItem);
                }
                // Marked handled even when the XAML yielded no content and nothing was added.
                e.Handled = true;
            }
        }

        /// <summary>
        /// The canvas asks for the farthest right and bottom edge of any child plus a 500-pixel
        /// margin. For example, a child at left 300 with width 120 gives width 420 + 500 = 920.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();
            foreach (UIElement element in Children)
            {
                double left = Canvas.GetLeft(element);
                double top = Canvas.GetTop(element);
                // Children without an explicit position count as sitting at 0.
                left = double.IsNaN(left) ? 0 : left;
                top = double.IsNaN(top) ? 0 : top;
              
                // A child whose Measure throws is skipped and adds nothing to the size.
                try
                {
                    //measure desired size for each child (changed to from availableSize to constraint)
                    element.Measure(constraint);
                    Size desiredSize = element.DesiredSize;
                    if (!double.IsNaN(desiredSize.Width) && !double.IsNaN(desiredSize.Height))
                    {
                       
                        size.Width = Math.Max(size.Width, left + desiredSize.Width);
                        size.Height = Math.Max(size.Height, top + desiredSize.Height);
                    }
                }catch(Exception)
                {
                    
                }
            }
            size.Width += 500;
            size.Height += 500;
            return size;
        }

        /// <summary>
        /// F1 and F2 show or hide selected connections as labels, F3 adds the connections touching
        /// selected blocks, F5 and Escape clear the selection, F6 to F8 select by kind, and Delete
        /// removes selected connections and then selected blocks.
        /// </summary>
        public void DesignerCanvas_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.F1)
            {
                foreach (Connection item in SelectedItems.Where(b => b is Connection))
                {
                    item.ShowAsLabel = true;
                }
            }

            if (e.Key == Key.F2)
            {
                foreach (Connection item in SelectedItems.Where(b => b is Connection))
                {
                    item.ShowAsLabel = false;
                }
            } 
        
            if (e.Key == Key.F3)
            {
                var connects = this.Children.OfType<Connection>().ToList();
                // F3 adds every Connection whose From or To is a selected block, each only once.
                foreach (DesignerItem_Block block in SelectedItems.Where(b => b is DesignerItem_Block).ToList())
                {
                    if (block.IsSelected==true)
                    {
                        foreach (var item in connects.Where(b => (b != null) && ((b.From == block) || (b.To == block))).ToList())
                        {
                            item.IsSelected = true;
                            if (!SelectedItems.Contains(item)) SelectedItems.Add(item);
                        }
                    }
                   
                }
            }

            if ((e.Key == Key.F5) || (e.Key == Key.Escape))
            {
                foreach (var item in SelectedItems.ToList())
                {
                    item.IsSelected = false;
                }
                SelectedItems.Clear();
                // An empty selection with no connections ends the handler here; no other key
                // branch applies to F5 or Escape.
                if ((this.Children.OfType<Connection>().ToList() == null) ||( this.Children.OfType<Connection>().ToList().Count == 0))
                {
                    return;
                }
                
            }

            // F6 selects every selectable child; F7 only blocks; F8 only connections. F7 and F8
            // add to the current selection, each item once.
            if (e.Key == Key.F6)
            {
                // Clears the collection without first resetting IsSelected; every selectable child
                // is then selected again.
                SelectedItems.Clear();
                foreach (var item in this.Children.OfType<ISelectable>().ToList())
                {
                    item.IsSelected = true;
                    SelectedItems.Add(item);
                }
            }

            if (e.Key == Key.F7)
            {
                foreach (var item in this.Children.OfType<DesignerItem_Block>().ToList())
                {
                    item.IsSelected = true;
                    if (!SelectedItems.Contains(item)) SelectedItems.Add(item);
                }
            }
            if (e.Key == Key.F8)
            {
                foreach (var item in this.Children.OfType<Connection>().ToList())
                {
                    item.IsSelected = true;
                    if (!SelectedItems.Contains(item)) SelectedItems.Add(item);
                }
            }

            switch (e.Key)
            {
                // Connections are removed in a first pass and blocks in a second, so the links are
                // cleared in the model before DeleteBlock looks for connections.
                case Key.Delete:
                    if ((this.SelectedItems != null) && (this.SelectedItems.Count > 0))
                    {
                        foreach (ISelectable item in this.SelectedItems)
                        {
                            Connection connection = item as Connection;
                            if (connection != null && connection.To != null && connection.To.block != null)
                            {
                                // A switch block at the source end has its link reset to
                                // NotConnected with constant 0; a device block at the target is
                                // then told through OnInConnectionChange that its input changed.
                                if (connection.From.block is SwitchBlock)
                                {
                                    (connection.From.block as SwitchBlock).SetConnection(InConnections.NotConnected,PORTMODE.CONSTVALUE_0);
                                    if (connection.From != null)
                                    {
                                        connection.From.UpdateValues();
                                    }

                                    if (!(connection.To.block is SwitchBlock))
                                    {
                                        connection.To.block.OnInConnectionChange();
                                    }
                                }
                                else if (connection.To.block is SwitchBlock)
                                {
                                    (connection.To.block as SwitchBlock).SetConnection(InConnections.NotConnected,PORTMODE.CONSTVALUE_0);
                                    if (connection.To != null)
                                    {
                                        connection.To.UpdateValues();
                                    }
                                }
                                else
                                {
                                    // Between two device blocks, only the target's input ToPos is
                                    // reset to NotConnected with constant 0.
                                    connection.To.block.SetInToBlock(connection.ToPos, InConnections.NotConnected,PORTMODE.CONSTVALUE_0);
                                }
                                connection.ClearForRemove();
                                this.Children.Remove(connection);
                            }
                            // A SheetConnection only resets the input of its target on this sheet;
                            // the source block on another sheet is not changed.
                            SheetConnection conn2 = item as SheetConnection;
                            if (conn2 != null && conn2.To != null && conn2.To.block != null)
                            {
                                conn2.To.block.SetInToBlock(conn2.ToPos, InConnections.NotConnected, PORTMODE.CONSTVALUE_0);
                                conn2.ClearForRemove();
                                this.Children.Remove(conn2);
                            }
                          
                        }
                       foreach (ISelectable item in this.SelectedItems)
                        {
                            DesignerItem_Block designerItem = item as DesignerItem_Block;
                            if ((designerItem != null) && (designerItem.block != null))
                            {
                                DeleteBlock(designerItem);
                            }
                        }
                    
                    }
                    break;
            }
        }

        /// <summary>
        /// Removes a single Connection or block item with the same model updates as the Delete key.
        /// Any other object changes nothing except raising SelectedBlock.
        /// </summary>
        public void DeleteDesignerItem(Object item)
        {
            if (item == null)
            {
                return;
            }
           
                Connection connection = item as Connection;
                if (connection != null && connection.To != null && connection.To.block != null)
                {
                    if (connection.From.block is SwitchBlock)
                    {
                        (connection.From.block as SwitchBlock).SetConnection(InConnections.NotConnected, PORTMODE.CONSTVALUE_0);
                        if (connection.From != null)
                        {
                            connection.From.UpdateValues();
                        }


                        if (!(connection.To.block is SwitchBlock))
                        {
                            connection.To.block.OnInConnectionChange();
                        }
                    }
                    else if (connection.To.block is SwitchBlock)
                    {
                        (connection.To.block as SwitchBlock).SetConnection(InConnections.NotConnected, PORTMODE.CONSTVALUE_0);
                        if (connection.To != null)
                        {
                            connection.To.UpdateValues();
                        }
                    }
                    else
                    {
                        connection.To.block.SetInToBlock(connection.ToPos, InConnections.NotConnected, PORTMODE.CONSTVALUE_0);
                    }
                    connection.ClearForRemove();
                    this.Children.Remove(connection);
                }
             
                DesignerItem_Block designerItem = item as DesignerItem_Block;
                if ((designerItem != null) && (designerItem.block != null))
                {
                    DeleteBlock(designerItem);

                }

                OnPropertyChanged("SelectedBlock");
        }
        
        /// <summary>
        /// Returns false and changes nothing when the item has no block, when a device block is
        /// still linked to blocks on other sheets, or when the user answers No. Otherwise it
        /// removes the item's connections, the item and its model entry.
        /// </summary>
        private bool DeleteBlock(DesignerItem_Block di)
        {
            if ((di == null) || (di.block == null))
            {
                return false;
            }
            //von der Connection entfernen
            var block = di.block;

            if (!(block is SwitchBlock))
            {
                // A non-null text lists the links to other sheets, which the user has to delete by
                // hand first.
                string text = umsr_device.BlockList.GetConnectedBlocksFromOtherSheetAsText(block);
                if (text != null)
                {

                    MessageBox.Show("Dieser Block ist noch mit Blöcken auf anderen Blättern verbunden. \nDiese Verbindungen müssen zuvor manuell gelöcht werden.\n\n" + text);
                    return false;
                }
            }
            //failsave message for delete blocks
            string messageBoxText = String.Format("Diesen Block löschen: {0}", block.NameIdText);
            // Holding left Shift skips the confirmation; switch blocks are never asked about.
            if ((System.Windows.Input.Keyboard.GetKeyStates(System.Windows.Input.Key.LeftShift) & System.Windows.Input.KeyStates.Down) > 0)
            {
               
            }
            else if (block is SwitchBlock)
            {
            }
            else if (MessageBox.Show(messageBoxText, "Diesen Block löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return false;
            }

            // Removes every Connection with this item at either end and clears the link in the
            // model on the other side.
            foreach (var item in this.Children.OfType<Connection>().ToList().Where(b => (b!=null) && ((b.From == di) || (b.To == di))).ToList())
            {
                if (item.From.block is SwitchBlock)
                {
                    (item.From.block as SwitchBlock).RemoveConnection();
                    if (item.From != null)
                    {
                        item.From.UpdateValues();
                    }
                }
                else if (item.To.block is SwitchBlock)
                {
                    (item.To.block as SwitchBlock).RemoveConnection();
                    if (item.To != null)
                    {
                        item.To.UpdateValues();
                    }
                }
                else
                {
                    umsrBlock Block_for_update = item.To.block;
                    // When the deleted block is the target, its own input is not reset, because
                    // ClearBlock below clears the whole block. For example, with a link from A to
                    // B, deleting A resets B's input, while deleting B resets nothing here.
                    if (Block_for_update != di.block)
                    {
                        Block_for_update.SetInToBlock(item.ToPos, InConnections.NotConnected, PORTMODE.CONSTVALUE_0);
                    }
                }
                item.ClearForRemove();
                this.Children.Remove(item);

            }
            // The item is removed from the canvas first, and then its model entry is cleared by Id
            // in DesignerItems or BlockList, matching where it was inserted.
            this.Children.Remove(di);
            if (block is SwitchBlock)
            {
                this.umsr_device.DesignerItems.ClearBlock(block.Id);
            }
            else
            {
                this.umsr_device.BlockList.ClearBlock(block.Id);
            }
            return true;
        }
        #endregion
    }
}
