namespace TaltaTra.Ui.Navigation
{    
    /// <summary>
    /// Menu kind.
    /// </summary>
    internal enum MenuKind
    {
        /// <summary>
        /// Map of flights.
        /// </summary>
        MapOfFlights = 0,

        /// <summary>
        /// List of flights.
        /// </summary>
        ListOfFlights = 1,

        /// <summary>
        /// Login.
        /// </summary>
        Login = 2,

        /// <summary>
        /// Register.
        /// </summary>
        Register = 3,

        /// <summary>
        /// Logout.
        /// </summary>
        Logout = 4,

        /// <summary>
        /// User profile.
        /// </summary>
        UserProfile = 5,

        /// <summary>
        /// User flights.
        /// </summary>
        UserFlights = 6,

        /// <summary>
        /// Notification parameters.
        /// </summary>
        ParameterNotification = 7,

        /// <summary>
        /// Parameters language.
        /// </summary>
        ParameterLanguage = 8,

        /// <summary>
        /// The user flights filter.
        /// </summary>
        UserFlightsFilter = 9,

        /// <summary>
        /// Undefined.
        /// </summary>
        Undefined = -1
    }
}
