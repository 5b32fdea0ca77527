/*
 * An announcement, stored as a SQLite row keyed by AnnouncementID, with read state and audience
 * counts for the current user. Its group IDs and attachments are held in lists that SQLite-net
 * does not map, because of [Ignore], so they must be loaded and saved on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
	public class Announcement
	{
		/// <summary>
		/// Both lists start empty, so a new instance can be added to without a null check.
		/// </summary>
		public Announcement()
		{
			Attachments = new List<Attachment>();
			GroupIDs = new List<Guid>();
		}

		[PrimaryKey]
		public Guid AnnouncementID { get; set; }

		public Guid TenantID { get; set; }

		public string Title { get; set; }

		public string Content { get; set; }

		public DateTime StartOn { get; set; }

		public DateTime? EndOn { get; set; }

		public bool IsPublished { get; set; }

		public bool IsImportant { get; set; }

		public bool IsArchived { get; set; }

		public bool IsDeleted { get; set; }

		public int AudiencePotential { get; set; }

		public int AudienceReached { get; set; }

		public DateTime CreatedOn { get; set; }

		public Guid CreatedByUserID { get; set; }

		public string CreatedByDisplayName { get; set; }

		public string CreatedByDisplayNameForDisplay { 
			// A display name of "Admin" gives "from Admin"; a null or empty name gives an empty
			// string, so no stray "from" is shown.
			get { return !string.IsNullOrEmpty(CreatedByDisplayName) ? $"from {CreatedByDisplayName}" : string.Empty; }
		}

		public DateTime UpdatedOn { get; set; }

		public Guid UpdatedByUserID { get; set; }

		public bool IsRead { get; set; }

		public DateTime? ReadOn { get; set; }

		// Stored separately
		[Ignore]
		public List<Guid> GroupIDs { get; set; }

		// Stored separately
		[Ignore]
		public List<Attachment> Attachments { get; set; }

		[Ignore]
		public bool IsEmptyMessageViewCell { get; set; }
	} // end of class
} // end of namespace
