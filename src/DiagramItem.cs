/*
 * Defines shared diagram vocabulary: arrowhead symbols, which side of an item a connector attaches
 * to, and a selection-state contract.
 */
using System.Windows;
using System.Windows.Controls;

namespace DiagramDesigner
{
    public enum ArrowSymbol
    {
        None,
        Arrow,
        Diamond
    }

    public enum ConnectorOrientation
    {
        None,  // value = 0
        Left,  // value = 1
        Top,   // value = 2
        Right, // value = 3
        Bottom // value = 4
    }

    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
