using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Android.Support.V4.Content;
using ChatApp.CrossPlatform;
using ChatApp.CrossPlatform.Droid;
using Xamarin.Forms;
using Xunit;

namespace ChatApp.Tests.Droid
{
	/// <summary>
	/// Job 1: the launcher opens MainActivity, which loads the Forms app. Each test starts on a new
	/// device folder, where nothing is granted or remembered yet.
	/// </summary>
	public class LaunchTests : IDisposable
	{
		readonly string device = Environment.GetEnvironmentVariable("CHATAPP_DEVICE_DIR");
		readonly TextWriter console = Console.Out;
		readonly StringWriter output = new StringWriter();
		readonly TextWriter printed;

		public LaunchTests()
		{
			Environment.SetEnvironmentVariable("CHATAPP_DEVICE_DIR", Directory.CreateTempSubdirectory("chatapp-droid-").FullName);
			Console.SetOut(printed = TextWriter.Synchronized(output));
		}

		public void Dispose()
		{
			ActivityThread.ForceStop();
			Console.SetOut(console);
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
			ActivityThread.ForceStop();
			lock (printed)
				output.GetStringBuilder().Clear();
			ActivityThread.Launch(typeof(MainActivity).Assembly);
			Assert.DoesNotContain("[dialog]", WaitForPrinted("[page] LoginPage"));
		}

		string WaitForPrinted(string text)
		{
			var clock = Stopwatch.StartNew();
			while (true)
			{
				string all;
				lock (printed)
					all = output.ToString();
				if (all.Contains(text))
					return all;
				Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), $"\"{text}\" not printed in:\n{all}");
				Thread.Sleep(50);
			}
		}
	}
}
