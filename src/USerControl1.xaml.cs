using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DiagramDesigner
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();  
        }

        /// <summary>
        /// Builds one DiagramObject per DesignerItem on the canvas, then links each connection's
        /// sink to its source. Items must all be collected before connections are read, because a
        /// connection may refer to an item listed later in Children.
        /// </summary>
        public List<DiagramObject> RetrieveAllObjects() {
            
            List<DiagramObject> returnObjects = new List<DiagramObject>();
            DesignerItem item;
            DiagramObject obj;
            Connection c;
            DiagramObject source;
            DiagramObject sink;

            //for each drawAreas designer item, store it as a Diagram Object with a null in parentsID field
            foreach (object diagramObj in MyDesigner.Children)
            {
                if (diagramObj is DesignerItem) {
                    item = (DesignerItem)diagramObj;
                    Guid id = item.ID;
                    obj = new DiagramObject(id.ToString(), item.moduleType);
                    returnObjects.Add(obj);
                }
            }

            //for each connection, find the source and sink diagram objects and set the sinks parentsID to the source id
            foreach (object drawObj in MyDesigner.Children) {
                if (drawObj is Connection)
                {
                    c = (Connection)drawObj;
                    source = FindDiagramObjectBasedOnID(c.Source.ParentDesignerItem.ID.ToString(), returnObjects);
                    sink = FindDiagramObjectBasedOnID(c.Sink.ParentDesignerItem.ID.ToString(), returnObjects);
                    // Each sink holds a single parent ID, so if several connections end at the
                    // same sink, the connection that comes last in Children decides the parent.
                    sink.SetParentID(source.id);
                }
            }

            return returnObjects;
        }

        /// <summary>
        /// Linear search with ordinal string comparison. Returns null when no object has that ID,
        /// and the first match when IDs repeat.
        /// </summary>
        public DiagramObject FindDiagramObjectBasedOnID(string uid, List<DiagramObject> diagramObjects)
        {
            foreach (DiagramObject d in diagramObjects) { 
                if(d.id.Equals(uid)){
                    return d;
                }
            }

            return null;
        }

        public void LoadDiagramFromFile(string fileName) {
            MyDesigner.LoadDiagramFromFile(fileName);
        }
    }
}
