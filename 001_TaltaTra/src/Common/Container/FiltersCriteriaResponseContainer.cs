/*
 * Three lookups from integer keys to names, one each for aircraft kinds, flight kinds and
 * companies.
 */
namespace TaltaTra.Common.Container
{
    using System.Collections.Generic;

    internal class FiltersCriteriaResponseContainer
    {
        public IDictionary<int, string> AllAircraftKinds { get; set; }

        public IDictionary<int, string> AllFlightKinds { get; set; }
        
        public IDictionary<int, string> AllCompanies { get; set; }
    }
}
