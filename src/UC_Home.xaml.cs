/*
 * Wraps a DesignerCanvas named MyDesigner for a host window. The public file methods store a file
 * name on the canvas and then call its open, monitor, new or save handler directly. The
 * constructor hooks the canvas's add, delete, select and plug-status events to private handlers.
 * Each of those handlers raises this control's own event of the same name with the same argument.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;

namespace DiagramDesigner
{
    public partial class UC_Home : UserControl
    {
        public delegate void AddPlug(DesignerItem item);
        public event AddPlug onAddPlug;

        public delegate void SelectItem(DesignerItem item);
        public event SelectItem onSelectItem;

        public delegate void DeletePlug(DesignerItem item);
        public event DeletePlug onDeletePlug;

        public delegate void PlugStatus(string Plug_ID);
        public event PlugStatus getPlugStatus;

        /// <summary>
        /// Assigns the name first, then calls the canvas's open handler with this control as sender
        /// and null event arguments.
        /// </summary>
        public void OpenFile(string Filename)
        {
            MyDesigner.FileName = Filename;            
            MyDesigner.Open_Executed(this, null);            
        }

        /// <summary>
        /// Passes the flag through unchanged to the canvas's ActivePlugStatus property.
        /// </summary>
        public void SetActivePlugID(bool PlugState)
        {
            MyDesigner.ActivePlugStatus = PlugState;
        }

        public void MonitorFile(string Filename)
        {
            MyDesigner.FileName = Filename;           
            MyDesigner.Monitor_Executed(this, null);
        }

        /// <summary>
        /// Clears the canvas file name before calling its new-document handler.
        /// </summary>
        public void NewFile()
        {
            MyDesigner.FileName = "";
            MyDesigner.New_Executed(this, null);
        }
        public void SaveFile(string Filename)
        {
            MyDesigner.FileName = Filename;            
            MyDesigner.Save_Executed(this, null);
        }

        public UC_Home()
        {
            InitializeComponent();
            MyDesigner.onAddPlug += new DesignerCanvas.AddPlug(MyDesigner_onAddPlug);
            MyDesigner.onDeletePlug += new DesignerCanvas.DeletePlug(MyDesigner_onDeletePlug);
            MyDesigner.onSelectItem += new DesignerCanvas.SelectItem(MyDesigner_onSelectItem);
            MyDesigner.getPlugStatus += new DesignerCanvas.PlugStatus(MyDesigner_getPlugStatus);
        }

        /// <summary>
        /// Each relay handler invokes its public event without a null check, so the host must
        /// subscribe before the canvas raises the event.
        /// </summary>
        private void MyDesigner_getPlugStatus(string Plug_ID)
        {
            getPlugStatus(Plug_ID);
        }

        void MyDesigner_onSelectItem(DesignerItem item)
        {
            onSelectItem(item);
        }

        void MyDesigner_onDeletePlug(DesignerItem item)
        {
            onDeletePlug(item);
        }

        void MyDesigner_onAddPlug(DesignerItem item)
        {
            onAddPlug(item);
        }
    }
}
