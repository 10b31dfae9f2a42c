/*
 * Serves screen metrics to shared code from public static properties that are written outside the
 * interface. The interface methods only read those values back, except ApplicationVersion, which
 * queries the package manager.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TaltaTra.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(TaltaTra.Droid.Hook.DeviceHook))]
namespace TaltaTra.Droid.Hook
{
    public class DeviceHook : IDeviceHook
    {
        public static int ScreenWidthIntern { get; set; }
        public static int ScreenHeightIntern { get; set; }
        public static float DensityIntern { get; set; }
        public static int NavigationBarHeightIntern { get; set; }
        public static bool IsLandscapeIntern { get; set; }

        /// <summary>
        /// Until the properties are written, width and height read -1, density 1, navigation bar
        /// height 0 and orientation portrait. A size of -1 therefore means no value has been stored
        /// yet.
        /// </summary>
        static DeviceHook()
        {
            ScreenWidthIntern = -1;
            ScreenHeightIntern = -1;
            DensityIntern = 1;
            NavigationBarHeightIntern = 0;
            IsLandscapeIntern = false;
        }

        public int ScreenWidth()
        {
            return ScreenWidthIntern;
        }

        public int ScreenHeight()
        {
            return ScreenHeightIntern;
        }

        public int NavigationBarHeight()
        {
            return NavigationBarHeightIntern;
        }

        public float Density()
        {
            return DensityIntern;
        }

        public bool IsLandscape()
        {
            return IsLandscapeIntern;
        }

        public string ApplicationVersion()
        {
            // Reads the installed package's version name on each call; nothing is cached.
            return Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName;
        }
    }
}
