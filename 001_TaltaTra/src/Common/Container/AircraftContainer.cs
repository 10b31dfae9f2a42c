/*
 * Bindable description of one aircraft. Its computed properties turn the kind name into a local
 * picture and turn ImageUrl into a crop request address built from the base URI for the current
 * API language.
 */
namespace TaltaTra.Common.Container
{
    using System.Globalization;

    using TaltaTra.Logic;
    using TaltaTra.Platform;
    using TaltaTra.Ui.Helper;

    using Xamarin.Forms;

    public class AircraftContainer
    {
        public int AircraftId { get; set; }

        public string KindName { get; set; }

        public string ImageNameForKindName
        {
            get { return UiHelper.KindNamePicture(KindName); }
        }

        /// <summary>
        /// Resolves the same picture name as ImageNameForKindName through
        /// PlatformHelper.PictureName and loads it as a file source. A new ImageSource is created
        /// on each read.
        /// </summary>
        public ImageSource ImageForKindName
        {
            get { return ImageSource.FromFile(PlatformHelper.PictureName(UiHelper.KindNamePicture(KindName))); }
        }

        public string KindNameText { get; set; }

        public string Model { get; set; }

        public string Identifier { get; set; }

        public string ImageUrl { get; set; }

        /// <summary>
        /// BaseUri's result serves as the format string, with the crop path (width 200) as argument
        /// 0. A null or empty ImageUrl yields null.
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
