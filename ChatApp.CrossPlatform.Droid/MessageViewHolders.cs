using Android.Views;
using Android.Widget;
using Com.Stfalcon.Chatkit.Messages;

namespace ChatApp.CrossPlatform.Droid
{
	/// <summary>
	/// A message from another member of the topic: the sender's name over the text.
	/// </summary>
	public class CustomIncomingTopicTextMessageViewHolder : MessageHolders.IncomingTextMessageViewHolder
	{
		public CustomIncomingTopicTextMessageViewHolder(View itemView) : base(itemView) { }

		public override void OnBind(Java.Lang.Object message)
		{
			base.OnBind(message);
			var mMessage = (Message)message;
			ItemView.FindViewById<TextView>(Resource.Id.messageAuthor).Text = mMessage.User.Name;
			ItemView.FindViewById<TextView>(Resource.Id.messageText).Text = mMessage.Text;
		}
	}

	/// <summary>
	/// A message from another participant of the thread, shown the same way.
	/// </summary>
	public class CustomIncomingDirectMessageTextMessageViewHolder : CustomIncomingTopicTextMessageViewHolder
	{
		public CustomIncomingDirectMessageTextMessageViewHolder(View itemView) : base(itemView) { }
	}

	/// <summary>
	/// The user's own message: the text with its read status under it.
	/// </summary>
	public class CustomOutcomingTextMessageViewHolder : MessageHolders.OutcomingTextMessageViewHolder
	{
		public CustomOutcomingTextMessageViewHolder(View itemView) : base(itemView) { }

		public override void OnBind(Java.Lang.Object message)
		{
			base.OnBind(message);
			var mMessage = (Message)message;
			ItemView.FindViewById<TextView>(Resource.Id.messageText).Text = mMessage.Text;
			ItemView.FindViewById<TextView>(Resource.Id.messageStatus).Text = mMessage.Status;
		}
	}
}
