// Stands in for the phone's display: prints what the renderers would draw as plain text, one element
// a line (navigation bar, toolbar, labels, [buttons], [tappable pictures], <entries>, (pickers), switches,
// list rows, map markers, the menu drawer and open alerts). Only what is on screen: hidden, clipped or off-screen
// views are left out; the content of scroll views and lists is printed whole.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TaltaTra.Ui.Control;
using TaltaTra.Ui.Extension;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TaltaTra.Phone
{
    internal static class Screen
    {
        private static readonly Rectangle Everywhere = new Rectangle(-1e9, -1e9, 2e9, 2e9);

        internal static string Print(Renderers renderers, IEnumerable<Alert> openAlerts, bool withMenu)
        {
            var lines = new List<string>();
            var pages = new List<Page>();
            Renderers.Visible(renderers.Root, pages);
            var masterDetail = pages.OfType<MasterDetailPage>().FirstOrDefault();
            var chain = pages.Where(p => masterDetail == null || !IsIn(p, masterDetail.Master)).ToList();
            var navigation = chain.OfType<NavigationPage>().LastOrDefault();
            var top = chain.LastOrDefault();
            if (top != null)
            {
                var titled = navigation != null ? navigation.CurrentPage : top;
                var bar = navigation == null || NavigationPage.GetHasNavigationBar(titled) ? "== " + titled.Title : "==";
                foreach (var item in chain.SelectMany(p => p.ToolbarItems))
                {
                    bar += " [" + item.Text + "]";
                }
                lines.Add(bar);
                var content = top as ContentPage;
                if (content != null)
                {
                    Collect(content.Content, new Rectangle(0, 0, Phone.Width, Phone.Height), lines);
                }
            }
            if (masterDetail != null && (masterDetail.IsPresented || withMenu))
            {
                lines.Add("-- menu --");
                var menu = masterDetail.Master as ContentPage;
                if (menu != null)
                {
                    Collect(menu.Content, Everywhere, lines);
                }
            }
            foreach (var alert in openAlerts)
            {
                lines.Add("-- alert --");
                lines.Add(alert.Title);
                lines.Add(alert.Message);
                lines.Add("[" + alert.Accept + "]" + (alert.Cancel != null ? " [" + alert.Cancel + "]" : string.Empty));
            }
            return string.Join(Environment.NewLine, lines.Where(l => l != null)) + Environment.NewLine;
        }

        private static bool IsIn(Element element, Element ancestor)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        private static void Collect(Element element, Rectangle clip, List<string> lines)
        {
            if (element == null)
            {
                return;
            }
            var visual = element as VisualElement;
            if (visual != null)
            {
                if (!visual.IsVisible)
                {
                    return;
                }
                Rectangle bounds;
                if (Bounds(visual, out bounds))
                {
                    var seen = Rectangle.Intersect(clip, bounds);
                    if (seen.Width <= 0 || seen.Height <= 0)
                    {
                        return;
                    }
                    if (visual is Layout && ((Layout)visual).IsClippedToBounds)
                    {
                        clip = seen;
                    }
                    var scroll = visual as ScrollView;
                    if (scroll != null)
                    {
                        // Its content can be scrolled to: only the sides across the scrolling stay.
                        clip = scroll.Orientation == ScrollOrientation.Horizontal ? new Rectangle(-1e9, seen.Y, 2e9, seen.Height)
                               : scroll.Orientation == ScrollOrientation.Vertical ? new Rectangle(seen.X, -1e9, seen.Width, 2e9)
                               : Everywhere;
                    }
                }
            }

            var label = element as Label;
            if (label != null)
            {
                Add(lines, label.Text);
                return;
            }
            var button = element as Button;
            if (button != null)
            {
                lines.Add("[" + button.Text + "]");
                return;
            }
            var entry = element as Entry;
            if (entry != null)
            {
                var text = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text;
                lines.Add(("<" + entry.Placeholder + "> " + text).TrimEnd());
                return;
            }
            var picker = element as Picker;
            if (picker != null)
            {
                var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : string.Empty;
                lines.Add("(" + (string.IsNullOrEmpty(picker.Title) ? selected : picker.Title + ": " + selected) + ")");
                return;
            }
            var datePicker = element as DatePicker;
            if (datePicker != null)
            {
                lines.Add("(" + datePicker.Date.ToString(datePicker.Format ?? "d", CultureInfo.CurrentCulture) + ")");
                return;
            }
            var switcher = element as Switch;
            if (switcher != null)
            {
                lines.Add(switcher.IsToggled ? "[x]" : "[ ]");
                return;
            }
            var radio = element as CustomRadioButton;
            if (radio != null)
            {
                lines.Add((radio.Checked ? "(o) " : "( ) ") + radio.Text);
                return;
            }
            var slider = element as Slider;
            if (slider != null)
            {
                lines.Add("<" + slider.Value.ToString("0.##", CultureInfo.InvariantCulture) + ">");
                return;
            }
            var image = element as Image;
            if (image != null)
            {
                // A picture the user can tap (it or a view around it takes taps) is printed as a
                // button named after the picture.
                var file = image.Source as FileImageSource;
                if (file != null && IsTappable(image))
                {
                    lines.Add("[" + file.File + "]");
                }
                return;
            }
            var busy = element as ActivityIndicator;
            if (busy != null)
            {
                if (busy.IsRunning)
                {
                    lines.Add("(busy)");
                }
                return;
            }
            var web = element as WebView;
            if (web != null)
            {
                var html = web.Source as HtmlWebViewSource;
                Add(lines, html != null ? Regex.Replace(Regex.Replace(html.Html ?? string.Empty, "<[^>]*>", " "), @"\s+", " ").Trim() : null);
                return;
            }
            var map = element as MapExtended;
            if (map != null)
            {
                var view = Phone.MapOf(map);
                lines.Add("(map)");
                if (view != null)
                {
                    foreach (var marker in view.Markers)
                    {
                        lines.Add(string.Format(CultureInfo.InvariantCulture, "marker {0} {1:0.####} {2:0.####}", marker.Tag, marker.Latitude, marker.Longitude));
                    }
                }
                return;
            }
            var list = element as ListView;
            if (list != null)
            {
                Collect(list.HeaderElement, Everywhere, lines);
                foreach (Cell cell in list.TemplatedItems)
                {
                    var row = new List<string>();
                    Collect(((ViewCell)cell).View, Everywhere, row);
                    lines.Add("- " + string.Join(" | ", row));
                }
                Collect(list.FooterElement, Everywhere, lines);
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Collect(child, clip, lines);
            }
        }

        private static bool IsTappable(Element element)
        {
            for (var view = element as View; view != null; view = view.Parent as View)
            {
                if (view.GestureRecognizers.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static void Add(List<string> lines, string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                lines.Add(text.Trim());
            }
        }

        /// <summary>
        /// Bounds on the screen, once laid out (a view in a list cell never is).
        /// </summary>
        internal static bool Bounds(VisualElement visual, out Rectangle bounds)
        {
            bounds = new Rectangle(0, 0, visual.Width, visual.Height);
            if (visual.Width < 0 || visual.Height < 0)
            {
                return false;
            }
            for (Element e = visual; e != null && !(e is Application); e = e.Parent)
            {
                var v = e as VisualElement;
                if (v == null || v.Width < 0)
                {
                    return false;
                }
                bounds.X += v.X + v.TranslationX;
                bounds.Y += v.Y + v.TranslationY;
            }
            return true;
        }
    }
}
