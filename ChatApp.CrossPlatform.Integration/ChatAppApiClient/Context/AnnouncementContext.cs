/*
 * Wraps the announcement endpoints. Each method builds its resource path from a Guid, sends the
 * request through the given client and returns an ApiClientResponse instead of throwing.
 * ApiClientException goes to ContextHelper, which keeps the server text for 400 and 404. Any other
 * exception, including a 500 or a JSON error, is logged and replaced by the generic failure
 * message.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context
{
    public static class AnnouncementContext
    {
        public static async Task<ApiClientResponse<List<Announcement>>> Get_User_Announcements(ChatAppApiClient pApiClient, Guid pUserID)
        {
            var mReturnResponse = new ApiClientResponse<List<Announcement>>();
            var mResource = string.Format("users/{0}/announcements", pUserID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);
                var mResponse = await pApiClient.Execute<List<Announcement>>(mRequest);

                // The deserialized list converts implicitly into ResponseData, and Success keeps
                // its default of true.
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                // ApiClientException is caught first; the general catch below handles every other
                // exception type.
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Get_User_Announcements", typeof(AnnouncementContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Get_User_Announcements (AnnouncementContext.cs)", typeof(AnnouncementContext));
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<bool>> Update_Announcements_Read(ChatAppApiClient pApiClient, Guid pAnnouncementID)
        {
            var mReturnResponse = new ApiClientResponse<bool>();
            var mResource = string.Format("announcements/{0}/read", pAnnouncementID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Post);
                // No body is sent, and the reply is deserialized as a JSON Boolean.
                var mResponse = await pApiClient.Execute<Boolean>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Update_Announcements_Read", typeof(AnnouncementContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Update_Announcements_Read (AnnouncementContext.cs)", typeof(AnnouncementContext));
                // Data is left null and Success false; the exception is logged just above with
                // this method's name.
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }
    }
}
