/*
 * Keeps a local copy of a tenant's groups and of each group's members in step with the server, and
 * reads that copy back. The Refresh methods run on TaskQueue. Each one builds an API client from
 * the caller's token, downloads a list and, on success, replaces the cached rows through
 * ReplaceQueue before publishing its ProcessorEvent. An Unauthorized reply instead raises the
 * app-wide "Unauthorized" event and returns false. The Get methods read only the local store and
 * never call the server, so they return whatever was last stored there.
 */
using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;
using ChatApp.CrossPlatform.Shared;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform
{
    public class GroupProcessor : BaseProcessor<GroupProcessor>
    {
        /// <summary>
        /// Published after a group download ends without an Unauthorized reply, whether or not it
        /// succeeded, so subscribers can re-read with Get_UserGroups.
        /// </summary>
        public static readonly ProcessorEvent Event_Get_UserGroups_API = new ProcessorEvent("Event_Get_UserGroups_API");
        /// <summary>
        /// Published by Refresh_GroupUsers under the same rule as Event_Get_UserGroups_API.
        /// </summary>
        public static readonly ProcessorEvent Event_Get_GroupUsers_API = new ProcessorEvent("Event_Get_GroupUsers_API");

        public async Task<List<Group>> Get_UserGroups(Guid pTenantID)
        {
            // An empty tenant returns null rather than an empty list, so callers must check for
            // null.
            if (pTenantID != Guid.Empty)
            {
                // The read goes through ReplaceQueue, the same queue that runs the
                // delete-then-insert in Refresh_UserGroups, so it is queued with those rewrites
                // rather than bypassing them.
                return await ReplaceQueue.Enqueue_Async(() => GroupDbContext.Groups(pTenantID));
            }
            return null;
        }

        public async Task<List<GroupUser>> Get_GroupUsers(Guid pGroupID)
        {
            if (pGroupID != Guid.Empty)
            {
                // Unlike Get_UserGroups, this reads the cache directly rather than through
                // ReplaceQueue.
                return await GroupUserDbContext.GroupUsers(pGroupID);
            }
            return null;
        }

        #region Refresh

        /// <summary>
        /// pUserID picks whose groups the server returns; pTenantID, the only value checked, scopes
        /// the cached rows that are replaced. Returns true whenever the download finishes without
        /// an Unauthorized reply, even if it failed and the cache was left as is. False means an
        /// empty tenant or an Unauthorized reply.
        /// </summary>
        public async Task<bool> Refresh_UserGroups(Guid pUserID, string pCurrentUserToken, Guid pTenantID)
        {
            if (pTenantID != Guid.Empty)
            {
                // Queued: up to three downloads run at once; each cache rewrite (delete, then insert)
                // runs through the one-slot ReplaceQueue, never in parallel with another.
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    //Download user group
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<List<Group>> mResponse = await GroupContext.Get_User_Groups(mApiClient, pUserID);

                    //Check for unauthorized access
                    if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
                    {
                        // Returning here skips the PublishEvent call below, so
                        // Event_Get_UserGroups_API subscribers are not signalled on Unauthorized.
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    if (mResponse.Success)
                    {
                        await ReplaceQueue.Enqueue(async () =>
                        {
                            //Clear table
                            bool mPhoneDbGroupsCleared = await GroupDbContext.DeleteGroups(pTenantID);

                            //Save retrieved groups to phone db
                            if (mPhoneDbGroupsCleared)
                            {
                                // Runs only if DeleteGroups reported true. If it reported false,
                                // the downloaded groups are dropped and the table stays as the
                                // delete left it.
                                await GroupDbContext.InsertGroups(mResponse.Data.Value, pTenantID);
                            }
                        });
                    }

                    //Signal download completion
                    PublishEvent(Event_Get_UserGroups_API);

                    return true;
                });
            }
            return false;
        }

        public async Task<bool> Refresh_GroupUsers(Guid pGroupID, string pCurrentUserToken, Guid pTenantID)
        {
            // Only pGroupID is checked; pTenantID is handed to InsertGroupUsers as given, even
            // when empty.
            if (pGroupID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    //Download group user
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<List<GroupUser>> mResponse = await GroupContext.Get_Group_Users(mApiClient, pGroupID);

                    //Check for unauthorized access
                    if (mResponse.HTTPStatusCode == HttpStatusCode.Unauthorized)
                    {
                        App.Instance.PublishGlobalEvent("Unauthorized");
                        return false;
                    }

                    if (mResponse.Success)
                    {
                        await ReplaceQueue.Enqueue(async () =>
                        {
                            //Clear table
                            bool mPhoneDbGroupUsersCleared = await GroupUserDbContext.DeleteGroupUsers(pGroupID);

                            //Save retrieved group users to phone db
                            if (mPhoneDbGroupUsersCleared)
                            {
                                await GroupUserDbContext.InsertGroupUsers(mResponse.Data.Value, pGroupID, pTenantID);
                            }
                        });
                    }

                    //Signal download completion
                    PublishEvent(Event_Get_GroupUsers_API);

                    return true;
                });
            }
            return false;
        }

        #endregion
    }
}
