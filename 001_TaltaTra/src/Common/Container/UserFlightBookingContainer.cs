namespace TaltaTra.Common.Container
{
    using System.Globalization;
    using Resources;

    /// <summary>
    /// User flight booking container.
    /// </summary>
    public class UserFlightBookingContainer
    {
        /// <summary>
        /// Gets or sets the flight booking identifier.
        /// </summary>
        /// <value>The flight booking identifier.</value>
        public int FlightBookingId { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the flight.
        /// </summary>
        /// <value>The flight.</value>
        public FlightContainer Flight { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the number of seats.
        /// </summary>
        /// <value>The number of seats.</value>
        public int NumberOfSeats { get; set; }

        /// <summary>
        /// Gets the number of seats formatted.
        /// </summary>
        /// <value>The number of seats formatted.</value>
        public string NumberOfSeatsFormatted
        {
            get
            {
                // This reuses the available seats format string, so booked seats read with the
                // same wording as available seats.
                return string.Format(CultureInfo.InvariantCulture, GlobalResources.AvailableSeatsFormat, this.NumberOfSeats);
            }
        }

        /// <summary>
        /// Gets or sets the price text.
        /// </summary>
        /// <value>The price text.</value>
        public string PriceText { get; set; }
    }
}
