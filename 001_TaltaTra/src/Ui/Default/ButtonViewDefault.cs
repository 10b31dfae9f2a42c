using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    /// <summary>
    /// ButtonDefault in a ContentView, so the padding around the button can be set.
    /// </summary>
    internal class ButtonViewDefault : ContentView
    {
        internal Button Button { get; private set; }

        internal ButtonViewDefault()
        {
            Button = new ButtonDefault();
            Content = Button;
        }
    }
}
