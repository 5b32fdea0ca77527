/*
 * Gives the shared code Android file storage: attachments go to the public Downloads folder, which
 * is made if missing, and streams are opened at a Uri's absolute path. The Dependency attribute
 * registers this class so shared code can resolve it.
 */
using Android.OS;
using ChatApp.CrossPlatform.Droid;
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(DataStorage_Android))]
namespace ChatApp.CrossPlatform.Droid
{
	public class DataStorage_Android : ChatApp.CrossPlatform.Shared.IDataStorage
	{
		public DataStorage_Android() { }

		public global::Android.Content.Context CurrentContext => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

		public Uri AttachmentDownloadLocation(bool pIsTemporary = false)
		{
			// Attachments go to the shared public Downloads folder; the folder is made if missing.
			var result = new Uri(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath);

			if (Directory.Exists(result.AbsolutePath) == false)
			{
				Directory.CreateDirectory(result.AbsolutePath);
			}

			return result;
		}

		public Stream OpenReadFileStream(Uri location)
		{
			return File.OpenRead(location.AbsolutePath);
		}

		public Stream OpenWriteFileStream(Uri location)
		{
			// File.Create empties an existing file or makes a new one, and the caller must dispose
			// the returned stream.
			return File.Create(location.AbsolutePath);
		}
	}
}
