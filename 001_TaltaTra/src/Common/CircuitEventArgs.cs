/*
 * Event data naming one point by an identifier. The constructor fixes the latitude and longitude,
 * while Identifier stays settable afterwards.
 */
namespace TaltaTra.Common
{
    using System;

    internal class CircuitEventArgs : EventArgs
    {
        internal CircuitEventArgs(string identifier, double latitude, double longitude)
        {
            Identifier = identifier;
            Latitude = latitude;
            Longitude = longitude;
        }

        internal string Identifier { get; set; }

        internal double Latitude { get; private set; }

        internal double Longitude { get; private set; }
    }
}
