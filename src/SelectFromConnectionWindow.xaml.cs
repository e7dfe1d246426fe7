/*
 * A dialog for choosing a connection on a block from another sheet. On load it lists the sheet
 * numbers of the device's other blocks; picking a sheet fills the block list, and picking a block
 * resets the connection choice. The button copies the chosen block, its Id, the connection's
 * InIndex and the sheet number into the public fields, then closes with a true result. umsr_device
 * and currentblock must both be set before loading.
 */
#nullable disable
using System.Linq;

namespace DiagramDesigner;

public partial class SelectFromConnectionWindow
{
    public umsr50_API.umsrSystem.umsrDevice umsr_device;
    public umsr50_API.Blocks.umsrBlock currentblock;
    public umsr50_API.Blocks.umsrBlock selblock;
    /// <summary>
    /// 255 marks "not chosen" and stays if the dialog is cancelled, or, for valsel, if the selected
    /// item is not a umsrBlockConnection.
    /// </summary>
    public int blocknr = 255;
    public int valsel = 255;
    public int blattnr = 255;

    public SelectFromConnectionWindow()
    {
        InitializeComponent();
    }

    private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (umsr_device is null)
            return;

        // Leaves out every block on the current block's sheet and every block whose function code
        // is zero, then groups by sheet so each sheet number appears once, in ascending order.
        var blockGroups = umsr_device
            .BlockList
            .Where(b => b != currentblock
                     && b.MetaInfo.BlattNummer != currentblock.MetaInfo.BlattNummer
                     && (uint)b.FunctionCode > 0)
            .GroupBy(c => c.MetaInfo.BlattNummer)
            .OrderBy(b => b.Key);

        Blattauswahl.ItemsSource = blockGroups.Select(b => b.Key);
    }

    private void Blattauswahl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (umsr_device is null)
            return;

        System.Collections.Generic.IEnumerable<umsr50_API.Blocks.umsrBlock> blocks = umsr_device
            .BlockList
            .Where(b => b != currentblock
                     && b.FunctionCode != umsr50_API.Blocks.UMSR_BLOCKFUNCTION_CODE.None
                     && b.MetaInfo.BlattNummer == (int)Blattauswahl.SelectedItem)
            .OrderBy(b => b.Id);

        Blockauswahl.ItemsSource = blocks;
        // Changing the index raises Blockauswahl_SelectionChanged, which in turn selects the first
        // connection.
        Blockauswahl.SelectedIndex = 0;
    }

    private void Blockauswahl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        => Conauswahl.SelectedIndex = 0;

    private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Only the connection is checked; block and sheet are read from their lists as they stand.
        if (Conauswahl.SelectedItem is null)
        {
            System.Windows.MessageBox.Show("Es wurde kein Anschluss ausgewählt.");
            return;
        }
        selblock = Blockauswahl.SelectedItem as umsr50_API.Blocks.umsrBlock;
        blocknr = selblock.Id;
        if (Conauswahl.SelectedItem is umsr50_API.Blocks.umsrBlockConnection conn)
            valsel = conn.InIndex;
        if (Blattauswahl.SelectedItem is not null)
            blattnr = (int)Blattauswahl.SelectedItem;
        DialogResult = true;
    }
}
