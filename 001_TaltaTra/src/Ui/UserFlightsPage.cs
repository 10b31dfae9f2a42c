/*
 * Lists the signed-in user's flight bookings in a recycling ListView and opens a detail page when
 * a booking is tapped. When the page appears with an empty list, or on pull-to-refresh, it queues
 * a UserFlightBookings call through PageBase with the stored authentication. CallResultOk keeps
 * the response in bookings. It then either shows the first error in an alert or copies the
 * bookings into the observable collection on the main thread. Both paths end the refresh
 * indicator, and PageBase's waiting indicators are hidden afterwards. Every call in this file
 * passes force as true, so the cached response is never reused here without a new request.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using TaltaTra.Common.Container;
using TaltaTra.Logic;
using TaltaTra.Logic.Service;
using TaltaTra.Resources;
using TaltaTra.Helpers;
using TaltaTra.Ui.Default;
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Helper;
using TaltaTra.Ui.Navigation;
using TaltaTra.Platform;

namespace TaltaTra.Ui
{
    class UserFlightsPage : ContentPageExtended, IApiCallerDone
    {
        PageBase pageBase;

        /// <summary>
        /// Bound once as ItemsSource and then cleared and refilled in place. The ListView picks up
        /// changes through collection notifications rather than through a new source.
        /// </summary>
        ObservableCollection<UserFlightBookingContainer> items = new ObservableCollection<UserFlightBookingContainer>();

        ListView listView;


        /// <summary>
        /// Stays null until the first result arrives, and is replaced by each later response,
        /// including one that carries errors.
        /// </summary>
        UserFlightBookingsResponseContainer bookings;

        internal UserFlightsPage()
        {
            AnalyticsTrackPageName = "UserFlightsPage";

            BackgroundColor = UiConstants.DefaultBackgroundColor;
            pageBase = new PageBase(this, true);


            var template = new DataTemplate(() => new FlightBookingCell());

            // Rows use FlightBookingCell.CellHeight, the height of the cell the template builds.
            listView = new ListViewRecycleDefault {ItemTemplate = template, BackgroundColor = UiConstants.DefaultListItemBackgroundColor, RowHeight = FlightBookingCell.CellHeight, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, SeparatorColor = UiConstants.DefaultListItemSeparatorColor, SeparatorVisibility = SeparatorVisibility.None};
            listView.ItemTapped += ListViewItemTapped;
            listView.IsPullToRefreshEnabled = true;
            // Pull-to-refresh is ended in DisplayFlightBookings, or after the error of a result
            // with errors.
            listView.RefreshCommand = new Command (ReloadList);

            var stack = new StackLayoutDefault
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsClippedToBounds = true,
            };

            stack.Children.Add(listView);

            Content = pageBase.PreparePanel (stack, items == null);

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Both subscription hooks are empty but are still called from the appear and disappear
        /// hooks.
        /// </summary>
        void SubscribeToInternalEvents()
        {
        }

        void UnsubscribeFromInternalEvents()
        {
        }

        /// <summary>
        /// Clearing first leaves the list empty while the reload runs. If the page reappears before
        /// the result arrives, AppearedHook sees a count of zero and queues another load.
        /// </summary>
        void ReloadList ()
        {
            items.Clear();
            ApiAccessWithHttpWebRequest (true);
        }

        /// <summary>
        /// With force true, or before any response has arrived, this shows the waiting indicator
        /// and queues a request, and CallResultOk hides the indicator afterwards. With force false
        /// and a cached response, it only redisplays that response without a request.
        /// </summary>
        void ApiAccessWithHttpWebRequest(bool force)
        {
            if (force || bookings == null) {
                pageBase.ShowWaiting ();
                var requestContainer = new UserFlightBookingsRequestContainer ();
                requestContainer.Account = LogicHelper.AuthenticationContainer;
                var callerWaiting = new CallerWaiting (CallKind.UserFlightBookings, UiHelper.LanguageForApiCall, false, new object[]{ requestContainer });
                pageBase.EnqueueCaller (callerWaiting);
            } else {
                DisplayFlightBookings ();
            }
        }
        void DisplayFlightBookings()
        {
            // With no response yet, nothing is scheduled.
            if (bookings != null) {
                UiHelper.BeginInvokeOnMainThreadSafe (() =>
                    {
                        LoadFlightBookings (bookings);
                        listView.EndRefresh ();
                    }
                );
            }
        }

        /// <summary>
        /// The as cast skips tapped items that are not booking containers. The detail page is built
        /// from FlightBookingId alone.
        /// </summary>
        async void ListViewItemTapped(object sender, ItemTappedEventArgs args)
        {
            var container = args.Item as UserFlightBookingContainer;
            if (container != null) {
                var page = new OneFlightBooking(container.FlightBookingId);
                await NavigationState.NavigationPage.Navigation.PushAsync (page);
            }
        }

        /// <summary>
        /// For example, a response with 3 bookings first empties items and then adds those 3.
        /// ItemsSource is assigned only the first time, and later loads reuse the same collection.
        /// </summary>
        void LoadFlightBookings(UserFlightBookingsResponseContainer flightBookings)
        {
            items.Clear();

            foreach (var flightBooking in flightBookings.Bookings) {
                items.Add (flightBooking);
            }
            if (listView.ItemsSource == null) {
                listView.ItemsSource = items;
            }
        }

        protected override void AppearedHook ()
        {
            SubscribeToInternalEvents();
            if (pageBase != null) {
                pageBase.OnAppearing ();
            }
            // An empty list triggers a fetch. This happens on first appearance and also after a
            // response with zero bookings, because items then stays empty and every appearance
            // fetches again.
            if (items.Count == 0) {
                ApiAccessWithHttpWebRequest(true);
            } else if (listView.ItemsSource == null) {
                listView.ItemsSource = items;
            }
        }

        protected override void DisappearedHook ()
        {
            UnsubscribeFromInternalEvents();
            if (pageBase != null) {
                pageBase.OnDisappearing ();
            }
        }

        #region IApiCallerDone

        public void TaskDone(CallerWaiting callerWaiting, object result, Exception raisedException)
        {
            if (pageBase != null) {
                pageBase.TaskDone (callerWaiting, result, raisedException);
            }
        }

        public void CallInvalidResult (CallerWaiting callerWaiting, object result)
        {
            if (callerWaiting == null) {
                throw new ArgumentNullException ("callerWaiting");
            }
            // An invalid result leaves the page by popping it from the navigation stack.
            NavigationState.NavigationPage.Navigation.PopAsync ();
        }

        public void CallResultOk (CallerWaiting callerWaiting, object result)
        {
            if (callerWaiting == null) {
                throw new ArgumentNullException ("callerWaiting");
            }
            if (callerWaiting.CallKind == CallKind.UserFlightBookings) {
                // The field keeps this response even when it contains errors.
                bookings = result as UserFlightBookingsResponseContainer;
                if (bookings.Errors != null && bookings.Errors.Count > 0) {
                    // Only a response with at least one error takes the alert path, and the list
                    // keeps whatever items it had before.
                    UiHelper.BeginInvokeOnMainThreadSafe (() => 
                        {
                            // Only the first error message is shown.
                            PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.RegisterError, bookings.Errors[0].ErrorMessage, GlobalResources.Ok);
                            listView.EndRefresh ();
                        }
                    );
                } else {
                    DisplayFlightBookings ();
                }
            }

            // Runs after either branch and for any call kind, so the waiting indicators are hidden
            // even when an error alert is shown.
            if (pageBase != null) {
                pageBase.HideWaiting ();
                pageBase.HideIncrementalLoading ();
            }
        }

        public Uri AlternativeWebpage(CallerWaiting callerWaiting)
        {
            // Builds the fallback page address from the current language setting.
            return new System.Uri(LogicConstants.DefaultWebpage(Settings.CurrentLanguage));
        }

        #endregion
    }
}
