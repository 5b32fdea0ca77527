using Android.Content;
using ChatApp.CrossPlatform.Shared;
using Plugin.CurrentActivity;

namespace ChatApp.CrossPlatform.Droid
{
	/// <summary>
	/// Opens the native chat screen of a topic or a direct message thread, titled with pTitle.
	/// </summary>
	public class NativePages_Android : INativePages
	{
		public void StartActivityInAndroid(string pTitle, SharedEnumerations.ChatPage pChatPage = SharedEnumerations.ChatPage.DirectMessage)
		{
			var mContext = CrossCurrentActivity.Current.Activity;
			var mIntent = new Intent(mContext, pChatPage == SharedEnumerations.ChatPage.Topic ? typeof(TopicMessengerActivity) : typeof(DirectMessengerActivity));
			mIntent.PutExtra("Title", pTitle);
			mContext.StartActivity(mIntent);
		}
	}
}
