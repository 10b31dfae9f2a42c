/*
 * Holds the app's shared text sizes, paddings, heights and colors as static members. Most color
 * roles are aliases of a few base colors (white, dark gray, light gray and a brand red), so
 * changing a base color changes every role built on it. Platform-dependent values come from
 * Device.OnPlatform in iOS, Android, Windows Phone order. Some are evaluated once when the type
 * initializes (the private fields and ButtonTextSize), while getters that call OnPlatform or
 * construct a Thickness or Color compute a new value on each read.
 */
using Xamarin.Forms;

namespace TaltaTra.Ui
{
    public static class UiConstants
    {
        internal const int DefaultTextSize = 18;

        internal const int SmallTextSize = 14;
        /// <summary>
        /// Evaluated once at type initialization, for example 16 on Android and 18 on iOS and
        /// Windows Phone.
        /// </summary>
        internal static int ButtonTextSize = Device.OnPlatform<int>(18, 16, 18);

        public static int DefaultListItemTextSize { get { return defaultListItemTextSize; } }

        public static int DefaultListItemSmallTextSize { get { return defaultListItemSmallTextSize; } }

        /// <summary>
        /// Returns a new Thickness on each read, with 5 on all four sides.
        /// </summary>
        internal static Thickness DefaultTextPadding { get { return new Thickness(5.0); } }

        /// <summary>
        /// With two arguments, Thickness applies 3 to left and right and 1 to top and bottom.
        /// </summary>
        internal static Thickness SmallTextPadding { get { return new Thickness(3.0, 1.0); } }

        public static int DefaultSmallTextSize { get { return defaultSmallTextSize; } }

        public static int DefaultLabelTextSize { get { return defaultLabelTextSize; } }

        internal static Thickness MenuItemPadding { get { return new Thickness(5.0); } }


        public static Color BrandMainColor { get { return brandMainColor; } }

        /// <summary>
        /// Uses the brand color on iOS and Android and dark gray on Windows Phone, chosen again on
        /// each read.
        /// </summary>
        public static Color EditorTextColor { get { return Device.OnPlatform<Color>(BrandMainColor, BrandMainColor, DarkGray); } }

        public static Color DarkGray { get { return darkGray; } }

        public static Color LightGray { get { return lightGray; } }

        public static Color White { get { return white; } }


        /// <summary>
        /// The role colors below are only aliases, so a role and its base color cannot drift apart.
        /// </summary>
        internal static Color DefaultBackgroundColor { get { return White; } }

        internal static Color DefaultBackgroundColorInversed { get { return DarkGray; } }

        internal static Color BarTextColor { get { return White; } }

        internal static Color BarBackgroundColor { get { return DarkGray; } }

        internal static Color DefaultTextColor { get { return DarkGray; } }

        internal static Color DefaultTextColorInversed { get { return White; } }

        internal static Color DefaultListItemTextColor { get { return DarkGray; } }

        internal static Color DefaultListItemBackgroundColor { get { return White; } }

        internal static Color DefaultListBackgroundColor { get { return LightGray; } }

        internal static Color DefaultListItemSeparatorColor { get { return DarkGray; } }

        internal static Color DefaultLabelTextColor { get { return BrandMainColor; } }

        /// <summary>
        /// On iOS and Android this is 40; on Windows Phone it is 80.
        /// </summary>
        internal static int SearchBarHeight { get { return Device.OnPlatform<int>(40, 40, 80); } }

        internal static int MenuItemHeight { get { return Device.OnPlatform<int>(40, 40, 60); } }

        internal static Color MenuItemTextColor { get { return belvaTiaRed; } }

        internal static int MenuItemTextSize { get { return Device.OnPlatform<int>(16, 16, 30); } }

        internal static Color MenuItemBackgroundColor { get { return DarkGray; } }

        internal static Color MenuBackgroundColor { get { return DarkGray; } }

        /// <summary>
        /// Color components are fractions from 0 to 1, so (0, 0, 1) is opaque pure blue.
        /// </summary>
        internal static Color ActionLabelTextColor { get { return new Color(0, 0, 1); } }


        internal static Color ButtonBackgroundColor { get { return LightGray; } }

        internal static Color ButtonTextColor { get { return White; } }


        /// <summary>
        /// Static field initializers run before any getter on this type can be read, so these
        /// fields being declared after the properties does not matter.
        /// </summary>
        private static int defaultListItemTextSize = Device.OnPlatform<int>(12, 13, 18);

        private static int defaultListItemSmallTextSize = Device.OnPlatform<int>(10, 12, 16);

        private static int defaultSmallTextSize = Device.OnPlatform<int>(12, 15, 14);

        private static int defaultLabelTextSize = Device.OnPlatform<int>(11, 13, 13);


        /// <summary>
        /// Components are fractions of 1 for red, green and blue. brandMainColor and belvaTiaRed
        /// hold identical values in separate fields, so menu item text matches the brand color only
        /// while both stay equal.
        /// </summary>
        private static Color brandMainColor = new Color (0.8862745098039215, 0.0, 0.10196078431372549);

        private static Color darkGray = new Color (0.1607843137254902, 0.1607843137254902, 0.1607843137254902);

        private static Color lightGray = new Color (0.6392156862745098, 0.6392156862745098, 0.6392156862745098);

        private static Color white = new Color (1.0, 1.0, 1.0);

        private static Color belvaTiaRed = new Color (0.8862745098039215, 0.0, 0.10196078431372549);
    }
}
