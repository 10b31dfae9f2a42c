/*
 * One error in a call result: a numeric code and a message, which default to 0 and an empty
 * string.
 */
namespace TaltaTra.Common.Container
{
    internal class CallErrorContainer
    {
        internal CallErrorContainer()
        {
            ErrorCode = 0;
            ErrorMessage = string.Empty;
        }

        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; }
    }
}
