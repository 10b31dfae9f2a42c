using TaltaTra.Ui.Extension;
using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    /// <summary>
    /// CircleImageExtended in a ContentView; callers bind its Source to a picture URL.
    /// </summary>
    internal class CircleImageUrlViewDefault : ContentView
    {
        internal CircleImageExtended Image { get; private set; }

        internal CircleImageUrlViewDefault()
        {
            Image = new CircleImageExtended();
            Content = Image;
        }
    }
}
