namespace TaltaTra.Logic
{
    /// <summary>
    /// Holds the settings for one OAuth provider. The setters are private, so the values are fixed
    /// by the constructor.
    /// </summary>
    class OAuthSettings
    {
        /// <param name="clientId">A token provided by the authentication service that uniquely identifies the application</param>
        /// <param name="scope">The kind of user information requested. Can be empty if no information is needed</param>
        /// <param name="authorizeUrl">The webpage to show in order to request the user to connect to the service</param>
        /// <param name="redirectUrl">Once a connection was requested, the authentication service will give an answer via a webpage.</param>
        internal OAuthSettings(string clientId, string scope, string authorizeUrl, string redirectUrl)
        {
            ClientId = clientId;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl;
        }

        public string ClientId { get; private set; }
        public string Scope { get; private set; }
        public string AuthorizeUrl { get; private set; }
        public string RedirectUrl { get; private set; }
    }
}
