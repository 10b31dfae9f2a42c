namespace TaltaTra.Ui.Default
{
    /// <summary>
    /// EntryDefault whose text is in the brand colour (dark gray on Windows Phone).
    /// </summary>
    internal class EntryDefaultBrandColor : EntryDefault
    {
        internal EntryDefaultBrandColor()
        {
            TextColor = UiConstants.EditorTextColor;
        }
    }
}
