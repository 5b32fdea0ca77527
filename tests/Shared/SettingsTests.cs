using System;
using System.IO;
using ChatApp.CrossPlatform.Shared;
using Xunit;

namespace ChatApp.Tests.Shared
{
	public class SettingsTests
	{
		private static void SignedIn(DateTime expiry)
		{
			Settings.Session_AccessToken = "token-1";
			Settings.Session_AccessTokenExpirationDate = expiry;
			Settings.Session_CurrentUser = Guid.NewGuid().ToString();
			Settings.Session_Tenant = Guid.NewGuid().ToString();
		}

		[Fact]
		public void SessionValuesAreStoredEncryptedAndReadBack()
		{
			Settings.Session_AccessToken = "plain-token-value";

			string stored = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("CHATAPP_DEVICE_DIR"), "settings.json"));
			Assert.DoesNotContain("plain-token-value", stored);
			Assert.Contains(Encryption.Encrypt("plain-token-value"), stored);
			Assert.Equal("plain-token-value", Settings.Session_AccessToken);
		}

		[Fact]
		public void EmptyAndNullSessionValuesReadBackAsNull()
		{
			Settings.Session_Tenant = "";
			Assert.Null(Settings.Session_Tenant);
			Settings.Session_AccessTokenExpirationDate = null;
			Assert.Null(Settings.Session_AccessTokenExpirationDate);
			Settings.Session_CurrentUser = null;
			Assert.Null(Settings.Session_CurrentUser);
		}

		[Fact]
		public void SessionCanBeRecreatedOnlyBeforeItsExpiry()
		{
			SignedIn(DateTime.Now.AddHours(1));
			Assert.True(Settings.CanRecreateSession);

			SignedIn(DateTime.Now.AddMinutes(-1));
			Assert.False(Settings.CanRecreateSession);

			SignedIn(DateTime.Now.AddHours(1));
			Settings.Session_Tenant = null;
			Assert.False(Settings.CanRecreateSession);
		}
	}
}
