namespace TaltaTra.Ui.Helper
{
    /// <summary>
    ///     Class InternalEvent.
    /// </summary>
    internal class InternalEvent
    {
        /// <summary>
        ///     The menu entry selected
        /// </summary>
        internal const string MenuEntrySelected = "MenuEntrySelected";

        /// <summary>
        ///     The show menu
        /// </summary>
        internal const string ShowMenu = "ShowMenu";

        /// <summary>
        ///     The orientation changed
        /// </summary>
        internal const string OrientationChanged = "OrientationChanged";

        /// <summary>
        ///     The menu presented changed
        /// </summary>
        internal const string MenuPresentedChanged = "MenuPresentedChanged";

        /// <summary>
        ///     The account loaded
        /// </summary>
        internal const string AccountLoaded = "AccountLoaded";

        /// <summary>
        ///     The open flight detail
        /// </summary>
        internal const string OpenFlightDetail = "OpenFlightDetail";

        /// <summary>
        ///     The filters apply
        /// </summary>
        internal const string FiltersApply = "FiltersApply";

        /// <summary>
        ///     The retrieve location
        /// </summary>
        internal const string RetrieveLocation = "RetrieveLocation";

        /// <summary>
        ///     Gets or sets the parameter.
        /// </summary>
        /// <value>The parameter.</value>
        internal object Parameter { get; set; }
    }
}
