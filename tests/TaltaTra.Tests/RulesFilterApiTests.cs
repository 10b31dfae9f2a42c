using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TaltaTra.Common;
using TaltaTra.Common.Container;
using TaltaTra.Helpers;
using TaltaTra.Logic;
using TaltaTra.Logic.Service;
using Xunit;

namespace TaltaTra.Tests
{
    /// <summary>
    /// The rules the filter and call jobs rest on: the filter texts and request in Settings, and the
    /// addresses and bodies of ExternalApi. AppTest resets the settings; the app is not started.
    /// </summary>
    public class RulesFilterApiTests : AppTest
    {
        [Fact]
        public void MapPositionTextsRoundTripAndOtherTextsDecodeToNothing()
        {
            Assert.Equal("46.2044, 6.1432 (20 km)", Settings.EncodeMapPositionWithRadius(46.20441, 6.14321, 20));
            Assert.Equal(new List<double> { 46.2044, 6.1432, 20 }, Settings.DecodeMapPositionWithRadius("46.2044, 6.1432 (20 km)"));
            Assert.Equal("Geneva: 46.2044, -6.1432 (12.5 km)", Settings.EncodeMapPositionWithRadiusAndCity("Geneva", 46.2044, -6.1432, 12.5));
            Assert.Equal(new List<double> { 46.2044, -6.1432, 12.5 }, Settings.DecodeMapPositionWithRadius("Geneva: 46.2044, -6.1432 (12.5 km)"));
            Assert.Equal("46.2044, 6.1432 (5 km)", Settings.EncodeMapPositionWithRadiusAndCity(null, 46.2044, 6.1432, 5));
            foreach (var text in new[] { null, string.Empty, "Geneva", "46.2044, 6.1432", "46.2044; 6.1432 (5 km)" })
            {
                Assert.Empty(Settings.DecodeMapPositionWithRadius(text));
            }
        }

        [Fact]
        public void CurrentFiltersCarryOnlyTheFiltersSet()
        {
            Assert.False(Settings.IsFilterDefinedInSettings());
            Assert.Equal("{\"FlightId\":null,\"Identifier\":null,\"AircraftKind\":null,\"FlightKind\":null,\"Company\":null,\"TakeoffDateFrom\":null,\"TakeoffDateTo\":null,\"StartLocation\":null,\"EndLocation\":null}",
                         JsonConvert.SerializeObject(Settings.CurrentFilters()));
            Settings.FilterFlightKind = 3;
            Settings.FilterCompany = 2;
            Settings.FilterDateFrom = new DateTime(2027, 4, 1);
            Settings.FilterDateTo = new DateTime(2027, 6, 30, 18, 30, 0);
            Settings.FilterStartLocation = "Sion: 46.2196, 7.3267 (10 km)";
            Settings.FilterEndLocation = "Zermatt";
            Settings.FilterFlightCode = "AAT102";
            Assert.Equal("{\"FlightId\":null,\"Identifier\":\"AAT102\",\"AircraftKind\":null,\"FlightKind\":3,\"Company\":2,\"TakeoffDateFrom\":\"2027-04-01\",\"TakeoffDateTo\":\"2027-06-30\","
                         + "\"StartLocation\":{\"Latitude\":46.2196,\"Longitude\":7.3267,\"RadiusInKilometer\":10.0,\"City\":\"Sion\"},\"EndLocation\":null}",
                         JsonConvert.SerializeObject(Settings.CurrentFilters()));
        }

        [Theory]
        [InlineData("OpenFlights", "English", null, "en/Flight/OpenFlights")]
        [InlineData("OpenFlightsFiltered", "French", null, "fr/Flight/OpenFlightsFiltered")]
        [InlineData("FlightDetail", "German", 12, "de/Flight/FlightDetail?flightId=12")]
        [InlineData("RegisterUser", "None", null, "en/Account/RegisterUser")]
        [InlineData("LogOnUser", "French", null, "fr/Account/LogOnUser")]
        [InlineData("UserForgotPassword", "German", null, "de/Account/UserForgotPassword")]
        [InlineData("ModifyUser", "English", null, "en/Account/ModifyUser")]
        [InlineData("ViewProfile", "French", null, "fr/Account/ViewProfile")]
        [InlineData("UserFlightBookings", "German", null, "de/Booking/UserFlightBookings")]
        [InlineData("FlightBookingDetail", "English", null, "en/Booking/FlightBookingDetail")]
        [InlineData("BookFlight", "French", null, "fr/Booking/BookFlight")]
        [InlineData("LogOutUser", "German", null, "de/Account/LogOutUser")]
        [InlineData("ListOfCountries", "English", null, "en/Helper/ListOfCountries")]
        [InlineData("FiltersCriteria", "French", null, "fr/Helper/FiltersCriteria")]
        [InlineData("RetrieveLocation", "German", "46.2196,7.3267", "de/Helper/RetrieveLocation?position=46.2196%2C7.3267")]
        public void CallUrlHasTheKindsPathTheLanguageAndTheEscapedParameter(string kind, string language, object parameter, string expected)
        {
            var parameters = parameter == null ? new object[0] : new[] { parameter };
            Assert.Equal(LogicConstants.Domain + "/api/V1/" + expected, ExternalApi.BuildCallUrl(Enum.Parse<CallKind>(kind), Enum.Parse<Language>(language), parameters));
        }

        [Fact]
        public void PostBodyIsTheJsonOfTheFirstParameter()
        {
            var location = new LocationFilterContainer { Latitude = 46.2196, Longitude = 7.3267, RadiusInKilometer = 10, City = "Sion" };
            Assert.Equal("{\"Latitude\":46.2196,\"Longitude\":7.3267,\"RadiusInKilometer\":10.0,\"City\":\"Sion\"}",
                         ExternalApi.BuildPostBody(CallKind.OpenFlightsFiltered, Language.French, new object[] { location, "unused" }));
            Assert.Equal("null", ExternalApi.BuildPostBody(CallKind.LogOutUser, Language.English, new object[0]));
        }
    }
}
