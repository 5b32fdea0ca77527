/*
 * Drives the Android app while a second signed-in user writes through the API contexts. It checks
 * that the hub's events reach the open list or chat without duplicates, that pushes become
 * notifications which open the right page, and that the custom renderers change their native
 * controls. UI state is read inside OnMainThread, and each step waits with WaitFor or
 * WaitForPrinted before the next one acts. The helpers at the end find the current Detail page,
 * its first ListView, the chat's message views and the renderer the platform attached to an
 * element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using ChatApp.CrossPlatform;
using ChatApp.CrossPlatform.Droid;
using ChatApp.CrossPlatform.Droid.Dependencies;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;
using ChatApp.CrossPlatform.Shared;
using ChatApp.Tests.Service;
using Com.Stfalcon.Chatkit.Messages;
using Microsoft.AspNet.SignalR.Client;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ListView = Xamarin.Forms.ListView;
using SharedMessage = ChatApp.CrossPlatform.Shared.Message;

namespace ChatApp.Tests.Droid
{
	/// <summary>
	/// Jobs 21–23: what another user does reaches the app through the hub; pushes; the renderers.
	/// The other user is driven through the 003 contexts with a session of their own.
	/// </summary>
	public class LiveUpdateTests : AppTest
	{
		/// <summary>
		/// BenAnnCara is the thread key used both for posting direct messages and in push payloads.
		/// NightShift is a group other than WardA, used to create a topic that the open WardA topic
		/// list must not show.
		/// </summary>
		static readonly Guid BenAnnCara = Guid.Parse("50000000-0000-0000-0000-000000000002"), NightShift = Guid.Parse("30000000-0000-0000-0000-000000000002");
		/// <summary>
		/// The fixture gives access to the service's Store, used here to read the device handle
		/// stored for the session.
		/// </summary>
		readonly ChatServiceFixture service;

		public LiveUpdateTests(ChatServiceFixture service) => this.service = service;

		[Fact]
		public async Task AnotherUsersDirectMessageReachesTheThreadListAndTheOpenChat()
		{
			// Ben signs in after another user logged out in the same process: the hub is his.
			SignInWithHub("dan");
			// Output is cleared before logging out, so the wait for LoginPage matches this logout
			// and not a line printed earlier.
			ClearPrinted();
			OnMainThread(() => Menu("Log Out"));
			WaitForPrinted("[page] LoginPage");
			SignInWithHub("ben");
			// Cara signs in on her own device token and gets her own session, so her messages
			// arrive as another user's.
			var cara = await ChatServiceFixture.SignIn("cara", "phone-3");
			var client = new ChatAppApiClient(cara.UserToken);
			OnMainThread(() => Menu("Direct Messages"));
			// Waiting for the refresh started on appearing means the list checked later reflects
			// the hub event, not the initial load.
			WaitForLoaded("DirectMessageListPage");

			// The GUID suffix makes the text unique to this run, so matching by content cannot hit
			// a message stored earlier.
			string first = "Swap Friday? " + Guid.NewGuid();
			await DirectMessageContext.Create_DirectMessage(client, cara.UserID, BenAnnCara, new SharedMessage { Content = first });
			// ItemsSource belongs to the UI, so every attempt reads it inside OnMainThread.
			WaitFor(() => OnMainThread(() => Items<DirectMessageThread>().Any(t => t.LastMessageContent == first)), "the thread list to show the message");

			// The row index is looked up by thread ID, so the tap does not depend on the order of
			// the threads.
			OnMainThread(() => List.NotifyRowTapped(Items<DirectMessageThread>().ToList().FindIndex(t => t.DirectMessageThreadID == BenAnnCara), null));
			// The chat opens as its own Android activity, so the check looks at the newest
			// activity rather than a Forms page.
			WaitFor(() => ActivityThread.Activities.LastOrDefault() is DirectMessengerActivity, "the chat activity");
			// Two messages back to back show once each.
			string second = "Or Saturday? " + Guid.NewGuid(), third = "Or Sunday? " + Guid.NewGuid();
			// Both posts are awaited one after the other, so they are stored in this order before
			// the wait starts.
			await DirectMessageContext.Create_DirectMessage(client, cara.UserID, BenAnnCara, new SharedMessage { Content = second });
			await DirectMessageContext.Create_DirectMessage(client, cara.UserID, BenAnnCara, new SharedMessage { Content = third });
			// Only the later text is waited for; ShownOnceEach then checks that both show exactly
			// once, which catches a hub insert and a refresh adding the same message.
			WaitFor(() => ChatTexts().Contains(third), "the open chat to show the messages");
			ShownOnceEach(second, third);
		}

		[Fact]
		public async Task ATopicAMessageAndAnAnnouncementRefreshThePagesShowingThem()
		{
			// SignInWithHub leaves the app on AnnouncementListPage, which WaitForLoaded below
			// expects as the current page.
			SignInWithHub("ben");
			var cara = await ChatServiceFixture.SignIn("cara", "phone-3");
			var client = new ChatAppApiClient(cara.UserToken);
			WaitForLoaded("AnnouncementListPage");

			// Announcements are published by staff; the replacement takes them on a route of its own.
			var ann = await UserContext.Get_Token(new ChatAppApiClient((string)null), new UserAuthenticationRequest { Username = "ann", Password = ChatServiceFixture.Password, TenantID = Guid.Parse("10000000-0000-0000-0000-000000000001"), UserDevice = new UserDevice { DeviceToken = "phone-1", DevicePlatform = 1 } });
			string title = "Lifts serviced " + Guid.NewGuid();
			using (var http = new HttpClient())
			{
				// The service reads the session from a UserToken header, not from an Authorization
				// header.
				http.DefaultRequestHeaders.Add("UserToken", ann.Data.Value.AuthenticatedUser.UserToken);
				(await http.PostAsJsonAsync(string.Format(StaticReference.CHATAPP_API_BASE_URL(), "announcements"), new { Title = title, Content = "All floors." })).EnsureSuccessStatusCode();
			}
			// The announcement list is grouped: each item of ItemsSource is itself enumerable, so
			// the groups are flattened before matching the title.
			WaitFor(() => OnMainThread(() => Items<IEnumerable>().SelectMany(g => g.Cast<Announcement>()).Any(a => a.Title == title)), "the announcement");

			OnMainThread(() => Menu("Chat"));
			WaitForLoaded("GroupListPage");
			// Passing the group to WaitForLoaded makes the refresh key "TopicListPage" followed by
			// WardA's ID, since a topic list's refresh time belongs to its group.
			OnMainThread(() => List.NotifyRowTapped(Items<Group>().ToList().FindIndex(g => g.GroupID == ChatServiceFixture.WardA), null));
			WaitForLoaded("TopicListPage", ChatServiceFixture.WardA);
			// A new topic of another group is stored, but the open group lists its own topics only.
			var elsewhere = (await TopicContext.Create_Topic(new ChatAppApiClient(ann.Data.Value.AuthenticatedUser.UserToken), NightShift, new Topic { Name = "Elsewhere" })).Data.Value;
			// Waiting until the other group's topic is stored proves its event was handled, so its
			// absence from the list on the line after the new topic appears is meaningful.
			WaitFor(() => App.Database.Table<Topic>().Where(t => t.TopicID == elsewhere.TopicID).CountAsync().Result == 1, "the other group's topic stored");
			string name = "Car pool " + Guid.NewGuid();
			var topic = (await TopicContext.Create_Topic(client, ChatServiceFixture.WardA, new Topic { Name = name })).Data.Value;
			// The topic list is grouped like the announcements, so topics are read by flattening
			// the groups.
			Func<IEnumerable<Topic>> topics = () => Items<IEnumerable>().SelectMany(g => g.Cast<Topic>());
			WaitFor(() => OnMainThread(() => topics().Any(t => t.Name == name)), "the new topic");
			Assert.DoesNotContain(OnMainThread(() => topics().ToList()), t => t.TopicID == elsewhere.TopicID);

			// Each message of another user, two at once as well, counts as unread on the visible list.
			for (int i = 1; i <= 3; i++)
			{
				// Two messages are posted concurrently in each round, so after round i the
				// expected unread count is 2 * i: 2, then 4, then 6.
				await Task.WhenAll(MessageContext.Create_Message(client, topic.TopicID, new SharedMessage { Content = "Seats? " + i }), MessageContext.Create_Message(client, topic.TopicID, new SharedMessage { Content = "Seats! " + i }));
				WaitFor(() => OnMainThread(() => topics().Single(t => t.TopicID == topic.TopicID).UnreadMessageCount == 2 * i), "the unread count " + 2 * i);
			}

			// This NotifyRowTapped overload takes a group index and an item index, because the
			// topic list is grouped.
			OnMainThread(() => List.NotifyRowTapped(0, topics().ToList().FindIndex(t => t.Name == name), null));
			WaitFor(() => ActivityThread.Activities.LastOrDefault() is TopicMessengerActivity, "the topic chat activity");
			string text = "Who drives Monday? " + Guid.NewGuid(), next = "Who drives Tuesday? " + Guid.NewGuid();
			await MessageContext.Create_Message(client, topic.TopicID, new SharedMessage { Content = text });
			await MessageContext.Create_Message(client, topic.TopicID, new SharedMessage { Content = next });
			WaitFor(() => ChatTexts().Contains(next), "the open topic chat to show the messages");
			ShownOnceEach(text, next);
			// Besides the rendered rows, the page's TopicMessages model must hold each text
			// exactly once.
			Assert.Equal(new[] { 1, 1 }, OnMainThread(() => new[] { text, next }.Select(t => TopicChatPage.Topic.TopicMessages.Count(m => m.Content == t)).ToArray()));
		}

		[Fact]
		public void APushInTheBackgroundIsANotificationWhoseTapOpensTheThread()
		{
			SignIn("ben");
			WaitForLoaded("AnnouncementListPage");
			// The token the device registered is read from the firebase-token file in the
			// directory named by CHATAPP_DEVICE_DIR. It must equal the PNS handle the service
			// stored for this session.
			string token = System.IO.File.ReadAllText(System.IO.Path.Combine(Environment.GetEnvironmentVariable("CHATAPP_DEVICE_DIR"), "firebase-token"));
			Assert.Equal(token, service.Host.Store.Authenticate(App.Instance.CurrentUserToken).Device.DevicePNSHandle);

			// Back on the root page moves the task to the back, which the next wait confirms
			// through the background flag.
			OnMainThread(() => ActivityThread.Activities.Last().OnBackPressed());
			WaitFor(() => AppBackgroundedUtility.GetAppIsInBackground(), "the app in the background");
			// The token is renewed while in the background. The last wait expects it to reach the
			// service only after the app resumes.
			new MyFirebaseMessagingService().OnNewToken("renewed-token");
			// Type 2 with the thread key is a direct-message push; its text reappears in the
			// printed notification line.
			Push(2, BenAnnCara, "Cara Singh: \"Cake\" in the staff room!");
			WaitForPrinted(": Cara Singh: \"Cake\" in the staff room!");

			// Sending the newest notification's content intent stands for the user's tap on it.
			NotificationManager.FromContext(null).ActiveNotifications.Last().ContentIntent.Send();
			// Ben's chat title lists the other participants, Ann and Cara.
			WaitForPrinted("[page] DirectMessageChatPage \"Ann, Cara\"");
			WaitFor(() => ActivityThread.Activities.LastOrDefault() is DirectMessengerActivity, "the chat activity");
			WaitFor(() => service.Host.Store.Authenticate(App.Instance.CurrentUserToken).Device.DevicePNSHandle == "renewed-token", "the renewed token sent on resume");
		}

		[Fact]
		public void APushNotifiesOnlyInTheBackgroundAndItsPathOpensTheAnnouncementOrSaysNotFound()
		{
			// Eve has no threads: a path to one finds none.
			SignIn("eve");
			WaitForLoaded("AnnouncementListPage");
			// In the foreground a push only updates data: the output printed up to the next page
			// line must hold no notification.
			Push(2, BenAnnCara, "In the foreground");
			Assert.DoesNotContain("[notification]", WaitForPrinted("[page]"));

			// A random key matches no thread, so opening it must end in the not-found alert.
			TapPushInBackground(2, Guid.NewGuid(), "A thread since deleted");
			WaitForPrinted("[alert] Oops: The direct message you are looking for was not found.");

			// A push may leave out its badge.
			TapPushInBackground(1, Guid.Parse("60000000-0000-0000-0000-000000000002"), "Fire drill on Friday", null);
			WaitForPrinted("[page] AnnouncementDetailPage \"Fire drill on Friday\"");
		}

		/// <summary>
		/// Moves the task to the back and waits for the background flag before pushing, since only
		/// a backgrounded app posts a notification. It then waits for the notification and its
		/// text, and taps it.
		/// </summary>
		void TapPushInBackground(int type, Guid key, string text, string badge = "1")
		{
			OnMainThread(() => ActivityThread.Activities.Last().MoveTaskToBack(true));
			WaitFor(() => AppBackgroundedUtility.GetAppIsInBackground(), "the app in the background");
			Push(type, key, text, badge);
			WaitForPrinted("[notification] ");
			WaitForPrinted(": " + text);
			NotificationManager.FromContext(null).ActiveNotifications.Last().ContentIntent.Send();
		}

		/// <summary>
		/// Builds the data map the messaging service reads. For type 2 and key k,
		/// pushnotificationinfo becomes {"notificationtype": 2, "key": "k"}; the doubled braces in
		/// the interpolated string produce the literal ones.
		/// </summary>
		static void Push(int type, Guid key, string text, string badge = "1")
		{
			var data = new Dictionary<string, string>
			{
				["pushnotificationinfo"] = $"{{\"notificationtype\": {type}, \"key\": \"{key}\"}}",
				["message"] = text,
			};
			if (badge != null)
				data["badge"] = badge;
			// The message is handed straight to a new service instance, as if it had arrived from
			// Firebase.
			new MyFirebaseMessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(data));
		}

		[Fact]
		public void TheRenderersMadeForEntriesLabelsAndImagesApplyTheirEffect()
		{
			// Launched without signing in, so MainPage is a NavigationPage with LoginPage on top.
			Launch();
			WaitForPrinted("[page] LoginPage");
			OnMainThread(() =>
			{
				var login = (LoginPage)((NavigationPage)App.Instance.MainPage).CurrentPage;
				Assert.Equal("no_border_entry_background", RendererOf<NoBorderEntryRenderer>(login.FindByName<Entry>("Password")).Control.Background.Name);

				// 100 units at the density of 3 hold six lines of 49 pixels.
				var label = login.Descendants().OfType<Label>().First();
				// Laying out a 200 by 100 box gives the renderer a height to fit lines into. At
				// density 3 that is 300 pixels, and 300 / 49 leaves 6 whole lines.
				label.Layout(new Rectangle(0, 0, 200, 100));
				var text = RendererOf<WrappedTruncatedLabelRenderer>(label).Control;
				Assert.Equal((6, TextUtils.TruncateAt.End), (text.MaxLines, text.Ellipsize));

				var images = (StackLayout)login.Content;
				// The first image is made at the default API level; the second is made with
				// CHATAPP_API_LEVEL set to 19.
				images.Children.Add(new ImageCircle());
				Environment.SetEnvironmentVariable("CHATAPP_API_LEVEL", "19");
				try
				{
					images.Children.Add(new ImageCircle());
				}
				finally
				{
					// The variable is reset in finally, so images made later see the default level
					// even if the add fails.
					Environment.SetEnvironmentVariable("CHATAPP_API_LEVEL", null);
				}
				// In child order, the image from the default level keeps no layer type and the one
				// made at level 19 uses a software layer.
				Assert.Equal(new[] { LayerType.None, LayerType.Software }, images.Children.OfType<ImageCircle>().Select(i => RendererOf<ImageCircleRenderer>(i).LayerType));
			});
		}

		/// <summary>The renderer the platform made for the element.</summary>
		static T RendererOf<T>(Element element)
		{
			// Reads the private static attached table of the platform's internal Renderers class
			// by reflection. The table maps each element to its renderer.
			var made = typeof(FormsAppCompatActivity).Assembly.GetType("Xamarin.Forms.Platform.Android.Renderers").GetField("attached", BindingFlags.NonPublic | BindingFlags.Static);
			// TryGetValue fails if no renderer has been attached to the element yet, which fails
			// the test here.
			Assert.True(((ConditionalWeakTable<Element, object>)made.GetValue(null)).TryGetValue(element, out var renderer));
			return Assert.IsType<T>(renderer);
		}

		void SignInWithHub(string user)
		{
			SignIn(user);
			WaitForPrinted("[page] AnnouncementListPage");
			// The null-conditional keeps the wait going while no hub connection exists yet.
			WaitFor(() => App.Instance.ChatHubConnection?.State == ConnectionState.Connected, "the hub connection");
		}

		/// <summary>Waits until the page shown (of a group: its refresh time is the group's) has finished the refresh it started on appearing.</summary>
		void WaitForLoaded(string page, Guid? group = null) => WaitFor(() => OnMainThread(() => Current?.GetType().Name == page && !DataRefreshUtility.IsDataRefreshNeeded(page + group)
			&& !Current.FindByName<VisualElement>(page.Replace("Page", "ActivityIndicator")).IsVisible), page + " loaded");

		/// <summary>
		/// Null when MainPage is not the root page or its Detail is not a NavigationPage, for
		/// example while LoginPage is shown.
		/// </summary>
		static Page Current => ((App.Instance.MainPage as RootPageAndroidDetail)?.Detail as NavigationPage)?.CurrentPage;

		static ListView List => Current.Descendants().OfType<ListView>().First();

		/// <summary>
		/// A missing ItemsSource reads as empty. Cast throws if an item is not a T.
		/// </summary>
		static IEnumerable<T> Items<T>() => ((IEnumerable)List.ItemsSource ?? new T[0]).Cast<T>();

		/// <summary>
		/// Single requires exactly one menu button with this text.
		/// </summary>
		static void Menu(string text) => ((IButtonController)((RootPageAndroidDetail)App.Instance.MainPage).Master.Descendants().OfType<Button>().Single(b => b.Text == text)).SendClicked();

		/// <summary>Waits out the chat's refreshes, then checks that each text shows exactly once.</summary>
		static void ShownOnceEach(params string[] texts)
		{
			// The fixed half second lets a late refresh render again before the texts are counted.
			System.Threading.Thread.Sleep(500);
			// Expects a 1 for every text; for two texts the counts must be [1, 1].
			Assert.Equal(texts.Select(t => 1), texts.Select(t => ChatTexts().Count(c => c == t)));
		}

		/// <summary>
		/// Collects the text of every TextView under the newest activity's messagesList view, on
		/// the main thread.
		/// </summary>
		static List<string> ChatTexts() => OnMainThread(() => Texts(ActivityThread.Activities.Last().FindViewById<MessagesList>(Resource.Id.messagesList)).ToList());

		/// <summary>
		/// Walks the view tree depth first, taking text views and descending into groups; any other
		/// view adds nothing.
		/// </summary>
		static IEnumerable<string> Texts(Android.Views.View view) => view is TextView text ? new[] { text.Text }
			: view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Texts(group.GetChildAt(i))) : new string[0];
	}
}
