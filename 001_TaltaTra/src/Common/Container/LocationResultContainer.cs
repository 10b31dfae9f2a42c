namespace TaltaTra.Common.Container
{
    /// <summary>
    /// Location result container.
    /// </summary>
    internal class LocationResultContainer : CallBaseContainer
    {
        /// <summary>
        /// Gets or sets the original query.
        /// </summary>
        /// <value>The original query.</value>
        public string RequestedPosition { get; set; }

        /// <summary>
        /// Gets or sets the city retrieved by the system.
        /// </summary>
        /// <value>The city.</value>
        public string City { get; set; }

        /// <summary>
        /// Gets or sets the country retrieved by the system.
        /// </summary>
        /// <value>The country.</value>
        public string Country { get; set; }
    }
}
