namespace TaltaTra.Common.Container
{
    /// <summary>
    /// User flight bookings request container.
    /// </summary>
    internal class UserFlightBookingsRequestContainer
    {
        /// <summary>
        /// Gets or sets the account.
        /// </summary>
        /// <value>The account.</value>
        public AccountContainer Account { get; set; }
    }
}
