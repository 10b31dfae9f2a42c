/*
 * Company details: id, name, phone, web link, and an image path that ImageForList turns into a
 * crop request address in the same way as AircraftContainer.
 */
namespace TaltaTra.Common.Container
{
    using System.Globalization;

    using TaltaTra.Logic;
    using TaltaTra.Ui.Helper;

    internal class CompanyContainer
    {
        public int CompanyId { get; set; }

        public string CompanyName { get; set; }

        public string Phone { get; set; }

        public string WebLink { get; set; }

        public string ImageUrl { get; set; }

        /// <summary>
        /// Returns null when ImageUrl is null or empty. Otherwise the path goes into the crop query
        /// with width 200, inside the format given by BaseUri.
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
    }
}
