/*
 * Exposes the stored Facebook login to shared code and relays login outcomes as events. Accounts
 * live in the Xamarin.Auth AccountStore under one service name; LoginFacebookPageRenderer writes
 * them, and this class reads or deletes them. The renderer and the profile request in
 * RetrieveLoginAccount report results through the static Invoke methods. Those methods reach the
 * most recently constructed hook and do nothing when it is absent or the matching event has no
 * subscriber. The events may fire on a background task thread.
 */
using System;
using System.Linq;
using Android.Content;
using TaltaTra.Common;
using TaltaTra.Common.Container;
using TaltaTra.Common.Helper;
using TaltaTra.Platform;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(TaltaTra.Droid.Hook.LoginAccountHook))]
namespace TaltaTra.Droid.Hook
{
    public class LoginAccountHook : ILoginAccountHook
    {
        /// <summary>
        /// Holds the latest constructed hook, which every static Invoke method targets.
        /// </summary>
        private static LoginAccountHook instance;

        public event EventHandler<AccountEventArgs> SuccessRegistered;
        public event EventHandler<AccountEventArgs> CancelRegistered;
        public event EventHandler<AccountEventArgs> ErrorRegistered;

        public event EventHandler<AccountEventArgs> SuccessAccountLoaded;
        public event EventHandler<AccountEventArgs> ErrorAccountLoaded;

        public LoginAccountHook()
        {
            instance = this;
        }

        /// <summary>
        /// Returns null when no account is stored under "BelvaTia" or the stored one has no
        /// access_token.
        /// </summary>
        public LoginAccountContainer CurrentSavedAccount()
        {

            // Only the first stored account for the service is considered.
            var account = AccountStore.Create(Forms.Context).FindAccountsForService("BelvaTia").FirstOrDefault();
            LoginAccountContainer result = null;
            if (account != null)
            {
                if (account.Properties.ContainsKey("access_token"))
                {
                    result = new LoginAccountContainer();
                    result.Token = account.Properties["access_token"];
                }
            }
            return result;
        }

        public void RetrieveLoginAccount(string token)
        {
            // The request is signed with the first stored account, and the raw JSON body is passed
            // on through SuccessAccountLoaded.
            var account = AccountStore.Create(Forms.Context).FindAccountsForService("BelvaTia").FirstOrDefault();

            // Asks the Graph API for the signed-in user's email and names.
            var request = new OAuth2Request("GET", new Uri("https://graph.facebook.com/me?fields=email,first_name,last_name"), null, account);
            // Completes on a background task; a failed request raises ErrorAccountLoaded.
            var response = request.GetResponseAsync().ContinueWith(t =>
            {
                // A faulted or cancelled request raises ErrorAccountLoaded and stops, so t.Result
                // is read only after success.
                if (t.IsFaulted || t.IsCanceled)
                {
                    InvokeErrorAccountLoaded();
                    return;
                }
                var rawResult = t.Result.GetResponseText();
                var me = JsonConvert.DeserializeObject(rawResult);

                InvokeSuccessAccountLoaded(rawResult);
            });
        }

        public void Logout()
        {
            // Every account stored under the service name is deleted, so a later
            // CurrentSavedAccount call returns null.
            foreach (var account in AccountStore.Create(Forms.Context).FindAccountsForService("BelvaTia"))
            {
                AccountStore.Create(Forms.Context).Delete(account, "BelvaTia");
            }
        }

        /// <summary>
        /// Carries both the access token and the raw profile JSON; the cancel and error variants
        /// send empty args.
        /// </summary>
        internal static void InvokeSuccessRegistered(string token, string responseRaw)
        {
            if (instance != null && instance.SuccessRegistered != null)
            {
                AccountEventArgs e = new AccountEventArgs();
                e.Token = token;
                e.RawResult = responseRaw;

                instance.SuccessRegistered.Invoke(instance, e);
            }
        }

        internal static void InvokeCancelRegistered()
        {
            if (instance != null && instance.CancelRegistered != null)
            {
                AccountEventArgs e = new AccountEventArgs();

                instance.CancelRegistered.Invoke(instance, e);
            }
        }

        internal static void InvokeErrorRegistered()
        {
            if (instance != null && instance.ErrorRegistered != null)
            {
                AccountEventArgs e = new AccountEventArgs();

                instance.ErrorRegistered.Invoke(instance, e);
            }
        }

        /// <summary>
        /// Only RawResult is filled; Token is left at its default.
        /// </summary>
        internal static void InvokeSuccessAccountLoaded(string responseRaw)
        {
            if (instance != null && instance.SuccessAccountLoaded != null)
            {
                AccountEventArgs e = new AccountEventArgs();
                e.RawResult = responseRaw;

                instance.SuccessAccountLoaded.Invoke(instance, e);
            }
        }

        internal static void InvokeErrorAccountLoaded()
        {
            if (instance != null && instance.ErrorAccountLoaded != null)
            {
                AccountEventArgs e = new AccountEventArgs();

                instance.ErrorAccountLoaded.Invoke(instance, e);
            }
        }
    }
}
