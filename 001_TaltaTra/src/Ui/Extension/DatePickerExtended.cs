/*
 * Date picker carrying an extra integer font size; setting it raises a property-changed
 * notification for observers.
 */
using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    internal class DatePickerExtended : DatePicker
    {
        private int fontSize;
        public int FontSize
        {
            get { return fontSize; }
            set { fontSize = value; OnPropertyChanged("FontSize"); }
        }
    }
}
