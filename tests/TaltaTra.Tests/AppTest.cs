using System;
using System.Linq;
using TaltaTra.Logic;
using TaltaTra.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaltaTra.Tests
{
    using Alert = TaltaTra.Phone.Alert;
    using Phone = TaltaTra.Phone.Phone;

    /// <summary>
    /// Each test starts the app on the phone's stand-in against its own in-process web service stand-in.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly ServiceStub Server;

        /// <summary>The settings of the app under test live in a folder of their own, not the user's.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void KeepSettingsApart()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TaltaTra.Tests", Environment.ProcessId.ToString()));
        }

        protected AppTest()
        {
            Phone.Reset();
            Phone.Culture = new System.Globalization.CultureInfo("en-US");
            Server = ServiceStub.Start();
            LogicConstants.Domain = Server.Url;
            App.PhoneAppDomain = Server.Url;
        }

        /// <summary>Starts the app as LoadApplication does and waits for the open flights on the map.</summary>
        protected void Start()
        {
            Phone.Load(() => new App());
            Assert.True(Phone.WaitFor(() => Phone.Maps.Any(m => m.IsDisplayed && m.Markers.Count > 0)), Phone.Screen());
        }

        /// <summary>Starts the app and logs in as the demo user with the password typed.</summary>
        protected void LogIn(string password)
        {
            Start();
            Menu("Login");
            Phone.Run(() =>
            {
                Phone.Find<Xamarin.Forms.Entry>("Email").Text = "demo@example.com";
                Phone.Find<Xamarin.Forms.Entry>("Password").Text = password;
            });
            Phone.Tap("Log in");
        }

        /// <summary>Waits until the screen shows every text.</summary>
        protected static string Shows(params string[] texts)
        {
            Assert.True(Phone.WaitFor(() => texts.All(Phone.Screen(true).Contains)), string.Join(", ", texts) + " not in:\n" + Phone.Screen(true));
            return Phone.Screen(true);
        }

        /// <summary>Waits for the newest alert, checks its message and answers it.</summary>
        protected static Alert Alerted(string message, bool accept = true)
        {
            Assert.True(Phone.WaitFor(() => Phone.Alerts.Any(a => a.IsOpen)), "no alert:\n" + Phone.Screen());
            var alert = Phone.Alerts.Last(a => a.IsOpen);
            Assert.Contains(message, alert.Message);
            Phone.AnswerAlert(accept);
            return alert;
        }

        /// <summary>Taps a menu entry.</summary>
        protected static void Menu(string entry)
        {
            Phone.Tap(entry);
        }

        public void Dispose()
        {
            // Lets the calls still on their way end in this test, not in the next one.
            var seen = -1;
            Phone.WaitFor(() => seen == (seen = Server.Requests.Count));
            var errors = Phone.Errors;
            Phone.Reset();
            Server.Stop();
            // An exception that escaped to the main thread would have closed the app on the phone.
            Assert.Empty(errors);
        }
    }
}
