/*
 * Wraps a DesignerCanvas like the home control, but without monitoring or plug status. OpenFile,
 * NewFile and SaveFile set the canvas file name and then call the matching canvas handler. Add,
 * delete and select events from the canvas are re-raised to the host unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;

namespace DiagramDesigner
{
    public partial class UC_HomeDesigner : UserControl
    {
        public delegate void AddPlug(DesignerItem item);
        public event AddPlug onAddPlug;

        public delegate void SelectItem(DesignerItem item);
        public event SelectItem onSelectItem;

        public delegate void DeletePlug(DesignerItem item);
        public event DeletePlug onDeletePlug;

        public void OpenFile(string Filename)
        {
            MyDesigner.FileName = Filename;
            MyDesigner.Open_Executed(this, null);            
        }

        public void NewFile()
        {        
            MyDesigner.FileName = "";
            MyDesigner.New_Executed(this, null);
        }
        /// <summary>
        /// As in OpenFile, the name is assigned before the save handler runs with null event
        /// arguments.
        /// </summary>
        public void SaveFile(string Filename)
        {
            MyDesigner.FileName = Filename;            
            MyDesigner.Save_Executed(this, null);
        }
    
        public UC_HomeDesigner()
        {
            InitializeComponent();
            MyDesigner.onAddPlug += new DesignerCanvas.AddPlug(MyDesigner_onAddPlug);
            MyDesigner.onDeletePlug += new DesignerCanvas.DeletePlug(MyDesigner_onDeletePlug);
            MyDesigner.onSelectItem += new DesignerCanvas.SelectItem(MyDesigner_onSelectItem);
        }
        
        /// <summary>
        /// Raises onSelectItem directly, so the call throws if no handler is attached and the host
        /// must subscribe first.
        /// </summary>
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
