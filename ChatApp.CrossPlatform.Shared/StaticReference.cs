using System;

namespace ChatApp.CrossPlatform.Shared
{
	public static class StaticReference
	{
		public static readonly string HOCKEY_APP_ID_IOS = "<HOCKEY_APP_ID_IOS>";
		public static readonly string HOCKEY_APP_ID_ANDROID = "<HOCKEY_APP_ID_ANDROID>";

		public const string LOCAL_DATABASE_FILENAME = "STC_ChatApp_SQLite.db3";
		public const string GLOBALEVENT_UNAUTHORIZED = "Unauthorized";
		public const Int32 CHATAPP_DATA_REFRESH_INTERVAL_SECONDS = 30;


		/// <summary>
		/// The URL is a format string and {0} takes the route.
		/// </summary>
		public static string CHATAPP_API_BASE_URL()
		{
			string url = "https://chatapi-dev.example/{0}";

			// The setting CHATAPP_API_BASE_URL points the app at another service, e.g. the
			// replacement on this machine.
			string configuredUrl = Environment.GetEnvironmentVariable("CHATAPP_API_BASE_URL");
			if (!string.IsNullOrEmpty(configuredUrl))
			{
				return configuredUrl;
			}

			// Chooses between the two hosts by the device's local date, so the phone clock decides
			// which server is used.
			if (DateTime.Now.Date < new DateTime(2020, 5, 20).Date)
			{
				url = "https://chatapi-dev.example/{0}";
			}
			else
			{
				url = "https://chatapi.example/{0}";
			}

			return url;
		}
		/// <summary>
		/// Chosen by the same local-date check as the other settings, so the key must match the
		/// server picked for the same date.
		/// </summary>
		public static string CHATAPP_API_KEY()
		{
			string apiKey = "DEVAPIKEY"; //<------ENSURE THIS IS DEV KEY BEFORE THE PROD KEY

			if (DateTime.Now.Date < new DateTime(2018, 12, 5).Date)  //NOTE: ENSURE THIS KEY STARTS WITH DEV BEFORE THE PROD KEY AND IS THE ONLY THING ADDED BEFORE 11/2018
			{
				apiKey = "DEVAPIKEY";
			}
			else
			{
				apiKey = "<CHATAPP_API_KEY>";
			}

			return apiKey;
		}

		public static string CHATAPP_API_VERSION()
		{
			return "1.02"; //outdated 1.01. use 1.02
		}


		/// <summary>
		/// Uses the same date switch as NotificationHubName; the key and the hub name must switch
		/// together or registration fails.
		/// </summary>
		public static string ListenConnectionString() //NOTE: this is switching from dev to prod NEVER REMOVE THIS
		{
			string connString = "Endpoint=sb://chat-hub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<LISTEN_SHARED_ACCESS_KEY_DEV>";

	     	if (DateTime.Now.Date < new DateTime(2018, 12, 5).Date) //<-----ENSURE THIS IS DEV KEY
			{
				connString = "Endpoint=sb://chat-hub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<LISTEN_SHARED_ACCESS_KEY_DEV>";
			}
			else
			{
				connString = "Endpoint=sb://chat-hub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<LISTEN_SHARED_ACCESS_KEY_PROD>";
			}

			return connString;
		}

		/// <summary>
		/// Returns the hub name matching ListenConnectionString for the same date.
		/// </summary>
		public static string NotificationHubName()//NOTE: this is switching from dev to prod NEVER REMOVE THIS
		{
			string baseUrl = "ChatAppHub_Dev";

			if (DateTime.Now.Date < new DateTime(2018, 12, 5).Date) //NOTE: ENSURE THIS KEY STARTS WITH DEV BEFORE THE PROD KEY AND IS THE ONLY THING ADDED BEFORE 11/2018
			{
				baseUrl = "ChatAppHub_Dev";
			}
			else
			{
				baseUrl = "ChatAppHub_Prod";
			}

			return baseUrl;
		}
	}
}
