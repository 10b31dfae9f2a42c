/*
 * Event data wrapping one Uri, which is fixed by the constructor and read-only afterwards.
 */
namespace TaltaTra.Common
{
    using System;
    
    internal class UriEventArgs : EventArgs
    {
        internal UriEventArgs(Uri value)
        {
            Value = value;
        }

        internal Uri Value { get; private set; }
    }
}
