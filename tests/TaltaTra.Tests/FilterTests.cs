/*
 * Filters the open flights and checks which markers remain on the map and what filter was sent to
 * the server. The filter panel is opened with the filter_en icon, and the Filters page from the
 * menu. Markers joins the sorted tags of the displayed map's markers, so comparisons do not depend
 * on marker order.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace TaltaTra.Tests
{
    using Phone = TaltaTra.Phone.Phone;

    /// <summary>
    /// Filtering the open flights: the slide-in panel and the Filters page.
    /// </summary>
    public class FilterTests : AppTest
    {
        [Fact]
        public void FilterPanelOnTheMapShowsOnlyTheChosenCompanyAndResetShowsAllAgain()
        {
            Start();
            Phone.Tap("filter_en");
            // The company picker is filled from the server, so the test waits for All plus the
            // three companies; index 2 is Ailes de France.
            Assert.True(Phone.WaitFor(() => Phone.Find<Picker>("Company").Items.SequenceEqual(new[] { "All", "Alpine Air Tours", "Ailes de France", "Rhein Heli Charter" })));
            Phone.Run(() => Phone.Find<Picker>("Company").SelectedIndex = 2);
            Phone.Tap("Apply");
            Assert.True(Phone.WaitFor(() => Markers() == "T-ADF201 T-ADF202"), Phone.Screen());
            // The last filtered request carries company 2, as picked.
            Assert.Contains("\"Company\":2", Server.Requests.Last(r => r.PathAndQuery.EndsWith("/Flight/OpenFlightsFiltered")).Body);
            Phone.Tap("filter_en");
            // Reset clears the choice, and Apply brings back all six markers.
            Phone.Tap("Reset");
            Phone.Tap("Apply");
            Assert.True(Phone.WaitFor(() => Markers() == "T-AAT101 T-AAT102 T-ADF201 T-ADF202 T-RHC301 T-RHC302"), Phone.Screen());
        }

        [Fact]
        public void PlacePickedOnTheMapGetsItsCityAndFiltersTheFlightsByPlace()
        {
            Start();
            Menu("Filters");
            Shows("== Filters");
            Phone.Tap("map_location_white");
            Assert.True(Phone.WaitFor(() => Phone.Maps.Any(m => m.IsDisplayed)));
            // Moves the picking map to Sion's coordinates; Select asks the server for the city at
            // that point and shows it with a 10 km radius.
            Phone.Maps.Single(m => m.IsDisplayed).MoveTo(46.2196, 7.3267);
            Phone.Tap("Select");
            Shows("<> Sion: 46.2196, 7.3267 (10 km)");
            Assert.Contains(Server.Requests, r => r.PathAndQuery.EndsWith("/Helper/RetrieveLocation?position=46.2196%2C7.3267"));
            Phone.Tap("Apply");
            Assert.True(Phone.WaitFor(() => Markers() == "T-AAT101"), Phone.Screen());
            // The start location goes out as latitude, longitude, radius and city; only T-AAT101
            // starts there.
            Assert.Contains("\"StartLocation\":{\"Latitude\":46.2196,\"Longitude\":7.3267,\"RadiusInKilometer\":10.0,\"City\":\"Sion\"}",
                            Server.Requests.Last(r => r.PathAndQuery.EndsWith("/Flight/OpenFlightsFiltered")).Body);
        }

        [Fact]
        public void MapKeepsNoSelectionOfAFlightTheListFilteredOut()
        {
            Start();
            // Selecting AAT102 on the map opens its panel; filtering to company 2 in the list then
            // drops that flight.
            Phone.Maps.First(m => m.IsDisplayed).TapMarker("AAT102");
            Shows("CHF 540.00 / seat");
            Phone.Tap("List");
            Shows("Beaune (France)");
            Phone.Tap("filter_en");
            Assert.True(Phone.WaitFor(() => Phone.Find<Picker>("Company").Items.Count == 4));
            Phone.Run(() => Phone.Find<Picker>("Company").SelectedIndex = 2);
            Phone.Tap("Apply");
            // The Sion flights leave the list once the filter applies.
            Assert.True(Phone.WaitFor(() => !Phone.Screen().Contains("Sion")), Phone.Screen());
            Phone.Tap("Map");
            Assert.True(Phone.WaitFor(() => Markers() == "T-ADF201 T-ADF202"), Phone.Screen());
            // Back on the map, the panel of the flight that was filtered out is gone.
            Assert.DoesNotContain("CHF 540.00 / seat", Phone.Screen());
        }

        private static string Markers()
        {
            // Example: markers tagged T-ADF202 and T-ADF201 give the text T-ADF201 T-ADF202.
            return string.Join(" ", Phone.Maps.First(m => m.IsDisplayed).Markers.Select(m => m.Tag).OrderBy(t => t));
        }
    }
}
