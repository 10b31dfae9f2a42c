using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    internal class GridDefault : Grid
    {
        /// <summary>
        /// Cells sit flush with no gaps or border, as in StackLayoutDefault; callers add spacing
        /// themselves.
        /// </summary>
        internal GridDefault()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            Padding = 0;
        }
    }
}
