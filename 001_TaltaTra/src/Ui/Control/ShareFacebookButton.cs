namespace TaltaTra.Ui.Control
{
    using Xamarin.Forms;

    /// <summary>
    ///     Class ShareFacebookButton.
    /// </summary>
    public class ShareFacebookButton : Button
    {
        /// <summary>
        ///     Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        ///     Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        ///     Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public string Link { get; set; }
    }
}
