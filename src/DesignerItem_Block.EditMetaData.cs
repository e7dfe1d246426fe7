/*
 * Shows a modal BlockSettingsWindow for this item's block with CanTypEdit off, then calls
 * WriteMetaParameter once the dialog closes.
 */
namespace DiagramDesigner
{
    public partial class DesignerItem_Block
    {
        public void EditMetaData()
        {
            // With no block, no dialog opens and nothing is written.
            if (block == null)
                return;
              BlockSettingsWindow settingsWin = new BlockSettingsWindow();
            settingsWin.block = block;
             settingsWin.CanTypEdit = false;

             settingsWin.ShowDialog();
            // Runs whatever ShowDialog returned, so a cancelled dialog still triggers the write.
            block.WriteMetaParameter();

        
        }
    }
}
