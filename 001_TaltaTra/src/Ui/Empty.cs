using TaltaTra.Ui.Default;
using TaltaTra.Ui.Extension;

namespace TaltaTra.Ui
{
    /// <summary>
    /// Blank section page that MainPageDetailBase shows when no detail entry matches.
    /// </summary>
    internal class Empty : ContentPageExtended
    {
        internal Empty()
        {
            Content = new StackLayoutDefault();
        }
    }
}
