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
			Assert.Equal("se****", SharedHelper.GetMaskedValueOfLoginCredential("secret", true));
			Assert.Equal("******", SharedHelper.GetMaskedValueOfLoginCredential("secret"));
			Assert.Equal("**", SharedHelper.GetMaskedValueOfLoginCredential("ab", true));
		}

		[Fact]
		public void PushTypeNamesFollowTheKey()
		{
			Assert.Equal("ANNOUNCEMENT", SharedHelper.GetPushNotificationTypeName("1"));
			Assert.Equal("DIRECT_MESSAGE", SharedHelper.GetPushNotificationTypeName("2"));
			Assert.Null(SharedHelper.GetPushNotificationTypeName("abc"));
			Assert.Throws<ArgumentOutOfRangeException>(() => SharedHelper.GetPushNotificationTypeName("9"));
		}
	}
}
