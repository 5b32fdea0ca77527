/*
 * A group within a tenant, stored as a SQLite row keyed by GroupID. Its member list is [Ignore]d,
 * and its type number is turned into display text through SharedHelper.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
	public class Group
	{
		public Group()
		{
		}

		[PrimaryKey]
		public Guid GroupID { get; set; }

		public Guid TenantID { get; set; }

		public string TenantName { get; set; }

		public string Name { get; set; }

		public int GroupType { get; set; }

		public string GroupTypeText
		{
			get
			{
				// This is recomputed from the integer GroupType on each read.
				return SharedHelper.GetGroupTypeText(GroupType);
			}
		}

		public bool ShowUserList { get; set; }

		public int ActiveTopicCount { get; set; }

		/// <summary>
		/// Stays null until it is assigned, since the constructor does not create it.
		/// </summary>
		[Ignore]
		public List<GroupUser> GroupUsers { get; set; }
	} // end of class
} // end of namespace
