using System.Collections.Generic;

namespace ChatApp.CrossPlatform.Shared
{
	/// <summary>
	/// Wrapper class to return a summary of targetable group and roles
	/// </summary>
	public class DirectMessageTargetGroupRoleData
    {
		/// <summary>
		/// Both lists start empty rather than null.
		/// </summary>
		public DirectMessageTargetGroupRoleData()
		{
			TargetableLocations = new List<Group>();
			TargetableRoles = new List<UserRoleSummary>();
		}

		public List<Group> TargetableLocations { get; set; }

		public List<UserRoleSummary> TargetableRoles { get; set; }
	}
}
