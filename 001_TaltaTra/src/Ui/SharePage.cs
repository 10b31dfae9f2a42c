/*
 * Shows a modal page with two tappable share icons, one for Facebook and one for other channels,
 * stacked in a scroll view. The title, description, url and imageUrl given to the constructor are
 * kept in fields and passed to the platform IShareHook when an icon is tapped. Only the Facebook
 * route receives imageUrl. Toolbars are cleared when the page is built and again each time it
 * appears.
 */
using System;
using Xamarin.Forms;
using TaltaTra.Platform;
using TaltaTra.Ui.Default;
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Helper;
using TaltaTra.Ui.Navigation;
using TaltaTra.Logic;
using TaltaTra.Logic.Service;
using TaltaTra.Resources;
using TaltaTra.Helpers;
using FFImageLoading.Forms;

namespace TaltaTra.Ui
{
    class SharePage : ContentPageExtended
    {
        string url;
        string imageUrl;
        string title;
        string description;

        /// <summary>
        /// Values are stored without checks, and the tap handlers later pass them to the share hook
        /// exactly as received.
        /// </summary>
        public SharePage (string title, string description, string url, string imageUrl)
        {
            AnalyticsTrackPageName = "Share";

            IsModal = true;
            this.title = title;
            this.description = description;
            this.url = url;
            this.imageUrl = imageUrl;
            BackgroundColor = UiConstants.DefaultBackgroundColor;

            var shareFacebookImage = new ShareImageDefault { Source = PlatformHelper.Picture ("social_facebook") };
            var tapShareFacebookGestureRecognizer = new TapGestureRecognizer ();
            // The lambda only forwards to OnTapFacebook, which reads the fields at tap time rather
            // than at construction.
            tapShareFacebookGestureRecognizer.Tapped += (sender, args) => OnTapFacebook (sender, args);
            shareFacebookImage.GestureRecognizers.Add (tapShareFacebookGestureRecognizer);

            var shareOtherImage = new ShareImageDefault { Source = PlatformHelper.Picture ("social_other") };
            var tapShareOtherGestureRecognizer = new TapGestureRecognizer ();
            tapShareOtherGestureRecognizer.Tapped += (sender, args) => OnTapOther (sender, args);
            shareOtherImage.GestureRecognizers.Add (tapShareOtherGestureRecognizer);

            var panel = new StackLayoutDefault {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0.0, 50.0, 0.0, 50.0),
                Spacing = 20.0,
            };
            panel.Children.Add (shareFacebookImage);
            panel.Children.Add (shareOtherImage);

            var layout = new ScrollView {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Content = panel
            };
            Content = layout;

            DisplayToolbars ();
        }

        void OnTapFacebook (object sender, EventArgs args)
        {
            // The hook is looked up through DependencyService on each tap rather than cached on
            // the page.
            var shareHook = DependencyService.Get<IShareHook> ();
            shareHook.ShareFacebook (title, description, url, imageUrl);
        }

        void OnTapOther (object sender, EventArgs args)
        {
            var shareHook = DependencyService.Get<IShareHook> ();
            // ShareOther takes no image argument, so imageUrl is used only by the Facebook route.
            shareHook.ShareOther (title, description, url);
        }

        /// <summary>
        /// Static because it touches only the shared navigation page, not this instance.
        /// </summary>
        static void DisplayToolbars()
        {
            MenuSelection.ClearToolBars (NavigationState.NavigationPage);
        }

        protected override void AppearedHook ()
        {
            // Runs on every appearance as well as in the constructor, so toolbars are cleared
            // whenever the page comes back into view.
            DisplayToolbars ();
        }

        protected override void DisappearedHook ()
        {
        }

        class ShareImageDefault : ImageDefault
        {
            public ShareImageDefault() : base()
            {
                Aspect = Aspect.AspectFit;
                // Device.OnPlatform takes iOS, Android and Windows Phone values in that order: 70,
                // 70 and 100. Copying the height into the width makes a square box, and AspectFit
                // keeps the picture's proportions inside it.
                HeightRequest = Device.OnPlatform<int>(70, 70, 100);
                WidthRequest = HeightRequest;
                VerticalOptions = LayoutOptions.Center;
                HorizontalOptions = LayoutOptions.Center;
            }
        }
    }
}
