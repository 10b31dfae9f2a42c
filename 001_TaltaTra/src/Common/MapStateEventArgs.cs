/*
 * Carries a map's center and zoom level, plus a selected identifier that is set after
 * construction. Only ZoomLevel is fixed once the object is built.
 */
namespace TaltaTra.Common
{
    internal class MapStateEventArgs
    {
        internal MapStateEventArgs(double centerLatitude, double centerLongitude, float zoomLevel)
        {
            CenterLatitude = centerLatitude;
            CenterLongitude = centerLongitude;
            ZoomLevel = zoomLevel;
        }

        internal string SelectedIdentifier { get; set; }

        internal double CenterLatitude { get; set; }

        internal double CenterLongitude { get; set; }

        internal float ZoomLevel { get; private set; }
    }
}
