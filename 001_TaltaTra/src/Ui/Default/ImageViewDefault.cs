using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    /// <summary>
    /// Image in a ContentView. Image is settable so that cleanup code can drop it; setting it does
    /// not change Content.
    /// </summary>
    internal class ImageViewDefault : ContentView
    {
        internal Image Image { get; set; }

        internal ImageViewDefault()
        {
            Image = new Image();
            Content = Image;
        }
    }
}
