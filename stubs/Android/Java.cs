// Stand-in for the Java types of Mono.Android (Java.Lang, Java.Util, Java.IO) and the small Android
// value types beside them (Android.Net.Uri, Android.Icu.Text, Android.Webkit, Android.Runtime).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		// No Java peer stands behind these objects, so there is no handle to release.
		public void Dispose() { }
	}

	public interface ICharSequence { }

	public sealed class String : Object, ICharSequence
	{
		readonly string value;

		public String(string value) { this.value = value; }

		public override string ToString() => value;
	}

	public sealed class Class : Object
	{
		internal Type Type { get; }

		Class(Type type) { Type = type; }

		public static Class FromType(Type type) => new Class(type);
	}
}

namespace Java.Util
{
	public class Date : Java.Lang.Object
	{
		public Date() : this(DateTimeOffset.Now.ToUnixTimeMilliseconds()) { }

		public Date(long milliseconds) { Time = milliseconds; }

		public long Time { get; }

		internal DateTime Local => DateTimeOffset.FromUnixTimeMilliseconds(Time).LocalDateTime;
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }

		public string AbsolutePath { get; }

		public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);

		public bool SetReadable(bool readable) => SetMode(UnixFileMode.UserRead, readable);

		public bool SetExecutable(bool executable) => SetMode(UnixFileMode.UserExecute, executable);

		bool SetMode(UnixFileMode bit, bool on)
		{
			if (!Exists() || OperatingSystem.IsWindows())
				return false;
			var mode = System.IO.File.GetUnixFileMode(AbsolutePath);
			System.IO.File.SetUnixFileMode(AbsolutePath, on ? mode | bit : mode & ~bit);
			return true;
		}
	}
}

namespace Android.Icu.Text
{
	public class SimpleDateFormat : Java.Lang.Object
	{
		readonly string pattern;

		// Java's day-name letters (E) and am/pm marker (a) become .NET's ddd/dddd and tt; the
		// other letters used here mean the same in both.
		public SimpleDateFormat(string pattern)
		{
			this.pattern = Regex.Replace(pattern, "E+|a", m => m.Value == "a" ? "tt" : m.Length > 3 ? "dddd" : "ddd");
		}

		/// <summary>
		/// Formatting and parsing use the invariant culture in this stub, unlike Android, which
		/// uses the device's locale for day names and am/pm markers.
		/// </summary>
		public string Format(Java.Util.Date date) => date.Local.ToString(pattern, CultureInfo.InvariantCulture);

		public Java.Util.Date Parse(string text)
		{
			var local = DateTime.ParseExact(text, pattern, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);
			return new Java.Util.Date(new DateTimeOffset(local).ToUnixTimeMilliseconds());
		}
	}
}

namespace Android.Net
{
	public sealed class Uri : Java.Lang.Object
	{
		readonly string text;

		internal Uri(string text) { this.text = text; }

		public override string ToString() => text;
	}
}

namespace Android.Webkit
{
	public class MimeTypeMap : Java.Lang.Object
	{
		static readonly Dictionary<string, string> types = new Dictionary<string, string>
		{
			["pdf"] = "application/pdf", ["txt"] = "text/plain", ["csv"] = "text/csv", ["html"] = "text/html",
			["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif",
			["mp3"] = "audio/mpeg", ["mp4"] = "video/mp4", ["zip"] = "application/zip",
			["doc"] = "application/msword", ["xls"] = "application/vnd.ms-excel", ["ppt"] = "application/vnd.ms-powerpoint",
			["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
			["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
			["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
		};

		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

		/// <summary>
		/// Only the extensions in this table are known in this stub, so others give null, while
		/// Android's map knows many more.
		/// </summary>
		public string GetMimeTypeFromExtension(string extension) => types.TryGetValue(extension ?? "", out var type) ? type : null;
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
		public bool AllMembers { get; set; }
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	public static class Resource
	{
		public static class Drawable
		{
			public const int StatNotifyChat = 0x0108002a;
		}
	}
}
