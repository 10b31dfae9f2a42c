/*
 * Shows the shared MapExtended element as an OsmSharp MapView with a tile layer and a primitives
 * layer for lines and polygons. Each new element gets a freshly built map; the previous element is
 * unsubscribed and its view disposed first. The element drives the map through request events
 * (markers, paths, circuits, zoom, state restore), which Bind subscribes and Unbind removes.
 * Native taps, marker clicks and the first layout are reported back to it. Markers are identified
 * by their view Tag strings, which both marker clicks and RemoveMarker match against.
 */
using System;
using TaltaTra.Ui.Extension;
using Xamarin.Forms.Platform.Android;
using OsmSharp.Android.UI;
using OsmSharp.Math.Geo;
using OsmSharp.UI.Map.Layers;
using System.Collections.Generic;
using Android.Graphics;
using Android.Widget;
using TaltaTra.Droid.Hook;
using OsmSharp.UI.Map;
using System.Linq;
using OsmSharp.Android.UI.Controls;
using OsmSharp.Math.Geo.Projections;
using TaltaTra.Droid.Helper;
using Size = Android.Util.Size;
using TaltaTra.Common;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MapExtended), typeof(TaltaTra.Droid.Extension.MapExtendedRenderer))]
namespace TaltaTra.Droid.Extension
{
    internal class MapExtendedRenderer : ViewRenderer<MapExtended, FrameLayout>
    {
        /// <summary>
        /// Caches decoded and resized marker bitmaps by drawable name, so repeated markers with the
        /// same picture share one Bitmap.
        /// </summary>
        Dictionary<string, Bitmap> bitmaps = new Dictionary<string, Bitmap>();
        private MapViewSurface mapViewSurface;
        private MapView mapView;
        private Map map;
        private LayerPrimitives layerPrimitives;
        /// <summary>
        /// Starts true so LayoutDisplayed is raised only after the first layout of this renderer,
        /// not on later layouts.
        /// </summary>
        private volatile Boolean firstLayoutChanged = true;

        protected override void OnElementChanged(ElementChangedEventArgs<MapExtended> e)
        {
            base.OnElementChanged(e);
            if (e == null)
                throw new ArgumentNullException(nameof(e));

            // Unsubscribing and disposing the old element's map happen before the new map is
            // built, because the fields are overwritten below.
            Unbind(e.OldElement);

            if (e.OldElement != null)
                Destroy(e.OldElement);

            // A removed element gets no new map.
            if (e.NewElement == null)
                return;

            // Native.Initialize is called before any OsmSharp map object is created.
            Native.Initialize();

            map = new Map();
            map.AddLayer(new LayerTile("http://a.tile.openstreetmap.org/{0}/{1}/{2}.png"));

            mapViewSurface = new MapViewSurface(this.Context);
            mapView = new MapView(this.Context, mapViewSurface);
            mapView.Map = map;
            mapView.MapMaxZoomLevel = 18;
            mapView.MapMinZoomLevel = 0;
            mapView.MapTilt = 0;
            
            // Initial center and zoom 6 stay in effect until the element sends a MapStateRequested
            // with saved values.
            mapView.MapCenter = new GeoCoordinate(46.927133, 8.187096);
            mapView.MapZoom = 6;
            mapView.MapAllowTilt = false;
            mapView.SetBackgroundColor(Android.Graphics.Color.White);
            mapView.MapTapEvent += MapViewTouch;
            mapView.OnAfterSetLayout += MapViewOnAfterSetLayout;

            // Paths and circuits are drawn into this WebMercator primitives layer, so ClearPaths
            // can drop them without touching markers or tiles.
            layerPrimitives = new LayerPrimitives(new WebMercator());
            map.AddLayer(layerPrimitives);

            this.SetNativeControl(mapView);
            Bind();
        }

        /// <summary>
        /// Every tap notifies the element. When user markers are allowed, the single marker tagged
        /// with UserMarkerIdentifier is created on the first tap and moved on later taps, and its
        /// position is stored as a Point with X as latitude and Y as longitude.
        /// </summary>
        private void MapViewTouch(GeoCoordinate coordinate)
        {
            Element.MapTouched(Element, null);
            if (Element.AllowUserToDefineMarker)
            {
                MapMarker userMarker = mapView.Markers.FirstOrDefault(m => m.View != null &&
                                                                           m.View.Tag != null &&
                                                                           m.View.Tag.ToString() == MapExtended.UserMarkerIdentifier);
                if (userMarker == null)
                {
                    Bitmap bitmap = MarkerBitmap(MapExtended.UserMarkerPicture);
                    userMarker = new MapMarker(Context, new GeoCoordinate(coordinate.Latitude, coordinate.Longitude), MapControlAlignmentType.TopLeft, bitmap);
                    mapView.AddMarker(userMarker);
                    userMarker.View.Tag = MapExtended.UserMarkerIdentifier;
                    userMarker.View.Click += MarkerClick;
                }
                userMarker.Location = coordinate;
                Element.UserMarkerPosition = new Xamarin.Forms.Point(coordinate.Latitude, coordinate.Longitude);
            }
        }

        private void MapViewOnAfterSetLayout()
        {
            if (firstLayoutChanged)
            {
                firstLayoutChanged = false;
                Element.LayoutDisplayed();
            }
        }

        /// <summary>
        /// Looks the picture up as a drawable by name and sizes it with 25 times
        /// DeviceHook.DensityIntern; for example, with a density of 2 the value passed is 50.
        /// </summary>
        private Bitmap MarkerBitmap(string name)
        {
            Bitmap bitmap = null;
            if (!bitmaps.ContainsKey(name))
            {
                bitmap = BitmapFactory.DecodeResource(Resources, Resources.GetIdentifier(name, "drawable", Context.PackageName));
                bitmap = bitmap.ResizedBitmap(25 * DeviceHook.DensityIntern);
                bitmaps.Add(name, bitmap);
            }
            else
            {
                bitmap = bitmaps[name];
            }
            return bitmap;
        }

        void AddMarker(object sender, PositionEventArgs position)
        {
            Bitmap bitmap = MarkerBitmap(position.Picture);
            MapMarker marker = new MapMarker(Context, new GeoCoordinate(position.Latitude, position.Longitude), MapControlAlignmentType.TopLeft, bitmap);
            mapView.AddMarker(marker);
            if (position.IsTakeOff != null)
            {
                // Tags are prefixed by flight direction: identifier "7" becomes "T-7" when
                // IsTakeOff is true and "L-7" when false, and stays "7" when IsTakeOff is null.
                // RemoveMarker and MarkerTouched use the tag exactly as stored.
                marker.View.Tag = (position.IsTakeOff == true ? "T-" : "L-") + position.Identifier;
            }
            else
            {
                marker.View.Tag = position.Identifier;
            }
            marker.View.Click += MarkerClick;
        }

        void RemoveMarker (object sender, MarkerIdentifierEventArgs e)
        {
            MapMarker marker = mapView.Markers.FirstOrDefault(m => m.View.Tag.ToString() == e.Identifier);
            if (marker != null)
            {
                mapView.RemoveMarker(marker);
            }
        }

        /// <summary>
        /// Clearing forces a redraw, whereas AddPath and AddCircuit only add primitives.
        /// </summary>
        void ClearPaths(object sender, System.EventArgs e)
        {
            layerPrimitives.Clear();
            mapViewSurface.TriggerRendering(true);
        }
        void AddPath(object sender, PathEventArgs path)
        {
            layerPrimitives.AddLine(new GeoCoordinate(path.StartLatitude, path.StartLongitude),
                new GeoCoordinate(path.EndLatitude, path.EndLongitude), 2f, TaltaTra.Ui.UiConstants.BrandMainColor.ToAndroid());
        }
        void AddCircuit(object sender, CircuitEventArgs circuit)
        {
            // Builds a rectangle of ±0.07 degrees latitude and ±0.1 degrees longitude around the
            // center, with the corners in drawing order. For a center at (46.0, 8.0), the corners
            // are (45.93, 7.9), (45.93, 8.1), (46.07, 8.1) and (46.07, 7.9).
            GeoCoordinate[] circuitSquare = new GeoCoordinate[4];
            double radiusLat = 0.07;
            double radiusLon = 0.1;
            circuitSquare[0] = new GeoCoordinate((circuit.Latitude - radiusLat), (circuit.Longitude - radiusLon));
            circuitSquare[1] = new GeoCoordinate((circuit.Latitude - radiusLat), (circuit.Longitude + radiusLon));
            circuitSquare[2] = new GeoCoordinate((circuit.Latitude + radiusLat), (circuit.Longitude + radiusLon));
            circuitSquare[3] = new GeoCoordinate((circuit.Latitude + radiusLat), (circuit.Longitude - radiusLon));
            layerPrimitives.AddPolygon(circuitSquare, TaltaTra.Ui.UiConstants.BrandMainColor.ToAndroid(), 2, false);
        }

        void ZoomToMarkers(object sender, System.EventArgs e)
        {
            mapView.ZoomToMarkers(10);
        }
        /// <summary>
        /// Only ImageButton senders with a non-empty tag raise MarkerTouched; the tag is passed as
        /// the marker identifier.
        /// </summary>
        void MarkerClick(object sender, EventArgs e)
        {
            var ctrl = sender as ImageButton;
            if (ctrl != null)
            {
                if (ctrl.Tag != null)
                {
                    String tag = ctrl.Tag.ToString();
                    if (!String.IsNullOrEmpty(tag))
                    {
                        Element.MarkerTouched(Element, new MarkerIdentifierEventArgs(tag));
                    }
                }
            }
        }

        void Bind()
        {
            Element.AddMarkerRequested += AddMarker;
            Element.AddCircuitRequested += AddCircuit;
            Element.AddPathRequested += AddPath;
            Element.ZoomToMarkersRequested += ZoomToMarkers;
            Element.ClearPathsRequested += ClearPaths;
            Element.RemoveMarkerRequested += RemoveMarker;
            Element.MapStateCallback += MapState;
            Element.MapStateRequested += MapStateInitialize;
        }
        

        void Unbind(MapExtended oldElement)
        {
            if (oldElement != null)
            {
                oldElement.AddMarkerRequested -= AddMarker;
                oldElement.AddCircuitRequested -= AddCircuit;
                oldElement.AddPathRequested -= AddPath;
                oldElement.ZoomToMarkersRequested -= ZoomToMarkers;
                oldElement.ClearPathsRequested -= ClearPaths;
                oldElement.RemoveMarkerRequested -= RemoveMarker;
                oldElement.MapStateCallback -= MapState;
                oldElement.MapStateRequested -= MapStateInitialize;
            }
        }

        /// <summary>
        /// Returns null when no map view or center exists, so callers must handle a missing state.
        /// </summary>
        MapStateEventArgs MapState()
        {
            if (mapView != null && mapView.MapCenter != null)
            {
                return new MapStateEventArgs(mapView.MapCenter.Latitude, mapView.MapCenter.Longitude, mapView.MapZoom);
            }
            return null;
        }

        /// <summary>
        /// A positive ZoomLevel is restored as-is; zero or below falls back to fitting all markers.
        /// Either way, rendering is triggered so the new view appears at once.
        /// </summary>
        void MapStateInitialize(object sender,  MapStateEventArgs e)
        {
            mapView.MapCenter = new OsmSharp.Math.Geo.GeoCoordinate(e.CenterLatitude, e.CenterLongitude);
            if (e.ZoomLevel > 0)
            {
                mapView.MapZoom = e.ZoomLevel;
            }
            else 
            {
                mapView.ZoomToMarkers(10);
            }
            mapViewSurface.TriggerRendering(true);
        }

        /// <summary>
        /// The Map is detached before disposal, and the field is nulled so later calls see no view.
        /// </summary>
        void Destroy(MapExtended oldElement)
        {
            if (mapView != null)
            {
                mapView.Map = null;
                mapView.Dispose();
                mapView = null;
            }
        }
    }
}
