/*
 * Keeps the local topic and topic-message cache in step with the server for group topic lists,
 * broadcasts, paging, pinning, archiving, read state and deletes. Server-facing methods run on
 * TaskQueue, and each builds a fresh API client from the caller's token. Most of them handle an
 * Unauthorized status by raising the app-wide "Unauthorized" event and returning false, and any
 * cache change they make happens only on a successful reply. Several return true after any
 * non-Unauthorized reply, so true means the call finished, not that it succeeded. Insert_Topic,
 * Delete_Topic and Get_TopicMessage_ID work on the cache alone.
 */
using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;
using ChatApp.CrossPlatform.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform
{
    public class TopicProcessor : BaseProcessor<TopicProcessor>
    {
        /// <summary>
        /// Raised after Refresh_GroupTopics finishes without an Unauthorized reply, whether or not
        /// the download succeeded.
        /// </summary>
        public static readonly ProcessorEvent Event_Get_GroupTopics_API = new ProcessorEvent("Event_Get_GroupTopics_API");
        /// <summary>
        /// Raised by Get_Broadcasted_Topic_Message_API under the same rule, including when the
        /// reply held no messages.
        /// </summary>
        public static readonly ProcessorEvent Event_Get_Broadcasted_TopicMessage_API = new ProcessorEvent("Event_Get_Broadcasted_TopicMessage_API");
        /// <summary>
        /// Raised by Get_Broadcasted_Topic_API under the same rule, whether or not anything was
        /// inserted.
        /// </summary>
        public static readonly ProcessorEvent Event_Get_Broadcasted_Topic_API = new ProcessorEvent("Event_Get_Broadcasted_Topic_API");

        #region Get

        /// <summary>
        /// Reads cached topics for a group of a tenant; archived and active topics are separate sets
        /// selected by pIsArchived.
        /// </summary>
        public async Task<List<Topic>> Get_GroupTopics(Guid pGroupID, Guid pTenantID, bool pIsArchived = false)
        {
            // Only the tenant is checked; pGroupID reaches the query as given, even when empty.
            // The read shares ReplaceQueue with the rewrite in Refresh_GroupTopics.
            if (pTenantID != Guid.Empty)
            {
                return await ReplaceQueue.Enqueue_Async(() => TopicDbContext.Topics(pGroupID, pTenantID, pIsArchived));
            }
            return null;
        }

        #endregion

        #region Refresh

        public async Task<bool> Refresh_GroupTopics(Guid pGroupID, string pCurrentUserToken, Guid pTenantID, bool pIsArchived = false)
        {
            // Both IDs must be non-empty here, unlike Get_GroupTopics, which checks only the
            // tenant.
            if (pGroupID != Guid.Empty && pTenantID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    //Download group topics
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<List<Topic>> mResponse = await TopicContext.Get_Group_Topics(mApiClient, pGroupID, pIsArchived);

                    //Check for unauthorized access
                    if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    if (mResponse.Success)
                    {
                        // DeleteTopics gets the same group, tenant and archive flag the download
                        // used, while InsertTopics is given only the tenant and the downloaded
                        // list.
                        await ReplaceQueue.Enqueue(async () =>
                        {
                            //Clear table
                            bool mPhoneDbTopicsCleared = await TopicDbContext.DeleteTopics(pGroupID, pTenantID, pIsArchived);

                            //Save retrieved topic & message to phone db
                            if (mPhoneDbTopicsCleared)
                            {
                                // Inserted only after DeleteTopics reports true; otherwise the
                                // downloaded topics are dropped.
                                await TopicDbContext.InsertTopics(mResponse.Data.Value, pTenantID);
                            }
                        });
                    }

                    //Signal download completion
                    PublishEvent(Event_Get_GroupTopics_API);

                    return true;
                });
            }
            return false;
        }

        /// <summary>
        /// pPageKey tells the server which page to return, and the new key comes from the reply's
        /// PagingData. Example: a reply with 20 messages and PageKey K stores K on the cached
        /// topic, inserts the 20 messages and returns the topic with LastPageRetrieved set to K. A
        /// failed reply, or one with no messages, returns null and leaves the cache untouched. An
        /// Unauthorized status gets no special handling.
        /// </summary>
        public async Task<Topic> Load_EarlierTopicMesssages(Guid pGroupID, Guid pTopicID, string pCurrentUserToken, Guid pTenantID, Guid pPageKey)
        {
            if (pGroupID != Guid.Empty && pTopicID != Guid.Empty && pTenantID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    //Download group topic
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<Topic> mResponse = await TopicContext.Get_Group_Topic(mApiClient, pGroupID, pTopicID, pPageKey);

                    if (mResponse.Success)
                    {
                        //Save retrieved topic & message to phone db
                        if ((mResponse.Data != null) && (mResponse.Data.Value.TopicMessages != null) && (mResponse.Data.Value.TopicMessages.Any()))
                        {
                            // A missing PagingData yields a null key, and that null is still
                            // written to the topic's paging data.
                            Guid? mNewPageKey = mResponse.Data.Value.PagingData == null ? new Guid?() : mResponse.Data.Value.PagingData.PageKey;
                            // Both cache writes finish before the topic is returned.
                            await TopicDbContext.UpdateTopicPagingData(pTopicID, mNewPageKey);
                            await TopicDbContext.InsertTopicMessages(mResponse.Data.Value.TopicMessages.ToList());
                            // Set on the returned object so the caller sees the same key that was
                            // just cached.
                            mResponse.Data.Value.LastPageRetrieved = mNewPageKey;
                            return mResponse.Data.Value; //return to pagewithmessages so it can display new messages
                        }
                    }
                    return null;
                });
            }
            return null;
        }

        /// <summary>
        /// Fetches one pushed message wrapped in its topic. Only the message ID is checked; pUserID
        /// goes to the server as given.
        /// </summary>
        public async Task<bool> Get_Broadcasted_Topic_Message_API(Guid pTopicMessageID, Guid pUserID, string pCurrentUserToken)
        {
            if (pTopicMessageID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    //Download topic message
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<Topic> mResponse = await TopicContext.Get_TopicMessage(mApiClient, pUserID, pTopicMessageID);

                    //Check for unauthorized access
                    if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    if (mResponse.Success)
                    {
                        //Save retrieved topic & message to phone db
                        if ((mResponse.Data != null) && (mResponse.Data.Value != null) && (mResponse.Data.Value.TopicMessages.Any()))
                        {
                            await TopicDbContext.InsertTopicMessages(mResponse.Data.Value.TopicMessages);
                            // Called once per download, after the messages are inserted, however
                            // many messages the topic carried.
                            await TopicDbContext.IncrementUnreadMessageCount(mResponse.Data.Value.TopicID);
                        }
                    }

                    // Published for any non-Unauthorized reply, including a failed one, so
                    // listeners re-read the cache even when nothing new was stored.
                    PublishEvent(Event_Get_Broadcasted_TopicMessage_API);
                    return true;
                });
            }
            return false;
        }

        /// <summary>
        /// Marks the topic read on the server, and in the cache if that succeeds, before querying,
        /// so a successful mark is already reflected in the rows read back. The mark's result is
        /// ignored, so the local query still runs after an Unauthorized or failed reply. The date
        /// parameter may be null and goes straight to the query with pUserID.
        /// </summary>
        public async Task<List<TopicMessage>> Get_Topic_Message_For_Display_After_Broadcast_API(Guid pTopicID, DateTime? pLastMessageInThisTopicMessageCreatedOnDate, Guid pUserID, string pCurrentUserToken)
        {
            if (pTopicID != Guid.Empty)
            {
                await Update_Topic_MarkAllMessagesRead(pTopicID, pCurrentUserToken);
                return await TopicDbContext.Get_TopicMessages_ForDisplay_AfterBroadcast(pTopicID, pLastMessageInThisTopicMessageCreatedOnDate, pUserID);
            }
            return null;
        }

        /// <summary>
        /// Fetches one topic without a page key and inserts it into the cache under pTenantID. All
        /// three IDs must be non-empty.
        /// </summary>
        public async Task<bool> Get_Broadcasted_Topic_API(Guid pGroupID, Guid pTopicID, Guid pTenantID, string pCurrentUserToken)
        {
            if (pGroupID != Guid.Empty && pTopicID != Guid.Empty && pTenantID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    //Download group topic
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<Topic> mResponse = await TopicContext.Get_Group_Topic(mApiClient, pGroupID, pTopicID);

                    //Check for unauthorized access
                    if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    if (mResponse.Success)
                    {
                        //Save retrieved topic & message to phone db
                        if ((mResponse.Data != null) && (mResponse.Data.Value != null))
                        {
                            // InsertTopic's result is not checked; the event below is published
                            // either way.
                            await TopicDbContext.InsertTopic(mResponse.Data.Value, pTenantID);
                        }
                    }

                    //Signal download completion
                    PublishEvent(Event_Get_Broadcasted_Topic_API);

                    return true;
                });
            }
            return false;
        }

        /// <summary>
        /// Local lookup only: finds a cached message's ID from its topic, author and creation time,
        /// and returns null when either ID is empty.
        /// </summary>
        public async Task<Guid?> Get_TopicMessage_ID(Guid pTopicID, Guid pUserID, DateTime pCreatedOn)
        {
            if (pTopicID != Guid.Empty && pUserID != Guid.Empty)
            {
                return await TopicDbContext.Get_TopicMessage_ID(pTopicID, pUserID, pCreatedOn);
            }
            return null;
        }

        #endregion

        #region Create

        /// <summary>
        /// Creates the topic on the server and returns the server's copy, or null on any failure.
        /// Nothing is written to the cache here; Insert_Topic can store the result.
        /// </summary>
        public async Task<Topic> Create_Topic(Guid pGroupID, Topic pTopic, Guid pUserID, string pCurrentUserToken)
        {
            if (pGroupID != Guid.Empty && pTopic != null)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<Topic> mResponse = await TopicContext.Create_Topic(mApiClient, pGroupID, pTopic);
                    if (mResponse.Success)
                    {
                        if (mResponse.Data != null) return mResponse.Data.Value;
                    }
                    return null;
                });
            }
            return null;
        }

        /// <summary>
        /// Cache-only insert. A null topic or an empty tenant returns false without writing.
        /// </summary>
        public async Task<bool> Insert_Topic(Topic pTopic, Guid pTenantID)
        {
            if (pTopic != null && pTenantID != Guid.Empty)
            {
                return await TopicDbContext.InsertTopic(pTopic, pTenantID);
            }
            return false;
        }

        #endregion

        #region Update 

        /// <summary>
        /// Sends the pin request to the server only. The cache is not touched, and any
        /// non-Unauthorized reply, successful or not, returns true.
        /// </summary>
        public async Task<bool> Update_Topic_Pin(Guid pTopicID, string pCurrentUserToken)
        {
            if (pTopicID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<bool> mResponse = await TopicContext.Update_Topic_Pin(mApiClient, pTopicID);

                    //Check for unauthorized access
                    if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    return true;
                });
            }
            return false;
        }

        public async Task<bool> Update_Topic_MarkAllMessagesRead(Guid pTopicID, string pCurrentUserToken)
        {
            if (pTopicID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<bool> mResponse = await TopicContext.Update_Topic_MarkAllMessagesRead(mApiClient, pTopicID);

                    //Check for unauthorized access
                    if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    // Local read flags change only after the server accepts. A failed reply still
                    // returns true, so callers cannot tell it apart from success.
                    if (mResponse.Success)
                    {
                        await TopicDbContext.UpdateTopicMessagesRead(pTopicID);
                    }

                    return true;
                });
            }
            return false;
        }

        /// <summary>
        /// Like Update_Topic_Pin, this is server-only and returns true for any non-Unauthorized
        /// reply; the cached topic is not updated here.
        /// </summary>
        public async Task<bool> Update_Topic_Archive(Guid pTopicID, string pCurrentUserToken)
        {
            if (pTopicID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<bool> mResponse = await TopicContext.Update_Topic_Archive(mApiClient, pTopicID);

                    //Check for unauthorized access
                    if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    return true;
                });
            }
            return false;
        }

        #endregion

        #region Delete 

        public async Task<bool> Delete_Topic_From_API(Guid pTopicID, string pCurrentUserToken)
        {
            if (pTopicID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<bool> mResponse = await TopicContext.Delete_Topic(mApiClient, pTopicID);

                    //Check for unauthorized access
                    if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    // The local copy is removed only when the server delete succeeds. The local
                    // result is ignored, and true is returned even if the server call failed.
                    if (mResponse.Success) await Delete_Topic(pTopicID);
                    return true;
                });
            }
            return false;
        }

        /// <summary>
        /// Cache-only delete, also used by Delete_Topic_From_API after a successful server delete.
        /// </summary>
        public async Task<bool> Delete_Topic(Guid pTopicID)
        {
            if (pTopicID != Guid.Empty)
            {
                return await TopicDbContext.DeleteTopic(pTopicID);
            }
            return false;
        }


        /// <summary>
        /// Unlike the other server calls here, this returns the server's Success flag, so false
        /// also covers a failed non-Unauthorized delete. The cache delete uses only the message ID;
        /// pTopicID serves the gate and the server call.
        /// </summary>
        public async Task<bool> Delete_TopicMessage(Guid pTopicID, Guid pMessageID, string pCurrentUserToken)
        {
            if (pTopicID != Guid.Empty && pMessageID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<bool> mResponse = await MessageContext.Delete_Message(mApiClient, pTopicID, pMessageID);

                    //Check for unauthorized access
                    if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    if (mResponse.Success)
                    {
                        await TopicDbContext.Delete_TopicMessage(pMessageID);
                    }

                    return mResponse.Success;
                });
            }
            return false;
        }

        #endregion
    }
}
