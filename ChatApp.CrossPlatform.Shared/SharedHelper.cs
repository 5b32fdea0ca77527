/*
 * Static helpers that build the device record for login, mask login credentials for display, and
 * turn numeric push-notification and group-type codes and direct-message read counts into display
 * text. The methods keep no shared state; GetUserDevice reads device details from the DeviceInfo
 * plugin and the stored push handle from Settings.DeviceToken.
 */
using System;
using System.Linq;
using Plugin.Settings;
using System.Security.Cryptography;
using Plugin.DeviceInfo;

using Xamarin.Forms;


namespace ChatApp.CrossPlatform.Shared
{
	public class SharedHelper
	{
		public const int DEFAULT_MESSAGE_COUNT = 15;

		public static UserDevice GetUserDevice()
		{

			// Model and Id come from the DeviceInfo plugin; the platform enum is stored as its
			// integer value.
			UserDevice deviceInfo = new UserDevice
			{ 
				DeviceName = CrossDeviceInfo.Current.Model,

				DeviceToken = CrossDeviceInfo.Current.Id,

				DevicePNSHandle = Settings.DeviceToken,
				DevicePlatform =  (int)CrossDeviceInfo.Current.Platform,
			};

			// With no stored push handle, the device Id stands in as the handle, so the request is
			// never sent with an empty one.
			if(string.IsNullOrEmpty(deviceInfo.DevicePNSHandle))
				 deviceInfo.DevicePNSHandle = CrossDeviceInfo.Current.Id.Replace("-","");//NOTE: hyphens not allowed in ChtAppPublic
		
 
			return deviceInfo;
			
	
		}

		/// <summary>
		/// Only when the length exceeds 2 and the flag is exactly true are two characters kept,
		/// e.g. "abcd" gives "ab**"; otherwise every character is masked, so "ab" gives "**". A
		/// null credential throws on Length.
		/// </summary>
		public static string GetMaskedValueOfLoginCredential(string pLoginCredential, bool? pAllowTwoCharsToShow = false)
		{
			string maskedCredential = string.Empty;
			string asterisks = string.Empty;

			if (pLoginCredential.Length > 2 && pAllowTwoCharsToShow == true)
			{
				string firstCharacter = pLoginCredential.Substring(0, 2);
				int charactersLeftToMask = pLoginCredential.Substring(2).Length;

				for (int i = 0; i < charactersLeftToMask; i++)
				{
					asterisks += "*";
				}
				maskedCredential = firstCharacter + asterisks;
			}
			else
			{
				for (int i = 0; i < pLoginCredential.Length; i++)
				{
					asterisks += "*";
				}
				maskedCredential = asterisks;
			}
			return maskedCredential;
		}

		/// <summary>
		/// Three outcomes: non-numeric keys return null, "1" or "2" return a tag, and other numbers
		/// such as "5" throw.
		/// </summary>
		public static string GetPushNotificationTypeName(string pKey)
		{
			string notificationTag = string.Empty;

			int pushTypeResult;
			bool parseSuccess = int.TryParse(pKey, out pushTypeResult);

			if (parseSuccess)
			{
				switch (pushTypeResult)
				{
					case (int)SharedEnumerations.PushNotificationType.NewAnnouncement:
						notificationTag = "ANNOUNCEMENT";
						break;
					case (int)SharedEnumerations.PushNotificationType.NewDirectMessage:
						notificationTag = "DIRECT_MESSAGE";
						break;
				}

				if (!string.IsNullOrEmpty(notificationTag))
				{
					return notificationTag;
				}
				else
				{
					throw new ArgumentOutOfRangeException("pKey"); //NOTE: log and report
				}

			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Unknown codes fall through to the default and return an empty string, e.g. 7 gives "".
		/// </summary>
		public static string GetGroupTypeText(int pGroupType)
		{
			string typeText = string.Empty;

			switch (pGroupType)
			{
				case (int)SharedEnumerations.GroupType.Custom:
					typeText = SharedEnumerations.GroupType.Custom.ToString();
					break;
				case (int)SharedEnumerations.GroupType.Location:
					typeText = SharedEnumerations.GroupType.Location.ToString();
					break;
				case (int)SharedEnumerations.GroupType.District:
					typeText = SharedEnumerations.GroupType.District.ToString();
					break;
				case (int)SharedEnumerations.GroupType.Department:
					typeText = SharedEnumerations.GroupType.Department.ToString();
					break;
				case (int)SharedEnumerations.GroupType.Region:
					typeText = SharedEnumerations.GroupType.Region.ToString();
					break;
				default:
					break;
			}

			return typeText;
		}

		public static AlertModel GetAlertSessionEnded()
		{
			return new AlertModel
			{
				AlertTitle = "Session Ended",
				AlertMessage = "Your session has been ended from another device.",
				AlertCancelButtonText = "OK",
			};
		}

		/// <summary>
		/// Text appears only for the sender's own message once someone has read it, e.g. 3 readers
		/// but not all gives "(Read by 3)".
		/// </summary>
		public static string GetMessageStatusText(Guid pCurrentUserID, DirectMessage pDirectMessage)
		{
			string displayText = string.Empty;


			//if the message was sent by the logged in User AND some others have read it
			if (pDirectMessage.ReadByOtherUsersCount != 0 && pDirectMessage.CreatedByUserID == pCurrentUserID)
			{
				displayText = pDirectMessage.ReadByOtherUsersAll ? "(Read)" : "(Read by " + pDirectMessage.ReadByOtherUsersCount + ")";
			}
			return displayText;
		}

	}
}
