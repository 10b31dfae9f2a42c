namespace TaltaTra.Platform
{
    using System;
    using Common.Helper;

    /// <summary>
    /// Display alert hook.
    /// </summary>
    public interface IDisplayAlertHook
    {
        /// <summary>
        /// Occurs when alert result.
        /// </summary>
        event EventHandler<BooleanEventArgs> AlertResult;

        /// <summary>
        /// Display the alert message.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="accept">Accept.</param>
        /// <param name="cancel">Cancel.</param>
        void DisplayAlert(string title, string message, string accept, string cancel);

        /// <summary>
        /// Display the alert message.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="accept">Accept.</param>
        void DisplayAlert(string title, string message, string accept);

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TaltaTra.Platform.IDisplayAlertHook"/> are events set.
        /// </summary>
        /// <value><c>true</c> if are events set; otherwise, <c>false</c>.</value>
        bool AreEventsSet { get; set; }
    }
}
