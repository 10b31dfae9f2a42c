/*
 * Shows the detail of one flight, fetched by id, as a modal page. The page holds a pilot or
 * company header, a map with take-off and landing markers joined by a path, an information grid,
 * and a booking overlay with a seat count and a terms switch. The constructor builds every view
 * with empty binding contexts, and each appearance either requests the detail through the page
 * base's caller queue or redraws the copy it already holds. Results come back through the
 * IApiCallerDone methods, where CallResultOk stores the detail and marshals LoadFlight to the main
 * thread to rebind the panels, draw the map and size the seat stepper. Map centering waits for
 * both the map's first layout and the detail, whichever comes last, and happens once, while a
 * booking reply either redirects to the profile page, shows the first server error, or returns to
 * the root and opens the user's flights.
 */
namespace TaltaTra.Ui {
  using System;
  using System.Linq;
  using TaltaTra.Common;
  using TaltaTra.Common.Container;
  using TaltaTra.Helpers;
  using TaltaTra.Logic.Service;
  using TaltaTra.Platform;
  using TaltaTra.Resources;
  using TaltaTra.Ui;
  using TaltaTra.Ui.Default;
  using TaltaTra.Ui.Extension;
  using TaltaTra.Ui.Helper;
  using TaltaTra.Ui.Navigation;
  using FFImageLoading.Forms;
  using Xamarin.Forms;
  using Languages = Helper.Languages;
  using TaltaTra.Logic;

  /// <summary>
  /// Implements IApiCallerDone so the shared page base can hand this page the results of the flight
  /// detail and booking calls it enqueues.
  /// </summary>
  internal class OneFlight : ContentPageExtended, IApiCallerDone {

    /// <summary>
    /// Created in the constructor with this page. It wraps the content, shows and hides the waiting
    /// indicator, queues API calls, and receives the forwarded lifecycle and task-done
    /// notifications.
    /// </summary>
    private PageBase pageBase;
    
    /// <summary>
    /// Null until a FlightDetail call succeeds. It is written in CallResultOk, which marshals its
    /// view work to the main thread, and is read by main-thread handlers; the share item guards
    /// against null and map centering waits for it.
    /// </summary>
    private volatile FlightDetailContainer flightDetail;
    private MapExtended map;
    
    private Grid flightInformationPanel;
    private Grid flightCompanyPanel;
    private Grid flightPilotPanel;

    /// <summary>
    /// Set once the map reports that its layout is displayed; together with a non-null flightDetail
    /// it gates InitializeMapState.
    /// </summary>
    private volatile bool mapIsReady;

    /// <summary>
    /// Makes sure the map is centered and zoomed only the first time both conditions hold, so later
    /// LoadFlight runs do not reset the camera.
    /// </summary>
    private volatile bool mapIsInitialized;

    /// <summary>
    /// Id sent with the FlightDetail request; the constructor always overwrites the initial -1.
    /// </summary>
    private int flightId = -1;
    
    /// <summary>
    /// Info icons beside the take-off and landing texts; they stay hidden until LoadFlight finds a
    /// non-empty location detail to show on tap.
    /// </summary>
    private ImageViewDefault takeOffDetail;
    private ImageViewDefault landingDetail;
    
    /// <summary>
    /// Description row, which stays hidden unless the detail has a description; its icon opens that
    /// description in a web view page.
    /// </summary>
    private StackLayoutDefault stackDescription;
    private ImageViewDefault descriptionDetail;
    
    /// <summary>
    /// Overlay built by BookPanel and drawn over the lower part of the page. The stepper chooses
    /// the seat count, and the switch must be on before BookClicked sends anything.
    /// </summary>
    private View bookPanel;
    private ButtonViewDefault bookFlight;
    private Switch termsSwitch;
    private Stepper stepper;
    private LabelViewDefault stepperValue;

    /// <summary>
    /// Builds the whole view tree up front but loads no data, since the detail request is only made
    /// when the page appears.
    /// </summary>
    public OneFlight(int flightId) {
      this.AnalyticsTrackPageName = "OneFlight";
      this.IsModal = true;
      this.flightId = flightId;
      
      this.BackgroundColor = UiConstants.DefaultBackgroundColor;

      // Created before the views so the content grid can be wrapped by it at the end of the
      // constructor.
      this.pageBase = new PageBase(this, true);

      // Single-cell grid. The flight stack and the booking overlay both go into cell (0,0), and
      // the overlay, added second, is drawn on top of the stack.
      Grid contentGrid = new GridDefault { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
      contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
      contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

      StackLayout flightStack = new StackLayoutDefault { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical, IsClippedToBounds = true };

      // This fixed height of 60 is subtracted from the screen height when sizing the map, so
      // changing it also changes the map height.
      this.bookFlight = new ButtonViewDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 60, Padding = new Thickness(10, 5) };
      this.bookFlight.Button.VerticalOptions = LayoutOptions.Center;
      this.bookFlight.Button.HeightRequest = 45;
      this.bookFlight.Button.Text = GlobalResources.BookFlightAction;

      this.map = new MapExtended { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill };
      // The map can finish its first layout before or after the detail arrives. Setting the flag
      // and trying InitializeMapState here covers the case where the detail came first.
      this.map.LayoutDisplayedCallback += () => {
        this.mapIsReady = true;
        this.InitializeMapState();
      };
      this.flightInformationPanel = this.PrepareFlightInformationPanel();
      this.flightInformationPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
      this.flightInformationPanel.VerticalOptions = LayoutOptions.Start;
      this.flightInformationPanel.HeightRequest = 250;
      // Each panel gets an empty container so its bindings have an object to read before
      // LoadFlight assigns the real detail.
      this.flightInformationPanel.BindingContext = new FlightDetailContainer();
      this.flightPilotPanel = this.PrepareFlightPilotPanel();
      this.flightPilotPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
      this.flightPilotPanel.VerticalOptions = LayoutOptions.Start;
      // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so the
      // header is 150 high on iOS and 90 elsewhere.
      this.flightPilotPanel.HeightRequest = Device.OnPlatform<int>(150, 90, 90);
      this.flightPilotPanel.BindingContext = new FlightDetailContainer();
      this.flightCompanyPanel = this.PrepareFlightCompanyPanel();
      this.flightCompanyPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
      this.flightCompanyPanel.VerticalOptions = LayoutOptions.Start;
      this.flightCompanyPanel.HeightRequest = Device.OnPlatform<int>(150, 90, 90);
      this.flightCompanyPanel.BindingContext = new FlightDetailContainer();
      // The pilot panel is the one shown by default; LoadFlight later picks between it and this
      // company panel.
      this.flightCompanyPanel.IsVisible = false;

      this.bookFlight.Button.Clicked += this.BookFlightClicked;

      // The map takes the screen height in layout units minus the fixed rows. The pilot and
      // company headers share one height and only one is visible, so subtracting the company
      // height accounts for either. Example on Android with DeviceHeight 1920 and Density 3: 640 -
      // 90 - 250 - 60 = 240.
      this.map.HeightRequest = UiHelper.DeviceHeight / UiHelper.Density - this.flightCompanyPanel.HeightRequest - this.flightInformationPanel.HeightRequest - this.bookFlight.HeightRequest;

      flightStack.Children.Add(this.flightPilotPanel);
      flightStack.Children.Add(this.flightCompanyPanel);
      flightStack.Children.Add(this.map);
      flightStack.Children.Add(this.flightInformationPanel);
      flightStack.Children.Add(this.bookFlight);
      // This empty expanding label takes up the rest of the stack so the fixed-height children
      // stay packed at the top.
      flightStack.Children.Add(new Label { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand });
      
      contentGrid.Children.Add(flightStack, 0, 0);

      // The overlay height is the screen height less the map and the header, plus a platform
      // margin. Continuing the Android example: 640 - 240 - 90 + 20 = 330, which is the info panel
      // (250) plus the book button (60) plus 20. With End alignment the overlay covers the area
      // below the map.
      this.bookPanel = this.BookPanel();
      this.bookPanel.HeightRequest = UiHelper.DeviceHeight / UiHelper.Density - this.map.HeightRequest - this.flightCompanyPanel.HeightRequest + Device.OnPlatform<int>(10, 20, 0);
      contentGrid.Children.Add(this.bookPanel, 0, 0);

      // flightDetail is always null at this point in the constructor, so the second argument is
      // true.
      this.Content = this.pageBase.PreparePanel(contentGrid, this.flightDetail == null);
      // Toolbars are set again on every appearance in AppearedHook.
      this.DisplayToolbars();
    }

    /// <summary>
    /// Hands the four share fields of the loaded detail to the platform share hook resolved through
    /// DependencyService, so it needs flightDetail to be set.
    /// </summary>
    private void ShareFacebook() {
      DependencyService.Get<IShareHook>().ShareFacebook(this.flightDetail.ShareTitle, this.flightDetail.ShareDescription, this.flightDetail.ShareLink, this.flightDetail.ShareImageLink);
    }

    /// <summary>
    /// Builds the booking overlay: a seat stepper with its count label, the terms switch with a
    /// tappable link, and Cancel and Book buttons. It is returned hidden and shown by the main book
    /// button.
    /// </summary>
    private View BookPanel() {
      StackLayout mainStack = new StackLayoutDefault { VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical, BackgroundColor = new Color(1, 1, 1, 0.95), IsClippedToBounds = true };
      StackLayout topStack = new StackLayoutDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Padding = new Thickness(5), IsClippedToBounds = true };

      // The range starts at 1..2. LoadFlight raises Maximum to the available seat count, or
      // disables the stepper when one seat or fewer is free.
      this.stepper = new Stepper { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand, Minimum = 1, Maximum = 2, Increment = 1, Value = 1 };
      this.stepper.ValueChanged += this.OnStepperValueChanged;
      this.stepperValue = new LabelViewDefault { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center };
      // The "{0:0}" format drops the decimals of the double stepper value, so 2.0 shows as "2".
      this.stepperValue.Label.Text = string.Format(GlobalResources.AvailableSeatsFormat, string.Format("{0:0}", this.stepper.Value));

      topStack.Children.Add(this.stepper);
      topStack.Children.Add(this.stepperValue);
      mainStack.Children.Add(topStack);

      this.termsSwitch = new Switch { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
      LabelViewDefault termsLabel = new LabelViewDefault { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
      termsLabel.Label.Text = GlobalResources.TermsAndConditionsAccept;

      LabelViewDefault termsUrlLabel = new LabelViewDefault { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
      termsUrlLabel.Label.Text = GlobalResources.TermsAndConditionsSee;
      termsUrlLabel.Label.TextColor = UiConstants.BrandMainColor;
      termsUrlLabel.Label.FontAttributes = FontAttributes.Italic;
      var tapGestureRecognizer = new TapGestureRecognizer();
      tapGestureRecognizer.Tapped += this.OnTapSeeTerms;
      // The link label becomes tappable through this recognizer, which opens the terms via
      // OnTapSeeTerms.
      termsUrlLabel.GestureRecognizers.Add(tapGestureRecognizer);

      // Two auto rows and two columns: the switch sits in row 0, column 0, with the accept text
      // beside it, and the terms link goes in row 1 under that text. The star column takes the
      // remaining width.
      var termsGrid = new GridDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill, Padding = new Thickness(5) };
      termsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
      termsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
      termsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
      termsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });

      termsGrid.Children.Add(this.termsSwitch, 0, 0);
      termsGrid.Children.Add(termsLabel, 1, 0);
      termsGrid.Children.Add(termsUrlLabel, 1, 1);

      mainStack.Children.Add(termsGrid);

      StackLayout cancelAcceptStack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Padding = new Thickness(5, 20, 5, 5) };
      Button cancelButton = new ButtonDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, Text = GlobalResources.Cancel };
      cancelButton.Clicked += this.BookCancelClicked;
      cancelAcceptStack.Children.Add(cancelButton);
      Button acceptButton = new ButtonDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, Text = GlobalResources.BookFlightAction};
      acceptButton.Clicked += this.BookClicked;
      cancelAcceptStack.Children.Add(acceptButton);

      mainStack.Children.Add(cancelAcceptStack);

      // Stays hidden until BookFlightClicked shows it; BookCancelClicked hides it again.
      mainStack.IsVisible = false;

      return mainStack;
    }

    /// <summary>
    /// Builds the terms page address from the two-letter ISO code of the current language's
    /// culture, for example "en", and opens it outside the app with Device.OpenUri.
    /// </summary>
    private void OnTapSeeTerms(object sender, EventArgs args) {
      var terms = LogicConstants.TermsWebPage(Languages.CultureForLanguage(Settings.CurrentLanguage).TwoLetterISOLanguageName);
      Device.OpenUri(new Uri(terms));
    }

    /// <summary>
    /// Keeps the seat count label in step with the stepper, using the same format as BookPanel.
    /// </summary>
    private void OnStepperValueChanged(object sender, ValueChangedEventArgs e) {
      this.stepperValue.Label.Text = string.Format(GlobalResources.AvailableSeatsFormat, string.Format("{0:0}", e.NewValue));
    }

    /// <summary>
    /// Showing the overlay is the only effect here; nothing is sent until the overlay's own book
    /// button is pressed.
    /// </summary>
    private void BookFlightClicked(object sender, EventArgs e) {
      this.bookPanel.IsVisible = true;
    }

    /// <summary>
    /// Only hides the overlay; the stepper value and the switch keep their state for the next time
    /// it opens.
    /// </summary>
    private void BookCancelClicked(object sender, EventArgs e) {
      this.bookPanel.IsVisible = false;
    }

    /// <summary>
    /// Sends a booking request for the shown flight. The reply comes back asynchronously through
    /// CallResultOk with CallKind.BookFlight.
    /// </summary>
    private void BookClicked(object sender, EventArgs e) {
      // Nothing is sent unless the terms switch is on, and the alert is the only feedback.
      if (!this.termsSwitch.IsToggled) {
        PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.Message, GlobalResources.TermsAndConditionsError, GlobalResources.Ok);
        return;
      }

      var flightBooking = new FlightBookingRequestContainer();
      flightBooking.Account = LogicHelper.AuthenticationContainer;
      flightBooking.FlightId = this.flightDetail.FlightId;
      // Stepper values are doubles. The cast truncates, which is exact here because both the
      // minimum and the increment are 1.
      flightBooking.NumberOfSeats = (int)this.stepper.Value;
      // The identifier is the local time to the millisecond as 17 digits, from year through
      // milliseconds, followed by the device id. Two requests from one device therefore differ
      // unless they fall in the same millisecond.
      flightBooking.BookingRequestIdentifier = DateTime.Now.ToString("yyyyMMddHHmmssfff") + Settings.DeviceId;

      // The waiting indicator shown here is hidden at the end of CallResultOk.
      this.pageBase.ShowWaiting();
      // CallerWaiting carries the call kind, the API language, a flag (false here, true for the
      // detail request) and the booking payload.
      CallerWaiting callerWaiting = new CallerWaiting(CallKind.BookFlight, UiHelper.LanguageForApiCall, false, flightBooking);
      this.pageBase.EnqueueCaller(callerWaiting);
    }

    /// <summary>
    /// Builds the information grid. Its labels bind by property name to whatever container is the
    /// panel's BindingContext, and LoadFlight swaps in the real detail.
    /// </summary>
    internal Grid PrepareFlightInformationPanel() {
      var infoPanel = new GridDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, BackgroundColor = UiConstants.DefaultListItemBackgroundColor };
      // Ten absolute rows of 25 add up to 250, the HeightRequest the constructor sets on this
      // panel.
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
      // Two fixed columns (25 and 50) hold the icons and the aircraft picture; the remaining width
      // is split 70 to 30.
      infoPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute) });
      infoPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
      infoPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) });
      infoPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
      LabelViewDefault priceBySeatLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      priceBySeatLabel.Label.FontSize = UiConstants.DefaultLabelTextSize;
      priceBySeatLabel.Label.TextColor = UiConstants.DefaultLabelTextColor;
      priceBySeatLabel.Label.HorizontalTextAlignment = TextAlignment.End;
      priceBySeatLabel.Label.VerticalTextAlignment = TextAlignment.End;
      priceBySeatLabel.Label.Text = GlobalResources.LabelPriceBySeat;
      LabelViewDefault priceLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      priceLabel.Label.FontSize = UiConstants.DefaultSmallTextSize;
      priceLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
      priceLabel.Label.HorizontalTextAlignment = TextAlignment.End;
      priceLabel.Label.VerticalTextAlignment = TextAlignment.Start;
      priceLabel.Label.FontAttributes = FontAttributes.Bold;
      priceLabel.Label.SetBinding(Label.TextProperty, "PriceText");

      StackLayoutDefault stackLabelPrice = new StackLayoutDefault { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
      stackLabelPrice.Children.Add(priceBySeatLabel);
      stackLabelPrice.Children.Add(priceLabel);
      // Grid.Children.Add(view, left, right, top, bottom) treats right and bottom as exclusive, so
      // this spans all four columns of row 0.
      infoPanel.Children.Add(stackLabelPrice, 0, 4, 0, 1);

      // Aircraft Image
      var aircraftPictureUrl = new CachedImageViewDefault { Padding = new Thickness(0) };
      aircraftPictureUrl.Image.SetBinding(CachedImage.SourceProperty, "AircraftImageForList");
      // The aircraft picture covers columns 0-1 and rows 1-2.
      infoPanel.Children.Add(aircraftPictureUrl, 0, 2, 1, 3);

      // Aircraft Identifier
      var aircraftIdentifier = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      aircraftIdentifier.Label.FontSize = UiConstants.DefaultSmallTextSize;
      aircraftIdentifier.Label.TextColor = UiConstants.DefaultListItemTextColor;
      aircraftIdentifier.Label.HorizontalTextAlignment = TextAlignment.Start;
      aircraftIdentifier.Label.VerticalTextAlignment = TextAlignment.End;
      aircraftIdentifier.Label.FontAttributes = FontAttributes.Italic;
      aircraftIdentifier.Label.SetBinding(Label.TextProperty, "AircraftIdentifier");
      infoPanel.Children.Add(aircraftIdentifier, 2, 4, 1, 2);

      // Aircraft Model
      var aircraftModel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      aircraftModel.Label.FontSize = UiConstants.DefaultSmallTextSize;
      aircraftModel.Label.TextColor = UiConstants.DefaultListItemTextColor;
      aircraftModel.Label.HorizontalTextAlignment = TextAlignment.Start;
      aircraftModel.Label.VerticalTextAlignment = TextAlignment.Start;
      aircraftModel.Label.FontAttributes = FontAttributes.Italic;
      aircraftModel.Label.SetBinding(Label.TextProperty, "AircraftModel");
      // The model and the seats caption below share row 2 across columns 2-3. The model is aligned
      // top-left and the caption bottom-right so their texts sit apart.
      infoPanel.Children.Add(aircraftModel, 2, 4, 2, 3);

      LabelViewDefault seatsLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      seatsLabel.Label.FontSize = UiConstants.DefaultLabelTextSize;
      seatsLabel.Label.TextColor = UiConstants.DefaultLabelTextColor;
      seatsLabel.Label.HorizontalTextAlignment = TextAlignment.End;
      seatsLabel.Label.VerticalTextAlignment = TextAlignment.End;
      seatsLabel.Label.Text = GlobalResources.LabelAvailableSeats;
      infoPanel.Children.Add(seatsLabel, 2, 4, 2, 3);

      LabelViewDefault availableSeats = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      availableSeats.Label.FontSize = UiConstants.DefaultSmallTextSize;
      availableSeats.Label.TextColor = UiConstants.DefaultListItemTextColor;
      availableSeats.Label.HorizontalTextAlignment = TextAlignment.End;
      availableSeats.Label.VerticalTextAlignment = TextAlignment.Center;
      availableSeats.Label.FontAttributes = FontAttributes.Italic;
      availableSeats.Label.SetBinding(Label.TextProperty, "AvailableSeatsFormatted");
      infoPanel.Children.Add(availableSeats, 2, 4, 3, 4);
      // END Aircraft Information ////////////////////////////////////////////

      // Flight Kind
      LabelViewDefault productLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      productLabel.Label.FontSize = UiConstants.DefaultLabelTextSize;
      productLabel.Label.TextColor = UiConstants.DefaultLabelTextColor;
      productLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
      productLabel.Label.VerticalTextAlignment = TextAlignment.End;
      productLabel.Label.Text = GlobalResources.LabelKindOfFlights;
      LabelViewDefault productItem = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      productItem.Label.FontSize = UiConstants.DefaultSmallTextSize;
      productItem.Label.TextColor = UiConstants.DefaultListItemTextColor;
      productItem.Label.HorizontalTextAlignment = TextAlignment.Start;
      productItem.Label.VerticalTextAlignment = TextAlignment.Start;
      productItem.Label.FontAttributes = FontAttributes.Italic;
      productItem.Label.SetBinding(Label.TextProperty, "FlightKind");
      StackLayoutDefault stackLabelIdProduct = new StackLayoutDefault { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
      stackLabelIdProduct.Children.Add(productLabel);
      stackLabelIdProduct.Children.Add(productItem);
      // Flight kind spans columns 0-2 of row 3, the same row as the available seats value, which
      // is right-aligned in columns 2-3.
      infoPanel.Children.Add(stackLabelIdProduct, 0, 3, 3, 4);

      // Take off Date and Detail
      ImageViewDefault detailsImageTake = new ImageViewDefault { Padding = new Thickness(5) };
      detailsImageTake.Image.Aspect = Aspect.AspectFit;
      detailsImageTake.Image.SetBinding(Image.SourceProperty, "ImageForTakeOff");
      // Row 4 holds the take-off icon in column 0 and the take-off text with its info icon in
      // columns 1-3. Rows 5 to 8 follow with the take-off date, landing, landing date and
      // duration.
      infoPanel.Children.Add(detailsImageTake, 0, 1, 4, 5);
      LabelViewDefault takeOffLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      takeOffLabel.Label.FontSize = UiConstants.DefaultSmallTextSize;
      takeOffLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
      takeOffLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
      takeOffLabel.Label.VerticalTextAlignment = TextAlignment.Center;
      takeOffLabel.Label.FontAttributes = FontAttributes.Bold;
      takeOffLabel.Label.SetBinding(Label.TextProperty, "StartFormatted");
      // Hidden at build time. LoadFlight shows it only when the start location has detail text,
      // which TakeOffDetailClicked then displays.
      this.takeOffDetail = new ImageViewDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, WidthRequest = 20, HeightRequest = 20, Padding = 2, IsVisible = false };
      this.takeOffDetail.Image.Source = PlatformHelper.Picture("info_black");
      var tapGestureRecognizerTakeOffDetail = new TapGestureRecognizer();
      tapGestureRecognizerTakeOffDetail.Tapped += this.TakeOffDetailClicked;
      this.takeOffDetail.GestureRecognizers.Add(tapGestureRecognizerTakeOffDetail);
      StackLayoutDefault stackLabelIdTakeOff = new StackLayoutDefault { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
      stackLabelIdTakeOff.Children.Add(takeOffLabel);
      stackLabelIdTakeOff.Children.Add(this.takeOffDetail);
      infoPanel.Children.Add(stackLabelIdTakeOff, 1, 4, 4, 5);
      LabelViewDefault takeOffDateLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      takeOffDateLabel.Label.FontSize = UiConstants.DefaultLabelTextSize;
      takeOffDateLabel.Label.TextColor = UiConstants.DefaultLabelTextColor;
      takeOffDateLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
      takeOffDateLabel.Label.VerticalTextAlignment = TextAlignment.End;
      takeOffDateLabel.Label.Text = GlobalResources.LabelTakeOffDate;
      LabelViewDefault takeOffDateItemLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      takeOffDateItemLabel.Label.FontSize = UiConstants.DefaultSmallTextSize;
      takeOffDateItemLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
      takeOffDateItemLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
      takeOffDateItemLabel.Label.VerticalTextAlignment = TextAlignment.Center;
      takeOffDateItemLabel.Label.FontAttributes = FontAttributes.Italic;
      takeOffDateItemLabel.Label.SetBinding(Label.TextProperty, "TakeOffDate");
      StackLayoutDefault stackDateTake = new StackLayoutDefault { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
      stackDateTake.Children.Add(takeOffDateLabel);
      stackDateTake.Children.Add(takeOffDateItemLabel);
      infoPanel.Children.Add(stackDateTake, 1, 4, 5, 6);
      ImageViewDefault detailsImageLand = new ImageViewDefault { Padding = new Thickness(5) };
      detailsImageLand.Image.Aspect = Aspect.AspectFit;
      detailsImageLand.Image.SetBinding(Image.SourceProperty, "ImageForLanding");
      infoPanel.Children.Add(detailsImageLand, 0, 1, 6, 7);
      LabelViewDefault landingLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      landingLabel.Label.FontSize = UiConstants.DefaultSmallTextSize;
      landingLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
      landingLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
      landingLabel.Label.VerticalTextAlignment = TextAlignment.Center;
      landingLabel.Label.FontAttributes = FontAttributes.Bold;
      landingLabel.Label.SetBinding(Label.TextProperty, "EndFormatted");
      // Same pattern as the take-off icon, driven by the end location's detail and
      // LandingDetailClicked.
      this.landingDetail = new ImageViewDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, WidthRequest = 20, HeightRequest = 20, Padding = 2, IsVisible = false };
      this.landingDetail.Image.Source = PlatformHelper.Picture("info_black");
      var tapGestureRecognizerLandingDetail = new TapGestureRecognizer();
      tapGestureRecognizerLandingDetail.Tapped += this.LandingDetailClicked;
      this.landingDetail.GestureRecognizers.Add(tapGestureRecognizerLandingDetail);
      StackLayoutDefault stackLabelIdLanding = new StackLayoutDefault { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
      stackLabelIdLanding.Children.Add(landingLabel);
      stackLabelIdLanding.Children.Add(this.landingDetail);
      infoPanel.Children.Add(stackLabelIdLanding, 1, 4, 6, 7);
      LabelViewDefault landingDateLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      landingDateLabel.Label.FontSize = UiConstants.DefaultLabelTextSize;
      landingDateLabel.Label.TextColor = UiConstants.DefaultLabelTextColor;
      landingDateLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
      landingDateLabel.Label.VerticalTextAlignment = TextAlignment.End;
      landingDateLabel.Label.Text = GlobalResources.LabelLandingDate;
      LabelViewDefault landingDateItemLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      landingDateItemLabel.Label.FontSize = UiConstants.DefaultSmallTextSize;
      landingDateItemLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
      landingDateItemLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
      landingDateItemLabel.Label.VerticalTextAlignment = TextAlignment.Center;
      landingDateItemLabel.Label.FontAttributes = FontAttributes.Italic;
      landingDateItemLabel.Label.SetBinding(Label.TextProperty, "LandingDate");
      StackLayoutDefault stackDateLanding = new StackLayoutDefault { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
      stackDateLanding.Children.Add(landingDateLabel);
      stackDateLanding.Children.Add(landingDateItemLabel);
      infoPanel.Children.Add(stackDateLanding, 1, 4, 7, 8);
      LabelViewDefault durationLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      durationLabel.Label.FontSize = UiConstants.DefaultLabelTextSize;
      durationLabel.Label.TextColor = UiConstants.DefaultLabelTextColor;
      durationLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
      durationLabel.Label.VerticalTextAlignment = TextAlignment.End;
      durationLabel.Label.Text = GlobalResources.LabelFlightTime;
      LabelViewDefault durationItemLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      durationItemLabel.Label.FontSize = UiConstants.DefaultSmallTextSize;
      durationItemLabel.Label.TextColor = UiConstants.DefaultListItemTextColor;
      durationItemLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
      durationItemLabel.Label.VerticalTextAlignment = TextAlignment.Center;
      durationItemLabel.Label.FontAttributes = FontAttributes.Italic;
      durationItemLabel.Label.SetBinding(Label.TextProperty, "Duration");
      StackLayoutDefault stackDuration = new StackLayoutDefault { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
      stackDuration.Children.Add(durationLabel);
      stackDuration.Children.Add(durationItemLabel);
      // The duration row spans all columns and is right-aligned.
      infoPanel.Children.Add(stackDuration, 0, 4, 8, 9);
      // END Take off Date and Detail /////////////////////////////////////////

      // Description
      LabelViewDefault descriptionLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      descriptionLabel.Label.FontSize = UiConstants.DefaultLabelTextSize;
      descriptionLabel.Label.TextColor = UiConstants.DefaultLabelTextColor;
      descriptionLabel.Label.HorizontalTextAlignment = TextAlignment.Start;
      descriptionLabel.Label.VerticalTextAlignment = TextAlignment.End;
      descriptionLabel.Label.Text = GlobalResources.LabelFlightDescription;

      // The icon itself is visible; its parent stack is what starts hidden and what LoadFlight
      // toggles.
      this.descriptionDetail = new ImageViewDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, WidthRequest = 20, HeightRequest = 20, Padding = 2 };
      this.descriptionDetail.Image.Source = PlatformHelper.Picture("info_black");
      var tapGestureRecognizerDescriptionDetail = new TapGestureRecognizer();
      tapGestureRecognizerDescriptionDetail.Tapped += this.DescriptionClicked;
      this.descriptionDetail.GestureRecognizers.Add(tapGestureRecognizerDescriptionDetail);
      this.stackDescription = new StackLayoutDefault { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal, IsVisible = false };
      this.stackDescription.Children.Add(descriptionLabel);
      this.stackDescription.Children.Add(this.descriptionDetail);
      infoPanel.Children.Add(this.stackDescription, 0, 4, 9, 10);
      // END Description //////////////////////////////////////////////////////

      return infoPanel;
    }

    /// <summary>
    /// Pilot header: a 100x100 circular picture sits in a fixed 120 column spanning both rows, with
    /// the name above the licences to its right. The star rows split the height 2 to 1, and
    /// bindings use nested paths under Pilot.
    /// </summary>
    internal Grid PrepareFlightPilotPanel() {
      var infoPanel = new GridDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, BackgroundColor = Color.Gray };
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });
      infoPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120, GridUnitType.Absolute) });
      infoPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });

      // Picture URL
      var pictureUrl = new CircleImageUrlViewDefault { Padding = new Thickness(0), WidthRequest = 100, HeightRequest = 100, IsClippedToBounds = true };
      pictureUrl.Image.BorderColor = Color.White;
      pictureUrl.Image.BorderThickness = 0;
      pictureUrl.Image.HeightRequest = pictureUrl.HeightRequest;
      pictureUrl.Image.WidthRequest = pictureUrl.WidthRequest;
      pictureUrl.Image.Aspect = Aspect.AspectFit;
      pictureUrl.Image.HorizontalOptions = LayoutOptions.Center;
      pictureUrl.Image.VerticalOptions = LayoutOptions.Center;
      pictureUrl.Image.SetBinding(Image.SourceProperty, "Pilot.ImageForList");
      // The picture spans rows 0-1 of column 0, so it is centered against both the name and the
      // licences.
      infoPanel.Children.Add(pictureUrl, 0, 1, 0, 2);

      // Name
      var nameLabel = new LabelExtendedViewDefault(2) { Padding = UiConstants.SmallTextPadding, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
      nameLabel.Label.FontSize = UiConstants.DefaultSmallTextSize + 10;
      nameLabel.Label.TextColor = Color.White;
      nameLabel.Label.HorizontalTextAlignment = TextAlignment.Center;
      nameLabel.Label.VerticalTextAlignment = TextAlignment.End;
      nameLabel.Label.FontAttributes = FontAttributes.Bold;
      nameLabel.Label.SetBinding(Label.TextProperty, "Pilot.CompleteName");
      nameLabel.Label.VerticalOptions = LayoutOptions.FillAndExpand;
      nameLabel.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
      infoPanel.Children.Add(nameLabel, 1, 2, 0, 1);

      // License
      LabelViewDefault informationLabel = new LabelViewDefault { Padding = UiConstants.SmallTextPadding };
      informationLabel.Label.FontSize = UiConstants.DefaultSmallTextSize + 5;
      informationLabel.Label.TextColor = Color.White;
      informationLabel.Label.HorizontalTextAlignment = TextAlignment.Center;
      informationLabel.Label.VerticalTextAlignment = TextAlignment.Start;
      informationLabel.Label.FontAttributes = FontAttributes.None;
      informationLabel.Label.SetBinding(Label.TextProperty, "Pilot.Licenses");
      infoPanel.Children.Add(informationLabel, 1, 2, 1, 2);

      return infoPanel;
    }

    /// <summary>
    /// Company header, shown when the flight has no pilot with a positive id. The logo goes in the
    /// fixed 120 column and the company name is centered beside it, bound through Company paths.
    /// </summary>
    internal Grid PrepareFlightCompanyPanel() {
      var infoPanel = new GridDefault { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, BackgroundColor = Color.Gray };
      infoPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
      infoPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120, GridUnitType.Absolute) });
      infoPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });

      // Picture URL
      var pictureUrl = new CachedImageViewDefault { Padding = new Thickness(3), WidthRequest = 100, HeightRequest = 100, IsClippedToBounds = true };
      pictureUrl.Image.HeightRequest = pictureUrl.HeightRequest;
      pictureUrl.Image.WidthRequest = pictureUrl.WidthRequest;
      pictureUrl.Image.Aspect = Aspect.AspectFit;
      pictureUrl.Image.HorizontalOptions = LayoutOptions.Center;
      pictureUrl.Image.VerticalOptions = LayoutOptions.Center;
      pictureUrl.Image.SetBinding(CachedImage.SourceProperty, "Company.ImageForList");
      infoPanel.Children.Add(pictureUrl, 0, 1, 0, 1);

      // Name
      var nameLabel = new LabelExtendedViewDefault(2) { Padding = UiConstants.SmallTextPadding, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
      nameLabel.Label.FontSize = UiConstants.DefaultSmallTextSize + 5;
      nameLabel.Label.TextColor = Color.White;
      nameLabel.Label.HorizontalTextAlignment = TextAlignment.Center;
      nameLabel.Label.VerticalTextAlignment = TextAlignment.Center;
      nameLabel.Label.FontAttributes = FontAttributes.Bold;
      nameLabel.Label.SetBinding(Label.TextProperty, "Company.CompanyName");
      nameLabel.Label.VerticalOptions = LayoutOptions.FillAndExpand;
      nameLabel.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
      infoPanel.Children.Add(nameLabel, 1, 2, 0, 1);
      
      return infoPanel;
    }

    /// <summary>
    /// Opens the description in a new WebViewContentPage pushed on the shared navigation page. It
    /// is reachable only when the description row is visible, which requires a non-empty
    /// description.
    /// </summary>
    private void DescriptionClicked(object sender, EventArgs e) {
      WebViewContentPage page = new WebViewContentPage();
      page.DisplayContent(this.flightDetail.Description);
      NavigationState.NavigationPage.Navigation.PushAsync(page);
    }

    /// <summary>
    /// Shows the start location's detail text in an alert; the icon that triggers this is visible
    /// only when that text is non-empty.
    /// </summary>
    private void TakeOffDetailClicked(object sender, EventArgs e) {
      PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.Information, this.flightDetail.StartLocation.Detail, GlobalResources.GeneralOk);
    }

    /// <summary>
    /// Same as TakeOffDetailClicked, for the end location.
    /// </summary>
    private void LandingDetailClicked(object sender, EventArgs e) {
      PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.Information, this.flightDetail.EndLocation.Detail, GlobalResources.GeneralOk);
    }

    /// <summary>
    /// Centers the map on the midpoint of the take-off and landing coordinates and zooms to fit
    /// their span. It is called from both the map's layout callback and LoadFlight, and does its
    /// work only on the first call where the map is ready and the detail exists.
    /// </summary>
    private void InitializeMapState() {
      if (this.mapIsReady && this.flightDetail != null && !this.mapIsInitialized) {
        this.mapIsInitialized = true;
        double latitudeMin = Math.Min(this.flightDetail.StartLocation.Latitude, this.flightDetail.EndLocation.Latitude);
        double longitudeMin = Math.Min(this.flightDetail.StartLocation.Longitude, this.flightDetail.EndLocation.Longitude);
        double latitudeMax = Math.Max(this.flightDetail.StartLocation.Latitude, this.flightDetail.EndLocation.Latitude);
        double longitudeMax = Math.Max(this.flightDetail.StartLocation.Longitude, this.flightDetail.EndLocation.Longitude);

        // Example: latitudes 46.0 and 47.0 with longitudes 6.0 and 8.0 give the center (46.5,
        // 7.0). The spans of 2.0 longitude and 1.0 latitude are passed to ZoomLevelForZone,
        // longitude span first.
        double latitudeMap = latitudeMin + ((latitudeMax - latitudeMin) / 2);
        double longitudeMap = longitudeMin + ((longitudeMax - longitudeMin) / 2);

        MapStateEventArgs state = new MapStateEventArgs(latitudeMap, longitudeMap, LogicHelper.ZoomLevelForZone(longitudeMax - longitudeMin, latitudeMax - latitudeMin));
        this.map.MapState(state);
      }
    }

    /// <summary>
    /// Clears the toolbar items of the current navigation page and adds a share item. It is called
    /// from the constructor and on every appearance, so this page's item replaces whatever items
    /// were there.
    /// </summary>
    private void DisplayToolbars() {
      Page page = NavigationState.NavigationPage;

      MenuSelection.ClearToolBars(page);

      if (page != null) {
        var itemShare = new ToolbarItem(GlobalResources.ToolbarShare, PlatformHelper.PictureName("share_ios", "share", "share_wp"), () => {
          // Until the detail has arrived there is nothing to share.
          if (this.flightDetail != null) {
            UiHelper.DisplaySharing(this.flightDetail.ShareTitle, this.flightDetail.ShareDescription, this.flightDetail.ShareLink, this.flightDetail.ShareImageLink);
          }
        });
        page.ToolbarItems.Add(itemShare);
      }
    }

    /// <summary>
    /// Requests the flight detail for flightId. The result arrives in CallResultOk with
    /// CallKind.FlightDetail, or CallInvalidResult pops the page.
    /// </summary>
    private void ApiAccessWithHttpWebRequest() {
      this.pageBase.ShowWaiting();
      CallerWaiting callerWaiting = new CallerWaiting(CallKind.FlightDetail, UiHelper.LanguageForApiCall, true, this.flightId);
      this.pageBase.EnqueueCaller(callerWaiting);
    }

    /// <summary>
    /// This must run on the main thread because it touches views. CallResultOk marshals it there.
    /// It draws the markers and the route path each time it runs, including on every reappearance,
    /// in place of those drawn before.
    /// </summary>
    private void LoadFlight() {
      this.map.RemoveMarker("T-" + this.flightDetail.Identifier);
      this.map.RemoveMarker("L-" + this.flightDetail.Identifier);
      this.map.ClearPaths();
      // The boolean is true for the take-off marker and false for the landing marker; both use the
      // aircraft kind's image and the same keys removed above.
      this.map.AddMarker(this.flightDetail.StartLocation.Latitude, this.flightDetail.StartLocation.Longitude, this.flightDetail.Aircraft.ImageNameForKindName, true, "T-" + this.flightDetail.Identifier);
      this.map.AddMarker(this.flightDetail.EndLocation.Latitude, this.flightDetail.EndLocation.Longitude, this.flightDetail.Aircraft.ImageNameForKindName, false, "L-" + this.flightDetail.Identifier);
      this.map.AddPath(this.flightDetail.Identifier, this.flightDetail.StartLocation.Latitude, this.flightDetail.StartLocation.Longitude, this.flightDetail.EndLocation.Latitude, this.flightDetail.EndLocation.Longitude);
      // Covers the case where the map was laid out before the detail arrived; otherwise the layout
      // callback does the centering later.
      this.InitializeMapState();
      // The info panel is always rebound, while each header panel is rebound only in the branch
      // that shows it.
      this.flightInformationPanel.BindingContext = this.flightDetail;
      this.takeOffDetail.IsVisible = !string.IsNullOrEmpty(this.flightDetail.StartLocation.Detail);
      this.landingDetail.IsVisible = !string.IsNullOrEmpty(this.flightDetail.EndLocation.Detail);
      this.stackDescription.IsVisible = !string.IsNullOrEmpty(this.flightDetail.Description);
      // A pilot with a positive id selects the pilot header. A missing pilot or an id of 0 or less
      // falls back to the company header.
      if (this.flightDetail.Pilot != null && this.flightDetail.Pilot.PilotId > 0) {
        this.flightPilotPanel.BindingContext = this.flightDetail;
        this.flightPilotPanel.IsVisible = true;
        this.flightCompanyPanel.IsVisible = false;
      } else {
        this.flightCompanyPanel.BindingContext = this.flightDetail;
        this.flightCompanyPanel.IsVisible = true;
        this.flightPilotPanel.IsVisible = false;
      }

      // Xamarin.Forms requires a stepper maximum above its minimum of 1. So with 0 or 1 free seats
      // the maximum stays 2 and the control is disabled instead. With, say, 4 free seats the user
      // can pick from 1 to 4.
      if (this.flightDetail.AvailableSeats <= 1) {
        this.stepper.Maximum = 2;
        this.stepper.IsEnabled = false;
      } else {
        this.stepper.Maximum = this.flightDetail.AvailableSeats;
      }
    }

    #region Page overrides

    /// <summary>
    /// Runs on each appearance: the toolbars are rebuilt and the page base is notified. The detail
    /// is then requested if none is held yet, or redrawn from the held copy.
    /// </summary>
    protected override void AppearedHook() {
      this.DisplayToolbars();
      if (this.pageBase != null) {
        this.pageBase.OnAppearing();
      }

      this.SubscribeToInternalEvents();

      if (this.flightDetail == null) {
        this.ApiAccessWithHttpWebRequest();
      } else {
        this.LoadFlight();
      }
    }

    /// <summary>
    /// Counterpart of AppearedHook for the page base and the internal event subscription.
    /// </summary>
    protected override void DisappearedHook() {
      if (this.pageBase != null) {
        this.pageBase.OnDisappearing();
      }
      this.UnsubscribeFromInternalEvents();
    }

    /// <summary>
    /// Restores the menu's toolbar items, which DisplayToolbars cleared, before the default back
    /// handling runs.
    /// </summary>
    protected override bool OnBackButtonPressed() {
      NavigationState.MenuSelection.RefreshToolBarItems();
      return base.OnBackButtonPressed();
    }
    #endregion //Page overrides

    #region Internal events

    private void SubscribeToInternalEvents() {
    }

    private void UnsubscribeFromInternalEvents() {
    }

    #endregion //Internal events

    #region IApiCallerDone

    /// <summary>
    /// Passes every completed call on to the page base unchanged; without one, nothing happens.
    /// </summary>
    public void TaskDone(CallerWaiting callerWaiting, object result, Exception raisedException) {
      if (this.pageBase != null) {
        this.pageBase.TaskDone(callerWaiting, result, raisedException);
      }
    }

    /// <summary>
    /// Any invalid result, whether for the detail or a booking, pops this page off the navigation
    /// stack.
    /// </summary>
    public void CallInvalidResult(CallerWaiting callerWaiting, object result) {
      if (callerWaiting == null) {
        throw new ArgumentNullException("callerWaiting");
      }

      NavigationState.NavigationPage.Navigation.PopAsync();
    }

    /// <summary>
    /// Receives the result of a queued call. The detail branch stores the container and redraws on
    /// the main thread, and the booking branch picks one of three outcomes. UI work is queued with
    /// BeginInvokeOnMainThreadSafe, so the waiting indicator at the end is hidden without waiting
    /// for those alerts.
    /// </summary>
    public void CallResultOk(CallerWaiting callerWaiting, object result) {
      if (callerWaiting == null) {
        throw new ArgumentNullException("callerWaiting");
      }

      if (callerWaiting.CallKind == CallKind.FlightDetail) {
        // A result that is not a FlightDetailContainer leaves the page unchanged, apart from
        // hiding the waiting indicator below.
        FlightDetailContainer response = result as FlightDetailContainer;
        if (response != null) {
          // Stored before the main-thread dispatch so LoadFlight reads the new value.
          this.flightDetail = response;
          UiHelper.BeginInvokeOnMainThreadSafe(() => {
            this.LoadFlight();
          });
        }
      } else if (callerWaiting.CallKind == CallKind.BookFlight) {
        FlightBookingResponseContainer response = result as FlightBookingResponseContainer;

        // The profile check comes first, so an incomplete profile leads to the profile page even
        // if errors are also present.
        if (response.IsProfileCompleteForBooking == false) {
          UiHelper.BeginInvokeOnMainThreadSafe(async () => {
            // The alert is awaited, so the profile page is pushed only after the user dismisses
            // it.
            await PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.RegisterError, GlobalResources.RedirectCompleteProfile, GlobalResources.Ok);

            var page = new UserProfilePage { IsModal = true };
            await NavigationState.NavigationPage.Navigation.PushAsync(page);
          });
        } else if (response.Errors != null && response.Errors.Count > 0) {
          UiHelper.BeginInvokeOnMainThreadSafe(() => {
            PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.RegisterError, response.Errors[0].ErrorMessage, GlobalResources.Ok);
          });
        } else {
          UiHelper.BeginInvokeOnMainThreadSafe(async () => {
            await PlatformHelper.DisplayAlert(NavigationState.NavigationPage, GlobalResources.FlightBookSuccessfulTitle, GlobalResources.FlightBookSuccessful, GlobalResources.Ok);

            // Selects the user flights menu entry, returns to the root page, refreshes the
            // authenticated state, and then broadcasts MenuEntrySelected with that same entry
            // through MessagingCenter. The success alert and the pop to root are awaited before
            // the later steps run.
            NavigationState.MenuSelection.CurrentMenuEntrySelected = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.UserFlights);
            await NavigationState.NavigationPage.PopToRootAsync();

            NavigationState.ChangeAuthenticatedState();

            MessagingCenter.Send<InternalEvent>(new InternalEvent { Parameter = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.UserFlights) }, "MenuEntrySelected");
          });
        }
      }

      // Runs for every call kind and result, including when the casts above produced null.
      if (this.pageBase != null) {
        this.pageBase.HideWaiting();
        this.pageBase.HideIncrementalLoading();
      }
    }

    /// <summary>
    /// Returns the default web page for the current language.
    /// </summary>
    public Uri AlternativeWebpage(CallerWaiting callerWaiting) {
      return new Uri(LogicConstants.DefaultWebpage(Settings.CurrentLanguage));
    }

    #endregion //IApiCallerDone

  }
}
