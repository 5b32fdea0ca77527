// Stand-in for the chat service the app talks to (the real one can't be had here): an ASP.NET Core
// app on 127.0.0.1 serving the routes that the contexts of 003 call and the hub (ChatHub). Start it with
// `dotnet run --project stubs/ChatService -- --urls http://127.0.0.1:5080`, or in-process with StartAsync.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ChatApp.ChatService
{
	public static class Program
	{
		/// <summary>Options: --urls (its port is bound on 127.0.0.1; default 5080) and --seed (a seed file).</summary>
		public static async Task Main(string[] args)
		{
			var options = new ConfigurationBuilder().AddCommandLine(args).Build();
			await using var host = await ChatServiceHost.StartAsync(options["urls"] ?? "http://127.0.0.1:5080", options["seed"]);
			Console.WriteLine("Chat service replacement listening on " + host.Url);
			await host.WaitForShutdownAsync();
		}
	}

	public sealed class ChatServiceHost : IAsyncDisposable
	{
		private readonly WebApplication app;

		public ChatStore Store { get; }

		/// <summary>The address bound, e.g. http://127.0.0.1:5080 (the port chosen when the URL asked for 0).</summary>
		public string Url { get; }

		private ChatServiceHost(WebApplication app, ChatStore store, string url)
		{
			this.app = app;
			Store = store;
			Url = url;
		}

		public static async Task<ChatServiceHost> StartAsync(string url, string seedPath = null)
		{
			var store = ChatStore.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "Seed", "seed.json"));
			var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, new Uri(url).Port));
			builder.Services.ConfigureHttpJsonOptions(o =>
			{
				o.SerializerOptions.IncludeFields = true;
				o.SerializerOptions.PropertyNamingPolicy = null;
			});
			var app = builder.Build();
			MapRoutes(app, store);
			new ChatHub(store).Map(app);
			await app.StartAsync();
			string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
			return new ChatServiceHost(app, store, address);
		}

		public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

		public async ValueTask DisposeAsync()
		{
			await app.StopAsync();
			await app.DisposeAsync();
		}

		/// <summary>Runs one request against the store: the caller is known from the UserToken header; refusals come back as plain text with their status.</summary>
		private static IResult Api(ChatStore store, HttpContext c, Func<Session, object> handler, bool signedIn = true)
		{
			lock (store)
			{
				try
				{
					return Results.Json(handler(signedIn ? store.Authenticate(c.Request.Headers["UserToken"]) : null));
				}
				catch (ApiError e)
				{
					return Results.Text(e.Message, "text/plain", statusCode: e.Status);
				}
			}
		}

		private static string BaseUrl(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}/";

		private static void MapRoutes(WebApplication app, ChatStore store)
		{
			IResult Run(HttpContext c, Func<Session, object> handler) => Api(store, c, handler);

			app.MapPost("tokens", (HttpContext c, LoginRequest r) => Api(store, c, s => store.Login(r, c.Request.Headers["ApiVersion"]), false));
			app.MapPost("tokens/clear", (HttpContext c) => Run(c, s => store.SignOut(s)));
			app.MapPost("users/devices", (HttpContext c, DeviceInfo d) => Run(c, s => store.UpdateDevice(s, d)));
			app.MapGet("users/{id:guid}", (HttpContext c, Guid id) => Run(c, s => store.GetUser(s, id)));
			app.MapGet("tenant/{id:guid}", (HttpContext c, Guid id) => Run(c, s => store.GetTenant(s, id)));

			app.MapGet("users/{id:guid}/announcements", (HttpContext c, Guid id) => Run(c, s => store.GetAnnouncements(s, id, BaseUrl(c))));
			app.MapPost("announcements/{id:guid}/read", (HttpContext c, Guid id) => Run(c, s => store.ReadAnnouncement(s, id)));
			app.MapPost("announcements", (HttpContext c, TextBody b) => Run(c, s => store.PublishAnnouncement(s, b, BaseUrl(c))));
			app.MapGet("attachment/{id:guid}", (HttpContext c, Guid id) => Run(c, s => store.GetAttachment(s, id, BaseUrl(c))));
			app.MapGet("files/{id:guid}/{name?}", (Guid id) =>
			{
				lock (store)
				{
					try
					{
						var file = store.GetFile(id);
						return Results.File(file.Path, file.ContentType, file.Name);
					}
					catch (ApiError e)
					{
						return Results.Text(e.Message, "text/plain", statusCode: e.Status);
					}
				}
			});

			app.MapGet("users/{id:guid}/groups", (HttpContext c, Guid id) => Run(c, s => store.GetGroups(s, id)));
			app.MapGet("groups/{id:guid}", (HttpContext c, Guid id) => Run(c, s => store.GetGroup(s, id)));
			app.MapGet("groups/{id:guid}/users", (HttpContext c, Guid id) => Run(c, s => store.GetGroupUsers(s, id)));
			app.MapGet("groups/{id:guid}/topics", (HttpContext c, Guid id, bool? archived) => Run(c, s => store.GetTopics(s, id, archived == true)));
			app.MapPost("groups/{id:guid}/topics", (HttpContext c, Guid id, TextBody b) => Run(c, s => store.CreateTopic(s, id, b)));
			app.MapGet("groups/{id:guid}/topics/{topicID:guid}", (HttpContext c, Guid id, Guid topicID, Guid? pagekey, int? messagecount) =>
				Run(c, s => store.GetTopic(s, id, topicID, pagekey, messagecount)));
			app.MapGet("users/{id:guid}/topicmessages/{messageID:guid}", (HttpContext c, Guid id, Guid messageID) => Run(c, s => store.GetTopicOfMessage(s, id, messageID)));
			app.MapPost("topics/{id:guid}/messages", (HttpContext c, Guid id, TextBody b) => Run(c, s => store.CreateMessage(s, id, b)));
			app.MapGet("topics/{id:guid}/messages/{messageID:guid}", (HttpContext c, Guid id, Guid messageID) => Run(c, s => store.GetMessage(s, id, messageID)));
			app.MapDelete("topics/{id:guid}/messages/{messageID:guid}", (HttpContext c, Guid id, Guid messageID) => Run(c, s => store.DeleteMessage(s, id, messageID)));
			app.MapPost("topics/{id:guid}/pin", (HttpContext c, Guid id) => Run(c, s => store.PinTopic(s, id)));
			app.MapPost("topics/{id:guid}/archive", (HttpContext c, Guid id) => Run(c, s => store.ArchiveTopic(s, id)));
			app.MapPost("topics/{id:guid}/read", (HttpContext c, Guid id) => Run(c, s => store.ReadTopic(s, id)));
			app.MapDelete("topics/{id:guid}/delete", (HttpContext c, Guid id) => Run(c, s => store.DeleteTopic(s, id)));

			const string threads = "users/{id:guid}/directmessagethreads";
			app.MapGet(threads, (HttpContext c, Guid id, bool? archived) => Run(c, s => store.GetThreads(s, id, archived == true)));
			app.MapPost(threads, (HttpContext c, Guid id, List<Guid> users) => Run(c, s => store.CreateThread(s, id, users)));
			app.MapGet(threads + "/{threadID:guid}", (HttpContext c, Guid id, Guid threadID, Guid? pagekey, int? messagecount) =>
				Run(c, s => store.GetThread(s, id, threadID, pagekey, messagecount)));
			app.MapPost(threads + "/{threadID:guid}/read", (HttpContext c, Guid id, Guid threadID) => Run(c, s => store.ReadThread(s, id, threadID)));
			app.MapPost(threads + "/{threadID:guid}/archive", (HttpContext c, Guid id, Guid threadID) => Run(c, s => store.ArchiveThread(s, id, threadID)));
			app.MapPut(threads + "/{threadID:guid}/users", (HttpContext c, Guid id, Guid threadID, List<Guid> users) => Run(c, s => store.UpdateThreadUsers(s, id, threadID, users)));
			app.MapGet("users/{id:guid}/directmessages/{messageID:guid}", (HttpContext c, Guid id, Guid messageID) => Run(c, s => store.GetDirectMessage(s, id, messageID)));
			app.MapPost("users/{id:guid}/directmessages/{threadID:guid}", (HttpContext c, Guid id, Guid threadID, TextBody b) => Run(c, s => store.CreateDirectMessage(s, id, threadID, b)));
			app.MapDelete("users/{id:guid}/directmessages/{threadID:guid}", (HttpContext c, Guid id, Guid threadID) => Run(c, s => store.DeleteThread(s, id, threadID)));
			app.MapGet("users/{id:guid}/directmessagetargets", (HttpContext c, Guid id, string searchterm, Guid? groupid, Guid? roleid) =>
				Run(c, s => store.GetTargets(s, id, searchterm, groupid, roleid)));
			app.MapGet("users/{id:guid}/directmessagetargetgrouproles", (HttpContext c, Guid id) => Run(c, s => store.GetTargetGroupsAndRoles(s, id)));
		}
	}
}
