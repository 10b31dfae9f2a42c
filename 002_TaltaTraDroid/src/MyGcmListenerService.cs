/*
 * Handles incoming GCM messages. When notifications are enabled in Settings, it reads the message,
 * options and itemId from the payload. It then posts a system notification whose tap delivers them
 * as extras. While MainActivity.FirstStart is set, the tap starts MainActivity. Otherwise it opens
 * DisplayNotificationActivity, which hands the data to NotificationHook.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Gms.Gcm;
using Android.OS;

using TaltaTra.Logic;
using TaltaTra.Helpers;

namespace TaltaTra.Droid
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" })]
    public class MyGcmListenerService : GcmListenerService
    {
        public override void OnMessageReceived(string from, Bundle data)
        {
            Logger.LogDebug ("MyGcmListenerService::OnMessageReceived");
			if (data == null) 
			{
				throw new System.ArgumentNullException("data");
			}


            if (Settings.IsNotificationActive)
            {
                var messageText = data.GetString("message");
                var messageOptions = data.GetString("options");
                // The payload's itemId travels under the newsId key that both activities read.
                var messageNewsId = data.GetString("itemId");

                var notificationTitle = "BelvaTia";

				Intent notificationIntent = null;
				if(MainActivity.FirstStart)
				{
					notificationIntent = new Intent(Application.Context, typeof(MainActivity));
				}
				else
				{
					notificationIntent = new Intent(Application.Context, typeof(DisplayNotificationActivity));
				}

                notificationIntent.PutExtra ("options", messageOptions);
                notificationIntent.PutExtra ("message", messageText);
                notificationIntent.PutExtra ("newsId", messageNewsId);

				using (var builder = new Notification.Builder (Application.Context))

                {
                    // Request code 0 with UpdateCurrent reuses one PendingIntent and replaces its
                    // extras with the newest message.
                    var contentIntent = PendingIntent.GetActivity(Application.Context, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);

                    builder.SetContentTitle (notificationTitle)
                    .SetContentText (messageText)
                    .SetSmallIcon (Resource.Drawable.icon)
                    .SetContentIntent (contentIntent);

                    var notification = builder.Build();
				// AutoCancel removes the notification once it is tapped.
				notification.Flags |= NotificationFlags.AutoCancel;

                    var notificationManager = Application.Context.GetSystemService (Context.NotificationService) as NotificationManager;
                    // Every message uses id 0, so a new notification replaces the previous one
                    // instead of stacking.
                    notificationManager.Notify (0, notification);
                }
            }
        }
    }
}
