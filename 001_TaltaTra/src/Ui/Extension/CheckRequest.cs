namespace TaltaTra.Ui.Extension
{
    /// <summary>
    /// Check request.
    /// </summary>
    internal delegate bool CheckRequest(string url);
}
