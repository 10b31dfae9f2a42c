/*
 * Button styled with UiConstants colours and text size at construction; later assignments by
 * callers override them.
 */
using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    internal class ButtonDefault : Button
    {
        internal ButtonDefault()
        {
            BackgroundColor = UiConstants.ButtonBackgroundColor;
            TextColor = UiConstants.ButtonTextColor;
            FontSize = UiConstants.ButtonTextSize;
        }
    }
}
