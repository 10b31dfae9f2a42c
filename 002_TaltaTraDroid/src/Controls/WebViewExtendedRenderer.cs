/*
 * Hosts an Android WebView with a progress bar for the shared WebViewExtended element, and wires
 * the two together in both directions. The element drives loading through its Uri or Source
 * properties and through request events (load content, refresh, clean up), which Bind subscribes
 * and Unbind removes. The native side reports back through the inner Client (page finished,
 * navigation filtering) and a pre-draw hook that pushes content height changes. The WebView,
 * layout and clients are built once per renderer and reused when the element changes.
 */
using System;
using Android.Graphics;
using Android.Webkit;
using TaltaTra.Ui.Extension;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Views;
using Android.Content;
using TaltaTra.Logic;
using TaltaTra.Helpers;
using System.ComponentModel;
using Android.Runtime;

[assembly: ExportRenderer(typeof(WebViewExtended), typeof(TaltaTra.Droid.Controls.WebViewExtendedRenderer))]
namespace TaltaTra.Droid.Controls{

	/// <summary>
	/// The native view is a RelativeLayout, so the WebView and the progress bar can be stacked in
	/// one container.
	/// </summary>
	internal class WebViewExtendedRenderer : ViewRenderer<WebViewExtended, RelativeLayout>{
		
		public int ContentHeight { get; set; }
		WebChromeClient chromeClient;
		Client client;
		WebView webView;
		ProgressBar progressBar;
		protected override void OnElementChanged (ElementChangedEventArgs<WebViewExtended> e)
		{
			base.OnElementChanged (e);

			if (e == null)
				throw new ArgumentNullException (nameof(e));
			
			// Guarded by webView so a renderer receiving a new element keeps its existing WebView,
			// clients and layout instead of building them again.
			if (webView == null) {
				webView = new WebView (Context);
				webView.ViewTreeObserver.PreDraw += PreDrawFeedback;
				webView.Settings.SetPluginState(WebSettings.PluginState.On);
				webView.Settings.JavaScriptEnabled = true;
				webView.Settings.DomStorageEnabled = true;
				chromeClient = new WebChromeClient();
				webView.SetWebChromeClient (chromeClient);
				// Client receives the Element current at creation and keeps that reference for
				// OnPageFinished.
				client = new Client (this, Element);
				webView.SetWebViewClient (client);

				RelativeLayout layout = new RelativeLayout(Context);
				RelativeLayout.LayoutParams progressBarParams = new RelativeLayout.LayoutParams(
					Android.Views.ViewGroup.LayoutParams.MatchParent,
					50);
				RelativeLayout.LayoutParams webViewParams = new RelativeLayout.LayoutParams(
					Android.Views.ViewGroup.LayoutParams.MatchParent,
					Android.Views.ViewGroup.LayoutParams.MatchParent);
				progressBar = new ProgressBar(Context);
				progressBar.Visibility = ViewStates.Visible;

				layout.AddView (webView, webViewParams);
				layout.AddView (progressBar, progressBarParams);
				SetNativeControl(layout);
			}

			// Old handlers are removed before Bind subscribes the new element, so a swapped
			// element does not leave duplicate or stale subscriptions.
			Unbind (e.OldElement);
			if (e.NewElement != null)
				Bind ();

		}

		/// <summary>
		/// Runs before every draw; it acts only when the WebView's content height differs from the
		/// element's copy. For example, if the height goes from 0 to 1200, Element.ContentHeight
		/// becomes 1200 and OnLoadFinished fires once. Later draws at 1200 do nothing.
		/// </summary>
		private void PreDrawFeedback(object sender, ViewTreeObserver.PreDrawEventArgs args)
		{
			if (Element != null && webView != null && Element.ContentHeight != webView.ContentHeight)
			{
				Element.ContentHeight = webView.ContentHeight;
				Element.OnLoadFinished(Element, null);
			}
		}

		void Refresh(object sender, bool force){
			webView.Invalidate();
		}

		void LoadSource ()
		{
			if (Element == null) return;

			// HTML source wins over URL source; any other source type is ignored.
			var htmlWebViewSource = Element.Source as HtmlWebViewSource;

			if (htmlWebViewSource != null) {
				LoadFromString (htmlWebViewSource.Html);
			} else {
				var urlWebViewSource = Element.Source as UrlWebViewSource;
				if (urlWebViewSource != null) {
					Load (new System.Uri (urlWebViewSource.Url));
				}
			}
		}

		void Load (System.Uri uri)
		{
			if (uri != null)
				webView.LoadUrl (uri.OriginalString);
		}

		void LoadContent(object sender, string contentFullName){
			LoadFromContent (sender, contentFullName);
		}

		void LoadFromContent(object sender, string contentFullName){
			// Loading is only triggered indirectly: setting Uri relies on the element raising a
			// "Uri" property change, which Model_PropertyChanged turns into Load.
			Element.Uri = new System.Uri(contentFullName, UriKind.Relative);
		}

		void LoadFromString (string html)
		{

			// The HTML string is loaded with the language-specific default webpage as its base
			// URL, so relative links in the markup resolve against that page.
			webView.LoadDataWithBaseURL (LogicConstants.DefaultWebpage(TaltaTra.Helpers.Settings.CurrentLanguage), html, "text/html", "UTF-8", null);
		}

		void CleanUp(object sender, bool force){

			if (webView != null)
			{
				try
				{
					// WebView.onPause is invoked through Java reflection, and every exception from
					// lookup or invocation is swallowed, so CleanUp never throws.
					Java.Lang.Class.ForName("android.webkit.WebView")
						.GetMethod("onPause", new Java.Lang.Class[] { })
						.Invoke(webView, new Java.Lang.Object[] { });
				}
				catch (Java.Lang.ClassNotFoundException)
				{

				}
				catch (Java.Lang.NoSuchMethodException)
				{

				}
				catch (Java.Lang.Reflect.InvocationTargetException)
				{

				}
				catch (Java.Lang.IllegalAccessException)
				{

				}
				catch (Exception)
				{

				}
			}
		}

		void Model_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Uri") {
				Load (Element.Uri);
			} else if (e.PropertyName == "Source") {
				LoadSource ();
			}
		}

		/// <summary>
		/// An explicit Uri takes precedence; Source is used only when Uri is null.
		/// </summary>
		private void Bind(){
			//content
			if (Element.Uri != null) {
				Load (Element.Uri);	
			} else {
				LoadSource ();
			}
			//events
			Element.PropertyChanged += Model_PropertyChanged;
			Element.LoadFromContentRequested += LoadFromContent; 
			Element.LoadContentRequested += LoadContent;
			Element.RefreshRequested += Refresh;
			Element.CleanUpRequested += CleanUp;
		}

		private void Unbind(WebViewExtended oldElement){
			if (oldElement != null) {
				oldElement.PropertyChanged -= Model_PropertyChanged;
				oldElement.LoadFromContentRequested -= LoadFromContent;
				oldElement.LoadContentRequested -= LoadContent;
				oldElement.RefreshRequested -= Refresh;
				oldElement.CleanUpRequested -= CleanUp;
			}
		}

		/// <summary>
		/// Forwards WebView lifecycle callbacks to the element and the renderer.
		/// </summary>
		class Client : WebViewClient {
			readonly WebViewExtendedRenderer renderer;
			WebViewExtended element;
			public Client (WebViewExtendedRenderer renderer, WebViewExtended element) {
				this.renderer = renderer;	
				this.element = element;
			}

			public override void OnPageFinished (WebView view, string url)
			{
				base.OnPageFinished (view, url);
				if (element != null) {
					element.OnLoadFinished (element, null);
				}
				// Hides the progress bar once any page finishes; it is never shown again by this
				// code.
				renderer.progressBar.Visibility = ViewStates.Gone;
			}

			/// <summary>
			/// When the element has no CheckRequestFeedback, default handling applies. When the
			/// callback returns false, the element's OnNavigating is raised and default loading
			/// continues. When it returns true, the WebView is told the URL was handled, so it does
			/// not load it.
			/// </summary>
			public override bool ShouldOverrideUrlLoading (WebView view, string url)
			{
				if (renderer == null || renderer.Element.CheckRequestFeedback == null) {
					return base.ShouldOverrideUrlLoading (view, url);
				}
				if (!renderer.Element.CheckRequestFeedback.Invoke(url)) {
					renderer.Element.OnNavigating (new System.Uri (url));
					return base.ShouldOverrideUrlLoading (view, url);
				}
				return true;
			}

		}
	}
}
