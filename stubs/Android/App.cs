// Stand-in for Android.App and the support libraries' activity and content helpers (Mono.Android,
// Android.Support.V4/V7): activities with their lifecycle, the app's task that the launcher and the
// system drive on the main looper (ActivityThread), dialogs, FileProvider and permission checks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { }
	}

	public class Application : Context
	{
		public static Context Context { get; internal set; }
	}

	public class Service : Context { }

	internal enum ActivityState { Created, Started, Resumed, Paused, Stopped, Destroyed }

	public class Activity : Context
	{
		View content;

		internal ActivityState State { get; set; }

		public Intent Intent { get; set; }

		public string Title { get; set; }

		public Window Window { get; } = new Window();

		public MenuInflater MenuInflater => new MenuInflater(this);

		/// <summary>The options menu (the toolbar's items) as OnCreateOptionsMenu filled it.</summary>
		public IMenu OptionsMenu { get; } = new Menu();

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnStart() { }
		protected internal virtual void OnRestart() { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnStop() { }
		protected internal virtual void OnDestroy() { }
		protected internal virtual void OnNewIntent(Intent intent) { }

		public virtual void OnBackPressed() => Finish();

		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public void SetContentView(int layoutResID) => content = LayoutInflater.Inflate(this, layoutResID);

		public T FindViewById<T>(int id) where T : View => content?.FindViewById<T>(id);

		public void Finish() => ActivityThread.Finish(this);

		/// <summary>
		/// The nonRoot argument is ignored, every activity in the task is stopped and the call
		/// always reports true; on Android, with nonRoot false, a call from an activity that is not
		/// the task's root does nothing and returns false.
		/// </summary>
		public bool MoveTaskToBack(bool nonRoot) => ActivityThread.MoveTaskToBack();

		/// <summary>
		/// The system's prompt: the user allows, and what the manifest does not declare stays denied.
		/// </summary>
		public void RequestPermissions(string[] permissions, int requestCode) => Looper.MainLooper.Post(() =>
		{
			// The permissions the manifest declares are granted with no prompt, and no result
			// callback follows; Android asks the user and then reports the outcome to the
			// activity's OnRequestPermissionsResult.
			Grants.Grant(permissions.Intersect(PackageManifest.Permissions));
			Console.WriteLine("[permission] " + string.Join(", ", permissions));
		});
	}

	public class AlertDialog : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			string title, message, positive;
			EventHandler<DialogClickEventArgs> onPositive;

			public Builder(Context context) { }

			public Builder SetTitle(string title)
			{
				this.title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				this.message = message;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				positive = text;
				onPositive = handler;
				return this;
			}

			/// <summary>Prints the dialog; the user reads it and presses its positive button.</summary>
			public AlertDialog Show()
			{
				var dialog = new AlertDialog();
				Console.WriteLine($"[dialog] {title}: {message} [{positive}]");
				// The stub presses the positive button itself by posting its handler to the main
				// looper as soon as the dialog shows, whereas Android runs that handler only when
				// the user taps the button.
				if (positive != null)
					Looper.MainLooper.Post(() => onPositive?.Invoke(dialog, new DialogClickEventArgs()));
				return dialog;
			}
		}
	}

	/// <summary>
	/// The device's side of the app: its task of activities, bottom first, moved through their
	/// lifecycle on the main looper as the launcher and the system do.
	/// </summary>
	public static class ActivityThread
	{
		static readonly List<Activity> task = new List<Activity>();
		static TaskCompletionSource<bool> closed = new TaskCompletionSource<bool>();
		static Assembly package;

		internal static Resources Resources { get; private set; }

		/// <summary>Raised when an activity is created or resumed.</summary>
		internal static event Action<Activity> ActivityShown;

		public static IReadOnlyList<Activity> Activities => Looper.MainLooper.Run(() => task.ToArray());

		/// <summary>
		/// The launcher icon: creates the app's MainLauncher activity, or brings its task back when
		/// it is in the background. The task returned ends when the last activity is destroyed.
		/// </summary>
		public static Task Launch(Assembly app) => Looper.MainLooper.Run(() =>
		{
			if (package != app)
			{
				package = app;
				Resources = new Resources(app.GetTypes().Single(t => t.Name == "Resource" && !t.IsNested));
				Application.Context = new Application();
			}
			if (task.Count == 0)
			{
				Firebase.Messaging.FirebaseMessagingService.IssueToken(app);
				closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
				var main = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				Create(main, new Intent(Application.Context, main));
			}
			else
				Resume(task[task.Count - 1]);
			return closed.Task;
		});

		/// <summary>Ends the app at once, as a force stop does: no lifecycle callbacks run.</summary>
		public static void ForceStop() => Looper.MainLooper.Run(() =>
		{
			task.Clear();
			return closed.TrySetResult(true);
		});

		internal static void StartActivity(Intent intent) => Looper.MainLooper.Post(() =>
		{
			if (intent.Action == Intent.ActionView)
			{
				Console.WriteLine($"[view] {intent.Data} {intent.Type}");
				return;
			}
			int index = task.FindLastIndex(a => a.GetType() == intent.Component);
			if (index >= 0 && intent.Flags.HasFlag(ActivityFlags.ClearTop))
				while (task.Count > index + 1)
					Destroy(task[task.Count - 1]);
			var top = task.LastOrDefault();
			if (top != null && top.GetType() == intent.Component && intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop)
			{
				Pause(top);
				top.OnNewIntent(intent);
				Resume(top);
				return;
			}
			if (top != null)
				Pause(top);
			Create(intent.Component, intent);
		});

		internal static void Finish(Activity activity) => Looper.MainLooper.Post(() =>
		{
			if (!task.Contains(activity))
				return;
			bool foreground = activity == task[task.Count - 1] && activity.State != ActivityState.Stopped;
			Pause(activity);
			if (foreground && task.Count > 1)
				Resume(task[task.Count - 2]);
			Destroy(activity);
		});

		internal static bool MoveTaskToBack()
		{
			Looper.MainLooper.Post(() =>
			{
				foreach (var activity in Enumerable.Reverse(task).ToList())
					Stop(activity);
			});
			return true;
		}

		static void Create(Type type, Intent intent)
		{
			var attribute = type.GetCustomAttribute<ActivityAttribute>();
			var activity = (Activity)Activator.CreateInstance(type);
			activity.Intent = intent;
			activity.Title = Resources.Resolve(attribute?.Label);
			Resources.Resolve(attribute?.Theme);
			Resources.Resolve(attribute?.Icon);
			task.Add(activity);
			activity.OnCreate(null);
			ActivityShown?.Invoke(activity);
			activity.OnStart();
			activity.State = ActivityState.Started;
			Resume(activity);
			activity.OnCreateOptionsMenu(activity.OptionsMenu);
		}

		static void Resume(Activity activity)
		{
			if (activity.State == ActivityState.Resumed)
				return;
			if (activity.State == ActivityState.Stopped)
			{
				activity.OnRestart();
				activity.OnStart();
			}
			activity.OnResume();
			activity.State = ActivityState.Resumed;
			ActivityShown?.Invoke(activity);
		}

		static void Pause(Activity activity)
		{
			if (activity.State != ActivityState.Resumed)
				return;
			activity.OnPause();
			activity.State = ActivityState.Paused;
		}

		static void Stop(Activity activity)
		{
			Pause(activity);
			if (activity.State != ActivityState.Paused)
				return;
			activity.OnStop();
			activity.State = ActivityState.Stopped;
		}

		static void Destroy(Activity activity)
		{
			Stop(activity);
			task.Remove(activity);
			activity.OnDestroy();
			activity.State = ActivityState.Destroyed;
			if (task.Count == 0)
				closed.TrySetResult(true);
		}
	}
}

namespace Android.Support.V7.App
{
	public class AppCompatActivity : Android.App.Activity { }
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission) =>
			Grants.IsGranted(permission) ? Permission.Granted : Permission.Denied;

		public static Drawable GetDrawable(Context context, int id) =>
			new Drawable(context.Resources.Resolve("@drawable/" + context.Resources.Name(id, "drawable")));
	}

	public class FileProvider : Java.Lang.Object
	{
		/// <summary>
		/// A content:// Uri for a file under one of the roots that the provider's paths xml
		/// (named in the manifest) shares; any other authority or file throws, as on a device.
		/// </summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			var provider = PackageManifest.Provider(authority) ?? throw new ArgumentException("The manifest names no provider for " + authority);
			string paths = context.Resources.Resolve((string)provider.Element("meta-data")?.Attribute(Resources.Android + "resource"));
			foreach (var entry in context.Resources.Xml(context.Resources.Id("xml", paths), "xml").Elements())
			{
				string root = entry.Name.LocalName == "external-path" ? Android.OS.Environment.ExternalStorage
					: entry.Name.LocalName == "files-path" ? context.FilesDir.AbsolutePath : null;
				if (root == null)
					continue;
				string relative = Path.GetRelativePath(Path.GetFullPath(Path.Combine(root, (string)entry.Attribute("path") ?? "")), file.AbsolutePath);
				if (!relative.StartsWith("..") && !Path.IsPathRooted(relative))
					return new Android.Net.Uri($"content://{authority}/{(string)entry.Attribute("name")}/{relative.Replace('\\', '/')}");
			}
			throw new ArgumentException(file.AbsolutePath + " lies outside every folder that the provider shares");
		}
	}
}
