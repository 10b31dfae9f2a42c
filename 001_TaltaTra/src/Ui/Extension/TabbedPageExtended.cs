/*
 * Tabbed page offering a page-list event and a page-change callback; callers raise them through
 * the On methods, which do nothing while nothing is subscribed.
 */
using System;
using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    internal class TabbedPageExtended : TabbedPage
    {
        internal event EventHandler PagesModified;
        internal Action<int> PageChanged { get; set; }

        internal void OnPagesModified()
        {
            if (PagesModified != null)
                PagesModified(this, null);
        }

        internal void OnPageChanged(int currentPage)
        {
            if (PageChanged != null)
                PageChanged(currentPage);
        }
    }
}
