/*
 * Wraps a block (umsrBlock) as a designer item. It exposes lazily built commands to edit meta
 * data, toggle connector labels and edit a date/time value. It also writes the connector
 * decorator's ControlTemplate as XAML text from the block's input and output connection lists,
 * then parses it at run time. DesignerItemCommandHandler turns two delegates into an ICommand for
 * these commands. The showlabel flag is stored in block.MetaInfo, and the generated template reads
 * it through a DataTrigger, so block must be set before the flag or the template is used.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using umsr50_API.Blocks;
using umsr50_API.Blocks.Designer;

namespace DiagramDesigner
{
    /// <summary>
    /// Adapts an action and a can-execute delegate to ICommand; the command parameter is ignored by
    /// both Execute and CanExecute.
    /// </summary>
    public class DesignerItemCommandHandler : ICommand
    {
        private Action _action;
        private Func<bool> _canExecute;

        public DesignerItemCommandHandler(Action action, Func<bool> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager.RequerySuggested, so WPF asks CanExecute
            // again whenever the CommandManager requeries, with no explicit raise here.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute();
        }

        public void Execute(object parameter)
        {
            _action();
        }
    }

    public partial class DesignerItem_Block : DesignerItem
    {
        private ICommand   _EditMetaDataCommand;
        private ICommand   _SchowLabelCommand;
        private ICommand   _EditDateTimeCommand;

        public ICommand EditMetaDataCommand
        {
            get
            {
                // Created on the first read and cached, so every binding to this property shares
                // one handler instance.
                return _EditMetaDataCommand ?? (_EditMetaDataCommand = new DesignerItemCommandHandler(() => { EditMetaData(); }, () => { return CanExecute; }));
            }
        }

        public ICommand SchowLabelCommand
        {
            get
            {
                return _SchowLabelCommand ?? (_SchowLabelCommand = new DesignerItemCommandHandler(() => { ShowLabel(); }, () => { return CanExecute; }));
            }
        }
        public void ShowLabel()
        {
            // Goes through the showlabel setter, which writes to block.MetaInfo and raises the
            // change that the template's DataTrigger reacts to.
            showlabel = !showlabel;
        }


        public ICommand EditDateTimeCommand
        {
            get
            {
                return _EditDateTimeCommand ?? (_EditDateTimeCommand = new DesignerItemCommandHandler(() => { EditDateTime(); }, () => { return CanExecute; }));
            }
        }
        public void EditDateTime()
        {
            // Acts only when a block is set and this item is a DesignerItem_Control_Set_Block; for
            // any other item it silently does nothing.
            if (block == null) return;
            DiagramDesigner.block.DesignerItem_Control_Set_Block dtcontol = this as DiagramDesigner.block.DesignerItem_Control_Set_Block;
            if (dtcontol == null) return;

            DTEditWindow dte = new DTEditWindow();
            dte.dtwert = dtcontol.InIntValue;
            bool? result = dte.ShowDialog();
            // ShowDialog returns false or null on cancel; only an explicit true writes the edited
            // value back.
            if (result != true) return;
            dtcontol.InIntValue = dte.dtwert;
            // Both names are raised so bindings to either InIntValue or InDtValue refresh after
            // the write.
            OnPropertyChanged("InIntValue");
            OnPropertyChanged("InDtValue");
        }

        /// <summary>
        /// Empty here; derived items override it.
        /// </summary>
        public virtual void UpdateValues()
        {
         
        }

        public bool CanExecute
        {
            get
            {
                // Always true, so all three commands built above are always enabled.
                return true;
            }
        }

        private umsrBlock _block;

        public umsrBlock block
        {
            get { return _block; }
            set
            {
                _block = value;
                OnPropertyChanged("block");
            }
        }

        public string ToolTipTitel
        {
            // Reads straight through block, so it requires block to be set.
            get { return this.block.ToolTipTitel; }
        }
        public string ToolTipDesc
        {
            get { return this.block.ToolTipDesc; }
        }

        public desB pos { get; set; }

        public bool showlabel
        {
            // Kept on the block's MetaInfo rather than on this item, so the flag stays with the
            // block.
            get { return block.MetaInfo.ShowConnectionLabel; }
            set { block.MetaInfo.ShowConnectionLabel = value; OnPropertyChanged("showlabel"); }
        }

        private bool _iscurrentdatashowblock;
        public bool IsCurrentDataShowBlock
        {
            get { return _iscurrentdatashowblock; }
            set { _iscurrentdatashowblock = value; OnPropertyChanged("IsCurrentDataShowBlock"); }
        }

        /// <summary>
        /// A label as attribute text of the generated XAML: XML-escaped, and a leading brace marked
        /// literal, so it is not read as a markup extension.
        /// </summary>
        private static string XamlAttributeText(string text)
        {
            // Appending "" turns a null label into an empty string before escaping. For example,
            // "a<b" becomes "a&lt;b", and "{x}" becomes "{}{x}".
            string escaped = System.Security.SecurityElement.Escape(text + "");
            return escaped.StartsWith("{") ? "{}" + escaped : escaped;
        }

        public override void InsertConnectorTemplate(Control connectorDecorator)
        {
            if (block == null) return;
            if (block.InConnectionList == null) return;
            if (block.OutConnectionList == null) return;

            StringBuilder textcontent = new StringBuilder();

            int Icount = block.InConnectionList.Count();
            int Ocount = block.OutConnectionList.Count();

            if (block == null) return;

            // Rows needed for connectors are the larger of the two list counts. With 3 inputs and
            // 2 outputs, Rowcount is 3. The grid then has 5 rows: a 10-unit top row, 3 star rows
            // and a 10-unit bottom row.
            int Rowcount = Ocount;
            if (Rowcount < Icount) Rowcount = Icount;
            this.MinHeight = 30;  //1 Connector Y + 10+10

            textcontent.AppendLine("    <ControlTemplate>");
            // Columns 0 to 4 hold input connectors, input labels, the block body, output labels
            // and output connectors.
            textcontent.AppendLine("           <Grid Name=\"MyTG\" VerticalAlignment=\"Stretch\" Margin=\"-7\">");
            textcontent.AppendLine("                 <Grid.ColumnDefinitions>");
            textcontent.AppendLine("                      <ColumnDefinition Width=\"Auto\"></ColumnDefinition>");
            textcontent.AppendLine("                      <ColumnDefinition Width=\"Auto\"></ColumnDefinition>");
            textcontent.AppendLine("                     <ColumnDefinition Width=\"*\"></ColumnDefinition>");
            textcontent.AppendLine("                     <ColumnDefinition Width=\"Auto\"></ColumnDefinition>       ");
            textcontent.AppendLine("                      <ColumnDefinition Width=\"Auto\"></ColumnDefinition>");
            textcontent.AppendLine("                  </Grid.ColumnDefinitions>");

            textcontent.AppendLine("                 <Grid.RowDefinitions>");
            textcontent.AppendLine("                     <RowDefinition Height=\"10\"></RowDefinition>");

            for (int i = 0; i < Rowcount; i++)
            {
                textcontent.AppendLine("                     <RowDefinition Height=\"*\"></RowDefinition>");
            }

            textcontent.AppendLine("                     <RowDefinition Height=\"10\"></RowDefinition>");
            textcontent.AppendLine("                 </Grid.RowDefinitions>");

            int ChInNr = 1;

            // MaskBorder is transparent and ignores hit tests. It exists as a named element whose
            // Visibility the label TextBlocks bind to, so the trigger can hide every label by
            // collapsing this one border.
            textcontent.AppendFormat(" <Border  Margin=\"-15,0,-15,0\"   IsHitTestVisible=\"False\" Visibility=\"Visible\" Name=\"MaskBorder\" Grid.Row=\"1\" Grid.RowSpan=\"{0}\" Grid.Column=\"2\"  Grid.ColumnSpan=\"1\" Background=\"#00FFFF00\"  BorderThickness=\"0\" BorderBrush=\"LightCoral\"></Border>", Rowcount);
            // A second empty border in the body column with MinWidth 50 keeps that column from
            // shrinking to nothing.
            textcontent.AppendFormat(" <Border  Margin=\"0\" Padding=\"30,0\"  IsHitTestVisible=\"False\" Visibility=\"Visible\" Grid.Row=\"1\" Grid.RowSpan=\"{0}\" Grid.Column=\"2\"  MinWidth=\"50\" Grid.ColumnSpan=\"1\"></Border>", Rowcount);
            foreach (umsrBlockConnection bc in block.InConnectionList)
            {
                // Entries not flagged IsIn are skipped without advancing ChInNr, so drawn inputs
                // stay in contiguous rows. Icount still counts every list entry.
                if (bc.IsIn == false) continue;

                // Doubled braces in a format string emit single literal braces, producing a real
                // {Binding ...} markup extension in the XAML.
                textcontent.AppendFormat("<TextBlock  Padding=\"7,0\" Visibility=\"{{Binding Visibility, ElementName=MaskBorder}}\" Margin=\"-5,0,1,0\"   Foreground=\"#B1ffffff\"  FontSize=\"10\" Grid.Column=\"1\"  Grid.Row=\"{0}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Left\" Text=\"{1}\" />\n",
                                                                         ChInNr, XamlAttributeText(bc.Label));

                // "&#x0a;" is an XML line-feed entity, so a non-empty description appears on a
                // second tooltip line. AllowHide is false only for SwitchBlock.
                textcontent.AppendFormat("<s:Connector IsAnalog=\"{3}\" Grid.Column=\"0\"  IsIn=\"true\" Grid.Row=\"{0}\" Orientation=\"Left\" VerticalAlignment=\"Center\"   DataType=\"{7}\" HorizontalAlignment=\"Left\" ToolTip=\"{1}\" x:Name=\"InChList{2}\"  ConPos = \"{5}\"   IsfullBlockSelect = \"{4}\"  BlockConIndex=\"{0}\"  BlockConCount=\"{6}\"  CanInSet=\"{8}\" Tag=\"{{Binding block.{9} }}\"  AllowHide= \"{10}\"  RisingEdgeIn =  \"{11}\" FallingEdgeIn =  \"{12}\" ConnectorLabel=\"{13}\" />\n",

                    ChInNr,
                    string.Format("{0} Eingang: {1} [{2}] {3} ", bc.DataTypeText, System.Security.SecurityElement.Escape(bc.Label + ""), bc.InIndex, bc.Desc.Length > 0 ? "&#x0a;" + bc.DescXAML : ""),
                                bc.InIndex,//2

                                bc.DataType == BlockConnectionDataTyp.Logic ? "false" : "true",

                                "false",
                                bc.InIndex,

                                Icount,

                                bc.DataType,

                                bc.CanInSet ? "true" : "false",
                                bc.BindingVar,
                                this.block is SwitchBlock ? "false" : "true",
                                bc.RisingEdgeIn ? "true":  "false",
                                bc.FallingEdgeIn ? "true":  "false",

                                XamlAttributeText(bc.Label)
                );


                // ChInNr is the grid row and starts at 1 because row 0 is the top padding row.
                ChInNr++;
            }

            // Reset so outputs also start in row 1, in their own columns.
            ChInNr = 1;
            foreach (umsrBlockConnection bc in block.OutConnectionList)
            {
                // Unlike the input loop, no entry is skipped here; every output connection gets a
                // label and a connector.
                textcontent.AppendFormat("<TextBlock   Padding=\"7,0\" Visibility=\"{{Binding Visibility, ElementName=MaskBorder}}\" Margin=\"2,0,-5,0\"   Foreground=\"#B1ffffff\" FontSize=\"10\" Grid.Column=\"3\"  Grid.Row=\"{0}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Right\" Text=\"{1}\" />\n",
                                                ChInNr, XamlAttributeText(bc.Label));
                // x:Name and ConPos both use InIndex, so InIndex values must be unique within the
                // output list (and likewise within the input list). Otherwise the names collide
                // inside the template's namescope and loading fails. IsfullBlockSelect carries the
                // connection's IsIn flag here, while inputs always pass false.
                textcontent.AppendFormat("<s:Connector IsAnalog=\"{3}\" IsIn=\"false\" Grid.Column=\"4\"  Grid.Row=\"{0}\" Orientation=\"Right\" BlockConIndex=\"{0}\" BlockConCount=\"{5}\" IsNot=\"{6}\"  DataType=\"{7}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Right\" ToolTip=\"{1}\" x:Name=\"OutChList{2}\"  ConPos = \"{2}\"  IsfullBlockSelect = \"{4}\"  CanInSet=\"{8}\"  AllowHide= \"{9}\"   ImpulsOut =  \"{10}\" ConnectorLabel=\"{11}\"/>\n",
                   ChInNr,
                   string.Format("{0} Ausgang: {1} [{2}] {3} ", bc.DataTypeText, System.Security.SecurityElement.Escape(bc.Label + ""), bc.InIndex, bc.Desc.Length > 0 ? "&#x0a;" + bc.DescXAML : ""),
                                bc.InIndex,
                                bc.DataType == BlockConnectionDataTyp.Logic ? "false" : "true",
                                bc.IsIn == true  ? "true" : "false",
                                Ocount,
                                bc.IsNot == true ? "true" : "false",
                                bc.DataType,

                                bc.CanInSet ? "true" : "false",
                                this.block is SwitchBlock ? "false" : "true",
                                bc.ImpulsOut ? "true" : "false",

                                XamlAttributeText(bc.Label));

                ChInNr++;
            }


            textcontent.AppendLine("            </Grid>");

            textcontent.AppendLine("              <ControlTemplate.Triggers>");
            // Binds to the templated parent's showlabel property. When it is False, MaskBorder
            // collapses, and every label bound to its Visibility collapses with it.
            textcontent.AppendLine("                 <DataTrigger Value=\"False\" Binding=\"{Binding RelativeSource={RelativeSource TemplatedParent},Path=showlabel}\">");
            textcontent.AppendLine("                      <Setter TargetName=\"MaskBorder\" Property=\"Visibility\" Value=\"Collapsed\"/>");
            textcontent.AppendLine("                 </DataTrigger>       ");
            textcontent.AppendLine("              </ControlTemplate.Triggers>");


            textcontent.AppendLine("       </ControlTemplate>");
            string xamlcontrol = textcontent.ToString();

            // The generated text declares no xmlns. The ParserContext supplies the default WPF
            // namespace, x, and the s prefix mapped to the DiagramDesigner namespace and assembly
            // where Connector is resolved.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xamlcontrol));
            ParserContext context = new ParserContext();
            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            context.XmlnsDictionary.Add("s", "clr-namespace:DiagramDesigner;assembly=DiagramDesigner");
            // XamlReader.Load throws if the generated text is not valid XAML. Each call replaces
            // any previously assigned template.
            connectorDecorator.Template = (ControlTemplate)XamlReader.Load(stream, context);
        }
    }
}
