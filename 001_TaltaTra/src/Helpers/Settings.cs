namespace TaltaTra.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using TaltaTra.Common;
    using TaltaTra.Common.Container;

    /// <summary>
    /// The app's persisted settings and filters. Values live in a JSON file under the local
    /// application data folder; it is read on first use and rewritten on each change.
    /// </summary>
    internal static class Settings
    {
        private static readonly object Sync = new object();

        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TaltaTra", "settings.json");

        // "[City: ]latitude, longitude (radius km)", as written by the Encode* methods.
        private static readonly Regex MapPositionPattern = new Regex(
            @"^\s*(?:(?<city>.*):\s*)?(?<lat>[-+]?\d+(?:\.\d+)?)\s*,\s*(?<lon>[-+]?\d+(?:\.\d+)?)\s*\(\s*(?<km>\d+(?:\.\d+)?)\s*km\s*\)\s*$");

        private static Dictionary<string, JToken> values;

        internal static Language CurrentLanguage { get => Get(Language.None); set => Set(value); }

        internal static string DeviceId { get => Get<string>(null); set => Set(value); }

        internal static string Countries { get => Get<string>(null); set => Set(value); }

        internal static bool IsRegisteredNow { get => Get(false); set => Set(value); }

        internal static bool IsAuthenticatedNow { get => Get(false); set => Set(value); }

        internal static AuthenticationKind AuthenticationKindNow { get => Get(AuthenticationKind.Normal); set => Set(value); }

        internal static string AuthenticationEmailNow { get => Get<string>(null); set => Set(value); }

        internal static string AuthenticationFirstNameNow { get => Get<string>(null); set => Set(value); }

        internal static string AuthenticationLastNameNow { get => Get<string>(null); set => Set(value); }

        internal static string AuthenticationPasswordNow { get => Get<string>(null); set => Set(value); }

        internal static string AuthenticationKeyNow { get => Get<string>(null); set => Set(value); }

        internal static bool IsNotificationActive { get => Get(true); set => Set(value); }

        internal static bool IsNotificationRegistered { get => Get(false); set => Set(value); }

        internal static string NotificationDeviceName { get => Get<string>(null); set => Set(value); }

        internal static int NotificationDeviceType { get => Get(0); set => Set(value); }

        internal static string NotificationRegistrationId { get => Get<string>(null); set => Set(value); }

        /// <summary>Key of the aircraft kind filter, -1 for none.</summary>
        internal static int FilterAircraftKind { get => Get(-1); set => Set(value); }

        /// <summary>Key of the flight kind filter, -1 for none.</summary>
        internal static int FilterFlightKind { get => Get(-1); set => Set(value); }

        /// <summary>Key of the company filter, -1 for none.</summary>
        internal static int FilterCompany { get => Get(-1); set => Set(value); }

        internal static DateTime? FilterDateFrom { get => Get<DateTime?>(null); set => Set(value); }

        internal static DateTime? FilterDateTo { get => Get<DateTime?>(null); set => Set(value); }

        /// <summary>Location text as shown in the filter entry (see EncodeMapPositionWithRadius).</summary>
        internal static string FilterStartLocation { get => Get<string>(null); set => Set(value); }

        /// <summary>Location text as shown in the filter entry (see EncodeMapPositionWithRadius).</summary>
        internal static string FilterEndLocation { get => Get<string>(null); set => Set(value); }

        internal static string FilterFlightCode { get => Get<string>(null); set => Set(value); }

        /// <summary>
        /// True as soon as one filter differs from its default (an empty text counts as unset).
        /// </summary>
        internal static bool IsFilterDefinedInSettings()
        {
            return FilterAircraftKind != -1 || FilterFlightKind != -1 || FilterCompany != -1
                   || FilterDateFrom != null || FilterDateTo != null
                   || !string.IsNullOrEmpty(FilterStartLocation) || !string.IsNullOrEmpty(FilterEndLocation)
                   || !string.IsNullOrEmpty(FilterFlightCode);
        }

        /// <summary>
        /// Puts every filter back to its default.
        /// </summary>
        internal static void ClearAllFiltersInSettings()
        {
            FilterAircraftKind = -1;
            FilterFlightKind = -1;
            FilterCompany = -1;
            FilterDateFrom = null;
            FilterDateTo = null;
            FilterStartLocation = null;
            FilterEndLocation = null;
            FilterFlightCode = null;
        }

        /// <summary>
        /// The filters as sent with OpenFlightsFiltered; unset filters are null.
        /// </summary>
        internal static ActiveFlightContainerRequest CurrentFilters()
        {
            return new ActiveFlightContainerRequest
                       {
                           AircraftKind = FilterAircraftKind == -1 ? (int?)null : FilterAircraftKind,
                           FlightKind = FilterFlightKind == -1 ? (int?)null : FilterFlightKind,
                           Company = FilterCompany == -1 ? (int?)null : FilterCompany,
                           TakeoffDateFrom = FilterDateFrom?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                           TakeoffDateTo = FilterDateTo?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                           StartLocation = DecodeLocation(FilterStartLocation),
                           EndLocation = DecodeLocation(FilterEndLocation),
                           Identifier = string.IsNullOrEmpty(FilterFlightCode) ? null : FilterFlightCode
                       };
        }

        /// <summary>
        /// Readable location text, e.g. "46.2044, 6.1432 (20 km)".
        /// </summary>
        internal static string EncodeMapPositionWithRadius(double latitude, double longitude, int radiusInKilometer)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.####}, {1:0.####} ({2} km)", latitude, longitude, radiusInKilometer);
        }

        /// <summary>
        /// Readable location text with the city in front, e.g. "Geneva: 46.2044, 6.1432 (20 km)".
        /// </summary>
        internal static string EncodeMapPositionWithRadiusAndCity(string city, double latitude, double longitude, double radiusInKilometer)
        {
            var position = string.Format(CultureInfo.InvariantCulture, "{0:0.####}, {1:0.####} ({2:0.##} km)", latitude, longitude, radiusInKilometer);
            return string.IsNullOrEmpty(city) ? position : city + ": " + position;
        }

        /// <summary>
        /// [latitude, longitude, radius in km] from a text written by the Encode* methods; an empty
        /// list for any other text, null included.
        /// </summary>
        internal static List<double> DecodeMapPositionWithRadius(string encoded)
        {
            var match = MatchMapPosition(encoded);
            if (match == null)
            {
                return new List<double>();
            }

            return new List<double> { ParseGroup(match, "lat"), ParseGroup(match, "lon"), ParseGroup(match, "km") };
        }

        private static LocationFilterContainer DecodeLocation(string encoded)
        {
            var match = MatchMapPosition(encoded);
            if (match == null)
            {
                return null;
            }

            return new LocationFilterContainer
                       {
                           Latitude = ParseGroup(match, "lat"),
                           Longitude = ParseGroup(match, "lon"),
                           RadiusInKilometer = ParseGroup(match, "km"),
                           City = match.Groups["city"].Success ? match.Groups["city"].Value.Trim() : null
                       };
        }

        private static Match MatchMapPosition(string encoded)
        {
            if (string.IsNullOrEmpty(encoded))
            {
                return null;
            }

            var match = MapPositionPattern.Match(encoded);
            return match.Success ? match : null;
        }

        private static double ParseGroup(Match match, string name)
        {
            return double.Parse(match.Groups[name].Value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Stored value of the calling property (the key is the property name), or its default.
        /// </summary>
        private static T Get<T>(T defaultValue, [CallerMemberName] string key = null)
        {
            lock (Sync)
            {
                JToken token;
                return Values().TryGetValue(key, out token) ? token.ToObject<T>() : defaultValue;
            }
        }

        /// <summary>
        /// Stores the value of the calling property and rewrites the file.
        /// </summary>
        private static void Set<T>(T value, [CallerMemberName] string key = null)
        {
            lock (Sync)
            {
                Values()[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        private static Dictionary<string, JToken> Values()
        {
            if (values == null)
            {
                values = new Dictionary<string, JToken>();
                if (File.Exists(FilePath))
                {
                    values = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(FilePath))
                             ?? values;
                }
            }

            return values;
        }
    }
}
