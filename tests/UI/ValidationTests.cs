/*
 * Checks that a direct message with empty content fails validation with a prompt, and that adding
 * content makes it pass and empties ValidationErrors.
 */
using ChatApp.CrossPlatform.Shared;
using Xunit;

namespace ChatApp.Tests.UI
{
	public class ValidationTests
	{
		[Fact]
		public void DirectMessageNeedsContent()
		{
			var message = new DirectMessage { Content = "" };
			Assert.False(message.IsValidDirectMessage());
			Assert.Equal("Please enter a message for the recipient", message.ValidationErrors);

			message.Content = "Hello";
			Assert.True(message.IsValidDirectMessage());
			Assert.Empty(message.ValidationErrors);
		}
	}
}
