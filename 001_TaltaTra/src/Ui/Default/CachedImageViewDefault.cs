using FFImageLoading.Forms;
using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    /// <summary>
    /// CachedImage in a ContentView. Image is settable so that cleanup code can drop it; setting it
    /// does not change Content.
    /// </summary>
    internal class CachedImageViewDefault : ContentView
    {
        internal CachedImage Image { get; set; }

        internal CachedImageViewDefault()
        {
            Image = new CachedImage();
            Content = Image;
        }
    }
}
