using System;
using Xamarin.Forms;

namespace TaltaTra.Ui.Extension
{
    /// <summary>
    /// Web view whose loading is done by the Android WebViewExtendedRenderer. The request
    /// properties are delegates the renderer adds its handlers to; the two On methods are how the
    /// renderer reports back.
    /// </summary>
    internal class WebViewExtended : WebView
    {
        /// <summary>
        /// These are properties, not events, so assigning with = replaces any handler set before.
        /// </summary>
        internal EventHandler<string> LoadFromContentRequested { get; set; }
        internal EventHandler<string> LoadContentRequested { get; set; }
        internal EventHandler<bool> RefreshRequested { get; set; }
        internal EventHandler<bool> CleanUpRequested { get; set; }

        /// <summary>
        /// Asked by the renderer for every link the user follows: true means the link is handled
        /// here and the view does not load it. Unset, the view loads every link.
        /// </summary>
        internal CheckRequest CheckRequestFeedback { get; set; }

        /// <summary>
        /// Height of the loaded page in native pixels, written by the renderer whenever it changes.
        /// </summary>
        internal int ContentHeight { get; set; }

        private System.Uri uri;
        /// <summary>
        /// When set, the renderer loads this address instead of Source.
        /// </summary>
        public System.Uri Uri
        {
            get { return uri; }
            set { uri = value; OnPropertyChanged("Uri"); }
        }

        /// <summary>
        /// The renderer calls this with null args when a page finishes and when its height changes.
        /// </summary>
        internal void OnLoadFinished(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The renderer calls this for a link that CheckRequestFeedback did not handle, before the
        /// view loads it.
        /// </summary>
        internal void OnNavigating(System.Uri uri)
        {
        }
    }
}
