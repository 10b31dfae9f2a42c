/*
 * Maps image base names to platform-specific file names and shows alerts. iOS appends ".png",
 * Android uses the bare name, and Windows Phone prefixes "Images/" and appends ".png"; one iOS
 * variant adds "-568h" for tall screens. On Android, alerts go through an IDisplayAlertHook
 * dependency service, whose single result handler runs the accept or cancel action kept in static
 * fields. Other platforms await Page.DisplayAlert and run the chosen action directly.
 */
using System;
using System.Threading.Tasks;
using TaltaTra.Common.Helper;
using TaltaTra.Ui.Helper;
using Xamarin.Forms;

namespace TaltaTra.Platform
{
    internal static class PlatformHelper
    {
        internal static ImageSource Picture(string baseName)
        {
            return ImageSource.FromFile(PictureName(baseName));
        }

        internal static ImageSource Picture(string iosBaseName, string androidBaseName, string winPhoneBaseName)
        {
            return ImageSource.FromFile(PictureName(iosBaseName, androidBaseName, winPhoneBaseName));
        }

        internal static string PictureName(string baseName)
        {
            // For "logo" this gives "logo.png" on iOS, "logo" on Android and "Images/logo.png" on
            // Windows Phone.
            return Device.OnPlatform(baseName + ".png", baseName, "Images/" + baseName + ".png");
        }

        internal static string PictureName(string iosBaseName, string androidBaseName, string winPhoneBaseName)
        {
            return Device.OnPlatform(iosBaseName + ".png", androidBaseName, "Images/" + winPhoneBaseName + ".png");
        }

        /// <summary>
        /// Return a platform depend useful name, especially computed from screen size for ios
        /// </summary>
        /// <param name="iosBaseName">The base pciture name for ios</param>
        /// <param name="androidBaseName">The base picture name for android</param>
        /// <param name="winPhoneBaseName">The base picture name for Windows phone</param>
        /// <param name="iosSizeCheck">true if the base name have to be modified according to the current s creen size</param>
        internal static string PictureName(string iosBaseName, string androidBaseName, string winPhoneBaseName, bool iosSizeCheck)
        {
            // Without the size check, or on other platforms, this uses the same mapping as the
            // three-name overload.
            if (iosSizeCheck && Device.OS == TargetPlatform.iOS)
            {
                return IOsPicture(iosBaseName);
            }
            return Device.OnPlatform(iosBaseName + ".png", androidBaseName, "Images/" + winPhoneBaseName + ".png");
        }

        private static string IOsPicture(string iosBaseName)
        {
            // A height of 568 gives "name-568h.png"; a height of 480 gives "name.png".
            if (UiHelper.DeviceHeight >= 568)
            {
                return iosBaseName + "-568h.png";
            }
            return iosBaseName + ".png";
        }

        /// <summary>
        /// The actions of the alert shown last, run by the hook's one AlertResult handler.
        /// </summary>
        private static Action alertAcceptAction, alertCancelAction;

        internal static async Task DisplayAlert(Page page, string title, string message, string accept, string cancel,
                                                Action acceptAction, Action cancelAction)
        {
            if (Device.OS == TargetPlatform.Android)
            {
                var alert = DependencyService.Get<IDisplayAlertHook>();
                // Stored before showing so the one shared handler runs this alert's actions;
                // showing another alert before the first is answered replaces them.
                alertAcceptAction = acceptAction;
                alertCancelAction = cancelAction;
                // The flag on the hook keeps the handler from being attached again on each call,
                // which would run the actions several times per answer.
                if (!alert.AreEventsSet)
                {
                    alert.AlertResult += (sender, e) =>
                        {
                            // True means the accept button was chosen.
                            if (e.Value)
                            {
                                alertAcceptAction();
                            }
                            else
                            {
                                alertCancelAction();
                            }
                        };
                    alert.AreEventsSet = true;
                }
                // On Android this returns without waiting for the user; the actions run later from
                // the event.
                alert.DisplayAlert(title, message, accept, cancel);
            }
            else
            {
                // Other platforms await the user's choice and run the matching action before the
                // task completes.
                if (await page.DisplayAlert(title, message, accept, cancel))
                {
                    acceptAction();
                }
                else
                {
                    cancelAction();
                }
            }
        }

        internal static async Task DisplayAlert(Page page, string title, string message, string accept)
        {
            if (Device.OS == TargetPlatform.Android)
            {
                // Not awaited on Android, so the task completes before the user dismisses the
                // alert.
                DependencyService.Get<IDisplayAlertHook>().DisplayAlert(title, message, accept);
            }
            else
            {
                await page.DisplayAlert(title, message, accept);
            }
        }
    }
}
