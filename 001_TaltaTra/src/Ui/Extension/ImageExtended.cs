/*
 * Plain subclass of the image view, adding no members of its own.
 */
using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    internal class ImageExtended : Image
    {
    }
}
