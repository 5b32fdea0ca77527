using System;
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
	/// <summary>
	/// Stored with SQLite-net. FullName is derived and is not a stored value.
	/// </summary>
	public class GroupUser
    {
        public GroupUser()
        {
        }

        [PrimaryKey]
        public Guid GroupUserID { get; set; }

        /// <summary>
        /// The id of the group
        /// </summary>
        public Guid GroupID { get; set; }

        public string GroupName { get; set; }

        /// <summary>
        /// The id of the user
        /// </summary>
        public Guid UserID { get; set; }

        /// <summary>
        /// The first name of the user
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// The last name of the user
        /// </summary>
        public string LastName { get; set; }

		/// <summary>
		/// The user's role
		/// </summary>
		public Guid RoleID { get; set; }

		public string RoleName { get; set; }

		/// <summary>
		/// AuthorityLevel - the UserRoleAuthority of the UserRole
		/// </summary>
		public int AuthorityLevel { get; set; }

		public Guid TenantID { get; set; }

		/// <summary>
		/// A missing first or last name leaves a leading or trailing space, for example " Smith".
		/// </summary>
		public string FullName { get { return this.FirstName + " " + this.LastName; } }

		[Ignore]
		public bool IsSelectedForNewDirectMessage { get; set; }
    }
}
