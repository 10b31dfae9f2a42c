/*
 * Checks the open flights shown as map markers and as list rows, a flight's detail with its info
 * alerts and description, and the share page. The tests compare screen text, recorded shares and
 * the server's requests against the six open flights the server offers.
 */
using System.Linq;
using Xunit;

namespace TaltaTra.Tests
{
    using Phone = TaltaTra.Phone.Phone;

    /// <summary>
    /// Open flights on the map and in the list, one flight's detail and its sharing.
    /// </summary>
    public class FlightTests : AppTest
    {
        [Fact]
        public void MapShowsAMarkerPerFlightAndTheTappedFlightInThePanelThatOpensIt()
        {
            Start();
            var map = Phone.Maps.First(m => m.IsDisplayed);
            Assert.Equal(new[] { "T-AAT101", "T-AAT102", "T-ADF201", "T-ADF202", "T-RHC301", "T-RHC302" }, map.Markers.Select(m => m.Tag));
            // Tapping the marker fills the panel; tapping its price line then opens the detail,
            // which is loaded by flight id 2.
            map.TapMarker("AAT102");
            Shows("CHF 540.00 / seat", "02.04.2027 09:00", "3 seat(s)", "Lausanne (Switzerland)", "Zermatt (Switzerland)", "Alpine Air Tours (Transfer)");
            Phone.Tap("CHF 540.00 / seat");
            Shows("HB-ZCD", "Airbus H130", "[Book flight]");
            Assert.Contains(Server.Requests, r => r.PathAndQuery.EndsWith("/Flight/FlightDetail?flightId=2"));
        }

        [Fact]
        public void ListShowsARowPerFlightReloadsOnPullAndOpensTheTappedRow()
        {
            Start();
            Phone.Tap("List");
            Shows("- CHF 390.00 / seat | 14.03.2027 10:00 | 4 seat(s) | Sion (Switzerland) | Sion (Switzerland) | Alpine Air Tours (Sightseeing)");
            // Rows are the screen lines that start with "- ", one for each of the six open
            // flights.
            Assert.Equal(6, Phone.Screen().Split('\n').Count(l => l.StartsWith("- ")));
            // The request count is taken before the pull, so only a reload made after it satisfies
            // the wait.
            var before = Server.Requests.Count;
            Phone.PullToRefresh();
            Assert.True(Phone.WaitFor(() => Server.Requests.Skip(before).Any(r => r.PathAndQuery.EndsWith("/Flight/OpenFlights"))));
            Shows("- EUR 1200.00 / seat | 03.07.2027 17:00 | 6 seat(s) | Frankfurt (Germany) | Zurich (Switzerland)");
            Phone.Tap("Beaune (France)");
            Shows("F-GVBB", "Cameron Z-105");
            // Back returns to the list so that another row can be opened.
            Phone.Back();
            Phone.Tap("Annecy (France)");
            Shows("F-GKRA");
        }

        [Fact]
        public void FlightShowsItsDetailLocationDetailsAndDescription()
        {
            Start();
            Phone.Tap("List");
            Shows("Beaune (France)");
            Phone.Tap("Beaune (France)");
            Shows("EUR 240.00 / seat", "F-GVBB", "Cameron Z-105", "6 seat(s)", "Sightseeing", "Beaune (France)", "Meursault (France)",
                  "20.05.2027 06:30", "20.05.2027 08:00", "1 h 30 min", "Claire Moreau", "BPL, CPL(A)");
            // The info icons appear in order: start location, end location, then description; skip
            // picks the nth icon, and the third shows the description on screen rather than in an
            // alert.
            Phone.Tap("info_black");
            Alerted("Parc de la Bouzaise");
            Phone.Tap("info_black", skip: 1);
            Alerted("Vineyards north of Meursault");
            Phone.Tap("info_black", skip: 2);
            Shows("Sunrise balloon ride over the Burgundy vineyards");
        }

        [Fact]
        public void SharePageHandsTitleDescriptionAndLinkToFacebookOrAnotherApp()
        {
            Start();
            Phone.Tap("List");
            Shows("Annecy (France)");
            Phone.Tap("Annecy (France)");
            Shows("F-GKRA");
            Phone.Tap("Share");
            Shows("[social_facebook]", "[social_other]");
            // Both share targets are tapped in turn, and Phone.Shares records each hand-off in
            // that order.
            Phone.Tap("social_facebook");
            Phone.Tap("social_other");
            var shares = Phone.Shares;
            Assert.Equal(new[] { "Facebook", "Other" }, shares.Select(s => s.Kind));
            Assert.All(shares, s => Assert.Equal(
                ("Ailes de France: Annecy - Megève", "12.06.2027 14:00, Discovery flight, EUR 180.00 / seat, 2 seat(s) left", "https://app-links.example/Links/FlightDetail/4"),
                (s.Title, s.Description, s.Link)));
            // The image address is built from the server URL and is checked on the Facebook share.
            Assert.Equal(Server.Url + "/Images/Flights/annecy-megeve.jpg", shares[0].ImageUrl);
        }
    }
}
