namespace TaltaTra.Common
{

    /// <summary>
    /// Authentication kind.
    /// </summary>
    internal enum AuthenticationKind
    {
        /// <summary>
        /// Normal.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Facebook.
        /// </summary>
        Facebook = 1,

        /// <summary>
        /// E-mail and password (same as Normal).
        /// </summary>
        Mail = Normal,

        /// <summary>
        /// No external authentication (same as Normal).
        /// </summary>
        None = Normal,

        /// <summary>
        /// User and password (same as Normal).
        /// </summary>
        UserAndPassword = Normal
    }
}
