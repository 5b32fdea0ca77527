using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;
using ChatApp.CrossPlatform.Shared;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

namespace ChatApp.Tests.Service
{
	public class ChatHubTests : IClassFixture<ChatServiceFixture>
	{
		[Fact]
		public async Task AConnectionMadeAsTheAppMakesItHearsAnotherUsersDirectMessage()
		{
			var ben = await ChatServiceFixture.SignIn("ben", "phone-1");
			var cara = await ChatServiceFixture.SignIn("cara", "phone-3");
			using var connection = new HubConnection(string.Format(StaticReference.CHATAPP_API_BASE_URL(), "broadcast"));
			connection.Headers.Add("UserToken", ben.UserToken);
			var heard = new TaskCompletionSource<(Guid, Guid)>();
			connection.CreateHubProxy("ChatHub").On<Guid, Guid>("broadcastNewDirectMessage", (messageID, threadID) => heard.TrySetResult((messageID, threadID)));

			await connection.Start();
			var client = new ChatAppApiClient(cara.UserToken);
			var thread = (await DirectMessageContext.Create_DirectMessageThread(client, cara.UserID, new List<Guid> { ben.UserID })).Data.Value;
			var sent = (await DirectMessageContext.Create_DirectMessage(client, cara.UserID, thread.DirectMessageThreadID, new Message { Content = "Can you swap Friday?" })).Data.Value;

			Assert.Equal(ConnectionState.Connected, connection.State);
			Assert.Same(heard.Task, await Task.WhenAny(heard.Task, Task.Delay(10000)));
			Assert.Equal((sent.DirectMessages[0].DirectMessageID, thread.DirectMessageThreadID), heard.Task.Result);
		}
	}
}
