using TaltaTra.Ui.Default;
using TaltaTra.Helpers;
using Xamarin.Forms;

namespace TaltaTra.Ui.Navigation
{
    /// <summary>
    /// Menu row laid out horizontally as icon, label, then a trailing image. Text binds to "Text"
    /// and the images to "IconImageSource" and "ExpandedImageSource" on the bound item.
    /// </summary>
    class MenuEntryCell : ViewCell
    {
        private Image icon;
        private LabelViewMenuDefault label;
        private Image image;
        private StackLayoutDefault viewLayout;

        public MenuEntryCell()
        {
            label = new LabelViewMenuDefault();
            ((BindableObject)label.Label).SetBinding(Xamarin.Forms.Label.TextProperty, (BindingBase)new Binding("Text"));
            ((VisualElement)label.Label).HeightRequest = (double)UiConstants.MenuItemHeight;
            label.Label.TextColor = UiConstants.MenuItemTextColor;
            var menuEntryCell = this;
            var image1 = new Image();
            image1.Aspect = Aspect.AspectFit;
            image1.HorizontalOptions = LayoutOptions.End;
            image1.VerticalOptions = LayoutOptions.Center;
            ((VisualElement)image1).IsVisible = false;
            menuEntryCell.image = image1;
            ((BindableObject)image).SetBinding(Xamarin.Forms.Image.SourceProperty, (BindingBase)new Binding("ExpandedImageSource"));
            var menuEntryCell1 = this;
            var image2 = new Image();
            image2.Aspect = Aspect.AspectFit;
            image2.HorizontalOptions = LayoutOptions.End;
            image2.VerticalOptions = LayoutOptions.Center;
            ((VisualElement)image2).IsVisible = true;
            ((VisualElement)image2).HeightRequest = 28.0;
            ((VisualElement)image2).WidthRequest = 50.0;
            menuEntryCell1.icon = image2;
            ((BindableObject)icon).SetBinding(Xamarin.Forms.Image.SourceProperty, (BindingBase)new Binding("IconImageSource"));
            var menuEntryCell2 = this;
            var stackLayoutDefault = new StackLayoutDefault();
            stackLayoutDefault.BackgroundColor = UiConstants.MenuItemBackgroundColor;
            stackLayoutDefault.Orientation = StackOrientation.Horizontal;
            stackLayoutDefault.HorizontalOptions = LayoutOptions.StartAndExpand;
            stackLayoutDefault.VerticalOptions = LayoutOptions.StartAndExpand;
            stackLayoutDefault.Children.Add((View)icon);
            stackLayoutDefault.Children.Add((View)label);
            stackLayoutDefault.Children.Add((View)image);
            menuEntryCell2.viewLayout = stackLayoutDefault;
            this.View = (View)viewLayout;
        }

        /// <summary>
        /// Cells are reused, so padding, text colour and image visibility are reset on each rebind.
        /// The text colour set here (white) replaces the one set in the constructor.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            bool flag = false;
            Thickness thickness = UiConstants.MenuItemPadding;
            Color color = UiConstants.White;
            ((VisualElement)image).IsVisible = flag;
            ((Layout)viewLayout).Padding = thickness;
            label.Label.TextColor = color;
        }
    }
}
