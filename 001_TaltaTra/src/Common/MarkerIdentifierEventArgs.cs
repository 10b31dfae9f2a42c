/*
 * Event data passing a single marker identifier, which handlers may still reassign.
 */
namespace TaltaTra.Common
{
    using System;

    internal class MarkerIdentifierEventArgs : EventArgs
    {
        internal MarkerIdentifierEventArgs(string identifier)
        {
            Identifier = identifier;
        }

        internal string Identifier { get; set; }
    }
}
