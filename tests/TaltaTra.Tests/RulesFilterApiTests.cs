/*
 * Checks two things in Settings without starting the app: how it writes map positions as text, and
 * the filter request it builds. Each test begins with no filters set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TaltaTra.Helpers;
using Xunit;

namespace TaltaTra.Tests
{
    /// <summary>
    /// The rules the filter jobs rest on: the filter texts and request in Settings. AppTest resets the
    /// settings; the app is not started.
    /// </summary>
    public class RulesFilterApiTests : AppTest
    {
        [Fact]
        public void MapPositionTextsRoundTripAndOtherTextsDecodeToNothing()
        {
            // Coordinates are rounded to four decimals, so 46.20441 becomes 46.2044; a whole
            // radius is written without decimals, while 12.5 keeps its fraction.
            Assert.Equal("46.2044, 6.1432 (20 km)", Settings.EncodeMapPositionWithRadius(46.20441, 6.14321, 20));
            Assert.Equal(new List<double> { 46.2044, 6.1432, 20 }, Settings.DecodeMapPositionWithRadius("46.2044, 6.1432 (20 km)"));
            Assert.Equal("Geneva: 46.2044, -6.1432 (12.5 km)", Settings.EncodeMapPositionWithRadiusAndCity("Geneva", 46.2044, -6.1432, 12.5));
            // Decoding ignores the city prefix and returns latitude, longitude and radius, in that
            // order.
            Assert.Equal(new List<double> { 46.2044, -6.1432, 12.5 }, Settings.DecodeMapPositionWithRadius("Geneva: 46.2044, -6.1432 (12.5 km)"));
            // A null city adds no prefix, which gives the plain position text.
            Assert.Equal("46.2044, 6.1432 (5 km)", Settings.EncodeMapPositionWithRadiusAndCity(null, 46.2044, 6.1432, 5));
            foreach (var text in new[] { null, string.Empty, "Geneva", "46.2044, 6.1432", "46.2044; 6.1432 (5 km)" })
            {
                // Any text that is not the full position-with-radius form, null included, decodes
                // to an empty list.
                Assert.Empty(Settings.DecodeMapPositionWithRadius(text));
            }
        }

        [Fact]
        public void CurrentFiltersCarryOnlyTheFiltersSet()
        {
            Assert.False(Settings.IsFilterDefinedInSettings());
            // With nothing set, every filter field is serialized as null.
            Assert.Equal("{\"FlightId\":null,\"Identifier\":null,\"AircraftKind\":null,\"FlightKind\":null,\"Company\":null,\"TakeoffDateFrom\":null,\"TakeoffDateTo\":null,\"StartLocation\":null,\"EndLocation\":null}",
                         JsonConvert.SerializeObject(Settings.CurrentFilters()));
            Settings.FilterFlightKind = 3;
            Settings.FilterCompany = 2;
            Settings.FilterDateFrom = new DateTime(2027, 4, 1);
            Settings.FilterDateTo = new DateTime(2027, 6, 30, 18, 30, 0);
            Settings.FilterStartLocation = "Sion: 46.2196, 7.3267 (10 km)";
            Settings.FilterEndLocation = "Zermatt";
            Settings.FilterFlightCode = "AAT102";
            // Dates go out as dates only, so 18:30 is dropped, and the flight code goes out as
            // Identifier. The start text is parsed into coordinates, radius and city. The end text
            // Zermatt has no coordinates, so EndLocation stays null.
            Assert.Equal("{\"FlightId\":null,\"Identifier\":\"AAT102\",\"AircraftKind\":null,\"FlightKind\":3,\"Company\":2,\"TakeoffDateFrom\":\"2027-04-01\",\"TakeoffDateTo\":\"2027-06-30\","
                         + "\"StartLocation\":{\"Latitude\":46.2196,\"Longitude\":7.3267,\"RadiusInKilometer\":10.0,\"City\":\"Sion\"},\"EndLocation\":null}",
                         JsonConvert.SerializeObject(Settings.CurrentFilters()));
        }
    }
}
