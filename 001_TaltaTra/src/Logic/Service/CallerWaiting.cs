/*
 * Describes one pending service call (kind, language, whether it downloads or uploads, and its
 * parameters). Each instance gets a unique, increasing id from a static counter shared by all
 * instances.
 */
using System.Threading;
using TaltaTra.Common;

namespace TaltaTra.Logic.Service
{
    class CallerWaiting
    {
        static int currentId = 0;

        internal long Id {get; private set;}
        internal CallKind CallKind {get; set;}
        internal Common.Language Language { get; set; }
        internal object[] Parameters { get; set; }
        internal bool Download{ get; set; }

        internal CallerWaiting (CallKind callKind, Common.Language language, bool download, params object[] parameters)
        {
            // Interlocked keeps ids unique when calls are created on several threads; the first
            // call gets 1.
            Id = Interlocked.Increment(ref currentId);
            this.CallKind = callKind;
            Language = language;
            Parameters = parameters;
            Download = download;
        }
    }
}
