namespace TaltaTra.Common.Container
{
    using System.Collections.Generic;

    /// <summary>
    /// Countries result container.
    /// </summary>
    internal class CountriesResultContainer : CallBaseContainer
    {
        /// <summary>
        /// Gets or sets all countries.
        /// </summary>
        /// <value>All countries.</value>
        public IDictionary<string, string> AllCountries { get; set; }
    }
}
