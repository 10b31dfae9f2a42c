namespace TaltaTra.Logic
{
    static class LogicConstants
    {
        internal const string AnalyticsTrackingId = "YOUR_ANALYTICS_TRACKING_ID";

        /// <summary>
        /// The analytics application name
        /// Use to keep track of user preferences
        /// </summary>
        internal const string AnalyticsApplicationName = "BelvaTia";

        /// <summary>
        /// Used to represent  true in a web service call
        /// </summary>
        internal const int TrueConstant = 1;

        /// <summary>
        /// Used to represent  false in a web service call
        /// </summary>
        internal const int FalseConstant = 0;

        internal const string ApplicationName = "BelvaTia";

        /// <summary>
        /// Used for password hash for external connection
        /// </summary>
        internal const string HashPrivateKey = "YOUR_HASH_PRIVATE_KEY";

        /// <summary>
        /// This is not const, so it can be reassigned at run time. Every URL built below reads it
        /// at the moment of the call.
        /// </summary>
        internal static string Domain = "https://service.example"; 

        /// <summary>
        /// Token used to identify this application to facebook
        /// </summary>
        internal const string FacebookClientId = "YOUR_FACEBOOK_CLIENT_ID";

        internal const string InsightsTrackingId = "YOUR_INSIGHTS_API_KEY";

        /// <summary>
        /// This is the standard tile path, with zoom, x and y in that order.
        /// </summary>
        internal const string OpenStreetMapLayerSource = "http://a.tile.openstreetmap.org/{0}/{1}/{2}.png";
        
        internal static string BaseUri(TaltaTra.Common.Language language)
        {
            return DefaultDomain(language) + "/api/V1/" + LogicHelper.LanguageValueForApiCall(language) + "/{0}";
        }

        internal static string DefaultWebpage(TaltaTra.Common.Language language)
        {
            return DefaultDomain(language);
        }

        /// <summary>
        /// The language is ignored, so all languages share one domain.
        /// </summary>
        internal static string DefaultDomain (TaltaTra.Common.Language language)
        {
            return Domain;
        }

        internal static string TermsWebPage(string language)
        {
            return Domain + "/" + language + "/Home/TermsConditions"; 
        }
    }
}
