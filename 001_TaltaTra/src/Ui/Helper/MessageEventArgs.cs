/*
 * Immutable event data carrying a message, a news identifier and an options string, all fixed at
 * construction since the setters are private.
 */
namespace TaltaTra.Ui.Helper
{
    using System;

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message, string newsId, string options)
        {
            Message = message;
            NewsId = newsId;
            Options = options;
        }

        public string Message { get; private set; }

        public string NewsId { get; private set; }

        public string Options { get; private set; }
    }
}
