// Stands in for the Android renderers the app depends on: what the Forms page, navigation, master-detail
// and carousel renderers do to the page tree (platform flag, layout, Appearing/Disappearing), and the
// duties of the head's own renderers, MapExtendedRenderer (markers, state, taps),
// CarouselPageExtendedRenderer (page changes, swipes) and LoginFacebookPageRenderer (the sign-in).
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaTra.Common;
using TaltaTra.Ui;
using TaltaTra.Ui.Extension;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TaltaTra.Phone
{
    /// <summary>
    /// A marker on a map; its tag is the identifier with "T-" (take-off) or "L-" (landing) in front.
    /// </summary>
    public sealed class Marker
    {
        public string Tag { get; internal set; }
        public double Latitude { get; internal set; }
        public double Longitude { get; internal set; }
    }

    /// <summary>
    /// The native map of one MapExtended: what it was asked to draw, and the user's taps.
    /// </summary>
    public sealed class MapView
    {
        private readonly List<Marker> markers = new List<Marker>();

        internal MapView(MapExtended element)
        {
            Element = element;
            CenterLatitude = 46.927133;
            CenterLongitude = 8.187096;
            Zoom = 6;
            element.AddMarkerRequested += AddMarker;
            element.RemoveMarkerRequested += RemoveMarker;
            element.MapStateCallback += MapState;
            element.MapStateRequested += MapStateInitialize;
        }

        internal MapExtended Element { get; private set; }

        public IReadOnlyList<Marker> Markers
        {
            get { lock (markers) return markers.ToList(); }
        }

        public double CenterLatitude { get; private set; }

        public double CenterLongitude { get; private set; }

        public float Zoom { get; private set; }

        /// <summary>True once the map was laid out on screen (LayoutDisplayed was called).</summary>
        public bool IsDisplayed { get; internal set; }

        /// <summary>
        /// Taps the marker with this tag ("T-12"), or the first whose tag ends with "-" + identifier.
        /// </summary>
        public void TapMarker(string identifier)
        {
            Phone.Run(() =>
            {
                var marker = Markers.FirstOrDefault(m => m.Tag == identifier) ?? Markers.FirstOrDefault(m => m.Tag.EndsWith("-" + identifier, StringComparison.Ordinal));
                if (marker == null)
                {
                    throw new InvalidOperationException("No marker " + identifier + " on the map.");
                }
                Element.MarkerTouched(Element, new MarkerIdentifierEventArgs(marker.Tag));
            });
        }

        /// <summary>
        /// Taps the map off the markers.
        /// </summary>
        public void TapMap()
        {
            Phone.Run(() => Element.MapTouched(Element, null));
        }

        /// <summary>
        /// Pans the map so that this position is at its centre.
        /// </summary>
        public void MoveTo(double latitude, double longitude)
        {
            Phone.Run(() =>
            {
                CenterLatitude = latitude;
                CenterLongitude = longitude;
            });
        }

        internal void Unbind()
        {
            Element.AddMarkerRequested -= AddMarker;
            Element.RemoveMarkerRequested -= RemoveMarker;
            Element.MapStateCallback -= MapState;
            Element.MapStateRequested -= MapStateInitialize;
        }

        private void AddMarker(object sender, PositionEventArgs e)
        {
            var tag = e.IsTakeOff == null ? e.Identifier : (e.IsTakeOff == true ? "T-" : "L-") + e.Identifier;
            lock (markers)
            {
                markers.Add(new Marker { Tag = tag, Latitude = e.Latitude, Longitude = e.Longitude });
            }
        }

        private void RemoveMarker(object sender, MarkerIdentifierEventArgs e)
        {
            lock (markers)
            {
                var marker = markers.FirstOrDefault(m => m.Tag == e.Identifier);
                if (marker != null)
                {
                    markers.Remove(marker);
                }
            }
        }

        private MapStateEventArgs MapState()
        {
            return new MapStateEventArgs(CenterLatitude, CenterLongitude, Zoom);
        }

        private void MapStateInitialize(object sender, MapStateEventArgs e)
        {
            CenterLatitude = e.CenterLatitude;
            CenterLongitude = e.CenterLongitude;
            if (e.ZoomLevel > 0)
            {
                Zoom = e.ZoomLevel;
            }
        }
    }

    /// <summary>
    /// The renderers of one loaded app. Sync runs on the main thread after the app's code has run
    /// (and at once on a push or pop), and brings the "native" side in line with the page tree.
    /// </summary>
    internal sealed class Renderers
    {
        private readonly Application app;
        private readonly LoginAccountHook login;
        private readonly List<MapView> maps = new List<MapView>();
        private readonly HashSet<Element> known = new HashSet<Element>();
        private List<Page> shown = new List<Page>();
        private bool syncing;
        private bool again;

        internal Renderers(Application app, LoginAccountHook login)
        {
            this.app = app;
            this.login = login;
            app.ModalPushed += (sender, e) => Sync();
            app.ModalPopped += (sender, e) => Sync();
        }

        internal Application App
        {
            get { return app; }
        }

        internal IReadOnlyList<MapView> Maps
        {
            get { return maps.ToList(); }
        }

        /// <summary>
        /// The page on top: the last modal page, or the main page.
        /// </summary>
        internal Page Root
        {
            get { return app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage; }
        }

        /// <summary>
        /// The pages on screen, parents first: Android shows the master and the detail of a
        /// MasterDetailPage, and the current page of a navigation or multi page.
        /// </summary>
        internal static void Visible(Page page, List<Page> pages)
        {
            if (page == null)
            {
                return;
            }
            pages.Add(page);
            var masterDetail = page as MasterDetailPage;
            if (masterDetail != null)
            {
                Visible(masterDetail.Master, pages);
                Visible(masterDetail.Detail, pages);
            }
            else if (page is IPageContainer<Page>)
            {
                Visible(((IPageContainer<Page>)page).CurrentPage, pages);
            }
        }

        internal void Sync()
        {
            if (syncing)
            {
                again = true;
                return;
            }
            syncing = true;
            try
            {
                do
                {
                    again = false;
                    SyncOnce();
                }
                while (again);
            }
            finally
            {
                syncing = false;
            }
        }

        private void SyncOnce()
        {
            if (app.MainPage == null)
            {
                return;
            }
            var roots = new List<Page> { app.MainPage };
            roots.AddRange(app.NavigationProxy.ModalStack);
            var elements = new List<Element>();
            foreach (var root in roots)
            {
                Walk(root, elements);
            }

            // A renderer exists for every element: the platform flag is set leaves first, so that
            // each layout finds its children ready.
            foreach (var element in elements)
            {
                var visual = element as VisualElement;
                if (visual != null && !visual.IsPlatformEnabled)
                {
                    visual.IsPlatformEnabled = true;
                }
                if (known.Add(element))
                {
                    Attach(element);
                }
            }
            foreach (var root in roots)
            {
                LayOut(root);
            }
            foreach (var page in elements.OfType<Page>().Reverse())
            {
                // A page pushed later is laid out on the whole screen, as a navigation renderer does.
                if (page.Width < 0)
                {
                    page.Layout(new Rectangle(0, 0, Phone.Width, Phone.Height));
                }
            }

            var visible = new List<Page>();
            Visible(Root, visible);
            foreach (var page in shown.Where(p => !visible.Contains(p)))
            {
                page.SendDisappearing();
            }
            shown = visible;
            foreach (var page in visible)
            {
                page.SendAppearing();
            }

            var current = elements.OfType<MapExtended>().ToList();
            foreach (var map in maps.Where(m => !current.Contains(m.Element)).ToList())
            {
                map.Unbind();
                maps.Remove(map);
            }
            foreach (var element in current.Where(e => maps.All(m => m.Element != e)))
            {
                maps.Add(new MapView(element));
            }
            foreach (var map in maps.Where(m => !m.IsDisplayed && IsOnScreen(m.Element, visible)).ToList())
            {
                map.IsDisplayed = true;
                map.Element.LayoutDisplayed();
            }
        }

        private static void Walk(Element element, List<Element> elements)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Walk(child, elements);
            }
            elements.Add(element);
        }

        /// <summary>
        /// Sees a new element: navigation pages report their pushes and pops at once, a carousel
        /// reports its page changes to the element as CarouselPageExtendedRenderer does, and a
        /// Facebook login page starts the sign-in.
        /// </summary>
        private void Attach(Element element)
        {
            var navigation = element as NavigationPage;
            if (navigation != null)
            {
                navigation.Pushed += (sender, e) => Sync();
                navigation.Popped += (sender, e) => Sync();
                navigation.PoppedToRoot += (sender, e) => Sync();
            }
            var carousel = element as CarouselPageExtended;
            if (carousel != null)
            {
                var position = 0;
                carousel.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "CurrentPage")
                    {
                        // The pager keeps its position when its current page goes away.
                        var index = carousel.Children.IndexOf(carousel.CurrentPage);
                        position = index >= 0 ? index : Math.Max(0, Math.Min(position, carousel.Children.Count - 1));
                        carousel.OnPageChanged(position);
                    }
                };
            }
            if (element is LoginFacebookPage)
            {
                Device.BeginInvokeOnMainThread(login.SignIn);
            }
        }

        /// <summary>
        /// Lays a root page out on the 360x640 screen; a MasterDetailPage first gets the bounds of
        /// its drawer and of its detail, as its renderer gives them.
        /// </summary>
        private static void LayOut(Page root)
        {
            var masterDetail = root as MasterDetailPage;
            if (masterDetail != null)
            {
                var controller = (IMasterDetailPageController)masterDetail;
                controller.MasterBounds = new Rectangle(0, 0, Phone.Width - 56, Phone.Height);
                controller.DetailBounds = new Rectangle(0, 0, Phone.Width, Phone.Height);
            }
            root.Layout(new Rectangle(0, 0, Phone.Width, Phone.Height));
        }

        private static bool IsOnScreen(VisualElement element, List<Page> visible)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                var visual = e as VisualElement;
                if (visual != null && !visual.IsVisible)
                {
                    return false;
                }
                if (e is Page)
                {
                    return visible.Contains((Page)e);
                }
            }
            return false;
        }
    }
}
