/*
 * Shapes for an Android push payload read or written with Json.NET. A "data" object holds the
 * display message, an optional badge count and a nested notification type and key.
 */
using System;
using Newtonsoft.Json;

namespace ChatApp.CrossPlatform.Shared
{
	public class AndroidPushNotification
    {
		[JsonProperty("data")]
		public AndroidPushNotificationInfo AndroidNotificationInfo { get; set; }
	}

	public class AndroidPushNotificationInfo
    {
		[JsonProperty("message")]
		public string DisplayText { get; set; }

		[JsonProperty("pushnotificationinfo")]
		public PushNotificationInfo PushNotificationInfo { get; set; }

		/// <summary>
		/// When AlertCount is null, the "badge" field is left out when serializing.
		/// </summary>
		[JsonProperty("badge", NullValueHandling = NullValueHandling.Ignore)]
		public int? AlertCount { get; set; }
	}

	public class PushNotificationInfo
	{
		[JsonProperty("notificationtype")]
		public int NotificationType { get; set; }

		/// <summary>
		/// Nullable, so a notification may carry no key.
		/// </summary>
		[JsonProperty("key")]
		public Guid? Key { get; set; }
	}
}
