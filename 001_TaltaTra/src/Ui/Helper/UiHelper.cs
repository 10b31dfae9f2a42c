/*
 * Static UI helpers shared by pages and containers. Screen geometry comes from the platform's
 * IDeviceHook through DependencyService on every read, so values follow the current orientation.
 * Device.OnPlatform picks the adjustment for iOS, Android or Windows Phone, in that argument
 * order. DefineCurrentLanguage fills Settings.CurrentLanguage from the device culture when it is
 * unset and applies it to GlobalResources, while LanguageForApiCall narrows it for server
 * addresses. Other members build logos, check links and the navigation stack, map aircraft kinds
 * to pictures, open sharing and supply a default map state.
 */
namespace TaltaTra.Ui.Helper
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;

    using TaltaTra.Common;
    using TaltaTra.Helpers;
    using TaltaTra.Logic;
    using TaltaTra.Platform;
    using TaltaTra.Resources;
    using TaltaTra.Ui.Default;
    using TaltaTra.Ui.Navigation;

    using Xamarin.Forms;

    internal static class UiHelper
    {
        internal static bool IsLandscape
        {
            get
            {
                return DependencyService.Get<IDeviceHook>().IsLandscape();
            }
        }

        internal static float Density
        {
            get
            {
                return DependencyService.Get<IDeviceHook>().Density();
            }
        }

        public static float DeviceWidth
        {
            get
            {
                return DependencyService.Get<IDeviceHook>().ScreenWidth();
            }
        }

        /// <summary>
        /// Subtracts 60 from the screen height on iOS, the navigation bar height on Android, and
        /// nothing on Windows Phone.
        /// </summary>
        internal static float DeviceHeight
        {
            get
            {
                var deviceHook = DependencyService.Get<IDeviceHook>();
                return deviceHook.ScreenHeight() - Device.OnPlatform(60, deviceHook.NavigationBarHeight(), 0);
            }
        }

        /// <summary>
        /// On Android the bar height is divided by the density and rounded up; for example, 150 at
        /// density 3.5 gives 42.9, which becomes 43. Other platforms return the height unchanged.
        /// </summary>
        internal static int NavigationBarHeight
        {
            get
            {
                var deviceHook = DependencyService.Get<IDeviceHook>();
                return Device.OnPlatform(
                    deviceHook.NavigationBarHeight(),
                    (int)Math.Ceiling(deviceHook.NavigationBarHeight() / deviceHook.Density()),
                    deviceHook.NavigationBarHeight());
            }
        }

        /// <summary>
        /// In landscape this uses the longer screen side, less the navigation bar on Windows Phone
        /// only; in portrait it uses the shorter side. iOS then subtracts 20, Android divides by
        /// density, rounds up and subtracts 20, and Windows Phone multiplies by density and rounds
        /// up.
        /// </summary>
        internal static int WebViewMaximalWidth
        {
            get
            {
                var deviceHook = DependencyService.Get<IDeviceHook>();

                int result;
                if (deviceHook.IsLandscape())
                {
                    result = Math.Max(deviceHook.ScreenWidth(), deviceHook.ScreenHeight())
                             - Device.OnPlatform(0, 0, deviceHook.NavigationBarHeight());
                }
                else
                {
                    result = Math.Min(deviceHook.ScreenWidth(), deviceHook.ScreenHeight());
                }

                // Android portrait at 1080 by 1920 with density 3: the shorter side is 1080, 1080
                // / 3 is 360, and subtracting 20 gives 340.
                return Device.OnPlatform(
                    result - 20,
                    (int)Math.Ceiling(result / deviceHook.Density()) - 20,
                    (int)Math.Ceiling(result * deviceHook.Density()));
            }
        }

        /// <summary>
        /// Height counterpart of WebViewMaximalWidth. Landscape takes the shorter side less the
        /// Android navigation bar, portrait takes the longer side, and no 20 is subtracted on any
        /// platform.
        /// </summary>
        internal static int WebViewMaximalHeight
        {
            get
            {
                var deviceHook = DependencyService.Get<IDeviceHook>();

                int result;
                if (deviceHook.IsLandscape())
                {
                    result = Math.Min(deviceHook.ScreenWidth(), deviceHook.ScreenHeight())
                             - Device.OnPlatform(0, deviceHook.NavigationBarHeight(), 0);
                }
                else
                {
                    result = Math.Max(deviceHook.ScreenWidth(), deviceHook.ScreenHeight());
                }

                return Device.OnPlatform(
                    result, (int)Math.Ceiling(result / deviceHook.Density()), (int)Math.Ceiling(result * deviceHook.Density()));
            }
        }

        /// <summary>
        /// Same side choice as WebViewMaximalWidth but without the 20 margin. Only Android converts
        /// by density; iOS and Windows Phone return the raw side.
        /// </summary>
        internal static int ScreenViewMaximalWidth
        {
            get
            {
                var deviceHook = DependencyService.Get<IDeviceHook>();

                int result;
                if (deviceHook.IsLandscape())
                {
                    result = Math.Max(deviceHook.ScreenWidth(), deviceHook.ScreenHeight())
                             - Device.OnPlatform(0, 0, deviceHook.NavigationBarHeight());
                }
                else
                {
                    result = Math.Min(deviceHook.ScreenWidth(), deviceHook.ScreenHeight());
                }

                return Device.OnPlatform(result, (int)Math.Ceiling(result / deviceHook.Density()), result);
            }
        }

        /// <summary>
        /// Same side choice as WebViewMaximalHeight. Only Android divides by density and rounds up.
        /// </summary>
        internal static int ScreenViewMaximalHeight
        {
            get
            {
                var deviceHook = DependencyService.Get<IDeviceHook>();

                int result;
                if (deviceHook.IsLandscape())
                {
                    result = Math.Min(deviceHook.ScreenWidth(), deviceHook.ScreenHeight())
                             - Device.OnPlatform(0, deviceHook.NavigationBarHeight(), 0);
                }
                else
                {
                    result = Math.Max(deviceHook.ScreenWidth(), deviceHook.ScreenHeight());
                }

                return Device.OnPlatform(result, (int)Math.Ceiling(result / deviceHook.Density()), result);
            }
        }

        internal static void DefineCurrentLanguage()
        {
            CultureInfo culture;
            switch (Settings.CurrentLanguage)
            {
                // With no stored language, the device culture is mapped to a Language and saved.
                // The culture is then taken back from that Language, so the applied culture is the
                // one Languages assigns rather than the raw device culture.
                case Language.None:
                    var localizer = DependencyService.Get<ILocalizerHook>();
                    culture = localizer.GetCurrentCultureInfo();

                    Settings.CurrentLanguage = Languages.LanguageForCulture(culture);
                    culture = Languages.CultureForLanguage(Settings.CurrentLanguage);
                    break;
                default:
                    culture = Languages.CultureForLanguage(Settings.CurrentLanguage);
                    break;
            }

            // Cultures are compared by NativeName, so LanguageChanged is called only on first
            // setup or when the name differs. A repeat call with the same language changes
            // nothing.
            if (GlobalResources.Culture == null || GlobalResources.Culture.NativeName != culture.NativeName)
            {
                GlobalResources.Culture = culture;
                NavigationState.LanguageChanged();
            }
        }

        /// <summary>
        /// Queues the action on the main thread and logs any exception it throws instead of letting
        /// it escape there. A null action also lands in the catch, because Invoke on null throws.
        /// </summary>
        internal static void BeginInvokeOnMainThreadSafe(Action action)
        {
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    try
                    {
                        action.Invoke();
                    }
                    catch (Exception exception)
                    {
                        Logger.LogError(exception);
                    }
                });
        }

        /// <summary>
        /// Nothing is tracked when Get returns null because no analytics hook is registered.
        /// </summary>
        internal static void TrackAnalyticsView(string screenName)
        {
            var analytics = DependencyService.Get<IAnalyticsTrackerHook>();
            if (analytics != null)
            {
                analytics.TrackViewDisplay(screenName);
            }
        }

        /// <summary>
        /// Only French and German pass through; every other value, including None, maps to English.
        /// </summary>
        internal static Language LanguageForApiCall
        {
            get
            {
                switch (Settings.CurrentLanguage)
                {
                    case Language.French:
                        return Language.French;
                    case Language.German:
                        return Language.German;
                    default:
                        return Language.English;
                }
            }
        }

        /// <summary>
        /// Each read builds a new view holding the action bar logo, aligned right, with 50 units of
        /// right padding and a height of 50.
        /// </summary>
        internal static ContentView LogoForHeader
        {
            get
            {
                var contentLogo = new ContentView { Padding = new Thickness(0, 0, 50, 0) };
                var logo = new ImageDefault
                               {
                                   Source = PlatformHelper.Picture("logo_action_bar"),
                                   HorizontalOptions = LayoutOptions.End,
                                   Aspect = Aspect.AspectFit,
                                   HeightRequest = 50
                               };
                contentLogo.Content = logo;

                return contentLogo;
            }
        }

        /// <summary>
        /// Each read builds a new view. On iOS the top padding is -44 and the height 64; elsewhere
        /// the padding is 0 and the height 80.
        /// </summary>
        internal static ContentView LogoForMenu
        {
            get
            {
                var contentLogo = new ContentView
                                      {
                                          Padding =
                                              new Thickness(0, Device.OnPlatform(-44, 0, 0), 0, 0),
                                          HorizontalOptions = LayoutOptions.Fill,
                                          VerticalOptions = LayoutOptions.Start
                                      };
                contentLogo.HeightRequest = Device.OnPlatform(64, 80, 80);

                var logo = new ImageDefault
                               {
                                   Source = PlatformHelper.Picture("logowhite"),
                                   HorizontalOptions = LayoutOptions.Start,
                                   VerticalOptions = LayoutOptions.FillAndExpand,
                                   Aspect = Aspect.AspectFit,
                                   WidthRequest = 200
                               };
                contentLogo.Content = logo;

                return contentLogo;
            }
        }

        /// <summary>
        /// The pattern is not anchored, so a matching link anywhere in the text is enough, for
        /// example at the end of a sentence. A host without a dot, or a link without http or https,
        /// does not match.
        /// </summary>
        internal static bool IsValidUrl(string link)
        {
            var regex = new Regex(@"http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?");
            return regex.IsMatch(link);
        }

        /// <summary>
        /// True when no navigation page exists yet or when its stack holds exactly one page.
        /// </summary>
        internal static bool IsRootPage()
        {
            return
                NavigationState.NavigationPage == null
                || NavigationState.NavigationPage.Navigation.NavigationStack.Count == 1;
        }

        /// <summary>
        /// Compares case-insensitively against four kind names; for example, Jet gives jet_red_top.
        /// Null, empty or any other name falls back to aircraft_red_top.
        /// </summary>
        internal static string KindNamePicture(string kindName)
        {
            if (string.IsNullOrEmpty(kindName))
            {
                return "aircraft_red_top";
            }

            if (kindName.ToUpperInvariant() == "HELICOPTER")
            {
                return "helicopter_red_right";
            }

            if (kindName.ToUpperInvariant() == "AIRPLANE")
            {
                return "airplane_red_top";
            }

            if (kindName.ToUpperInvariant() == "BALLOON")
            {
                return "balloon_red";
            }

            if (kindName.ToUpperInvariant() == "JET")
            {
                return "jet_red_top";
            }

            return "aircraft_red_top";
        }

        /// <summary>
        /// Windows Phone shows the share page modally, and other platforms push it onto the stack.
        /// NavigationState.NavigationPage must be set, and the method returns without waiting for
        /// the push to finish.
        /// </summary>
        public static void DisplaySharing(string title, string description, string url, string imageUrl)
        {
            if (Device.OS == TargetPlatform.WinPhone)
            {
                NavigationState.NavigationPage.Navigation.PushModalAsync(new SharePage(title, description, url, imageUrl));
            }
            else
            {
                NavigationState.NavigationPage.Navigation.PushAsync(new SharePage(title, description, url, imageUrl));
            }
        }

        /// <summary>
        /// Each read returns a new instance at fixed center coordinates, with the zoom level that
        /// LogicHelper.ZoomLevelForZone gives for 0 and 0. Callers can change its center without
        /// affecting later reads.
        /// </summary>
        internal static MapStateEventArgs DefaultMapState
        {
            get
            {
                return new MapStateEventArgs(46.946557, 7.444039, LogicHelper.ZoomLevelForZone(0, 0));
            }
        }
    }
}
