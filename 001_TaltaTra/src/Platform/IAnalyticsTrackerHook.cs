namespace TaltaTra.Platform
{
    /// <summary>
    /// Analytics tracker hook.
    /// </summary>
    internal interface IAnalyticsTrackerHook
    {
        /// <summary>
        /// Tracks the display of the view.
        /// </summary>
        /// <param name="screenName">Screen name.</param>
        void TrackViewDisplay(string screenName);
    }
}
