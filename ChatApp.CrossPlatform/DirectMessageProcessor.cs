/*
 * Syncs direct-message data between the remote chat API and the local phone database. Most API
 * methods check their IDs, then run their work through TaskQueue.Enqueue_Async with a new
 * ChatAppApiClient built from the caller's token, write what the server returns through
 * DirectMessageDbContext, and may publish one of the static ProcessorEvents. An HTTP Unauthorized
 * status triggers the global "Unauthorized" event and returns false or null.
 * Get_DirectMessageThreads and Get_DirectMessageTargets read only local storage, so they return
 * server data only after the matching Refresh method has stored it. Sending a message creates it
 * on the server first, then stores a local copy under the ID the server assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChatApp.CrossPlatform.Integration;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;
using ChatApp.CrossPlatform.Shared;

namespace ChatApp.CrossPlatform
{
    public class DirectMessageProcessor : BaseProcessor<DirectMessageProcessor>
    {
        /// <summary>
        /// Published by Get_Broadcasted_Direct_Message_API after any response other than
        /// Unauthorized, including failed ones, so listeners cannot assume new data was stored.
        /// </summary>
        public static readonly ProcessorEvent Event_Get_Broadcasted_DirectMessage_API = new ProcessorEvent("Event_Get_Broadcasted_DirectMessage_API");
        /// <summary>
        /// Published by Refresh_DirectMessageThreads after the replace step, and also when the
        /// server call did not succeed.
        /// </summary>
        public static readonly ProcessorEvent Event_Get_DirectMessageThreads_API = new ProcessorEvent("Event_Get_DirectMessageThreads_API");
        /// <summary>
        /// Published only when old targets were cleared and the server's targets were inserted.
        /// </summary>
        public static readonly ProcessorEvent Event_Get_DirectMessageTargets_API = new ProcessorEvent("Event_Get_DirectMessageTargets_API");
        /// <summary>
        /// Published instead of the targets event when the server flags that a search term is
        /// needed; by then the cleared targets have not been replaced.
        /// </summary>
        public static readonly ProcessorEvent Event_DirectMessageTargets_SearchTermRequired = new ProcessorEvent("Event_DirectMessageTargets_SearchTermRequired");

        /// <summary>
        /// Local-only read. An empty tenant ID gives null rather than an empty list, so callers
        /// must handle both.
        /// </summary>
        public async Task<List<DirectMessageThread>> Get_DirectMessageThreads(Guid pTenantID, bool pIsArchived = false)
        {
            if (pTenantID != Guid.Empty)
            {
                return await DirectMessageDbContext.DirectMessageThreads(pTenantID, pIsArchived);
            }

            return null;
        }


        /// <summary>
        /// Replaces the cached threads for one tenant and archive state with the server's list.
        /// Returns false for an empty tenant ID or Unauthorized, and true otherwise, even when
        /// Success is false and nothing was replaced.
        /// </summary>
        public async Task<bool> Refresh_DirectMessageThreads(Guid pUserID, string pCurrentUserToken, Guid pTenantID, bool pIsArchived = false)
        {
            if (pTenantID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    // The client is built per call from the token passed in; no client is kept on
                    // the processor.
                    var mApiClient = new ChatAppApiClient(pCurrentUserToken);

                    ApiClientResponse<List<DirectMessageThread>> mResponse = await DirectMessageContext.Get_DirectMessage_Threads(mApiClient, pUserID, pIsArchived);

                    if (mResponse.HTTPStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    if (mResponse.Success)
                    {
                        // Delete and insert are passed to ReplaceQueue as one delegate, and that
                        // call is awaited before the event below is published.
                        await ReplaceQueue.Enqueue(async () =>
                        {
                            var mPhoneDbDirectMessagesCleared = await DirectMessageDbContext.DeleteDirectMessageThreads(pTenantID, pIsArchived);

                            // Insert runs only if the delete reported success. If the server
                            // returns zero threads, the delete still runs and nothing is inserted,
                            // so the cache ends empty for that tenant and archive flag.
                            if (mPhoneDbDirectMessagesCleared && mResponse.Data.Value != null && mResponse.Data.Value.Any())
                            {
                                await DirectMessageDbContext.InsertDirectMessageThreads(mResponse.Data.Value, pTenantID, pIsArchived);
                            }
                        });
                    }

                    PublishEvent(Event_Get_DirectMessageThreads_API);

                    return true;
                });
            }

            return false;
        }

        /// <summary>
        /// Fetches the page of a thread named by pPageKey, stores the next page key and the page's
        /// messages locally, and returns the thread. Returns null for an empty thread ID, a failed
        /// call, or a page with no messages.
        /// </summary>
        public async Task<DirectMessageThread> Load_EarlierDirectMesssages(Guid pUserID, Guid pDirectMessageThreadID, string pCurrentUserToken, Guid pPageKey)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    var mApiClient = new ChatAppApiClient(pCurrentUserToken);
                    ApiClientResponse<DirectMessageThread> mResponse = await DirectMessageContext.Get_DirectMessage_Thread(mApiClient, pUserID, pDirectMessageThreadID, pPageKey);

                    if (mResponse.Success)
                    {
                        // An empty or missing message list returns null without writing anything,
                        // so the stored paging data keeps its previous key.
                        if (mResponse.Data != null && mResponse.Data.Value.DirectMessages != null && mResponse.Data.Value.DirectMessages.Any())
                        {
                            // The key is null when the response has no PagingData, and that null
                            // is what gets stored and returned.
                            Guid? mNewPageKey = mResponse.Data?.Value.PagingData?.PageKey;

                            // Both writes finish before the thread is returned.
                            await DirectMessageDbContext.UpdateDirectMessageThreadPagingData(pDirectMessageThreadID, mNewPageKey);
                            await DirectMessageDbContext.InsertDirectMessages(mResponse.Data?.Value.DirectMessages.ToList());

                            //run code to display the messages
                            mResponse.Data.Value.LastPageRetrieved = mNewPageKey;
                            // LastPageRetrieved is set to the same key just written to the
                            // database, so the returned object and local storage agree.
                            return mResponse.Data.Value;
                        }
                        else
                        {
                            return null;
                        }
                    }

                    return null;
                });
            }

            return null;
        }

        /// <summary>
        /// Same request as Load_EarlierDirectMesssages, but the page key is optional and only the
        /// paging data is stored, not the messages. An Unauthorized response takes the same null
        /// path as any other failure here.
        /// </summary>
        public async Task<DirectMessageThread> Get_DirectMessage_Thread(Guid pUserID, Guid pDirectMessageThreadID, string pCurrentUserToken, Guid? pPageKey = null)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    var mApiClient = new ChatAppApiClient(pCurrentUserToken);
                    ApiClientResponse<DirectMessageThread> mResponse = await DirectMessageContext.Get_DirectMessage_Thread(mApiClient, pUserID, pDirectMessageThreadID, pPageKey);

                    if (mResponse.Success)
                    {
                        if (mResponse.Data != null && mResponse.Data.Value.DirectMessages != null && mResponse.Data.Value.DirectMessages.Any())
                        {
                            Guid? mNewPageKey = mResponse.Data?.Value.PagingData?.PageKey;

                            await DirectMessageDbContext.UpdateDirectMessageThreadPagingData(pDirectMessageThreadID, mNewPageKey);

                            //run code to display the messages
                            return mResponse.Data.Value;
                        }
                        else
                        {
                            return null;
                        }
                    }

                    return null;
                });
            }

            return null;
        }

        /// <summary>
        /// Handles a broadcast about one message. Returns false for empty IDs or Unauthorized,
        /// otherwise true after publishing the broadcast event.
        /// </summary>
        public async Task<bool> Get_Broadcasted_Direct_Message_API(Guid pUserID, Guid pDirectMessageID, Guid pDirectMessageThreadID, string pCurrentUserToken, Guid pTenantID)
        {
            if (pDirectMessageID != Guid.Empty && pDirectMessageThreadID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    // The local archive state picks the request. An archived thread is fetched
                    // whole with the default page key; otherwise only the single message is
                    // fetched. Both results come back as a DirectMessageThread.
                    bool DirectMessageThreadIsArchived = await DirectMessageDbContext.DirectMessageThreadIsArchived(pDirectMessageThreadID);

                    var mApiClient = new ChatAppApiClient(pCurrentUserToken);

                    ApiClientResponse<DirectMessageThread> mResponse = DirectMessageThreadIsArchived 
                        ? await DirectMessageContext.Get_DirectMessage_Thread(mApiClient, pUserID, pDirectMessageThreadID)
                        : await DirectMessageContext.Get_DirectMessage(mApiClient, pUserID, pDirectMessageID);

                    if (mResponse.HTTPStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    if (mResponse.Success)
                    {
                        if (mResponse.Data != null && mResponse.Data.Value != null)
                        {
                            // The existence check uses the thread ID from the response, not
                            // pDirectMessageThreadID.
                            bool mDirectMessageThreadCurrentlyExists = await DirectMessageDbContext.DirectMessageThreadExists(mResponse.Data.Value.DirectMessageThreadID);

                            // Example: a thread already stored locally that comes back with one
                            // message inserts only that message. An unknown thread, or a known
                            // thread returned without messages, goes to the else branch and is
                            // inserted whole with the tenant ID.
                            if (mDirectMessageThreadCurrentlyExists && mResponse.Data.Value.DirectMessages != null && mResponse.Data.Value.DirectMessages.Any())
                            {
                                await DirectMessageDbContext.InsertDirectMessages(mResponse.Data.Value.DirectMessages);
                            }
                            else
                            {
                                await DirectMessageDbContext.InsertDirectMessageThread(mResponse.Data.Value, pTenantID);
                            }
                        }
                    }

                    PublishEvent(Event_Get_Broadcasted_DirectMessage_API);

                    return true;
                });
            }

            return false;
        }


        /// <summary>
        /// Marks the thread read on the server first (and locally if that succeeds), then reads
        /// local messages created after the given date. The mark result is not checked, so the
        /// local read runs even when marking failed.
        /// </summary>
        public async Task<List<DirectMessage>> Get_Direct_Messages_For_Display_After_Broadcast_API(Guid pDirectMessageThreadID, DateTime? pLastMessageInThisDirectMessageCreatedOnDate, Guid pUserID, string pCurrentUserToken)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                await Update_DirectMessageThread_MarkAllMessagesRead(pDirectMessageThreadID, pUserID, pCurrentUserToken);

                // A null date is passed through unchanged; how it filters is up to the database
                // query.
                return await DirectMessageDbContext.Get_DirectMessages_ForDisplay_AfterBroadcast(pDirectMessageThreadID, pLastMessageInThisDirectMessageCreatedOnDate, pUserID);
            }

            return null;
        }


        /// <summary>
        /// Local-only read; an empty tenant ID gives null.
        /// </summary>
        public async Task<List<User>> Get_DirectMessageTargets(Guid pTenantID)
        {
            if (pTenantID != Guid.Empty)
            {
                return await DirectMessageDbContext.DirectMessageTargets(pTenantID);
            }

            return null;
        }


        /// <summary>
        /// Retrieve the Targets
        /// Mark those IsSelected = pMarkReturnedTargetsSelected
        /// Add them to the PhoneDb
        /// </summary>
        /// <param name="pUserID"></param>
        /// <param name="pCurrentUserToken"></param>
        /// <param name="pTenantID"></param>
        /// <param name="pSearchTerm"></param>
        /// <param name="pGroupID"></param>
        /// <param name="pRoleID"></param>
        /// <param name="pMarkReturnedTargetsSelected"></param>
        /// <returns></returns>
        public async Task<bool> Refresh_DirectMessageTargets(Guid pUserID, string pCurrentUserToken, Guid pTenantID, string pSearchTerm = null, Guid? pGroupID = null, Guid? pRoleID = null, bool? pMarkReturnedTargetsSelected = false)
        {
            // An empty tenant ID returns false without any API call.
            if (pTenantID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    var mApiClient = new ChatAppApiClient(pCurrentUserToken);
                    ApiClientResponse<DirectMessageTargetData> mResponse = await DirectMessageContext.Get_DirectMessage_Targets(mApiClient, pUserID, pSearchTerm, pGroupID, pRoleID);

                    if (mResponse.HTTPStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    if (mResponse.Success)
                    {
                        // The second argument false matches the default pDeleteSelectedTargets
                        // that Delete_DirectMessageTargets forwards, so this is that same variant
                        // of the clear.
                        var mPhoneDbDirectMessageTargetsCleared = await DirectMessageDbContext.DeleteDirectMessageTargets(pTenantID, false);

                        if (mPhoneDbDirectMessageTargetsCleared)
                        {
                            // When the server requires a search term, no targets are inserted and
                            // only the search-term event is published.
                            if (!mResponse.Data.Value.SearchTermRequired)
                            {
                                // Null or false leaves each target's selection flag as the server
                                // returned it; true sets it on every returned target before
                                // insert.
                                if (pMarkReturnedTargetsSelected.HasValue && pMarkReturnedTargetsSelected.Value)
                                {
                                    foreach (var target in mResponse.Data.Value.Targets)
                                    {
                                        target.IsSelectedForNewDirectMessage = true;
                                    }
                                }

                                await DirectMessageDbContext.InsertDirectMessageTargets(mResponse.Data.Value.Targets, pTenantID);

                                PublishEvent(Event_Get_DirectMessageTargets_API);
                            }
                            else
                            {
                                PublishEvent(Event_DirectMessageTargets_SearchTermRequired);
                            }
                        }
                    }

                    // True for any non-Unauthorized response, including when the delete failed or
                    // Success was false, in which case no event is published.
                    return true;
                });
            }

            return false;
        }


        /// <summary>
        /// Has no ID guard and stores nothing locally. It returns the server's group and role data,
        /// or null on Unauthorized or failure.
        /// </summary>
        public async Task<DirectMessageTargetGroupRoleData> Get_DirectMessageTargets_GroupsAndRoles_API(Guid pUserID, string pCurrentUserToken)
        {
            return await TaskQueue.Enqueue_Async(async () =>
            {
                var mApiClient = new ChatAppApiClient(pCurrentUserToken);
                ApiClientResponse<DirectMessageTargetGroupRoleData> mResponse = await DirectMessageContext.Get_DirectMessage_Targets_GroupsAndRoles(mApiClient, pUserID);

                if (mResponse.HTTPStatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    App.Instance.PublishGlobalEvent("Unauthorized");
                    return null;
                }

                if (mResponse.Success)
                {
                    return mResponse.Data.Value;
                }

                return null;
            });
        }


        /// <summary>
        /// Creates the message on the server, then stores a local copy under the server-assigned ID
        /// with pEmployeeID and pCurrentUserName as author. Returns the server's message, or null
        /// if creation failed.
        /// </summary>
        public async Task<DirectMessage> Send_Message(Guid pDirectMessageThreadID, string pContent, Guid pEmployeeID, string pCurrentUserToken, string pCurrentUserName)
        {
            var mNewDirectMessage = new Message()
            {
                Content = pContent,
            };


            var mCreatedDirectMessage = await Create_DirectMessage(pDirectMessageThreadID, mNewDirectMessage, pEmployeeID, pCurrentUserToken);

            // Only the first message in the returned thread is taken as the one just created.
            if (mCreatedDirectMessage != null && mCreatedDirectMessage.DirectMessages.Any())
            {
                var mDirectMessage = mCreatedDirectMessage.DirectMessages.First();

                // Copying the server ID into the outgoing Message makes Insert_DirectMessage store
                // it under that ID. The result of the local insert is not checked.
                mNewDirectMessage.MessageID = mDirectMessage.DirectMessageID;

                await Insert_DirectMessage(mNewDirectMessage, mCreatedDirectMessage.DirectMessageThreadID, pEmployeeID, pCurrentUserName);

                return mDirectMessage;
            }

            return null;
        }


        /// <summary>
        /// Requires a non-empty pUserID and at least one user ID. On success the returned thread is
        /// stored and returned. With an empty tenant ID the store is skipped silently but the
        /// thread is still returned.
        /// </summary>
        public async Task<DirectMessageThread> Create_DirectMessageThread(List<Guid> pUserIDs, Guid pUserID, Guid pTenantID, string pCurrentUserToken)
        {
            if (pUserID != Guid.Empty && pUserIDs != null && pUserIDs.Count > 0)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    var mApiClient = new ChatAppApiClient(pCurrentUserToken);
                    ApiClientResponse<DirectMessageThread> mResponse = await DirectMessageContext.Create_DirectMessageThread(mApiClient, pUserID, pUserIDs);

                    if (mResponse.HTTPStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return null;
                    }

                    if (mResponse.Success)
                    {
                        if (mResponse.Data != null)
                        {
                            await Insert_DirectMessageThread(mResponse.Data.Value, pTenantID);
                            return mResponse.Data.Value;
                        }
                    }
                    return null;
                });
            }

            return null;
        }

        /// <summary>
        /// different from Create because this takes the object but doesn't create it, as well as inclding the tenantID
        /// </summary>
        public async Task Insert_DirectMessageThread(DirectMessageThread pDirectMessageThread, Guid pTenantID)
        {
            // A null thread or an empty tenant ID does nothing and raises no error.
            if ((pDirectMessageThread != null) && (pTenantID != Guid.Empty))
            {
                await DirectMessageDbContext.InsertDirectMessageThread(pDirectMessageThread, pTenantID);
            }
        }

        public async Task<bool> Insert_DirectMessageTargets(List<User> pTargets, Guid pTenantID)
        {
            // A null or empty list, or an empty tenant ID, returns false without touching the
            // database.
            if ((pTargets != null) && pTargets.Any() && (pTenantID != Guid.Empty))
            {
                return await DirectMessageDbContext.InsertDirectMessageTargets(pTargets, pTenantID);
            }

            return false;
        }

        #region Private API Methods 

        /// <summary>
        /// Server-only step of Send_Message. Returns null for an empty thread ID, a null message,
        /// Unauthorized, or failure; otherwise it returns the thread the server sent back.
        /// </summary>
        private async Task<DirectMessageThread> Create_DirectMessage(Guid pDirectMessageThreadID, Message pDirectMessage, Guid pUserID, string pCurrentUserToken)
        {
            if (pDirectMessageThreadID != Guid.Empty && pDirectMessage != null)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    var mApiClient = new ChatAppApiClient(pCurrentUserToken);
                    ApiClientResponse<DirectMessageThread> mResponse = await DirectMessageContext.Create_DirectMessage(mApiClient, pUserID, pDirectMessageThreadID, pDirectMessage);

                    if (mResponse.HTTPStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return null;
                    }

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
        /// Necessary because of Re-Create behaviour which is sent without the DirectMessage Object, so lacks all required fields
        /// </summary>
        private async Task<bool> Insert_DirectMessage(Message pDirectMessage, Guid pDirectMessageThreadID, Guid pCreatedByUserID, string pCreatedByName)
        {
            // All three values are required. The stored record is marked read by the sender, and
            // CreatedOn and ReadOn come from separate UtcNow calls on this device, not from server
            // times.
            if ((pDirectMessage != null) && (pDirectMessageThreadID != Guid.Empty) && (pCreatedByUserID != Guid.Empty))
            {
                var mDirectMessage = new DirectMessage()
                {
                    DirectMessageThreadID = pDirectMessageThreadID,
                    DirectMessageID = pDirectMessage.MessageID,
                    Content = pDirectMessage.Content,
                    CreatedOn = DateTime.UtcNow,
                    CreatedByUserID = pCreatedByUserID,
                    CreatedByName = pCreatedByName,
                    IsRead = true,
                    ReadOn = DateTime.UtcNow
                };

                return await DirectMessageDbContext.InsertDirectMessage(mDirectMessage);
            }

            return false;
        }


        /// <summary>
        /// Sends the full user list for the thread. On success the returned thread is stored
        /// through Insert_DirectMessageThread, so the same tenant guard applies. pThreadUserIDs is
        /// passed on without checks.
        /// </summary>
        public async Task<DirectMessageThread> Update_DirectMessageThread_Users(Guid pDirectMessageThreadID, Guid pUserID, List<Guid> pThreadUserIDs, Guid pTenantID, string pCurrentUserToken)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    var mApiClient = new ChatAppApiClient(pCurrentUserToken);
                    ApiClientResponse<DirectMessageThread> mResponse = await DirectMessageContext.Update_DirectMessageThread_Users(mApiClient, pUserID, pDirectMessageThreadID, pThreadUserIDs);

                    if (mResponse.HTTPStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return null;
                    }

                    if (mResponse.Success)
                    {
                        if (mResponse.Data != null)
                        {
                            await Insert_DirectMessageThread(mResponse.Data.Value, pTenantID);
                            return mResponse.Data.Value;
                        }
                    }
                    return null;
                });
            }

            return null;
        }

        /// <summary>
        /// Returns false for an empty thread ID or Unauthorized, otherwise true. The local read
        /// flags change only when the server call succeeded.
        /// </summary>
        public async Task<bool> Update_DirectMessageThread_MarkAllMessagesRead(Guid pDirectMessageThreadID, Guid pUserID, string pCurrentUserToken)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    var mApiClient = new ChatAppApiClient(pCurrentUserToken);
                    ApiClientResponse<bool> mResponse = await DirectMessageContext.Update_DirectMessageThread_MarkAllMessagesRead(mApiClient, pUserID, pDirectMessageThreadID);

                    if (mResponse.HTTPStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    if (mResponse.Success)
                    {
                        await DirectMessageDbContext.UpdateDirectMessagesRead(pDirectMessageThreadID);
                    }

                    return true;
                });
            }

            return false;
        }

        /// <summary>
        /// Returns true for any response other than Unauthorized, whether or not Success is set. No
        /// local record is changed here.
        /// </summary>
        public async Task<bool> Update_DirectMessageThread_Archive(Guid pDirectMessageThreadID, Guid pUserID, string pCurrentUserToken)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    var mApiClient = new ChatAppApiClient(pCurrentUserToken);
                    ApiClientResponse<bool> mResponse = await DirectMessageContext.Update_DirectMessageThread_Archive(mApiClient, pUserID, pDirectMessageThreadID);

                    if (mResponse.HTTPStatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    return true;
                });
            }

            return false;
        }


        /// <summary>
        /// Local-only update; requires a user with a non-empty UserID, otherwise returns false.
        /// </summary>
        public async Task<bool> Update_DirectMesssageTarget_IsSelected(User pUser)
        {
            if (pUser != null && pUser.UserID != Guid.Empty)
            {
                return await DirectMessageDbContext.UpdateDirectMessageTarget_IsSelected(pUser);
            }

            return false;
        }


        /// <summary>
        /// Forwards pDeleteSelectedTargets to the database delete; an empty tenant ID returns
        /// false.
        /// </summary>
        public async Task<bool> Delete_DirectMessageTargets(Guid pTenantID, bool pDeleteSelectedTargets = false)
        {
            if (pTenantID != Guid.Empty)
            {
                return await DirectMessageDbContext.DeleteDirectMessageTargets(pTenantID, pDeleteSelectedTargets);
            }

            return false;
        }

        #endregion



    }
}
