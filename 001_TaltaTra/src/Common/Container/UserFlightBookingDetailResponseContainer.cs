namespace TaltaTra.Common.Container
{
    using System.Globalization;
    using Resources;

    /// <summary>
    /// User flight booking detail response container.
    /// </summary>
    internal class UserFlightBookingDetailResponseContainer : CallBaseContainer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaltaTra.Common.Container.UserFlightBookingDetailResponseContainer"/> class.
        /// </summary>
        public UserFlightBookingDetailResponseContainer()
        {
            // A detail container is created up front so its nested locations, pilot and aircraft
            // exist even before deserialization fills them.
            this.FlightDetail = new FlightDetailContainer();
        }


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
                // Shares the seat format with the flight detail, using invariant culture so the
                // number does not vary with device locale.
                return string.Format(CultureInfo.InvariantCulture, GlobalResources.AvailableSeatsFormat, this.NumberOfSeats);
            }
        }

        /// <summary>
        /// Gets or sets the price by seat.
        /// </summary>
        /// <value>The price by seat.</value>
        public decimal PriceBySeat { get; set; }

        /// <summary>
        /// Gets or sets the currency.
        /// </summary>
        /// <value>The currency.</value>
        public string Currency { get; set; }

        /// <summary>
        /// Gets or sets the price text.
        /// </summary>
        /// <value>The price text.</value>
        public string PriceText { get; set; }

        /// <summary>
        /// Gets or sets the flight booking status.
        /// </summary>
        /// <value>The flight booking status.</value>
        public string FlightBookingStatus { get; set; }

        /// <summary>
        /// Gets or sets the flight detail.
        /// </summary>
        /// <value>The flight detail.</value>
        public FlightDetailContainer FlightDetail { get; set; }
    }
}
