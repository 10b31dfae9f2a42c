/*
 * Serves as the application root: it builds the start page, connects the platform hooks for push
 * notifications, external links and external-account login, and turns their events into
 * MessagingCenter messages and stored Settings values. The constructor subscribes each hook once,
 * creates the login hook eagerly, then builds the platform-specific root page and starts
 * notification setup. A flight id that arrives from a link before the root page first appears is
 * held in a field and sent once the first appearance subscribes to "OpenFlightDetail". When
 * notification registration succeeds, the device data is saved in Settings and sent to the
 * phone-app service with a blocking GET.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using TaltaTra.Platform;
using TaltaTra.Ui.Navigation;
using TaltaTra.Helpers;
using System.Threading.Tasks;
using TaltaTra.Ui.Helper;
using Newtonsoft.Json;
using TaltaTra.Common.Container;
using TaltaTra.Common;
using TaltaTra.Common.Helper;
using System.Net;
using TaltaTra.Logic;
using TaltaTra.Resources;
using TaltaTra.Ui;
using TaltaTra.Ui.Extension;

namespace TaltaTra
{
    public class App : Application
    {
        /// <summary>
        /// Lock for the lazy creation of the Facebook OAuth settings. It is static, so one lock
        /// covers every App instance.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// Set by the first OnAppearing once it has subscribed to "OpenFlightDetail". Because it is
        /// static, that subscription happens once per process, even when App or its main page is
        /// created again. OnOpenFlightDetail reads it to choose between holding the id and sending
        /// it at once.
        /// </summary>
        private static volatile bool internalEventSubscribed = false;

        /// <summary>
        /// Creates the settings on first access under syncRoot, so threads racing on that first
        /// access get the same instance. Every later read returns the cached object.
        /// </summary>
        internal static OAuthSettings OAuthSettingsFacebook
        {
            get
            {
                lock (syncRoot)
                {
                    if (oauthSettingsFacebook == null)
                    {
                        oauthSettingsFacebook = new OAuthSettings("YOUR_FACEBOOK_APP_ID", "email+public_profile", "https://m.facebook.com/dialog/oauth/", "https://www.facebook.com/connect/login_success.html");
                    }
                }
                return oauthSettingsFacebook;
            }
        }

        private static OAuthSettings oauthSettingsFacebook = null;

        private ILoginAccountHook loginAccountHook;

        private object syncLoginAccount = new object();

        /// <summary>
        /// Gets the platform hook on first access and attaches the five account handlers once per
        /// App instance. The lock stops two threads from both creating the hook and attaching the
        /// handlers twice.
        /// </summary>
        internal ILoginAccountHook LoginAccountHook
        {
            get
            {
                lock (syncLoginAccount)
                {
                    if (loginAccountHook == null)
                    {
                        loginAccountHook = DependencyService.Get<ILoginAccountHook>();
                        loginAccountHook.SuccessRegistered += ExternalAccountSuccessRegistered;
                        loginAccountHook.CancelRegistered += ExternalAccountCancelRegistered;
                        loginAccountHook.ErrorRegistered += ExternalAccountErrorRegistered;
                        loginAccountHook.SuccessAccountLoaded += LoginAccountSuccessLoaded;
                        loginAccountHook.ErrorAccountLoaded += LoginAccountErrorLoaded;
                    }
                }
                return loginAccountHook;
            }
        }

        /// <summary>
        /// The order matters. The language is set before any page is built, so page texts use it.
        /// The hooks are wired before OpenMainPage, so events raised during notification setup find
        /// their handlers.
        /// </summary>
        public App()
        {
            UiHelper.DefineCurrentLanguage();

            // DependencyService.Get returns a shared instance by default. The AreEventsSet flag
            // kept on the hook therefore stops a new App instance from adding duplicate handlers.
            if (!notificationHelper.AreEventsSet)
            {
                notificationHelper.Registered += OnNotificationRegistered;
                notificationHelper.MessageReceived += OnNotificationMessageReceived;
                notificationHelper.AreEventsSet = true;
            }

            if (!externalLinkHelper.AreEventsSet)
            {
                externalLinkHelper.OpenFlightDetail += OnOpenFlightDetail;
                externalLinkHelper.FilterListOfFlights += OnFilterListOfFlights;
                externalLinkHelper.AreEventsSet = true;
            }
            
            // Reading the property forces the hook to be created and wired at startup rather than
            // on the first login.
            loginAccountHook = LoginAccountHook;
            OpenMainPage();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both hooks are already set when
        /// the constructor checks them.
        /// </summary>
        private INotificationHook notificationHelper = DependencyService.Get<INotificationHook>();

        private IExternalLinkHook externalLinkHelper = DependencyService.Get<IExternalLinkHook>();

		/// <summary>
		/// Holds a flight id from a link that arrived before the "OpenFlightDetail" subscription
		/// existed. A value of -1 means nothing is pending, and only ids above zero are sent later.
		/// </summary>
		private int openFlightDetailByStartId = -1;

        /// <summary>
        /// On Windows Phone the root is a NavigationPage around a tabbed detail page, and both are
        /// recorded in NavigationState. On other platforms a new MainPage replaces the old one. In
        /// both cases the new page gets the appearance handlers, and notification setup runs again
        /// on every call.
        /// </summary>
        private void OpenMainPage()
        {
            Page mainPage;
            if (Device.OS == TargetPlatform.WinPhone)
            {
                if (NavigationState.DetailTabbedPage != null)
                {
                    NavigationState.DetailTabbedPage.CleanUp();
                }
                var detailPage = new MainPageDetailTabbed { Title = string.Empty };
                NavigationState.DetailTabbedPage = detailPage;
                mainPage = new NavigationPage(detailPage) { BarTextColor = UiConstants.BarTextColor, BarBackgroundColor = UiConstants.BarBackgroundColor };
                NavigationState.NavigationPage = mainPage as NavigationPage;
                NavigationState.MenuSelection.RefreshToolBarItems();
                detailPage.OnPagesModified();
            }
            else
            {
                var currentMainPage = MainPage as MainPage;
                if (currentMainPage != null)
                {
                    // The handlers are detached before the old page is dropped, so it no longer
                    // triggers OnAppearing.
                    currentMainPage.Appearing -= OnAppearing;
                    currentMainPage.Disappearing -= OnDisappearing;
                    currentMainPage.CleanUp();
                }
                mainPage = new MainPage();
            }
            mainPage.BackgroundColor = UiConstants.DefaultBackgroundColor;
            
            MainPage = mainPage;
            mainPage.Appearing += OnAppearing;
            mainPage.Disappearing += OnDisappearing;
            notificationHelper.InitializeNotifications("YOUR_NOTIFICATION_SENDER_ID");
        }

        /// <summary>
        /// Sets the current language again and resets navigation state, except on iOS, then builds
        /// a new root page.
        /// </summary>
        internal void ReloadMainPage()
        {
            UiHelper.DefineCurrentLanguage();
            if (Device.OS != TargetPlatform.iOS)
            {
                NavigationState.Reset();
            }
            OpenMainPage();
        }

        /// <summary>
        /// Runs each time the root page appears. The language is set every time, but subscribing
        /// and sending any held flight id happen only on the first appearance.
        /// </summary>
        private void OnAppearing(object sender, EventArgs args)
        {
            UiHelper.DefineCurrentLanguage();
            if (!internalEventSubscribed)
            {
                internalEventSubscribed = true;
                // The handler pushes a OneFlight page for the id on the main thread. Parameter
                // must hold a boxed int, or the cast throws.
                MessagingCenter.Subscribe <InternalEvent>(this, "OpenFlightDetail", eventMessage =>
                    {
                        UiHelper.BeginInvokeOnMainThreadSafe(() =>
                            {
                                var page = new OneFlight((int)eventMessage.Parameter);
                                NavigationState.NavigationPage.Navigation.PushAsync(page);
                            });
                    });
				// Example: the app was started from a link for flight 123. OnOpenFlightDetail
				// stored 123, it is sent here, and the field goes back to -1 so the flight does
				// not open twice.
				if (openFlightDetailByStartId > 0)
				{
					MessagingCenter.Send(new InternalEvent { Parameter = openFlightDetailByStartId }, "OpenFlightDetail");
					openFlightDetailByStartId = -1;
				}
            }
        }

        private void OnDisappearing(object sender, EventArgs args)
        {
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        /// <summary>
        /// Decodes RawResult and parses it as a FacebookAccount. Then, on the main thread, it
        /// closes the login modal, stores the account fields and token in Settings, and broadcasts
        /// "AccountLoaded". The Settings writes wait until the modal has closed.
        /// </summary>
        private void ExternalAccountSuccessRegistered(object sender, AccountEventArgs e)
        {
            var jsonString = CommonHelper.DecodeUnicodeText(e.RawResult);
            var data = JsonConvert.DeserializeObject<FacebookAccount>(jsonString);
            Logger.LogInfo(data.Email + " " + data.LastName + " " + data.FirstName);

            UiHelper.BeginInvokeOnMainThreadSafe(async () =>
            {
                await NavigationState.NavigationPage.Navigation.PopModalAsync();

                Settings.AuthenticationKindNow = AuthenticationKind.Facebook;
                Settings.IsAuthenticatedNow = true;                
                Settings.AuthenticationEmailNow = data.Email;
                Settings.AuthenticationLastNameNow = data.LastName;
                Settings.AuthenticationFirstNameNow = data.FirstName;
                Settings.AuthenticationKeyNow = e.Token;
                
                MessagingCenter.Send(new InternalEvent { Parameter = data }, "AccountLoaded");
            });
        }

        /// <summary>
        /// Cancelling only closes the login modal and changes no Settings.
        /// </summary>
        private void ExternalAccountCancelRegistered(object sender, AccountEventArgs e)
        {
            UiHelper.BeginInvokeOnMainThreadSafe(async () =>
            {
                await NavigationState.NavigationPage.Navigation.PopModalAsync();
            });
        }

        /// <summary>
        /// The modal is closed first, so the error alert appears over the navigation page.
        /// </summary>
        private void ExternalAccountErrorRegistered(object sender, AccountEventArgs e)
        {
            UiHelper.BeginInvokeOnMainThreadSafe(async () =>
            {
                await NavigationState.NavigationPage.Navigation.PopModalAsync();
                await PlatformHelper.DisplayAlert(NavigationState.NavigationPage, "Login", "Error!", "OK");
            });
        }

        /// <summary>
        /// Unlike a successful registration, this only parses the account and broadcasts
        /// "AccountLoaded". It writes no Settings and closes no modal.
        /// </summary>
        private void LoginAccountSuccessLoaded(object sender, AccountEventArgs e)
        {
            var jsonString = CommonHelper.DecodeUnicodeText(e.RawResult);
            var data = JsonConvert.DeserializeObject<FacebookAccount>(jsonString);
             Logger.LogInfo(data.Email + " " + data.LastName + " " + data.FirstName);
            MessagingCenter.Send(new InternalEvent { Parameter = data }, "AccountLoaded");
        }

        private void LoginAccountErrorLoaded(object sender, AccountEventArgs e)
        {
        }

        /// <summary>
        /// Acts only when notifications are enabled in Settings. It shows the message and, if a
        /// UserFlights menu entry exists, selects it, pops to the root and broadcasts
        /// "MenuEntrySelected". Wait blocks the calling thread until the delegate given to Task.Run
        /// returns.
        /// </summary>
        private void OnNotificationMessageReceived(object sender, MessageEventArgs e)
        {
            if (Settings.IsNotificationActive)
            {
                Task.Run(() => {
                    UiHelper.BeginInvokeOnMainThreadSafe(() =>
                        {
                            PlatformHelper.DisplayAlert(MainPage, GlobalResources.Message, e.Message, GlobalResources.GeneralOk);
                            var menu = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.UserFlights);
                            if (menu != null)
                            {
                                NavigationState.MenuSelection.CurrentMenuEntrySelected = menu;
                                NavigationState.NavigationPage.PopToRootAsync();
                                MessagingCenter.Send(new InternalEvent { Parameter = menu }, "MenuEntrySelected");
                            }
                        });
                }).Wait();
            }
        }

        /// <summary>
        /// Prepares the device name: spaces become underscores, the name is cut to 40 characters,
        /// then percent-escaped. For example, "My Phone" becomes "My_Phone". Because escaping comes
        /// after the cut, the stored value can be longer than 40 characters.
        /// </summary>
        private void OnNotificationRegistered(object sender, RegisterEventArgs e)
        {
            var deviceName = e.DeviceName;
            deviceName = deviceName.Replace(" ", "_");
            if (deviceName.Length > 40)
            {
                deviceName = deviceName.Substring(0, 40);
            }
            deviceName = Uri.EscapeDataString(deviceName);
            // A GUID is made only when no device id exists yet. Later registrations reuse it, so
            // the service sees the same device id each time.
            if (string.IsNullOrEmpty(Settings.DeviceId))
            {
                Settings.DeviceId = Guid.NewGuid().ToString();
            }
            Settings.IsNotificationRegistered = true;
            Settings.NotificationDeviceName = deviceName;
            Settings.NotificationRegistrationId = e.RegistrationId;
            Settings.NotificationDeviceType = e.DeviceType;

            RegisterNotificationToTelreVio();
        }

        /// <summary>
        /// Address of the phone-app registration service.
        /// </summary>
        internal static string PhoneAppDomain = "http://phoneapp.example";

        /// <summary>
        /// Builds the GET URL from the values stored in Settings and waits for the request to
        /// finish. Only the name was escaped beforehand; the other values are appended as they are.
        /// Any exception is caught and discarded, and Settings keep what OnNotificationRegistered
        /// wrote.
        /// </summary>
        private static void RegisterNotificationToTelreVio()
        {
            const string idPhoneApp = "60";
            var language = LogicHelper.LanguageValueForApiCall(Settings.CurrentLanguage);
            var options = string.Empty;
            string url = PhoneAppDomain + "/WebServices/PhoneAppService.asmx/RegisterV2?iddevice=" + Settings.DeviceId
                             + "&ipaddress=127.0.0.1"
                             + "&name=" + Settings.NotificationDeviceName
                             + "&devicetoken=" + Settings.NotificationRegistrationId
                             + "&idphoneapp=" + idPhoneApp
                             + "&devicetype=" + Settings.NotificationDeviceType
                             + "&language=" + language
                             + "&options=" + options;
            var request = WebRequest.Create(url);
            request.Method = "GET";
            try
            {
                Task.Run(async () =>
                {
                    // The response is disposed straight away. Only the completed call matters; the
                    // content is never read.
                    using (var response = await request.GetResponseAsync())
                    {
                        ;
                    }
                    request.Abort();
                }).Wait();
            }
            catch (Exception)
            {
                ;
            }
        }

        /// <summary>
        /// Before the first appearance the id is stored to be sent later; after it, the id is sent
        /// at once. If several ids arrive early, only the last one is kept.
        /// </summary>
        public void OnOpenFlightDetail(object sender, IntegerEventArgs e)
        {
			if (!internalEventSubscribed)
			{
				openFlightDetailByStartId = e.Value;
			}
			else
			{
				MessagingCenter.Send(new InternalEvent { Parameter = e.Value }, "OpenFlightDetail");
			}
        }

        /// <summary>
        /// Replaces every filter with a single company filter taken from the link value, then tells
        /// listeners to apply filters again.
        /// </summary>
        public void OnFilterListOfFlights(object sender, IntegerEventArgs e)
        {
            Settings.ClearAllFiltersInSettings();
            Settings.FilterCompany = e.Value;
            MessagingCenter.Send(new InternalEvent(), "FiltersApply");
        }

        /// <summary>
        /// Shows the alert on the main thread. It does nothing if no navigation page exists yet.
        /// </summary>
        public static void ShowAlert(string message)
        {
            UiHelper.BeginInvokeOnMainThreadSafe(() =>
            {
                if (NavigationState.NavigationPage != null)
                {
                    PlatformHelper.DisplayAlert(NavigationState.NavigationPage, "Alert", message, "OK");
                }
            });
        }
    }
}
