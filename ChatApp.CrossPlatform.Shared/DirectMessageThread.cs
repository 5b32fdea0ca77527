/*
 * A direct-message conversation, stored as a SQLite row keyed by DirectMessageThreadID. Its
 * participants, messages and paging state sit in [Ignore]d members that must be filled from
 * elsewhere. Computed properties read those lists to give the UI recipient names, the latest
 * message, an unread count and whether the current user created the thread. IsCreator depends on
 * CurrentUserID being set first. The last-message properties take the final list element, so their
 * result depends on the order DirectMessages is filled in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
	public class DirectMessageThread
    {
        /// <summary>
        /// All three start non-null, so on a new instance the computed properties take their
        /// empty-list branches.
        /// </summary>
        public DirectMessageThread()
        {
	        Users = new List<DirectMessageThreadUser>();
	        DirectMessages = new List<DirectMessage>();
	        PagingData = new PagingData();
        }

        [PrimaryKey]
        public Guid DirectMessageThreadID { get; set; }

        public Guid? CreatedByUserID { get; set; }

        [Ignore]
		public List<DirectMessageThreadUser> Users { get; set; }

		[Ignore]
		public List<DirectMessage> DirectMessages { get; set; }

		public Guid? LastPageRetrieved { get; set; }

		[Ignore]
		public PagingData PagingData { get; set; }

		public Guid TenantID { get; set; }

        public bool IsArchived { get; set; }

	    public string RecipientNames
	    {
		    get
		    {
			    // A null list gives "No Recipient", but an empty list gives an empty string. Names
			    // are first names only: users "A" and "B" give "A, B".
			    if (Users == null)
				    return "No Recipient";

			    string names = string.Empty;

				foreach (DirectMessageThreadUser directMessageUser in Users)
				{
					if (!string.IsNullOrEmpty(names))
						names += ", ";

					names += directMessageUser.FirstName;
				}
			    return names;
		    }
	    }

	    public bool CanDirectMessageRecipients
	    {
		    get
		    {
			    // A null or empty participant list gives false, and a single user with
			    // CanDirectMessageUser false blocks the whole thread.
			    return this.Users != null && this.Users.Count > 0 && this.Users.All(x => x.CanDirectMessageUser);
		    }
	    }

	    public string LastMessageContent
	    {
		    get
		    {
			    return DirectMessages == null || DirectMessages.Count <= 0
				    ? string.Empty
				    : DirectMessages.LastOrDefault().Content;
		    }
	    }

        public DateTime? LastMessageCreatedOn
        {
            get
            {
                return DirectMessages == null || DirectMessages.Count <= 0
                    ? null as DateTime?
                    : DirectMessages.LastOrDefault().CreatedOn;
            }
        }

        [Ignore]
	    public int? UnreadMessageCount
	    {
		    get
		    {
			    // Never null despite its nullable type. No messages gives 0; otherwise it counts
			    // messages with IsRead false, so three messages with one read give 2.
			    return (DirectMessages == null || DirectMessages.Count <= 0)
				    ? 0
				    : DirectMessages.Count(x => x.IsRead == false);
		    }
	    }

	    public bool ShowUnreadMessageCountButton
	    {
		    get
		    {
			    return UnreadMessageCount != null && UnreadMessageCount > 0;
		    }
	    }

	    public bool HasDirectMessageThread { get; set; }

		[Ignore]
		public Guid CurrentUserID { get; set; }

	    [Ignore]
	    public bool IsCreator
	    {
		    get
		    {
				// A null or empty CreatedByUserID never counts as the creator, even when
				// CurrentUserID is also still Guid.Empty.
				return CreatedByUserID != null &&
					  CreatedByUserID != Guid.Empty &&
					  CreatedByUserID == CurrentUserID;
		    }
	    }

    } // end of class
} // end of namespace
