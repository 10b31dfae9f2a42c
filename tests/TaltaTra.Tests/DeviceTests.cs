/*
 * Checks what the app does with the device. It covers the language choice, the notification switch
 * and incoming pushes, push registration, flight and company links, and the device ID shown from
 * the menu logo. The tests act through the phone's hooks (Culture, PushToken, DeliverPush,
 * OpenFlightLink, OpenCompanyLink). They then read the screen, Settings, and the requests and
 * devices the server recorded.
 */
using System.Linq;
using TaltaTra.Common;
using TaltaTra.Helpers;
using Xamarin.Forms;
using Xunit;

namespace TaltaTra.Tests
{
    using Phone = TaltaTra.Phone.Phone;
    using SignInAccount = TaltaTra.Phone.SignInAccount;

    public class DeviceTests : AppTest
    {
        [Fact]
        public void ChoosingFrenchReloadsTheAppInFrench()
        {
            Start();
            Menu("Language");
            // Choosing French reloads the app, so the menu titles change and later requests use
            // the fr segment of the API path.
            Phone.Tap("Français");
            Shows("== Carte des vols", "- Connexion", "- Liste des vols");
            Assert.Equal(Language.French, Settings.CurrentLanguage);
            Assert.True(Phone.WaitFor(() => Server.Requests.Any(r => r.PathAndQuery.StartsWith("/api/V1/fr/"))));
        }

        [Fact]
        public void NotificationSwitchIsKeptAndDecidesWhetherAPushIsShown()
        {
            Start();
            Phone.FacebookAccount = new SignInAccount { Id = "10", Email = "demo@example.com", Token = "fb-token" };
            Menu("Login");
            Phone.Tap("facebook_login");
            Alerted("You are now logged in.");
            Menu("Notifications");
            Phone.Run(() => Phone.Find<Switch>().IsToggled = false);
            // With the switch off, this push must raise no alert; leaving and reopening
            // Notifications then checks that the off state was kept.
            Phone.DeliverPush("Your flight leaves at 10:00");
            Menu("Language");
            Menu("Notifications");
            // The switch reads [ ] after reopening, and the 10:00 text appears nowhere on the
            // screen.
            Assert.DoesNotContain("10:00", Shows("Receive notifications", "[ ]"));
            Assert.False(Settings.IsNotificationActive);
            Phone.Run(() => Phone.Find<Switch>().IsToggled = true);
            Phone.DeliverPush("Your flight leaves at 11:00");
            // With the switch on, the push becomes an alert titled Message, and accepting it opens
            // My flights, which loads the user's bookings.
            Assert.Equal("Message", Alerted("Your flight leaves at 11:00").Title);
            Shows("== My flights");
            Assert.True(Phone.WaitFor(() => Server.Requests.Any(r => r.PathAndQuery.EndsWith("/Booking/UserFlightBookings"))));
        }

        [Fact]
        public void DeviceRegistersForPushWithItsIdNameTokenAndLanguage()
        {
            // Culture and push token are set before Start because the device registers while the
            // app loads; de-CH is sent as the language de.
            Phone.Culture = new System.Globalization.CultureInfo("de-CH");
            Phone.PushToken = "push-token-42";
            Start();
            Assert.True(Phone.WaitFor(() => Server.Devices.Count == 1));
            var device = Server.Devices.Single();
            Assert.Equal(Settings.DeviceId, device.Id);
            // The device carries the ID kept in Settings, the name the phone reports, the push
            // token and the culture's two-letter language.
            Assert.Equal(("1.0_Generic_Phone_x86", "push-token-42", "de"), (device.Name, device.Token, device.Language));
        }

        [Fact]
        public void FlightLinkOpensTheFlightAlsoBeforeTheMainPageAppeared()
        {
            // The link arrives once the app listens, before LoadApplication shows its main page.
            Phone.Load(() =>
            {
                var app = new App();
                Phone.OpenFlightLink(3);
                return app;
            });
            Shows("Beaune (France)", "Claire Moreau", "[Book flight]");
            // A second link that arrives while the app is running opens flight 5 in the same way.
            Phone.OpenFlightLink(5);
            Shows("Stuttgart (Germany)", "Jonas Keller", "[Book flight]");
        }

        [Fact]
        public void CompanyLinkFiltersTheFlightsByThatCompany()
        {
            Start();
            Phone.OpenCompanyLink(2);
            // Company link 2 leaves only the two T-ADF markers, in that order; the choice is kept
            // as the company filter and sent in the filtered request.
            Assert.True(Phone.WaitFor(() => Phone.Maps.First(m => m.IsDisplayed).Markers.Select(m => m.Tag).SequenceEqual(new[] { "T-ADF201", "T-ADF202" })), Phone.Screen());
            Assert.Equal(2, Settings.FilterCompany);
            Assert.Contains(Server.Requests, r => r.PathAndQuery.EndsWith("/OpenFlightsFiltered") && r.Body.Contains("\"Company\":2"));
        }

        [Fact]
        public void DoubleTapOnTheMenuLogoShowsTheDeviceId()
        {
            Start();
            // The device ID has to be stored first, because the alert's message is matched against
            // it.
            Assert.True(Phone.WaitFor(() => Settings.DeviceId != null));
            Phone.Tap("logowhite", 2);
            Assert.Equal("Phone ID", Alerted(Settings.DeviceId).Title);
        }
    }
}
