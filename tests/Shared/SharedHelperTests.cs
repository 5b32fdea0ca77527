/*
 * Checks how credentials are masked and that chat times keep the same instant whatever the
 * device's time zone.
 */
using System;
using ChatApp.CrossPlatform.Shared;
using Xunit;

namespace ChatApp.Tests.Shared
{
	public class SharedHelperTests
	{
		[Fact]
		public void CredentialsAreMaskedShowingTwoCharactersOnlyWhenAllowed()
		{
			// When showing is allowed, the first two characters stay and the rest become
			// asterisks: "secret" gives "se****". A two-character value is masked completely.
			Assert.Equal("se****", SharedHelper.GetMaskedValueOfLoginCredential("secret", true));
			Assert.Equal("******", SharedHelper.GetMaskedValueOfLoginCredential("secret"));
			Assert.Equal("**", SharedHelper.GetMaskedValueOfLoginCredential("ab", true));
		}

		[Fact]
		public void AChatTimeIsTheSameInstantWhateverTheDevicesTimeZone()
		{
			string zone = Environment.GetEnvironmentVariable("TZ");
			// TZ is set and the cached zone data cleared so the runtime reads Tokyo as the local
			// zone. Both are restored in finally.
			Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
			TimeZoneInfo.ClearCachedData();
			try
			{
				var utc = new DateTime(2025, 3, 3, 7, 0, 0, DateTimeKind.Utc);
				// The Unix value must not change when the same instant is converted to local time.
				Assert.Equal(utc.ToUnixTimeMilliseconds(), utc.ToLocalTime().ToUnixTimeMilliseconds());
				Assert.Equal(1740985200, utc.ToLocalTime().ToUnixTimeSeconds());
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
			}
		}
	}
}
