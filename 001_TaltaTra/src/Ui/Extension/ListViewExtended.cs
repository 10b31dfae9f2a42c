/*
 * List view fixed to keep each cell element rather than recycle it.
 */
using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    internal class ListViewExtended : ListView
    {
        internal ListViewExtended()
            : base(ListViewCachingStrategy.RetainElement)
        {
        }
    }
}
