/*
 * Signs Ben in and asks for a WardA topic with a fresh random ID. The response must report
 * failure, status 404 and the service's not-found message.
 */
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
		public async Task AMissingItemGivesNotFound()
		{
			var ben = await ChatServiceFixture.SignIn("ben", "phone-1");

			// A new GUID matches no topic, so the lookup has to fail.
			var response = await TopicContext.Get_Group_Topic(new ChatAppApiClient(ben.UserToken), ChatServiceFixture.WardA, Guid.NewGuid());

			Assert.False(response.Success);
			Assert.Equal(HttpStatusCode.NotFound, response.HTTPStatusCode);
			Assert.Equal("The topic was not found.", response.Message);
		}
	}
}
