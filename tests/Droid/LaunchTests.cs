using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.Support.V4.Content;
using ChatApp.CrossPlatform;
using ChatApp.CrossPlatform.Droid;
using ChatApp.CrossPlatform.Shared;
using ChatApp.Tests.Service;
using Xamarin.Forms;
using Xunit;

namespace ChatApp.Tests.Droid
{
	/// <summary>
	/// Job 1: the launcher opens MainActivity, which loads the Forms app. Each test starts on a new
	/// device folder, where nothing is granted or remembered yet.
	/// </summary>
	public class LaunchTests : IClassFixture<ChatServiceFixture>, IDisposable
	{
		readonly string device = Environment.GetEnvironmentVariable("CHATAPP_DEVICE_DIR");
		readonly TextWriter console = Console.Out, errors = Console.Error;
		readonly StringWriter output = new StringWriter();
		readonly TextWriter printed;

		public LaunchTests()
		{
			Environment.SetEnvironmentVariable("CHATAPP_DEVICE_DIR", Directory.CreateTempSubdirectory("chatapp-droid-").FullName);
			Console.SetOut(printed = TextWriter.Synchronized(output));
			Console.SetError(printed);
		}

		public void Dispose()
		{
			ActivityThread.ForceStop();
			Console.SetOut(console);
			Console.SetError(errors);
			Environment.SetEnvironmentVariable("CHATAPP_DEVICE_DIR", device);
		}

		[Fact]
		public void FirstLaunchAsksForStorageThenShowsTheLoginPage()
		{
			ActivityThread.Launch(typeof(MainActivity).Assembly);
			string screen = WaitForPrinted("[page] LoginPage");
			Assert.True(screen.IndexOf("[dialog] GlowChat Downloads") < screen.IndexOf("[page] LoginPage"), screen);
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
			ActivityThread.Launch(typeof(MainActivity).Assembly);
			WaitForPrinted("[page] LoginPage");
			OnMainThread(() =>
			{
				var login = (LoginPage)((NavigationPage)App.Instance.MainPage).CurrentPage;
				login.FindByName<Entry>("Username").Text = "ben";
				login.FindByName<Entry>("Password").Text = ChatServiceFixture.Password;
				login.FindByName<Xamarin.Forms.Switch>("RememberMePin").IsToggled = true;
				((IButtonController)login.Descendants().OfType<Button>().Single()).SendClicked();
				return true;
			});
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

		void Relaunch()
		{
			ActivityThread.ForceStop();
			lock (printed)
				output.GetStringBuilder().Clear();
			ActivityThread.Launch(typeof(MainActivity).Assembly);
		}

		static T OnMainThread<T>(Func<T> func) => Device.InvokeOnMainThreadAsync(func).GetAwaiter().GetResult();

		string WaitForPrinted(string text)
		{
			string all = null;
			WaitFor(() =>
			{
				lock (printed)
					all = output.ToString();
				Assert.DoesNotContain("[crash]", all);
				return all.Contains(text);
			}, $"\"{text}\" printed");
			return all;
		}

		void WaitFor(Func<bool> condition, string what)
		{
			var clock = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), $"Waited for {what}; printed:\n{output}");
				Thread.Sleep(50);
			}
		}
	}
}
