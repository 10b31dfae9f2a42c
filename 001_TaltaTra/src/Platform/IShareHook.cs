namespace TaltaTra.Platform
{
    /// <summary>
    /// Hook for sharing on social networks.
    /// </summary>
    internal interface IShareHook
    {
        /// <summary>
        /// Shares the facebook.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="description">Description.</param>
        /// <param name="link">Link.</param>
        /// <param name="imageUrl">Image URL.</param>
        void ShareFacebook(string title, string description, string link, string imageUrl);

        /// <summary>
        /// Shares the other.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="description">Description.</param>
        /// <param name="link">Link.</param>
        void ShareOther(string title, string description, string link);
    }
}
