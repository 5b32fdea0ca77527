/*
 * Shows a toast with the given text, long when pLong is true, else short.
 */
using Android.Content;
using Android.Widget;

namespace ChatApp.CrossPlatform.Droid
{
	public static class AppUtils
	{
		public static void ShowToast(Context pContext, string pText, bool pLong)
		{
			Toast.MakeText(pContext, pText, pLong ? ToastLength.Long : ToastLength.Short).Show();
		}
	}
}
