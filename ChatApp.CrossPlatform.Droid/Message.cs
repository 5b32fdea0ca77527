using Com.Stfalcon.Chatkit.Commons.Models;
using Java.Util;

namespace ChatApp.CrossPlatform.Droid
{
	/// <summary>
	/// A chat message as the ChatKit list shows it; Status is the read status of one's own message.
	/// </summary>
	public class Message : Java.Lang.Object, IMessage
	{
		public string Id { get; set; }

		public string Text { get; set; }

		public User User { get; set; }

		IUser IMessage.User => User;

		public Date CreatedAt { get; set; }

		public string Status { get; set; }
	}

	public class User : Java.Lang.Object, IUser
	{
		public string Id { get; set; }

		public string Name { get; set; }
	}
}
