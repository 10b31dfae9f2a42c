using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    /// <summary>
    /// Image that the Android CircleImageExtendedRenderer draws clipped to a circle, on a fill and
    /// inside an optional border ring.
    /// </summary>
    internal class CircleImageExtended : Image
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            "BorderColor", typeof(Color), typeof(CircleImageExtended), Color.White);

        /// <summary>
        /// Must stay an int: the renderer subtracts half of it from an int radius.
        /// </summary>
        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(
            "BorderThickness", typeof(int), typeof(CircleImageExtended), 0);

        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(
            "FillColor", typeof(Color), typeof(CircleImageExtended), Color.Transparent);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public int BorderThickness
        {
            get { return (int)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }
    }
}
