// Stands in for the phone as a whole: what MainActivity and Forms.Init do at start (platform services,
// hook registrations, LoadApplication) and the user's hands and eyes (the main thread, the screen, the
// recording hooks), plus Reset for tests, which clears the state that outlives an App.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TaltaTra.Helpers;
using TaltaTra.Logic.Platform;
using TaltaTra.Platform;
using TaltaTra.Ui;
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TaltaTra.Phone
{
    public static class Phone
    {
        /// <summary>Screen size in device-independent units (density 1).</summary>
        public const int Width = 360;
        public const int Height = 640;

        private static readonly List<Exception> errors = new List<Exception>();
        private static PlatformServices services;
        private static Renderers renderers;
        private static DisplayAlertHook alerts;
        private static ShareHook shares;
        private static ExternalLinkHook links;
        private static NotificationHook push;
        private static LoginAccountHook login;
        private static LocalizerHook localizer;

        /// <summary>
        /// Installs the platform (a new main thread) and fresh hooks. Load calls it when not done.
        /// </summary>
        public static void Init()
        {
            if (services != null)
            {
                services.Dispatcher.Stop();
            }
            renderers = null;
            var dispatcher = new Dispatcher(OnError);
            dispatcher.Idle = () =>
            {
                if (renderers != null)
                {
                    renderers.Sync();
                }
            };
            services = new PlatformServices(dispatcher);
            Device.PlatformServices = services;
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();

            DependencyService.RegisterSingleton<IDeviceHook>(new DeviceHook());
            DependencyService.RegisterSingleton<ILocalizerHook>(localizer = new LocalizerHook());
            DependencyService.RegisterSingleton<IDisplayAlertHook>(alerts = new DisplayAlertHook());
            DependencyService.RegisterSingleton<IShareHook>(shares = new ShareHook());
            DependencyService.RegisterSingleton<IAnalyticsTrackerHook>(new AnalyticsTrackerHook());
            DependencyService.RegisterSingleton<IExternalLinkHook>(links = new ExternalLinkHook());
            DependencyService.RegisterSingleton<INotificationHook>(push = new NotificationHook());
            DependencyService.RegisterSingleton<ILoginAccountHook>(login = new LoginAccountHook());
            DependencyService.RegisterSingleton<IPageHook>(new PageHook());
        }

        /// <summary>
        /// LoadApplication: creates the app on the main thread, starts it, lays its page out on the
        /// screen and makes it appear.
        /// </summary>
        public static void Load(Func<Application> create)
        {
            if (services == null)
            {
                Init();
            }
            Run(() =>
            {
                var app = create();
                renderers = new Renderers(app, login);
                app.SendStart();
                renderers.Sync();
            });
        }

        /// <summary>The loaded app (Application.Current).</summary>
        public static Application App
        {
            get { return renderers != null ? renderers.App : null; }
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception is rethrown.</summary>
        public static void Run(Action action)
        {
            services.Dispatcher.Invoke(() =>
            {
                action();
                return true;
            });
        }

        public static T Run<T>(Func<T> func)
        {
            return services.Dispatcher.Invoke(func);
        }

        /// <summary>
        /// Evaluates the condition on the main thread until it holds (true) or the time is over
        /// (false); a condition that throws counts as not holding yet.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                try
                {
                    if (Run(condition))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The screen as text; the menu drawer is printed when open or when asked for.
        /// </summary>
        public static string Screen(bool menu = false)
        {
            return Run(() => renderers == null ? string.Empty : TaltaTra.Phone.Screen.Print(renderers, alerts.Alerts.Where(a => a.IsOpen).ToList(), menu));
        }

        /// <summary>
        /// The user taps what shows the text: a toolbar item, button, tappable label or picture, list row
        /// or menu entry. The screen is drawn first (the renderers catch up with the pages), as the user
        /// can only touch a page once it is shown and has appeared. Taps 2 is a double tap. Skip passes
        /// over that many others showing the same text (the second of two info icons is skip 1).
        /// </summary>
        public static void Tap(string text, int taps = 1, int skip = 0)
        {
            Run(() =>
            {
                renderers.Sync();
                Finger.Tap(renderers, text, taps, skip);
            });
        }

        /// <summary>The user presses the phone's back button: the page on top (a modal one first) handles it.</summary>
        public static void Back()
        {
            Run(() => renderers.Root.SendBackButtonPressed());
        }

        /// <summary>The user pulls the list on the screen down to refresh it.</summary>
        public static void PullToRefresh()
        {
            Run(() => Finger.Pull(renderers));
        }

        /// <summary>
        /// The control the user's finger goes to: the first visible one of the kind on the screen that shows
        /// the text (an entry's or picker's placeholder or title, a button's or label's text), or the first
        /// of the kind when null, else the first after a label showing it (a field named by the label in
        /// front of it, as the filters' pickers). Use it inside Run, e.g. Run(() => Find&lt;Entry&gt;("Email").Text = "...").
        /// </summary>
        public static T Find<T>(string text = null) where T : VisualElement
        {
            return Finger.Find<T>(renderers, text);
        }

        /// <summary>Exceptions that escaped to the main thread (an Android app would have crashed).</summary>
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (errors) return errors.ToList(); }
        }

        /// <summary>The alerts shown, oldest first.</summary>
        public static IReadOnlyList<Alert> Alerts
        {
            get { lock (alerts.Alerts) return alerts.Alerts.ToList(); }
        }

        /// <summary>Presses accept (true) or cancel (false) on the newest open alert.</summary>
        public static void AnswerAlert(bool accept = true)
        {
            Run(() => alerts.Answer(accept));
        }

        public static IReadOnlyList<Share> Shares
        {
            get { lock (shares.Shares) return shares.Shares.ToList(); }
        }

        /// <summary>URIs handed to the system (Device.OpenUri).</summary>
        public static IReadOnlyList<Uri> OpenedUris
        {
            get { lock (services.OpenedUris) return services.OpenedUris.ToList(); }
        }

        /// <summary>The device culture the localizer reports; set it before Load.</summary>
        public static CultureInfo Culture
        {
            get { return localizer.Culture; }
            set { localizer.Culture = value; }
        }

        /// <summary>A link to a flight opened the app (FlightDetail/{id}).</summary>
        public static void OpenFlightLink(int flightId)
        {
            Run(() => links.RaiseOpenFlightDetail(flightId));
        }

        /// <summary>A link to a company's flights opened the app (ListOfFlights/{id}).</summary>
        public static void OpenCompanyLink(int companyId)
        {
            Run(() => links.RaiseFilterListOfFlights(companyId));
        }

        /// <summary>The token the push service hands out at registration.</summary>
        public static string PushToken
        {
            get { return push.Token; }
            set { push.Token = value; }
        }

        /// <summary>A push message arrives (on the listener service's thread).</summary>
        public static void DeliverPush(string message, string newsId = null, string options = null)
        {
            Task.Run(() => push.Deliver(message, newsId, options)).Wait();
        }

        /// <summary>The Facebook account the user signs in with; null makes the user cancel.</summary>
        public static SignInAccount FacebookAccount
        {
            get { return login.Account; }
            set { login.Account = value; }
        }

        /// <summary>The maps in the page tree, with what they were asked to draw.</summary>
        public static IReadOnlyList<MapView> Maps
        {
            get { return Run(() => renderers == null ? new List<MapView>() : renderers.Maps); }
        }

        /// <summary>A right swipe on the detail carousel.</summary>
        public static void SwipeRight()
        {
            Run(() =>
            {
                var pages = new List<Page>();
                Renderers.Visible(renderers.Root, pages);
                pages.OfType<CarouselPageExtended>().Last().OnSwipeRight();
            });
        }

        /// <summary>
        /// For tests: ends the app and clears what outlives it (Application.Current, MessagingCenter,
        /// the app's navigation state and caches, its static flags, the stored settings), then
        /// installs a fresh platform and fresh hooks.
        /// </summary>
        public static void Reset()
        {
            if (services != null && renderers != null)
            {
                var dispatcher = services.Dispatcher;
                renderers = null;
                try
                {
                    dispatcher.Invoke(() =>
                    {
                        NavigationState.Reset();
                        return true;
                    });
                }
                catch (Exception)
                {
                }
            }
            Application.Current = null;
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            NavigationState.Reset();
            NavigationState.DetailPage = null;
            NavigationState.DetailTabbedPage = null;
            NavigationState.NavigationPage = null;
            NavigationState.MainPage = null;
            NavigationState.CurrentCarouselPage = null;
            NavigationState.OpenFlightsMapState = null;
            MainPageCommon.Flights = null;
            MainPageCommon.FilterCriterias = null;
            typeof(App).GetField("internalEventSubscribed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            var file = (string)typeof(Settings).GetField("FilePath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            typeof(Settings).GetField("values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            lock (errors)
            {
                errors.Clear();
            }
            Init();
        }

        internal static MapView MapOf(MapExtended element)
        {
            return renderers == null ? null : renderers.Maps.FirstOrDefault(m => m.Element == element);
        }

        private static void OnError(Exception e)
        {
            lock (errors)
            {
                errors.Add(e);
            }
            Console.Error.WriteLine("Phone: unhandled on the main thread: " + e);
        }
    }
}
