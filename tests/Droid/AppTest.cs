using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using ChatApp.CrossPlatform;
using ChatApp.CrossPlatform.Droid;
using ChatApp.Tests.Service;
using Xamarin.Forms;
using Xunit;

namespace ChatApp.Tests.Droid
{
	/// <summary>
	/// Drives the app as its user does: launched through the stand-in's ActivityThread like the
	/// launcher, against the service replacement, on a new device folder for each test, reading what
	/// the stand-in prints. Any crash on the main thread fails the test.
	/// </summary>
	public abstract class AppTest : IClassFixture<ChatServiceFixture>, IDisposable
	{
		readonly string device = Environment.GetEnvironmentVariable("CHATAPP_DEVICE_DIR");
		readonly TextWriter console = Console.Out, errors = Console.Error;
		readonly StringWriter output = new StringWriter();
		readonly TextWriter printed;

		protected AppTest()
		{
			Environment.SetEnvironmentVariable("CHATAPP_DEVICE_DIR", Directory.CreateTempSubdirectory("chatapp-droid-").FullName);
			Console.SetOut(printed = TextWriter.Synchronized(output));
			Console.SetError(printed);
		}

		public virtual void Dispose()
		{
			ForceStop();
			Console.SetOut(console);
			Console.SetError(errors);
			Environment.SetEnvironmentVariable("CHATAPP_DEVICE_DIR", device);
			FailOnCrash();
		}

		protected static void Launch() => ActivityThread.Launch(typeof(MainActivity).Assembly);

		/// <summary>Force-stops the app; its hub connection ends with it, as with the process on a device.</summary>
		protected static void ForceStop()
		{
			ActivityThread.ForceStop();
			App.Instance?.ChatHubConnection?.Stop();
		}

		/// <summary>Force-stops the app, forgets what was printed and launches it again.</summary>
		protected void Relaunch()
		{
			ForceStop();
			ClearPrinted();
			Launch();
		}

		protected void ClearPrinted()
		{
			lock (printed)
				output.GetStringBuilder().Clear();
		}

		/// <summary>Launches the app and signs in on its LoginPage, as the user types and taps.</summary>
		protected void SignIn(string username, bool rememberMe = false, string password = ChatServiceFixture.Password)
		{
			Launch();
			WaitForPrinted("[page] LoginPage");
			OnMainThread(() =>
			{
				var login = (LoginPage)((NavigationPage)App.Instance.MainPage).CurrentPage;
				login.FindByName<Entry>("Username").Text = username;
				login.FindByName<Entry>("Password").Text = password;
				login.FindByName<Xamarin.Forms.Switch>("RememberMePin").IsToggled = rememberMe;
				((IButtonController)login.Descendants().OfType<Button>().Single()).SendClicked();
				return true;
			});
		}

		protected static T OnMainThread<T>(Func<T> func) => Device.InvokeOnMainThreadAsync(func).GetAwaiter().GetResult();

		protected static void OnMainThread(Action action) => Device.InvokeOnMainThreadAsync(action).GetAwaiter().GetResult();

		/// <summary>The page on screen: the top modal page, else the MainPage's (or its Detail's) current page.</summary>
		protected static Page Top()
		{
			var page = App.Instance.MainPage.Navigation.ModalStack.LastOrDefault() ?? (App.Instance.MainPage as MasterDetailPage)?.Detail ?? App.Instance.MainPage;
			return page is NavigationPage navigation ? navigation.CurrentPage : page;
		}

		/// <summary>Taps the toolbar button with that icon on the page on screen.</summary>
		protected static void Tool(string icon) => OnMainThread(() => ((IMenuItemController)Top().ToolbarItems.Single(t => ((FileImageSource)t.IconImageSource).File == icon)).Activate());

		/// <summary>Waits until the text is printed; returns all that was printed by then.</summary>
		protected string WaitForPrinted(string text)
		{
			string all = null;
			WaitFor(() =>
			{
				lock (printed)
					all = output.ToString();
				return all.Contains(text);
			}, $"\"{text}\" printed");
			return all;
		}

		protected void WaitFor(Func<bool> condition, string what)
		{
			var clock = Stopwatch.StartNew();
			while (!condition())
			{
				FailOnCrash();
				if (clock.Elapsed >= TimeSpan.FromSeconds(20))
					lock (printed)
						Assert.Fail($"Waited for {what}; printed:\n{output}");
				Thread.Sleep(50);
			}
			FailOnCrash();
		}

		void FailOnCrash()
		{
			lock (printed)
				Assert.False(output.ToString().Contains("[crash]"), output.ToString());
		}
	}
}
