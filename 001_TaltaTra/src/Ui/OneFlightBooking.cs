/*
 * Shows one flight booking, fetched by its identifier, on a modal page that stacks an information
 * grid, a map of the route, and either a pilot panel or a company panel. The constructor builds
 * every view with bindings against empty containers. Each appearance either queues an API request
 * through pageBase or, once a booking has been accepted, redraws it from memory. A successful
 * reply stores the booking in flightBookingDetail, and LoadFlightBooking then rebinds the panels,
 * shows the optional info icons and draws markers and a path. The map is centred only when both
 * its layout and the booking are there.
 */
using FFImageLoading.Forms;
using TaltaTra.Common;
using TaltaTra.Common.Container;
using TaltaTra.Helpers;
using TaltaTra.Logic;
using TaltaTra.Logic.Service;
using TaltaTra.Platform;
using TaltaTra.Resources;
using TaltaTra.Ui.Default;
using TaltaTra.Ui.Extension;
using TaltaTra.Ui.Helper;
using TaltaTra.Ui.Navigation;
using System;
using Xamarin.Forms;

namespace TaltaTra.Ui
{
    /// <summary>
    /// Page to display a flight booking.
    /// </summary>
    /// <seealso cref="TaltaTra.Ui.Extension.ContentPageExtended" />
    /// <seealso cref="TaltaTra.Logic.Service.IApiCallerDone" />
    internal class OneFlightBooking : ContentPageExtended, IApiCallerDone
    {
        /// <summary>
        /// The text height
        /// </summary>
        private static int textHeight = Device.OnPlatform(50, 50, 60);

        /// <summary>
        /// The page management
        /// </summary>
        private PageBase pageBase;

        /// <summary>
        /// The flight booking detail
        /// </summary>
        private volatile UserFlightBookingDetailResponseContainer flightBookingDetail = null;

        /// <summary>
        /// The map
        /// </summary>
        private MapExtended map;

        /// <summary>
        /// The flight information panel
        /// </summary>
        private Grid flightInformationPanel;

        /// <summary>
        /// The flight company panel
        /// </summary>
        private Grid flightCompanyPanel;

        /// <summary>
        /// The flight pilot panel
        /// </summary>
        private Grid flightPilotPanel;

        /// <summary>
        /// Is the map ready to be used?
        /// </summary>
        private volatile bool mapIsReady = false;

        /// <summary>
        /// Is the map initialized?
        /// </summary>
        private volatile bool mapIsInitialized = false;

        /// <summary>
        /// The stack description
        /// </summary>
        private StackLayoutDefault stackDescription;

        /// <summary>
        /// The flight description detail
        /// </summary>
        private ImageViewDefault descriptionDetail;

        /// <summary>
        /// The flight take off detail
        /// </summary>
        private ImageViewDefault takeOffDetail;

        /// <summary>
        /// The flight landing detail
        /// </summary>
        private ImageViewDefault landingDetail;

        /// <summary>
        /// The flight booking identifier
        /// </summary>
        private int flightBookingId = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="OneFlightBooking" /> class.
        /// </summary>
        /// <param name="flightBookingId">The flight booking identifier.</param>
        public OneFlightBooking(int flightBookingId)
        {
            AnalyticsTrackPageName = "OneFlightBooking";
            IsModal = true;
            // Kept for ApiAccessWithHttpWebRequest, which sends it on every appearance until a
            // booking has been accepted; -1 is only the field's starting value.
            this.flightBookingId = flightBookingId;
            BackgroundColor = UiConstants.DefaultBackgroundColor;
            // pageBase is built with this page, which also implements IApiCallerDone. Its waiting
            // indicator, call queue and appearing and disappearing hooks are used throughout the
            // page.
            pageBase = new PageBase(this, true);

            // Vertical stack holding, top to bottom, the information panel, the map, the pilot
            // panel and the company panel; clipping keeps children within the stack's bounds.
            StackLayout flightStack = new StackLayoutDefault()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                IsClippedToBounds = true
            };

            // Its height is set further down, after the fixed panel heights are known.
            map = new MapExtended()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill
            };
            // Readiness comes from two sources, the map's layout and the API reply. This callback
            // records the map side, and InitializeMapState centres the map only if the booking has
            // already arrived; otherwise LoadFlightBooking triggers it later.
            map.LayoutDisplayedCallback += () =>
            {
                mapIsReady = true;
                InitializeMapState();
            };
            // The information grid has twelve rows of 25 units each, so the 300 requested below is
            // exactly its total height.
            flightInformationPanel = PrepareFlightInformationPanel();
            flightInformationPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
            flightInformationPanel.VerticalOptions = LayoutOptions.Start;
            flightInformationPanel.HeightRequest = 300;
            // An empty FlightDetailContainer gives the bindings an object before any booking
            // exists; LoadFlightBooking replaces it with the fetched booking.
            flightInformationPanel.BindingContext = new FlightDetailContainer();
            flightPilotPanel = PrepareFlightPilotPanel();
            flightPilotPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
            flightPilotPanel.VerticalOptions = LayoutOptions.Start;
            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // this is 150 on iOS and 90 on the other two. The company panel requests the same
            // heights.
            flightPilotPanel.HeightRequest = Device.OnPlatform(150, 90, 90);
            flightPilotPanel.BindingContext = new FlightDetailContainer();
            flightCompanyPanel = PrepareFlightCompanyPanel();
            flightCompanyPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
            flightCompanyPanel.VerticalOptions = LayoutOptions.Start;
            flightCompanyPanel.HeightRequest = Device.OnPlatform(150, 90, 90);
            flightCompanyPanel.BindingContext = new FlightDetailContainer();
            // Hidden until LoadFlightBooking finds no usable pilot. Because it only becomes
            // visible after flightBookingDetail is set, CompanyPhoneClicked and
            // CompanyWebsiteClicked cannot run against a missing booking.
            flightCompanyPanel.IsVisible = false;
            // The map gets the device height divided by Density, minus the two fixed panels. Pilot
            // and company panels request equal heights, so subtracting the company panel covers
            // whichever one is shown. Example on Android: 1920 divided by 3 gives 640, and 640 -
            // 90 - 300 leaves 250 for the map.
            map.HeightRequest = (UiHelper.DeviceHeight / UiHelper.Density) - flightCompanyPanel.HeightRequest - flightInformationPanel.HeightRequest;

            // The order of Children sets the on-screen order, and the map height above assumes
            // exactly these four children.
            flightStack.Children.Add(flightInformationPanel);
            flightStack.Children.Add(map);
            flightStack.Children.Add(flightPilotPanel);
            flightStack.Children.Add(flightCompanyPanel);
            // At construction flightBookingDetail is still null, so PreparePanel always receives
            // true here.
            Content = pageBase.PreparePanel(flightStack, flightBookingDetail == null);
            // Clears the shared navigation page's toolbar; AppearedHook repeats this on every
            // appearance.
            DisplayToolbars();
        }

        /// <summary>
        /// Prepares the flight information panel.
        /// </summary>
        /// <returns>The panel.</returns>
        internal Grid PrepareFlightInformationPanel()
        {
            // Twelve rows and four columns of label pairs. Several rows hold two stacks, one
            // aligned Start and one End, so that they sit at the left and right of the same row.
            Grid panel = new GridDefault()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = UiConstants.DefaultListItemBackgroundColor,
            };

            // All twelve rows are 25 units high, 300 in total, which the constructor requests as
            // the panel height. Adding or resizing a row here also means changing that request and
            // therefore the map height derived from it.
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            // Columns 0 and 1 are fixed at 25 and 50 units, and the rest is split 70:30 between
            // columns 2 and 3. Example: with 375 units of width, 300 remain, giving 210 and 90.
            panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(25, GridUnitType.Absolute) });
            panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
            panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70, GridUnitType.Star) });
            panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30, GridUnitType.Star) });

            // Headers use the label style with fixed resource text; values use the list-item
            // style, bold or italic, with a binding.
            var flightBookingStatusHeader = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightBookingStatusHeader.Label.FontSize = UiConstants.DefaultLabelTextSize;
            flightBookingStatusHeader.Label.TextColor = UiConstants.DefaultLabelTextColor;
            flightBookingStatusHeader.Label.HorizontalTextAlignment = TextAlignment.End;
            flightBookingStatusHeader.Label.VerticalTextAlignment = TextAlignment.End;
            flightBookingStatusHeader.Label.Text = GlobalResources.LabelFlightStatus;

            var flightBookingStatus = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightBookingStatus.Label.FontSize = UiConstants.DefaultSmallTextSize;
            flightBookingStatus.Label.TextColor = UiConstants.DefaultListItemTextColor;
            flightBookingStatus.Label.HorizontalTextAlignment = TextAlignment.Start;
            flightBookingStatus.Label.VerticalTextAlignment = TextAlignment.Start;
            flightBookingStatus.Label.FontAttributes = FontAttributes.Bold;
            // FlightBookingStatus, PriceText and NumberOfSeatsFormatted are read from the booking
            // itself; every other value in this grid is read through its FlightDetail.
            flightBookingStatus.Label.SetBinding(Label.TextProperty, "FlightBookingStatus");

            var flightBookingStatusPanel = new StackLayoutDefault() { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            flightBookingStatusPanel.Children.Add(flightBookingStatusHeader);
            flightBookingStatusPanel.Children.Add(flightBookingStatus);
            // Children.Add takes left, right, top and bottom with exclusive ends, so this spans
            // columns 0 to 3 of row 0 only.
            panel.Children.Add(flightBookingStatusPanel, 0, 4, 0, 1);

            var flightPriceHeader = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightPriceHeader.Label.FontSize = UiConstants.DefaultLabelTextSize;
            flightPriceHeader.Label.TextColor = UiConstants.DefaultLabelTextColor;
            flightPriceHeader.Label.HorizontalTextAlignment = TextAlignment.End;
            flightPriceHeader.Label.VerticalTextAlignment = TextAlignment.End;
            flightPriceHeader.Label.Text = GlobalResources.LabelPriceBySeat;

            var flightPrice = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightPrice.Label.FontSize = UiConstants.DefaultSmallTextSize;
            flightPrice.Label.TextColor = UiConstants.DefaultListItemTextColor;
            flightPrice.Label.HorizontalTextAlignment = TextAlignment.End;
            flightPrice.Label.VerticalTextAlignment = TextAlignment.Start;
            flightPrice.Label.FontAttributes = FontAttributes.Bold;
            flightPrice.Label.SetBinding(Label.TextProperty, "PriceText");

            // End alignment puts the price and its header at the right of row 1, while the status
            // sits left in row 0.
            var flightPricePanel = new StackLayoutDefault() { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            flightPricePanel.Children.Add(flightPriceHeader);
            flightPricePanel.Children.Add(flightPrice);
            panel.Children.Add(flightPricePanel, 0, 4, 1, 2);

            var flightAircraftImage = new CachedImageViewDefault() { Padding = new Thickness(0) };
            // The image view wraps FFImageLoading's CachedImage, so the binding must target
            // CachedImage.SourceProperty rather than Image.SourceProperty.
            flightAircraftImage.Image.SetBinding(CachedImage.SourceProperty, "FlightDetail.AircraftImageForList");
            // The aircraft image fills columns 0 and 1 (75 units wide) over rows 2 and 3 (50 units
            // high).
            panel.Children.Add(flightAircraftImage, 0, 2, 2, 4);

            var flightAircraftIdentifier = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightAircraftIdentifier.Label.FontSize = UiConstants.DefaultSmallTextSize;
            flightAircraftIdentifier.Label.TextColor = UiConstants.DefaultListItemTextColor;
            flightAircraftIdentifier.Label.HorizontalTextAlignment = TextAlignment.Start;
            flightAircraftIdentifier.Label.VerticalTextAlignment = TextAlignment.End;
            flightAircraftIdentifier.Label.FontAttributes = FontAttributes.Italic;
            flightAircraftIdentifier.Label.SetBinding(Label.TextProperty, "FlightDetail.AircraftIdentifier");
            // Identifier and model stack in columns 2 and 3 beside the image. End and Start
            // vertical alignment pull them toward the border between rows 2 and 3.
            panel.Children.Add(flightAircraftIdentifier, 2, 4, 2, 3);

            var flightAircraftModel = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightAircraftModel.Label.FontSize = UiConstants.DefaultSmallTextSize;
            flightAircraftModel.Label.TextColor = UiConstants.DefaultListItemTextColor;
            flightAircraftModel.Label.HorizontalTextAlignment = TextAlignment.Start;
            flightAircraftModel.Label.VerticalTextAlignment = TextAlignment.Start;
            flightAircraftModel.Label.FontAttributes = FontAttributes.Italic;
            flightAircraftModel.Label.SetBinding(Label.TextProperty, "FlightDetail.AircraftModel");
            panel.Children.Add(flightAircraftModel, 2, 4, 3, 4);

            var flightsBookedHeader = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightsBookedHeader.Label.FontSize = UiConstants.DefaultLabelTextSize;
            flightsBookedHeader.Label.TextColor = UiConstants.DefaultLabelTextColor;
            flightsBookedHeader.Label.HorizontalTextAlignment = TextAlignment.End;
            flightsBookedHeader.Label.VerticalTextAlignment = TextAlignment.End;
            flightsBookedHeader.Label.Text = GlobalResources.LabelNumberBookedSeats;
            // Shares row 3 with the aircraft model: the model is left-aligned from column 2, and
            // this header is right-aligned across the whole row.
            panel.Children.Add(flightsBookedHeader, 0, 4, 3, 4);

            var flightsBooked = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightsBooked.Label.FontSize = UiConstants.DefaultSmallTextSize;
            flightsBooked.Label.TextColor = UiConstants.DefaultListItemTextColor;
            flightsBooked.Label.HorizontalTextAlignment = TextAlignment.End;
            flightsBooked.Label.VerticalTextAlignment = TextAlignment.Center;
            flightsBooked.Label.FontAttributes = FontAttributes.Italic;
            // The seat count sits right-aligned in row 4, under its header in row 3, and shares
            // row 4 with the left-aligned flight kind stack.
            flightsBooked.Label.SetBinding(Label.TextProperty, "NumberOfSeatsFormatted");
            StackLayoutDefault flightsBookedPanel = new StackLayoutDefault() { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            flightsBookedPanel.Children.Add(flightsBooked);
            panel.Children.Add(flightsBookedPanel, 0, 4, 4, 5);

            var flightKindHeader = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightKindHeader.Label.FontSize = UiConstants.DefaultLabelTextSize;
            flightKindHeader.Label.TextColor = UiConstants.DefaultLabelTextColor;
            flightKindHeader.Label.HorizontalTextAlignment = TextAlignment.Start;
            flightKindHeader.Label.VerticalTextAlignment = TextAlignment.End;
            flightKindHeader.Label.Text = GlobalResources.LabelKindOfFlights;

            var flightKind = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightKind.Label.FontSize = UiConstants.DefaultSmallTextSize;
            flightKind.Label.TextColor = UiConstants.DefaultListItemTextColor;
            flightKind.Label.HorizontalTextAlignment = TextAlignment.Center;
            flightKind.Label.VerticalTextAlignment = TextAlignment.End;
            flightKind.Label.FontAttributes = FontAttributes.Italic;
            flightKind.Label.SetBinding(Label.TextProperty, "FlightDetail.FlightKind");
            StackLayoutDefault flightKindPanel = new StackLayoutDefault() { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            flightKindPanel.Children.Add(flightKindHeader);
            flightKindPanel.Children.Add(flightKind);
            panel.Children.Add(flightKindPanel, 0, 4, 4, 5);

            // Rows 5 to 8 form two pairs. An icon in column 0 sits beside a bold formatted time
            // with an info icon, and a labelled date is placed in the row below.
            var takeOff = new ImageViewDefault() { Padding = new Thickness(5) };
            takeOff.Image.Aspect = Aspect.AspectFit;
            takeOff.Image.SetBinding(Image.SourceProperty, "FlightDetail.ImageForTakeOff");
            panel.Children.Add(takeOff, 0, 1, 5, 6);

            var takeOffDateHeader = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            takeOffDateHeader.Label.FontSize = UiConstants.DefaultSmallTextSize;
            takeOffDateHeader.Label.TextColor = UiConstants.DefaultListItemTextColor;
            takeOffDateHeader.Label.HorizontalTextAlignment = TextAlignment.Start;
            takeOffDateHeader.Label.VerticalTextAlignment = TextAlignment.Center;
            takeOffDateHeader.Label.FontAttributes = FontAttributes.Bold;
            takeOffDateHeader.Label.SetBinding(Label.TextProperty, "FlightDetail.StartFormatted");
            // Starts hidden. LoadFlightBooking shows it only when the take-off location has
            // non-empty Detail, so TakeOffDetailClicked always finds a booking and text to show.
            takeOffDetail = new ImageViewDefault() { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, WidthRequest = 20, HeightRequest = 20, Padding = 2, IsVisible = false };
            takeOffDetail.Image.Source = PlatformHelper.Picture("info_black");
            // A tap on the small icon opens an alert with the take-off location's Detail.
            TapGestureRecognizer takeOffDetailIconTapRecognizer = new TapGestureRecognizer();
            takeOffDetailIconTapRecognizer.Tapped += TakeOffDetailClicked;
            takeOffDetail.GestureRecognizers.Add(takeOffDetailIconTapRecognizer);
            var takeOffDateHeaderPanel = new StackLayoutDefault() { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            takeOffDateHeaderPanel.Children.Add(takeOffDateHeader);
            takeOffDateHeaderPanel.Children.Add(takeOffDetail);
            // Spans columns 1 to 3, leaving column 0 of row 5 to the take-off image.
            panel.Children.Add(takeOffDateHeaderPanel, 1, 4, 5, 6);

            var takeOffDateSubHeader = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            takeOffDateSubHeader.Label.FontSize = UiConstants.DefaultLabelTextSize;
            takeOffDateSubHeader.Label.TextColor = UiConstants.DefaultLabelTextColor;
            takeOffDateSubHeader.Label.HorizontalTextAlignment = TextAlignment.Start;
            takeOffDateSubHeader.Label.VerticalTextAlignment = TextAlignment.End;
            takeOffDateSubHeader.Label.Text = GlobalResources.LabelTakeOffDate;
            var takeOffDate = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            takeOffDate.Label.FontSize = UiConstants.DefaultSmallTextSize;
            takeOffDate.Label.TextColor = UiConstants.DefaultListItemTextColor;
            takeOffDate.Label.HorizontalTextAlignment = TextAlignment.Start;
            takeOffDate.Label.VerticalTextAlignment = TextAlignment.Center;
            takeOffDate.Label.FontAttributes = FontAttributes.Italic;
            takeOffDate.Label.SetBinding(Label.TextProperty, "FlightDetail.TakeOffDate");

            var takeOffDateSubHeaderPanel = new StackLayoutDefault() { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            takeOffDateSubHeaderPanel.Children.Add(takeOffDateSubHeader);
            takeOffDateSubHeaderPanel.Children.Add(takeOffDate);
            // The date row is also indented to column 1, so both take-off rows line up beside the
            // image above them.
            panel.Children.Add(takeOffDateSubHeaderPanel, 1, 4, 6, 7);

            var landing = new ImageViewDefault() { Padding = new Thickness(5) };
            landing.Image.Aspect = Aspect.AspectFit;
            landing.Image.SetBinding(Image.SourceProperty, "FlightDetail.ImageForLanding");
            // Landing repeats the take-off layout in rows 7 and 8.
            panel.Children.Add(landing, 0, 1, 7, 8);
            var landingDateHeader = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            landingDateHeader.Label.FontSize = UiConstants.DefaultSmallTextSize;
            landingDateHeader.Label.TextColor = UiConstants.DefaultListItemTextColor;
            landingDateHeader.Label.HorizontalTextAlignment = TextAlignment.Start;
            landingDateHeader.Label.VerticalTextAlignment = TextAlignment.Center;
            landingDateHeader.Label.FontAttributes = FontAttributes.Bold;
            landingDateHeader.Label.SetBinding(Label.TextProperty, "FlightDetail.EndFormatted");

            // Follows the same rule as the take-off icon, driven by the landing location's Detail
            // text.
            landingDetail = new ImageViewDefault() { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, WidthRequest = 20, HeightRequest = 20, Padding = 2, IsVisible = false };
            landingDetail.Image.Source = PlatformHelper.Picture("info_black");
            TapGestureRecognizer landingDetailIconTapRecognizer = new TapGestureRecognizer();
            landingDetailIconTapRecognizer.Tapped += LandingDetailClicked;
            landingDetail.GestureRecognizers.Add(landingDetailIconTapRecognizer);
            var landingDateHeaderPanel = new StackLayoutDefault() { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            landingDateHeaderPanel.Children.Add(landingDateHeader);
            landingDateHeaderPanel.Children.Add(landingDetail);
            panel.Children.Add(landingDateHeaderPanel, 1, 4, 7, 8);

            var landingDateSubHeader = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            landingDateSubHeader.Label.FontSize = UiConstants.DefaultLabelTextSize;
            landingDateSubHeader.Label.TextColor = UiConstants.DefaultLabelTextColor;
            landingDateSubHeader.Label.HorizontalTextAlignment = TextAlignment.Start;
            landingDateSubHeader.Label.VerticalTextAlignment = TextAlignment.End;
            landingDateSubHeader.Label.Text = GlobalResources.LabelLandingDate;
            var landingDate = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            landingDate.Label.FontSize = UiConstants.DefaultSmallTextSize;
            landingDate.Label.TextColor = UiConstants.DefaultListItemTextColor;
            landingDate.Label.HorizontalTextAlignment = TextAlignment.Start;
            landingDate.Label.VerticalTextAlignment = TextAlignment.Center;
            landingDate.Label.FontAttributes = FontAttributes.Italic;
            landingDate.Label.SetBinding(Label.TextProperty, "FlightDetail.LandingDate");
            StackLayoutDefault landingDateSubHeaderPanel = new StackLayoutDefault() { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            landingDateSubHeaderPanel.Children.Add(landingDateSubHeader);
            landingDateSubHeaderPanel.Children.Add(landingDate);
            // Row 8 closes the landing pair; rows 9 to 11 hold the duration, meeting point and
            // description.
            panel.Children.Add(landingDateSubHeaderPanel, 1, 4, 8, 9);

            var flightTimeHeader = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightTimeHeader.Label.FontSize = UiConstants.DefaultLabelTextSize;
            flightTimeHeader.Label.TextColor = UiConstants.DefaultLabelTextColor;
            flightTimeHeader.Label.HorizontalTextAlignment = TextAlignment.Start;
            flightTimeHeader.Label.VerticalTextAlignment = TextAlignment.End;
            flightTimeHeader.Label.Text = GlobalResources.LabelFlightTime;

            var flightTime = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            flightTime.Label.FontSize = UiConstants.DefaultSmallTextSize;
            flightTime.Label.TextColor = UiConstants.DefaultListItemTextColor;
            flightTime.Label.HorizontalTextAlignment = TextAlignment.End;
            flightTime.Label.VerticalTextAlignment = TextAlignment.Center;
            flightTime.Label.FontAttributes = FontAttributes.Italic;
            flightTime.Label.SetBinding(Label.TextProperty, "FlightDetail.Duration");
            StackLayoutDefault flightTimePanel = new StackLayoutDefault() { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            flightTimePanel.Children.Add(flightTimeHeader);
            flightTimePanel.Children.Add(flightTime);

            // The flight time is right-aligned in row 9. The meeting-point header shares that row
            // on the left, and its value takes row 10 on its own.
            panel.Children.Add(flightTimePanel, 0, 4, 9, 10);

            var meetingPointHeader = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            meetingPointHeader.Label.FontSize = UiConstants.DefaultLabelTextSize;
            meetingPointHeader.Label.TextColor = UiConstants.DefaultLabelTextColor;
            meetingPointHeader.Label.HorizontalTextAlignment = TextAlignment.Start;
            meetingPointHeader.Label.VerticalTextAlignment = TextAlignment.End;
            meetingPointHeader.Label.Text = GlobalResources.MeetingLocationLabel;

            panel.Children.Add(meetingPointHeader, 0, 4, 9, 10);

            var meetingPoint = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            meetingPoint.Label.FontSize = UiConstants.DefaultSmallTextSize;
            meetingPoint.Label.TextColor = UiConstants.DefaultListItemTextColor;
            meetingPoint.Label.HorizontalTextAlignment = TextAlignment.Start;
            meetingPoint.Label.VerticalTextAlignment = TextAlignment.Center;
            meetingPoint.Label.FontAttributes = FontAttributes.Italic;
            meetingPoint.Label.SetBinding(Label.TextProperty, "FlightDetail.MeetingPoint");

            // The meeting point spans all four columns, so long text has the full width, but it is
            // still limited to one 25-unit row.
            panel.Children.Add(meetingPoint, 0, 4, 10, 11);

            var descriptionHeader = new LabelViewDefault() { Padding = UiConstants.SmallTextPadding };
            descriptionHeader.Label.FontSize = UiConstants.DefaultLabelTextSize;
            descriptionHeader.Label.TextColor = UiConstants.DefaultLabelTextColor;
            descriptionHeader.Label.HorizontalTextAlignment = TextAlignment.Start;
            descriptionHeader.Label.VerticalTextAlignment = TextAlignment.End;
            descriptionHeader.Label.Text = GlobalResources.LabelFlightDescription;

            // This icon is visible from the start, but its parent stackDescription stays hidden
            // until LoadFlightBooking finds a non-empty description. DescriptionClicked therefore
            // only runs with a loaded booking.
            descriptionDetail = new ImageViewDefault() { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, WidthRequest = 20, HeightRequest = 20, Padding = 2 };
            descriptionDetail.Image.Source = PlatformHelper.Picture("info_black");
            TapGestureRecognizer descriptionTapRecognizer = new TapGestureRecognizer();
            descriptionTapRecognizer.Tapped += DescriptionClicked;
            descriptionDetail.GestureRecognizers.Add(descriptionTapRecognizer);
            // Held in a field because LoadFlightBooking toggles the whole header-and-icon stack,
            // not only the icon.
            stackDescription = new StackLayoutDefault() { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal, IsVisible = false };
            stackDescription.Children.Add(descriptionHeader);
            stackDescription.Children.Add(descriptionDetail);
            // Row 11 is the last of the twelve rows defined above.
            panel.Children.Add(stackDescription, 0, 4, 11, 12);

            return panel;
        }

        /// <summary>
        /// Prepares the flight pilot panel.
        /// </summary>
        /// <returns>The panel.</returns>
        internal Grid PrepareFlightPilotPanel()
        {
            // Two equal star rows beside a fixed 50-unit column. With the 150-unit iOS height each
            // row is 75 units; with 90 elsewhere, each is 45.
            Grid panel = new GridDefault()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = UiConstants.DefaultListItemBackgroundColor,
            };

            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Star) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Star) });
            panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });
            panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Star) });

            // A 50 by 50 circular image to match the first column. The inner image copies the
            // outer size requests so it fills its container.
            var pilotImage = new CircleImageUrlViewDefault() { Padding = new Thickness(2), WidthRequest = 50, HeightRequest = 50, IsClippedToBounds = true };
            pilotImage.Image.BorderColor = Color.White;
            pilotImage.Image.BorderThickness = 0;
            pilotImage.Image.HeightRequest = pilotImage.HeightRequest;
            pilotImage.Image.WidthRequest = pilotImage.WidthRequest;
            pilotImage.Image.Aspect = Aspect.AspectFit;
            pilotImage.Image.HorizontalOptions = LayoutOptions.Center;
            pilotImage.Image.VerticalOptions = LayoutOptions.Center;
            // Bound through FlightDetail.Pilot. LoadFlightBooking hides this whole panel when
            // Pilot is null or PilotId is not positive.
            pilotImage.Image.SetBinding(Image.SourceProperty, "FlightDetail.Pilot.ImageForList");
            panel.Children.Add(pilotImage, 0, 1, 0, 2);

            // textHeight is 50 on iOS and Android and 60 on Windows Phone; both text rows request
            // it.
            var pilotCompleteName = new LabelViewDefault() { HeightRequest = textHeight, Padding = UiConstants.SmallTextPadding };
            pilotCompleteName.Label.FontSize = UiConstants.DefaultSmallTextSize;
            pilotCompleteName.Label.TextColor = UiConstants.DefaultListItemTextColor;
            pilotCompleteName.Label.HorizontalTextAlignment = TextAlignment.Start;
            pilotCompleteName.Label.VerticalTextAlignment = TextAlignment.End;
            pilotCompleteName.Label.FontAttributes = FontAttributes.Bold;
            pilotCompleteName.Label.SetBinding(Label.TextProperty, "FlightDetail.Pilot.CompleteName");
            panel.Children.Add(pilotCompleteName, 1, 2, 0, 1);

            // Licenses take the second row and align to its top, just under the bold name that is
            // bottom-aligned in the first row.
            var pilotLicenses = new LabelViewDefault() { HeightRequest = textHeight, Padding = UiConstants.SmallTextPadding };
            pilotLicenses.Label.FontSize = UiConstants.DefaultSmallTextSize;
            pilotLicenses.Label.TextColor = UiConstants.DefaultListItemTextColor;
            pilotLicenses.Label.HorizontalTextAlignment = TextAlignment.Start;
            pilotLicenses.Label.VerticalTextAlignment = TextAlignment.Start;
            pilotLicenses.Label.FontAttributes = FontAttributes.None;
            pilotLicenses.Label.SetBinding(Label.TextProperty, "FlightDetail.Pilot.Licenses");
            panel.Children.Add(pilotLicenses, 1, 2, 1, 2);

            return panel;
        }

        /// <summary>
        /// Prepares the flight company panel.
        /// </summary>
        /// <returns>The panel.</returns>
        internal Grid PrepareFlightCompanyPanel()
        {
            // A gray block with white text. A 120-unit image column sits beside a star column
            // whose first row takes whatever height the two Auto rows for phone and website leave
            // over.
            Grid panel = new GridDefault()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Gray
            };

            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(120, GridUnitType.Absolute) });
            panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // A 100-unit image with 3 units of padding inside the 120-unit column, spanning all
            // three rows.
            var companyImage = new CachedImageViewDefault() { Padding = new Thickness(3), WidthRequest = 100, HeightRequest = 100, IsClippedToBounds = true };
            companyImage.Image.HeightRequest = companyImage.HeightRequest;
            companyImage.Image.WidthRequest = companyImage.WidthRequest;
            companyImage.Image.Aspect = Aspect.AspectFit;
            companyImage.Image.HorizontalOptions = LayoutOptions.Center;
            companyImage.Image.VerticalOptions = LayoutOptions.Center;
            companyImage.Image.SetBinding(CachedImage.SourceProperty, "FlightDetail.Company.ImageForList");
            panel.Children.Add(companyImage, 0, 1, 0, 3);

            var companyName = new LabelExtendedViewDefault(2) { Padding = UiConstants.SmallTextPadding, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            // The company name is five points larger than the other small texts and centred within
            // the star row.
            companyName.Label.FontSize = UiConstants.DefaultSmallTextSize + 5;
            companyName.Label.TextColor = Color.White;
            companyName.Label.HorizontalTextAlignment = TextAlignment.Center;
            companyName.Label.VerticalTextAlignment = TextAlignment.Center;
            companyName.Label.FontAttributes = FontAttributes.Bold;
            companyName.Label.SetBinding(Label.TextProperty, "FlightDetail.Company.CompanyName");
            companyName.Label.VerticalOptions = LayoutOptions.FillAndExpand;
            companyName.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
            panel.Children.Add(companyName, 1, 2, 0, 1);

            var companyPhone = new LabelExtendedViewDefault(2) { Padding = UiConstants.SmallTextPadding, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            companyPhone.Label.FontSize = UiConstants.DefaultSmallTextSize;
            companyPhone.Label.TextColor = Color.White;
            companyPhone.Label.HorizontalTextAlignment = TextAlignment.Start;
            companyPhone.Label.VerticalTextAlignment = TextAlignment.Start;
            companyPhone.Label.SetBinding(Label.TextProperty, "FlightDetail.Company.Phone");
            companyPhone.Label.VerticalOptions = LayoutOptions.Start;
            companyPhone.Label.HorizontalOptions = LayoutOptions.Start;
            // A tap on the phone text dials the number. The handler reads the stored booking, not
            // the label's text.
            var companyPhoneTapGestureRecognizer = new TapGestureRecognizer();
            companyPhoneTapGestureRecognizer.Tapped += CompanyPhoneClicked;
            companyPhone.GestureRecognizers.Add(companyPhoneTapGestureRecognizer);
            panel.Children.Add(companyPhone, 1, 2, 1, 2);

            var companyWebsite = new LabelExtendedViewDefault(2) { Padding = UiConstants.SmallTextPadding, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            companyWebsite.Label.FontSize = UiConstants.DefaultSmallTextSize;
            companyWebsite.Label.TextColor = Color.White;
            companyWebsite.Label.HorizontalTextAlignment = TextAlignment.Start;
            companyWebsite.Label.VerticalTextAlignment = TextAlignment.Start;
            companyWebsite.Label.SetBinding(Label.TextProperty, "FlightDetail.Company.WebLink");
            companyWebsite.Label.VerticalOptions = LayoutOptions.Start;
            companyWebsite.Label.HorizontalOptions = LayoutOptions.Start;
            // A tap on the website text opens the link. As with the phone, the handler reads the
            // stored booking.
            var companyWebsiteTapGestureRecognizer = new TapGestureRecognizer();
            companyWebsiteTapGestureRecognizer.Tapped += CompanyWebsiteClicked;
            companyWebsite.GestureRecognizers.Add(companyWebsiteTapGestureRecognizer);
            panel.Children.Add(companyWebsite, 1, 2, 2, 3);

            return panel;
        }

        /// <summary>
        /// Action to execute after a click on the flight company phone.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void CompanyPhoneClicked(object sender, EventArgs e)
        {
            // Null or empty numbers do nothing. The company panel only becomes visible after a
            // booking is stored, so flightBookingDetail is set whenever this runs.
            if (!string.IsNullOrEmpty(flightBookingDetail.FlightDetail.Company.Phone))
            {
                // Every '+' becomes '00' and all spaces are removed before building the tel: URI;
                // for example, '+12 345 678' becomes '0012345678'.
                string phone = flightBookingDetail.FlightDetail.Company.Phone.Replace("+", "00").Replace(" ", string.Empty);
                // Device.OpenUri passes the URI to the platform, which picks the handler for the
                // tel: scheme.
                Device.OpenUri(new Uri("tel:" + phone));
            }
        }

        /// <summary>
        /// Action to execute after a click on the flight company web site.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void CompanyWebsiteClicked(object sender, EventArgs e)
        {
            // Null or empty links are ignored.
            if (!string.IsNullOrEmpty(flightBookingDetail.FlightDetail.Company.WebLink))
            {
                Device.OpenUri(new Uri("http://" + flightBookingDetail.FlightDetail.Company.WebLink));
            }
        }

        /// <summary>
        /// Action to execute after a click on the flight description.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void DescriptionClicked(object sender, EventArgs e)
        {
            // Renders the stored description as web content on a separate page. This is only
            // reachable when stackDescription was made visible, so the text is non-empty.
            WebViewContentPage webViewContentPage = new WebViewContentPage();
            webViewContentPage.DisplayContent(flightBookingDetail.FlightDetail.Description);
            // Pushing onto the shared navigation page makes this page disappear and reappear on
            // return. AppearedHook then redraws from the stored booking instead of calling the API
            // again.
            NavigationState.NavigationPage.Navigation.PushAsync(webViewContentPage);
        }

        /// <summary>
        /// Action to execute after a click on the flight take of location details.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void TakeOffDetailClicked(object sender, EventArgs e)
        {
            // Shows the take-off location's Detail in an OK alert on the shared navigation page.
            // The icon is visible only when that text is non-empty.
            PlatformHelper.DisplayAlert(NavigationState.NavigationPage,
                GlobalResources.Information,
                flightBookingDetail.FlightDetail.StartLocation.Detail,
                GlobalResources.GeneralOk);
        }

        /// <summary>
        /// Action to execute after a click on the flight landing location details.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void LandingDetailClicked(object sender, EventArgs e)
        {
            // Landing counterpart of TakeOffDetailClicked, reading the end location's Detail.
            PlatformHelper.DisplayAlert(NavigationState.NavigationPage,
                GlobalResources.Information,
                flightBookingDetail.FlightDetail.EndLocation.Detail,
                GlobalResources.GeneralOk);
        }

        /// <summary>
        /// Initializes the state of the map as the page is entered.
        /// </summary>
        private void InitializeMapState()
        {
            // Called from the map's layout callback and from LoadFlightBooking. Only a call that
            // finds both the map ready and a booking present acts, and mapIsInitialized stops
            // later calls, including those on reappearance, from moving the map again.
            if (mapIsReady && flightBookingDetail != null && !mapIsInitialized)
            {
                // Marked before the computation; any later call sees it and returns without
                // touching the map.
                mapIsInitialized = true;
                // The bounding box of the two endpoints, whichever one lies further north or east.
                double lowerLatitude = Math.Min(flightBookingDetail.FlightDetail.StartLocation.Latitude, flightBookingDetail.FlightDetail.EndLocation.Latitude);
                double lowerLongitude = Math.Min(flightBookingDetail.FlightDetail.StartLocation.Longitude, flightBookingDetail.FlightDetail.EndLocation.Longitude);
                double upperLatitude = Math.Max(flightBookingDetail.FlightDetail.StartLocation.Latitude, flightBookingDetail.FlightDetail.EndLocation.Latitude);
                double upperLongitude = Math.Max(flightBookingDetail.FlightDetail.StartLocation.Longitude, flightBookingDetail.FlightDetail.EndLocation.Longitude);

                // Centre of the box. Take-off at latitude 46.2 and landing at 46.8 give 46.2 + 0.6
                // / 2 = 46.5; longitude is handled the same way.
                double lat = lowerLatitude + (upperLatitude - lowerLatitude) / 2;
                double longe = lowerLongitude + (upperLongitude - lowerLongitude) / 2;

                // ZoomLevelForZone receives the longitude span first and the latitude span second.
                // When take-off and landing coincide, both spans are zero.
                MapStateEventArgs mapStateEventArgs = new MapStateEventArgs(lat, longe, LogicHelper.ZoomLevelForZone(upperLongitude - lowerLongitude, upperLatitude - lowerLatitude));
                map.MapState(mapStateEventArgs);
            }
        }

        /// <summary>
        /// Displays the toolbars.
        /// </summary>
        private void DisplayToolbars()
        {
            // This page adds no toolbar items of its own; it clears the shared navigation page's
            // toolbar when built and on every appearance.
            MenuSelection.ClearToolBars(NavigationState.NavigationPage);
        }

        /// <summary>
        /// API access with the HTTP web request.
        /// </summary>
        private void ApiAccessWithHttpWebRequest()
        {
            // Shows the waiting indicator; CallResultOk hides it again once a reply is handled.
            pageBase.ShowWaiting();
            UserFlightBookingDetailRequestContainer flightBookingDetailSearchContainer = new UserFlightBookingDetailRequestContainer();
            // The request carries the current authentication container and the booking id passed
            // to the constructor.
            flightBookingDetailSearchContainer.Account = LogicHelper.AuthenticationContainer;
            flightBookingDetailSearchContainer.FlightBookingId = flightBookingId;
            // CallKind.FlightBookingDetail is the value CallResultOk switches on to recognise this
            // reply.
            CallerWaiting caller = new CallerWaiting(CallKind.FlightBookingDetail, UiHelper.LanguageForApiCall, false, flightBookingDetailSearchContainer);
            // Queued on pageBase, which was built with this page. The page's TaskDone forwards
            // each outcome back to pageBase.
            pageBase.EnqueueCaller(caller);
        }

        /// <summary>
        /// Loads the flight booking.
        /// </summary>
        private void LoadFlightBooking()
        {
            // A reappearing page draws its markers and route again, in place of those drawn before.
            map.RemoveMarker("T-" + flightBookingDetail.Identifier);
            map.RemoveMarker("L-" + flightBookingDetail.Identifier);
            map.ClearPaths();
            // Markers are keyed 'T-' and 'L-' plus the booking identifier, the same keys removed
            // above: identifier 42 gives 'T-42' and 'L-42'. Both markers use the image named for
            // the aircraft's kind.
            map.AddMarker(flightBookingDetail.FlightDetail.StartLocation.Latitude, flightBookingDetail.FlightDetail.StartLocation.Longitude, flightBookingDetail.FlightDetail.Aircraft.ImageNameForKindName, true, "T-" + flightBookingDetail.Identifier);
            map.AddMarker(flightBookingDetail.FlightDetail.EndLocation.Latitude, flightBookingDetail.FlightDetail.EndLocation.Longitude, flightBookingDetail.FlightDetail.Aircraft.ImageNameForKindName, false, "L-" + flightBookingDetail.Identifier);
            // One path from take-off to landing, keyed by the identifier itself.
            map.AddPath(flightBookingDetail.Identifier, flightBookingDetail.FlightDetail.StartLocation.Latitude, flightBookingDetail.FlightDetail.StartLocation.Longitude, flightBookingDetail.FlightDetail.EndLocation.Latitude, flightBookingDetail.FlightDetail.EndLocation.Longitude);
            // Centres the map now if its layout has already been displayed; otherwise the layout
            // callback does it later.
            InitializeMapState();

            // Swapping the empty container for the booking updates every bound label and image in
            // both panels at once.
            flightInformationPanel.BindingContext = flightBookingDetail;
            flightPilotPanel.BindingContext = flightBookingDetail;
            // Each info icon or description stack appears only for non-empty text, so its tap
            // handler always has something to show.
            takeOffDetail.IsVisible = !string.IsNullOrEmpty(flightBookingDetail.FlightDetail.StartLocation.Detail);
            landingDetail.IsVisible = !string.IsNullOrEmpty(flightBookingDetail.FlightDetail.EndLocation.Detail);
            stackDescription.IsVisible = !string.IsNullOrEmpty(flightBookingDetail.FlightDetail.Description);

            // A pilot counts only when it is present with a positive PilotId. Otherwise the
            // company panel takes the same slot with the same requested height, so the map height
            // stays correct.
            if (flightBookingDetail.FlightDetail.Pilot != null && flightBookingDetail.FlightDetail.Pilot.PilotId > 0)
            {
                flightPilotPanel.BindingContext = flightBookingDetail;
                flightPilotPanel.IsVisible = true;
                flightCompanyPanel.IsVisible = false;
            }
            else
            {
                // The company panel is bound only in this branch; while the pilot panel is shown,
                // it keeps its empty container.
                flightCompanyPanel.BindingContext = flightBookingDetail;
                flightCompanyPanel.IsVisible = true;
                flightPilotPanel.IsVisible = false;
            }
        }

        #region Life cycle events

        /// <summary>
        /// Hook called when page is appeared.
        /// </summary>
        protected override void AppearedHook()
        {
            // Runs on every appearance, including the return from the description page.
            DisplayToolbars();
            if (pageBase != null) pageBase.OnAppearing();
            SubscribeToInternalEvents();
            // The first appearance, or any appearance before a booking is accepted, queues a
            // request. Once a booking is stored, it is redrawn from memory without a new call.
            if (flightBookingDetail == null)
            {
                ApiAccessWithHttpWebRequest();
            }
            else
            {
                LoadFlightBooking();
            }
        }

        /// <summary>
        /// Hook called when page vanished.
        /// </summary>
        protected override void DisappearedHook()
        {
            // Paired with pageBase.OnAppearing in AppearedHook.
            if (pageBase != null) pageBase.OnDisappearing();
            UnsubscribeFromInternalEvents();
        }

        /// <summary>
        /// Method called when the 'Hard' back button is pressed. Returns true if a special handling is done.
        /// </summary>
        /// <returns>EVentually handled.</returns>
        protected override bool OnBackButtonPressed()
        {
            // The navigation page's toolbar was cleared by DisplayToolbars; the menu selection
            // refreshes its items before the default back handling runs.
            NavigationState.MenuSelection.RefreshToolBarItems();
            return base.OnBackButtonPressed();
        }

        #endregion

        #region Internal management

        /// <summary>
        /// Subscribes to internal events.
        /// </summary>
        private void SubscribeToInternalEvents()
        {
        }

        /// <summary>
        /// Unsubscribes from internal events.
        /// </summary>
        private void UnsubscribeFromInternalEvents()
        {
        }

        #endregion

        #region IApiCallerDone impl

        /// <summary>
        /// One task is done.
        /// </summary>
        /// <param name="callerWaiting">The caller.</param>
        /// <param name="result">Result of the call.</param>
        /// <param name="raisedException">EVentual raised exception.</param>
        public void TaskDone(CallerWaiting callerWaiting, object result, Exception raisedException)
        {
            // Every API outcome is handed to pageBase; this page's own handling lives in
            // CallResultOk and CallInvalidResult.
            if (pageBase != null) pageBase.TaskDone(callerWaiting, result, raisedException);
        }

        /// <summary>
        /// Calls the done but invalid result.
        /// </summary>
        /// <param name="callerWaiting">The caller.</param>
        /// <param name="result">Result of the call.</param>
        public void CallInvalidResult(CallerWaiting callerWaiting, object result)
        {
            // A null caller throws ArgumentNullException; any other invalid result closes this
            // page by popping the shared navigation page.
            if (callerWaiting == null) throw new ArgumentNullException("callerWaiting");
            // PopAsync is not awaited, so the method returns before the pop completes.
            NavigationState.NavigationPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Calls the done as OK.
        /// </summary>
        /// <param name="callerWaiting">The caller.</param>
        /// <param name="result">Result of the call.</param>
        public void CallResultOk(CallerWaiting callerWaiting, object result)
        {
            if (callerWaiting == null) throw new ArgumentNullException("callerWaiting");
            // Only FlightBookingDetail replies are handled; any other kind falls through to hiding
            // the indicators.
            switch (callerWaiting.CallKind)
            {
                case CallKind.FlightBookingDetail:
                    {
                        // The result is written from the API callback and read on the UI thread,
                        // which is why the field is volatile. Any error from the server only shows
                        // the first message as an alert, and the booking is then not loaded nor
                        // kept.
                        var detail = result as UserFlightBookingDetailResponseContainer;
                        if (detail.Errors != null && detail.Errors.Count > 0)
                        {
                            UiHelper.BeginInvokeOnMainThreadSafe(() =>
                            {
                                PlatformHelper.DisplayAlert(NavigationState.NavigationPage,
                                    GlobalResources.RegisterError,
                                    detail.Errors[0].ErrorMessage,
                                    GlobalResources.Ok);
                            });
                        }
                        else
                        {
                            // Stored before the main-thread work is scheduled, so
                            // LoadFlightBooking reads this booking when it runs.
                            flightBookingDetail = detail;
                            UiHelper.BeginInvokeOnMainThreadSafe(() =>
                            {
                                LoadFlightBooking();
                            });
                        }
                    }

                    break;
                default: break;
            }
            // The indicators are hidden for every call kind and for error replies alike. This
            // happens right after the main-thread work is scheduled, which may not have run yet.
            if (pageBase != null)
            {
                pageBase.HideWaiting();
                pageBase.HideIncrementalLoading();
            }
        }

        /// <summary>
        /// Return an alternative web page URI if call failed.
        /// </summary>
        /// <param name="callerWaiting">The caller.</param>
        /// <returns>Eventual alternative webpage.</returns>
        public Uri AlternativeWebpage(CallerWaiting callerWaiting)
        {
            // The caller is not used; the fallback is always the default webpage for the current
            // language setting.
            return new Uri(LogicConstants.DefaultWebpage(Settings.CurrentLanguage));
        }

        #endregion
    }
}
