using System;
using System.Collections;
using System.Linq;
using Android.Content.PM;
using Android.Support.V4.Content;
using ChatApp.CrossPlatform;
using ChatApp.CrossPlatform.Shared;
using Xamarin.Forms;
using Xunit;

namespace ChatApp.Tests.Droid
{
	/// <summary>
	/// Job 1: the launcher opens MainActivity, which loads the Forms app. Each test starts on a new
	/// device folder, where nothing is granted or remembered yet.
	/// </summary>
	public class LaunchTests : AppTest
	{
		[Fact]
		public void FirstLaunchAsksForStorageThenShowsTheLoginPage()
		{
			Launch();
			string screen = WaitForPrinted("[page] LoginPage");
			Assert.True(screen.IndexOf("[dialog] ") < screen.IndexOf("[page] LoginPage"), screen);
			Assert.IsType<LoginPage>(((NavigationPage)App.Instance.MainPage).CurrentPage);
			WaitForPrinted("[permission] android.permission.WRITE_EXTERNAL_STORAGE");
			Assert.Equal(Permission.Granted, ContextCompat.CheckSelfPermission(null, Android.Manifest.Permission.WriteExternalStorage));

			// Once storage is granted, the next launch goes straight to the login page.
			Relaunch();
			Assert.DoesNotContain("[dialog]", WaitForPrinted("[page] LoginPage"));
		}

		[Fact]
		public void ALaunchWithARememberedSessionShowsTheRootPageWithAnnouncements()
		{
			SignIn("ben", rememberMe: true);
			WaitForPrinted("[page] AnnouncementListPage");

			Relaunch();
			Assert.DoesNotContain("[page] LoginPage", WaitForPrinted("[page] AnnouncementListPage"));
			Assert.IsType<RootPageAndroidDetail>(App.Instance.MainPage);
			WaitFor(() => OnMainThread(() =>
			{
				var list = ((NavigationPage)((RootPageAndroidDetail)App.Instance.MainPage).Detail).CurrentPage.Descendants().OfType<ListView>().First();
				return ((IEnumerable)list.ItemsSource)?.Cast<IEnumerable>().SelectMany(g => g.Cast<Announcement>()).Any(a => a.Title == "Fire drill on Friday") == true;
			}), "the announcements");
		}
	}
}
