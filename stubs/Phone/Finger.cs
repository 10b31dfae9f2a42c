// Stands in for the user's finger on the touch screen: taps a visible button, tappable label or picture,
// list row, toolbar item or menu entry by its text, as the Android renderers pass a touch on.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TaltaTra.Phone
{
    internal static class Finger
    {
        /// <summary>
        /// Taps the first visible element showing the text: toolbar items first, then the top page's
        /// views, then the menu drawer. A list row is found by any text it shows.
        /// </summary>
        internal static void Tap(Renderers renderers, string text)
        {
            var pages = new List<Page>();
            Renderers.Visible(renderers.Root, pages);
            var item = pages.SelectMany(p => p.ToolbarItems).FirstOrDefault(t => t.Text == text);
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return;
            }
            var masterDetail = pages.OfType<MasterDetailPage>().FirstOrDefault();
            var top = pages.LastOrDefault(p => p is ContentPage && (masterDetail == null || p != masterDetail.Master)) as ContentPage;
            var roots = new List<Element>();
            if (top != null)
            {
                roots.Add(top.Content);
            }
            if (masterDetail != null)
            {
                roots.Add(((ContentPage)masterDetail.Master).Content);
            }
            foreach (var root in roots)
            {
                var tap = Find(root, text);
                if (tap != null)
                {
                    tap();
                    return;
                }
            }
            throw new InvalidOperationException("Nothing to tap shows \"" + text + "\"");
        }

        private static Action Find(Element element, string text)
        {
            var visual = element as VisualElement;
            if (element == null || (visual != null && !visual.IsVisible))
            {
                return null;
            }
            var button = element as Button;
            if (button != null)
            {
                return button.Text == text && button.IsEnabled ? (Action)button.SendClicked : null;
            }
            var label = element as Label;
            var image = element as Image;
            if ((label != null && label.Text == text) || (image != null && image.Source is FileImageSource && ((FileImageSource)image.Source).File == text))
            {
                for (var view = (View)element; view != null; view = view.Parent as View)
                {
                    var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (gesture != null)
                    {
                        var tapped = view;
                        return () => gesture.SendTapped(tapped);
                    }
                }
                return null;
            }
            var list = element as ListView;
            if (list != null)
            {
                var index = 0;
                foreach (Cell cell in list.TemplatedItems)
                {
                    var viewCell = cell as ViewCell;
                    var shown = viewCell != null ? Texts(viewCell.View) : new[] { ((TextCell)cell).Text };
                    if (shown.Contains(text))
                    {
                        var row = index;
                        var tappedCell = cell;
                        return () => list.NotifyRowTapped(row, tappedCell);
                    }
                    index++;
                }
                return null;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                var tap = Find(child, text);
                if (tap != null)
                {
                    return tap;
                }
            }
            return null;
        }

        private static IEnumerable<string> Texts(Element element)
        {
            var label = element as Label;
            if (label != null)
            {
                return new[] { label.Text };
            }
            return ((IElementController)element).LogicalChildren.SelectMany(Texts);
        }
    }
}
