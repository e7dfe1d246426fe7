namespace DiagramDesigner
{
    /// <summary>Design data of a block item (its pos); this version keeps none.</summary>
    public class desB
    {
    }

    /// <summary>Text and font size of a title item (DesignerItem_TITEL).</summary>
    public class desT
    {
        public string Text { get; set; }
        public double Size { get; set; }
    }
}
