using System.Windows;
using umsr50_API.Blocks;

namespace DiagramDesigner
{
    /// <summary>
    /// What a toolbox drag carries to the canvas: the item's content as XAML and at most one of a
    /// new function block, a new switch item or an existing block object (see DesignerCanvas.OnDrop).
    /// </summary>
    public class DragObject
    {
        public string Xaml { get; set; }
        /// <summary>Size of a plain item, centred on the drop point.</summary>
        public Size? DesiredSize { get; set; }
        public DragBlockType BlockType { get; set; }
        public DragDesignerItemType DesignerItemType { get; set; }
        public umsrBlock RealBlockType { get; set; }
    }

    /// <summary>A new function block: its function and extension code for umsrBlockFactory.</summary>
    public class DragBlockType
    {
        public UMSR_BLOCKFUNCTION_CODE FunctionCode { get; set; }
        public byte ExtCode { get; set; }
    }

    /// <summary>A new switch item of this type.</summary>
    public class DragDesignerItemType
    {
        public umsr50_API.Blocks.Designer.DesignerItemType Type { get; set; }
    }
}
