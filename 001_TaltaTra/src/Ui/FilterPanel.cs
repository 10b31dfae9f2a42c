/*
 * Builds a slide-out filter panel for flights. It is a grid holding a scrollable form of pickers,
 * date pickers and location entries, an overlaid map view for choosing a location center and
 * radius, and an optional tab that slides the panel open and shut. PrepareFilterPanel must run
 * first because it creates every control the other methods touch. FillCriterias then loads picker
 * items and current values from Settings and MainPageCommon.FilterCriterias, and snapshots the
 * filters as JSON. Closing the panel, or Apply in full-width mode, writes the controls back to
 * Settings through SaveFiltersInSettings and signals the rest of the app through MessagingCenter.
 */
namespace TaltaTra.Ui
{
    using System;
    using System.Globalization;
    using System.Linq;

    using TaltaTra.Common;
    using TaltaTra.Common.Container;
    using TaltaTra.Helpers;
    using TaltaTra.Logic;
    using TaltaTra.Platform;
    using TaltaTra.Resources;
    using TaltaTra.Ui.Default;
    using TaltaTra.Ui.Extension;
    using TaltaTra.Ui.Helper;
    using TaltaTra.Ui.Navigation;

    using Newtonsoft.Json;

    using Xamarin.Forms;

    /// <summary>
    /// Filter panel
    /// </summary>
    public class FilterPanel
    {
        #region Constants

        /// <summary>
        /// Map button height
        /// </summary>
        private const int MapButtonHeight = 45;

        /// <summary>
        /// Map slider height
        /// </summary>
        private const int MapSliderHeight = 40;

        /// <summary>
        /// Map pick up size
        /// </summary>
        private const int MapPickUpSize = 40;

        /// <summary>
        /// Open close action width
        /// </summary>
        private const int OpenCloseActionWidth = 50;

        /// <summary>
        /// Open close action height
        /// </summary>
        private const int OpenCloseActionHeight = 150;

        /// <summary>
        /// Empty padding space
        /// </summary>
        private const int EmptyPaddingSpace = 10;

        /// <summary>
        /// Open close action opacity
        /// </summary>
        private const double OpenCloseActionOpacity = 0.8;

        /// <summary>
        /// Default radius
        /// </summary>
        private const int DefaultRadius = 10;

        #endregion

        /// <summary>
        /// The selection method (0 = width, 1 = animation)
        /// </summary>
        private int AnimationType = Device.OS == TargetPlatform.iOS ? 0 : 1;
        #region Attributes

        /// <summary>
        /// Pane open = true
        /// </summary>
        private bool isPaneOpen = false;

        /// <summary>
        /// The open close layout
        /// </summary>
        private ContentView openClose;

        /// <summary>
        /// The aircraft kind filter
        /// </summary>
        private PickerExtended aircraftKindFilter;

        /// <summary>
        /// The flight kind filter
        /// </summary>
        private PickerExtended flightKindFilter;

        /// <summary>
        /// The company filter
        /// </summary>
        private PickerExtended companyFilter;

        /// <summary>
        /// The date from filter
        /// </summary>
        private DatePickerExtended dateFromFilter;

        /// <summary>
        /// The date to filter
        /// </summary>
        private DatePickerExtended dateToFilter;

        /// <summary>
        /// The start location filter
        /// </summary>
        private Entry startLocationFilter;

        /// <summary>
        /// The end location filter
        /// </summary>
        private Entry endLocationFilter;

        /// <summary>
        /// The identifier filter
        /// </summary>
        private Entry identifierFilter;

        /// <summary>
        /// The map pickup view
        /// </summary>
        private ContentView mapPickupView;

        /// <summary>
        /// The local grid
        /// </summary>
        private Grid grid;

        /// <summary>
        /// The date from default
        /// </summary>
        private DateTime dateFromDefault;

        /// <summary>
        /// The date to default
        /// </summary>
        private DateTime dateToDefault;

        /// <summary>
        /// The map
        /// </summary>
        private MapExtended map;

        /// <summary>
        /// The map is ready (true once rendered)
        /// </summary>
        private volatile bool mapIsReady = false;

        /// <summary>
        /// The map is initialized
        /// </summary>
        private volatile bool mapIsInitialized = false;

        /// <summary>
        /// For start location (false, for end location)
        /// </summary>
        private bool mapForStartLocation = false;

        /// <summary>
        /// The map initial center
        /// </summary>
        private Point initialCenter = new Point(UiHelper.DefaultMapState.CenterLatitude, UiHelper.DefaultMapState.CenterLongitude);

        /// <summary>
        /// The map radius slider
        /// </summary>
        private Slider sliderRadius;

        /// <summary>
        /// The slider value
        /// </summary>
        private LabelViewDefault sliderValue;

        /// <summary>
        /// The busy layer
        /// </summary>
        private volatile bool isBusy = true;

        /// <summary>
        /// Indicates if defined filters, before opening panel
        /// </summary>
        private string definedFiltersBeforeOpeningPanel;

        /// <summary>
        /// Indicates if no openclose button shown
        /// </summary>
        private bool noOpenClose;

        /// <summary>
        /// Prepares the filter panel
        /// </summary>
        /// <param name="openCloseAtTheTop">Status if open close button is at the top</param>
        /// <param name="noOpenClose">True if no open close button</param>
        /// <returns>The associated layout</returns>
        public Layout PrepareFilterPanel(bool openCloseAtTheTop, bool noOpenClose)
        {
            // Stored because OpenClosePanelExecute, AddFilters and ResetButtonClicked branch on it
            // later.
            this.noOpenClose = noOpenClose;
            // Defaults are today at midnight and one year later. SaveFiltersInSettings stores null
            // for a date equal to its default, and ResetButtonClicked restores these values, so
            // they must match what the pickers are created with.
            this.dateFromDefault = DateTime.Now.Date;
            this.dateToDefault = DateTime.Now.Date.AddYears(1);
            // In full-width mode the grid spans the device width in density-independent units
            // (1080 px at density 3 gives 360). Otherwise it starts collapsed to the 50-unit tab
            // strip.
            double actualWidth = noOpenClose ? UiHelper.DeviceWidth / UiHelper.Density : OpenCloseActionWidth;
            // End alignment keeps the collapsed grid on the right edge, and clipping hides the
            // form while only the tab width is visible.
            this.grid = new GridDefault
            {
                VerticalOptions = LayoutOptions.Fill, 
                HorizontalOptions = LayoutOptions.End, 
                WidthRequest = actualWidth, 
                Padding = new Thickness(0, 10, 0, 10),
                IsClippedToBounds = true
            };
            // A single star row and column, so the form, the map view and the tab all stack in the
            // same cell at 0,0.
            this.grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            this.grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The 40-wide tab sits inside the 50-wide collapsed strip. Its vertical anchor follows
            // openCloseAtTheTop, and its color is later switched by whether any filter is stored.
            this.openClose = new ContentView 
            {
                WidthRequest = 40,
                HeightRequest = OpenCloseActionHeight, 
                VerticalOptions = openCloseAtTheTop ? LayoutOptions.Start : LayoutOptions.End, 
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = UiConstants.DarkGray.MultiplyAlpha(OpenCloseActionOpacity),
                Padding = new Thickness(5, 0, 5, 0),
                IsClippedToBounds = true,
            };

            // set image
            this.openClose.Content = new Image
            {
                WidthRequest = this.openClose.WidthRequest - EmptyPaddingSpace,
                HeightRequest = this.openClose.HeightRequest - EmptyPaddingSpace,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Source = PlatformHelper.Picture("filter_" + Languages.CultureForLanguage(Settings.CurrentLanguage).TwoLetterISOLanguageName),
                Aspect = Aspect.AspectFit,
            };

            // When the tab is shown, the 50-unit left padding keeps the form from lying under the
            // tab. In full-width mode the padding is 0.
            ContentView cv = new ContentView
            {
                WidthRequest = OpenCloseActionWidth,
                Padding = new Thickness(noOpenClose ? 0 : OpenCloseActionWidth, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true
            };
            // Holds the apply/reset row and one row per filter, built by AddFilters.
            StackLayout fs = new StackLayoutDefault
            {
                MinimumWidthRequest = 0,
                MinimumHeightRequest = 0,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = UiConstants.DarkGray,
                Spacing = 5,
                Padding = new Thickness(2),
            };
            // The width given is the width of the panel when open, minus its own padding: 360 - 10
            // - 2 - 2 = 346. OpenClosePanelExecute opens the grid to device width minus 10.
            this.AddFilters(fs, (UiHelper.DeviceWidth / UiHelper.Density - EmptyPaddingSpace - fs.Padding.Left - fs.Padding.Right));
            // Scrolling lets the form grow taller than the screen.
            ScrollView scroll = new ScrollView()
            {
                Content = fs,
            };
            // The scroll goes inside the padded container, so the form starts to the right of the
            // tab.
            cv.Content = scroll;

            // Shares the grid cell with the form and starts hidden. ShowMapPickup makes it visible
            // over the form, and the map buttons hide it again.
            this.mapPickupView = new ContentView 
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(noOpenClose ? 0 : OpenCloseActionWidth, 0, 0, 0), 
                IsVisible = false
            };
            // Also creates the map, slider and radius label that ShowMapPickup, InitializeMapState
            // and EncodeMapPosition rely on.
            this.mapPickupView.Content = this.PrepareMapPickerView();

            // add views
            this.grid.Children.Add(cv, 0, 0);
            // Children added later draw on top, so the map view covers the form and the tab covers
            // both.
            this.grid.Children.Add(this.mapPickupView, 0, 0);
            if (!noOpenClose)
            {
                // The bottom padding of one flight cell height plus 20 lifts the tab above the
                // bottom edge when it is anchored at the end.
                var cvOC = new ContentView
                {
                    Padding = new Thickness(0, 0, 0, FlightCell.CellHeight + 20), 
                    Content = this.openClose
                };

                // Added last, so the tab stays tappable above the form and the map view.
                this.grid.Children.Add(cvOC, 0, 0);
            }

            // add recognizer
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            // Tapping the tab toggles the panel; the Apply button calls the same method.
            tgr.Tapped += (sender, e) => this.OpenClosePanel();
            this.openClose.GestureRecognizers.Add(tgr);
            // The caller places this grid on its page, and OpenClosePanelExecute and ShowMapPickup
            // later resize the same instance.
            return this.grid;
        }

        /// <summary>
        /// Prepares the map picker view
        /// </summary>
        /// <returns>The associated view</returns>
        private View PrepareMapPickerView()
        {
            // Vertical stack of map, slider row and buttons, with a 10-unit inset.
            StackLayout mainView = new StackLayoutDefault
            {
                MinimumWidthRequest = 0,
                MinimumHeightRequest = 0,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = UiConstants.DarkGray,
                Spacing = 5,
                Padding = new Thickness(10),
            };

            // add map
            Grid mapGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start, 
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = (UiHelper.DeviceHeight / UiHelper.Density) - (2 * EmptyPaddingSpace) - MapButtonHeight - MapSliderHeight
            };
            // A single cell, so the red marker lies centered on the map. That marks the map
            // center, which EncodeMapPosition reads.
            mapGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mapGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Height leaves room for the insets, buttons and slider: with a 640-unit screen, 640 -
            // 20 - 45 - 40 = 535. FixMapHeight later trims it by 30.
            this.map = new MapExtended
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = (UiHelper.DeviceHeight / UiHelper.Density) - (2 * EmptyPaddingSpace) - MapButtonHeight - MapSliderHeight
            };
            // Runs once the map has laid out. The map only takes a state after that, so a center
            // chosen earlier waits in initialCenter until this callback applies it.
            this.map.LayoutDisplayedCallback += () =>
                {
                    // Clears the busy flag that IsBusy logs.
                    this.isBusy = false;
                    this.mapIsReady = true;
                    // Needs mapIsReady set just above, or InitializeMapState does nothing.
                    this.InitializeMapState();
                };
            // Fixed 20x20 marker centered over the map to show the point being picked.
            Image mapPickup = new Image
            {
                WidthRequest = 20, 
                HeightRequest = 20, 
                Source = PlatformHelper.Picture("location_red"),
                HorizontalOptions = LayoutOptions.Center, 
                VerticalOptions = LayoutOptions.Center
            };
            mapGrid.Children.Add(this.map);
            mapGrid.Children.Add(mapPickup);

            // add slider and legend
            StackLayout sliderAndLegend = new StackLayoutDefault
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            // Radius in km from 1 to 100, starting at 10. It is rounded to whole km wherever it is
            // shown or encoded.
            this.sliderRadius = new Slider(1, 100, DefaultRadius)
            {
                HeightRequest = MapSliderHeight,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            this.sliderValue = new LabelViewDefault
            {
                HorizontalOptions = LayoutOptions.End
            };
            this.sliderValue.Label.TextColor = UiConstants.BrandMainColor;
            // Same format as RefreshSliderValue: 10 gives "10km", 37.6 gives "38km".
            this.sliderValue.Label.Text = (int)Math.Round(this.sliderRadius.Value) + "km";
            // Keeps the km label in step as the slider moves.
            this.sliderRadius.ValueChanged += (s, e) =>
                {
                    this.RefreshSliderValue();
                };
            sliderAndLegend.Children.Add(this.sliderRadius);
            sliderAndLegend.Children.Add(this.sliderValue);

            // add buttons
            StackLayout mapButtons = new StackLayoutDefault
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 5,
                Padding = new Thickness(5, 5, 5, 60),
            };
            // Define writes the picked position into the chosen entry. Cancel only hides the map
            // and leaves the entry unchanged.
            Button applyMap = new ButtonDefault { Text = GlobalResources.FiltersDefine, HeightRequest = MapButtonHeight };
            applyMap.Clicked += this.ApplyMapClicked;
            Button cancelMap = new ButtonDefault { Text = GlobalResources.FiltersCancel, HeightRequest = MapButtonHeight };
            cancelMap.Clicked += this.CloseMapClicked;
            // Cancel is added first, so it sits left of Define.
            mapButtons.Children.Add(cancelMap);
            mapButtons.Children.Add(applyMap);

            // compose
            mainView.Children.Add(mapGrid);
            mainView.Children.Add(sliderAndLegend);
            mainView.Children.Add(mapButtons);
            return mainView;
        }

        /// <summary>
        /// Determines whether this instance is busy
        /// </summary>
        /// <returns>True if busy</returns>
        internal bool IsBusy()
        {
            // Logs isBusy, which stays true until the map's layout callback clears it.
            Logger.LogInfo("FilterPanel:IsPageBusy -> " + this.isBusy.ToString());
            return false;
        }

        /// <summary>
        /// Refreshes the slider value
        /// </summary>
        private void RefreshSliderValue()
        {
            // Rounds to the nearest whole km for display, matching the value EncodeMapPosition
            // stores.
            this.sliderValue.Label.Text = (int)Math.Round(this.sliderRadius.Value) + "km";
        }

        /// <summary>
        /// Initializes the state of the map
        /// </summary>
        private void InitializeMapState()
        {
            // check
            if (this.mapIsReady && !this.mapIsInitialized)
            {
                // Set first so later calls do nothing. ShowMapPickup clears it to force a new
                // center onto the map.
                this.mapIsInitialized = true;
                // Starts from the default map state for everything except the center.
                var mapState = UiHelper.DefaultMapState;
                // initialCenter keeps latitude in X and longitude in Y.
                mapState.CenterLatitude = this.initialCenter.X;
                mapState.CenterLongitude = this.initialCenter.Y;
                // Pushes the state to the map, moving it to the chosen center.
                this.map.MapState(mapState);
            }
        }

        /// <summary>
        /// Applies map clicked
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The associated arguments</param>
        private void ApplyMapClicked(object sender, EventArgs e)
        {
            // Built from the map center under the marker and the slider radius rounded to whole
            // km.
            string encoded = this.EncodeMapPosition();
            // Set by the pin icon tap handler in AddFilters, so the result lands in the entry
            // whose pin was tapped.
            if (this.mapForStartLocation)
            {
                this.startLocationFilter.Text = encoded;
            }
            else
            {
                this.endLocationFilter.Text = encoded;
            }

            // Decodes the value just encoded to get the latitude and longitude back as numbers.
            // They are formatted invariantly as "lat,long", so the decimal point never depends on
            // the culture.
            var decoded = Settings.DecodeMapPositionWithRadius(encoded);
            InternalEvent ev = new InternalEvent { Parameter = string.Format(CultureInfo.InvariantCulture, "{0},{1}", decoded[0], decoded[1]) };
            // LocationRetrieved later matches the reply by comparing this same "lat,long" string
            // with the entries' decoded text.
            MessagingCenter.Send(ev, "RetrieveLocation");

            // Hides the map so the form shows again with the updated entry.
            this.mapPickupView.IsVisible = false;
        }

        /// <summary>
        /// Closes map clicked
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The associated arguments</param>
        private void CloseMapClicked(object sender, EventArgs e)
        {
            // Only hides the map; neither entry is changed.
            this.mapPickupView.IsVisible = false;
        }

        /// <summary>
        /// Opens or closes the slide panel
        /// </summary>
        private void OpenClosePanel()
        {
            // Marshals onto the main thread because the work changes layout and sends UI messages.
            UiHelper.BeginInvokeOnMainThreadSafe(() =>
                this.OpenClosePanelExecute());
        }

        /// <summary>
        /// Opens or closes the slide panel
        /// </summary>
        private void OpenClosePanelExecute()
        {
            // Full-width mode has no sliding. It saves the filters, clears MainPageCommon.Flights
            // and selects the map-of-flights menu entry, then broadcasts that entry with
            // "MenuEntrySelected".
            if (this.noOpenClose)
            {
                this.SaveFiltersInSettings();
                MainPageCommon.Flights = null;
                NavigationState.MenuSelection.CurrentMenuEntrySelected = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.MapOfFlights);
                MessagingCenter.Send(new InternalEvent { Parameter = NavigationState.MenuSelection.MenuItems.FirstOrDefault(m => m.Kind == MenuKind.MapOfFlights) }, "MenuEntrySelected");
            }
            else
            {
                // The current bounds supply the height kept in the animated target rectangle.
                Rectangle rect = this.grid.Bounds;
                // Closing: the filters are saved before the change check, so the comparison sees
                // the new values.
                if (this.isPaneOpen)
                {
                    // save settings
                    this.SaveFiltersInSettings();

                    // animation potion
                    if (this.AnimationType == 0)
                    {
                        // Width mode shrinks the grid back to the 50-unit tab strip without
                        // animation.
                        this.grid.WidthRequest = OpenCloseActionWidth;
                    }
                    else if (this.AnimationType == 1)
                    {
                        // Animated mode slides the grid to the right edge: with a 360-unit screen,
                        // x = 360 - 50 = 310 and width 50, over 250 ms.
                        Rectangle target = new Rectangle(new Point((UiHelper.DeviceWidth / UiHelper.Density) - OpenCloseActionWidth, 0), new Size(OpenCloseActionWidth, rect.Height));
                        this.grid.LayoutTo(target, 250, Easing.CubicInOut);
                    }

                    // check change
                    if (JsonConvert.SerializeObject(Settings.CurrentFilters()) != this.definedFiltersBeforeOpeningPanel)
                    {
                        MessagingCenter.Send(new InternalEvent(), "FiltersApply");
                    }
                }
                else
                {
                    // animation potion
                    if (this.AnimationType == 0)
                    {
                        // Opening in width mode: 360 - 10 = 350 units, leaving a 10-unit strip on
                        // the left.
                        this.grid.WidthRequest = (UiHelper.DeviceWidth / UiHelper.Density) - EmptyPaddingSpace;
                    }
                    else if (this.AnimationType == 1)
                    {
                        // Animated opening moves the grid to x = 10 with width 350 on a 360-unit
                        // screen, over 250 ms with a spring ease.
                        Rectangle target = new Rectangle(new Point(EmptyPaddingSpace, 0), new Size((UiHelper.DeviceWidth / UiHelper.Density) - EmptyPaddingSpace, rect.Height));
                        this.grid.LayoutTo(target, 250, Easing.SpringOut);
                    }
                }

                // Flipped after either branch, so the next tap takes the other one.
                this.isPaneOpen = !this.isPaneOpen;

                // define color of open close
                this.openClose.BackgroundColor = (Settings.IsFilterDefinedInSettings() ? UiConstants.BrandMainColor : UiConstants.DarkGray).MultiplyAlpha(OpenCloseActionOpacity);
            }
        }

        /// <summary>
        /// Refreshes the filter buttuon
        /// </summary>
        internal void RefreshFilterButton()
        {
            // Brand color when any filter is stored in Settings, dark gray otherwise, both at 0.8
            // alpha.
            this.openClose.BackgroundColor = (Settings.IsFilterDefinedInSettings() ? UiConstants.BrandMainColor : UiConstants.DarkGray).MultiplyAlpha(OpenCloseActionOpacity);
        }

        /// <summary>
        /// Fills the criterias
        /// </summary>
        internal void FillCriterias()
        {
            // Nothing happens until criteria are loaded; the pickers stay empty until then.
            if (MainPageCommon.FilterCriterias != null)
            {
                // insert criterias
                this.flightKindFilter.Items.Clear();
                // Index 0 is always "All". The entry at position i of each criteria collection
                // therefore lands at picker index i + 1, an offset that SaveFiltersInSettings
                // undoes.
                this.flightKindFilter.Items.Insert(0, GlobalResources.FilterAll);
                // "All" stays selected when no key matches the stored setting.
                this.flightKindFilter.SelectedIndex = 0;
                if (MainPageCommon.FilterCriterias.AllFlightKinds != null)
                {
                    foreach (var kind in MainPageCommon.FilterCriterias.AllFlightKinds)
                    {
                        this.flightKindFilter.Items.Add(kind.Value);
                        // Selects the item whose key equals the stored setting. If the stored key
                        // is the third entry, the selected index becomes 3.
                        if (kind.Key == Settings.FilterFlightKind)
                        {
                            this.flightKindFilter.SelectedIndex = this.flightKindFilter.Items.Count - 1;
                        }
                    }
                }

                // Same "All" first pattern, for aircraft kinds.
                this.aircraftKindFilter.Items.Clear();
                this.aircraftKindFilter.Items.Insert(0, GlobalResources.FilterAll);
                this.aircraftKindFilter.SelectedIndex = 0;
                if (MainPageCommon.FilterCriterias.AllAircraftKinds != null)
                {
                    foreach (var kind in MainPageCommon.FilterCriterias.AllAircraftKinds)
                    {
                        this.aircraftKindFilter.Items.Add(kind.Value);
                        if (kind.Key == Settings.FilterAircraftKind)
                        {
                            this.aircraftKindFilter.SelectedIndex = this.aircraftKindFilter.Items.Count - 1;
                        }
                    }
                }

                // Same "All" first pattern, for companies.
                this.companyFilter.Items.Clear();
                this.companyFilter.Items.Insert(0, GlobalResources.FilterAll);
                this.companyFilter.SelectedIndex = 0;
                if (MainPageCommon.FilterCriterias.AllCompanies != null)
                {
                    foreach (var kind in MainPageCommon.FilterCriterias.AllCompanies)
                    {
                        this.companyFilter.Items.Add(kind.Value);
                        if (kind.Key == Settings.FilterCompany)
                        {
                            this.companyFilter.SelectedIndex = this.companyFilter.Items.Count - 1;
                        }
                    }
                }

                // set settings
                if (Settings.FilterDateFrom != null && Settings.FilterDateFrom != default(DateTime)) 
                {
                    // A null or default stored date leaves the picker on the value it already
                    // holds.
                    this.dateFromFilter.Date = (DateTime)Settings.FilterDateFrom;
                }

                if (Settings.FilterDateTo != null && Settings.FilterDateTo != default(DateTime)) 
                {
                    this.dateToFilter.Date = (DateTime)Settings.FilterDateTo;
                }

                // Stored strings go straight into the entries; null gives an empty entry.
                this.startLocationFilter.Text = Settings.FilterStartLocation;
                this.endLocationFilter.Text = Settings.FilterEndLocation;
                this.identifierFilter.Text = Settings.FilterFlightCode;

                // define color of open close
                this.openClose.BackgroundColor = (Settings.IsFilterDefinedInSettings() ? UiConstants.BrandMainColor : UiConstants.DarkGray).MultiplyAlpha(OpenCloseActionOpacity);
                // Taken after all controls are set. Closing the panel compares against this to
                // decide whether to send "FiltersApply".
                this.definedFiltersBeforeOpeningPanel = JsonConvert.SerializeObject(Settings.CurrentFilters());

                // fix map height
                this.FixMapHeight();
            }
        }

        /// <summary>
        /// Fixes the height of the map
        /// </summary>
        private void FixMapHeight()
        {
            if (this.map != null)
            {
                // 30 units less than the height set in PrepareMapPickerView: with a 640-unit
                // screen, 535 - 30 = 505. Runs on fill and before each map display.
                this.map.HeightRequest = (UiHelper.DeviceHeight / UiHelper.Density) - (2 * EmptyPaddingSpace) - MapButtonHeight - MapSliderHeight - 30;
            }
        }

        /// <summary>
        /// Adds the filters
        /// </summary>
        /// <param name="stack">Associated stack</param>
        /// <param name="parentWidth">The parent width</param>
        private void AddFilters(StackLayout stack, double parentWidth)
        {
            // Label 40% and field 60% of the row: a 346-unit width gives 138.4 and 207.6.
            double labelWidth = parentWidth / 2.5;
            double fieldWidth = parentWidth - labelWidth;

            // apply / reset
            StackLayout applyAndResetStack = new StackLayoutDefault
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 5,
                Padding = 5,
            };
            // Apply goes through OpenClosePanel. In sliding mode that closes and saves; in
            // full-width mode it saves and navigates to the map of flights.
            Button apply = new ButtonDefault { Text = this.noOpenClose ? GlobalResources.FiltersApply : GlobalResources.FiltersApply };
            apply.Clicked += this.ApplyButtonClicked;
            applyAndResetStack.Children.Add(apply);
            Button reset = new ButtonDefault { Text = GlobalResources.FiltersReset };
            // Reset only restores the controls; see ResetButtonClicked for when it also saves.
            reset.Clicked += this.ResetButtonClicked;
            applyAndResetStack.Children.Add(reset);
            stack.Children.Add(applyAndResetStack);

            // aircraft kind
            StackLayout aircraftKindRow = new StackLayoutDefault { Orientation = StackOrientation.Horizontal };
            LabelViewDefault aircraftKindLabel = new LabelViewDefault
            {
                WidthRequest = labelWidth,
            };
            // Same label style for every row; see PrepareLabel.
            PrepareLabel(aircraftKindLabel);
            aircraftKindLabel.Label.Text = GlobalResources.FilterKindOfAircraft;
            aircraftKindRow.Children.Add(aircraftKindLabel);
            this.aircraftKindFilter = new PickerExtended
            {
                WidthRequest = fieldWidth,
            };
            // The pickers are still empty here, so only the font size takes effect; FillCriterias
            // adds the items.
            PreparePicker(this.aircraftKindFilter);
            aircraftKindRow.Children.Add(this.aircraftKindFilter);
            stack.Children.Add(aircraftKindRow);

            // flight kind
            StackLayout flightKindRow = new StackLayoutDefault { Orientation = StackOrientation.Horizontal };
            LabelViewDefault flightKindLabel = new LabelViewDefault
            {
                WidthRequest = labelWidth,
            };
            PrepareLabel(flightKindLabel);
            flightKindLabel.Label.Text = GlobalResources.FilterKindOfFlight;
            flightKindRow.Children.Add(flightKindLabel);
            this.flightKindFilter = new PickerExtended
            {
                WidthRequest = fieldWidth,
            };
            PreparePicker(this.flightKindFilter);
            flightKindRow.Children.Add(this.flightKindFilter);
            stack.Children.Add(flightKindRow);

            // company
            StackLayout companyRow = new StackLayoutDefault { Orientation = StackOrientation.Horizontal };
            LabelViewDefault companyLabel = new LabelViewDefault
            {
                WidthRequest = labelWidth,
            };
            PrepareLabel(companyLabel);
            companyLabel.Label.Text = GlobalResources.FilterCompany;
            companyRow.Children.Add(companyLabel);
            this.companyFilter = new PickerExtended
            {
                WidthRequest = fieldWidth,
            };
            PreparePicker(this.companyFilter);
            companyRow.Children.Add(this.companyFilter);
            stack.Children.Add(companyRow);

            // date from
            StackLayout dateFromRow = new StackLayoutDefault { Orientation = StackOrientation.Horizontal };
            LabelViewDefault dateFromLabel = new LabelViewDefault
            {
                WidthRequest = labelWidth
            };
            PrepareLabel(dateFromLabel);
            dateFromLabel.Label.Text = GlobalResources.FilterDateFrom;
            dateFromRow.Children.Add(dateFromLabel);
            this.dateFromFilter = new DatePickerExtended
            {
                WidthRequest = fieldWidth,
                Date = this.dateFromDefault,
            };
            PrepareDatePicker(this.dateFromFilter, true);
            dateFromRow.Children.Add(this.dateFromFilter);
            stack.Children.Add(dateFromRow);

            // date to
            StackLayout dateToRow = new StackLayoutDefault { Orientation = StackOrientation.Horizontal };
            LabelViewDefault dateToLabel = new LabelViewDefault
            {
                WidthRequest = labelWidth
            };
            PrepareLabel(dateToLabel);
            dateToLabel.Label.Text = GlobalResources.FilterDateTo;
            dateToRow.Children.Add(dateToLabel);
            this.dateToFilter = new DatePickerExtended
            {
                WidthRequest = fieldWidth,
                Date = this.dateToDefault,
            };
            PrepareDatePicker(this.dateToFilter, false);
            dateToRow.Children.Add(this.dateToFilter);
            stack.Children.Add(dateToRow);

            // start location
            StackLayout startLocationRow = new StackLayoutDefault { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Fill, };
            LabelViewDefault startLocationLabel = new LabelViewDefault
            {
                WidthRequest = labelWidth,
                HorizontalOptions = LayoutOptions.Start,
            };
            PrepareLabel(startLocationLabel);
            startLocationLabel.Label.Text = GlobalResources.FIlterStartLocation;
            startLocationRow.Children.Add(startLocationLabel);
            StackLayout startLocationFields = new StackLayoutDefault
            {
                Orientation = StackOrientation.Horizontal,
                WidthRequest = fieldWidth,
                Spacing = 5,
            };
            // Leaves room for the 40-unit pin icon and a 10-unit gap: 207.6 - 40 - 10 = 157.6.
            this.startLocationFilter = new EntryDefaultBrandColor { WidthRequest = fieldWidth - MapPickUpSize - EmptyPaddingSpace };
            Image startLocationPickup = new Image
            {
                WidthRequest = MapPickUpSize, 
                HeightRequest = MapPickUpSize,
                VerticalOptions = LayoutOptions.Center, 
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent, 
                Source = PlatformHelper.Picture("map_location_white"),
                Aspect = Aspect.Fill
            };

            TapGestureRecognizer tgrStartLocation = new TapGestureRecognizer();
            // Trims the map height, records that the start entry is the target, then opens the map
            // centered on what the entry currently holds.
            tgrStartLocation.Tapped += (sender, e) => { this.FixMapHeight(); this.mapForStartLocation = true; this.ShowMapPickup(this.startLocationFilter.Text); };
            startLocationPickup.GestureRecognizers.Add(tgrStartLocation);
            startLocationFields.Children.Add(startLocationPickup);
            startLocationFields.Children.Add(this.startLocationFilter);
            startLocationRow.Children.Add(startLocationFields);
            stack.Children.Add(startLocationRow);

            // end location
            StackLayout endLocationRow = new StackLayoutDefault { Orientation = StackOrientation.Horizontal };
            LabelViewDefault endLocationLabel = new LabelViewDefault
            {
                WidthRequest = labelWidth,
            };
            PrepareLabel(endLocationLabel);
            endLocationLabel.Label.Text = GlobalResources.FilterEndLocation;
            endLocationRow.Children.Add(endLocationLabel);
            StackLayout endLocationFields = new StackLayoutDefault
            {
                Orientation = StackOrientation.Horizontal,
                WidthRequest = fieldWidth,
                Spacing = 5,
            };
            // Uses the start entry's width so both location rows line up.
            this.endLocationFilter = new EntryDefaultBrandColor { WidthRequest = this.startLocationFilter.WidthRequest };
            Image endLocationPickup = new Image
            {
                WidthRequest = MapPickUpSize,
                HeightRequest = MapPickUpSize,
                VerticalOptions = LayoutOptions.Center, 
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent, 
                Source = PlatformHelper.Picture("map_location_white"),
                Aspect = Aspect.Fill
            };

            TapGestureRecognizer tgrEndLocation = new TapGestureRecognizer();
            // Same as the start pin, but targets the end entry.
            tgrEndLocation.Tapped += (sender, e) => { this.FixMapHeight(); this.mapForStartLocation = false; this.ShowMapPickup(this.endLocationFilter.Text); };
            endLocationPickup.GestureRecognizers.Add(tgrEndLocation);
            endLocationFields.Children.Add(endLocationPickup);
            endLocationFields.Children.Add(this.endLocationFilter);
            endLocationRow.Children.Add(endLocationFields);
            stack.Children.Add(endLocationRow);

            // flight identifier
            StackLayout flightCodeRow = new StackLayoutDefault { Orientation = StackOrientation.Horizontal };
            LabelViewDefault flightCodeLabel = new LabelViewDefault
            {
                WidthRequest = labelWidth
            };
            PrepareLabel(flightCodeLabel);
            flightCodeLabel.Label.Text = GlobalResources.FilterFlightCode;
            flightCodeRow.Children.Add(flightCodeLabel);
            // No pin icon here, so the entry takes the full field width.
            this.identifierFilter = new EntryDefaultBrandColor { WidthRequest = fieldWidth };
            flightCodeRow.Children.Add(this.identifierFilter);
            stack.Children.Add(flightCodeRow);
        }

        /// <summary>
        /// Shows the map pickup
        /// </summary>
        /// <param name="currentPosition">The current position</param>
        private void ShowMapPickup(string currentPosition)
        {
            // Only a decoded list of exactly three values (latitude, longitude, radius) is used.
            // Anything else, including an empty entry, falls back to the default center and the 10
            // km radius.
            var center = Settings.DecodeMapPositionWithRadius(currentPosition);
            if (center != null && center.Count == 3)
            {
                this.initialCenter.X = center[0];
                this.initialCenter.Y = center[1];
                this.sliderRadius.Value = center[2];
                // Called directly because the label must show the restored radius.
                this.RefreshSliderValue();
            }
            else 
            {
                this.initialCenter.X = UiHelper.DefaultMapState.CenterLatitude;
                this.initialCenter.Y = UiHelper.DefaultMapState.CenterLongitude;
                this.sliderRadius.Value = DefaultRadius;
                this.RefreshSliderValue();
            }

            // display
            this.mapIsInitialized = false;
            this.InitializeMapState();
            // Shows the map over the form.
            this.mapPickupView.IsVisible = true;
            // Widens the grid to the open width, so the map fills the screen even when the panel
            // was collapsed.
            this.grid.WidthRequest = (UiHelper.DeviceWidth / UiHelper.Density) - EmptyPaddingSpace;
        }

        /// <summary>
        /// Encodes the map position
        /// </summary>
        /// <returns>The value</returns>
        private string EncodeMapPosition()
        {
            var mapState = this.map.MapState();
            // The stored radius is a whole km: a slider value of 12.5 rounds to 12 under banker's
            // rounding, and 12.6 rounds to 13.
            return Settings.EncodeMapPositionWithRadius(mapState.CenterLatitude, mapState.CenterLongitude, (int)Math.Round(this.sliderRadius.Value));
        }

        /// <summary>
        /// Resets the button clicked
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The associated arguments</param>
        private void ResetButtonClicked(object sender, EventArgs e)
        {
            // reset
            this.aircraftKindFilter.SelectedIndex = 0;
            // Index 0 is "All" in each picker, which saves as -1.
            this.flightKindFilter.SelectedIndex = 0;
            this.companyFilter.SelectedIndex = 0;
            // Dates go back to their defaults, so they save as null.
            this.dateFromFilter.Date = this.dateFromDefault;
            this.dateToFilter.Date = this.dateToDefault;
            // Empty entries save as null.
            this.startLocationFilter.Text = string.Empty;
            this.endLocationFilter.Text = string.Empty;
            this.identifierFilter.Text = string.Empty;
            // Full-width mode saves at once because it has no close step. In sliding mode the
            // values are saved when the panel closes.
            if (this.noOpenClose)
            {
                this.SaveFiltersInSettings();
            }
        }

        /// <summary>
        /// Applies button clicked
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The associated arguments</param>
        private void ApplyButtonClicked(object sender, EventArgs e)
        {
            this.OpenClosePanel();
        }

        /// <summary>
        /// Saves the filters in settings
        /// </summary>
        private void SaveFiltersInSettings()
        {
            // An index below 1 (that is "All", or no selection) stores -1. Otherwise the key is
            // taken at index - 1 in the criteria's enumeration order, the same order FillCriterias
            // used: index 3 reads ElementAt(2).
            Settings.FilterAircraftKind = this.aircraftKindFilter.SelectedIndex < 1 ? -1 : MainPageCommon.FilterCriterias.AllAircraftKinds.ElementAt(this.aircraftKindFilter.SelectedIndex - 1).Key;
            Settings.FilterFlightKind = this.flightKindFilter.SelectedIndex < 1 ? -1 : MainPageCommon.FilterCriterias.AllFlightKinds.ElementAt(this.flightKindFilter.SelectedIndex - 1).Key;
            Settings.FilterCompany = this.companyFilter.SelectedIndex < 1 ? -1 : MainPageCommon.FilterCriterias.AllCompanies.ElementAt(this.companyFilter.SelectedIndex - 1).Key;
            // A date equal to its panel default is stored as null, meaning no date filter.
            Settings.FilterDateFrom = this.dateFromFilter.Date == this.dateFromDefault ? null : new DateTime?(this.dateFromFilter.Date);
            Settings.FilterDateTo = this.dateToFilter.Date == this.dateToDefault ? null : new DateTime?(this.dateToFilter.Date);
            // Empty or null text is stored as null, so "" and null are treated the same.
            Settings.FilterStartLocation = string.IsNullOrEmpty(this.startLocationFilter.Text) ? null : this.startLocationFilter.Text;
            Settings.FilterEndLocation = string.IsNullOrEmpty(this.endLocationFilter.Text) ? null : this.endLocationFilter.Text;
            Settings.FilterFlightCode = string.IsNullOrEmpty(this.identifierFilter.Text) ? null : this.identifierFilter.Text;
        }

        /// <summary>
        /// Prepares the label
        /// </summary>
        /// <param name="labelView">The association view</param>
        private static void PrepareLabel(LabelViewDefault labelView)
        {
            // Small white single-line text, so labels stay on one line in the 40% column.
            labelView.Label.FontSize = 12; 
            labelView.Label.TextColor = Color.White; 
            labelView.Label.VerticalTextAlignment = TextAlignment.Center; 
            labelView.Label.HorizontalTextAlignment = TextAlignment.Start; 
            labelView.Label.LineBreakMode = LineBreakMode.NoWrap;
        }

        /// <summary>
        /// Prepares the picker
        /// </summary>
        /// <param name="picker">The associated picker</param>
        private static void PreparePicker(PickerExtended picker)
        {
            // Selects the first item only when items exist and nothing is selected.
            if (picker.Items.Count > 0 && picker.SelectedIndex < 0)
            {
                picker.SelectedIndex = 0;
            }

            picker.FontSize = 16;
        }

        /// <summary>
        /// Prepares the date picker
        /// </summary>
        /// <param name="picker">The associated picker</param>
        /// <param name="isFrom">True if from</param>
        private static void PrepareDatePicker(DatePickerExtended picker, bool isFrom)
        {
            // Only the font size is set; isFrom does not change anything here.
            picker.FontSize = 16;
        }

        /// <summary>
        /// Locations the retrieved.
        /// </summary>
        /// <param name="locationResult">The location result.</param>
        internal void LocationRetrieved(LocationResultContainer locationResult)
        {
            // The reply is matched by comparing each entry's decoded "lat,long" string with
            // RequestedPosition, in the same invariant format ApplyMapClicked sent.
            var decoded = Settings.DecodeMapPositionWithRadius(this.startLocationFilter.Text);
            if (decoded.Count >= 3)
            { 
                if (string.Format(CultureInfo.InvariantCulture, "{0},{1}", decoded[0], decoded[1]) == locationResult.RequestedPosition)
                {
                    // Rewrites the entry with the city added, keeping its coordinates and radius.
                    // Returning here means the end entry is not updated for the same reply.
                    this.startLocationFilter.Text = Settings.EncodeMapPositionWithRadiusAndCity(locationResult.City, decoded[0], decoded[1], decoded[2]);
                    return;
                }
            }

            // Checked only when the start entry did not match.
            decoded = Settings.DecodeMapPositionWithRadius(this.endLocationFilter.Text);
            if (decoded.Count >= 3)
            {
                if (string.Format(CultureInfo.InvariantCulture, "{0},{1}", decoded[0], decoded[1]) == locationResult.RequestedPosition)
                {
                    // Same rewrite as for the start entry, with the city added to the end entry.
                    this.endLocationFilter.Text = Settings.EncodeMapPositionWithRadiusAndCity(locationResult.City, decoded[0], decoded[1], decoded[2]);
                }
            }
        }
        #endregion
    }
}
