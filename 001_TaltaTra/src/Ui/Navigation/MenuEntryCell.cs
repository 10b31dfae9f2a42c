/*
 * Renders one navigation menu row as a ViewCell: a horizontal layout holding an icon, a text label
 * and a second image, each bound by path to properties of the cell's binding context. The
 * constructor builds and binds the views once. Whenever the binding context changes, the cell
 * hides the second image again, reapplies the padding and sets the label text to white.
 */
using TaltaTra.Ui.Default;
using TaltaTra.Helpers;
using Xamarin.Forms;

namespace TaltaTra.Ui.Navigation
{
    class MenuEntryCell : ViewCell
    {
        private Image icon;
        private LabelViewMenuDefault label;
        private Image image;
        private StackLayoutDefault viewLayout;

        public MenuEntryCell()
        {
            label = new LabelViewMenuDefault();
            // Binding paths resolve against whatever object becomes the binding context, so bound
            // items need Text, ExpandedImageSource and IconImageSource properties.
            label.Label.SetBinding(Label.TextProperty, new Binding("Text"));
            label.Label.HeightRequest = UiConstants.MenuItemHeight;
            label.Label.TextColor = UiConstants.MenuItemTextColor;
            image = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            image.SetBinding(Image.SourceProperty, new Binding("ExpandedImageSource"));
            icon = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = true,
                HeightRequest = 28.0,
                WidthRequest = 50.0
            };
            icon.SetBinding(Image.SourceProperty, new Binding("IconImageSource"));
            viewLayout = new StackLayoutDefault
            {
                BackgroundColor = UiConstants.MenuItemBackgroundColor,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children = { icon, label, image }
            };
            View = viewLayout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            image.IsVisible = false;
            viewLayout.Padding = UiConstants.MenuItemPadding;
            // This replaces the MenuItemTextColor set in the constructor, so once an item is bound
            // the text is white.
            label.Label.TextColor = UiConstants.White;
        }
    }
}
