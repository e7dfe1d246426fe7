using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using umsr_port.pm;
using umsr_port.pm.controls;
using System.Windows.Input;
using System.ComponentModel;

namespace DiagramDesigner
{
    /// <summary>
    /// Block item whose connector template is generated from the block's channel list and rebuilt
    /// on each InsertConnectorTemplate call.
    /// </summary>
    public class DesignerItem_Block : DesignerItem ,INotifyPropertyChanged
    {
        /// <summary>
        /// The class lists INotifyPropertyChanged again, so bindings subscribe to this event rather
        /// than to the base member it hides.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        private ICommand _EditMetaDataCommand;
        public ICommand EditMetaDataCommand
        {
            get
            {
                // Created once on first access, then the same command instance is returned.
                return _EditMetaDataCommand ?? (_EditMetaDataCommand = new DesignerItemCommandHandler(() => EditMetaData(), () => CanExecute));
            }
        }
        public bool CanExecute { get { return true; } }
        public void EditMetaData()
        {
            if (block == null)
                return;
              BlockSettingsWindow settingsWin = new BlockSettingsWindow();
            settingsWin.block = block;
             settingsWin.CanTypEdit = false;

             settingsWin.ShowDialog();
            // Runs whatever ShowDialog returns.
            block.WriteMetaParameter();

        
        }

        public umsr_port.pmBlock block { get; set; } // контейнер



        private bool _sl;
      

        /// <summary>
        /// The name "showlabel" must match the DataTrigger path in the generated template.
        /// </summary>
        public Boolean showlabel {
            get {
                return _sl; 
              } 
            set {
               _sl = value;
                OnPropertyChanged(new PropertyChangedEventArgs("showlabel"));
              } 
        }
        public desB pos
        {
            get; // положение блока
            set;
        }

        public override void InsertConnectorTemplate(System.Windows.Controls.Control connectorDecorator)
        {
          
            StringBuilder s = new StringBuilder();

            int inChN = 0; // количество входных каналов отображаемых
            int outChN = 0;// количество выходных каналов отображаемых
            if (block == null)
                return;
            if (block.IODescList != null)
            {
                inChN = block.IODescList.Where(b => b.IsIn == true).Count();
                // Rows are sized for all outputs, including the IsCodeVal ones that the output
                // loop skips.
                outChN = block.IODescList.Where(b => b.IsIn == false).Count();
            }

            int minRowCount = outChN;
            if (minRowCount < inChN)
                minRowCount = inChN;
            // привязка размеров элемента обязательная
            this.MinHeight = (minRowCount+2)*20;

            s.AppendLine("    <ControlTemplate>" );


			s.AppendLine("           <Grid Name=\"MyTG\" VerticalAlignment=\"Stretch\" Margin=\"-7\">" );
			s.AppendLine("                 <Grid.ColumnDefinitions>");
			s.AppendLine("                      <ColumnDefinition Width=\"Auto\"></ColumnDefinition>" );
			s.AppendLine("                      <ColumnDefinition Width=\"Auto\"></ColumnDefinition>" );
			s.AppendLine("                     <ColumnDefinition Width=\"*\"></ColumnDefinition>" );
			s.AppendLine("                     <ColumnDefinition Width=\"Auto\"></ColumnDefinition>       " );
			s.AppendLine("                      <ColumnDefinition Width=\"Auto\"></ColumnDefinition>" );

			s.AppendLine("                  </Grid.ColumnDefinitions>");
			s.AppendLine("                 <Grid.RowDefinitions>");
			s.AppendLine("                     <RowDefinition Height=\"*\"></RowDefinition>");
			s.AppendLine("                     <RowDefinition Height=\"*\"></RowDefinition>");

            for (int i = 0;i<minRowCount;i++)
                s.AppendLine("                     <RowDefinition Height=\"*\"></RowDefinition>");


            s.AppendLine("                 </Grid.RowDefinitions>");
            // Row 0 stays empty, so channels occupy rows 1 to minRowCount.
            int rnD = 1;

            // Transparent and not hit-testable, so it does not block clicks. Labels bind to its
            // Visibility, so collapsing it hides every label.
            s.AppendFormat( @" <Border  Margin=""-15,0,-15,0""   IsHitTestVisible=""False"" Visibility=""Visible"" Name=""MaskBorder"" Grid.Row=""1"" Grid.RowSpan=""{0}"" Grid.Column=""1""  Grid.ColumnSpan=""3"" Background=""#00FFFFFF"" ></Border>", minRowCount);

            // имитировать создание входных каналов
            if (block.IODescList != null)
            {
                foreach (pmBlockIODesc d in block.IODescList)
                {
                    // входы в левой стороне блока
                    if (d.IsIn)
                    {

                   
                        s.AppendFormat("<Line   Margin=\"12,0,0,0\"  SnapsToDevicePixels=\"True\" VerticalAlignment=\"Center\" Grid.Row=\"{0}\"  Stroke=\"{1}\" StrokeThickness=\"5\" X2=\"15\" ></Line>", rnD, d.IsDigital ? "Red" : "Black");
                        // Double braces survive AppendFormat as literal braces. Labels are escaped
                        // because they go into XML attributes.
                        s.AppendFormat("<TextBlock  Padding=\"7,0\" Visibility=\"{{Binding Visibility, ElementName=MaskBorder}}\" Margin=\"-15,0,2,0\" Background=\"#FF2B4A5E\"  Foreground=\"White\"  FontSize=\"12\" Grid.Column=\"1\"  Grid.Row=\"{0}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Left\" Text=\"{1}\" />\n", rnD, System.Security.SecurityElement.Escape(d.Label));
                        // Connector names must be unique within the template, so InIndex must not
                        // repeat among inputs. IsAnalog is the inverse of IsDigital.
                        s.AppendFormat("<s:Connector IsAnalog=\"{3}\" Grid.Column=\"0\"  IsIn=\"true\" Grid.Row=\"{0}\" Orientation=\"Left\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Left\" ToolTip=\"{1}\" Name=\"InChList{2}\"  ConPos = \"{5}\"   IsfullBlockSelect = \"{4}\" />\n", rnD, System.Security.SecurityElement.Escape(d.Label + " " + d.Desc), d.InIndex, d.IsDigital ? "false" : "true", d.IsfullBlockSelect ? "true" : "false",d.InIndex);
                        rnD++;
                    }
                }

            }

            // имитировать создание выходных каналов

            rnD = 1;
            if (block.IODescList != null)
            {
                foreach (pmBlockIODesc d in block.IODescList.Where( b=>b.IsCodeVal==false))
                {

                    if (d.IsIn == false)
                    {
                        s.AppendFormat("<Line  Grid.Column=\"4\"   Margin=\"0,0,12,0\"  SnapsToDevicePixels=\"True\"  VerticalAlignment=\"Center\" Grid.Row=\"{0}\"  Stroke=\"{1}\" StrokeThickness=\"5\" X2=\"15\"  HorizontalAlignment=\"Right\" ></Line>", rnD, d.IsDigital ? "Red" : "Black");
                        s.AppendFormat("<TextBlock   Padding=\"7,0\" Visibility=\"{{Binding Visibility, ElementName=MaskBorder}}\" Margin=\"2,0,-13,0\" Background=\"#FF2B4A5E\"  Foreground=\"White\" FontSize=\"11\" Grid.Column=\"3\"  Grid.Row=\"{0}\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Right\" Text=\"{1}\" />\n", rnD, System.Security.SecurityElement.Escape(d.Label));
                        // For outputs, ChSel supplies both the name suffix and ConPos, so it must
                        // not repeat.
                        s.AppendFormat("<s:Connector IsAnalog=\"{3}\" IsIn=\"false\" Grid.Column=\"4\"  Grid.Row=\"{0}\" Orientation=\"Right\" VerticalAlignment=\"Center\" HorizontalAlignment=\"Right\" ToolTip=\"{1}\" Name=\"OutChList{2}\" ConPos = \"{2}\"  IsfullBlockSelect = \"{4}\" />\n", rnD, System.Security.SecurityElement.Escape(d.Label + " " + d.Desc), d.ChSel, d.IsDigital ? "false" : "true", d.IsfullBlockSelect ? "true" : "false");
                        rnD++;
                    }
                }
            }

            s.AppendLine("            </Grid>" );
            s.AppendLine("              <ControlTemplate.Triggers>");
            // When showlabel on the templated parent is false, MaskBorder collapses and all labels
            // are hidden.
            s.AppendLine("                 <DataTrigger Value=\"False\" Binding=\"{Binding RelativeSource={RelativeSource TemplatedParent},Path=showlabel}\">"  );
			s.AppendLine("                      <Setter TargetName=\"MaskBorder\" Property=\"Visibility\" Value=\"Collapsed\"/>"  );
			s.AppendLine("                 </DataTrigger>       "  );
			s.AppendLine("              </ControlTemplate.Triggers>"  );

            s.AppendLine("       </ControlTemplate>");
            string resXaml = s.ToString();


            // The generated XAML declares no namespaces, so the parser context supplies the
            // default, x and s prefixes.
            System.IO.MemoryStream stream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(resXaml));
            System.Windows.Markup.ParserContext context = new System.Windows.Markup.ParserContext();
            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            // s:Connector resolves only while Connector lives in the DiagramDesigner namespace and
            // assembly.
            context.XmlnsDictionary.Add("s", "clr-namespace:DiagramDesigner;assembly=DiagramDesigner");
            System.Windows.Controls.ControlTemplate template =
            (System.Windows.Controls.ControlTemplate)System.Windows.Markup.XamlReader.Load(stream, context);
            // Replaces any previous template, so old connectors are discarded.
            connectorDecorator.Template = template;


        }

  

    }
}
