/*
 * Shares a link in one of two ways: through the Facebook share dialog, or through any app that
 * handles a plain-text send intent.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TaltaTra.Logic.Platform;
using Xamarin.Facebook.Share.Model;
using Xamarin.Facebook.Share.Widget;
using TaltaTra.Platform;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(TaltaTra.Droid.Hook.ShareHook))]
namespace TaltaTra.Droid.Hook
{
    public class ShareHook : IShareHook
    {
        /// <summary>
        /// Builds link content from the title, description and URL, and adds an image only when
        /// imageUrl is non-empty. If the dialog cannot show that content in automatic mode, the
        /// call returns silently.
        /// </summary>
        public void ShareFacebook(string title, string description, string link, string imageUrl)
        {
            var builder = new ShareLinkContent.Builder();
            builder.SetContentTitle(title);
            builder.SetContentDescription(description);
            builder.SetContentUrl(Android.Net.Uri.Parse(link));

            if (!string.IsNullOrEmpty(imageUrl))
            {
                builder.SetImageUrl(Android.Net.Uri.Parse(imageUrl));
            }

            ShareLinkContent shareContent = builder.Build();

            // The dialog is bound to MainActivity.Instance, which must be set before sharing.
            var dialog = new ShareDialog(MainActivity.Instance);

            if (dialog.CanShow(shareContent, ShareDialog.Mode.Automatic))
            {
                dialog.Show(shareContent, ShareDialog.Mode.Automatic);
            }
        }

        public void ShareOther(string title, string description, string link)
        {
            using (Intent shareIntent = new Intent(Intent.ActionSend))
            {
                shareIntent.SetType("text/plain");

                using (Intent intent = new Intent())
                {
                    intent.SetAction(Intent.ActionSend);
                    // The link goes in ExtraText, the body of a text share, and the description
                    // goes in the subject extra.
                    intent.PutExtra(Intent.ExtraTitle, title);
                    intent.PutExtra(Intent.ExtraSubject, description);
                    intent.PutExtra(Intent.ExtraText, link);
                    intent.SetType("text/plain");

                    // The send intent is started directly, without a chooser wrapper.
                    Forms.Context.StartActivity(intent);
                }
            }
        }
    }
}
