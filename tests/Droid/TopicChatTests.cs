using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using ChatApp.CrossPlatform;
using ChatApp.CrossPlatform.Droid;
using ChatApp.CrossPlatform.Shared;
using ChatApp.Tests.Service;
using Com.Stfalcon.Chatkit.Messages;
using Xamarin.Forms;
using Xunit;
using ListView = Xamarin.Forms.ListView;

namespace ChatApp.Tests.Droid
{
	/// <summary>Job 16: a topic tapped in its group opens TopicChatPage and TopicMessengerActivity.</summary>
	public class TopicChatTests : AppTest
	{
		static readonly Guid Northside = Guid.Parse("10000000-0000-0000-0000-000000000001");
		readonly ChatServiceFixture service;

		public TopicChatTests(ChatServiceFixture service) => this.service = service;

		/// <summary>The archived notice's flag is the process's: the next launch on a device starts without it.</summary>
		public override void Dispose()
		{
			base.Dispose();
			TopicChatPage.HasViewedArchivedMessage = false;
		}

		[Fact]
		public void ATappedTopicShowsSendsPagesCopiesAndDeletesItsMessages()
		{
			var activity = OpenTopic("cara", "Ward A", "Handover notes");
			Assert.Equal("Handover notes", activity.Title);
			OnMainThread(() => Assert.IsType<TopicChatPage>(((NavigationPage)App.Instance.MainPage.Navigation.ModalStack.Single()).CurrentPage));
			var list = activity.FindViewById<MessagesList>(Resource.Id.messagesList);
			Assert.Equal(10, Texts(list).Count);
			Assert.Equal("Night team: bed 8 needs obs every 2 hours.", Texts(list)[0]);
			Assert.Equal("Ben Ortiz", OnMainThread(() => Row(list, "Night team: bed 8 needs obs every 2 hours.").FindViewById<TextView>(Resource.Id.messageAuthor).Text));

			var input = activity.FindViewById<MessageInput>(Resource.Id.input);
			OnMainThread(() => { input.InputEditText.Text = "On my way."; input.Button.PerformClick(); });
			WaitFor(() => Texts(list)[0] == "On my way.", "the sent message");
			var topic = service.Host.Store.Topics.Single(t => t.Name == "Handover notes");
			Assert.Equal("On my way.", topic.Messages.Last().Text);

			// Scrolling to the oldest row loads the earlier pages, down to the first message.
			OnMainThread(() => list.ScrollToPosition(list.ChildCount - 1));
			WaitFor(() => Texts(list).Count == 21, "the second page");
			OnMainThread(() => list.ScrollToPosition(list.ChildCount - 1));
			WaitFor(() => Texts(list).Count == 26, "the last page");
			Assert.Equal("Bed 2 settled overnight, obs stable.", Texts(list).Last());

			// Selecting shows Copy and Delete; Copy puts the texts on the clipboard.
			IMenuItem copy = activity.OptionsMenu.FindItem(Resource.Id.copy), delete = activity.OptionsMenu.FindItem(Resource.Id.delete);
			Assert.False(copy.IsVisible || delete.IsVisible);
			OnMainThread(() => { Row(list, "On my way.").PerformLongClick(); Row(list, "Tea trolley done.").PerformClick(); });
			Assert.True(copy.IsVisible && delete.IsVisible);
			OnMainThread(() => activity.OnOptionsItemSelected(copy));
			WaitForPrinted("[toast] Message copied");
			Assert.Equal("On my way.\n\nTea trolley done.", ((ClipboardManager)activity.GetSystemService(Context.ClipboardService)).Text);
			Assert.False(copy.IsVisible);

			// A nurse's delete of Ben's message is refused and the row stays; her own goes.
			OnMainThread(() => { Row(list, "Night team: bed 8 needs obs every 2 hours.").PerformLongClick(); Row(list, "On my way.").PerformClick(); activity.OnOptionsItemSelected(delete); });
			WaitFor(() => !Texts(list).Contains("On my way."), "the row deleted");
			Assert.Contains("Night team: bed 8 needs obs every 2 hours.", Texts(list));
			Assert.True(topic.Messages.Last().IsDeleted);
			Assert.DoesNotContain(topic.Messages, m => m.Text == "Night team: bed 8 needs obs every 2 hours." && m.IsDeleted);

			// Back clears a selection first, then closes the activity and the modal page.
			OnMainThread(() => { Row(list, "Tea trolley done.").PerformLongClick(); activity.OnBackPressed(); });
			Assert.False(copy.IsVisible);
			Assert.Contains(activity, ActivityThread.Activities);
			Close(activity);
			WaitFor(() => !ActivityThread.Activities.Contains(activity), "the messenger closed");
			OnMainThread(() => Assert.Empty(App.Instance.MainPage.Navigation.ModalStack));
		}

		[Fact]
		public void APathToAGroupsTopicOpensThatTopicsChat()
		{
			OpenChat("ben");
			WaitForPrinted("[page] GroupListPage");
			var below = ActivityThread.Activities.Last();
			OnMainThread(() => ((GroupListPage)Visible()).HandleNavigationRequest(new List<string> { "groups", "30000000-0000-0000-0000-000000000001", "topics", "40000000-0000-0000-0000-000000000002", "topicMessages" }));
			WaitFor(() => ActivityThread.Activities.Last() != below, "the topic's messenger");
			var activity = (TopicMessengerActivity)ActivityThread.Activities.Last();
			Assert.Equal("Supplies", activity.Title);
			Assert.Equal("Found a box in the store.", Texts(activity.FindViewById<MessagesList>(Resource.Id.messagesList))[0]);
			Close(activity);
		}

		[Fact]
		public void AnArchivedTopicTakesNoMessages()
		{
			// Opened from the archived list, the topic shows its messages without an input.
			var activity = OpenTopic("ben", "Ward A", "Old rota", archived: true);
			Assert.Equal(new[] { "Swapped Tuesday with Cara.", "February rota attached to the board." }, Texts(activity.FindViewById<MessagesList>(Resource.Id.messagesList)));
			Assert.Equal(0, activity.FindViewById<MessageInput>(Resource.Id.input).ChildCount);
			Close(activity);
			ForceStop();
			ClearPrinted();

			// Archived on the service while open, the topic refuses a message and the list stays as it was.
			activity = OpenTopic("finn", "Night Shift", "Parking");
			// The next user's own messages show as sent, with no author over them.
			var list = activity.FindViewById<MessagesList>(Resource.Id.messagesList);
			Assert.Null(OnMainThread(() => Row(list, "Car park B closes at midnight.").FindViewById<TextView>(Resource.Id.messageAuthor)));
			var parking = service.Host.Store.Topics.Single(t => t.Name == "Parking");
			lock (service.Host.Store)
				parking.IsArchived = true;
			var input = activity.FindViewById<MessageInput>(Resource.Id.input);
			OnMainThread(() => { input.InputEditText.Text = "Gate code?"; input.Button.PerformClick(); });
			Assert.Null(MessageProcessor.Instance.Send_Message(parking.TopicID, "Gate code?", App.Instance.CurrentUserToken, App.Instance.CurrentUserID, "Finn").GetAwaiter().GetResult());
			Assert.Equal(2, Texts(list).Count);
			Assert.Equal(2, Stored("Parking").TopicMessages.Count);
		}

		[Fact]
		public void OpeningATopicMarksItsUnreadMessagesRead()
		{
			var supplies = service.Host.Store.Topics.Single(t => t.Name == "Supplies");
			var dan = service.Host.Store.Users.Single(u => u.Username == "dan").UserID;
			Assert.All(supplies.Messages, m => Assert.False(m.Reads.ContainsKey(dan)));

			OpenTopic("dan", "Ward A", "Supplies");
			WaitFor(() => supplies.Messages.All(m => m.Reads.ContainsKey(dan)), "the messages read on the service");
			WaitFor(() => Stored("Supplies") is Topic t && t.UnreadMessageCount == 0 && t.TopicMessages.All(m => m.IsRead), "the messages read locally");
		}

		[Fact]
		public void TheStoredPageKeyLeadsToTheNextEarlierPageUntilNoneIsLeft()
		{
			var activity = OpenTopic("ben", "Ward A", "Handover notes");
			var list = activity.FindViewById<MessagesList>(Resource.Id.messagesList);
			Assert.NotNull(Stored("Handover notes").LastPageRetrieved);
			OnMainThread(() => list.ScrollToPosition(list.ChildCount - 1));
			WaitFor(() => Texts(list).Count == 20, "the second page");
			WaitFor(() => Stored("Handover notes").TopicMessages.Count == 20, "the second page stored");

			// Opened again, the topic shows what was loaded and goes on from the stored key.
			Close(activity);
			activity = TapTopic("Handover notes");
			list = activity.FindViewById<MessagesList>(Resource.Id.messagesList);
			Assert.Equal(20, Texts(list).Count);
			OnMainThread(() => list.ScrollToPosition(list.ChildCount - 1));
			WaitFor(() => Texts(list).Count == 25, "the last page");
			WaitFor(() => Stored("Handover notes").LastPageRetrieved == null && TopicChatPage.PageKey == null, "no page key left");
		}

		Topic Stored(string name) =>
			TopicProcessor.Instance.Get_GroupTopics(service.Host.Store.Topics.First(t => t.Name == name).GroupID, Northside).GetAwaiter().GetResult()?.SingleOrDefault(t => t.Name == name);

		/// <summary>Opens Chat and the group, refreshes its topics and taps the topic.</summary>
		TopicMessengerActivity OpenTopic(string username, string group, string topic, bool archived = false)
		{
			OpenChat(username);
			Tap<Group>(g => g.Name == group);
			WaitForPrinted("[page] TopicListPage");
			if (archived)
			{
				Tool("archive.gif");
				WaitForPrinted("[page] TopicListArchivedPage");
			}
			// Once the page shows its topics and any refresh of its own is done, the user pulls to refresh.
			var page = OnMainThread(() => Visible());
			var list = page.FindByName<ListView>("ListView");
			WaitForTopics(page, null);
			OnMainThread(() => ((IListViewController)list).SendRefreshing());
			WaitFor(() => OnMainThread(() => !list.IsRefreshing), "the topics refreshed");
			return TapTopic(topic);
		}

		/// <summary>Signs in and opens Chat from the side menu.</summary>
		void OpenChat(string username)
		{
			SignIn(username);
			WaitForPrinted("[page] AnnouncementListPage");
			OnMainThread(() => ((IButtonController)((RootPageAndroidDetail)App.Instance.MainPage).Master.Descendants().OfType<Xamarin.Forms.Button>().Single(b => b.Text == "Chat")).SendClicked());
		}

		TopicMessengerActivity TapTopic(string topic)
		{
			var below = ActivityThread.Activities.Last();
			Tap<Topic>(t => t.Name == topic);
			WaitFor(() => ActivityThread.Activities.Last() != below, "the topic's messenger");
			var activity = (TopicMessengerActivity)ActivityThread.Activities.Last();
			WaitFor(() => activity.OptionsMenu.FindItem(Resource.Id.copy) != null, "the messenger's menu");
			return activity;
		}

		/// <summary>Presses Back in the messenger, then waits for the topic list below to show its topics again.</summary>
		void Close(TopicMessengerActivity activity)
		{
			var page = OnMainThread(() => Visible(1));
			var shown = OnMainThread(() => page.FindByName<ListView>("ListView").ItemsSource);
			OnMainThread(() => activity.OnBackPressed());
			WaitForTopics(page, shown);
		}

		/// <summary>Waits until the topic list shows other topics than before and no refresh of its own is running.</summary>
		void WaitForTopics(Page page, object shown) => WaitFor(() => OnMainThread(() =>
			page.FindByName<ListView>("ListView").ItemsSource != shown && !page.FindByName<StackLayout>("TopicListActivityIndicator").IsVisible), "the topics shown");

		/// <summary>The page on screen (or below it): the top modal page, else the root's detail, inside its navigation page.</summary>
		static Page Visible(int below = 0)
		{
			var modals = App.Instance.MainPage.Navigation.ModalStack;
			var page = modals.Count > below ? modals[modals.Count - 1 - below] : ((RootPageAndroidDetail)App.Instance.MainPage).Detail;
			return page is NavigationPage navigation ? navigation.CurrentPage : page;
		}

		/// <summary>Taps the first row of the visible page's list that matches, once the list shows it.</summary>
		void Tap<T>(Func<T, bool> match) => WaitFor(() => OnMainThread(() =>
		{
			var list = Visible().Descendants().OfType<ListView>().First();
			var rows = ((IEnumerable)list.ItemsSource)?.Cast<object>().ToList() ?? new List<object>();
			for (int g = 0; g < rows.Count; g++)
			{
				int i = list.IsGroupingEnabled ? ((IEnumerable)rows[g]).Cast<T>().ToList().FindIndex(x => match(x)) : match((T)rows[g]) ? 0 : -1;
				if (i >= 0 && list.IsGroupingEnabled)
					list.NotifyRowTapped(g, i);
				else if (i >= 0)
					list.NotifyRowTapped(g);
				if (i >= 0)
					return true;
			}
			return false;
		}), $"a {typeof(T).Name} to tap");

		static List<string> Texts(MessagesList list) => OnMainThread(() =>
			Enumerable.Range(0, list.ChildCount).Select(i => list.GetChildAt(i).FindViewById<TextView>(Resource.Id.messageText)?.Text).Where(t => t != null).ToList());

		static Android.Views.View Row(MessagesList list, string text) =>
			Enumerable.Range(0, list.ChildCount).Select(list.GetChildAt).First(r => r.FindViewById<TextView>(Resource.Id.messageText)?.Text == text);
	}
}
