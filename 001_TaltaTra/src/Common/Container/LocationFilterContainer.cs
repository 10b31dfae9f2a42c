namespace TaltaTra.Common.Container
{
    /// <summary>
    /// Location filter container.
    /// </summary>
    internal class LocationFilterContainer
    {

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>The latitude.</value>
        public double? Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>The longitude.</value>
        public double? Longitude { get; set; }

        /// <summary>
        /// Gets or sets the radius in kilometer.
        /// </summary>
        /// <value>The radius in kilometer.</value>
        public double? RadiusInKilometer { get; set; }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>The city.</value>
        public string City { get; set; }
    }
}
