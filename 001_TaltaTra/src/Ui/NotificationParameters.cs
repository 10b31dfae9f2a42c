/*
 * Shows a single labelled switch that mirrors and edits the stored notification setting. The
 * switch is loaded from Helpers.Settings.IsNotificationActive when the page is built and again
 * each time it appears, and every toggle writes the new state straight back. On iOS the label and
 * the switch are hidden, so the setting can't be changed from this page there.
 */
using System;
using TaltaTra.Resources;
using TaltaTra.Ui.Extension;
using Xamarin.Forms;
using TaltaTra.Ui.Navigation;
using TaltaTra.Ui.Helper;
using TaltaTra.Platform;

namespace TaltaTra.Ui
{
    class NotificationParameters : ContentPageExtended
    {
        #region Instance Variables

        private Switch switchNotification = null;

        #endregion // Instance Variables

        // =================================================

        #region Constructor

        public NotificationParameters()
        {
            AnalyticsTrackPageName = "NotificationParameters";

            this.BackgroundColor = TaltaTra.Ui.UiConstants.DefaultBackgroundColor;

            TaltaTra.Ui.Default.LabelViewDefault labelNotification = new TaltaTra.Ui.Default.LabelViewDefault()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            labelNotification.Label.Text = GlobalResources.NotificationsActive;

            switchNotification = new SwitchDefault()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            // Subscribed before ReloadData runs. If the stored value is true, setting IsToggled
            // from false to true fires this handler, which writes the same true back.
            switchNotification.Toggled += NotificationToggled;

            // Hidden on iOS.
            // The iOS always need the ON state.
            if (Device.OS == TargetPlatform.iOS)
            {
                // Hidden rather than removed, so the controls stay in the layout and ReloadData
                // still sets the switch from the stored value.
                labelNotification.IsVisible = false;
                switchNotification.IsVisible = false;
            }

            StackLayout notificationPanel = new TaltaTra.Ui.Default.StackLayoutDefault()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            notificationPanel.Children.Add(labelNotification);
            notificationPanel.Children.Add(switchNotification);

            StackLayout mainPanel = new TaltaTra.Ui.Default.StackLayoutDefault()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            mainPanel.Children.Add(notificationPanel);

            this.Content = mainPanel;

            // Prepare...
            this.ReloadData();
        }

        private TapGestureRecognizer DefaultTapGesture()
        {
            return new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    var phoneId = Helpers.Settings.DeviceId;
                    await PlatformHelper.DisplayAlert(this, GlobalResources.PhoneIdTitle, phoneId, GlobalResources.Ok);
                }),
                NumberOfTapsRequired = Device.OnPlatform<int>(2, 2, 2)
            };
        }

        #endregion // Constructor

        #region Private Methods

        /// <summary>
        /// Called from the constructor and from AppearedHook, so a change made elsewhere to the
        /// stored setting shows when the page appears again.
        /// </summary>
        private void ReloadData()
        {
            // Just load the previous state of notification...
            switchNotification.IsToggled = Helpers.Settings.IsNotificationActive;
        }

        #endregion // Private Methods

        // =================================================

        #region Event Handlers

        private void NotificationToggled(object sender, ToggledEventArgs args)
        {
            // Just update the value for notification...
            Helpers.Settings.IsNotificationActive = switchNotification.IsToggled;
        }

        #endregion // Event Handlers

        // =================================================

        #region Override Methods

        protected override void AppearedHook()
        {
            this.ReloadData();
        }

        protected override void DisappearedHook()
        {
            // Nothing to do
        }

        #endregion // Override Methods
    }
}
