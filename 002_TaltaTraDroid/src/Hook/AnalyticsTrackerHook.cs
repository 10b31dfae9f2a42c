/*
 * Records a screen view with the analytics tracker held by MainActivity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TaltaTra.Platform;
using Android.Gms.Analytics;
using TaltaTra.Logic.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(TaltaTra.Droid.Hook.AnalyticsTrackerHook))]
namespace TaltaTra.Droid.Hook
{
    public class AnalyticsTrackerHook : IAnalyticsTrackerHook
    {
        public void TrackViewDisplay(string screenName)
        {
            // The screen name is set on the tracker first so that the hit sent next is attributed
            // to it; MainActivity.CurrentTracker must already exist.
            MainActivity.CurrentTracker.SetScreenName(screenName);
            using (var hitBuilder = new HitBuilders.AppViewBuilder())
            {
                MainActivity.CurrentTracker.Send(hitBuilder.Build());
            }
        }
    }
}
