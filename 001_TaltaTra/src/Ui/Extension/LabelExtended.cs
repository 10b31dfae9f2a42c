/*
 * Label with a maximum line count whose setter raises a property-changed notification each time.
 */
using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    internal class LabelExtended : Label
    {
        private int maxLines;
        public int MaxLines
        {
            get { return maxLines; }
            set { maxLines = value; OnPropertyChanged("MaxLines"); }
        }
    }
}
