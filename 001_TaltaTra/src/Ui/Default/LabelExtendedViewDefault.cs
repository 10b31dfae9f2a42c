/*
 * The label is created once with the given line limit and the default text size and colour, and
 * callers restyle it through Label.
 */
using TaltaTra.Ui.Extension;
using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    /// <summary>
    /// LabelExtended limited to maxLines lines, in a padded ContentView.
    /// </summary>
    internal class LabelExtendedViewDefault : ContentView
    {
        internal LabelExtended Label { get; private set; }

        internal LabelExtendedViewDefault(int maxLines)
        {
            Label = new LabelExtended
            {
                MaxLines = maxLines,
                FontSize = UiConstants.DefaultTextSize,
                TextColor = UiConstants.DefaultTextColor
            };
            // Padding goes on the wrapper rather than the label, so it stays outside the
            // line-limited text.
            Padding = UiConstants.DefaultTextPadding;
            Content = Label;
        }
    }
}
