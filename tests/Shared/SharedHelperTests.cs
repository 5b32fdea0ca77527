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
	}
}
