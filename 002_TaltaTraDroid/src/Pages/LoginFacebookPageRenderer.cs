using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Auth;
using Newtonsoft.Json;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform;
using Xamarin.Forms;
using TaltaTra.Droid.Pages;

using Android.Gms.Analytics;
using TaltaTra.Logic.Platform;
using TaltaTra.Common.Helper;
using ModernHttpClient;
using TaltaTra.Droid.Hook;

[assembly: ExportRenderer(typeof(TaltaTra.Ui.LoginFacebookPage), typeof(LoginFacebookPageRenderer))]
namespace TaltaTra.Droid.Pages
{
    public class LoginFacebookPageRenderer : PageRenderer
    {
        /// <summary>
        /// Builds the Facebook OAuth flow when the page is first shown and launches its UI as a
        /// separate activity.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // Once only, and not for a page that is gone
            if (e.OldElement != null || e.NewElement == null)
                return;

            var activity = this.Context as Activity;
            var auth = new OAuth2Authenticator(
            clientId: App.OAuthSettingsFacebook.ClientId,
            scope: App.OAuthSettingsFacebook.Scope,
            authorizeUrl: new Uri(App.OAuthSettingsFacebook.AuthorizeUrl),
            redirectUrl: new Uri(App.OAuthSettingsFacebook.RedirectUrl));

            // Lets the user back out; that arrives as Completed with IsAuthenticated false, which
            // is reported as a cancel.
            auth.AllowCancel = true;
            auth.Completed += (sender, eventArgs) =>
            {
                if (eventArgs.IsAuthenticated)
                {
                    // The account is saved under the service name "BelvaTia", the same one
                    // LoginAccountHook reads and deletes.
                    var accountStore = AccountStore.Create(Context);
                    accountStore.Save(eventArgs.Account, "BelvaTia");

                    var request = new OAuth2Request("GET", new Uri("https://graph.facebook.com/me?fields=email,first_name,last_name"), null, eventArgs.Account);
                    // Runs on a background task; a failed request is reported as an error.
                    var response = request.GetResponseAsync().ContinueWith(t =>
                    {
                        if (t.IsFaulted || t.IsCanceled)
                        {
                            LoginAccountHook.InvokeErrorRegistered();
                            return;
                        }
                        var rawResult = t.Result.GetResponseText();
                        var me = JsonConvert.DeserializeObject(rawResult);

                        // Passes the stored access token together with the raw profile JSON.
                        LoginAccountHook.InvokeSuccessRegistered(eventArgs.Account.Properties["access_token"], rawResult);
                    });
                }
                else
                {
                    LoginAccountHook.InvokeCancelRegistered();
                }
            };

            auth.Error += (sender, eventArgs) =>
            {
                LoginAccountHook.InvokeErrorRegistered();
            };

            activity.StartActivity(auth.GetUI(activity));
        }
    }
}
