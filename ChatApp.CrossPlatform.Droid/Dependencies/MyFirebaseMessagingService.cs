/*
 * Turns incoming Firebase pushes into Android notifications, but only while the static flag in
 * AppBackgroundedUtility says the app is in the background; MessengerActivity sets that flag as
 * its activities start, resume and pause. The push's data fields are gathered into one JSON
 * object, which rides in the notification's tap intent as a single extra for MainActivity to read.
 * The visible text comes from the push's notification payload when there is one, otherwise from
 * its data "message" field. On API 26 and above a notification channel is created on first use and
 * reused after that. A new device token is stored in Settings.
 */
using Newtonsoft.Json.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using Xamarin.Forms;
using ChatApp.CrossPlatform.Droid.Dependencies;
using ChatApp.CrossPlatform.Shared;
using Android.Graphics;
using Application = Android.App.Application;
using Notification = Android.App.Notification;

namespace ChatApp.CrossPlatform.Droid.Dependencies
{
    /// <summary>
    /// The MESSAGING_EVENT filter is what lets Firebase route incoming messages and new tokens to
    /// this service.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
        {
	        const string TAG = "MyFirebaseMsgService";
            // The channel is looked up by this id, so the channel is created only once per
            // install; the name is what the user sees in system settings.
            internal static readonly string CHANNEL_ID = "lanvovan_notifications_id";
            internal static readonly string CHANNEL_NAME = "lanvovan_notifications_name";

        public override void OnNewToken(string token)
        {
            // Each new token replaces the stored one.
            Settings.DeviceToken = token;
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            // While the app is in the foreground, the push is dropped here and no notification is
            // shown.
            if (AppBackgroundedUtility.GetAppIsInBackground())
            {
                var title = "LanvoVan";

                var body = string.Empty;

                // A key the push leaves out reads as absent (null).
                message.Data.TryGetValue("pushnotificationinfo", out var pushnotificationinfo);
                // A data value that is not valid JSON makes JToken.Parse below throw, and the
                // notification is then not sent.
                message.Data.TryGetValue("badge", out var badge);
                message.Data.TryGetValue("message", out var uimessage);

                // Built with the JSON library; pushnotificationinfo and badge hold JSON of their own.
                var parameters = new JObject
                {
                    ["pushnotificationinfo"] = pushnotificationinfo == null ? null : JToken.Parse(pushnotificationinfo),
                    ["badge"] = badge == null ? null : JToken.Parse(badge),
                    ["message"] = uimessage
                };

                // GetNotification returns null when the push carried only a data payload.
                var notification = message.GetNotification();

                //if there are custom settings in OS use those
                if (notification != null)
                {
                    body = notification.Body;
                }
                else
                {
                    // This can be null if the data has no "message" key, which gives a
                    // notification with no text.
                    body = uimessage;
                }

                // The whole object, including badge and message, is passed as one string and ends
                // up under the intent extra "pushnotificationinfo".
                SendNotification(title, body, parameters.ToString());
            }
        }


        void SendNotification(string pTitle, string pMessage, string pParameters = null)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop brings an existing MainActivity forward and removes activities above it
            // instead of stacking a new one.
            intent.AddFlags(ActivityFlags.ClearTop);

            if (!string.IsNullOrEmpty(pParameters))
            {
                intent.PutExtra("pushnotificationinfo", pParameters);
            }

            // Request code 0 with UpdateCurrent means every notification shares one PendingIntent
            // whose extras are overwritten by the latest push; OneShot lets it fire only once.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

            NotificationManager notificationManager = NotificationManager.FromContext(this);

            Notification.Builder notificationBuilder;

            // Channels exist only from API 26, so older devices use the builder without a channel
            // id.
            if ((int)Build.VERSION.SdkInt < 26)
            {
                notificationBuilder = new Notification.Builder(this)
                                .SetContentTitle(pTitle)
                                .SetSmallIcon(Android.Resource.Drawable.StatNotifyChat)
                                .SetContentText(pMessage)
                                .SetAutoCancel(true)
                                .SetContentIntent(pendingIntent);
            }
            else
            {
                NotificationChannel notificationChannel = notificationManager.GetNotificationChannel(CHANNEL_ID);

                if (notificationChannel == null)
                {
                    notificationChannel = new NotificationChannel(CHANNEL_ID, CHANNEL_NAME, NotificationImportance.Default);
                    notificationChannel.EnableVibration(true);
                    notificationChannel.EnableLights(true);
                    notificationManager.CreateNotificationChannel(notificationChannel);
                }

                // Only the C# wrapper is disposed; the channel stays registered with the
                // notification manager.
                notificationChannel?.Dispose();

                notificationBuilder = new Notification.Builder(this, CHANNEL_ID)
                                .SetContentTitle(pTitle)
                                .SetSmallIcon(Android.Resource.Drawable.StatNotifyChat)
                                .SetContentText(pMessage)
                                .SetAutoCancel(true)
                                .SetChannelId(CHANNEL_ID)
                                .SetContentIntent(pendingIntent);
            }

            // The fixed id 0 makes each new notification replace the previous one rather than add
            // another.
            notificationManager.Notify(0, notificationBuilder.Build());
            notificationBuilder.Dispose();

        }

    }

}
