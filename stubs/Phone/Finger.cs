// Stands in for the user's finger on the touch screen: taps a visible button, tappable label or picture,
// list row, toolbar item or menu entry by its text, as the Android renderers pass a touch on,
// or finds the control (entry, picker, switch, stepper) the user then types in or sets.
using System;
using System.Collections.Generic;
using System.Linq;
using TaltaTra.Ui.Control;
using Xamarin.Forms;

namespace TaltaTra.Phone
{
    internal static class Finger
    {
        /// <summary>
        /// Taps the first visible element showing the text: toolbar items first, then the top page's
        /// views, then the menu drawer. A list row is found by any text it shows. A tap gesture fires
        /// only on its number of taps (a double tap is taps 2). Skip passes over that many other views
        /// showing the same text (the second of two info icons is skip 1).
        /// </summary>
        internal static void Tap(Renderers renderers, string text, int taps = 1, int skip = 0)
        {
            var pages = new List<Page>();
            Renderers.Visible(renderers.Root, pages);
            var item = pages.SelectMany(p => p.ToolbarItems).FirstOrDefault(t => t.Text == text);
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return;
            }
            foreach (var root in Roots(pages))
            {
                var tap = Find(root, text, taps, ref skip);
                if (tap != null)
                {
                    tap();
                    return;
                }
            }
            throw new InvalidOperationException("Nothing to tap shows \"" + text + "\"");
        }

        /// <summary>
        /// The first visible control of the kind on the top page, then in the menu drawer, that shows the
        /// text (an entry's or picker's placeholder or title, a button's or label's text), or any when null;
        /// else the first one after a label showing the text (a field named by the label in front of it).
        /// </summary>
        internal static T Find<T>(Renderers renderers, string text) where T : VisualElement
        {
            var pages = new List<Page>();
            Renderers.Visible(renderers.Root, pages);
            var views = Roots(pages).SelectMany(Views).ToList();
            var found = views.OfType<T>().FirstOrDefault(v => text == null
                || (v as Entry)?.Placeholder == text || (v as Picker)?.Title == text || (v as Button)?.Text == text || (v as Label)?.Text == text)
                ?? views.SkipWhile(v => (v as Label)?.Text != text).OfType<T>().FirstOrDefault();
            if (found == null)
            {
                throw new InvalidOperationException("No " + typeof(T).Name + " shows \"" + text + "\"");
            }
            return found;
        }

        private static IEnumerable<Element> Roots(List<Page> pages)
        {
            var masterDetail = pages.OfType<MasterDetailPage>().FirstOrDefault();
            var top = pages.LastOrDefault(p => p is ContentPage && (masterDetail == null || p != masterDetail.Master)) as ContentPage;
            if (top != null)
            {
                yield return top.Content;
            }
            if (masterDetail != null)
            {
                yield return ((ContentPage)masterDetail.Master).Content;
            }
        }

        private static IEnumerable<Element> Views(Element element)
        {
            var visual = element as VisualElement;
            if (element == null || (visual != null && !visual.IsVisible))
            {
                return Enumerable.Empty<Element>();
            }
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Views));
        }

        /// <summary>
        /// A view is out of sight, so out of reach, when a painted view laid over it later in the same
        /// layout (e.g. a panel sharing a grid cell) covers its centre.
        /// </summary>
        private static bool Covered(VisualElement view)
        {
            Rectangle bounds, over;
            if (!Screen.Bounds(view, out bounds))
            {
                return false;
            }
            for (Element e = view; e.Parent is Layout; e = e.Parent)
            {
                var siblings = ((IElementController)e.Parent).LogicalChildren.ToList();
                foreach (var later in siblings.Skip(siblings.IndexOf(e) + 1).OfType<VisualElement>())
                {
                    if (later.IsVisible && later.BackgroundColor.A > 0 && Screen.Bounds(later, out over) && over.Contains(bounds.Center))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static Action Find(Element element, string text, int taps, ref int skip)
        {
            var visual = element as VisualElement;
            if (element == null || (visual != null && !visual.IsVisible))
            {
                return null;
            }
            var button = element as Button;
            if (button != null)
            {
                return button.Text == text && button.IsEnabled && !Covered(button) ? Skip(button.SendClicked, ref skip) : null;
            }
            var label = element as Label;
            var image = element as Image;
            if (((label != null && label.Text == text) || (image != null && image.Source is FileImageSource && ((FileImageSource)image.Source).File == text))
                && !Covered((View)element))
            {
                for (var view = (View)element; view != null; view = view.Parent as View)
                {
                    var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(g => g.NumberOfTapsRequired == taps);
                    if (gesture != null)
                    {
                        var tapped = view;
                        return Skip(() => gesture.SendTapped(tapped), ref skip);
                    }
                }
                return null;
            }
            var radio = element as CustomRadioButton;
            if (radio != null)
            {
                // The native radio button checks itself; a tap on the checked one changes nothing.
                if (radio.Text != text || Covered(radio))
                {
                    return null;
                }
                return Skip(() =>
                {
                    if (!radio.Checked)
                    {
                        radio.Checked = true;
                    }
                }, ref skip);
            }
            var list = element as ListView;
            if (list != null)
            {
                var index = 0;
                foreach (Cell cell in list.TemplatedItems)
                {
                    var shown = Texts(((ViewCell)cell).View);
                    var row = index;
                    var tappedCell = cell;
                    var tap = shown.Contains(text) ? Skip(() => list.NotifyRowTapped(row, tappedCell), ref skip) : null;
                    if (tap != null)
                    {
                        return tap;
                    }
                    index++;
                }
                return null;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                var tap = Find(child, text, taps, ref skip);
                if (tap != null)
                {
                    return tap;
                }
            }
            return null;
        }

        private static Action Skip(Action tap, ref int skip)
        {
            return skip-- > 0 ? null : tap;
        }

        /// <summary>
        /// Pulls the top page's list down, as the Android list renderer's SwipeRefreshLayout passes it on:
        /// the list shows its spinner and runs its refresh command.
        /// </summary>
        internal static void Pull(Renderers renderers)
        {
            var pages = new List<Page>();
            Renderers.Visible(renderers.Root, pages);
            var list = Roots(pages).Take(1).SelectMany(Views).OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled);
            if (list == null)
            {
                throw new InvalidOperationException("No list to pull on the screen.");
            }
            ((IListViewController)list).SendRefreshing();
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
