/*
 * Bridges push registration and incoming messages from Android services into events that shared
 * code subscribes to. The constructor stores the latest instance in a static field, so static
 * callbacks such as OnRegistered and OnMessageReceived can reach it. InitializeNotifications
 * starts RegistrationIntentService when Play Services are available. That service obtains a token
 * and calls OnRegistered, which builds a device id and a version string and then raises
 * Registered.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Android.OS;
using Android.Runtime;
using Android.Util;

using TaltaTra.Droid.Helper;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Android.Gms.Common;
using Android.Gms.Analytics;
using ModernHttpClient;
using Android.Support.V4.App;
using Java.Util;
using Java.Security;
using Java.Nio.Charset;
using TaltaTra.Logic.Platform;
using TaltaTra.Platform;
using TaltaTra.Ui.Helper;

[assembly: Xamarin.Forms.Dependency(typeof(TaltaTra.Droid.Helper.NotificationHook))]
namespace TaltaTra.Droid.Helper
{
    public class NotificationHook : INotificationHook
    {
        /// <summary>
        /// Holds the last constructed hook; the static entry points do nothing while it is null or
        /// has no subscriber.
        /// </summary>
        private static NotificationHook instance;

        /// <summary>
        /// Set on the first raise of Registered, so later token refreshes on the same instance are
        /// not reported again.
        /// </summary>
        private bool registered;
        public event EventHandler<RegisterEventArgs> Registered;
        public event EventHandler<MessageEventArgs> MessageReceived;
        public bool AreEventsSet { get; set; }

        public NotificationHook()
        {
            instance = this;
        }

        public static void OnRegistered(string registrationId)
        {
            if (instance != null && instance.Registered != null && !instance.registered)
            {
                instance.registered = true;

                string id = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                // Hashes the Android ID into a name-based UUID, so the same ID always yields the
                // same id string.
                id = UUID.NameUUIDFromBytes(System.Text.Encoding.UTF8.GetBytes(id)).ToString();
                 
                var deviceModel = DeviceName();
                // The version string is the app's version name plus the device name, joined by
                // underscores: brand, model and device code, in that order.
                var version = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName + "_" + deviceModel;
                                                                                                                                                                       
                instance.Registered(instance, new RegisterEventArgs(2, id, version, registrationId));
            }
        }

        public static void OnMessageReceived(string message, string newsId, string options)
        {
            if (instance != null && instance.MessageReceived != null)
            {
                instance.MessageReceived(instance, new MessageEventArgs(message, newsId, options));
            }
        }

        public static string DeviceName()
        {
            return Android.OS.Build.Brand + "_" + Android.OS.Build.Model + "_" + Android.OS.Build.Device;
        }

        public static bool IsPlayServicesAvailable()
        {
            if (GooglePlayServicesUtil.IsGooglePlayServicesAvailable(Android.App.Application.Context) != ConnectionResult.Success)
            {
                return false;
            }

            return true;
        }

        public void InitializeNotifications(string code)
        {
            // A null or empty code skips registration entirely.
            if (string.IsNullOrEmpty(code))
                return;

            if (IsPlayServicesAvailable())
            {
                var intent = new Intent(Android.App.Application.Context, typeof(RegistrationIntentService));
                Android.App.Application.Context.StartService(intent);
            }
        }
    }
}
