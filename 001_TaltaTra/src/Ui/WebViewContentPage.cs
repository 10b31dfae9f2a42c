/*
 * Shows one page of HTML text in a web view that fills the page. The constructor places the
 * browser in a stack as the page content, and DisplayContent loads markup by wrapping the string
 * in an HTML source; the appear and disappear hooks do nothing.
 */
namespace TaltaTra.Ui
{
    using TaltaTra.Ui.Default;
    using TaltaTra.Ui.Extension;
    using Xamarin.Forms;

    internal class WebViewContentPage : ContentPageExtended
    {
        private WebViewExtended browser;

        internal WebViewContentPage()
        {
            this.BackgroundColor = UiConstants.DefaultBackgroundColor;
            this.browser = new WebViewExtended { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            var mainStack = new StackLayoutDefault
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };
            mainStack.Children.Add(this.browser);
            this.Content = mainStack;
        }

        /// <summary>
        /// Each call replaces the previously shown source, and the string is rendered as HTML
        /// markup, not loaded as an address.
        /// </summary>
        public void DisplayContent(string content)
        {
            var htmlWebSource = new HtmlWebViewSource();
            htmlWebSource.Html = content;
            this.browser.Source = htmlWebSource;
        }

        protected override void AppearedHook()
        {
        }

        protected override void DisappearedHook()
        {
        }
    }
}
