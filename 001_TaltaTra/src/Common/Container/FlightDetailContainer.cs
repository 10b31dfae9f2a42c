namespace TaltaTra.Common.Container
{
    using System;
    using System.Globalization;
    using TaltaTra.Logic;
    using TaltaTra.Platform;
    using Resources;
    using Ui.Helper;
    using Xamarin.Forms;

    /// <summary>
    /// Flight detail container.
    /// </summary>
    internal class FlightDetailContainer : CallBaseContainer
    {
        /// <summary>
        /// Tolerance for circuit.
        /// </summary>
        private const double CircuitTolerance = 0.2;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaltaTra.Common.Container.FlightDetailContainer"/> class.
        /// </summary>
        public FlightDetailContainer()
        {
            //// Let's create some child containers.
            this.StartLocation = new LocationContainer();
            // Every child container is created up front, so the formatted and circuit getters can
            // read StartLocation and EndLocation without a null check unless a caller later
            // assigns null to them.
            this.EndLocation = new LocationContainer();
            this.Pilot = new PilotContainer();
            this.Company = new CompanyContainer();
            this.Aircraft = new AircraftContainer();
        }

        /// <summary>
        /// Gets or sets the flight identifier.
        /// </summary>
        /// <value>The flight identifier.</value>
        public int FlightId { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the start location.
        /// </summary>
        /// <value>The start location.</value>
        public LocationContainer StartLocation { get; set; }

        /// <summary>
        /// Gets or sets the end location.
        /// </summary>
        /// <value>The end location.</value>
        public LocationContainer EndLocation { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is circuit.
        /// </summary>
        /// <value><c>true</c> if this instance is circuit; otherwise, <c>false</c>.</value>
        internal bool IsCircuit
        {
            get
            {
                // A flight counts as a circuit when start and end differ by less than 0.2 degrees
                // on both axes, e.g. start 46.50/6.60 and end 46.62/6.71 is a circuit, while a
                // latitude gap of exactly 0.2 is not.
                return Math.Abs(this.StartLocation.Longitude - this.EndLocation.Longitude) < FlightDetailContainer.CircuitTolerance
                && Math.Abs(this.StartLocation.Latitude - this.EndLocation.Latitude) < FlightDetailContainer.CircuitTolerance;
            }
        }

        /// <summary>
        /// Gets the start formatted.
        /// </summary>
        /// <value>The start formatted.</value>
        public string StartFormatted
        {
            get
            {
                // Produces "City (Country)"; a null city or country gives an empty slot, e.g. "
                // (Switzerland)", and never an exception.
                return this.StartLocation.City + " (" + this.StartLocation.Country + ")";
            }
        }

        /// <summary>
        /// Gets the end formatted.
        /// </summary>
        /// <value>The end formatted.</value>
        public string EndFormatted
        {
            get
            {
                // Same "City (Country)" shape as the start, so both ends read alike in the UI.
                return this.EndLocation.City + " (" + this.EndLocation.Country + ")";
            }
        }

        /// <summary>
        /// Gets or sets the take off date.
        /// </summary>
        /// <value>The take off date.</value>
        public string TakeOffDate { get; set; }

        /// <summary>
        /// Gets or sets the landing date.
        /// </summary>
        /// <value>The landing date.</value>
        public string LandingDate { get; set; }

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public string Duration { get; set; }

        /// <summary>
        /// Gets or sets the available seats.
        /// </summary>
        /// <value>The available seats.</value>
        public int AvailableSeats { get; set; }

        /// <summary>
        /// Gets the available seats formatted.
        /// </summary>
        /// <value>The available seats formatted.</value>
        public string AvailableSeatsFormatted
        {
            get
            {
                // Invariant culture keeps the seat count formatted the same on every device
                // language; only the resource format string varies.
                return string.Format(CultureInfo.InvariantCulture, GlobalResources.AvailableSeatsFormat, this.AvailableSeats);
            }
        }

        /// <summary>
        /// Gets or sets the price by seat.
        /// </summary>
        /// <value>The price by seat.</value>
        public decimal PriceBySeat { get; set; }

        /// <summary>
        /// Gets or sets the currency.
        /// </summary>
        /// <value>The currency.</value>
        public string Currency { get; set; }

        /// <summary>
        /// Gets or sets the price text.
        /// </summary>
        /// <value>The price text.</value>
        public string PriceText { get; set; }

        /// <summary>
        /// Gets or sets the flight kind.
        /// </summary>
        /// <value>The flight kind.</value>
        public string FlightKind { get; set; }

        /// <summary>
        /// Gets or sets the pilot.
        /// </summary>
        /// <value>The pilot.</value>
        public PilotContainer Pilot { get; set; }

        /// <summary>
        /// Gets or sets the company.
        /// </summary>
        /// <value>The company.</value>
        public CompanyContainer Company { get; set; }

        /// <summary>
        /// Gets or sets the aircraft.
        /// </summary>
        /// <value>The aircraft.</value>
        public AircraftContainer Aircraft { get; set; }

        /// <summary>
        /// Gets the name of the aircraft model.
        /// </summary>
        /// <value>The name of the aircraft model.</value>
        public string AircraftModel
        {
            get
            {
                // An aircraft id of zero or less means no specific aircraft is assigned, so the
                // model is left blank rather than showing a default value.
                if (this.Aircraft != null && this.Aircraft.AircraftId > 0)
                {
                    return this.Aircraft.Model;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the name of the aircraft identifier.
        /// </summary>
        /// <value>The name of the aircraft identifier.</value>
        public string AircraftIdentifier
        {
            get
            {
                var result = string.Empty;

                // With a known aircraft its registration identifier is shown; without an id the
                // kind name stands in, and a null aircraft yields an empty string.
                if (this.Aircraft != null && this.Aircraft.AircraftId > 0)
                {
                    result = this.Aircraft.Identifier;
                }
                else if (this.Aircraft != null)
                {
                    result = this.Aircraft.KindNameText;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the image for aircraft.
        /// </summary>
        /// <value>The image for aircraft.</value>
        public ImageSource AircraftImageForList
        {
            get
            {
                ImageSource result = null;

                // Follows the same rule as the identifier: a specific aircraft uses its own list
                // picture, otherwise the picture for its kind, and a null aircraft gives null.
                if (this.Aircraft != null && this.Aircraft.AircraftId > 0)
                {
                    result = this.Aircraft.ImageForList;
                }
                else if (this.Aircraft != null)
                {
                    result = this.Aircraft.ImageForKindName;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the image for take off.
        /// </summary>
        /// <value>The image for take off.</value>
        public ImageSource ImageForTakeOff
        {
            get
            {
                // The file name is resolved per platform by PlatformHelper, so the same key works
                // on each device.
                return ImageSource.FromFile(PlatformHelper.PictureName("takeoff"));
            }
        }

        /// <summary>
        /// Gets the image for landing.
        /// </summary>
        /// <value>The image for landing.</value>
        public ImageSource ImageForLanding
        {
            get
            {
                return ImageSource.FromFile(PlatformHelper.PictureName("landing"));
            }
        }

        /// <summary>
        /// Gets or sets the meeting date.
        /// </summary>
        /// <value>The meeting date.</value>
        public string MeetingDate { get; set; }

        /// <summary>
        /// Gets or sets the meeting location.
        /// </summary>
        /// <value>The meeting location.</value>
        public LocationContainer MeetingLocation { get; set; }

        /// <summary>
        /// Gets the meeting point.
        /// </summary>
        /// <value>The meeting point.</value>
        public string MeetingPoint
        {
            get
            {
                // MeetingDate may be null; concatenation then yields " detail" with a leading
                // space, and with no location the date alone is returned.
                var result = this.MeetingDate;

                if (this.MeetingLocation != null)
                {
                    result += " " + this.MeetingLocation.Detail;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the share title.
        /// </summary>
        /// <value>The share title.</value>
        public string ShareTitle { get; set; }

        /// <summary>
        /// Gets or sets the share description.
        /// </summary>
        /// <value>The share description.</value>
        public string ShareDescription { get; set; }

        /// <summary>
        /// Gets or sets the share link.
        /// </summary>
        /// <value>The share link.</value>
        public string ShareLink { get; set; }

        /// <summary>
        /// Gets or sets the share image link.
        /// </summary>
        /// <value>The share image link.</value>
        public string ShareImageLink { get; set; }
    }
}
