/*
 * Supplies FFImageLoading settings for cached images and routes the library's log messages to the
 * app's Logger. The Configuration getter builds a new object on each read, and the nested
 * MiniLogger prefixes each message with "CachedImage" and writes it through Logger.LogInfo, errors
 * included.
 */
namespace TaltaTra.Ui.Helper
{
    using FFImageLoading.Config;
    using FFImageLoading.Helpers;
    using FFImageLoading.Work;

    using TaltaTra.Logic;

    /// <summary>
    ///     Class CachedImageConfiguration.
    /// </summary>
    public static class CachedImageConfiguration
    {
        /// <summary>
        ///     Gets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public static Configuration Configuration
        {
            get
            {
                // Transparency loading and all fade animations are off, placeholders go through
                // the same transformations as images, and downsampling uses the library's default
                // interpolation; a fade duration of 100 is still set although fading is disabled.
                var configuration = new Configuration
                                        {
                                            MaxCacheSize =
                                                0,
                                            LoadWithTransparencyChannel
                                                = false,
                                            FadeAnimationEnabled
                                                = false,
                                            FadeAnimationForCachedImages
                                                = false,
                                            FadeAnimationDuration
                                                = 100,
                                            TransformPlaceholders
                                                = true,
                                            DownsampleInterpolationMode
                                                =
                                                InterpolationMode
                                                .
                                                Default,
                                            HttpHeadersTimeout
                                                = 15,
                                            HttpReadTimeout
                                                = 30
                                        };

                // Since each read yields a new instance, a caller can adjust its copy without
                // affecting later reads.
                return configuration;
            }
        }

        /// <summary>
        ///     Class MiniLogger. Implements the <see cref="FFImageLoading.Helpers.IMiniLogger" />
        /// </summary>
        /// <seealso cref="FFImageLoading.Helpers.IMiniLogger" />
        private class MiniLogger : IMiniLogger
        {
            /// <summary>
            ///     Debugs the specified message.
            /// </summary>
            /// <param name="message">The message.</param>
            public void Debug(string message)
            {
                // The CachedImage prefix lets library messages be told apart from the app's own
                // entries in the log.
                Logger.LogInfo("CachedImage " + message);
            }

            /// <summary>
            ///     Errors the specified error message.
            /// </summary>
            /// <param name="errorMessage">The error message.</param>
            public void Error(string errorMessage)
            {
                // Errors also go to LogInfo rather than a separate error level, told apart only by
                // the "CachedImage error:" prefix.
                Logger.LogInfo("CachedImage error: " + errorMessage);
            }

            /// <summary>
            ///     Errors the specified error message.
            /// </summary>
            /// <param name="errorMessage">The error message.</param>
            /// <param name="ex">The ex.</param>
            public void Error(string errorMessage, System.Exception ex)
            {
                // The exception is reduced to its runtime type name and message, giving
                // "CachedImage exception: " then the message, a space, the type name, a space and
                // the exception's message; the stack trace and inner exceptions are not written.
                Logger.LogInfo("CachedImage exception: " + errorMessage + " " + ex.GetType() + " " + ex.Message);
            }
        }
    }
}
