namespace TaltaTra.Common
{

    /// <summary>
    /// Language.
    /// </summary>
    internal enum Language
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// French.
        /// </summary>
        French = 1,

        /// <summary>
        /// English.
        /// </summary>
        English = 2,

        /// <summary>
        /// German.
        /// </summary>
        German = 3
    }
}
