/*
 * Fetches a push token in a background service and passes it to NotificationHook.OnRegistered.
 * IntentService handles each start request on a worker thread. The static lock keeps token
 * requests from overlapping, even across instances. Any exception, including a failed token fetch,
 * is logged and dropped.
 */
using System;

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
    [Service(Exported = false)]
    public class RegistrationIntentService : IntentService
    {
        static object locker = new object();

        public RegistrationIntentService() : base("RegistrationIntentService") { }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                lock (locker)
                {
                    // Get token
                    var instanceID = InstanceID.GetInstance(this);
                    // GetToken blocks on the network, which is allowed here because OnHandleIntent
                    // does not run on the main thread.
                    var token = instanceID.GetToken("YOUR_GCM_SENDER_ID", GoogleCloudMessaging.InstanceIdScope, null);

                    SendRegistrationToAppServer(token);
                }
            }
            catch (Exception e)
            {
                TaltaTra.Logic.Logger.LogError(e);
            }
        }

        private static void SendRegistrationToAppServer(string token)
        {
            NotificationHook.OnRegistered(token);
        }
    }
}
