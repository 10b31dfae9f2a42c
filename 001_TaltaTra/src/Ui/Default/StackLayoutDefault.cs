/*
 * Stack layout preset with no spacing between children and no padding.
 */
using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    internal class StackLayoutDefault : StackLayout
    {
        internal StackLayoutDefault()
        {
            Spacing = 0;
            Padding = 0;
        }
    }
}
