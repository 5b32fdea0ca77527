using ChatApp.CrossPlatform.Shared;
using Xunit;

namespace ChatApp.Tests.UI
{
	public class ValidationTests
	{
		[Fact]
		public void SignInNeedsAUsernameAndAPassword()
		{
			var request = new UserAuthenticationRequest();
			Assert.False(request.IsValidLogin());
			Assert.Equal("Please enter a Username\nPlease enter a Password", request.ValidationErrors);

			request.Username = "ann";
			Assert.False(request.IsValidLogin());
			Assert.Equal("Please enter a Password", request.ValidationErrors);

			request.Password = "secret";
			Assert.True(request.IsValidLogin());
			Assert.Empty(request.ValidationErrors);
		}

		[Fact]
		public void TopicNeedsAName()
		{
			var topic = new Topic();
			Assert.False(topic.IsValidTopic());
			Assert.Equal("Please enter a name for the Topic", topic.ValidationErrors);

			topic.Name = "Rota";
			Assert.True(topic.IsValidTopic());
			Assert.Empty(topic.ValidationErrors);
		}

		[Fact]
		public void DirectMessageNeedsContent()
		{
			var message = new DirectMessage { Content = "" };
			Assert.False(message.IsValidTopic());
			Assert.Equal("Please enter a message for the recipient", message.ValidationErrors);

			message.Content = "Hello";
			Assert.True(message.IsValidTopic());
			Assert.Empty(message.ValidationErrors);
		}
	}
}
