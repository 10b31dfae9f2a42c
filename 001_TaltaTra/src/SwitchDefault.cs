/*
 * A switch whose constructor sets the brand tint, black text and white background for every
 * instance.
 */
using TaltaTra.Ui.Extension;
using Xamarin.Forms;

namespace TaltaTra
{
    public class SwitchDefault : SwitchExtended
    {

        public SwitchDefault()
        {
            TintColor = Ui.UiConstants.BrandMainColor;
            TextColor = Color.Black;
            BackgroundColor = Color.White;
        }
    }
}
