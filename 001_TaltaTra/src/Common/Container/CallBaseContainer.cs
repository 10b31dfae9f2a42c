/*
 * Base class for call results, carrying lists of errors and warnings.
 */
namespace TaltaTra.Common.Container
{
    using System.Collections.Generic;

    internal class CallBaseContainer
    {
        /// <summary>
        /// Both lists start empty, so a result with no problems has empty lists rather than null.
        /// </summary>
        internal CallBaseContainer()
        {
            Errors = new List<CallErrorContainer>();
            Warnings = new List<CallWarningContainer>();
        }

        public IList<CallErrorContainer> Errors { get; private set; }

        public IList<CallWarningContainer> Warnings { get; private set; }
    }
}
