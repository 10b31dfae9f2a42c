/*
 * Builds the side menu, a logo above a list of the shared menu entries, and turns taps into
 * navigation or a logout flow. A tap is ignored while the current carousel page reports busy.
 * Otherwise the entry is stored as the current selection, the navigation stack is popped to root,
 * and a "MenuEntrySelected" message carries the entry to listeners. Logout asks for confirmation,
 * then queues a LogOutUser call through PageBase. CallResultOk handles that call's result: it
 * either shows the first returned error, or clears the stored credentials and selects the
 * MapOfFlights entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TaltaTra.Resources;
using TaltaTra.Ui.Extension;
using Xamarin.Forms;
using TaltaTra.Ui.Navigation;
using TaltaTra.Logic.Service;
using TaltaTra.Ui.Helper;
using TaltaTra.Logic;
using TaltaTra.Platform;
using TaltaTra.Common;
using TaltaTra.Common.Container;

namespace TaltaTra.Ui
{
    /// <summary>
    /// Menu page
    /// </summary>
    class MenuPage : ContentPageExtended, IApiCallerDone
    {
        #region Instance Variables

        /// <summary>
        /// Helper that shows the waiting indicator, takes queued API calls and receives this page's
        /// appearing, disappearing and task-done events.
        /// </summary>
        private PageBase pageBase = null;
        private ListView menuList = null;

        #endregion // Instance Variables

        // =================================================

        #region Constructor

        /// <summary>
        /// Ctor
        /// </summary>
        internal MenuPage()
            : base()
        {
            BackgroundColor = TaltaTra.Ui.UiConstants.MenuBackgroundColor;

            // Created before the content, because PreparePanel below is called on it to build the
            // page content.
            pageBase = new PageBase(this, true);

            // Only iOS gets a menu icon; on the other platforms the conversion receives null and
            // the page has no icon.
            this.Icon = Device.OnPlatform<string>("menu_icon", null, null);

            // Items come from the shared NavigationState.MenuSelection list, the same list whose
            // current entry is set when an item is tapped.
            menuList = new TaltaTra.Ui.Default.ListViewDefault()
            {
                BackgroundColor = TaltaTra.Ui.UiConstants.MenuBackgroundColor,
                ItemsSource = NavigationState.MenuSelection.MenuItems,
                ItemTemplate = new DataTemplate(typeof(MenuEntryCell))
            };

            var image = UiHelper.LogoForMenu;
            // Double-tapping the logo shows the stored device id in an alert.
            image.GestureRecognizers.Add(this.DefaultTapGesture());

            StackLayout menuPanel = new TaltaTra.Ui.Default.StackLayoutDefault()
            {
                BackgroundColor = TaltaTra.Ui.UiConstants.MenuBackgroundColor
            };

            menuPanel.Children.Add(image);
            menuPanel.Children.Add(menuList);

            // The page shows whatever PreparePanel returns for the panel, so anything it adds sits
            // around the logo and the list.
            this.Content = pageBase.PreparePanel(menuPanel, false);

            // Called here as well as from AppearedHook, so PageBase gets an appearing call as soon
            // as the page is built.
            pageBase.OnAppearing();

            // Taps drive navigation, not selection changes, so tapping the entry that is already
            // selected still triggers it.
            menuList.ItemTapped += ItemTapped;

            // Top padding by platform, in OnPlatform argument order: 64 on iOS, 30 on Android, 0
            // on Windows Phone.
            Padding = new Thickness(0, Device.OnPlatform<int>(64, 30, 0), 0, 0);
        }

        /// <summary>
        /// Builds a recognizer that needs two taps on every platform and shows the device id with
        /// an OK button.
        /// </summary>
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

        #region Menu Event Handlers

        private void ItemTapped(object sender, ItemTappedEventArgs args)
        {
            MenuEntry tappedItem = args.Item as MenuEntry;

            MenuItemSelected(tappedItem);
        }

        /// <summary>
        /// The tap handler does not wait for this method; the confirmation alert is awaited before
        /// the Windows Phone selection reset runs.
        /// </summary>
        private async void MenuItemSelected(MenuEntry tappedItem)
        {
            // Only if the current carousel page is NOT busy...
            ContentPageExtended currentCarouselPage = NavigationState.CurrentCarouselPage;

            // A null carousel page counts as not busy, so taps act when no carousel page is set; a
            // busy page makes the tap do nothing.
            if (currentCarouselPage == null || !currentCarouselPage.IsPageBusy())
            {
                // Logout leaves the current selection unchanged; LogoutAfterConfirm is the
                // callback paired with Yes, and the No callback does nothing.
                if (tappedItem.Kind == MenuKind.Logout)
                {
                    // Ask for confirmation...
                    await PlatformHelper.DisplayAlert(
                        NavigationState.NavigationPage,
                        GlobalResources.Confirm, GlobalResources.LogoutConfirm, GlobalResources.Yes, GlobalResources.No,
                        LogoutAfterConfirm,
                        () =>
                        {
                            // Do nothing
                        });
                }
                else
                {
                    // Take the new selection...
                    NavigationState.MenuSelection.CurrentMenuEntrySelected = tappedItem;

                    // Change the root page...
                    NavigationState.NavigationPage.PopToRootAsync();

                    // Send the notification to force the change of the current page to MenuPage...
                    MessagingCenter.Send<Helper.InternalEvent>(new Helper.InternalEvent() { Parameter = tappedItem }, "MenuEntrySelected");
                }
            }

            // On Windows Phone the list selection is cleared after every tap, busy or not, so the
            // list keeps no selected row.
            if (Device.OS == TargetPlatform.WinPhone)
            {
                menuList.SelectedItem = null;
            }
        }

        /// <summary>
        /// Shows the waiting indicator first, then queues a LogOutUser call that carries the
        /// current authentication container and the UI language.
        /// </summary>
        private void LogoutAfterConfirm()
        {
            // Waiting...
            pageBase.ShowWaiting();

            // Log out account...
            AccountContainer container = LogicHelper.AuthenticationContainer;
            CallerWaiting callerWaiting = new CallerWaiting(CallKind.LogOutUser, UiHelper.LanguageForApiCall, false, container);
            pageBase.EnqueueCaller(callerWaiting);
        }

        #endregion // Menu Event Handlers

        // =================================================

        #region Override Methods

        protected override void AppearedHook()
        {
            if (pageBase != null)
            {
                // Keeps PageBase in step with the page's visibility, paired with OnDisappearing in
                // DisappearedHook.
                pageBase.OnAppearing();
            }
        }

        protected override void DisappearedHook()
        {
            if (pageBase != null)
            {
                pageBase.OnDisappearing();
            }
        }

        #endregion // Override Methods
        
        // =================================================

        #region IApiCallerDone Members

        /// <summary>
        /// Task done
        /// </summary>
        /// <param name="callerWaiting">Caller waiting</param>
        /// <param name="result">Result</param>
        /// <param name="raisedException">Exception</param>
        public void TaskDone(CallerWaiting callerWaiting, object result, Exception raisedException)
        {
            if (pageBase != null)
            {
                // Hands finished tasks to PageBase, whose queue received the logout call.
                pageBase.TaskDone(callerWaiting, result, raisedException);
            }
        }

        /// <summary>
        /// Call invalid result
        /// </summary>
        /// <param name="callerWaiting">Caller waiting</param>
        /// <param name="result">Result</param>
        public void CallInvalidResult(CallerWaiting callerWaiting, object result)
        {
            // An invalid result only pops the top page of the navigation stack; the result itself
            // is not examined.
            if (callerWaiting == null)
            {
                throw new ArgumentNullException("callerWaiting");
            }

            // Just get the previous page...
            NavigationState.NavigationPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Call result Ok
        /// </summary>
        /// <param name="callerWaiting">Caller waiting</param>
        /// <param name="result">Result</param>
        public void CallResultOk(CallerWaiting callerWaiting, object result)
        {
            if (callerWaiting == null)
            {
                throw new ArgumentNullException("callerWaiting");
            }

            // Only LogOutUser results are handled here; other call kinds go straight to hiding the
            // indicators.
            if (callerWaiting.CallKind == CallKind.LogOutUser)
            {
                // Log out user...
                AccountResultContainer resultAccount = result as AccountResultContainer;
                // A non-empty Errors list keeps the user logged in: only the first error is shown
                // and no stored setting is changed.
                if (resultAccount.Errors != null && resultAccount.Errors.Count > 0)
                {
                    // Just show the first error message...
                    UiHelper.BeginInvokeOnMainThreadSafe(() =>
                    {
                        PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.RegisterError, resultAccount.Errors[0].ErrorMessage, GlobalResources.Ok);
                    });
                }
                else
                {
                    // Logout...
                    DependencyService.Get<ILoginAccountHook>().Logout();

                    // Resets every stored registration and authentication field to its signed-out
                    // value: false flags, the Normal kind and empty strings.
                    Helpers.Settings.IsRegisteredNow = false;
                    Helpers.Settings.IsAuthenticatedNow = false;
                    Helpers.Settings.AuthenticationKindNow = AuthenticationKind.Normal;
                    Helpers.Settings.AuthenticationFirstNameNow = String.Empty;
                    Helpers.Settings.AuthenticationLastNameNow = String.Empty;
                    Helpers.Settings.AuthenticationPasswordNow = String.Empty;
                    Helpers.Settings.AuthenticationKeyNow = String.Empty;
                    Helpers.Settings.AuthenticationEmailNow = String.Empty;

                    // Navigate directly to the page...
                    UiHelper.BeginInvokeOnMainThreadSafe(() =>
                    {
                        // The authenticated state is changed first. Then the MapOfFlights entry is
                        // selected and sent, the same selection-plus-message pair that a normal
                        // menu tap produces.
                        NavigationState.ChangeAuthenticatedState();

                        // Select home page...
                        NavigationState.MenuSelection.CurrentMenuEntrySelected = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.MapOfFlights);

                        // Send the notification to force the change of the current page to MenuPage...
                        MessagingCenter.Send<Helper.InternalEvent>(new Helper.InternalEvent() { Parameter = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.MapOfFlights) }, "MenuEntrySelected");
                    });
                }
            }

            // Indicators are hidden for every call kind and in both branches, once the main-thread
            // work has been posted, not once it has run.
            if (pageBase != null)
            {
                pageBase.HideWaiting();
                pageBase.HideIncrementalLoading();
            }
        }

        /// <summary>
        /// The fallback page depends only on the current language; the caller argument is not used.
        /// </summary>
        public Uri AlternativeWebpage(CallerWaiting callerWaiting)
        {
            return new Uri(LogicConstants.DefaultWebpage(Helpers.Settings.CurrentLanguage));
        }

        #endregion // IApiCallerDone Members
    }
}
