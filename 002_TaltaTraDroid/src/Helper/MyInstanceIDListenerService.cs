/*
 * Restarts push registration whenever the platform refreshes this app's instance ID token, by
 * starting RegistrationIntentService.
 */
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
using TaltaTra.Common.Container;

namespace TaltaTra.Droid.Helper
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.gms.iid.InstanceID" })]
    public class MyInstanceIDListenerService : InstanceIDListenerService
    {
        // Takes the same service start as NotificationHook.InitializeNotifications, so a refreshed
        // token goes through the same fetch-and-report path.
        public override void OnTokenRefresh()
        {
            var intent = new Intent(this, typeof(RegistrationIntentService));
            StartService(intent);
        }
    }
}
