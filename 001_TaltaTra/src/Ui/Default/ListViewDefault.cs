/*
 * List view on the default list background with separators hidden, and their colour set to the
 * background as well so none would show.
 */
using TaltaTra.Ui.Extension;
using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    internal class ListViewDefault : ListViewExtended
    {
        internal ListViewDefault()
        {
            BackgroundColor = UiConstants.DefaultListBackgroundColor;
            SeparatorVisibility = SeparatorVisibility.None;
            SeparatorColor = UiConstants.DefaultListBackgroundColor;
        }
    }
}
