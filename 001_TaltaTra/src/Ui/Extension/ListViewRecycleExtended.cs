/*
 * List view fixed to the recycling caching strategy, reusing cells as rows scroll.
 */
using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    internal class ListViewRecycleExtended : ListView
    {
        internal ListViewRecycleExtended()
            : base(ListViewCachingStrategy.RecycleElement)
        {
        }
    }
}
