/*
 * Shows the loaded open flights as start-location markers on a map, with an overlay panel for a
 * selected flight and a filter panel on top. Flights and filter criteria come from queued API
 * calls through PageBase and are cached in MainPageCommon, so a page that appears again reuses
 * them without fetching. Marker placement waits until both the map layout and the flight list are
 * ready, and InitializeMapState is the point where those two paths meet. Touching a marker selects
 * a flight, draws its end marker and path, and lets Previous/Next step through flights that start
 * near it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaltaTra.Common;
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
    class OpenFlightsMap : ContentPageExtended, IApiCallerDone
    {
        /// <summary>
        /// Queues API calls and shows or hides the waiting indicators; the results come back to
        /// this page through the IApiCallerDone methods.
        /// </summary>
        PageBase pageBase = null;
        MapExtended map = null;
        FlightInformationPanel flightInformation = null;
        /// <summary>
        /// The flight shown in the panel; its "L-" end marker and path are the only ones on the
        /// map, so every new selection first removes the old one's.
        /// </summary>
        FlightContainer lastFlightDetail = null;
        /// <summary>
        /// The selected flight followed by the flights that start near it; this is the list that
        /// Previous/Next walk through.
        /// </summary>
        IList<FlightContainer> nearFlightDetails = null;
        /// <summary>
        /// The marker identifier of the current selection, prefix included, which MapState stores
        /// as SelectedIdentifier so a later restore can replay the touch.
        /// </summary>
        string identifierDisplayed = null;
        /// <summary>
        /// Set by the map's layout callback and by LoadFlights, which may run at different times;
        /// markers are only placed once both are true.
        /// </summary>
        volatile bool mapIsReady = false;
        volatile bool itemsAreLoaded = false;
        volatile bool mapIsInitialized = false;
        TapGestureRecognizer tapInformation = null;

        ObservableCollection<FlightContainer> items = new ObservableCollection<FlightContainer>();
        Grid grid = null;
        FilterPanel filterPanel = null;
        /// <summary>
        /// Starts true so the page reports itself busy until the map has first been laid out.
        /// </summary>
        volatile bool isBusy = true;

        internal OpenFlightsMap()
        {
            AnalyticsTrackPageName = "OpenFlightsMap";
            BackgroundColor = UiConstants.DefaultBackgroundColor;
            pageBase = new PageBase(this, true);
            map = new MapExtended
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = UiHelper.ScreenViewMaximalWidth,
                HeightRequest = UiHelper.ScreenViewMaximalHeight
            };

            // Marker identifiers have a two-character prefix ("T-" for start markers, "L-" for the
            // end marker), which Substring(2) removes to find the flight. Identifiers shorter than
            // two characters would make Substring throw.
            map.MarkerTouchRequested += (sender, e) =>
            {
                // Kept so that DisplayFlightInformation can remove the previous selection's end
                // marker after lastFlightDetail has been replaced.
                var previousFlightDetail = lastFlightDetail;

                lastFlightDetail = items.FirstOrDefault(i => i.Identifier == e.Identifier.Substring(2));

                flightInformation.BindingContext = lastFlightDetail;
                
                // A touch whose identifier matches no loaded flight, e.g. a restored selection
                // of a flight filtered out since, selects nothing.
                if (lastFlightDetail != null)
                {
                    nearFlightDetails = PrepareNearFlights(lastFlightDetail);
                    DisplayFlightInformation(e.Identifier, previousFlightDetail);
                }
            };

            // A touch on the map outside any marker clears the selection completely, so a later
            // MapState call saves no selected identifier.
            map.MapTouchRequested += (sender, e) =>
            {
                flightInformation.IsVisible = false;
                HideCurrentInformationOnMap(lastFlightDetail);
                lastFlightDetail = null;
                identifierDisplayed = null;
            };

            // One of the two triggers for InitializeMapState. Passing false lets a saved map state
            // be restored if the flights were already loaded.
            map.LayoutDisplayedCallback += () =>
            {
                isBusy = false;
                mapIsReady = true;
                InitializeMapState(false);
            };

            flightInformation = new FlightInformationPanel();
            flightInformation.HorizontalOptions = LayoutOptions.FillAndExpand;
            flightInformation.VerticalOptions = LayoutOptions.End;
            flightInformation.HeightRequest = FlightCell.CellHeight;
            // An alpha of 200 out of 255 leaves the map slightly visible through the panel.
            flightInformation.BackgroundColor = Color.FromRgba(255, 255, 255, 200);
            flightInformation.IsVisible = false;
            flightInformation.NextFlightClicked = NextFlightClicked;
            flightInformation.PreviousFlightClicked = PreviousFlightClicked;

            tapInformation = new TapGestureRecognizer();
            tapInformation.Tapped += OnTapInformation;
            flightInformation.GestureRecognizers.Add(tapInformation);

            // One star-sized cell holds the map, the information panel and the filter panel at
            // 0,0, so they overlap; added later means drawn on top, and the panel's End alignment
            // keeps it at the bottom.
            grid = new GridDefault 
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            grid.Children.Add(map, 0, 0);
            grid.Children.Add(flightInformation, 0, 0);

            filterPanel = new FilterPanel();
            grid.Children.Add(filterPanel.PrepareFilterPanel(false, false), 0, 0);
            filterPanel.FillCriterias();

            Content = grid;

            pageBase.OnAppearing();
            // Starts loading the flights, or the criteria only, depending on what MainPageCommon
            // already holds.
            ApiAccessWithHttpWebRequest();
        }

        internal override bool IsPageBusy()
        {
            Logger.LogInfo("OpenFlightsMap:IsPageBusy -> " + isBusy.ToString());

            // Busy until the first map layout, or while the filter panel reports that it is busy.
            return isBusy || filterPanel.IsBusy();
        }

        /// <summary>
        /// Requires lastFlightDetail and nearFlightDetails to be set already. Previous is enabled
        /// when the flight is past index 0; Next is enabled before the last index. With three near
        /// flights and the selection at index 0, only Next is enabled.
        /// </summary>
        void DisplayFlightInformation(string identifier, FlightContainer previousFlightDetail)
        {
            flightInformation.IsVisible = true;
            identifierDisplayed = identifier;

            HideCurrentInformationOnMap(previousFlightDetail);

            // The false argument, unlike the true used in AddMarkers, goes with the end marker
            // that HideCurrentInformationOnMap later removes by its "L-" identifier.
            map.AddMarker(lastFlightDetail.EndLocation.Latitude, lastFlightDetail.EndLocation.Longitude, lastFlightDetail.ImageNameForKindName, false, lastFlightDetail.Identifier);
            map.AddPath(lastFlightDetail.Identifier, lastFlightDetail.StartLocation.Latitude, lastFlightDetail.StartLocation.Longitude, lastFlightDetail.EndLocation.Latitude, lastFlightDetail.EndLocation.Longitude);

            flightInformation.EnablePreviousNext(nearFlightDetails.IndexOf(lastFlightDetail) > 0, nearFlightDetails.IndexOf(lastFlightDetail) < nearFlightDetails.Count - 1);
        }

        /// <summary>
        /// The current flight is always first, so the first display of a selection enables only
        /// Next. The other flights keep their order in items, and reference equality skips the
        /// current flight itself.
        /// </summary>
        IList<FlightContainer> PrepareNearFlights(FlightContainer currentFlight)
        {
            IList<FlightContainer> list = new List<FlightContainer>();
            list.Add(currentFlight);

            foreach (FlightContainer flightDetail in items)
            {
                if (currentFlight != flightDetail && currentFlight.IsStartLocationNearOther(flightDetail))
                {
                    list.Add(flightDetail);
                }
            }
            return list;
        }

        /// <summary>
        /// Steps back one entry in nearFlightDetails. The index is looked up again after the move,
        /// so the buttons match the new position.
        /// </summary>
        void PreviousFlightClicked()
        {
            if (nearFlightDetails.IndexOf(lastFlightDetail) > 0)
            {
                var previousFlightDetail = lastFlightDetail;

                lastFlightDetail = nearFlightDetails[nearFlightDetails.IndexOf(lastFlightDetail) - 1];

                flightInformation.BindingContext = lastFlightDetail;
                
                if (lastFlightDetail != null)
                {
                    // The "L-" prefix is added so identifierDisplayed has the same prefixed form
                    // as a touched marker and Substring(2) works when it is replayed.
                    DisplayFlightInformation("L-" + lastFlightDetail.Identifier, previousFlightDetail);
                }

                flightInformation.EnablePreviousNext(nearFlightDetails.IndexOf(lastFlightDetail) > 0, nearFlightDetails.IndexOf(lastFlightDetail) < nearFlightDetails.Count-1);
            }
        }

        /// <summary>
        /// Mirrors PreviousFlightClicked, moving forward one entry unless the selection is already
        /// the last near flight.
        /// </summary>
        void NextFlightClicked()
        {
            if (nearFlightDetails.IndexOf(lastFlightDetail) < nearFlightDetails.Count - 1)
            {
                var previousFlightDetail = lastFlightDetail;

                lastFlightDetail = nearFlightDetails[nearFlightDetails.IndexOf(lastFlightDetail) + 1];

                flightInformation.BindingContext = lastFlightDetail;
                
                if (lastFlightDetail != null)
                {
                    DisplayFlightInformation("L-" + lastFlightDetail.Identifier, previousFlightDetail);
                }

                flightInformation.EnablePreviousNext(nearFlightDetails.IndexOf(lastFlightDetail) > 0, nearFlightDetails.IndexOf(lastFlightDetail) < nearFlightDetails.Count - 1);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Runs only when the map is ready and the items are loaded, and only once unless
        /// forceReload is set. LoadFlights forces a reload, which skips the saved state and
        /// recentres on the flights. The layout callback does not force it, so the first run after
        /// navigating back restores the saved view and reselects the saved flight.
        /// </summary>
        void InitializeMapState(bool forceReload)
        {
            if (mapIsReady && itemsAreLoaded && (forceReload || !mapIsInitialized))
            {
                mapIsInitialized = true;
                AddMarkers();

                if (NavigationState.OpenFlightsMapState != null && !forceReload)
                {
                    map.MapState(NavigationState.OpenFlightsMapState);

                    if (!string.IsNullOrEmpty(NavigationState.OpenFlightsMapState.SelectedIdentifier))
                    {
                        // Raising the marker touch handler with the saved identifier goes through
                        // the same lookup as a real touch, so a flight no longer in items leaves
                        // nothing selected.
                        map.MarkerTouchRequested(this, new MarkerIdentifierEventArgs(NavigationState.OpenFlightsMapState.SelectedIdentifier));
                    }
                }
                else if (MainPageCommon.Flights != null)
                {
                    if (MainPageCommon.Flights.Flights.Count > 0)
                    {
                        // The centre is the midpoint of the start-location bounding box: latitudes
                        // from 44 to 48 give 44 + (48 - 44) / 2 = 46. The same is done for
                        // longitude.
                        var latitude = (MainPageCommon.Flights.Flights.Min(f => f.StartLocation.Latitude) + (MainPageCommon.Flights.Flights.Max(f => f.StartLocation.Latitude) - MainPageCommon.Flights.Flights.Min(f => f.StartLocation.Latitude)) / 2);
                        var longitude = (MainPageCommon.Flights.Flights.Min(f => f.StartLocation.Longitude) + (MainPageCommon.Flights.Flights.Max(f => f.StartLocation.Longitude) - MainPageCommon.Flights.Flights.Min(f => f.StartLocation.Longitude)) / 2);

                        var lat1 = MainPageCommon.Flights.Flights.Min(f => f.StartLocation.Latitude);
                        var long1 = MainPageCommon.Flights.Flights.Min(f => f.StartLocation.Longitude);
                        var lat2 = MainPageCommon.Flights.Flights.Max(f => f.StartLocation.Latitude);
                        var long2 = MainPageCommon.Flights.Flights.Max(f => f.StartLocation.Longitude);

                        // The zoom is chosen from the box's longitude and latitude spans. A single
                        // flight gives zero spans.
                        var state = new MapStateEventArgs(latitude, longitude, LogicHelper.ZoomLevelForZone(long2 - long1, lat2 - lat1));
                        
                        map.MapState(state);
                    }
                    else
                    {
                        // An empty result has no bounding box, so the shared default view is used.
                        map.MapState(UiHelper.DefaultMapState);
                    }
                }
            }
        }

        async void OnTapInformation(object sender, EventArgs args)
        {
            // Only a selected flight with a positive FlightId opens the detail page; otherwise a
            // tap on the panel does nothing.
            int flightId = lastFlightDetail != null ? lastFlightDetail.FlightId : -1;

            if (flightId > 0)
            {
                Page page = new OneFlight(flightId);
                await NavigationState.NavigationPage.Navigation.PushAsync(page);
            }
        }

        /// <summary>
        /// Clears every path on the map but removes only the given flight's end marker; the start
        /// markers stay in place.
        /// </summary>
        void HideCurrentInformationOnMap(FlightContainer lastFlight)
        {
            map.ClearPaths();

            if (lastFlight != null)
            {
                map.RemoveMarker("L-" + lastFlight.Identifier);
            }
        }

        void SubscribeToInternalEvents()
        {
            // Applying filters drops the cached flights so that ApiAccessWithHttpWebRequest
            // fetches them again, this time with the filtered call if settings now hold a filter.
            MessagingCenter.Subscribe<InternalEvent>(this, "FiltersApply", (eventMessage) =>
                {
                    UiHelper.BeginInvokeOnMainThreadSafe(() =>
                        {
                            MainPageCommon.Flights = null;

                            ApiAccessWithHttpWebRequest();

                            filterPanel.RefreshFilterButton();
                        });
                });

            MessagingCenter.Subscribe<InternalEvent>(this, "RetrieveLocation", (eventMessage) =>
                {
                    // The location request carries the event's parameter and its result is passed
                    // to the filter panel in CallResultOk.
                    var callerWaiting = new CallerWaiting(CallKind.RetrieveLocation, UiHelper.LanguageForApiCall, true, eventMessage.Parameter);
                    pageBase.EnqueueCaller(callerWaiting);
                });
        }

        /// <summary>
        /// Called from DisappearedHook to pair with the subscriptions made on every AppearedHook.
        /// </summary>
        void UnsubscribeFromInternalEvents()
        {
            MessagingCenter.Unsubscribe<InternalEvent>(this, "FiltersApply");
            MessagingCenter.Unsubscribe<InternalEvent>(this, "RetrieveLocation");
        }

        /// <summary>
        /// Fetches flights when none are cached, using the filtered call if settings define a
        /// filter. Criteria are fetched here only when flights are already cached. Otherwise
        /// CallResultOk chains the criteria request after the flights arrive. If both are cached,
        /// nothing is queued.
        /// </summary>
        void ApiAccessWithHttpWebRequest()
        {
            if (MainPageCommon.Flights == null)
            {
                pageBase.ShowWaiting();

                CallerWaiting callerWaiting;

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
            else if (MainPageCommon.FilterCriterias == null)
            {
                pageBase.ShowWaiting();
                var callerWaiting = new CallerWaiting(CallKind.FiltersCriteria, UiHelper.LanguageForApiCall, true);
                pageBase.EnqueueCaller(callerWaiting);
            }
        }

        /// <summary>
        /// Does nothing when the cached flights are null, which includes a result that was not a
        /// FlightsContainer.
        /// </summary>
        void DisplayFlights()
        {
            if (MainPageCommon.Flights != null)
            {
                UiHelper.BeginInvokeOnMainThreadSafe(() =>
                {
                    LoadFlights(MainPageCommon.Flights.Flights);
                });
            }
        }

        /// <summary>
        /// Removes the old selection and every "T-" start marker before replacing items, since the
        /// markers are removed by identifier and the old items are needed to name them. Then it
        /// forces a map reload, which adds the new markers and recentres. An empty list shows a "no
        /// flight found" alert.
        /// </summary>
        void LoadFlights(IList<FlightContainer> flights)
        {
            HideCurrentInformationOnMap(lastFlightDetail);

            foreach (var item in items)
            {
                map.RemoveMarker("T-" + item.Identifier);
            }

            items.Clear();

            foreach (var flight in flights)
            {
                items.Add(flight);
            }

            itemsAreLoaded = true;

            InitializeMapState(true);

            if (items.Count == 0)
            {
                PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.Information, GlobalResources.NoFlightFound, GlobalResources.Ok);
            }
        }

        /// <summary>
        /// Adds one start marker per item with the true argument; LoadFlights removes these by "T-"
        /// plus the identifier.
        /// </summary>
        void AddMarkers()
        {
            foreach (var item in items)
            {
                map.AddMarker(item.StartLocation.Latitude, item.StartLocation.Longitude, item.ImageNameForKindName, true, item.Identifier);
            }
        }

        /// <summary>
        /// Subscriptions are renewed each time the page appears. Cached flights are reloaded onto
        /// the map at once, without waiting for an API call.
        /// </summary>
        protected override void AppearedHook()
        {
            SubscribeToInternalEvents();
      
            if (pageBase != null)
            {
                pageBase.OnAppearing();
            }

            if (MainPageCommon.Flights != null)
            {
                LoadFlights(MainPageCommon.Flights.Flights);
            }
        }

        protected override void DisappearedHook()
        {
            UnsubscribeFromInternalEvents();

            if (pageBase != null)
            {
                pageBase.OnDisappearing();
            }
        }

        internal override void SizeAllocatedInParent(double width, double height)
        {                        
			base.SizeAllocatedInParent(width, height);
		}

        /// <summary>
        /// Returns the map's current view with the displayed marker identifier attached, or null if
        /// the map gives no state. This is the form InitializeMapState restores from
        /// NavigationState.OpenFlightsMapState.
        /// </summary>
        internal MapStateEventArgs MapState()
        {
            var state = map.MapState();

            if (state != null)
            {
                state.SelectedIdentifier = identifierDisplayed;
            }

            return state;
        }

        #region IApiCallerDone implementation

        /// <summary>
        /// Hands each finished call to PageBase.
        /// </summary>
        public void TaskDone(CallerWaiting callerWaiting, object result, Exception raisedException)
        {
            if (pageBase != null)
            {
                pageBase.TaskDone(callerWaiting, result, raisedException);
            }
        }

        /// <summary>
        /// Any invalid result closes this page by popping the navigation stack.
        /// </summary>
        public void CallInvalidResult(CallerWaiting callerWaiting, object result)
        {
            if (callerWaiting == null)
            {
                throw new ArgumentNullException("callerWaiting");
            }
            
            NavigationState.NavigationPage.Navigation.PopAsync();
        }

        /// <summary>
        /// The handling depends on the call kind. Flight results are cached and drawn on the main
        /// thread, then criteria are requested if they are missing; the waiting indicator is hidden
        /// only once both flights and criteria are available. Criteria results refill the filter
        /// panel. Location results go to the filter panel. Other kinds only hide the indicators.
        /// </summary>
        public void CallResultOk(CallerWaiting callerWaiting, object result)
        {
            if (callerWaiting == null)
            {
                throw new ArgumentNullException("callerWaiting");
            }
            else if (callerWaiting.CallKind == CallKind.OpenFlightsFiltered || callerWaiting.CallKind == CallKind.OpenFlights)
            {
                // The as cast stores null for a result of any other type, which DisplayFlights
                // then ignores.
                MainPageCommon.Flights = result as FlightsContainer;

                UiHelper.BeginInvokeOnMainThreadSafe(() =>
                {
                    DisplayFlights();
                });

                if (MainPageCommon.FilterCriterias == null)
                {
                    pageBase.ShowWaiting();
                    var criteriaCaller = new CallerWaiting(CallKind.FiltersCriteria, UiHelper.LanguageForApiCall, true);
                    pageBase.EnqueueCaller(criteriaCaller);
                }
                else
                {
                    UiHelper.BeginInvokeOnMainThreadSafe(() =>
                    {
                        filterPanel.FillCriterias();
                    });

                    if (pageBase != null)
                    {
                        pageBase.HideWaiting();
                        pageBase.HideIncrementalLoading();
                    }
                }
            }
            else if (callerWaiting.CallKind == CallKind.FiltersCriteria)
            {
                MainPageCommon.FilterCriterias = result as FiltersCriteriaResponseContainer;

                UiHelper.BeginInvokeOnMainThreadSafe(() =>
                {
                    filterPanel.FillCriterias();
                });

                if (pageBase != null)
                {
                    pageBase.HideWaiting();
                    pageBase.HideIncrementalLoading();
                }
            }
            else if (callerWaiting.CallKind == CallKind.RetrieveLocation)
            {
                var locationResult = result as LocationResultContainer;

                UiHelper.BeginInvokeOnMainThreadSafe(() =>
                {
                    if (filterPanel != null)
                    {
                        filterPanel.LocationRetrieved(locationResult);
                    }
                });

            }
            else 
            {
                if (pageBase != null)
                {
                    pageBase.HideWaiting();
                    pageBase.HideIncrementalLoading();
                }
            }
        }

        /// <summary>
        /// Gives a default web page in the current language for this call.
        /// </summary>
        public Uri AlternativeWebpage(CallerWaiting callerWaiting)
        {
            return new Uri(LogicConstants.DefaultWebpage(Settings.CurrentLanguage));
        }

        #endregion

    }
}
