/*
 * Shows the open flights in a recycling list view with a filter panel laid over it in the same
 * grid cell, and loads them through API calls queued on a PageBase. ApiAccessWithHttpWebRequest
 * decides between a flights call (filtered when settings hold a filter), a filter-criteria call,
 * or showing the data already cached in the static MainPageCommon fields. Results come back
 * through the IApiCallerDone callbacks, which may run on a background thread. CallResultOk stores
 * the results in MainPageCommon, moves UI work to the main thread, and queues a criteria call
 * after the flights when no criteria are cached. Message subscriptions are made in AppearedHook
 * and removed in DisappearedHook, so filter and location events are handled only while the page is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaltaTra.Common.Container;
using TaltaTra.Helpers;
using TaltaTra.Logic;
using TaltaTra.Logic.Service;
using TaltaTra.Platform;
using TaltaTra.Resources;
using TaltaTra.Ui.Default;
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Helper;
using TaltaTra.Ui.Navigation;
using Xamarin.Forms;

namespace TaltaTra.Ui
{
    /// <summary>
    /// Passes itself to the PageBase it creates and implements the callbacks through which queued
    /// calls report their outcome.
    /// </summary>
    internal class OpenFlightsList: ContentPageExtended, IApiCallerDone
    {
        private PageBase pageBase; // inner (business) content view of the page
        private ListView listView; // internal list view
        /// <summary>
        /// Cleared and refilled rather than replaced, so the list view bound to it sees changes
        /// through collection notifications; it is assigned as ItemsSource only when none is set
        /// yet.
        /// </summary>
        private ObservableCollection<FlightContainer> items = new ObservableCollection<FlightContainer>(); // source displayed in the list
        private FilterPanel filterPanel; // the filter panel

        internal OpenFlightsList() 
        {
            AnalyticsTrackPageName = "OpenFlightsList";
            BackgroundColor = UiConstants.DefaultBackgroundColor;

            pageBase = new PageBase(this, true);

            // prepare the list view displaying all flights
            DataTemplate itemTemplate = 
                new DataTemplate(() =>
                {
                    return new FlightCell();
                });

            // Every row gets the fixed FlightCell.CellHeight.
            listView = new ListViewRecycleDefault
            {
                BackgroundColor = UiConstants.DefaultListItemBackgroundColor,
                ItemTemplate = itemTemplate,
                RowHeight = FlightCell.CellHeight,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = UiConstants.DefaultListItemSeparatorColor,
                SeparatorVisibility = SeparatorVisibility.None
            };
            listView.ItemTapped += ListViewItemTapped;

            // Add the pull to refresh 
            listView.IsPullToRefreshEnabled = true;
            // Pull-to-refresh runs ReloadList, which forces a new fetch; DisplayFlights later
            // calls EndRefresh to stop the indicator.
            listView.RefreshCommand = new Command(ReloadList);

            // prepare a grid to merge results list + filter panel
            var listerGrid = new GridDefault
            {
               VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // One star row and one star column make cell (0,0) fill the grid, so the list and the
            // filter view share the whole area.
            listerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            listerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // put the list view inside the grid 
            listerGrid.Children.Add(listView, 0, 0);

            filterPanel = new FilterPanel();
            View filterView = filterPanel.PrepareFilterPanel(false, false);
            // Added after the list view in the same cell, so the filter view is drawn above it.
            listerGrid.Children.Add(filterView, 0, 0);

            // fill the filter panel with the criterias
            filterPanel.FillCriterias();
       
            // return content
            Content = pageBase.PreparePanel(listerGrid, items == null);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        private void SubscribeToInternalEvents()
        {
            // filters modified on search panel, so list should be refreshed
            MessagingCenter.Subscribe<InternalEvent>(this, "FiltersApply", (eventMessage) =>
            {
                // Clearing the cached flights makes the non-forced
                // ApiAccessWithHttpWebRequest(false) take the fetch branch while keeping the
                // cached criteria; the work runs on the main thread because it changes the waiting
                // display and the filter button.
                UiHelper.BeginInvokeOnMainThreadSafe(() =>
                {
                    MainPageCommon.Flights = null;
                    ApiAccessWithHttpWebRequest(false);
                    filterPanel.RefreshFilterButton();
                });
            });

            // local is retrieved 
            MessagingCenter.Subscribe<InternalEvent>(this, "RetrieveLocation", (eventMessage) =>
            {
                // The event parameter is passed into the call; its result returns in CallResultOk,
                // which hands it to filterPanel.LocationRetrieved.
                CallerWaiting callerWaiting = new CallerWaiting(CallKind.RetrieveLocation, UiHelper.LanguageForApiCall, true, eventMessage.Parameter);
                pageBase.EnqueueCaller(callerWaiting);
            });
        }

        private void UnsubscribeFromInternalEvents()
        {
            // Uses the same sender and message names as SubscribeToInternalEvents, so the handlers
            // stop once the page disappears.
            MessagingCenter.Unsubscribe<InternalEvent>(this, "FiltersApply");
            MessagingCenter.Unsubscribe<InternalEvent>(this, "RetrieveLocation");
        }

        private void ReloadList()
        {
            // Empties the visible list right away, before the forced fetch answers.
            items.Clear();
            ApiAccessWithHttpWebRequest(true);
        }

        // HttpWebRequest Api access
        private void ApiAccessWithHttpWebRequest(bool force)
        {
            // Three paths: with force true the criteria are cleared and flights are fetched; with
            // force false and flights cached but no criteria, only criteria are fetched; with both
            // cached, the list is filled from cache and no call is queued.
            if (force || MainPageCommon.Flights == null)
            {
                // Clearing the criteria here makes CallResultOk queue a FiltersCriteria call once
                // the flights arrive.
                if (force)
                    MainPageCommon.FilterCriterias = null;

                // display jumping pax while waiting
                pageBase.ShowWaiting();

                CallerWaiting callerWaiting = null;
                // The filtered call carries the filters from Settings.CurrentFilters() as its
                // parameter.
                if (Settings.IsFilterDefinedInSettings())
                {
                    callerWaiting = new CallerWaiting(CallKind.OpenFlightsFiltered, UiHelper.LanguageForApiCall, false, Settings.CurrentFilters());
                }
                else
                {
                    callerWaiting = new CallerWaiting(CallKind.OpenFlights, UiHelper.LanguageForApiCall, true);
                }
                pageBase.EnqueueCaller(callerWaiting);
            }
            else // we have the flights list, so we want the filters criteria (countries + routes)
            {
                if (MainPageCommon.FilterCriterias == null)
                {
                    // display jumping ordi while waiting
                    pageBase.ShowWaiting();

                    CallerWaiting callerWaiting = new CallerWaiting(CallKind.FiltersCriteria, UiHelper.LanguageForApiCall, true);
                    pageBase.EnqueueCaller(callerWaiting);
                }
                else // display if from cache
                {
                    // No waiting indicator was shown on this path, so there is nothing to hide
                    // afterwards.
                    DisplayFlights();
                }
            }
        }

       private void DisplayFlights()
        {
            // Does nothing when no flights are cached, which includes a result that was not a
            // FlightsContainer, since the "as" cast in CallResultOk yields null.
            if (MainPageCommon.Flights != null)
            {
                UiHelper.BeginInvokeOnMainThreadSafe(
                    async () =>
                    {

                        // LoadFlights copies the cached list into items.
                        LoadFlights(MainPageCommon.Flights.Flights);
                        // Stops the pull-to-refresh indicator started by ReloadList.
                        listView.EndRefresh();

                        // Scroll to the first item if any
                        if(items != null && items.Count > 0)
                            listView.ScrollTo(items.FirstOrDefault(), ScrollToPosition.MakeVisible, false);
                        
                        // Alert in case of no flights available
                        if (items.Count == 0)
                            await PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.Information, GlobalResources.NoFlightFound, GlobalResources.Ok);
                    });
            }
        }
       
        // List view item has been tappepd
        private async void ListViewItemTapped(object sender, ItemTappedEventArgs args)
        {
            // The "as" cast yields null for any other item type; dummy entries are never opened.
            FlightContainer flight = args.Item as FlightContainer;
            if (flight != null && !flight.IsDummy)
            {
                // The detail page receives only the flight id and is pushed onto the shared
                // navigation page.
                Page page = new OneFlight(flight.FlightId);
                await NavigationState.NavigationPage.Navigation.PushAsync(page);
            }
        }

        // Fill the list of flights to the cell/list view
        private void LoadFlights(IList<FlightContainer> flights)
        {
            // Clears then adds each flight one by one, so the same items instance stays bound to
            // the list view.
            items.Clear();
            foreach (FlightContainer flight in flights)
            {
                items.Add(flight);
            }

            if (listView.ItemsSource == null)
                listView.ItemsSource = items;
        }

        protected override void AppearedHook()
        {
            // Subscribes before loading so filter and location events sent while the page is shown
            // are received.
            SubscribeToInternalEvents();

            if (pageBase != null)
                pageBase.OnAppearing();

            // Only call at start of app
            if (items.Count == 0)
            {
                // Runs whenever the list is empty, so if the last load found no flights, every
                // appearance forces another fetch.
                ApiAccessWithHttpWebRequest(true);
            }
            else if (listView.ItemsSource == null) 
            {
                // Rebinds an already filled list when no source is set yet.
                listView.ItemsSource = items;
            }
        }

        protected override void DisappearedHook()
        {
            UnsubscribeFromInternalEvents();

            if (pageBase != null)
                pageBase.OnDisappearing();
        }

        // Can be call in background thread
        public void TaskDone(CallerWaiting callerWaiting, Object result, Exception raisedException)
        {
            // Only forwards to pageBase.
            if (pageBase != null)
                pageBase.TaskDone(callerWaiting, result, raisedException);
        }
        
        // Can be call in background thread
        public void CallInvalidResult(CallerWaiting callerWaiting, Object result)
        {
            // Guard kept consistent with CallResultOk even though callerWaiting is not otherwise
            // used here.
            if (callerWaiting == null) throw new ArgumentNullException("callerWaiting");

            // An invalid result closes the current page by popping it from the shared navigation
            // stack.
            NavigationState.NavigationPage.Navigation.PopAsync();
        }

        // Can be call in background thread
        public void CallResultOk(CallerWaiting callerWaiting, Object result)
        {
            if (callerWaiting == null) throw new ArgumentNullException("callerWaiting");

            // Both flight call kinds store their result in the same cache, so a filtered result
            // replaces an unfiltered one.
            if (callerWaiting.CallKind == CallKind.OpenFlights || callerWaiting.CallKind == CallKind.OpenFlightsFiltered)
            {
                // Becomes null if the result is not a FlightsContainer.
                MainPageCommon.Flights = result as FlightsContainer;

                // DisplayFlights also schedules its own work on the main thread.
                UiHelper.BeginInvokeOnMainThreadSafe(() =>
                {
                    // display flights
                    DisplayFlights();
                });

                // execute next call
                if (MainPageCommon.FilterCriterias == null)
                {
                    // The waiting indicator stays visible here; it is hidden when the criteria
                    // call completes in the branch below.
                    CallerWaiting caller = new CallerWaiting(CallKind.FiltersCriteria, UiHelper.LanguageForApiCall, true);
                    pageBase.EnqueueCaller(caller);
                }
                else
                {
                    // Criteria are already cached, so the filters are refilled and the waiting
                    // display is hidden right after the flights arrive.
                    UiHelper.BeginInvokeOnMainThreadSafe(() =>
                    {
                        // Fill the filters with retrieved criterias
                        filterPanel.FillCriterias();

                        // Hide waiting message
                        if (pageBase != null)
                        {
                            pageBase.HideWaiting();
                            pageBase.HideIncrementalLoading();
                        }
                    });
                }

            }
            else if (callerWaiting.CallKind == CallKind.FiltersCriteria)
            {
                // Cached for later loads, so ApiAccessWithHttpWebRequest can show the list from
                // cache without another criteria call.
                MainPageCommon.FilterCriterias = result as FiltersCriteriaResponseContainer;

                UiHelper.BeginInvokeOnMainThreadSafe(() =>
                {
                    // Fill the filters with retrieved criterias
                    filterPanel.FillCriterias();

                    // Hide waiting message
                    if (pageBase != null)
                    {
                        pageBase.HideWaiting();
                        pageBase.HideIncrementalLoading();
                    }
                });
            }
            else if (callerWaiting.CallKind == CallKind.RetrieveLocation)
            {
                // May be null if the result has another type; it is passed to the filter panel as
                // it is.
                LocationResultContainer locationResult = result as LocationResultContainer;

                UiHelper.BeginInvokeOnMainThreadSafe(() =>
                {
                    if (filterPanel != null)
                        filterPanel.LocationRetrieved(locationResult);
                });
            }
            else
            {
                // Any other call kind only hides the waiting and incremental-loading indicators.
                if (pageBase != null)
                {
                    // Hide waiting message
                    pageBase.HideWaiting();
                    pageBase.HideIncrementalLoading();
                }
            }
        }

        public Uri AlternativeWebpage(CallerWaiting callerWaiting)
        {
            // Every call kind gets the same default page, chosen only by the current language.
            return new Uri(LogicConstants.DefaultWebpage(Settings.CurrentLanguage));
        }

    }
}
