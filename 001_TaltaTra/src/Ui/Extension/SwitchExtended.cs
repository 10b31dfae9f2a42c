using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    /// <summary>
    /// Public because the public SwitchDefault derives from it.
    /// </summary>
    public class SwitchExtended : Switch
    {
        /// <summary>
        /// Another name for OnColor, the colour of the switch when it is on.
        /// </summary>
        public Color TintColor
        {
            get { return OnColor; }
            set { OnColor = value; }
        }

        private Color textColor;
        /// <summary>
        /// A Switch draws no text, so only a platform renderer could use this; none does yet.
        /// </summary>
        public Color TextColor
        {
            get { return textColor; }
            set { textColor = value; OnPropertyChanged("TextColor"); }
        }
    }
}
