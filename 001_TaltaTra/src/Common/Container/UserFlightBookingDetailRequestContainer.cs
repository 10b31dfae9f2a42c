namespace TaltaTra.Common.Container
{
    /// <summary>
    /// User flight booking detail request container.
    /// </summary>
    internal class UserFlightBookingDetailRequestContainer
    {

        /// <summary>
        /// Gets or sets the flight booking identifier.
        /// </summary>
        /// <value>The flight booking identifier.</value>
        public int FlightBookingId { get; set; }

        /// <summary>
        /// Gets or sets the account.
        /// </summary>
        /// <value>The account.</value>
        public AccountContainer Account { get; set; }
    }
}
