using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    /// <summary>
    /// Label of a menu entry in a ContentView; MenuEntryCell pads the whole entry.
    /// </summary>
    internal class LabelViewMenuDefault : ContentView
    {
        internal Label Label { get; private set; }

        internal LabelViewMenuDefault()
        {
            Label = new Label
            {
                FontSize = UiConstants.MenuItemTextSize,
                TextColor = UiConstants.MenuItemTextColor
            };
            Content = Label;
        }
    }
}
