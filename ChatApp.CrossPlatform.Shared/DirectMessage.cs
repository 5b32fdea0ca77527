using System;
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
	public class DirectMessage
	{
		public DirectMessage()
		{
		}

		[PrimaryKey]
		public Guid DirectMessageID { get; set; }

		public Guid DirectMessageThreadID { get; set; }

		public string Content { get; set; }

		public DateTime CreatedOn { get; set; }

		public Guid CreatedByUserID { get; set; }

		public string CreatedByName { get; set; }

		public bool IsRead { get; set; }

		public DateTime? ReadOn { get; set; }

		// NOTE: This is for the sending user - it is the number of people that have read it
		public int ReadByOtherUsersCount { get; set; }

		// NOTE: This is for the sending user - it is whether everyone has read it
		public bool ReadByOtherUsersAll { get; set; }

		[Ignore]
		public string ValidationErrors { get; private set; }

		/// <summary>
		/// Resets ValidationErrors on every call. Only empty Content fails, and the message is
		/// returned through ValidationErrors.
		/// </summary>
		public bool IsValidDirectMessage()
		{
			ValidationErrors = string.Empty;

			if (string.IsNullOrEmpty(Content))
			{
				ValidationErrors += "Please enter a message for the recipient";
			}

			// Valid exactly when no error text was added.
			return ValidationErrors == string.Empty;
		}
	}
}
