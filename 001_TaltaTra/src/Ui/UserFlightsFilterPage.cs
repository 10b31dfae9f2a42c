/*
 * Displays a FilterPanel inside a panel prepared by PageBase, on a dark gray background. While the
 * page is visible it listens for "RetrieveLocation" messages and turns each one into a
 * RetrieveLocation API call queued through PageBase. Results come back through the IApiCallerDone
 * methods. A successful location result goes to the FilterPanel on the main thread, other
 * successful kinds only hide PageBase's indicators, and an invalid result pops the page.
 * Subscribing in AppearedHook and unsubscribing in DisappearedHook keeps no more than one live
 * subscription for the page.
 */
using System;
using Xamarin.Forms;
using TaltaTra.Ui.Default;
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Helper;
using TaltaTra.Ui.Navigation;
using TaltaTra.Logic;
using TaltaTra.Logic.Service;
using TaltaTra.Helpers;
using TaltaTra.Common.Container;

namespace TaltaTra.Ui
{
    class UserFlightsFilterPage : ContentPageExtended, IApiCallerDone
    {
        /// <summary>
        /// Receives this page in its constructor. It queues API calls, shows and hides waiting
        /// indicators, and takes the results handed on by TaskDone.
        /// </summary>
        PageBase pageBase;

        /// <summary>
        /// Kept as a field so CallResultOk can deliver location results to the same panel that was
        /// added to the layout.
        /// </summary>
        FilterPanel filterPanel;

        public UserFlightsFilterPage()
        {
            AnalyticsTrackPageName = "UserFlightsFilter";

            BackgroundColor = UiConstants.DarkGray;
            pageBase = new PageBase(this, true);

            var panel = new StackLayoutDefault {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = UiConstants.DarkGray,
                IsClippedToBounds = true,
            };

            filterPanel = new FilterPanel ();
            panel.Children.Add (filterPanel.PrepareFilterPanel (false, true));
            // Runs only after PrepareFilterPanel has built the view, so the panel exists when its
            // criteria are set.
            filterPanel.FillCriterias ();

            Content = pageBase.PreparePanel (panel, false);

            DisplayToolbars();
        }

        void DisplayToolbars()
        {
            MenuSelection.ClearToolBars (NavigationState.NavigationPage);
        }

        protected override void AppearedHook ()
        {
            DisplayToolbars();

            // The null checks here and below guard the PageBase calls.
            if (pageBase != null) {
                pageBase.OnAppearing ();
            }
            // Paired with UnsubscribeFromInternalEvents in DisappearedHook. Without that pairing,
            // each new appearance would add another handler and queue duplicate calls.
            SubscribeToInternalEvents();
        }

        protected override void DisappearedHook ()
        {
            if (pageBase != null) {
                pageBase.OnDisappearing ();
            }
            UnsubscribeFromInternalEvents();
        }

        protected override bool OnBackButtonPressed()
        {
            // Toolbars were cleared while this page was shown, so the menu's items are refreshed
            // before returning to the previous page.
            NavigationState.MenuSelection.RefreshToolBarItems();
            return base.OnBackButtonPressed();
        }

        void SubscribeToInternalEvents()
        {
            MessagingCenter.Subscribe<InternalEvent> (this, "RetrieveLocation", (eventMessage) => {
                // The message's Parameter becomes the only argument of the queued call, and the
                // call is tagged with the current API language.
                var callerWaiting = new CallerWaiting (CallKind.RetrieveLocation, UiHelper.LanguageForApiCall, true, new object[]{ eventMessage.Parameter });
                pageBase.EnqueueCaller (callerWaiting);
            }, null);
        }

        void UnsubscribeFromInternalEvents()
        {
            MessagingCenter.Unsubscribe<InternalEvent> (this, "RetrieveLocation");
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
            // An invalid result leaves the page by popping the navigation stack. A null
            // callerWaiting throws before that happens.
            NavigationState.NavigationPage.Navigation.PopAsync ();
        }

        public void CallResultOk (CallerWaiting callerWaiting, object result)
        {
            if (callerWaiting == null) {
                throw new ArgumentNullException ("callerWaiting");
            }
            if (callerWaiting.CallKind == CallKind.RetrieveLocation) {
                // The as cast yields null for any result of another type, and that null is still
                // passed to LocationRetrieved.
                var locationResult = result as LocationResultContainer;
                // The panel update is marshalled to the main thread because it touches UI
                // elements.
                UiHelper.BeginInvokeOnMainThreadSafe (() => 
                    {
                        if (filterPanel != null) {
                            filterPanel.LocationRetrieved (locationResult);
                        }
                    }
                );

            } else {
                // Only non-location calls hide the waiting and incremental-loading indicators
                // here; the RetrieveLocation branch leaves them unchanged.
                if (pageBase != null) {
                    pageBase.HideWaiting ();
                    pageBase.HideIncrementalLoading ();
                }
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
