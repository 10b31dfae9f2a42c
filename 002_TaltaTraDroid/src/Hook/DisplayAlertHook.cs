/*
 * Shows native alert dialogs on MainActivity for shared code. The two-button form reports the
 * choice through the AlertResult event of the most recently constructed hook: true for accept,
 * false for cancel. The one-button form reports nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TaltaTra.Platform;

using Android.Gms.Analytics;
using TaltaTra.Droid.Helper;
using TaltaTra.Ui.Helper;
using TaltaTra.Common.Helper;
using TaltaTra.Logic.Platform;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(TaltaTra.Droid.Hook.DisplayAlertHook))]
namespace TaltaTra.Droid.Hook
{
    public class DisplayAlertHook : IDisplayAlertHook
    {
        /// <summary>
        /// Set by the constructor. Button handlers raise AlertResult on this instance, not on the
        /// one whose DisplayAlert was called.
        /// </summary>
        private static DisplayAlertHook instance;

        public event EventHandler<BooleanEventArgs> AlertResult;
        public bool AreEventsSet { get; set; }

        public DisplayAlertHook()
        {
            instance = this;
        }

        public void DisplayAlert(string title, string message, string accept, string cancel)
        {
            new AlertDialog.Builder(MainActivity.Instance).SetTitle(title).SetMessage(message).SetPositiveButton(accept, (sender, e) =>
                {
                    instance.AlertResult.Invoke(sender, new BooleanEventArgs(true));
                }).SetNegativeButton(cancel, (sender, e) =>
                {
                instance.AlertResult.Invoke(sender, new BooleanEventArgs(false));
                }).Show();
        }

        public void DisplayAlert(string title, string message, string accept)
        {
            // The accept button's handler is empty, so the dialog simply closes.
            new AlertDialog.Builder(MainActivity.Instance).SetTitle(title).SetMessage(message).SetPositiveButton(accept, (sender, e) =>
            {
            }).Show();
        }
    }
}
