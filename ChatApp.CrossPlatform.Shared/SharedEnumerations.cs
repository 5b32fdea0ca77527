/*
 * Enumerations shared across platforms; several carry explicit numbers because code elsewhere
 * compares them with integer codes from the service.
 */
namespace ChatApp.CrossPlatform.Shared
{
	public static class SharedEnumerations
	{
		public enum AndroidPageNavigation
		{
			Announcements = 1,
			Chat = 2,
			DirectMessage = 3
		}

		public enum ApplicationState
		{
			Foreground,
			Background
		}

		public enum ChatPage
		{
			Topic, DirectMessage
		}

		/// <summary>
		/// The service sends it as User.DirectMessageTargetStatusID; 0 is an active target.
		/// </summary>
		public enum DirectMessageTargetStatus
		{
			Inactive = 1
		}

		public enum GroupType
		{
			/// <summary>
			/// Implicit values run Custom=0 through Department=4 in declaration order;
			/// GetGroupTypeText matches integers against them.
			/// </summary>
			Custom, Location, District, Region, Department
		}

		public enum PushNotificationType
		{
			NewAnnouncement = 1, NewDirectMessage = 2
		}
	}
}
