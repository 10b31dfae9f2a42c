/*
 * Describes one flight for display: locations, takeoff date, seats, price, kind and company, plus
 * computed properties that format text and pick images for list cells. When IsDummy is set, the
 * location and seat texts become empty, the kind, takeoff and landing images become null, and the
 * outline turns white, so the entry renders blank. IsCircuit and the two Near checks compare
 * coordinates within fixed tolerances. These and the location texts read StartLocation or
 * EndLocation without null checks, so both must be set first.
 */
namespace TaltaTra.Common.Container
{
    using System;
    using System.Globalization;

    using TaltaTra.Logic;
    using TaltaTra.Platform;
    using TaltaTra.Resources;
    using TaltaTra.Ui.Helper;

    using Xamarin.Forms;

    public class FlightContainer
    {
        /// <summary>
        /// Largest difference allowed on each coordinate separately for start and end to count as
        /// one place in IsCircuit. The comparison is strict, so a gap of exactly this size fails.
        /// </summary>
        private const double CircuitTolerance = 0.05;

        /// <summary>
        /// The same per-coordinate bound, used when comparing this flight's locations with another
        /// flight's.
        /// </summary>
        private const double NearTolerance = 0.05;

        public bool IsDummy { get; set; }

        public int FlightId { get; set; }

        public string Identifier { get; set; }

        public LocationContainer StartLocation { get; set; }

        public LocationContainer EndLocation { get; set; }

        internal bool IsCircuit
        {
            get
            {
                // Both differences must be below 0.05. A start at (46.90, 7.40) and an end at
                // (46.93, 7.44) differ by 0.03 and 0.04, so they form a circuit; an end at
                // latitude 46.96 does not.
                return Math.Abs(StartLocation.Longitude - EndLocation.Longitude) < CircuitTolerance &&
                       Math.Abs(StartLocation.Latitude - EndLocation.Latitude) < CircuitTolerance;
            }
        }

        /// <summary>
        /// True when this flight's end lies within NearTolerance of the other flight's end on both
        /// latitude and longitude. The other flight must be non-null and have an EndLocation.
        /// </summary>
        internal bool IsEndLocationNearOther(FlightContainer other)
        {
            return Math.Abs(EndLocation.Longitude - other.EndLocation.Longitude) < NearTolerance &&
                Math.Abs(EndLocation.Latitude - other.EndLocation.Latitude) < NearTolerance;
        }

        /// <summary>
        /// Start-location counterpart of IsEndLocationNearOther, with the same tolerance and the
        /// same requirement on the other flight.
        /// </summary>
        internal bool IsStartLocationNearOther(FlightContainer other)
        {
            return Math.Abs(StartLocation.Longitude - other.StartLocation.Longitude) < NearTolerance &&
                Math.Abs(StartLocation.Latitude - other.StartLocation.Latitude) < NearTolerance;
        }

        public string StartFormatted
        {
            get
            {
                if (IsDummy)
                {
                    return string.Empty;
                }
                // Joins the city and country as City (Country); for example, Paris and France give
                // Paris (France).
                return StartLocation.City + " (" + StartLocation.Country + ")";
            }
        }

        public string EndFormatted
        {
            get
            {
                if (IsDummy)
                {
                    return string.Empty;
                }
                return EndLocation.City + " (" + EndLocation.Country + ")";
            }
        }

        public string TakeOffDate { get; set; }

        public int AvailableSeats { get; set; }

        public string AvailableSeatsFormatted
        {
            get
            {
                if (IsDummy)
                {
                    return string.Empty;
                }
                // GlobalResources.AvailableSeatsFormat is the format string, with the seat count
                // as argument 0, formatted in the invariant culture.
                return string.Format(
                    CultureInfo.InvariantCulture,
                    GlobalResources.AvailableSeatsFormat,
                    AvailableSeats);
            }
        }

        public decimal PriceBySeat { get; set; }

        public string Currency { get; set; }

        public string PriceText { get; set; }

        public string FlightKind { get; set; }

        public string Company { get; set; }

        public string FlightKindAndCompany
        {
            get
            {
                // With no company, FlightKind alone is returned, and it may itself be null.
                if (string.IsNullOrEmpty(Company))
                {
                    return FlightKind;
                }

                // Joins the company and the bracketed kind with a space. Company North with
                // FlightKind Tour gives North (Tour); with an empty FlightKind the result is North
                // followed by a trailing space.
                return
                    string.Join(
                        " ",
                        new[]
                            {
                                string.IsNullOrEmpty(Company) ? string.Empty : Company,
                                string.IsNullOrEmpty(FlightKind) ? string.Empty : "(" + FlightKind + ")"
                            });
            }
        }

        public string ImageUrl { get; set; }

        /// <summary>
        /// Builds the same crop request address as AircraftContainer and CompanyContainer. It does
        /// not check IsDummy, so a dummy that has an ImageUrl still gets an address.
        /// </summary>
        public string ImageForList
        {
            get
            {
                if (!string.IsNullOrEmpty(ImageUrl))
                {
                    return
                        string.Format(
                            CultureInfo.InvariantCulture,
                            LogicConstants.BaseUri(UiHelper.LanguageForApiCall),
                            "Helper/CropPicture?picturePath=" + ImageUrl + "&width=200&height=");
                }
                return null;
            }
        }

        public string AircraftKindName { get; set; }

        /// <summary>
        /// Null for a dummy. Otherwise it returns the name from UiHelper.KindNamePicture, which
        /// falls back to aircraft_red_top for a missing or unknown kind.
        /// </summary>
        public string ImageNameForKindName
        {
            get
            {
                if (IsDummy)
                {
                    return null;
                }
                return UiHelper.KindNamePicture(AircraftKindName);
            }
        }

        public ImageSource ImageForKindName
        {
            get
            {
                if (IsDummy)
                {
                    return null;
                }
                return ImageSource.FromFile(PlatformHelper.PictureName(UiHelper.KindNamePicture(AircraftKindName)));
            }
        }

        /// <summary>
        /// The takeoff and landing icons use fixed picture names, resolved per platform by
        /// PlatformHelper.PictureName.
        /// </summary>
        public ImageSource ImageForTakeOff
        {
            get
            {
                if (IsDummy)
                {
                    return null;
                }
                return ImageSource.FromFile(PlatformHelper.PictureName("takeoff"));
            }
        }

        public ImageSource ImageForLanding
        {
            get
            {
                if (IsDummy)
                {
                    return null;
                }
                return ImageSource.FromFile(PlatformHelper.PictureName("landing"));
            }
        }

        /// <summary>
        /// A dummy's outline is white; every other flight's outline is gray.
        /// </summary>
        public Color OutlineColor
        {
            get
            {
                if (IsDummy)
                {
                    return Color.White;
                }
                return Color.Gray;
            }
        }
    }
}
