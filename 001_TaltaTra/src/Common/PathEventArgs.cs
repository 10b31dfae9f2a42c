/*
 * Event data for a path between two points: an identifier plus start and end coordinates.
 */
namespace TaltaTra.Common
{
    using System;

    internal class PathEventArgs : EventArgs
    {
        /// <summary>
        /// Each point's parameters come latitude first, then longitude. The coordinates cannot
        /// change afterwards, though Identifier can.
        /// </summary>
        internal PathEventArgs(string identifier, double startLatitude, double startLongitude, double endLatitude, double endLongitude)
        {
            Identifier = identifier;
            StartLatitude = startLatitude;
            StartLongitude = startLongitude;
            EndLatitude = endLatitude;
            EndLongitude = endLongitude;
        }

        internal string Identifier { get; set; }

        internal double StartLatitude { get; private set; }

        internal double StartLongitude { get; private set; }

        internal double EndLatitude { get; private set; }

        internal double EndLongitude { get; private set; }
    }
}
