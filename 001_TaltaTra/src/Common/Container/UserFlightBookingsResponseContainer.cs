namespace TaltaTra.Common.Container
{
    using System.Collections.Generic;

    /// <summary>
    /// User flight bookings response container.
    /// </summary>
    internal class UserFlightBookingsResponseContainer : CallBaseContainer
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="TaltaTra.Common.Container.UserFlightBookingsResponseContainer"/> class.
        /// </summary>
        public UserFlightBookingsResponseContainer()
        {
            // An empty list means no bookings, so callers can iterate without a null check.
            this.Bookings = new List<UserFlightBookingContainer>();
        }


        /// <summary>
        /// Gets or sets the bookings.
        /// </summary>
        /// <value>The bookings.</value>
        public IList<UserFlightBookingContainer> Bookings { get; set; }
    }
}
