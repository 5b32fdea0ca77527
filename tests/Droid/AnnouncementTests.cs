/*
 * Drives the Android app through its announcement screens as signed-in users, and checks what the
 * list, the detail page and the attachment viewer show against the test service and the local
 * database. Helpers find the root page's current AnnouncementListPage, flatten its grouped
 * ItemsSource into one line of text, and tap rows by title through NotifyRowTapped. Each test
 * signs in, waits for the page to be printed and for the expected text, and then acts. Reads and
 * taps of the user interface go through OnMainThread, while database and service calls block on
 * .Result from the test thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ChatApp.CrossPlatform;
using ChatApp.CrossPlatform.Droid;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;
using ChatApp.CrossPlatform.Shared;
using ChatApp.Tests.Service;
using Xamarin.Forms;
using Xunit;

namespace ChatApp.Tests.Droid
{
	/// <summary>
	/// Jobs 8–10: the announcements list, an announcement's detail and its attachments, as the user
	/// signed in on the root page sees and taps them.
	/// </summary>
	public class AnnouncementTests : AppTest
	{
		/// <summary>
		/// Tenant under which cached announcements are counted; both counts of 2 expect the cache
		/// to hold exactly the rows the service returns.
		/// </summary>
		static readonly Guid Northside = Guid.Parse("10000000-0000-0000-0000-000000000001");
		/// <summary>
		/// Rota and FireDrill are announcement IDs and RotaFile is the rota's attachment, which the
		/// attachment test finds in the service store by this ID.
		/// </summary>
		static readonly Guid Rota = Guid.Parse("60000000-0000-0000-0000-000000000001"), FireDrill = Guid.Parse("60000000-0000-0000-0000-000000000002"),
			RotaFile = Guid.Parse("61000000-0000-0000-0000-000000000001");

		/// <summary>
		/// Gives a test direct access to the service's store, so it can change what the service
		/// serves.
		/// </summary>
		readonly ChatServiceFixture service;

		/// <summary>
		/// xUnit passes in the shared service fixture.
		/// </summary>
		public AnnouncementTests(ChatServiceFixture service) => this.service = service;

		/// <summary>
		/// Casts along MainPage, Detail and CurrentPage, so it throws unless the list is on top of
		/// the detail navigation; call it only after the list page is printed.
		/// </summary>
		static AnnouncementListPage ListPage() => (AnnouncementListPage)((NavigationPage)((MasterDetailPage)App.Instance.MainPage).Detail).CurrentPage;

		static ListView List() => ListPage().FindByName<ListView>("ListView");

		/// <summary>The list as shown: each group's title and its rows' titles.</summary>
		static string Shown() => OnMainThread(() => string.Join(" | ", (List().ItemsSource as System.Collections.IEnumerable)?.Cast<Grouping<string, Announcement>>()
			.Select(g => g.Key + ": " + string.Join(", ", g.Select(a => a.Title))) ?? Enumerable.Empty<string>()));

		/// <summary>
		/// An empty or missing ItemsSource shows as the empty string. The "shown" part of the
		/// message is taken once, when this method is called, not when the wait ends.
		/// </summary>
		void WaitForShown(string list) => WaitFor(() => Shown() == list, "the list " + list + " (shown: " + Shown() + ")");

		void SignInAndWaitForShown(string username, string list)
		{
			SignIn(username);
			// Waits for the page first, because ListPage's casts fail while navigation is still
			// under way.
			WaitForPrinted("[page] AnnouncementListPage");
			WaitForShown(list);
		}

		/// <summary>
		/// Blocks on the async query and gives the default when no row has that ID.
		/// </summary>
		static Announcement Stored(Guid id) => App.Database.Table<Announcement>().Where(a => a.AnnouncementID == id).FirstOrDefaultAsync().Result;

		/// <summary>Taps the row of that title and waits for the detail page it opens.</summary>
		AnnouncementDetailPage Open(string title)
		{
			OnMainThread(() =>
			{
				var groups = ((System.Collections.IEnumerable)List().ItemsSource).Cast<Grouping<string, Announcement>>().ToList();
				// Finds the group that holds the title, then the row's index within that group,
				// since a grouped list is tapped by (group, row); a title that is not shown gives
				// -1 here and the indexing throws.
				int group = groups.FindIndex(g => g.Any(a => a.Title == title));
				List().NotifyRowTapped(group, groups[group].ToList().FindIndex(a => a.Title == title));
			});
			WaitForPrinted("[page] AnnouncementDetailPage");
			// The detail page opens modally inside its own NavigationPage, so the last modal's
			// CurrentPage is the detail.
			return OnMainThread(() => (AnnouncementDetailPage)((NavigationPage)ListPage().Navigation.ModalStack.Last()).CurrentPage);
		}

		[Fact]
		public void TheListShowsUnreadAndReadFromTheServiceAndPullToRefreshReplacesTheCache()
		{
			// Important ones first, then newest first: both of Cara's are important (Gus's important rota
			// comes before his newer parking notice in the attachment test).
			SignInAndWaitForShown("cara", "Unread Announcements: Fire drill on Friday, New rota from March | Read Announcements: You have 0 read announcements");
			Assert.Equal(2, App.Database.Table<Announcement>().Where(a => a.TenantID == Northside).CountAsync().Result);
			// Group 1, row 0 is the "You have 0 read announcements" placeholder, and tapping it
			// must open nothing.
			OnMainThread(() => List().NotifyRowTapped(1, 0));
			Assert.Empty(OnMainThread(() => ListPage().Navigation.ModalStack));

			// Cara reads the rota elsewhere, and a stale row is in the cache: a pull to refresh
			// replaces the cache with what the service now says.
			Assert.True(AnnouncementContext.Update_Announcements_Read(new ChatAppApiClient(App.Instance.CurrentUserToken), Rota).Result.Data.Value);
			// A row the service does not serve goes straight into the cache; since the final count
			// is still 2, the refresh must drop it.
			Assert.True(AnnouncementDbContext.InsertAnnouncement(new Announcement { AnnouncementID = Guid.NewGuid(), Title = "Withdrawn" }, Northside).Result);
			// Two pulls at once both replace the cache.
			int refreshed = 0;
			// Counts completions of the user-announcements API event; the increment is interlocked
			// because the two refreshes may raise the event from different threads.
			AnnouncementProcessor.Instance.AddEventSubscription(this, AnnouncementProcessor.Event_Get_UserAnnouncements_API, _ => Interlocked.Increment(ref refreshed));
			// Both executes run back to back in one main-thread callback, so the second starts
			// before the first can finish.
			OnMainThread(() => { List().RefreshCommand.Execute(null); List().RefreshCommand.Execute(null); });
			WaitFor(() => refreshed == 2, "both refreshes");
			// The processor is a shared instance, so the subscription is removed before this
			// test's counter goes out of use.
			AnnouncementProcessor.Instance.RemoveEventSubscription(this, AnnouncementProcessor.Event_Get_UserAnnouncements_API);
			// The service now reports the rota as read, so it moves to the read group and the
			// placeholder goes.
			WaitForShown("Unread Announcements: Fire drill on Friday | Read Announcements: New rota from March");
			// Overlapping refreshes must still leave the spinner off.
			Assert.False(OnMainThread(() => List().IsRefreshing));
			Assert.Equal(2, App.Database.Table<Announcement>().Where(a => a.TenantID == Northside).CountAsync().Result);
		}

		[Fact]
		public void TappingAnAnnouncementShowsItAndMarksItRead()
		{
			SignInAndWaitForShown("dan", "Unread Announcements: Fire drill on Friday, New rota from March | Read Announcements: You have 0 read announcements");
			var detail = Open("Fire drill on Friday");
			OnMainThread(() =>
			{
				Assert.Equal("Fire drill on Friday", detail.FindByName<Label>("TitleLabel").Text);
				Assert.Equal("The alarm will sound at 10:00. Meet at point B.", detail.FindByName<Label>("ContentLabel").Text);
				Assert.True(detail.FindByName<Label>("IsImportant").IsVisible);
				Assert.False(detail.FindByName<StackLayout>("AttachmentStackLayout").IsVisible);
			});
			// The read flag is stored asynchronously after the detail opens, so this polls instead
			// of asserting at once.
			WaitFor(() => Stored(FireDrill).IsRead, "the announcement marked read locally");
			// Reads the service's own copy with the user's token, showing that the read flag
			// reached the service and not only the cache.
			var served = AnnouncementContext.Get_User_Announcements(new ChatAppApiClient(App.Instance.CurrentUserToken), App.Instance.CurrentUserID).Result.Data.Value;
			Assert.True(served.Single(a => a.AnnouncementID == FireDrill).IsRead);

			OnMainThread(() => ListPage().Navigation.PopModalAsync());
			// Closing the detail refreshes the list, with the fire drill moved to the read group.
			WaitForShown("Unread Announcements: New rota from March | Read Announcements: Fire drill on Friday");
		}

		[Fact]
		public void TappingAnAttachmentDownloadsItOnceAndShowsIt()
		{
			SignInAndWaitForShown("gus", "Unread Announcements: New rota from March, Night parking | Read Announcements: You have 0 read announcements");
			var detail = Open("New rota from March");
			// The rota must have exactly one attachment view; Single throws otherwise.
			var attachment = OnMainThread(() => detail.FindByName<StackLayout>("AttachmentStackLayout").Children.Cast<AttachmentView>().Single());
			// Fires the frame's only tap recognizer, as a user's tap would.
			void Tap() => OnMainThread(() => ((TapGestureRecognizer)attachment.FindByName<Frame>("AttachmentFrame").GestureRecognizers.Single()).SendTapped(attachment));

			// The attachment downloads into the public Downloads folder under its file name; the
			// folder is created so files can be placed there beforehand.
			string file = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, "rota.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(file));

			// A download that fails ends in "Unable to view attachment", not in a file of that name
			// already in Downloads, and the next tap is not ignored.
			File.WriteAllText(file, "older");
			var served = service.Host.Store.Announcements.SelectMany(a => a.Attachments).Single(f => f.AttachmentID == RotaFile);
			// Points the served attachment at a name that, as the expected toast shows, makes the
			// download fail.
			served.File = "gone.txt";
			Tap();
			WaitForPrinted("[toast] Unable to view attachment");
			// Restored so that the next tap downloads the real file.
			served.File = "rota.txt";

			// A longer file of that name, left in Downloads by an earlier install, is replaced.
			File.WriteAllText(file, new string('x', 1000));
			Tap();
			WaitForPrinted("[view] content://com.app.lanvovan.fileprovider/external_files/Download/rota.txt text/plain");
			// The whole seed file must replace the 1000-byte file; had it only been written over,
			// the longer file's tail would remain and the two would differ.
			Assert.Equal(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Seed", "rota.txt")), File.ReadAllText(file));
			// The local download record keeps the file's path, so later taps find the file without
			// downloading again.
			Assert.Equal(file, App.Database.Table<LocalDownload>().Where(d => d.AttachmentID == RotaFile).FirstAsync().Result.ResourceURL);

			// The second tap shows the file already downloaded.
			File.WriteAllText(file, "kept");
			// Clears the printed text so the next wait can't match the earlier view line.
			ClearPrinted();
			Tap();
			WaitForPrinted("[view] content://com.app.lanvovan.fileprovider/external_files/Download/rota.txt text/plain");
			// The text written before this tap is unchanged, so this tap showed the existing file
			// instead of downloading it.
			Assert.Equal("kept", File.ReadAllText(file));
		}

		[Fact]
		public void AnAnnouncementIsMarkedReadLocallyOnlyWhenTheServiceAccepts()
		{
			SignInAndWaitForShown("finn", "Unread Announcements: New rota from March, Night parking | Read Announcements: You have 0 read announcements");
			// An announcement that exists only in the cache; the service has no such row.
			var unknown = new Announcement { AnnouncementID = Guid.NewGuid(), Title = "Not on the service" };
			Assert.True(AnnouncementDbContext.InsertAnnouncement(unknown, Northside).Result);

			// The call still completes with true; what is checked is that the stored flag stays
			// unread.
			Assert.True(AnnouncementProcessor.Instance.Update_AnnouncementRead(unknown.AnnouncementID, App.Instance.CurrentUserToken).Result);
			Assert.False(Stored(unknown.AnnouncementID).IsRead);
		}

		[Fact]
		public void AFileThatIsMissingOrOfAnUnknownTypeIsNotShown()
		{
			// Needs only the launched app, not a signed-in user.
			Launch();
			WaitForPrinted("[page] LoginPage");
			string folder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
			Directory.CreateDirectory(folder);
			// A file that exists but whose extension gives no known type.
			File.WriteAllText(Path.Combine(folder, "notes.xyz"), "notes");

			// A path with no file behind it must end in the "unable to view" toast.
			OnMainThread(() => new MediaPresenter_Android().PresentMedia(new Uri(Path.Combine(folder, "gone.txt")), null));
			WaitForPrinted("[toast] Unable to view attachment");
			OnMainThread(() => new MediaPresenter_Android().PresentMedia(new Uri(Path.Combine(folder, "notes.xyz")), null));
			// The text that WaitForPrinted returns must hold no [view] line, so nothing was
			// opened.
			Assert.DoesNotContain("[view]", WaitForPrinted("[toast] Unable to determine attachment type"));
		}
	}
}
