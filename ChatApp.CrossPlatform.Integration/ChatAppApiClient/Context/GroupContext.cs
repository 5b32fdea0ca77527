/*
 * Wraps three read-only group endpoints of the chat API: the groups a user belongs to, a single
 * group, and a group's members. Each method formats a resource path from a Guid and gets a GET
 * request from ChatAppApiClient. It then awaits pApiClient.Execute for the typed payload and
 * stores it in a new ApiClientResponse. The class is static and holds no fields, so calls are
 * independent and can run in any order. Errors raised while building or executing the request are
 * caught and recorded on the returned response instead of reaching the caller.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context
{
    public static class GroupContext
    {
        #region GET METHODS
        public static async Task<ApiClientResponse<System.Collections.Generic.List<Group>>> Get_User_Groups(ChatAppApiClient pApiClient, Guid pUserID)
        {
            ApiClientResponse<System.Collections.Generic.List<Group>> mReturnResponse = new ApiClientResponse<System.Collections.Generic.List<Group>>();
            // Guid.ToString() gives the 36-character hyphenated form, and a Guid is a value type
            // that cannot be null, so the path always has its id segment between users/ and
            // /groups.
            string mResource = string.Format("users/{0}/groups", pUserID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);

                var mResponse = await pApiClient.Execute<System.Collections.Generic.List<Group>>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                // API-level failures go to the shared helper along with the method name and owning
                // type. The response is passed by ref, so the helper may replace the instance that
                // is returned below, and Data stays unassigned on this path.
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Get_User_Groups", typeof(GroupContext));
            }
            catch (Exception mException)
            {
                // Any other exception is logged as unexpected and recorded on the response. This
                // clause must stay after the ApiClientException one, because C# rejects a catch
                // that follows a clause for its base type.
                Logging.LogException(mException, "Unexpected Error in Get_User_Groups (GroupContext.cs)", typeof(GroupContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<Group>> Get_Group(ChatAppApiClient pApiClient, Guid pGroupID)
        {
            ApiClientResponse<Group> mReturnResponse = new ApiClientResponse<Group>();
            // Path groups/{groupId}. The same id also scopes Get_Group_Users below.
            string mResource = string.Format("groups/{0}", pGroupID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);

                var mResponse = await pApiClient.Execute<Group>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Get_Group", typeof(GroupContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Get_Group (GroupContext.cs)", typeof(GroupContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<System.Collections.Generic.List<GroupUser>>> Get_Group_Users(ChatAppApiClient pApiClient, Guid pGroupID)
        {
            ApiClientResponse<System.Collections.Generic.List<GroupUser>> mReturnResponse = new ApiClientResponse<System.Collections.Generic.List<GroupUser>>();
            // Path groups/{groupId}/users. The reply is read as a list of GroupUser entries, not
            // of User.
            string mResource = string.Format("groups/{0}/users", pGroupID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);

                var mResponse = await pApiClient.Execute<System.Collections.Generic.List<GroupUser>>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Get_Group_Users", typeof(GroupContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Get_Group_Users (GroupContext.cs)", typeof(GroupContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }
        #endregion
    }
}
