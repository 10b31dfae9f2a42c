/*
 * Turns a web service answer into the container its call kind expects: resultTypes picks the type
 * from the call's CallKind, and Json.NET builds an instance of it from the text, returned as
 * object for the caller to cast. The stream overload reads the body as text, then defers to the
 * string overload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TaltaTra.Common.Container;

namespace TaltaTra.Logic.Service
{
    /// <summary>
    /// Reads the JSON answer of a call into the container its page expects.
    /// </summary>
    static class DownloadParser
    {
        /// <summary>
        /// The container type of each call kind's answer.
        /// </summary>
        private static readonly Dictionary<CallKind, Type> resultTypes = new Dictionary<CallKind, Type>
        {
            { CallKind.OpenFlights, typeof(FlightsContainer) },
            { CallKind.OpenFlightsFiltered, typeof(FlightsContainer) },
            { CallKind.FlightDetail, typeof(FlightDetailContainer) },
            { CallKind.RegisterUser, typeof(AccountResultContainer) },
            { CallKind.LogOnUser, typeof(AccountResultContainer) },
            { CallKind.UserForgotPassword, typeof(AccountResultContainer) },
            { CallKind.ModifyUser, typeof(AccountResultContainer) },
            { CallKind.ViewProfile, typeof(AccountResultContainer) },
            { CallKind.LogOutUser, typeof(AccountResultContainer) },
            { CallKind.UserFlightBookings, typeof(UserFlightBookingsResponseContainer) },
            { CallKind.FlightBookingDetail, typeof(UserFlightBookingDetailResponseContainer) },
            { CallKind.BookFlight, typeof(FlightBookingResponseContainer) },
            { CallKind.ListOfCountries, typeof(CountriesResultContainer) },
            { CallKind.FiltersCriteria, typeof(FiltersCriteriaResponseContainer) },
            { CallKind.RetrieveLocation, typeof(LocationResultContainer) }
        };

        internal static async Task<object> ParseJson(CallerWaiting call, Stream responseStream)
        {
            // Disposing the reader also closes responseStream, so the stream cannot be read again
            // after this call.
            using (var reader = new StreamReader(responseStream))
            {
                // The whole body is held in memory as one string before parsing starts.
                return ParseJson(call, await reader.ReadToEndAsync());
            }
        }

        internal static object ParseJson(CallerWaiting call, string responseContent)
        {
            // A call kind absent from resultTypes throws KeyNotFoundException before any parsing;
            // for example, LogOnUser gives an AccountResultContainer.
            return JsonConvert.DeserializeObject(responseContent, resultTypes[call.CallKind]);
        }
    }
}
