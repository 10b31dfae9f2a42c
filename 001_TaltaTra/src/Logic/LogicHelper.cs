using TaltaTra.Common;
using TaltaTra.Common.Container;


using TaltaTra.Helpers;

namespace TaltaTra.Logic
{
    static class LogicHelper
    {
        /// <summary>
        /// Return the language used by the server
        /// </summary>
        /// <param name="language">The language</param>
        internal static string LanguageValueForApiCall (Common.Language language)
        {
            if (language == Common.Language.French)
            {
                return "fr";
            }
            if (language == Common.Language.German)
            {
                return "de";
            }
            // Every language other than French and German falls back to English.
            return "en";
        }

        /// <summary>
        /// Builds a fresh container on each read, from the settings as they are at that moment.
        /// </summary>
        internal static AccountContainer AuthenticationContainer
        {
            get
                {
                var container = new AccountContainer();

                container.DeviceId = Settings.DeviceId;
                container.Language = Ui.Helper.Languages.CultureForLanguage(Settings.CurrentLanguage).TwoLetterISOLanguageName;

                container.Email = Settings.AuthenticationEmailNow;
                // Only Facebook is sent as external. Every other kind is sent as Mail with the
                // stored password.
                if (Settings.AuthenticationKindNow == AuthenticationKind.Facebook)
                {
                    container.ExternalAuthorizationKind = (int)AuthenticationKind.Facebook;
                    container.ExternalAuthorizationKey = Settings.AuthenticationKeyNow;

                    // The service will check if the password is correct meaning the external authentication has been checked before
                    container.Password = CommonHelper.MD5Hash(container.Email + container.ExternalAuthorizationKey + LogicConstants.HashPrivateKey);
                }
                else
                {
                    container.ExternalAuthorizationKind = (int)AuthenticationKind.Mail;
                    container.Password = Settings.AuthenticationPasswordNow;
                }
                return container;
            }
        }

        /// <summary>
        /// Return a suitable zoom level corresponding to latitude and longitude differences
        /// </summary>
        /// <param name="deltaLongitude">The longitude delta</param>
        /// <param name="deltaLatitude">The latitude delta</param>
        internal static float ZoomLevelForZone(double deltaLongitude, double deltaLatitude)
        {
            // Bands are tested from the largest delta down and the first match wins, so a wider
            // zone gets a lower zoom. Limits are strict: deltas 3.5 and 0.2 give 6, a delta of
            // exactly 4 gives 6, and both at most 1 give 8.
            float zoomLevel = 8;

            if ((deltaLongitude > 4) || (deltaLatitude > 4))
            {
                zoomLevel = 4;
            }
            else if ((deltaLongitude > 3) || (deltaLatitude > 3))
            {
                zoomLevel = 6;
            }
            else if ((deltaLongitude > 1) || (deltaLatitude > 1))
            {
                zoomLevel = 7;
            }
            return zoomLevel;
        }
    }
}
