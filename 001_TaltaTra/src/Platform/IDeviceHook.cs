namespace TaltaTra.Platform
{
    /// <summary>
    /// Device hook.
    /// </summary>
    internal interface IDeviceHook
    {
        /// <summary>
        /// Screens the width.
        /// </summary>
        /// <returns>The width.</returns>
        int ScreenWidth();

        /// <summary>
        /// Screens the height.
        /// </summary>
        /// <returns>The height.</returns>
        int ScreenHeight();

        /// <summary>
        /// Navigation bar height.
        /// </summary>
        /// <returns>Navigation bar height.</returns>
        int NavigationBarHeight();

        /// <summary>
        /// Density.
        /// </summary>
        /// <returns>The density.</returns>
        float Density();

        /// <summary>
        /// Determines whether this is landscape.
        /// </summary>
        /// <returns><c>true</c> if this is landscape; otherwise, <c>false</c>.</returns>
        bool IsLandscape();

        /// <summary>
        /// Returns application version.
        /// </summary>
        /// <returns>Application version.</returns>
        string ApplicationVersion();
    }
}
