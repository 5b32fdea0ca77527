/*
 * Keeps the phone's copy of a tenant's announcements in step with the API and tells subscribers
 * when a refresh has run. Reads come straight from the local database, while each API call runs as
 * a job on the shared task queue with a client built from the caller's token. An unauthorized
 * reply raises the app-wide "Unauthorized" event and makes the call return false.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;

using ChatApp.CrossPlatform.Shared;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient;

using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;
using System.Net;

namespace ChatApp.CrossPlatform
{
	public class AnnouncementProcessor : BaseProcessor<AnnouncementProcessor>
	{
		/// <summary>
		/// Subscribers choose which event to hear; each refresh that gets past the unauthorized
		/// check raises exactly one of the two, picked by its pIsBroadcastedAnnouncement flag.
		/// </summary>
		public static readonly ProcessorEvent Event_Get_UserAnnouncements_API = new ProcessorEvent("Event_Get_UserAnnouncements_API");
		public static readonly ProcessorEvent Event_Get_Broadcasted_Announcement_API = new ProcessorEvent("Event_Get_Broadcasted_Announcement_API");

		public async Task<List<Announcement>> Get_UserAnnouncements(Guid pTenantID)
		{
			// An empty tenant gives null rather than an empty list, so callers must check for
			// null.
			if (pTenantID != Guid.Empty)
			{
				return await AnnouncementDbContext.Announcements(pTenantID);
			}

			return null;
		}

		public async Task<bool> Refresh_UserAnnouncements(Guid pUserID, string pCurrentUserToken, Guid pTenantID, bool pIsBroadcastedAnnouncement = false)
		{

			// If any argument is missing, the method returns false without queuing work or calling
			// the API.
			if (pUserID != Guid.Empty
				&& !String.IsNullOrEmpty(pCurrentUserToken)
				&& pTenantID != Guid.Empty)
			{
				return await base.TaskQueue.Enqueue_Async<Boolean>(async () =>
				{
					var mApiClient = new ChatAppApiClient(pCurrentUserToken);

					var mResponse = await AnnouncementContext.Get_User_Announcements(mApiClient, pUserID);

					// This is checked before Success, so an expired session skips the local sync
					// and publishes no refresh event.
					if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
					{
						App.Instance.PublishGlobalEvent("Unauthorized");
						return false;
					}

					if (mResponse.Success)
					{
						//Check that there are any remote data to sync
						if (mResponse.Data != null && mResponse.Data.Value != null)
						{
							// The delete and insert run on the single-slot ReplaceQueue, so
							// another refresh or a list read cannot interleave with this replace.
							await ReplaceQueue.Enqueue(async () =>
							{
								//API returned data successfully
								//Clear local DB everytime you refresh data from the API, this ensures there are no stale data
								bool mPhoneDbAnnouncementsDeleted = await AnnouncementDbContext.DeleteAnnouncements(pTenantID);

								if (mPhoneDbAnnouncementsDeleted)
								{
									//Once you've deleted outdated local data, safely recreate the Announcements locally
									await AnnouncementDbContext.InsertAnnouncements(mResponse.Data.Value, pTenantID);
								}
							});
						}
					}

					if (pIsBroadcastedAnnouncement)
						base.PublishEvent(Event_Get_Broadcasted_Announcement_API);
					else base.PublishEvent(Event_Get_UserAnnouncements_API);

					return true;
				});
			}

			return false;
		}

		public async Task<bool> Update_AnnouncementRead(Guid pAnnouncementID, string pCurrentUserToken)
		{
			if (pAnnouncementID != Guid.Empty
				&& !String.IsNullOrEmpty(pCurrentUserToken))
			{
				return await base.TaskQueue.Enqueue_Async<Boolean>(async () =>
				{
					var mApiClient = new ChatAppApiClient(pCurrentUserToken);

					var mResponse = await AnnouncementContext.Update_Announcements_Read(mApiClient, pAnnouncementID);

					if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
					{
						App.Instance.PublishGlobalEvent("Unauthorized");
						return false;
					}

					// The local row is marked read only after the server accepts the change.
					if (mResponse.Success)
					{
						await AnnouncementDbContext.UpdateAnnouncementRead(pAnnouncementID);
					}

					return true;
				});
			}

			return false;
		}
	}
}
