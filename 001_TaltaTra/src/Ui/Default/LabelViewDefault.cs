using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    /// <summary>
    /// Label in a padded ContentView; the wrapper takes layout and gestures, Label takes the text.
    /// </summary>
    internal class LabelViewDefault : ContentView
    {
        internal Label Label { get; private set; }

        internal LabelViewDefault()
        {
            Label = new Label
            {
                FontSize = UiConstants.DefaultTextSize,
                TextColor = UiConstants.DefaultTextColor
            };
            Padding = UiConstants.DefaultTextPadding;
            Content = Label;
        }
    }
}
