/*
 * One warning in a call result: a numeric code and a message, which default to 0 and an empty
 * string.
 */
namespace TaltaTra.Common.Container
{
    internal class CallWarningContainer
    {
        internal CallWarningContainer()
        {
            WarningCode = 0;
            WarningMessage = string.Empty;
        }

        public int WarningCode { get; set; }

        public string WarningMessage { get; set; }
    }
}
