using System;
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
	//NOTE: THIS CLASS IS ALL EXPLICITLY IMPLEMENTED IN SOME WAY, SO THAT ITS COMPATIBLE WITH SQLITE/JSONCONVERT
	public class TopicMessage
	{
		public TopicMessage()
		{
		}

		/// <summary>
		/// TopicID links each message to its Topic row; the topic's message list is not persisted.
		/// </summary>
		[PrimaryKey]
		public Guid TopicMessageID { get; set; }
		public Guid TopicID { get; set; }
		public string Content { get; set; }
		public bool IsDeleted { get; set; }
		public DateTime CreatedOn { get; set; }
		public Guid CreatedByUserID { get; set; }
		public string CreatedByName { get; set; }

		public bool IsRead { get; set; }
		/// <summary>
		/// Stays null until the message has been read.
		/// </summary>
		public DateTime? ReadOn { get; set; }
	}
}
