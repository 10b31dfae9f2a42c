using Xamarin.Forms;

namespace TaltaTra.Ui.Default
{
    /// <summary>
    /// Adds no members; SharePage derives its share icons from it.
    /// </summary>
    internal class ImageDefault : Image
    {
    }
}
