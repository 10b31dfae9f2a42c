namespace TaltaTra.Platform
{
    using System;
    using Ui.Helper;

    /// <summary>
    /// Notification hook.
    /// </summary>
    public interface INotificationHook
    {
        /// <summary>
        /// Occurs when registered.
        /// </summary>
        event EventHandler<RegisterEventArgs> Registered;

        /// <summary>
        /// Occurs when message received.
        /// </summary>
        event EventHandler<MessageEventArgs> MessageReceived;

        /// <summary>
        /// Initializes the notifications.
        /// </summary>
        /// <param name="code">Code.</param>
        void InitializeNotifications(string code);

        /// <summary>
        /// Gets or sets a value indicating whether this instance are events set.
        /// </summary>
        /// <value><c>true</c> if this instance are events set; otherwise, <c>false</c>.</value>
        bool AreEventsSet { get; set; }
    }
}
