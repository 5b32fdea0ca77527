/*
 * Drives the Android app's direct-message screens as seeded users: the thread list, the
 * new-message and recipient pages in Xamarin.Forms, and the chat, a native DirectMessengerActivity
 * that holds a Chatkit MessagesList. Each test signs in, opens Direct Messages from the side menu,
 * and reaches other pages through toolbar icons, cell buttons and row taps. It waits on printed
 * page names and on list rows read through TemplatedItems. Forms calls go through OnMainThread.
 * The chat is read by walking the MessagesList's child views, so only rows that are laid out can
 * be seen.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Widget;
using ChatApp.CrossPlatform;
using ChatApp.CrossPlatform.Droid;
using ChatApp.CrossPlatform.Shared;
using ChatApp.Tests.Service;
using Com.Stfalcon.Chatkit.Messages;
using Xamarin.Forms;
using Xunit;
using Button = Xamarin.Forms.Button;
using ListView = Xamarin.Forms.ListView;
using User = ChatApp.CrossPlatform.Shared.User;

namespace ChatApp.Tests.Droid
{
	/// <summary>Jobs 17–20: direct-message threads, a new message, recipients and the direct chat.</summary>
	public class DirectMessageTests : AppTest
	{
		[Fact]
		public void ThreadsShowUnreadCountsAndTheArchiveActionMovesOneToTheArchivedList()
		{
			var page = OpenDirectMessages("ben");
			// Two refreshes at once, as a pull during the list's own refresh, both replace the stored threads.
			OnMainThread(() => { page.FindByName<ListView>("ListView").RefreshCommand.Execute(null); page.FindByName<ListView>("ListView").RefreshCommand.Execute(null); });
			// Matches the thread whose recipient names are exactly "Dan".
			Func<DirectMessageThread, bool> dan = t => t.RecipientNames == "Dan";
			WaitForRow(page, dan);
			// Dan's cell must show a visible label reading 1, his unread count.
			Assert.True(OnMainThread(() => ((ViewCell)Cell(page, dan)).View.Descendants().OfType<Label>().Any(l => l.IsVisible && l.Text == "1")));

			// Runs the cell's Archive context action as its menu item would.
			OnMainThread(() => ((IMenuItemController)Cell(page, dan).ContextActions.Single(m => m.Text == "Archive")).Activate());
			// Requires Ann's thread to be present as well, so an empty or half-loaded list doesn't
			// pass.
			WaitFor(() => Rows<DirectMessageThread>(page).Any(t => t.RecipientNames == "Ann") && Rows<DirectMessageThread>(page).All(t => t.RecipientNames != "Dan"), "the thread archived");

			// The archive icon in the toolbar opens the archived threads, where Dan's thread must
			// now be.
			Tool("archive.gif");
			WaitForPrinted("[page] DirectMessageListArchivedPage");
			WaitForRow<DirectMessageThread>(OnMainThread(Top), t => t.RecipientNames == "Dan");
			// A thread that is not stored deletes as done.
			Assert.True(DirectMessageDbContext.DeleteDirectMessageThread(Guid.NewGuid()).GetAwaiter().GetResult());
		}

		[Fact]
		public void ANewMessageFindsTargetsByNameAndStartsTheConversation()
		{
			var page = OpenDirectMessages("finn");
			var add = OpenNewMessage(page);
			OnMainThread(() =>
			{
				// Tapping the search label shows the search entry; the search must then find Gus
				// from " GU", despite the leading space and the different case.
				var search = add.FindByName<Label>("SearchUserLabel");
				((TapGestureRecognizer)search.GestureRecognizers.Single()).SendTapped(search);
				add.FindByName<Entry>("SearchUserEntry").Text = " GU";
			});
			Tap<User>(add, u => u.FirstName == "Gus");
			Click(add, "StartConversation");

			// The messenger's title is the recipients' names.
			var chat = WaitForMessenger("Gus");
			Send(chat, "Hello Gus");
			OnMainThread(() => chat.OnBackPressed());
			// Back from the chat must pop both the chat and the new-message page, leaving one
			// activity and the thread list on top.
			WaitFor(() => OnMainThread(() => ActivityThread.Activities.Count == 1 && Top() == page), "both modals popped");
		}

		[Fact]
		public void TheUsersButtonRemovesMembersAndAddingOneAsksThenStartsANewConversation()
		{
			var page = OpenDirectMessages("cara");
			// Both members start selected.
			var update = OpenUsers(page, "Ann, Ben");
			WaitFor(() => Selected(update) == "Ann, Ben", "the members selected");
			// Unselecting Ann and updating leaves a thread with Ben alone.
			Tap<User>(update, u => u.FirstName == "Ann");
			Click(update, "UpdateConversation");
			WaitForRow<DirectMessageThread>(page, t => t.RecipientNames == "Ben");

			update = OpenUsers(page, "Ben");
			OnMainThread(() =>
			{
				((IButtonController)update.FindByName<Button>("SearchUserButton")).SendClicked();
				// A short search term once the search box is open.
				update.FindByName<Entry>("SearchUserEntry").Text = "fi";
			});
			// Adding a member does not change the existing thread: the app asks first and then
			// opens a new thread for Ben and Finn.
			Tap<User>(update, u => u.FirstName == "Finn");
			Click(update, "UpdateConversation");
			WaitForPrinted("[alert] New Conversation: Adding users will create a new conversation. Would you like to continue?");
			WaitForMessenger("Ben, Finn");
		}

		[Fact]
		public void AThreadOpensItsChatWithReadStatusSendingEarlierPagesAndCopying()
		{
			var page = OpenDirectMessages("ben");
			var chat = OpenThread(page, "Ann");
			// Chatkit's list of message views, whose rows are read newest first.
			var list = chat.FindViewById<MessagesList>(Resource.Id.messagesList);
			var rows = Rows(list);
			Assert.Equal(10, rows.Length);
			// Each row is (text, status, author): own messages have a status, "" or "(Read)", and
			// no author, while others' messages have an author and no status.
			Assert.Equal(("Checklist is printed.", "", null), rows[0]);
			Assert.Equal(("Bring the checklist please.", null, "Ann Lee"), rows[2]);
			Assert.Equal(("I'll tidy the stock room.", "(Read)", null), rows[4]);

			// Scrolling to the last child loads the earlier page: 10 rows become 12, and the
			// oldest is Ann's first message.
			OnMainThread(() => list.ScrollToPosition(list.ChildCount - 1));
			WaitFor(() => Rows(list).Length == 12, "the earlier page");
			Assert.Equal("Hi Ben, can you cover Saturday?", Rows(list).Last().Text);

			OnMainThread(() =>
			{
				// A long click selects the newest message, which the copy option then copies.
				list.GetChildAt(0).PerformLongClick();
				chat.OnOptionsItemSelected(chat.OptionsMenu.FindItem(Resource.Id.copy));
			});
			// Any toast at all marks the end of the copy.
			WaitForPrinted("[toast] ");
			Assert.Equal("Checklist is printed.", ((Android.Content.ClipboardManager)chat.GetSystemService(Android.Content.Context.ClipboardService)).Text);

			Send(chat, "See you Saturday");
			// A sent message appears at the top, as the newest row.
			Assert.Equal("See you Saturday", Rows(list)[0].Text);
			OnMainThread(() => chat.OnBackPressed());
			WaitFor(() => OnMainThread(() => ActivityThread.Activities.Count == 1 && Top() is DirectMessageListPage), "the chat closed");

			// A send after the session ended elsewhere drops its preview and ends on the login page.
			chat = OpenThread(page, "Ann");
			list = chat.FindViewById<MessagesList>(Resource.Id.messagesList);
			// Signing Ben in from another device ends this session on the service.
			ChatServiceFixture.SignIn("ben", "another-device").GetAwaiter().GetResult();
			var input = chat.FindViewById<MessageInput>(Resource.Id.input);
			// Sends directly rather than through Send, because Send waits for the service to
			// accept, which here never happens.
			OnMainThread(() => { input.InputEditText.Text = "Lost words"; input.Button.PerformClick(); });
			// The login page must already be in the printed text by the time the alert is printed.
			Assert.Contains("[page] LoginPage", WaitForPrinted("[alert] Session Ended: Your session has been ended from another device."));
			WaitFor(() => Rows(list).All(r => r.Text != "Lost words"), "the preview dropped");
		}

		[Fact]
		public void EachUserWhoSignsInSeesTheirOwnMessagesAsTheirs()
		{
			// Each entry is a user, a thread and a message that this user wrote.
			foreach (var (user, thread, own) in new[] { ("ben", "Ann", "Checklist is printed."), ("dan", "Ben", "Where do the spare blankets go?") })
			{
				// Stops the running app before each user, so that each sign-in starts from launch.
				ActivityThread.ForceStop();
				ClearPrinted();
				var mine = Rows(OpenThread(OpenDirectMessages(user), thread).FindViewById<MessagesList>(Resource.Id.messagesList)).Single(r => r.Text == own);
				// The user's own message shows no author and an empty status.
				Assert.Null(mine.Author);
				Assert.Equal("", mine.Status);
			}
		}

		[Fact]
		public void TargetsChosenByGroupAndRoleComeSelectedFirstAndAtMostFiftyShowWithoutASearch()
		{
			var add = OpenNewMessage(OpenDirectMessages("finn"));
			OnMainThread(() =>
			{
				var group = add.FindByName<Label>("SelectGroupLabel");
				((TapGestureRecognizer)group.GestureRecognizers.Single()).SendTapped(group);
			});
			// The group list fills asynchronously; taps before that would find no rows.
			WaitFor(() => OnMainThread(() => add.FindByName<ListView>("GroupListView").ItemsSource != null), "the groups");
			foreach (var (list, name) in new[] { ("GroupListView", "Night Shift"), ("RoleListView", "Volunteer") })
				OnMainThread(() => add.FindByName<ListView>(list).NotifyRowTapped(((IEnumerable)add.FindByName<ListView>(list).ItemsSource).Cast<BasicModel>().ToList().FindIndex(m => m.Name == name)));
			// The group and role filters leave only Gus, and he is selected.
			WaitFor(() => Selected(add) == "Gus" && Rows<User>(add).Length == 1, "Gus selected");

			var tenant = OnMainThread(() => App.Instance.Tenant.TenantID);
			// Sixty more targets named Al59 down to Al00, inserted in reverse, so the order shown
			// must come from sorting.
			var others = Enumerable.Range(0, 60).Select(i => new User { UserID = Guid.NewGuid(), FirstName = "Al" + (59 - i).ToString("00") }).ToList();
			DirectMessageProcessor.Instance.Insert_DirectMessageTargets(others, tenant).Wait();
			// OnMainThread starts ReloadData on the main thread and returns its task, which is
			// then waited on.
			OnMainThread(() => add.ReloadData(false)).Wait();
			var rows = Rows<User>(add);
			// With no search, at most 50 rows show: the selected Gus first, then Al00 to Al48 by
			// name (1 + 49 = 50), so Al49 to Al59 are cut.
			Assert.Equal(50, rows.Length);
			Assert.Equal(new[] { "Gus", "Al00", "Al01" }, rows.Take(3).Select(u => u.FirstName));
			Assert.Equal("Al48", rows.Last().FirstName);

			// Removes the tenant's stored targets.
			DirectMessageProcessor.Instance.Delete_DirectMessageTargets(tenant, true).Wait();
			OnMainThread(() => add.ReloadData(false)).Wait();
			// With no targets, the empty view shows and StartConversation hides.
			Assert.True(OnMainThread(() => add.FindByName<StackLayout>("EmptyContentView").IsVisible && !add.FindByName<Button>("StartConversation").IsVisible));
		}

		[Fact]
		public void UpdateConversationShowsOnlyForAChangeThatLeavesSomeoneSelected()
		{
			var update = OpenUsers(OpenDirectMessages("dan"), "Ben");
			Func<bool> button = () => OnMainThread(() => update.FindByName<Button>("UpdateConversation").IsVisible);
			// Four active targets; Eve is not among them.
			WaitFor(() => Rows<User>(update).Length == 4, "the active targets");
			Assert.Equal("Ben", Selected(update));
			Assert.DoesNotContain(Rows<User>(update), u => u.FirstName == "Eve");
			// Nothing has changed yet, so there is no update button.
			Assert.False(button());
			Tap<User>(update, u => u.FirstName == "Ben");
			WaitFor(() => Selected(update) == "", "Ben unselected");
			// The change leaves no one selected, so the button stays hidden.
			Assert.False(button());
			Tap<User>(update, u => u.FirstName == "Ann");
			// Swapping Ben for Ann is a change that leaves someone selected.
			WaitFor(button, "the update button for Ann instead of Ben");
		}

		/// <summary>Signs in and opens Direct Messages from the side menu; waits for its refresh.</summary>
		DirectMessageListPage OpenDirectMessages(string username)
		{
			SignIn(username);
			WaitForPrinted("[page] AnnouncementListPage");
			// Clicks the side menu's Direct Messages button; the cast requires the root page to be
			// a RootPageAndroidDetail.
			OnMainThread(() => ((IButtonController)((RootPageAndroidDetail)App.Instance.MainPage).Master.Descendants().OfType<Button>().Single(b => b.Text == "Direct Messages")).SendClicked());
			WaitForPrinted("[page] DirectMessageListPage");
			var page = (DirectMessageListPage)OnMainThread(Top);
			// The threads count as refreshed once the activity indicator hides and either the list
			// or the empty view shows.
			WaitFor(() => OnMainThread(() => !page.FindByName<StackLayout>("DirectMessageListActivityIndicator").IsVisible
				&& (page.FindByName<ListView>("ListView").IsVisible || page.FindByName<StackLayout>("EmptyContentView").IsVisible)), "the threads refreshed");
			return page;
		}

		AddDirectMessagePage OpenNewMessage(DirectMessageListPage page)
		{
			Tool("plus.gif");
			WaitForPrinted("[page] AddDirectMessagePage");
			var add = (AddDirectMessagePage)OnMainThread(Top);
			// Before any search, the page shows the view asking for a search term.
			WaitFor(() => OnMainThread(() => add.FindByName<StackLayout>("TooMuchContentView").IsVisible), "the search term required view");
			return add;
		}

		/// <summary>Taps a thread's users button; waits out the search that the emptied search box starts.</summary>
		UpdateDirectMessagePage OpenUsers(DirectMessageListPage page, string recipients)
		{
			Func<DirectMessageThread, bool> thread = t => t.RecipientNames == recipients;
			WaitForRow(page, thread);
			// Clicks the only button in the thread's cell.
			OnMainThread(() => ((IButtonController)((ViewCell)Cell(page, thread)).View.Descendants().OfType<Button>().Single()).SendClicked());
			WaitFor(() => OnMainThread(() => Top() is UpdateDirectMessagePage update && update.FindByName<Entry>("SearchUserEntry").Text == ""), "the recipients page");
			// The search is waited out by a fixed 700 ms pause, not by a condition.
			Thread.Sleep(700);
			return (UpdateDirectMessagePage)OnMainThread(Top);
		}

		DirectMessengerActivity OpenThread(DirectMessageListPage page, string recipients)
		{
			Tap<DirectMessageThread>(page, t => t.RecipientNames == recipients);
			return WaitForMessenger(recipients);
		}

		DirectMessengerActivity WaitForMessenger(string title)
		{
			// The chat is an Android activity started on top, so this waits until it is the last
			// activity.
			WaitFor(() => ActivityThread.Activities.LastOrDefault() is DirectMessengerActivity, "the direct messenger");
			var activity = (DirectMessengerActivity)ActivityThread.Activities.Last();
			Assert.Equal(title, activity.Title);
			// The Forms page on top is the chat page that stands behind the activity.
			Assert.IsType<DirectMessageChatPage>(OnMainThread(Top));
			return activity;
		}

		/// <summary>Types and sends a message; waits until the service has taken it.</summary>
		void Send(DirectMessengerActivity chat, string text)
		{
			var input = chat.FindViewById<MessageInput>(Resource.Id.input);
			OnMainThread(() => { input.InputEditText.Text = text; input.Button.PerformClick(); });
			// Polls the chat page's static DirectMessageThread until the sent text is among its
			// messages.
			WaitFor(() => OnMainThread(() => DirectMessageChatPage.DirectMessageThread.DirectMessages.Any(m => m.Content == text)), "the message sent");
		}

		/// <summary>The messages shown, newest first: text, read status (own) and author (others').</summary>
		static (string Text, string Status, string Author)[] Rows(MessagesList list) => OnMainThread(() =>
			Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt).Where(r => r.FindViewById<TextView>(Resource.Id.messageText) != null)
				.Select(r => (r.FindViewById<TextView>(Resource.Id.messageText).Text, r.FindViewById<TextView>(Resource.Id.messageStatus)?.Text, r.FindViewById<TextView>(Resource.Id.messageAuthor)?.Text)).ToArray());

		void Click(Page page, string button)
		{
			// Waits for the button to be visible, because some buttons show only after the
			// selection changes.
			WaitFor(() => OnMainThread(() => page.FindByName<Button>(button).IsVisible), button);
			OnMainThread(() => ((IButtonController)page.FindByName<Button>(button)).SendClicked());
		}

		/// <summary>
		/// First names of the selected rows in list order, joined with commas; "" when none is
		/// selected.
		/// </summary>
		static string Selected(Page page) => string.Join(", ", Rows<User>(page).Where(u => u.IsSelectedForNewDirectMessage).Select(u => u.FirstName));

		static T[] Rows<T>(Page page) => OnMainThread(() => RowsOf<T>(page));

		/// <summary>The rows as the list shows them (on the main thread).</summary>
		static T[] RowsOf<T>(Page page) => page.FindByName<ListView>("ListView").TemplatedItems.Select(c => (T)c.BindingContext).ToArray();

		/// <summary>
		/// The message names the row type and the page type, so a timeout says which list never
		/// matched.
		/// </summary>
		void WaitForRow<T>(Page page, Func<T, bool> match) => WaitFor(() => Rows<T>(page).Any(match), $"a {typeof(T).Name} row on {page.GetType().Name}");

		/// <summary>Taps the first row that matches, once the list shows it.</summary>
		void Tap<T>(Page page, Func<T, bool> match)
		{
			WaitForRow(page, match);
			// RowsOf must run on the main thread, so the index is computed inside the same
			// callback as the tap.
			OnMainThread(() => page.FindByName<ListView>("ListView").NotifyRowTapped(Array.FindIndex(RowsOf<T>(page), x => match(x))));
		}

		/// <summary>The cell showing the first row that matches (on the main thread).</summary>
		static Cell Cell<T>(Page page, Func<T, bool> match) => page.FindByName<ListView>("ListView").TemplatedItems[Array.FindIndex(RowsOf<T>(page), x => match(x))];
	}
}
