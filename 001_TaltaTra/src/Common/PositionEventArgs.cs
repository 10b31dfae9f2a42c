/*
 * Event data for one positioned marker: coordinates, a picture name, an identifier and a takeoff
 * flag, all fixed by the constructor.
 */
namespace TaltaTra.Common
{
    using System;

    internal class PositionEventArgs : EventArgs
    {
        internal PositionEventArgs(double latitude, double longitude, string picture, bool? isTakeOff, string identifier)
        {
            Latitude = latitude;
            Longitude = longitude;
            IsTakeOff = isTakeOff;
            Picture = picture;
            Identifier = identifier;
        }

        internal string Identifier { get; private set; }

        /// <summary>
        /// A nullable bool, so a missing value stays distinct from both true and false.
        /// </summary>
        internal bool? IsTakeOff { get; private set; }

        internal string Picture { get; private set; }

        internal double Latitude { get; private set; }

        internal double Longitude { get; private set; }
    }
}
