/*
 * Sends a topic's message operations to the chat API: fetching one message, posting a new one and
 * deleting one. Each method formats a path under topics/{topicId}/messages and gets an
 * HttpRequestMessage from ChatAppApiClient with the matching HTTP verb. It then awaits
 * pApiClient.Execute and puts the typed result into a new ApiClientResponse. The class keeps no
 * state of its own. Errors from building or running the request are caught and folded into the
 * returned response, so callers check that response instead of wrapping the call in try/catch.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context
{
    public static class MessageContext
    {
        #region GET METHODS
        public static async Task<ApiClientResponse<Message>> Get_Topic_Message(ChatAppApiClient pApiClient, Guid pTopicID, Guid pMessageID)
        {
            ApiClientResponse<Message> mReturnResponse = new ApiClientResponse<Message>();
            // Both ids go into the path, as topics/{topicId}/messages/{messageId}. Delete_Message
            // reuses exactly the same shape with a different verb.
            string mResource = string.Format("topics/{0}/messages/{1}", pTopicID.ToString(), pMessageID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);

                var mResponse = await pApiClient.Execute<Message>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Get_Topic_Message", typeof(DirectMessageContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Get_Topic_Message (MessageContext.cs)", typeof(DirectMessageContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }
        #endregion

        #region POST METHODS
        public static async Task<ApiClientResponse<Message>> Create_Message(ChatAppApiClient pApiClient, Guid pTopicID, Message pMessage)
        {
            ApiClientResponse<Message> mReturnResponse = new ApiClientResponse<Message>();
            string mResource = string.Format("topics/{0}/messages", pTopicID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Post);
                // The Message object is attached as the POST body before execution. The topic id
                // is supplied separately, in the path.
                mRequest.AddBody(pMessage);

                // Execute is typed to Message, so Data holds the message as the API returns it,
                // not the pMessage instance that was sent.
                var mResponse = await pApiClient.Execute<Message>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Create_Message", typeof(MessageContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Create_Message (MessageContext.cs)", typeof(MessageContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }
        #endregion

        #region DELETE METHODS
        public static async Task<ApiClientResponse<bool>> Delete_Message(ChatAppApiClient pApiClient, Guid pTopicID, Guid pMessageID)
        {
            ApiClientResponse<bool> mReturnResponse = new ApiClientResponse<bool>();
            // Same path as Get_Topic_Message. Only the DELETE verb distinguishes the two calls.
            string mResource = string.Format("topics/{0}/messages/{1}", pTopicID.ToString(), pMessageID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Delete);

                var mResponse = await pApiClient.Execute<bool>(mRequest);
                // Data is set only when Execute completes. On either catch path it is left as the
                // new response had it, so callers should check the response itself, not the bool
                // in Data alone.
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Delete_Message", typeof(MessageContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Delete_Message (MessageContext.cs)", typeof(MessageContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }
        #endregion
    }
}
