/*
 * Fetches one tenant by id from the chat API with a GET request and returns it in an
 * ApiClientResponse. Any exception is caught and either handed to ContextHelper or logged, then
 * recorded on the response instead of being thrown.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context
{
    public static class TenantContext
    {
        #region GET METHODS
        public static async Task<ApiClientResponse<Tenant>> Get_Tenant(ChatAppApiClient pApiClient, Guid pTenantID)
        {
            ApiClientResponse<Tenant> mReturnResponse = new ApiClientResponse<Tenant>();
            // The path uses the singular segment tenant, unlike the plural users, groups and
            // topics paths used by the other contexts here.
            string mResource = string.Format("tenant/{0}", pTenantID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);

                var mResponse = await pApiClient.Execute<Tenant>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Get_Tenant", typeof(TenantContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Get_Tenant (TenantContext.cs)", typeof(TenantContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }
        #endregion
    }
}
