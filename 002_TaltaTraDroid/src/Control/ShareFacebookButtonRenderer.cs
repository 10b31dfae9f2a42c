/*
 * Renders the shared ShareFacebookButton as a Facebook SDK ShareButton. On each click, it reads
 * the element's Title, Description and Link at that moment, builds link content from them, and
 * opens a share dialog hosted by MainActivity.Instance.
 */
using System;
using Xamarin.Facebook.Share.Widget;
using TaltaTra.Ui.Control;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Facebook.Share.Model;
using Android.Net;
using Android.App;
using TaltaTra.Droid;
using Android.Views;

[assembly: ExportRenderer(typeof(ShareFacebookButton), typeof(TaltaTra.Droid.Control.ShareFacebookButtonRenderer))]
namespace TaltaTra.Droid.Control
{
    public class ShareFacebookButtonRenderer : ViewRenderer<ShareFacebookButton, ShareButton>
    {
        ShareButton shareButton = null;

        protected override void OnElementChanged(ElementChangedEventArgs<ShareFacebookButton> e)
        {
            base.OnElementChanged(e);

            // A new native ShareButton and click handler are created on every element change and
            // handed to SetNativeControl.
            shareButton = new ShareButton(Context);
            shareButton.Click += delegate (object sender, EventArgs args) {
                var builder = new ShareLinkContent.Builder ();
					builder.SetContentTitle (Element.Title);
					builder.SetContentDescription (Element.Description);
					builder.SetContentUrl (Android.Net.Uri.Parse (Element.Link));
					var content = builder.Build ();
						
					var shareDialog = new ShareDialog (MainActivity.Instance);

					// Automatic mode lets the SDK choose the dialog style; when CanShow returns
					// false, the click silently does nothing.
					if (shareDialog.CanShow (content, ShareDialog.Mode.Automatic)) {
						shareDialog.Show (content, ShareDialog.Mode.Automatic);
					}
            };
            SetNativeControl(shareButton);
        }
    }
}
