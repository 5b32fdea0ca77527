using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{ // NOTE: THIS CLASS IS ALL EXPLICITLY IMPLEMENTED IN SOME WAY, SO THAT ITS COMPATIBLE WITH SQLITE/JSONCONVERT
	public class User
	{
		public User()
		{
			// Permissions is ignored by SQLite, so a user loaded from the database comes back with
			// default, all-false permissions.
			this.Permissions = new UserPermissions();
		}

		//note: this is the ChatAppApp.API.UserID: TO BE DEPRECATED 1/29/2019
		[PrimaryKey]
		public Guid UserID { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public Guid TenantID { get; set; }
		public string TenantName { get; set; }
		public string RoleName { get; set; }
		[Ignore]
		public UserPermissions Permissions { get; set; }
		public string Id { get; set; }

		public int RoleAuthorityLevel { get; set; }

		/// <summary>
		/// A missing name part leaves a stray space, for example "Ann " when LastName is null.
		/// </summary>
		public string FullName { get => this.FirstName + " " + this.LastName; } //Note: nav-property not persisted


		public bool HasDirectMessageThread { get; set; }
		public Guid? DirectMessageThreadID { get; set; }
		public int DirectMessageTargetStatusID { get; set; }

		//NOTE: This is used ONLY for NewDirect Message UI.
		public bool IsSelectedForNewDirectMessage { get; set; }

		/// <summary>
		/// Green when the user is picked for a new direct message, white otherwise.
		/// </summary>
		[Ignore]
		public string ListViewBackgroundColor { get => this.IsSelectedForNewDirectMessage == true ? "#3BB778" : "#FFFFFF"; }

		//NOTE: this is to assist with routing a message from the dashboard
		[Ignore]
		public SharedEnumerations.ChatPage ChatPage { get; set; }
	}


	/// <summary>
	/// When TenantSelectionRequired is set, UserTenants lists the choices and the request is sent
	/// again with a TenantID.
	/// </summary>
	public class UserAuthenticationResponse
	{
		public AuthenticatedUser AuthenticatedUser { get; set; }
		public bool TenantSelectionRequired { get; set; }
		public List<Tenant> UserTenants { get; set; }
		public bool IsVersionError { get; set; }
	}


	public class AuthenticatedUser
	{
		//ChatApp.API.Publics.Models.AuthenticatedUser
		public Guid UserID { get; set; }// NOTE: this is the ChatAppApp.API.UserID: TO BE DEPRECATED 1/29/2019
		public string UserToken { get; set; }
		public DateTime TokenExpirationDate { get; set; }
		public Tenant Tenant { get; set; }
	}

	//NOTE: THIS CLASS IS ALL EXPLICITLY IMPLEMENTED IN SOME WAY, SO THAT ITS COMPATIBLE WITH SQLITE/JSONCONVERT
	public class UserAuthenticationRequest
	{
		public Guid? TenantID { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public UserDevice UserDevice { get; set; }

		public string ValidationErrors
		{
			get; private set;
		}


		/// <summary>
		/// Both messages can be collected at once; the username one ends in a newline so each shows
		/// on its own line.
		/// </summary>
		public bool IsValidLogin()
		{

			ValidationErrors = string.Empty;

			if (string.IsNullOrEmpty(Username))
			{
				ValidationErrors += "Please enter a Username\n";
			}


			if (string.IsNullOrEmpty(Password))
			{
				ValidationErrors += "Please enter a Password";
			}
			return (ValidationErrors == string.Empty);
		}
	}

	//NOTE: THIS CLASS IS ALL EXPLICITLY IMPLEMENTED IN SOME WAY, SO THAT ITS COMPATIBLE WITH SQLITE/JSONCONVERT
	public class UserDevice
	{
		//ChatApp.API.Shared.Models.UserDevice
		public string DeviceName { get; set; }//			ex: Android <Brand + Model>
		public string DeviceToken { get; set; }//			ex: Device Id
		public string DevicePNSHandle { get; set; }//		ex: Push Notification Id
		public int DevicePlatform { get; set; } //			ex: 1:Android, 2:IOS
	}


	//NOTE: THIS CLASS IS ALL EXPLICITLY IMPLEMENTED IN SOME WAY, SO THAT ITS COMPATIBLE WITH SQLITE/JSONCONVERT
	public class UserPermissions
	{

		//ChatApp.API.Shared.Models.UserPermissions
		public bool CanCreateTopics { get; set; }
		public bool CanPinTopics { get; set; }
		public bool CanArchiveTopics { get; set; }
		public bool CanDeleteTopics { get; set; }
		public bool CanDeleteMessages { get; set; }
		/// <summary>
		/// Compared against RoleAuthorityLevel to decide who may be sent a direct message.
		/// </summary>
		public int MiniumumAuthorityLevelToDirectMessage { get; set; }
	}

	//ChatApp.API.Shared.Models.UserRoleSummary
	public class UserRoleSummary
	{
		public Guid RoleID { get; set; }
		public string RoleName { get; set; }
		public int AuthorityLevel { get; set; }
	}
}
