namespace ChatApp.CrossPlatform.Shared
{
	/// <summary>
	/// This class wraps all notifications that are sent from the server to the SignalR client
	/// </summary>
	public class Notification
	{
		/// <summary>
		/// Has no members; the class is used only as a type.
		/// </summary>
		public Notification()
		{
		}
	}
}
