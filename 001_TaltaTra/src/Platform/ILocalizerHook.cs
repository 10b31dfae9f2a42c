namespace TaltaTra.Platform
{
    using System.Globalization;

    /// <summary>
    /// Localizer hook.
    /// </summary>
    internal interface ILocalizerHook
    {
        /// <summary>
        /// Gets the current cultureInfo.
        /// </summary>
        /// <returns>The current cultureInfo.</returns>
        CultureInfo GetCurrentCultureInfo();
    }
}
