// Stand-in for Android.Content and Android.Content.PM (Mono.Android): Context, Intent, the clipboard,
// and the permissions the user granted, kept in the device folder like a device keeps them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.Res;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string ClipboardService = "clipboard";
		static readonly ClipboardManager clipboard = new ClipboardManager();

		public Resources Resources => ActivityThread.Resources;

		public string GetString(int resId) => Resources.GetString(resId);

		public Java.IO.File FilesDir => new Java.IO.File(Directory.CreateDirectory(Path.Combine(Plugin.DeviceFolder.Path, "files")).FullName);

		/// <summary>
		/// Any name but the clipboard gives null in this stub, unlike Android, which returns the
		/// matching system service.
		/// </summary>
		public Java.Lang.Object GetSystemService(string name) => name == ClipboardService ? clipboard : null;

		public void StartActivity(Intent intent) => ActivityThread.StartActivity(intent);
	}

	public sealed class ClipboardManager : Java.Lang.Object
	{
		public string Text { get; set; }
	}

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 0x1,
		GrantWriteUriPermission = 0x2,
		ClearTop = 0x4000000,
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		readonly Dictionary<string, string> extras = new Dictionary<string, string>();

		public Intent(string action) { Action = action; }

		public Intent(Context packageContext, Type type) { Component = type; }

		public string Action { get; }

		internal Type Component { get; }

		public ActivityFlags Flags { get; private set; }

		public Android.Net.Uri Data { get; private set; }

		public string Type { get; private set; }

		public Intent PutExtra(string name, string value)
		{
			extras[name] = value;
			return this;
		}

		public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;

		public Intent SetDataAndType(Android.Net.Uri data, string type)
		{
			Data = data;
			Type = type;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags) => SetFlags(Flags | flags);

		internal void ReplaceExtras(Intent other)
		{
			extras.Clear();
			foreach (var pair in other.extras)
				extras[pair.Key] = pair.Value;
		}
	}

	public class DialogClickEventArgs : EventArgs { }

	/// <summary>
	/// The runtime permissions granted to the app, one name a line in the device folder.
	/// </summary>
	internal static class Grants
	{
		static string FilePath => Path.Combine(Plugin.DeviceFolder.Path, "granted-permissions");

		internal static bool IsGranted(string permission) => File.Exists(FilePath) && File.ReadAllLines(FilePath).Contains(permission);

		internal static void Grant(IEnumerable<string> permissions)
		{
			var all = (File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0]).Union(permissions);
			File.WriteAllLines(FilePath, all);
		}
	}
}

namespace Android.Content.PM
{
	public enum Permission
	{
		Granted = 0,
		Denied = -1,
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
	}

	[Flags]
	public enum ConfigChanges
	{
		KeyboardHidden = 0x20,
		Orientation = 0x80,
		ScreenSize = 0x400,
	}
}
