/*
 * Receives a notification tap while the app is already running. It passes the message, news id and
 * options to NotificationHook, then closes without showing a screen.
 */
using System;
using Android.App;
using Android.OS;

namespace TaltaTra.Droid
{
    [Activity(Label = "Notification", Theme = "@style/Theme.Splash")]
    public class DisplayNotificationActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (this.Intent.Extras != null)
            {
                var messageText = this.Intent.GetStringExtra("message");
                var messageOptions = this.Intent.GetStringExtra("options");
                var messageNewsId = this.Intent.GetStringExtra("newsId");
                if (!String.IsNullOrEmpty(messageText))
                {
                    TaltaTra.Droid.Helper.NotificationHook.OnMessageReceived(messageText, messageNewsId, messageOptions);
                }
            }

            // Finish is called whether or not extras arrived, so this activity never stays on the
            // back stack.
            Finish();
        }
    }
}
