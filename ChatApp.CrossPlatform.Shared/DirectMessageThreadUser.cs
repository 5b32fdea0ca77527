/*
 * One participant in a direct-message thread, stored as its own SQLite row and linked by
 * DirectMessageThreadID. The thread's CanDirectMessageRecipients reads its CanDirectMessageUser
 * flag.
 */
using System;
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
	public class DirectMessageThreadUser
    {
        [PrimaryKey]
        public Guid DirectMessageThreadUserID { get; set; }

        public Guid DirectMessageThreadID { get; set; }

		public Guid UserID { get; set; }

		public string FirstName { get; set; }

        public string LastName { get; set; }

		public bool CanDirectMessageUser { get; set; }
	} // end of class
} // end of namespace
