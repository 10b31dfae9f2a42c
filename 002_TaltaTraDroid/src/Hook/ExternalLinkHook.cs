/*
 * Routes Android requests into shared code through events, either to open a flight's detail or to
 * filter flights by company. The static entry points forward to the most recently constructed
 * hook. They do nothing until that hook exists and has a subscriber.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TaltaTra.Logic.Platform;
using TaltaTra.Common.Helper;
using TaltaTra.Platform;

[assembly: Xamarin.Forms.Dependency(typeof(TaltaTra.Droid.Hook.ExternalLinkHook))]
namespace TaltaTra.Droid.Hook
{
    public class ExternalLinkHook : IExternalLinkHook
    {
        private static ExternalLinkHook instance;

        public event EventHandler<IntegerEventArgs> OpenFlightDetail;
        public event EventHandler<IntegerEventArgs> FilterListOfFlights;

        public bool AreEventsSet { get; set; }

        public ExternalLinkHook()
        {
            instance = this;
        }

        /// <summary>
        /// Passes the id through unchanged as IntegerEventArgs; FilterListOfFlightsByCompany does
        /// the same with a company id.
        /// </summary>
        public static void OpenFlightDetailView(int flightId)
        {
            if (instance != null && instance.OpenFlightDetail != null)
            {
                instance.OpenFlightDetail.Invoke(instance, new IntegerEventArgs(flightId));
            }
        }

        public static void FilterListOfFlightsByCompany(int companyId)
        {
            if (instance != null && instance.FilterListOfFlights != null)
            {
                instance.FilterListOfFlights.Invoke(instance, new IntegerEventArgs(companyId));
            }
        }
    }
}
