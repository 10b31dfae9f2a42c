/*
 * Filter set for a flight query: an optional flight id, identifier, aircraft kind, flight kind and
 * company, a takeoff date range given as strings, and start and end location filters.
 */
namespace TaltaTra.Common.Container
{
    internal class ActiveFlightContainerRequest
    {
        public int? FlightId { get; set; }

        public string Identifier { get; set; }

        public int? AircraftKind { get; set; }

        public int? FlightKind { get; set; }

        public int? Company { get; set; }

        public string TakeoffDateFrom { get; set; }

        public string TakeoffDateTo { get; set; }

        public LocationFilterContainer StartLocation { get; set; }

        public LocationFilterContainer EndLocation { get; set; }
    }
}
