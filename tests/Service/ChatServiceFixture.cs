using System;
using System.Threading.Tasks;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;
using ChatApp.CrossPlatform.Shared;
using Xunit;
using ChatServiceHost = ChatApp.ChatService.ChatServiceHost;

namespace ChatApp.Tests.Service
{
	/// <summary>
	/// The chat service replacement started in-process on a free 127.0.0.1 port from its seed, with
	/// CHATAPP_API_BASE_URL pointing the contexts at it.
	/// </summary>
	public sealed class ChatServiceFixture : IAsyncLifetime
	{
		public const string Password = "Passw0rd!";
		public static readonly Guid WardA = Guid.Parse("30000000-0000-0000-0000-000000000001");

		public ChatServiceHost Host { get; private set; }

		// Each test class gets a new service at the one address, as a device always has: links the app
		// cached (an attachment's AzureFileURL) stay valid.
		static string url = "http://127.0.0.1:0";

		public async Task InitializeAsync()
		{
			Host = await ChatServiceHost.StartAsync(url);
			url = Host.Url;
			Environment.SetEnvironmentVariable("CHATAPP_API_BASE_URL", Host.Url + "/{0}");
		}

		public async Task DisposeAsync()
		{
			Environment.SetEnvironmentVariable("CHATAPP_API_BASE_URL", null);
			await Host.DisposeAsync();
		}

		/// <summary>Signs in as the login page does, from the given device.</summary>
		public static async Task<AuthenticatedUser> SignIn(string username, string deviceToken)
		{
			var request = new UserAuthenticationRequest { Username = username, Password = Password, UserDevice = new UserDevice { DeviceToken = deviceToken, DevicePlatform = 1 } };
			var response = await UserContext.Get_Token(new ChatAppApiClient((string)null), request);
			return response.Data.Value.AuthenticatedUser;
		}
	}
}
