/*
 * Picker with an extra integer font size whose setter raises a property-changed notification.
 */
using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    internal class PickerExtended : Picker
    {
        private int fontSize;
        public int FontSize
        {
            get { return fontSize; }
            set { fontSize = value; OnPropertyChanged("FontSize"); }
        }
    }
}
