/*
 * Opens a local file attachment in another app. The file's URI is turned into a FileProvider
 * content URI, the MIME type is taken from the file extension, and an ACTION_VIEW intent is
 * started from the current activity. Each failure path shows a toast and returns.
 */
using Android.App;
using Android.Content;
using Android.Support.V4.Content;
using Android.Webkit;
using Java.IO;
using System;
using System.IO;

namespace ChatApp.CrossPlatform.Droid
{
	public class MediaPresenter_Android : ChatApp.CrossPlatform.Shared.IMediaPresenter
	{
		public MediaPresenter_Android(){}

		/// <summary>
		/// The activity is looked up on every access, so it is the one in front at call time.
		/// </summary>
		public global::Android.Content.Context CurrentContext => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

		public void PresentMedia(Uri pFileUri, object pPresentingPage)
		{
			if (pFileUri == null)
			{
				AppUtils.ShowToast(global::Android.App.Application.Context, "Unable to load attachment", false);
				return;
			}

			// Only the URI's path is used, so this works for file-system URIs.
			var file = new Java.IO.File(pFileUri.AbsolutePath);

			if ((file == null) || (!file.Exists()))
			{
				AppUtils.ShowToast(global::Android.App.Application.Context, "Unable to view attachment", false);
				return;
			}

			file.SetReadable(true);
			file.SetExecutable(true);

			var extension = Path.GetExtension(pFileUri.AbsoluteUri.ToLower());
			// For "/files/Report.PDF" the extension becomes ".pdf" and then "pdf"; if there is no
			// dot, IndexOf gives -1 and Substring(0) keeps the string whole.
			var purgedExtension = extension.Substring(extension.IndexOf(".") + 1);

			string mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(purgedExtension);

			if (mimeType == null)
			{
				AppUtils.ShowToast(Android.App.Application.Context, "Unable to determine attachment type", false);
				return;
			}

			// The authority must match a FileProvider registered by the app, or GetUriForFile
			// throws.
			var uri = FileProvider.GetUriForFile(CurrentContext, "com.app.lanvovan.fileprovider", file);

			var intent = new Intent(Intent.ActionView);
			intent.SetDataAndType(uri, mimeType);
			// The grant flags let the receiving app open the content URI without its own file
			// permission.
			intent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);

			try
			{
				// StartActivity throws when no installed app handles this type, which lands in the
				// catch.
				CurrentContext.StartActivity(intent);
			}
			catch
			{
				AppUtils.ShowToast(global::Android.App.Application.Context, "No Application Available to View Attachment", false);
			}
		}
	}
}
