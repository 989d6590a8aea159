/*
 * Pairs a cell index with the background brush to show for that cell.
 */
using System.Windows.Media;

namespace TitleBlock
{
    public class ModifiedCellProperties
    {
        public int CellIndex { get; set; }
        public SolidColorBrush BackgroundBrush { get; set; }
        public ModifiedCellProperties(int cellIndex, SolidColorBrush backgroundBrush)
        {
            CellIndex = cellIndex;
            BackgroundBrush = backgroundBrush;
        }
    }
}
