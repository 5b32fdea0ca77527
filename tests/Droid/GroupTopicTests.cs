using System;
using System.Collections;
using System.Linq;
using Android.App;
using ChatApp.CrossPlatform;
using ChatApp.CrossPlatform.Shared;
using ChatApp.Tests.Service;
using Xamarin.Forms;
using Xunit;
using ServiceTopic = ChatApp.ChatService.Topic;

namespace ChatApp.Tests.Droid
{
	/// <summary>
	/// Jobs 11–15: groups, their topics and members, adding a topic and the topic cells' actions.
	/// Tests that change the service do so on topics and groups of their own (the service lives as long as the class).
	/// </summary>
	public class GroupTopicTests : AppTest
	{
		static readonly Guid Northside = Guid.Parse("10000000-0000-0000-0000-000000000001"), NightShift = Guid.Parse("30000000-0000-0000-0000-000000000002");
		static readonly Guid Ben = Guid.Parse("20000000-0000-0000-0000-000000000002"), Cara = Guid.Parse("20000000-0000-0000-0000-000000000003");
		readonly ChatServiceFixture service;

		public GroupTopicTests(ChatServiceFixture service) => this.service = service;

		[Fact]
		public void TheChatMenuShowsTheUsersGroupsAndRefreshesThem()
		{
			OpenGroups("ben");
			WaitForNames("Night Shift", "Ward A");

			AddGroup("Day Shift", Ben);
			// Two pulls at once both replace the stored groups.
			OnMainThread(() => { List().RefreshCommand.Execute(null); List().RefreshCommand.Execute(null); });
			WaitForNames("Day Shift", "Night Shift", "Ward A");
		}

		[Fact]
		public void AGroupShowsItsTopicsAndItsArchiveTheArchivedOnes()
		{
			OpenGroups("ben");
			OpenTopics("Ward A");
			// Refreshes at once (the processor runs three at a time), as pulls during the list's own refresh, each replace the stored topics.
			OnMainThread(() => { List().RefreshCommand.Execute(null); List().RefreshCommand.Execute(null); List().RefreshCommand.Execute(null); });
			WaitForTopics("Ward A");
			Assert.Equal(new[] { "Supplies", "Handover notes" }, OnMainThread(() => Names()));
			Assert.Equal("Topics in Ward A", OnMainThread(() => Header()));

			Tool("archive.gif");
			WaitForPrinted("[alert] Inactive Topics: These topics are no longer active");
			WaitForNames("Old rota");
			Assert.Equal("Archived Topics in Ward A", OnMainThread(() => Header()));
		}

		[Fact]
		public void TheCoWorkersButtonListsTheGroupsMembersByName()
		{
			OpenGroups("ben");
			OpenTopics("Ward A");
			OnMainThread(() => ((IButtonController)Top().Descendants().OfType<Button>().Single(b => b.Text == "Co-Workers")).SendClicked());
			// Two pulls while the list's own refresh runs, as it opens, all replace the stored members.
			WaitForPrinted("[page] GroupUserListPage");
			OnMainThread(() => { List().RefreshCommand.Execute(null); List().RefreshCommand.Execute(null); });
			WaitForNames("Ann Lee", "Ben Ortiz", "Cara Singh", "Dan Moore", "Eve Park");
			Assert.Equal("Co-Workers in Ward A", OnMainThread(() => Header()));
		}

		[Fact]
		public void PlusAddsATopicAfterCheckingItsName()
		{
			OpenGroups("ann");
			OpenTopics("Night Shift");
			Tool("plus.gif");
			WaitForPrinted("[page] AddTopicPage");

			Tool("checkmark.gif");
			WaitForPrinted("[alert] Error: Please enter a name for the Topic");
			// A blank name passes the page's check; the service refuses it and the page stays.
			OnMainThread(() => Top().FindByName<Entry>("TopicName").Text = " ");
			Tool("checkmark.gif");
			WaitForPrinted("[alert] Error: An error occurred and the topic was not added. Please try again.");
			Assert.IsType<AddTopicPage>(OnMainThread(() => Top()));
			OnMainThread(() =>
			{
				Top().FindByName<Entry>("TopicName").Text = "Rota swaps";
				Top().FindByName<Switch>("PinTopic").IsToggled = true;
			});
			Tool("checkmark.gif");
			WaitForPrinted("[alert] Add Topic: Are you sure you want to save this topic?");
			WaitFor(() => OnMainThread(() => Top() is TopicListPage && Names().Contains("Rota swaps")), "the new topic listed");
			Assert.True(StoreTopic("Rota swaps").IsPinned);
			Assert.True(OnMainThread(() => Listed("Rota swaps").IsPinned));
		}

		[Fact]
		public void TopicCellsPinArchiveAndDeleteOnTheService()
		{
			AddTopic("Pin me");
			AddTopic("Archive me");
			AddTopic("Delete me");
			AddTopic("Archived one", archived: true);
			OpenGroups("ann");
			OpenTopics("Night Shift");

			Assert.Equal(new[] { "Pin", "Archive", "Delete" }, OnMainThread(() => Cell("Pin me").ContextActions.Select(a => a.Text)));
			// A cell given another topic, as a list that reuses its cells does, keeps one set of actions.
			Assert.Equal(new[] { "Pin", "Archive", "Delete" }, OnMainThread(() => { var cell = new TopicListPageViewCell { BindingContext = Listed("Archive me") }; cell.BindingContext = Listed("Pin me"); return cell.ContextActions.Select(a => a.Text).ToArray(); }));
			Act("Pin me", "Pin");
			WaitFor(() => StoreTopic("Pin me").IsPinned && OnMainThread(() => Listed("Pin me").IsPinned), "the topic pinned");
			Assert.Equal("Unpin", OnMainThread(() => Cell("Pin me").ContextActions[0].Text));
			Act("Pin me", "Unpin");
			WaitFor(() => !StoreTopic("Pin me").IsPinned && OnMainThread(() => !Listed("Pin me").IsPinned), "the topic unpinned");

			Act("Archive me", "Archive");
			WaitFor(() => StoreTopic("Archive me").IsArchived && OnMainThread(() => !Names().Contains("Archive me")), "the topic archived");

			Act("Delete me", "Delete");
			WaitForPrinted("[alert] Delete Topic: Are you sure you want to delete this topic?");
			WaitFor(() => StoreTopic("Delete me").IsDeleted && OnMainThread(() => !Names().Contains("Delete me")), "the topic deleted");

			// The archived list offers Delete alone.
			Tool("archive.gif");
			WaitForTopics("Night Shift", archived: true);
			Assert.Equal(new[] { "Delete" }, OnMainThread(() => Cell("Archived one").ContextActions.Select(a => a.Text)));
			Act("Archived one", "Delete");
			WaitFor(() => StoreTopic("Archived one").IsDeleted && OnMainThread(() => !Names().Contains("Archived one")), "the archived topic deleted");
		}

		[Fact]
		public void TopicsListPinnedFirstThenUnreadThenByNameWithTheArchivedOnesApart()
		{
			var group = AddGroup("Rota group", Cara);
			AddTopic("Alpha", group);
			AddTopic("Beta", group, unread: true);
			AddTopic("Zeta", group, pinned: true);
			AddTopic("Ant", group, archived: true);
			AddTopic("Emu", group, archived: true, unread: true);
			AddTopic("Yak", group, archived: true, pinned: true);
			OpenGroups("cara");
			OpenTopics("Rota group");
			Assert.Equal(new[] { "Zeta", "Beta", "Alpha" }, OnMainThread(() => Names()));
			Tool("archive.gif");
			WaitForNames("Yak", "Emu", "Ant");
		}

		[Fact]
		public void AnotherGroupOrAnArchivedTopicMakesTheTopicListsRefresh()
		{
			AddTopic("Stale check");
			OpenGroups("ann");
			OpenTopics("Ward A");
			Tool("archive.gif");
			WaitForTopics("Ward A", archived: true);
			Back();
			Back();
			// Each group keeps its own refresh time: another group's lists refresh at once, and each list shows its group's topics only.
			OpenTopics("Night Shift");
			Assert.Contains("Stale check", OnMainThread(() => Names()));
			Assert.DoesNotContain("Supplies", OnMainThread(() => Names()));
			Tool("archive.gif");
			WaitForTopics("Night Shift", archived: true);
			Back();
			Back();
			// Opened again soon after, a group's list still shows its own topics.
			OpenTopics("Ward A");
			Back();
			OpenTopics("Night Shift");

			// Archiving marks the archived list stale, so it refreshes although it was just shown.
			Act("Stale check", "Archive");
			WaitFor(() => OnMainThread(() => !Names().Contains("Stale check")), "the topic archived");
			Tool("archive.gif");
			WaitForTopics("Night Shift", archived: true);
		}

		[Fact]
		public void TheUsersRoleDecidesWhichTopicActionsAreOffered()
		{
			// A nurse may add topics but neither pin, archive nor delete them.
			OpenGroups("ben");
			OpenTopics("Ward A");
			Assert.Empty(OnMainThread(() => Cell("Supplies").ContextActions));
			Tool("plus.gif");
			WaitForPrinted("[page] AddTopicPage");
			Assert.False(OnMainThread(() => Top().FindByName<StackLayout>("PinTopicContainer").IsVisible));

			// A volunteer may not add topics.
			ActivityThread.ForceStop();
			ClearPrinted();
			OpenGroups("gus");
			OpenTopics("Night Shift");
			Assert.Equal(new[] { "archive.gif" }, OnMainThread(() => Top().ToolbarItems.Select(t => ((FileImageSource)t.IconImageSource).File)));
		}

		Guid AddGroup(string name, Guid member)
		{
			var group = new ChatService.Group { GroupID = Guid.NewGuid(), TenantID = Northside, Name = name, Members = { member } };
			lock (service.Host.Store)
				service.Host.Store.Groups.Add(group);
			return group.GroupID;
		}

		/// <summary>Adds a topic to the service (in Night Shift unless a group is given); an unread one holds a message nobody has read.</summary>
		void AddTopic(string name, Guid? group = null, bool archived = false, bool pinned = false, bool unread = false)
		{
			var topic = new ServiceTopic { TopicID = Guid.NewGuid(), GroupID = group ?? NightShift, Name = name, IsArchived = archived, IsPinned = pinned };
			if (unread)
				topic.Messages.Add(new ChatService.Msg { MessageID = Guid.NewGuid(), By = Ben, At = DateTime.UtcNow, Text = "New" });
			lock (service.Host.Store)
				service.Host.Store.Topics.Add(topic);
		}

		ServiceTopic StoreTopic(string name)
		{
			lock (service.Host.Store)
				return service.Host.Store.Topics.LastOrDefault(t => t.Name == name);
		}

		/// <summary>Signs in (choosing Northside Clinic when asked) and opens Chat from the side menu.</summary>
		void OpenGroups(string user)
		{
			SignIn(user);
			if (user == "ann")
			{
				WaitForPrinted("[page] TenantListPage");
				Tap("Northside Clinic");
			}
			WaitForPrinted("[page] AnnouncementListPage");
			OnMainThread(() => ((IButtonController)((MasterDetailPage)App.Instance.MainPage).Master.Descendants().OfType<Button>().Single(b => b.Text == "Chat")).SendClicked());
			WaitForPrinted("[page] GroupListPage");
		}

		static ListView List() => Top().Descendants().OfType<ListView>().First();

		static object[] Items() => List().ItemsSource is IEnumerable items
			? (List().IsGroupingEnabled ? items.Cast<IEnumerable>().SelectMany(g => g.Cast<object>()) : items.Cast<object>()).ToArray()
			: new object[0];

		static string Name(object item) => item switch { Group g => g.Name, Topic t => t.Name, GroupUser u => u.FullName, Tenant t => t.Name, _ => null };

		static Topic Listed(string name) => Items().OfType<Topic>().Single(t => t.Name == name);

		static string[] Names() => Items().Select(Name).ToArray();

		/// <summary>The header the list shows over its one group.</summary>
		static string Header() => ((TextCell)((ITemplatedItemsView<Cell>)List()).TemplatedItems.GetGroup(0).HeaderContent).Text;

		/// <summary>Whether the page shows what its refresh brought: its list or empty view shown, its activity indicator hidden again.</summary>
		static bool Settled() => (List().IsVisible || Top().FindByName<View>("EmptyContentView")?.IsVisible == true)
			&& Top().Descendants().OfType<ActivityIndicator>().All(a => !((VisualElement)a.Parent).IsVisible);

		void OpenTopics(string group)
		{
			Tap(group);
			WaitForTopics(group);
		}

		/// <summary>Waits until the page on screen, refreshed, lists the group's active (or archived) topics that the service holds.</summary>
		void WaitForTopics(string group, bool archived = false) => WaitFor(() =>
		{
			string[] topics;
			lock (service.Host.Store)
			{
				var id = service.Host.Store.Groups.Single(g => g.Name == group && g.TenantID == Northside).GroupID;
				topics = service.Host.Store.Topics.Where(t => t.GroupID == id && !t.IsDeleted && t.IsArchived == archived).Select(t => t.Name).OrderBy(n => n).ToArray();
			}
			return OnMainThread(() => (archived ? Top() is TopicListArchivedPage : Top() is TopicListPage) && Settled() && Names().OrderBy(n => n).SequenceEqual(topics));
		}, group + "'s topics");

		/// <summary>Waits until the page, refreshed, lists just these names in this order.</summary>
		void WaitForNames(params string[] names) => WaitFor(() => OnMainThread(() => Settled() && Names().SequenceEqual(names)), string.Join(", ", names));

		static int IndexOf(string name) => Array.IndexOf(Names(), name);

		/// <summary>The list's cell for the named item, made by the list as the platform makes it.</summary>
		static Cell Cell(string name)
		{
			var items = ((ITemplatedItemsView<Cell>)List()).TemplatedItems;
			return List().IsGroupingEnabled ? items.GetGroup(0)[IndexOf(name)] : items[IndexOf(name)];
		}

		/// <summary>Taps a row of a list without groups (tenants, groups).</summary>
		void Tap(string name)
		{
			WaitFor(() => OnMainThread(() => Names().Contains(name)), name);
			OnMainThread(() => List().NotifyRowTapped(IndexOf(name), Cell(name)));
		}

		/// <summary>Presses the device's Back button.</summary>
		static void Back() => OnMainThread(() => ActivityThread.Activities.Last().OnBackPressed());

		static void Act(string item, string action) => OnMainThread(() => ((IMenuItemController)Cell(item).ContextActions.Single(a => a.Text == action)).Activate());

	}
}
