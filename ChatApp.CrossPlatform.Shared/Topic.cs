using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
	// NOTE: THIS CLASS IS ALL EXPLICITLY IMPLEMENTED IN SOME WAY, SO THAT ITS COMPATIBLE WITH SQLITE/JSONCONVERT
	public class Topic
	{
		public Topic()
		{

			// Both lists start empty, never null, so LastMessageContent and paging code can read
			// them straight after construction or deserialization.
			this.TopicMessages = new List<TopicMessage>();
			this.PagingData = new PagingData();


		}

		[PrimaryKey]
		public Guid TopicID { get; set; }
		public Guid GroupID { get; set; }
		public string Name { get; set; }
		public bool IsPinned { get; set; }
		public bool IsArchived { get; set; }
		public bool CanPinTopic { get; set; }
		public bool CanArchiveTopic { get; set; }
		public int? UnreadMessageCount { get; set; }
		public bool IsDeleted { get; set; }
		public Guid TenantID { get; set; }
		public Guid? LastPageRetrieved { get; set; }

		/// <summary>
		/// Not stored in SQLite; messages live in their own table keyed by TopicID.
		/// </summary>
		[Ignore]
		public List<TopicMessage> TopicMessages { get; set; }

		[Ignore]
		public PagingData PagingData { get; set; }

		//NOTE: navigational Content
		public string LastMessageContent
		{
			// Returns the Content of the last message in list order, or an empty string when there
			// are none.
			get
			{
				//note: this DOES have a 'greater than 0' condition so it doesnt show the last meesage for empty topics. 
				return this.TopicMessages != null && this.TopicMessages.Count > 0 ? this.TopicMessages.LastOrDefault().Content : string.Empty;
			}
		}

		public bool ShowUnreadMessageCountButton
		{
			get
			{
				// A null count and a count of zero both hide the button.
				return this.UnreadMessageCount != null && this.UnreadMessageCount > 0;
			}
		}

		public string ValidationErrors
		{
			get; private set;
		}

		/// <summary>
		/// Resets ValidationErrors on every call, so the text only ever reflects the latest check.
		/// </summary>
		public bool IsValidTopic()
		{
			ValidationErrors = string.Empty;

			if (string.IsNullOrEmpty(Name))
			{
				ValidationErrors += "Please enter a name for the Topic";
			}

			return (ValidationErrors == string.Empty);
		}

		//NOTE: This is used ONLY for ChatTopicsListView to show an empty state for an empty topics list.
		public bool IsEmptyTopicViewCell { get; set; }


	}
}
