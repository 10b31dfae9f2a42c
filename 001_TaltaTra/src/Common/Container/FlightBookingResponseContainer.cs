/*
 * Booking result: a booking id, an identifier and a profile-completeness flag, plus the inherited
 * errors and warnings.
 */
namespace TaltaTra.Common.Container
{
    internal class FlightBookingResponseContainer : CallBaseContainer
    {
        public string FlightBookingId { get; set; }

        public string Identifier { get; set; }

        public bool IsProfileCompleteForBooking { get; set; }
    }
}
