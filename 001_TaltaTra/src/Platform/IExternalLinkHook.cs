namespace TaltaTra.Platform
{
    using System;
    using Common.Helper;

    /// <summary>
    /// External link hook.
    /// </summary>
    internal interface IExternalLinkHook
    {
        /// <summary>
        /// Occurs when open flight detail.
        /// </summary>
        event EventHandler<IntegerEventArgs> OpenFlightDetail;

        /// <summary>
        /// Occurs when filter list of flights.
        /// </summary>
        event EventHandler<IntegerEventArgs> FilterListOfFlights;

        /// <summary>
        /// Gets or sets a value indicating whether this instance are events set.
        /// </summary>
        /// <value><c>true</c> if this instance are events set; otherwise, <c>false</c>.</value>
        bool AreEventsSet { get; set; }
    }
}
