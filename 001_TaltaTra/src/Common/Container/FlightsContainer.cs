namespace TaltaTra.Common.Container
{
    using System.Collections.Generic;

    /// <summary>
    /// Flights container.
    /// </summary>
    internal class FlightsContainer : CallBaseContainer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaltaTra.Common.Container.FlightsContainer"/> class.
        /// </summary>
        public FlightsContainer()
        {
            // Starting with an empty list lets callers iterate Flights without a null check when
            // the response holds no flights.
            this.Flights = new List<FlightContainer>();
        }

        /// <summary>
        /// Gets or sets the flights.
        /// </summary>
        /// <value>The flights.</value>
        public IList<FlightContainer> Flights { get; set; }
    }
}
