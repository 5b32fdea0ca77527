using System;
using System.Collections.Generic;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace ChatApp.CrossPlatform.Shared
{
	/// <summary>
	/// Persisted app settings. Session values are stored encrypted, and an empty value maps to null
	/// in both directions.
	/// </summary>
	public static class Settings
	{
		// Credentials
		private const string RememberLoginKey = "remember_login_key";
		private static readonly bool RememberLoginKeyDefault = false;

		private const string LoginUsernameKey = "login_username_key";
		private static readonly string LoginUsernameKeyDefault = string.Empty;

		private const string LoginUsernameMaskedKey = "login_username_masked_key";
		private static readonly string LoginUsernameMaskedKeyDefault = string.Empty;

		private const string LoginPasswordKey = "login_password_key";
		private static readonly string LoginPasswordKeyDefault = string.Empty;

		private const string LoginPasswordMaskedKey = "login_password_masked_key";
		private static readonly string LoginPasswordMaskedKeyDefault = string.Empty;

		private const string DeviceTokenKey = "device_token";
		private static readonly string DeviceTokenDefault = string.Empty;

		// Session
		private const string Session_AccessTokenKey = "session_accesstoken";
		private static readonly string Session_AccessTokenDefault = string.Empty;

		private const string Session_AccessTokenExpirationDateKey = "session_accesstokenexpirationdate";
		private static readonly string Session_AccessTokenExpirationDateDefault = string.Empty;

		private const string Session_CurrentUserKey = "session_currentuser";
		private static readonly string Session_CurrentUserDefault = string.Empty;

		private const string Session_TenantKey = "session_tenant";
		private static readonly string Session_TenantDefault = string.Empty;

		/// <summary>
		/// Read on every access, so values always come from the platform store and are never cached
		/// here.
		/// </summary>
		private static ISettings AppSettings
		{
			get
			{
				return CrossSettings.Current;
			}
		}

		/// <summary>
		/// Tells us whether or not the user wants to remember their login credentials.  If not, then the user's
		/// login info will be cleared out when starting or resuming the app from sleep.
		/// </summary>
		public static bool RememberLogin
		{
			get
			{
				return AppSettings.GetValueOrDefault(RememberLoginKey, RememberLoginKeyDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(RememberLoginKey, value);
			}
		}

		/// <summary>
		/// The username that will default to the login screen
		/// </summary>
		public static string LoginUsername
		{
			get
			{
				return AppSettings.GetValueOrDefault(LoginUsernameKey, LoginUsernameKeyDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(LoginUsernameKey, value);
			}
		}

		/// <summary>
		/// The username, masked with '*', that will (maybe) show up on the login screen
		/// </summary>
		public static string LoginUsernameMasked
		{
			get
			{
				return AppSettings.GetValueOrDefault(LoginUsernameMaskedKey, LoginUsernameMaskedKeyDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(LoginUsernameMaskedKey, value);
			}
		}

		/// <summary>
		/// The password (encrypted), that will default to the login screen.  Note that the login screen will still pre-populate
		/// this for the user, even if the user did not check the "Remember Password" checkbox; however, if the user doesn't want to
		/// remember their password, then the password will be cleared out before the user can see it.
		/// </summary>
		public static string LoginPassword
		{
			get
			{
				return AppSettings.GetValueOrDefault(LoginPasswordKey, LoginPasswordKeyDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(LoginPasswordKey, value);
			}
		}

		/// <summary>
		/// The password, masked with '*', that will (maybe) show up on the login screen
		/// </summary>
		public static string LoginPasswordMasked
		{
			get
			{
				return AppSettings.GetValueOrDefault(LoginPasswordMaskedKey, LoginPasswordMaskedKeyDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(LoginPasswordMaskedKey, value);
			}
		}

		/// <summary>
		/// The device token
		/// </summary>
		public static string DeviceToken
		{
			get
			{
				return AppSettings.GetValueOrDefault(DeviceTokenKey, DeviceTokenDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(DeviceTokenKey, value);
			}
		}

		/// <summary>
		/// AccessToken retrieved when the user logged into the service.  Will be null if the user didn't log in
		/// </summary>
		public static string Session_AccessToken
		{
			get
			{
				// An empty or missing entry reads as null, not as an empty string.
				string encrypted = AppSettings.GetValueOrDefault(Session_AccessTokenKey, Session_AccessTokenDefault);
				return string.IsNullOrEmpty(encrypted) ? null : Encryption.Decrypt(encrypted);
			}
			set
			{
				string encrypted = null;
				// Setting null or empty stores null rather than an encrypted empty string, so the
				// getter reads it back as null.
				if (!string.IsNullOrEmpty(value))
				{
					encrypted = Encryption.Encrypt(value);
				}
				AppSettings.AddOrUpdateValue(Session_AccessTokenKey, encrypted);
			}
		}

		/// <summary>
		/// The expiration date of the Session_AccessToken - will be null if the user didn't log in
		/// </summary>
		public static DateTime? Session_AccessTokenExpirationDate
		{
			get
			{
				string encrypted = AppSettings.GetValueOrDefault(Session_AccessTokenExpirationDateKey, Session_AccessTokenExpirationDateDefault);
				if (string.IsNullOrEmpty(encrypted))
					return null;

				var decrypted = Encryption.Decrypt(encrypted);
				DateTime parsedDateTime;
				// A stored value that does not parse gives null, which makes CanRecreateSession
				// false.
				return DateTime.TryParse(decrypted, out parsedDateTime) ? parsedDateTime : (DateTime?)null;
			}
			set
			{
				// Uses ToString and TryParse with the current culture; a culture change between
				// write and read can make parsing fail or misread day and month.
				string timestamp = !value.HasValue ? null : value.Value.ToString();
				string encrypted = null;
				if (!string.IsNullOrEmpty(timestamp))
				{
					encrypted = Encryption.Encrypt(timestamp);
				}
				AppSettings.AddOrUpdateValue(Session_AccessTokenExpirationDateKey, encrypted);
			}
		}

		/// <summary>
		/// The id of the current logged in user - will be null if the user didn't log in
		/// </summary>
		public static string Session_CurrentUser
		{
			get
			{
				string encrypted = AppSettings.GetValueOrDefault(Session_CurrentUserKey, Session_CurrentUserDefault);
				return string.IsNullOrEmpty(encrypted) ? null : Encryption.Decrypt(encrypted);
			}
			set
			{
				string encrypted = null;
				if (!string.IsNullOrEmpty(value))
				{
					encrypted = Encryption.Encrypt(value);
				}
				AppSettings.AddOrUpdateValue(Session_CurrentUserKey, encrypted);
			}
		}

		/// <summary>
		/// The tenant of the current user - will be null if the user didn't log in
		/// </summary>
		public static string Session_Tenant
		{
			get
			{
				string encrypted = AppSettings.GetValueOrDefault(Session_TenantKey, Session_TenantDefault);
				return string.IsNullOrEmpty(encrypted) ? null : Encryption.Decrypt(encrypted);
			}
			set
			{
				string encrypted = null;
				if (!string.IsNullOrEmpty(value))
				{
					encrypted = Encryption.Encrypt(value);
				}
				AppSettings.AddOrUpdateValue(Session_TenantKey, encrypted);
			}
		}

		/// <summary>
		/// Indicates whether or not the Session_AccessToken is present, and if it is, whether or  not it has expired,
		/// meaning that a new Session_AccessToken will have to be obtained.
		/// </summary>
        public static bool CanRecreateSession
		{
			get
			{
				// All four session values must be present and the token unexpired against local
				// time; any missing one means a fresh login is needed.
				return (!string.IsNullOrEmpty(Session_AccessToken) &&
						Session_AccessTokenExpirationDate.HasValue &&
						Session_AccessTokenExpirationDate.Value > DateTime.Now &&
						!string.IsNullOrEmpty(Session_CurrentUser) &&
						!string.IsNullOrEmpty(Session_Tenant));
			}
		}
	} // end of class
} // end of namespace
