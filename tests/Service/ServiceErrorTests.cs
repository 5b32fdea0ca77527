using System;
using System.Net;
using System.Threading.Tasks;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;
using ChatApp.CrossPlatform.Shared;
using Xunit;

namespace ChatApp.Tests.Service
{
	public class ServiceErrorTests : IClassFixture<ChatServiceFixture>
	{
		[Fact]
		public async Task ARejectedPasswordComesBackWithTheServicesMessage()
		{
			var request = new UserAuthenticationRequest { Username = "ben", Password = "wrong" };

			var response = await UserContext.Get_Token(new ChatAppApiClient((string)null), request);

			Assert.False(response.Success);
			Assert.Equal(HttpStatusCode.BadRequest, response.HTTPStatusCode);
			Assert.Equal("The username or password is incorrect.", response.Message);
		}

		[Fact]
		public async Task ASignInOnAnotherDeviceRevokesTheOlderToken()
		{
			var first = await ChatServiceFixture.SignIn("ben", "phone-1");
			var second = await ChatServiceFixture.SignIn("ben", "phone-2");

			var old = await UserContext.Get_User(new ChatAppApiClient(first.UserToken), first.UserID);
			var current = await UserContext.Get_User(new ChatAppApiClient(second.UserToken), second.UserID);

			Assert.False(old.Success);
			Assert.Equal(HttpStatusCode.Unauthorized, old.HTTPStatusCode);
			Assert.Equal("Ben", current.Data.Value.FirstName);
		}

		[Fact]
		public async Task AMissingItemGivesNotFound()
		{
			var ben = await ChatServiceFixture.SignIn("ben", "phone-1");

			var response = await TopicContext.Get_Group_Topic(new ChatAppApiClient(ben.UserToken), ChatServiceFixture.WardA, Guid.NewGuid());

			Assert.False(response.Success);
			Assert.Equal(HttpStatusCode.NotFound, response.HTTPStatusCode);
			Assert.Equal("The topic was not found.", response.Message);
		}
	}
}
