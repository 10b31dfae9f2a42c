using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TaltaTra.Logic.Service
{
    /// <summary>
    /// Builds the address and the body of each web service call.
    /// </summary>
    static class ExternalApi
    {
        /// <summary>
        /// The service path of each call kind.
        /// </summary>
        private static readonly Dictionary<CallKind, string> paths = new Dictionary<CallKind, string>
        {
            { CallKind.OpenFlights, "Flight/OpenFlights" },
            { CallKind.OpenFlightsFiltered, "Flight/OpenFlightsFiltered" },
            { CallKind.FlightDetail, "Flight/FlightDetail?flightId=" },
            { CallKind.RegisterUser, "Account/RegisterUser" },
            { CallKind.LogOnUser, "Account/LogOnUser" },
            { CallKind.UserForgotPassword, "Account/UserForgotPassword" },
            { CallKind.ModifyUser, "Account/ModifyUser" },
            { CallKind.ViewProfile, "Account/ViewProfile" },
            { CallKind.LogOutUser, "Account/LogOutUser" },
            { CallKind.UserFlightBookings, "Booking/UserFlightBookings" },
            { CallKind.FlightBookingDetail, "Booking/FlightBookingDetail" },
            { CallKind.BookFlight, "Booking/BookFlight" },
            { CallKind.ListOfCountries, "Helper/ListOfCountries" },
            { CallKind.FiltersCriteria, "Helper/FiltersCriteria" },
            { CallKind.RetrieveLocation, "Helper/RetrieveLocation?position=" }
        };

        /// <summary>
        /// Returns the address of the call; FlightDetail and RetrieveLocation carry their parameter in the query.
        /// </summary>
        internal static string BuildCallUrl(CallKind callKind, Common.Language language, object[] parameters)
        {
            var path = paths[callKind];
            if (path.EndsWith("=", StringComparison.Ordinal))
            {
                path += Uri.EscapeDataString(Convert.ToString(parameters[0], System.Globalization.CultureInfo.InvariantCulture));
            }
            return string.Format(LogicConstants.BaseUri(language), path);
        }

        /// <summary>
        /// Returns the JSON body posted with the call.
        /// </summary>
        internal static string BuildPostBody(CallKind callKind, Common.Language language, object[] parameters)
        {
            return JsonConvert.SerializeObject(parameters != null && parameters.Length > 0 ? parameters[0] : null);
        }
    }
}
