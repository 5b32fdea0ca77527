/*
 * Fetches a single attachment by ID and reports the outcome in an ApiClientResponse, using the
 * same two-level catch as the other context classes.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context
{
    public static class AttachmentContext
    {
        public static async Task<ApiClientResponse<Attachment>> Get_Attachment(ChatAppApiClient pApiClient, Guid pAttachmentID)
        {
            var mReturnResponse = new ApiClientResponse<Attachment>();
            // The path segment is singular, giving attachment/{guid} with the Guid in its default
            // hyphenated form.
            var mResource = string.Format("attachment/{0}", pAttachmentID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);
                var mResponse = await pApiClient.Execute<Attachment>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Get_Attachment", typeof(AttachmentContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Get_Attachment (AttachmentContext.cs)", typeof(AttachmentContext));
                // Data is left null and Success false; the exception has already been logged with
                // this method's name.
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }
    }
}
