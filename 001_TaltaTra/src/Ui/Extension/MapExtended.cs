/*
 * Map view that draws nothing itself and acts as a message channel between shared code and
 * whatever handles the map. Shared code calls methods such as AddMarker, AddPath, RemoveMarker or
 * ZoomToMarkers, which wrap their arguments in an event-args object and invoke the matching
 * Requested handler. Touch and layout reports come in through MarkerTouched, MapTouched and
 * LayoutDisplayed. Map state flows both ways: MapState() reads it through a callback, and
 * MapState(e) hands one to a handler. Every call is silently dropped while its handler or callback
 * is unassigned.
 */
using TaltaTra.Common;
using System;
using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    internal class MapExtended : View
    {
        internal delegate void LayoutDisplayedDelegate();

        public const string UserMarkerIdentifier = "UserMarker";
        public const string UserMarkerPicture = "location_red";

        internal MapExtended()
        {
        }

        internal LayoutDisplayedDelegate LayoutDisplayedCallback { get; set; }

        /// <summary>
        /// Each Requested member is a plain delegate property rather than an event, so assigning
        /// one replaces any earlier handler instead of adding to it.
        /// </summary>
        internal EventHandler<PositionEventArgs> AddMarkerRequested { get; set; }
        internal EventHandler<PathEventArgs> AddPathRequested { get; set; }
        internal EventHandler<CircuitEventArgs> AddCircuitRequested { get; set; }
        internal EventHandler<EventArgs> MapTouchRequested { get; set; }
        internal EventHandler<MarkerIdentifierEventArgs> MarkerTouchRequested { get; set; }
        internal EventHandler<EventArgs> ZoomToMarkersRequested { get; set; }
        internal EventHandler<MarkerIdentifierEventArgs> RemoveMarkerRequested { get; set; }
        internal EventHandler<EventArgs> ClearPathsRequested { get; set; }
        internal EventHandler<MapStateEventArgs> MapStateRequested { get; set; }
        internal EventHandler<EventArgs> LayoutDisplayedRequested { get; set; }

        private bool allowUserToDefineMarker;
        /// <summary>
        /// Raises a property-changed notification on every set, even when the value is unchanged.
        /// </summary>
        public bool AllowUserToDefineMarker
        {
            get { return allowUserToDefineMarker; }
            set { allowUserToDefineMarker = value; OnPropertyChanged("AllowUserToDefineMarker"); }
        }

        private Point? userMarkerPosition;
        /// <summary>
        /// Nullable, so clearing it to null also raises a property-changed notification.
        /// </summary>
        public Point? UserMarkerPosition
        {
            get { return userMarkerPosition; }
            set { userMarkerPosition = value; OnPropertyChanged("UserMarkerPosition"); }
        }

        /// <summary>
        /// Pull-style source of map state, read by the parameterless MapState overload.
        /// </summary>
        internal MapStateDelegate MapStateCallback { get; set; }

        internal delegate MapStateEventArgs MapStateDelegate();

        /// <summary>
        /// Returns null when no callback is assigned, so callers must handle a missing state.
        /// </summary>
        internal MapStateEventArgs MapState()
        {
            if (MapStateCallback != null)
            {
                return MapStateCallback();
            }
            return null;
        }

        /// <summary>
        /// Push-style overload: hands the caller's object to the handler unchanged, including null.
        /// </summary>
        internal void MapState(MapStateEventArgs e)
        {
            if (MapStateRequested != null)
            {
                MapStateRequested(this, e);
            }
        }

        /// <summary>
        /// Sends a new, empty EventArgs on each call.
        /// </summary>
        internal void ZoomToMarkers()
        {
            if (ZoomToMarkersRequested != null)
            {
                ZoomToMarkersRequested(this, new EventArgs());
            }
        }

        /// <summary>
        /// Packs all five arguments into one PositionEventArgs; isTakeOff is nullable, so a marker
        /// can leave it unset.
        /// </summary>
        internal void AddMarker(double latitude, double longitude, string picture, bool? isTakeOff, string identifier)
        {
            if (AddMarkerRequested != null)
            {
                AddMarkerRequested(this, new PositionEventArgs(latitude, longitude, picture, isTakeOff, identifier));
            }
        }

        /// <summary>
        /// The tag travels in a MarkerIdentifierEventArgs, the same argument type used for marker
        /// touches.
        /// </summary>
        internal void RemoveMarker(string tag)
        {
            if (RemoveMarkerRequested != null)
            {
                RemoveMarkerRequested(this, new MarkerIdentifierEventArgs(tag));
            }
        }

        internal void ClearPaths()
        {
            if (ClearPathsRequested != null)
            {
                ClearPathsRequested(this, new EventArgs());
            }
        }

        /// <summary>
        /// Identifier comes first, then the start and end points as latitude-longitude pairs.
        /// </summary>
        internal void AddPath(string identifier, double startLatitude, double startLongitude, double endLatitude, double endLongitude)
        {
            if (AddPathRequested != null)
            {
                AddPathRequested(this, new PathEventArgs(identifier, startLatitude, startLongitude, endLatitude, endLongitude));
            }
        }

        internal void AddCircuit(string identifier, double latitude, double longitude)
        {
            if (AddCircuitRequested != null)
            {
                AddCircuitRequested(this, new CircuitEventArgs(identifier, latitude, longitude));
            }
        }

        /// <summary>
        /// Forwards the incoming args but replaces the sender with this map, so handlers see the
        /// map view as sender.
        /// </summary>
        internal void MarkerTouched(object sender, MarkerIdentifierEventArgs e)
        {
            if (MarkerTouchRequested != null)
            {
                MarkerTouchRequested(this, e);
            }
        }

        /// <summary>
        /// Likewise ignores the original sender and passes this map instead.
        /// </summary>
        internal void MapTouched(object sender, EventArgs e)
        {
            if (MapTouchRequested != null)
            {
                MapTouchRequested(this, e);
            }
        }

        /// <summary>
        /// Reports layout completion through the assigned callback, which takes no arguments.
        /// </summary>
        internal void LayoutDisplayed()
        {
            if (LayoutDisplayedCallback != null)
            {
                LayoutDisplayedCallback();
            }
        }
    }
}
