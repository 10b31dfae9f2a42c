/*
 * Entry starting with the default text colour; EntryDefaultBrandColor replaces it afterwards.
 */
using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    internal class EntryDefault : Entry
    {
        internal EntryDefault()
        {
            TextColor = UiConstants.DefaultTextColor;
        }
    }
}
