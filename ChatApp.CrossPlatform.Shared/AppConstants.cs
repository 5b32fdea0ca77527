/*
 * Holds the MIME type strings for the attachment kinds the app handles, such as Word, Excel and
 * PowerPoint documents, PDF, images, MP4 video and plain text.
 */
using Xamarin.Forms;

namespace ChatApp.CrossPlatform.Shared
{
	public static class AppConstants
	{
		/// <summary>
		/// These are static readonly rather than const, so they cannot be used as switch case
		/// labels.
		/// </summary>
		public static readonly string MimeTypeDoc = "application/msword";
		public static readonly string MimeTypeGif = "image/gif";
		public static readonly string MimeTypeJpeg = "image/jpeg";
		public static readonly string MimeTypeMp4 = "video/mp4";
		public static readonly string MimeTypePdf = "application/pdf";
		public static readonly string MimeTypePng = "image/png";
		public static readonly string MimeTypePpt = "application/vnd.ms-powerpoint";
		public static readonly string MimeTypeXls = "application/vnd.ms-excel";
		public static readonly string MimeTypeTxt = "text/plain";
	}
}
