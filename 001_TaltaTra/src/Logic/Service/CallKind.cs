namespace TaltaTra.Logic.Service
{
    /// <summary>
    /// Call kind.
    /// </summary>
    internal enum CallKind
    {
        /// <summary>
        /// Open flights.
        /// </summary>
        OpenFlights = 0,

        /// <summary>
        /// Open flights filtered.
        /// </summary>
        OpenFlightsFiltered = 1,

        /// <summary>
        /// Flight detail.
        /// </summary>
        FlightDetail = 2,

        /// <summary>
        /// Register user.
        /// </summary>
        RegisterUser = 3,

        /// <summary>
        /// Log on user.
        /// </summary>
        LogOnUser = 4,

        /// <summary>
        /// Forgot password.
        /// </summary>
        UserForgotPassword = 5,

        /// <summary>
        /// Modify user.
        /// </summary>
        ModifyUser = 6,

        /// <summary>
        /// View user profile.
        /// </summary>
        ViewProfile = 7,

        /// <summary>
        /// User flight bookings.
        /// </summary>
        UserFlightBookings = 8,

        /// <summary>
        /// Flight detail.
        /// </summary>
        FlightBookingDetail = 9,

        /// <summary>
        /// Book flight.
        /// </summary>
        BookFlight = 10,

        /// <summary>
        /// Log out.
        /// </summary>
        LogOutUser = 11,

        /// <summary>
        /// List of countries.
        /// </summary>
        ListOfCountries = 12,

        /// <summary>
        /// The filters criteria.
        /// </summary>
        FiltersCriteria = 13,

        /// <summary>
        /// Retrieve location.
        /// </summary>
        RetrieveLocation = 14
    }
}
