/*
 * Client-side wrappers for the direct message endpoints, all scoped under users/{userID}. Each
 * method builds a resource path, may add query parameters or a JSON body, sends the request
 * through ChatAppApiClient.Execute and stores the deserialized payload in an ApiClientResponse.
 * Failures never escape: ApiClientException goes to ContextHelper, which keeps the server text for
 * 400 and 404, and any other exception is logged and turned into the generic failure. Several
 * methods share a path and differ only in the HTTP verb passed to Get_RestRequest, which decides
 * the operation.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context
{
    public static class DirectMessageContext
    {
        public static async Task<ApiClientResponse<List<DirectMessageThread>>> Get_DirectMessage_Threads(ChatAppApiClient pApiClient, Guid pUserID, bool pArchived = false)
        {
            var mReturnResponse = new ApiClientResponse<List<DirectMessageThread>>();
            var mResource = string.Format("users/{0}/directmessagethreads", pUserID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);
                // Always sent because pArchived has a default. bool.ToString gives "True" or
                // "False", so a call with the default yields ?archived=False.
                mRequest.AddQueryStringParameter("archived", pArchived.ToString());
                var mResponse = await pApiClient.Execute<List<DirectMessageThread>>(mRequest);

                // The implicit conversion wraps the list in ResponseData. A JSON null reply leaves
                // Value null while Success stays true.
                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                // ContextHelper uses the method name and type only for its log message on
                // unexpected status codes.
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Get_DirectMessage_Threads", typeof(DirectMessageContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Get_DirectMessage_Threads (DirectMessageContext.cs)", typeof(DirectMessageContext));
                // Reached for a 500, a null response, a network failure or a JSON error; Data ends
                // up null and Success false.
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<DirectMessageThread>> Get_DirectMessage_Thread(ChatAppApiClient pApiClient, Guid pUserID, Guid pDirectMessageThreadID, Guid? pPageKey = null, int? pMessageCount = null)
        {
            var mReturnResponse = new ApiClientResponse<DirectMessageThread>();
            var mResource = string.Format("users/{0}/directmessagethreads/{1}", pUserID.ToString(), pDirectMessageThreadID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);
                // Paging parameters are added only when supplied, pagekey before messagecount.
                // With a count of 20 and a page key, the query becomes
                // pagekey={guid}&messagecount=20; with neither, the URL has no query.
                if (pPageKey != null)
                    mRequest.AddQueryStringParameter("pagekey", pPageKey.Value.ToString());

                if (pMessageCount != null)
                    mRequest.AddQueryStringParameter("messagecount", pMessageCount.Value.ToString());

                var mResponse = await pApiClient.Execute<DirectMessageThread>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Get_DirectMessage_Thread", typeof(DirectMessageContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Get_DirectMessage_Thread (DirectMessageContext.cs)", typeof(DirectMessageContext));
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }
        /// <summary>
        /// Uses the same directmessages path as Create_DirectMessage and Delete_DirectMessage, sent
        /// as a GET with a message ID, and the reply is still read as a DirectMessageThread.
        /// </summary>
        public static async Task<ApiClientResponse<DirectMessageThread>> Get_DirectMessage(ChatAppApiClient pApiClient, Guid pUserID, Guid pDirectMessageID)
        {
            var mReturnResponse = new ApiClientResponse<DirectMessageThread>();
            var mResource = string.Format("users/{0}/directmessages/{1}", pUserID.ToString(), pDirectMessageID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);
                var mResponse = await pApiClient.Execute<DirectMessageThread>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Get_DirectMessage", typeof(DirectMessageContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Get_DirectMessage (DirectMessageContext.cs)", typeof(DirectMessageContext));
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<DirectMessageTargetData>> Get_DirectMessage_Targets(ChatAppApiClient pApiClient, Guid pUserID, string pSearchTerm = null, Guid? pGroupID = null, Guid? pRoleID = null)
        {
            var mReturnResponse = new ApiClientResponse<DirectMessageTargetData>();
            var mResource = string.Format("users/{0}/directmessagetargets", pUserID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);
                // Each filter is sent only when supplied. The search term is URL-encoded by
                // AddQueryStringParameter, so "red team" becomes searchterm=red+team, and Guids go
                // in their default hyphenated form. An empty search term is still sent, because
                // only null is skipped.
                if (pSearchTerm != null) mRequest.AddQueryStringParameter("searchterm", pSearchTerm);
                if (pGroupID != null) mRequest.AddQueryStringParameter("groupid", pGroupID.Value.ToString());
                if (pRoleID != null) mRequest.AddQueryStringParameter("roleid", pRoleID.Value.ToString());
                var mResponse = await pApiClient.Execute<DirectMessageTargetData>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Get_DirectMessage_Targets", typeof(DirectMessageContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Get_DirectMessage_Thread (DirectMessageContext.cs)", typeof(DirectMessageContext));
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }

        /// <summary>
        /// Takes only the user ID and sends no query or body; the reply is deserialized into
        /// DirectMessageTargetGroupRoleData.
        /// </summary>
        public static async Task<ApiClientResponse<DirectMessageTargetGroupRoleData>> Get_DirectMessage_Targets_GroupsAndRoles(ChatAppApiClient pApiClient, Guid pUserID)
        {
            var mReturnResponse = new ApiClientResponse<DirectMessageTargetGroupRoleData>();
            var mResource = string.Format("users/{0}/directmessagetargetgrouproles", pUserID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Get);
                var mResponse = await pApiClient.Execute<DirectMessageTargetGroupRoleData>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Get_DirectMessage_Targets_GroupsAndRoles", typeof(DirectMessageContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Get_DirectMessage_Targets_GroupsAndRoles (DirectMessageContext.cs)", typeof(DirectMessageContext));
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<DirectMessageThread>> Create_DirectMessage(ChatAppApiClient pApiClient, Guid pUserID, Guid pDirectMessageThreadID, Message pDirectMessage)
        {
            var mReturnResponse = new ApiClientResponse<DirectMessageThread>();
            // The second Guid is a thread ID on the directmessages path, which is the same path
            // Get_DirectMessage uses for a message ID.
            var mResource = string.Format("users/{0}/directmessages/{1}", pUserID.ToString(), pDirectMessageThreadID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Post);
                // The Message object is serialized to JSON as the request body, and the reply is
                // deserialized as a DirectMessageThread.
                mRequest.AddBody(pDirectMessage);
                var mResponse = await pApiClient.Execute<DirectMessageThread>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Create_DirectMessage", typeof(DirectMessageContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Create_DirectMessage (DirectMessageContext.cs)", typeof(DirectMessageContext));
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<DirectMessageThread>> Create_DirectMessageThread(ChatAppApiClient pApiClient, Guid pUserID, List<Guid> pUserIDs)
        {
            var mReturnResponse = new ApiClientResponse<DirectMessageThread>();
            // Uses the same path as Get_DirectMessage_Threads; the POST verb together with the
            // body makes this a different operation from that GET.
            var mResource = string.Format("users/{0}/directmessagethreads", pUserID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Post);
                // The list serializes as a JSON array of Guid strings; an empty list becomes []
                // and a null list becomes null.
                mRequest.AddBody(pUserIDs);
                var mResponse = await pApiClient.Execute<DirectMessageThread>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Create_DirectMessageThread", typeof(DirectMessageContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Create_DirectMessageThread (DirectMessageContext.cs)", typeof(DirectMessageContext));
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<DirectMessageThread>> Delete_DirectMessage(ChatAppApiClient pApiClient, Guid pUserID, Guid pDirectMessageThreadID)
        {
            var mReturnResponse = new ApiClientResponse<DirectMessageThread>();
            // Sends a DELETE on the same directmessages path used by Get_DirectMessage and
            // Create_DirectMessage, with no body.
            var mResource = string.Format("users/{0}/directmessages/{1}", pUserID.ToString(), pDirectMessageThreadID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Delete);
                var mResponse = await pApiClient.Execute<DirectMessageThread>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Delete_DirectMessage", typeof(DirectMessageContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Delete_DirectMessage (DirectMessageContext.cs)", typeof(DirectMessageContext));
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<Boolean>> Update_DirectMessageThread_MarkAllMessagesRead(ChatAppApiClient pApiClient, Guid pUserID, Guid pDirectMessageThreadID)
        {
            var mReturnResponse = new ApiClientResponse<Boolean>();
            var mResource = string.Format("users/{0}/directmessagethreads/{1}/read", pUserID.ToString(), pDirectMessageThreadID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Post);
                // Sends a POST with no body to the thread's read sub-resource, and the reply is
                // read as a Boolean.
                var mResponse = await pApiClient.Execute<Boolean>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Update_DirectMessageThread_MarkAllMessagesRead", typeof(DirectMessageContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Update_DirectMessageThread_MarkAllMessagesRead (DirectMessageContext.cs)", typeof(DirectMessageContext));
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<Boolean>> Update_DirectMessageThread_Archive(ChatAppApiClient pApiClient, Guid pUserID, Guid pDirectMessageThreadID)
        {
            var mReturnResponse = new ApiClientResponse<Boolean>();
            var mResource = string.Format("users/{0}/directmessagethreads/{1}/archive", pUserID.ToString(), pDirectMessageThreadID.ToString());

            try
            {
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Post);
                // Works like the mark-read call: a POST without a body to the archive
                // sub-resource, with a Boolean reply.
                var mResponse = await pApiClient.Execute<Boolean>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Update_DirectMessageThread_Archive", typeof(DirectMessageContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Update_DirectMessageThread_Archive (DirectMessageContext.cs)", typeof(DirectMessageContext));
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }

        public static async Task<ApiClientResponse<DirectMessageThread>> Update_DirectMessageThread_Users(ChatAppApiClient pApiClient, Guid pUserID, Guid pDirectMessageThreadID, List<Guid> pThreadUserIDs)
        {
            var mReturnResponse = new ApiClientResponse<DirectMessageThread>();
            var mResource = string.Format("users/{0}/directmessagethreads/{1}/users", pUserID.ToString(), pDirectMessageThreadID.ToString());

            try
            {
                // Uses PUT rather than POST and sends the full list of user Guids as the JSON
                // body; the reply is the thread deserialized from JSON.
                var mRequest = ChatAppApiClient.Get_RestRequest(mResource, HttpMethod.Put);
                mRequest.AddBody(pThreadUserIDs);
                var mResponse = await pApiClient.Execute<DirectMessageThread>(mRequest);

                mReturnResponse.Data = mResponse;
            }
            catch (ApiClientException ex)
            {
                ContextHelper.HandleApiClientException(ex, ref mReturnResponse, "Update_DirectMessageThread_Users", typeof(DirectMessageContext));
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Unexpected Error in Update_DirectMessageThread_Users (DirectMessageContext.cs)", typeof(DirectMessageContext));
                // As in every method here, the failure is logged and then recorded with the
                // generic message instead of being rethrown.
                mReturnResponse.HandleException(ex);
            }

            return mReturnResponse;
        }
    }
}
