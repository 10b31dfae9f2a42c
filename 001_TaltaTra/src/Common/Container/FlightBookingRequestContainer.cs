/*
 * Booking request: an account, a flight id, a seat count, a phone number and a request identifier
 * string.
 */
namespace TaltaTra.Common.Container
{
    internal class FlightBookingRequestContainer
    {
        public AccountContainer Account { get; set; }

        public int FlightId { get; set; }

        public int NumberOfSeats { get; set; }

        public string Phone { get; set; }

        public string BookingRequestIdentifier { get; set; }
    }
}
