namespace TaltaTra.Ui.Navigation
{
    /// <summary>
    /// Detail entry kind.
    /// </summary>
    internal enum DetailEntryKind
    {
        /// <summary>
        /// Open flights on map.
        /// </summary>
        OpenFlightsMap = 0,

        /// <summary>
        /// Open flight on list.
        /// </summary>
        OpenFlightsList = 1,

        /// <summary>
        /// Menu.
        /// </summary>
        Menu = 2,

        /// <summary>
        /// Login.
        /// </summary>
        Login = 3,

        /// <summary>
        /// Register.
        /// </summary>
        Register = 4,

        /// <summary>
        /// User profile.
        /// </summary>
        UserProfile = 5,

        /// <summary>
        /// User flights.
        /// </summary>
        UserFlights = 6,

        /// <summary>
        /// Parameter notification.
        /// </summary>
        ParameterNotification = 7,

        /// <summary>
        /// Parameter language.
        /// </summary>
        ParameterLanguage = 8,

        /// <summary>
        /// The user flights filter.
        /// </summary>
        UserFlightsFilter = 9
    }
}
