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
        Facebook = 1
    }
}
