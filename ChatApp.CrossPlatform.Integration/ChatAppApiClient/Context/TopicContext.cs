/*
 * Groups the topic operations of the chat API: listing a group's topics, reading one topic with
 * optional message paging, reading a topic through a user's topic-message id, creating a topic,
 * and the pin, archive, mark-read and delete actions. Every method follows the same sequence:
 * format a resource path from Guids, obtain an HttpRequestMessage from ChatAppApiClient, and
 * optionally add query parameters or a body. It then awaits pApiClient.Execute and stores the
 * result in a new ApiClientResponse. The class is static with no shared fields, so each call
 * stands alone. ApiClientException goes to ContextHelper, and any other exception is logged and
 * recorded on the response.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context
{
    public static class TopicContext
    {
        #region GET METHODS
        public static async Task<ApiClientResponse<System.Collections.Generic.List<Topic>>> Get_Group_Topics(ChatAppApiClient pApiClient, Guid pGroupID, bool pArchived = false)
        {
            ApiClientResponse<System.Collections.Generic.List<Topic>> mReturnResponse = new ApiClientResponse<System.Collections.Generic.List<Topic>>();
            // The same groups/{groupId}/topics path serves this GET list and the POST in
            // Create_Topic.
            string mResource = string.Format("groups/{0}/topics", pGroupID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);
                // The flag is always sent, even at its default. bool.ToString() yields True or
                // False with a capital letter, so a call that omits pArchived sends
                // archived=False.
                mRequest.AddQueryStringParameter("archived", pArchived.ToString());

                var mResponse = await pApiClient.Execute<System.Collections.Generic.List<Topic>>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                // The response goes to the helper by ref, which lets it swap the instance returned
                // at the end of the method.
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Get_Group_Topics", typeof(TopicContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Get_Group_Topics (TopicContext.cs)", typeof(TopicContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<Topic>> Get_Group_Topic(ChatAppApiClient pApiClient, Guid pGroupID, Guid pTopicID, Guid? pPageKey = null, int? pMessageCount = null)
        {
            ApiClientResponse<Topic> mReturnResponse = new ApiClientResponse<Topic>();
            string mResource = string.Format("groups/{0}/topics/{1}", pGroupID.ToString(), pTopicID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);
                // The page key is added only when one is supplied. On a nullable that has a value,
                // ToString() returns the Guid's own string, so no wrapper text reaches the query.
                if (pPageKey.HasValue)
                    mRequest.AddQueryStringParameter("pagekey", pPageKey.ToString());
                // The lifted comparison is false for null, so the count is sent only when it is
                // positive. For example, 25 adds messagecount=25, while 0, -5 or null leave the
                // parameter out. The two optional parameters are independent of each other.
                if (pMessageCount.HasValue && pMessageCount > 0)
                    mRequest.AddQueryStringParameter("messagecount", pMessageCount.ToString());

                var mResponse = await pApiClient.Execute<Topic>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Get_Group_Topic", typeof(TopicContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Get_Group_Topic (TopicContext.cs)", typeof(TopicContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }
        
        public static async Task<ApiClientResponse<Topic>> Get_TopicMessage(ChatAppApiClient pApiClient, Guid pUserID, Guid pTopicMessageID)
        {
            ApiClientResponse<Topic> mReturnResponse = new ApiClientResponse<Topic>();
            // Although the method is named for a topic message, the lookup is scoped to a user, as
            // users/{userId}/topicmessages/{id}, and the reply is read as a whole Topic.
            string mResource = string.Format("users/{0}/topicmessages/{1}", pUserID.ToString(), pTopicMessageID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);

                var mResponse = await pApiClient.Execute<Topic>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Get_TopicMessage", typeof(TopicContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Get_TopicMessage (TopicContext.cs)", typeof(TopicContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }
        #endregion

        #region POST METHODS
        public static async Task<ApiClientResponse<Topic>> Create_Topic(ChatAppApiClient pApiClient, Guid pGroupID, Topic pTopic)
        {
            ApiClientResponse<Topic> mReturnResponse = new ApiClientResponse<Topic>();
            string mResource = string.Format("groups/{0}/topics", pGroupID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Post);
                // The Topic object becomes the POST body, and the target group is given only in
                // the path.
                mRequest.AddBody(pTopic);

                // Execute is typed to Topic, so Data receives the topic as the API returns it, not
                // the pTopic instance that was sent.
                var mResponse = await pApiClient.Execute<Topic>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Create_Topic", typeof(TopicContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Create_Topic (TopicContext.cs)", typeof(TopicContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<bool>> Update_Topic_Pin(ChatAppApiClient pApiClient, Guid pTopicID)
        {
            ApiClientResponse<bool> mReturnResponse = new ApiClientResponse<bool>();
            // Pin, archive and mark-read are all bodiless POSTs that take only the topic id, with
            // no group id. They differ only in the last path segment: pin, archive or read.
            string mResource = string.Format("topics/{0}/pin", pTopicID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Post);

                var mResponse = await pApiClient.Execute<bool>(mRequest);
                // The bool is the API's reply. It is never assigned when either catch clause runs.
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Update_Topic_Pin", typeof(TopicContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Update_Topic_Pin (TopicContext.cs)", typeof(TopicContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<bool>> Update_Topic_Archive(ChatAppApiClient pApiClient, Guid pTopicID)
        {
            ApiClientResponse<bool> mReturnResponse = new ApiClientResponse<bool>();
            // Posts to topics/{topicId}/archive with no body, so the topic is identified only by
            // the path.
            string mResource = string.Format("topics/{0}/archive", pTopicID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Post);

                var mResponse = await pApiClient.Execute<bool>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Update_Topic_Archive", typeof(TopicContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Update_Topic_Archive (TopicContext.cs)", typeof(TopicContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<bool>> Update_Topic_MarkAllMessagesRead(ChatAppApiClient pApiClient, Guid pTopicID)
        {
            ApiClientResponse<bool> mReturnResponse = new ApiClientResponse<bool>();
            // No user id is passed, so whose messages count as read is not decided in this method.
            string mResource = string.Format("topics/{0}/read", pTopicID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Post);

                var mResponse = await pApiClient.Execute<bool>(mRequest);
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Update_Topic_MarkAllMessagesRead", typeof(TopicContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Update_Topic_MarkAllMessagesRead (TopicContext.cs)", typeof(TopicContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }
        #endregion

        #region DELETE METHODS
        public static async Task<ApiClientResponse<bool>> Delete_Topic(ChatAppApiClient pApiClient, Guid pTopicID)
        {
            ApiClientResponse<bool> mReturnResponse = new ApiClientResponse<bool>();
            // The path carries an explicit delete segment in addition to the DELETE verb, unlike
            // Delete_Message, whose path ends at the message id.
            string mResource = string.Format("topics/{0}/delete", pTopicID.ToString());

            try
            {
                HttpRequestMessage mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Delete);

                var mResponse = await pApiClient.Execute<bool>(mRequest);
                // On success Data holds the API's bool. The ApiClientException clause comes before
                // the general one, as C# requires for a more specific catch type.
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException mException)
            {
                ContextHelper.HandleApiClientException(mException, ref mReturnResponse, "Delete_Topic", typeof(TopicContext));
            }
            catch (Exception mException)
            {
                Logging.LogException(mException, "Unexpected Error in Delete_Topic (TopicContext.cs)", typeof(TopicContext));
                mReturnResponse.HandleException(mException);
            }

            return mReturnResponse;
        }
        #endregion
    }
}
