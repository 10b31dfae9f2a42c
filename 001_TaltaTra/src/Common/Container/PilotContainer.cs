namespace TaltaTra.Common.Container
{
    using System.Globalization;
    using TaltaTra.Logic;
    using Ui.Helper;

    /// <summary>
    /// Pilot container.
    /// </summary>
    internal class PilotContainer
    {

        /// <summary>
        /// Gets or sets the pilot identifier.
        /// </summary>
        /// <value>The pilot identifier.</value>
        public int PilotId { get; set; }

        /// <summary>
        /// Gets or sets the complete name of the pilot.
        /// </summary>
        /// <value>The name of the complete.</value>
        public string CompleteName { get; set; }

        /// <summary>
        /// Gets or sets the image URL.
        /// </summary>
        /// <value>The image URL.</value>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the total flights hours.
        /// </summary>
        /// <value>The total flights hours.</value>
        public int TotalFlightHours { get; set; }

        /// <summary>
        /// Gets or sets the total landings.
        /// </summary>
        /// <value>The total landings.</value>
        public int TotalLandings { get; set; }

        /// <summary>
        /// Gets or sets the licenses.
        /// </summary>
        /// <value>The licenses.</value>
        public string Licenses { get; set; }

        /// <summary>
        /// Gets the image for list.
        /// </summary>
        /// <value>The image for list.</value>
        public string ImageForList
        {
            get
            {
                if (!string.IsNullOrEmpty(this.ImageUrl))
                {
                    // The base address depends on the API call language, and the server crops the
                    // picture to 200 by 200 pixels; the path is appended without URL encoding.
                    return string.Format(CultureInfo.InvariantCulture, LogicConstants.BaseUri(UiHelper.LanguageForApiCall), "Helper/CropPicture?picturePath=" + this.ImageUrl + "&width=200&height=200");
                }

                // Null, rather than an empty string, signals that the pilot has no picture.
                return null;
            }
        }
    }
}
