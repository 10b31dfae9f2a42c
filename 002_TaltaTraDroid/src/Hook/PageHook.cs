/*
 * Implements the page lifecycle hook on Android with empty handlers, so pages appearing and
 * disappearing trigger no platform work.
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

[assembly: Xamarin.Forms.Dependency(typeof(TaltaTra.Droid.Hook.PageHook))]
namespace TaltaTra.Droid.Hook
{
    public class PageHook : IPageHook
    {
        public void OnAppearing(bool isModal)
        {
        }

        public void OnDisappearing()
        {
        }
    }
}
