// Stand-in for the chat service's real-time hub: the routes under broadcast/signalr in the protocol
// that Microsoft.AspNet.SignalR.Client 2.x speaks (negotiate, connect and reconnect over server-sent
// events, start, abort), carrying the "ChatHub" client calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ChatApp.ChatService
{
	public class ChatHub
	{
		private class Client
		{
			public string Id, Token;
			public Guid UserID;
			public long Cursor;
			public readonly Channel<string> Queue = Channel.CreateBounded<string>(new BoundedChannelOptions(100) { FullMode = BoundedChannelFullMode.DropOldest });
		}

		private static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(10);
		private readonly ChatStore store;
		private readonly ConcurrentDictionary<string, Client> clients = new();

		public ChatHub(ChatStore store)
		{
			this.store = store;
			store.Broadcast = Send;
		}

		/// <summary>Queues a hub call for every live connection of the given users.</summary>
		private void Send(IEnumerable<Guid> users, string method, object[] args)
		{
			string invocation = JsonSerializer.Serialize(new { H = "ChatHub", M = method, A = args });
			var targets = users.ToHashSet();
			foreach (var client in clients.Values.Where(c => targets.Contains(c.UserID) && store.IsLive(c.Token)))
				client.Queue.Writer.TryWrite(invocation);
		}

		public void Map(WebApplication app)
		{
			app.Map("broadcast/signalr/{action}", (Func<HttpContext, string, Task>)Handle);
			// Open streams end with the server rather than holding up its stop.
			app.Lifetime.ApplicationStopping.Register(() =>
			{
				foreach (var client in clients.Values) client.Queue.Writer.TryComplete();
			});
		}

		private async Task Handle(HttpContext c, string action)
		{
			var query = c.Request.Query;
			if (action == "negotiate")
			{
				Session session;
				try
				{
					lock (store) session = store.Authenticate(c.Request.Headers["UserToken"]);
				}
				catch (ApiError e)
				{
					await Text(c, e.Status, e.Message);
					return;
				}
				var client = new Client { Id = Guid.NewGuid().ToString(), Token = session.Token, UserID = session.User.UserID };
				clients[client.Id] = client;
				await c.Response.WriteAsJsonAsync(new
				{
					Url = c.Request.PathBase + "/broadcast/signalr", ConnectionToken = client.Id, ConnectionId = client.Id, ProtocolVersion = "2.1",
					KeepAliveTimeout = 2.5 * KeepAlive.TotalSeconds, DisconnectTimeout = 30.0, ConnectionTimeout = 110.0, TransportConnectTimeout = 5.0, TryWebSockets = false
				});
				return;
			}
			if (!clients.TryGetValue(query["connectionToken"].ToString(), out var me))
			{
				await Text(c, 400, "No such connection is open on this hub.");
				return;
			}
			switch (action)
			{
				case "connect" when query["transport"] == "serverSentEvents":
				case "reconnect" when query["transport"] == "serverSentEvents":
					await Stream(c, me, action == "connect");
					break;
				case "start":
					await c.Response.WriteAsJsonAsync(new { Response = "started" });
					break;
				case "abort":
					if (clients.TryRemove(me.Id, out _)) me.Queue.Writer.TryComplete();
					break;
				default:
					await Text(c, 404, "The hub has no such action.");
					break;
			}
		}

		/// <summary>Server-sent events: the calls as they come, a keep-alive between them, until the client leaves or aborts.</summary>
		private async Task Stream(HttpContext c, Client me, bool initialize)
		{
			c.Response.ContentType = "text/event-stream";
			await Event(c, "initialized");
			await Event(c, Frame(me, Drain(me), initialize));
			List<string> calls;
			while ((calls = await Next(me, KeepAlive, c.RequestAborted)) != null)
				await Event(c, calls.Count == 0 ? "{}" : Frame(me, calls, false));
		}

		/// <summary>The calls waiting, once there are any or the time is up (none then); null when the connection has ended.</summary>
		private static async Task<List<string>> Next(Client me, TimeSpan wait, CancellationToken aborted)
		{
			using var timeout = CancellationTokenSource.CreateLinkedTokenSource(aborted);
			timeout.CancelAfter(wait);
			try
			{
				if (!await me.Queue.Reader.WaitToReadAsync(timeout.Token)) return null;
			}
			catch (OperationCanceledException)
			{
				return aborted.IsCancellationRequested ? null : new List<string>();
			}
			return Drain(me);
		}

		private static List<string> Drain(Client me)
		{
			var calls = new List<string>();
			while (me.Queue.Reader.TryRead(out var call)) calls.Add(call);
			return calls;
		}

		/// <summary>A persistent-connection message: its cursor, S=1 on the first, and the hub calls.</summary>
		private static string Frame(Client me, List<string> calls, bool initialize) =>
			$"{{\"C\":\"{Interlocked.Increment(ref me.Cursor)}\"{(initialize ? ",\"S\":1" : "")},\"M\":[{string.Join(",", calls)}]}}";

		private static async Task Event(HttpContext c, string data)
		{
			await c.Response.WriteAsync("data: " + data + "\n\n");
			await c.Response.Body.FlushAsync();
		}

		private static async Task Text(HttpContext c, int status, string message)
		{
			c.Response.StatusCode = status;
			c.Response.ContentType = "text/plain";
			await c.Response.WriteAsync(message);
		}
	}
}
