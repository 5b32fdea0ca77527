// Stand-in for Android's notifications (Mono.Android: NotificationManager, Notification,
// NotificationChannel, PendingIntent) and for Firebase.Messaging: posted notifications are kept and
// printed, and a tap sends the PendingIntent, which starts its activity with its intent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.App
{
	public enum NotificationImportance
	{
		Default = 3,
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }

		public string Id { get; }

		// The stand-in neither vibrates nor lights up.
		public void EnableVibration(bool vibration) { }

		public void EnableLights(bool lights) { }
	}

	public class Notification : Java.Lang.Object
	{
		public string Title { get; private set; }

		public string Text { get; private set; }

		public string ChannelId { get; private set; }

		public PendingIntent ContentIntent { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly Notification notification = new Notification();

			public Builder(Context context) { }

			public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

			public Builder SetContentTitle(string title)
			{
				notification.Title = title;
				return this;
			}

			public Builder SetContentText(string text)
			{
				notification.Text = text;
				return this;
			}

			public Builder SetSmallIcon(int icon) => this;

			public Builder SetAutoCancel(bool autoCancel) => this;

			public Builder SetChannelId(string channelId)
			{
				notification.ChannelId = channelId;
				return this;
			}

			public Builder SetContentIntent(PendingIntent intent)
			{
				notification.ContentIntent = intent;
				return this;
			}

			public Notification Build() => notification;
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		static readonly NotificationManager instance = new NotificationManager();
		readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
		readonly SortedDictionary<int, Notification> posted = new SortedDictionary<int, Notification>();

		public static NotificationManager FromContext(Context context) => instance;

		/// <summary>The notifications in the shade, by id.</summary>
		public IReadOnlyList<Notification> ActiveNotifications
		{
			get { lock (posted) return posted.Values.ToList(); }
		}

		public NotificationChannel GetNotificationChannel(string id)
		{
			lock (channels) return channels.TryGetValue(id, out var channel) ? channel : null;
		}

		public void CreateNotificationChannel(NotificationChannel channel)
		{
			lock (channels) channels[channel.Id] = channel;
		}

		/// <summary>Posts, or replaces the one with the same id; from API 26 it needs a known channel.</summary>
		public void Notify(int id, Notification notification)
		{
			if ((int)Build.VERSION.SdkInt >= 26 && GetNotificationChannel(notification.ChannelId ?? "") == null)
			{
				Console.WriteLine($"[notification] dropped, no channel {notification.ChannelId}");
				return;
			}
			lock (posted) posted[id] = notification;
			Console.WriteLine($"[notification] {notification.Title}: {notification.Text}");
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 0x8000000,
		OneShot = 0x40000000,
	}

	public class PendingIntent : Java.Lang.Object
	{
		static readonly List<PendingIntent> live = new List<PendingIntent>();
		readonly int requestCode;
		readonly Intent intent;
		readonly PendingIntentFlags flags;

		PendingIntent(int requestCode, Intent intent, PendingIntentFlags flags)
		{
			this.requestCode = requestCode;
			this.intent = intent;
			this.flags = flags;
		}

		/// <summary>
		/// One pending intent per request code and activity: UpdateCurrent gives the live one the
		/// new intent's extras; one that was sent with OneShot is gone.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			lock (live)
			{
				var existing = live.FirstOrDefault(p => p.requestCode == requestCode && p.intent.Component == intent.Component);
				if (existing == null)
					live.Add(existing = new PendingIntent(requestCode, intent, flags));
				else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
					existing.intent.ReplaceExtras(intent);
				return existing;
			}
		}

		public void Send()
		{
			lock (live)
			{
				if (!live.Contains(this))
					throw new CanceledException();
				if (flags.HasFlag(PendingIntentFlags.OneShot))
					live.Remove(this);
			}
			ActivityThread.StartActivity(intent);
		}

		public class CanceledException : Exception { }
	}
}

namespace Firebase.Messaging
{
	public class FirebaseMessagingService : Service
	{
		public virtual void OnNewToken(string token) { }

		public virtual void OnMessageReceived(RemoteMessage message) { }

		/// <summary>
		/// Firebase's part at the app's first start on a device: a token is made once for the
		/// device folder and handed to the app's messaging service.
		/// </summary>
		internal static void IssueToken(Assembly app)
		{
			var service = app.GetTypes().FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t));
			string file = Path.Combine(Plugin.DeviceFolder.Path, "firebase-token");
			if (service == null || File.Exists(file))
				return;
			string token = Guid.NewGuid().ToString("N");
			File.WriteAllText(file, token);
			Looper.MainLooper.Post(() => ((FirebaseMessagingService)Activator.CreateInstance(service)).OnNewToken(token));
		}
	}

	public class RemoteMessage : Java.Lang.Object
	{
		readonly string body;

		/// <param name="data">The push's data payload.</param>
		/// <param name="notificationBody">The body of its notification part, if it has one.</param>
		public RemoteMessage(IDictionary<string, string> data, string notificationBody = null)
		{
			Data = data;
			body = notificationBody;
		}

		public IDictionary<string, string> Data { get; }

		public Notification GetNotification() => body == null ? null : new Notification(body);

		public class Notification : Java.Lang.Object
		{
			internal Notification(string body) { Body = body; }

			public string Body { get; }
		}
	}
}
