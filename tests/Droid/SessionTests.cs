/*
 * Exercises the Android app's session flow against the test service: sign-in and its refusals,
 * remembered credentials, tenant choice, the side menu, log out, a session ended by another
 * device, and Back with the activity's lifecycle. Tests tap buttons through Tap and read state
 * inside OnMainThread. Each step waits for printed page and alert lines before acting. The
 * fixture's Store is read and changed to check or force session state at the service. SignInToRoot
 * and WaitForLoaded make each step start only after the Detail's list has finished loading.
 */
using System;
using System.Collections;
using System.Linq;
using Android.App;
using ChatApp.CrossPlatform;
using ChatApp.CrossPlatform.Droid;
using ChatApp.CrossPlatform.Shared;
using ChatApp.Tests.Service;
using Xamarin.Forms;
using Xunit;

namespace ChatApp.Tests.Droid
{
	/// <summary>
	/// Jobs 2–7: sign in, remember me, tenant choice, the side menu, log out and the session ended
	/// by another device, Back and the activity's lifecycle.
	/// </summary>
	public class SessionTests : AppTest
	{
		readonly ChatServiceFixture service;

		public SessionTests(ChatServiceFixture service) => this.service = service;

		/// <summary>
		/// Valid only while MainPage is a NavigationPage with LoginPage on top; otherwise the cast
		/// throws.
		/// </summary>
		static LoginPage Login => (LoginPage)((NavigationPage)App.Instance.MainPage).CurrentPage;

		static RootPageAndroidDetail Root => (RootPageAndroidDetail)App.Instance.MainPage;

		/// <summary>
		/// The button text must be unique on the page, since Single throws otherwise.
		/// </summary>
		static void Tap(Page page, string button) => OnMainThread(() =>
			((IButtonController)page.Descendants().OfType<Button>().Single(b => b.Text == button)).SendClicked());

		/// <summary>Waits until the Detail's list page shows its rows (or its empty view) and no refresh runs.</summary>
		void WaitForLoaded() => WaitFor(() => OnMainThread(() =>
		{
			var page = ((NavigationPage)Root.Detail).CurrentPage;
			// A list counts as loaded when it shows a row or its empty view. The visibility tested
			// is that of each indicator's parent container, not the indicator itself.
			return (page.FindByName<ListView>("ListView").ItemsSource?.Cast<object>().Any() == true || page.FindByName<View>("EmptyContentView").IsVisible)
				&& page.Descendants().OfType<ActivityIndicator>().All(a => !((VisualElement)a.Parent).IsVisible);
		}), "the list loaded");

		void SignInToRoot(string username, bool rememberMe = false)
		{
			SignIn(username, rememberMe);
			WaitForPrinted("[page] AnnouncementListPage");
			WaitForLoaded();
		}

		/// <summary>Logs out from the side menu; the stand-in confirms the question.</summary>
		void LogOut()
		{
			// Clearing first makes the LoginPage wait match this logout only.
			ClearPrinted();
			Tap(Root.Master, "Log Out");
			WaitForPrinted("[page] LoginPage");
		}

		[Fact]
		public void SignInShowsTheRootPageWithAnnouncements()
		{
			SignInToRoot("ben");
			var list = OnMainThread(() => ((NavigationPage)Root.Detail).CurrentPage.FindByName<ListView>("ListView").ItemsSource);
			// The announcement list is grouped, so the groups are flattened before the title is
			// looked up.
			Assert.Contains(((IEnumerable)list).Cast<IEnumerable>().SelectMany(g => g.Cast<Announcement>()), a => a.Title == "Fire drill on Friday");
			Assert.Equal("Ben", App.Instance.CurrentUser.FirstName);
			Assert.Equal("Northside Clinic", App.Instance.Tenant.Name);
			// The service still holds the session for the token the app uses.
			Assert.True(service.Host.Store.IsLive(App.Instance.CurrentUserToken));
			Assert.Equal(Color.FromHex("#1F6FB2"), App.Instance.Resources["TenantPrimaryColor"]);
			WaitFor(() => App.Instance.ChatHubConnection.State == Microsoft.AspNet.SignalR.Client.ConnectionState.Connected, "the hub connected");
		}

		[Fact]
		public void SignInRefusesEmptyFieldsAWrongPasswordAndAnOutdatedApp()
		{
			// Both empty fields are reported together in one alert, joined by a newline.
			SignIn("", password: "");
			WaitForPrinted("[alert] Error: Please enter a Username\nPlease enter a Password");
			SignIn("ben", password: "wrong");
			WaitForPrinted("[alert] Login Failed: Please make sure your user name and password are correct and try again.");
			Assert.IsType<LoginPage>(Login);

			// A service that needs a newer app than this one asks for the update.
			string minimum = service.Host.Store.MinimumApiVersion;
			// A minimum above this app's version makes the service refuse the login. The old value
			// is restored in finally so other tests can sign in.
			service.Host.Store.MinimumApiVersion = "99.0";
			try
			{
				SignIn("ben");
				WaitForPrinted("[alert] Login Failed: An updated version of");
			}
			finally
			{
				service.Host.Store.MinimumApiVersion = minimum;
			}
			Assert.IsType<LoginPage>(Login);
		}

		[Fact]
		public void RememberMeFillsTheNextLoginPageUntilItIsTurnedOff()
		{
			SignInToRoot("ben", rememberMe: true);
			LogOut();
			var login = Login;
			Assert.Equal("ben", OnMainThread(() => login.FindByName<Entry>("Username").Text));
			// The stored password is not shown: the field holds one or more asterisks.
			Assert.Matches(@"^\*+$", OnMainThread(() => login.FindByName<Entry>("Password").Text));
			Assert.True(OnMainThread(() => login.FindByName<Xamarin.Forms.Switch>("RememberMePin").IsToggled));

			// The masked password signs in with the stored one.
			ClearPrinted();
			Tap(login, "Sign In");
			WaitForPrinted("[page] AnnouncementListPage");
			WaitForLoaded();

			// Off: signing in forgets the credentials and the session.
			LogOut();
			// Turning the switch off before signing in makes that sign-in forget the stored
			// credentials.
			OnMainThread(() => Login.FindByName<Xamarin.Forms.Switch>("RememberMePin").IsToggled = false);
			Tap(Login, "Sign In");
			WaitForPrinted("[page] AnnouncementListPage");
			WaitForLoaded();
			// After the relaunch, LoginPage must be printed with no RootPage line before it.
			Relaunch();
			Assert.DoesNotContain("RootPage", WaitForPrinted("[page] LoginPage"));
			// A null field is read as empty, so either empty state passes.
			Assert.Equal(("", ""), OnMainThread(() => (Login.FindByName<Entry>("Username").Text ?? "", Login.FindByName<Entry>("Password").Text ?? "")));
		}

		[Fact]
		public void ARememberedSessionWhoseTokenExpiredOpensTheLoginPage()
		{
			SignInToRoot("ben", rememberMe: true);
			// A remembered session whose expiry is a minute in the past must not be restored on
			// launch.
			Settings.Session_AccessTokenExpirationDate = DateTime.Now.AddMinutes(-1);
			Relaunch();
			Assert.DoesNotContain("RootPage", WaitForPrinted("[page] LoginPage"));
		}

		[Fact]
		public void AUserOfSeveralTenantsChoosesOne()
		{
			SignIn("ann");
			WaitForPrinted("[page] TenantListPage");
			OnMainThread(() =>
			{
				// A user with several tenants gets TenantListPage as a NavigationPage on top of
				// the modal stack.
				var tenants = (TenantListPage)((NavigationPage)App.Instance.MainPage.Navigation.ModalStack.Last()).CurrentPage;
				var list = tenants.FindByName<ListView>("ListView");
				list.NotifyRowTapped(list.ItemsSource.Cast<Tenant>().ToList().FindIndex(t => t.Name == "Riverside Clinic"), null);
			});
			WaitForPrinted("[page] AnnouncementListPage");
			WaitForLoaded();
			Assert.Equal("Riverside Clinic", App.Instance.Tenant.Name);
			// The chosen tenant is also written onto the current user.
			Assert.Equal(App.Instance.Tenant.TenantID, App.Instance.CurrentUser.TenantID);
		}

		[Fact]
		public void TheSideMenuSwitchesTheDetailPage()
		{
			SignInToRoot("ben");
			// Each pair opens the menu, taps the button and expects the page printed, the menu
			// closed and the Detail titled like the button.
			foreach (var (button, page) in new[] { ("Chat", "GroupListPage"), ("Direct Messages", "DirectMessageListPage"), ("Announcements", "AnnouncementListPage") })
			{
				ClearPrinted();
				OnMainThread(() => Root.IsPresented = true);
				Tap(Root.Master, button);
				WaitForPrinted($"[page] {page}");
				WaitForLoaded();
				Assert.False(OnMainThread(() => Root.IsPresented));
				Assert.Equal(button, OnMainThread(() => Root.Detail.Title));
			}
		}

		[Fact]
		public void LogOutClearsTheTokenAndTheSessionStaysEnded()
		{
			SignInToRoot("ben", rememberMe: true);
			string token = App.Instance.CurrentUserToken;
			// Logged out while the group list's refresh is on its way: the 401 it may get is no "Session Ended".
			Tap(Root.Master, "Chat");
			LogOut();
			Assert.Contains("[alert] Log Out: Are you sure you want to log out?", WaitForPrinted("[page] LoginPage"));
			// The logout ends the token at the service as well as in the app.
			Assert.False(service.Host.Store.IsLive(token));

			// Neither coming back from the background nor the next launch signs the user in again.
			OnMainThread(() => ActivityThread.Activities.Single().MoveTaskToBack(true));
			Launch();
			Assert.False(OnMainThread(() => App.Instance.IsAuthenticated));
			Assert.DoesNotContain("Session Ended", WaitForPrinted("[page] LoginPage"));
			Relaunch();
			Assert.DoesNotContain("RootPage", WaitForPrinted("[page] LoginPage"));
		}

		[Fact]
		public void ASignInOnAnotherDeviceEndsTheSession()
		{
			SignInToRoot("ben");
			// Signing Ben in on another device ends this session at the service. The Chat tap's
			// next request then meets that end.
			ChatServiceFixture.SignIn("ben", "another-device").GetAwaiter().GetResult();
			ClearPrinted();
			Tap(Root.Master, "Chat");
			string screen = WaitForPrinted("[alert] Session Ended: Your session has been ended from another device.");
			Assert.Contains("[page] LoginPage", screen);
			Assert.IsType<LoginPage>(Login);
		}

		[Fact]
		public void BackPopsAPushedPageThenMovesTheTaskToTheBackAndOpeningResumesTheSession()
		{
			SignInToRoot("ben");
			// The single activity is kept to check later that Back paused it rather than replacing
			// it.
			var activity = (MainActivity)ActivityThread.Activities.Single();
			Tap(Root.Master, "Chat");
			WaitForPrinted("[page] GroupListPage");
			WaitForLoaded();
			WaitFor(() => OnMainThread(() =>
			{
				var groups = ((NavigationPage)Root.Detail).CurrentPage.FindByName<ListView>("ListView");
				// Rows may appear after the list reports loaded, so each attempt returns false
				// until a templated row exists, then taps the first.
				if (groups.TemplatedItems.Count == 0)
					return false;
				groups.NotifyRowTapped(0, null);
				return true;
			}), "a group to tap");
			WaitForPrinted("[page] TopicListPage");
			WaitForLoaded();

			// Back on a pushed page goes back to the list root.
			OnMainThread(() => activity.OnBackPressed());
			WaitFor(() => OnMainThread(() => ((NavigationPage)Root.Detail).CurrentPage is GroupListPage), "the group list");
			Assert.False(AppBackgroundedUtility.GetAppIsInBackground());

			// Back on the root moves the task to the back: paused, not finished.
			var user = App.Instance.CurrentUser;
			// The hub is stopped before going to the background, so its connection on resume shows
			// the session was resumed.
			OnMainThread(() => App.Instance.ChatHubConnection.Stop());
			OnMainThread(() => activity.OnBackPressed());
			WaitFor(() => AppBackgroundedUtility.GetAppIsInBackground(), "the background flag");
			Assert.Same(activity, ActivityThread.Activities.Single());

			// Opening it again resumes the session: the user refreshed, the hub connected again.
			Launch();
			WaitFor(() => !AppBackgroundedUtility.GetAppIsInBackground(), "the foreground flag");
			// A different CurrentUser instance shows the user was fetched again.
			WaitFor(() => App.Instance.CurrentUser != user, "the user refreshed");
			WaitFor(() => App.Instance.ChatHubConnection.State == Microsoft.AspNet.SignalR.Client.ConnectionState.Connected, "the hub reconnected");
			// Resuming keeps the navigation stack: the group list is still on top.
			Assert.IsType<GroupListPage>(OnMainThread(() => ((NavigationPage)Root.Detail).CurrentPage));
		}
	}
}
