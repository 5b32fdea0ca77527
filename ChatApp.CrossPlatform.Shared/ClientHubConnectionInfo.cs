using System;
using Microsoft.AspNet.SignalR.Client;

namespace ChatApp.CrossPlatform.Shared
{
	/// <summary>
	/// Ties a user to the SignalR hub proxy used to invoke server methods.
	/// </summary>
	public class ClientHubConnectionInfo
    {
		/// <summary>
		/// Gets or sets the id of the user
		/// </summary>
		public Guid UserID { get; set; }

		/// <summary>
		/// Gets or sets the token of the user
		/// </summary>
		public string UserToken { get; set; }

		/// <summary>
		/// Gets or sets the hub client proxy of the chat hub. This is used to invoke functions from the Hub
		/// </summary>
		public IHubProxy ChatHubClient { get; set; }
	}
}
