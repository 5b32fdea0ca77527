/*
 * Keeps a local SQLite cache of direct message threads, their messages and participants, and the
 * users who can receive a new direct message. Every method is a static async call on the shared
 * App.Database connection. Threads are stored per tenant, with an archived flag. A thread's
 * messages and user rows are linked to it only through DirectMessageThreadID. Writes replace rows
 * by deleting them and then inserting them again, and deleting a thread removes its messages and
 * users first. Direct message targets go back and forth between the User type and the
 * LocalDirectMessageTarget row through the two internal converters at the end.
 */
using ChatApp.CrossPlatform.Shared;
using Polly;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform
{
    public class DirectMessageDbContext : BaseDbContext<DirectMessageDbContext>
    {
        #region DIRECT_MESSAGE_THREAD
        /// <summary>
        /// Returns null for an empty tenant ID or when the tenant has no threads with this archived
        /// flag. Otherwise it runs two more queries per thread, one for its messages and one for
        /// its users, and attaches the results. Threads whose DirectMessages are still null or
        /// empty after that are left out, so the result can be an empty list rather than null. The
        /// rest are sorted newest first by LastMessageCreatedOn.
        /// </summary>
        public static async Task<List<DirectMessageThread>> DirectMessageThreads(Guid pTenantID, bool pIsArchived = false)
        {
            if (pTenantID != Guid.Empty)
            {
                List<DirectMessageThread> mDirectMessageThreads = await App.Database
                    .Table<DirectMessageThread>()
                    .Where(x =>
                        x.TenantID == pTenantID &&
                        x.IsArchived == pIsArchived)
                    .ToListAsync();

                if (mDirectMessageThreads != null && mDirectMessageThreads.Any())
                {
                    foreach (DirectMessageThread directMessageThread in mDirectMessageThreads)
                    {
                        // Messages are sorted oldest first, so the last element of DirectMessages
                        // is the most recent one.
                        List<DirectMessage> mDirectMessages = await App.Database
                            .Table<DirectMessage>()
                            .Where(x => x.DirectMessageThreadID == directMessageThread.DirectMessageThreadID)
                            .OrderBy(x => x.CreatedOn)
                            .ToListAsync();
                        // An empty query result does not overwrite DirectMessages. Whatever the
                        // object already held stays in place, and the filter below checks that
                        // value.
                        if (mDirectMessages != null && mDirectMessages.Any()) directMessageThread.DirectMessages = mDirectMessages;

                        List<DirectMessageThreadUser> mUsers = await App.Database
                            .Table<DirectMessageThreadUser>()
                            .Where(x => x.DirectMessageThreadID == directMessageThread.DirectMessageThreadID)
                            .ToListAsync();
                        if (mUsers != null && mUsers.Any()) directMessageThread.Users = mUsers;
                    }

                    // For example, with three threads of which one has no stored messages, two are
                    // returned, ordered by LastMessageCreatedOn descending.
                    return mDirectMessageThreads.Where(x => x.DirectMessages != null && x.DirectMessages.Any())
                        .OrderByDescending(x => x.LastMessageCreatedOn)
                        .ToList();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only when a row with this ID is stored, whatever its tenant or archived
        /// flag. An empty ID returns false without a query.
        /// </summary>
        public static async Task<bool> DirectMessageThreadExists(Guid pDirectMessageThreadID)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                DirectMessageThread mDirectMessageThread = await App.Database
                    .Table<DirectMessageThread>()
                    .Where(x => x.DirectMessageThreadID == pDirectMessageThreadID)
                    .FirstOrDefaultAsync();

                if (mDirectMessageThread != null) return true;
            }

            return false;
        }

        /// <summary>
        /// False covers both a missing thread and a thread that exists but is not archived. Callers
        /// that need to tell these apart should first call DirectMessageThreadExists.
        /// </summary>
        public static async Task<bool> DirectMessageThreadIsArchived(Guid pDirectMessageThreadID)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                DirectMessageThread mDirectMessageThread = await App.Database
                    .Table<DirectMessageThread>()
                    .Where(x => x.DirectMessageThreadID == pDirectMessageThreadID &&
                    x.IsArchived == true)
                    .FirstOrDefaultAsync();

                if (mDirectMessageThread != null) return true;
            }

            return false;
        }

        /// <summary>
        /// Upserts each thread together with its messages and users. Returns false only for a null
        /// or empty list or an empty tenant ID. Otherwise it returns true, even if every thread was
        /// skipped because its ID was empty. Every inserted thread is stamped with pTenantID and
        /// pIsArchived, replacing the values it carried.
        /// </summary>
        public static async Task<bool> InsertDirectMessageThreads(List<DirectMessageThread> pDirectMessageThreads, Guid pTenantID, bool pIsArchived = false)
        {
            if (pDirectMessageThreads != null &&
                pDirectMessageThreads.Any() &&
                pTenantID != Guid.Empty)
            {
                // Threads with an empty ID are skipped without any error.
                foreach (DirectMessageThread directMessageThread in pDirectMessageThreads.Where(x => x.DirectMessageThreadID != Guid.Empty))
                {
                    bool mIsExistingDirectMessageThread = await App.Database
                        .Table<DirectMessageThread>()
                        .Where(x => x.DirectMessageThreadID == directMessageThread.DirectMessageThreadID)
                        .CountAsync() > 0;

                    bool mContinueAfterDeleteCheck = false;
                    // An existing thread is removed through DeleteDirectMessageThread, so its old
                    // messages and users go too before the new copies are inserted.
                    if (mIsExistingDirectMessageThread)
                    {
                        //delete the existing SINGLE direct message
                        mContinueAfterDeleteCheck = await DeleteDirectMessageThread(directMessageThread.DirectMessageThreadID);
                    }
                    else
                    {
                        mContinueAfterDeleteCheck = true;
                    }

                    // Insertion goes ahead only when the delete reported true, or when no row
                    // existed.
                    if (mContinueAfterDeleteCheck)
                    {
                        directMessageThread.TenantID = pTenantID;
                        // Records the page key from the thread's paging data, or null when it has
                        // none. UpdateDirectMessageThreadPagingData can later overwrite this
                        // value.
                        directMessageThread.LastPageRetrieved = directMessageThread.PagingData == null ? (Guid?)null : directMessageThread.PagingData.PageKey;
                        directMessageThread.IsArchived = pIsArchived;
                        await App.Database.InsertAsync(directMessageThread);

                        if (directMessageThread.DirectMessages != null &&
                            directMessageThread.DirectMessages.Any())
                        {
                            // Each message is inserted exactly as received. Its
                            // DirectMessageThreadID is not set from the parent thread here.
                            // Because the thread's own messages were already deleted above, this
                            // existence check catches a message with this ID that is still stored.
                            foreach (DirectMessage directMessage in directMessageThread.DirectMessages)
                            {
                                bool mIsExistingDirectMessage = await App.Database
                                    .Table<DirectMessage>()
                                    .Where(x => x.DirectMessageID == directMessage.DirectMessageID)
                                    .CountAsync() > 0;
                                // DeleteAsync removes the row whose primary key matches the
                                // incoming object, and the fresh copy is then inserted.
                                if (mIsExistingDirectMessage) await App.Database.DeleteAsync(directMessage);

                                await App.Database.InsertAsync(directMessage);
                            }
                        }

                        if (directMessageThread.Users != null &&
                            directMessageThread.Users.Any())
                        {
                            foreach (DirectMessageThreadUser user in directMessageThread.Users)
                            {
                                // A user counts as existing when either the thread and user pair
                                // is already stored or the DirectMessageThreadUserID is already
                                // taken.
                                bool mIsExistingUser = await App.Database
                                    .Table<DirectMessageThreadUser>()
                                    .Where(x => 
                                        (x.DirectMessageThreadID == directMessageThread.DirectMessageThreadID && x.UserID == user.UserID) 
                                        || x.DirectMessageThreadUserID == user.DirectMessageThreadUserID)
                                    .CountAsync() > 0;
                                // The delete uses the incoming user object's primary key, and the
                                // user is then inserted from this object.
                                if (mIsExistingUser) await App.Database.DeleteAsync(user);

                                await App.Database.InsertAsync(user);
                            }
                        }
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps one thread in a list and passes it to InsertDirectMessageThreads, always with
        /// pIsArchived false, so a thread saved this way is stored as not archived.
        /// </summary>
        public static async Task<bool> InsertDirectMessageThread(DirectMessageThread pDirectMessageThread, Guid pTenantID)
        {
            if (pDirectMessageThread != null && pTenantID != Guid.Empty)
            {
                List<DirectMessageThread> mDirectMessageThreads = new List<DirectMessageThread>();
                mDirectMessageThreads.Add(pDirectMessageThread);
                return await InsertDirectMessageThreads(mDirectMessageThreads, pTenantID, false);
            }

            return false;
        }

        /// <summary>
        /// Overwrites only LastPageRetrieved, and a null pLastPageRetrieved clears it. Returns
        /// false for an empty ID or a thread that is not stored.
        /// </summary>
        public static async Task<bool> UpdateDirectMessageThreadPagingData(Guid pDirectMessageThreadID, Guid? pLastPageRetrieved)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                DirectMessageThread mDirectMessageThread = await App.Database
                    .Table<DirectMessageThread>()
                    .Where(x => x.DirectMessageThreadID == pDirectMessageThreadID)
                    .FirstOrDefaultAsync();

                if (mDirectMessageThread != null)
                {
                    mDirectMessageThread.LastPageRetrieved = pLastPageRetrieved;
                    await App.Database.UpdateAsync(mDirectMessageThread);
                }
                else
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes every thread for the tenant that has the given archived flag, along with its
        /// messages and users. Returns true for any non-empty tenant ID, including when nothing
        /// matched. With the default flag only unarchived threads are removed.
        /// </summary>
        public static async Task<bool> DeleteDirectMessageThreads(Guid pTenantID, bool pIsArchived = false)
        {
            if (pTenantID != Guid.Empty)
            {
                List<DirectMessageThread> mDirectMessageThreadsToDelete = await App.Database
                    .Table<DirectMessageThread>()
                    .Where(x => x.TenantID == pTenantID &&
                        x.IsArchived == pIsArchived)
                    .ToListAsync();
                if (mDirectMessageThreadsToDelete != null &&
                    mDirectMessageThreadsToDelete.Any())
                {
                    // For each thread, child rows are deleted before the thread row itself.
                    foreach (DirectMessageThread directMessageThread in mDirectMessageThreadsToDelete.Where(x => x.TenantID != Guid.Empty))
                    {
                        List<DirectMessage> mDirectMessagesToDelete = await App.Database
                            .Table<DirectMessage>()
                            .Where(x => x.DirectMessageThreadID == directMessageThread.DirectMessageThreadID)
                            .ToListAsync();

                        if (mDirectMessagesToDelete != null && mDirectMessagesToDelete.Any())
                        {
                            foreach (DirectMessage directMessage in mDirectMessagesToDelete)
                            {
                                await App.Database.DeleteAsync(directMessage);
                            }
                        }

                        List<DirectMessageThreadUser> mUsersToDelete = await App.Database
                            .Table<DirectMessageThreadUser>()
                            .Where(x => x.DirectMessageThreadID == directMessageThread.DirectMessageThreadID)
                            .ToListAsync();

                        if (mUsersToDelete != null && mUsersToDelete.Any())
                        {
                            foreach (DirectMessageThreadUser user in mUsersToDelete)
                            {
                                await App.Database.DeleteAsync(user);
                            }
                        }

                        await App.Database.DeleteAsync(directMessageThread);
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes messages, then users, then the thread row, all matched by thread ID. Returns
        /// true for any non-empty ID, even when nothing was stored. InsertDirectMessageThreads
        /// depends on that result to decide whether to re-insert.
        /// </summary>
        public static async Task<bool> DeleteDirectMessageThread(Guid pDirectMessageThreadID)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                List<DirectMessage> mDirectMessages = await App.Database
                    .Table<DirectMessage>()
                    .Where(x => x.DirectMessageThreadID == pDirectMessageThreadID)
                    .ToListAsync();

                if (mDirectMessages != null && mDirectMessages.Any())
                {
                    foreach (DirectMessage directMessage in mDirectMessages)
                    {
                        await App.Database.DeleteAsync(directMessage);
                    }
                }

                List<DirectMessageThreadUser> mUsers = await App.Database
                    .Table<DirectMessageThreadUser>()
                    .Where(x => x.DirectMessageThreadID == pDirectMessageThreadID)
                    .ToListAsync();

                if (mUsers != null && mUsers.Any())
                {
                    foreach (DirectMessageThreadUser user in mUsers)
                    {
                        await App.Database.DeleteAsync(user);
                    }
                }

                DirectMessageThread mDirectMessageThreadToDelete = await App.Database
                    .Table<DirectMessageThread>()
                    .Where(x => x.DirectMessageThreadID == pDirectMessageThreadID)
                    .FirstOrDefaultAsync();

                // With no thread row stored, its messages and users alone are deleted.
                if (mDirectMessageThreadToDelete != null)
                {
                    await App.Database.DeleteAsync(mDirectMessageThreadToDelete);
                }

                return true;
            }

            return false;
        }
        #endregion DIRECT_MESSAGE_THREAD

        #region DIRECT_MESSAGE
        /// <summary>
        /// Returns messages in this thread that were written by users other than pUserID, sorted
        /// oldest first. With a date, only messages created strictly after it are returned. For
        /// example, a last-seen time of 10:00 excludes a message created at exactly 10:00. With a
        /// null date, every message in the thread from other users is returned. An empty thread ID
        /// returns null.
        /// </summary>
        public static async Task<List<DirectMessage>> Get_DirectMessages_ForDisplay_AfterBroadcast(Guid pDirectMessageThreadID, DateTime? pLastMessageInThisDirectMessageCreatedOnDate, Guid pUserID)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                if (pLastMessageInThisDirectMessageCreatedOnDate != null)
                {
                    return await App.Database
                        .Table<DirectMessage>()
                        .Where(x => x.DirectMessageThreadID == pDirectMessageThreadID &&
                            x.CreatedOn > pLastMessageInThisDirectMessageCreatedOnDate &&
                            x.CreatedByUserID != pUserID)
                        .OrderBy(x => x.CreatedOn)
                        .ToListAsync();
                }
                else
                {
                    // With no reference date, the only filters are the thread and the sender, so
                    // the whole history from other users comes back.
                    return await App.Database
                        .Table<DirectMessage>()
                        .Where(x => x.DirectMessageThreadID == pDirectMessageThreadID && x.CreatedByUserID != pUserID)
                        .OrderBy(x => x.CreatedOn)
                        .ToListAsync();
                }
            }

            return null;
        }

        /// <summary>
        /// Upserts messages by deleting any stored row with the same DirectMessageID and then
        /// inserting the given object. Entries with an empty ID are skipped. The result is true for
        /// any non-empty list, even when every entry was skipped.
        /// </summary>
        public static async Task<bool> InsertDirectMessages(List<DirectMessage> pDirectMessages)
        {
            if (pDirectMessages != null && pDirectMessages.Any())
            {
                foreach (DirectMessage directMessage in pDirectMessages.Where(x => x.DirectMessageID != Guid.Empty))
                {
                    bool mIsExistingDirectMessage = await App.Database
                        .Table<DirectMessage>()
                        .Where(x => x.DirectMessageID == directMessage.DirectMessageID)
                        .CountAsync() > 0;
                    if (mIsExistingDirectMessage)
                    {
                        await App.Database.DeleteAsync(directMessage);
                    }

                    await App.Database.InsertAsync(directMessage);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps one message in a list for InsertDirectMessages. Returns false only for null input.
        /// </summary>
        public static async Task<bool> InsertDirectMessage(DirectMessage pDirectMessage)
        {
            if (pDirectMessage != null)
            {
                List<DirectMessage> mDirectMessages = new List<DirectMessage>();
                mDirectMessages.Add(pDirectMessage);
                return await InsertDirectMessages(mDirectMessages);
            }

            return false;
        }

        /// <summary>
        /// Marks every unread message in the thread as read, stamping ReadOn with the current UTC
        /// time, and saves each one. The thread row is loaded only to confirm that it exists.
        /// Messages are marked only when it does, but the result is true for any non-empty ID.
        /// </summary>
        public static async Task<bool> UpdateDirectMessagesRead(Guid pDirectMessageThreadID)
        {
            if (pDirectMessageThreadID != Guid.Empty)
            {
                DirectMessageThread mDirectMessageThread = await App.Database
                    .Table<DirectMessageThread>()
                    .Where(x => x.DirectMessageThreadID == pDirectMessageThreadID)
                    .FirstOrDefaultAsync();
                if (mDirectMessageThread != null)
                {
                    // The unread messages are put on the loaded thread object only as a working
                    // list. The thread row itself is never updated here.
                    mDirectMessageThread.DirectMessages = await App.Database
                        .Table<DirectMessage>()
                        .Where(x => x.DirectMessageThreadID == pDirectMessageThreadID && x.IsRead == false)
                        .OrderBy(x => x.CreatedOn)
                        .ToListAsync();

                    if (mDirectMessageThread.DirectMessages != null && mDirectMessageThread.DirectMessages.Any())
                    {
                        foreach (DirectMessage directMessage in mDirectMessageThread.DirectMessages)
                        {
                            directMessage.IsRead = true;
                            directMessage.ReadOn = DateTime.UtcNow;
                            await App.Database.UpdateAsync(directMessage);
                        }
                    }
                }

                return true;
            }

            return false;
        }
        #endregion DIRECT_MESSAGE

        #region ONLINE_USER
        /// <summary>
        /// Returns the tenant's stored targets converted to User objects, or null when the tenant
        /// ID is empty or no targets are stored.
        /// </summary>
        public static async Task<List<User>> DirectMessageTargets(Guid pTenantID)
        {
            if (pTenantID != Guid.Empty)
            {
                List<LocalDirectMessageTarget> mDirectMessageTargets = await App.Database
                    .Table<LocalDirectMessageTarget>()
                    .Where(x => x.TenantID == pTenantID)
                    .ToListAsync();

                if (mDirectMessageTargets != null && mDirectMessageTargets.Any())
                {
                    return Convert_DirectMessageTargets_To_User(mDirectMessageTargets);
                }
            }

            return null;
        }

        /// <summary>
        /// Inserts only targets whose UserID is not yet stored. Existing rows are left untouched,
        /// so their names, role and selection flag are not refreshed. Returns true for any
        /// non-empty list and non-empty tenant, even if nothing was inserted.
        /// </summary>
        public static async Task<bool> InsertDirectMessageTargets(List<User> pUsers, Guid pTenantID)
        {
            if (pUsers != null && pUsers.Any() && pTenantID != Guid.Empty)
            {
                List<LocalDirectMessageTarget> mLocalDirectMessageTargets = Convert_User_To_DirectMessageTargets(pUsers);

                if (mLocalDirectMessageTargets != null && mLocalDirectMessageTargets.Any())
                {
                    foreach (LocalDirectMessageTarget directMessageTarget in mLocalDirectMessageTargets.Where(x => x.UserID != Guid.Empty))
                    {
                        // The existence check matches on UserID alone, across all tenants.
                        bool mIsExistingDirectMessageTarget = await App.Database
                            .Table<LocalDirectMessageTarget>()
                            .Where(x => x.UserID == directMessageTarget.UserID)
                            .CountAsync() > 0;
                        if (!mIsExistingDirectMessageTarget)
                        {
                            // The tenant ID passed in replaces the one copied from the User.
                            directMessageTarget.TenantID = pTenantID;
                            await App.Database.InsertAsync(directMessageTarget);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies only IsSelectedForNewDirectMessage from pUser onto the stored target. Returns
        /// false for null input, an empty UserID or a target that is not stored.
        /// </summary>
        public static async Task<bool> UpdateDirectMessageTarget_IsSelected(User pUser)
        {
            if (pUser != null && pUser.UserID != Guid.Empty)
            {
                LocalDirectMessageTarget mDirectMessageTarget = await App.Database
                    .Table<LocalDirectMessageTarget>()
                    .Where(x => x.UserID == pUser.UserID)
                    .FirstOrDefaultAsync();

                if (mDirectMessageTarget == null) return false;

                mDirectMessageTarget.IsSelectedForNewDirectMessage = pUser.IsSelectedForNewDirectMessage;
                await App.Database.UpdateAsync(mDirectMessageTarget);

                return true;
            }

            return false;
        }

        /// <summary>
        /// By default only unselected targets are deleted, so users already picked for a new
        /// message stay stored. With pDeleteSelectedTargets true, every target of the tenant is
        /// deleted. For example, with five targets of which two are selected, the default removes
        /// three and true removes all five. Returns true for any non-empty tenant ID.
        /// </summary>
        public static async Task<bool> DeleteDirectMessageTargets(Guid pTenantID, bool pDeleteSelectedTargets = false)
        {
            if (pTenantID != Guid.Empty)
            {
                List<LocalDirectMessageTarget> mDirectMessageTargetsToDelete = await App.Database
                    .Table<LocalDirectMessageTarget>()
                    .Where(x => x.TenantID == pTenantID &&
                        (pDeleteSelectedTargets == true || x.IsSelectedForNewDirectMessage == false))
                    .ToListAsync();

                if (mDirectMessageTargetsToDelete != null && mDirectMessageTargetsToDelete.Any())
                {
                    foreach (LocalDirectMessageTarget directMessageTarget in mDirectMessageTargetsToDelete)
                    {
                        await App.Database.DeleteAsync(directMessageTarget);
                    }
                }

                return true;
            }

            return false;
        }
        #endregion ONLINE_USER

        #region INTERNAL
        /// <summary>
        /// Copies eleven fields from each stored target into a new User, keeping the input order.
        /// Returns null, not an empty list, for null or empty input.
        /// </summary>
        internal static List<User> Convert_DirectMessageTargets_To_User(List<LocalDirectMessageTarget> pLocalDirectMessageTargets)
        {
            if (pLocalDirectMessageTargets != null && pLocalDirectMessageTargets.Any())
            {
                List<User> mUsers = new List<User>();
                foreach (LocalDirectMessageTarget u in pLocalDirectMessageTargets)
                {
                    mUsers.Add(new User
                    {
                        UserID = u.UserID,
                        FirstName = u.FirstName,
                        LastName = u.LastName,
                        TenantID = u.TenantID,
                        TenantName = u.TenantName,
                        RoleName = u.RoleName,
                        RoleAuthorityLevel = u.RoleAuthorityLevel,
                        HasDirectMessageThread = u.HasDirectMessageThread,
                        DirectMessageThreadID = u.DirectMessageThreadID,
                        DirectMessageTargetStatusID = u.DirectMessageTargetStatusID,
                        IsSelectedForNewDirectMessage = u.IsSelectedForNewDirectMessage
                    });
                }
                return mUsers;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Does the reverse of Convert_DirectMessageTargets_To_User, copying the same eleven
        /// fields. Null or empty input also gives null, which InsertDirectMessageTargets checks
        /// before looping.
        /// </summary>
        internal static List<LocalDirectMessageTarget> Convert_User_To_DirectMessageTargets(List<User> pUsers)
        {
            if (pUsers != null && pUsers.Any())
            {
                List<LocalDirectMessageTarget> mDirectMessageTargets = new List<LocalDirectMessageTarget>();
                foreach (User u in pUsers)
                {
                    mDirectMessageTargets.Add(new LocalDirectMessageTarget
                    {
                        UserID = u.UserID,
                        FirstName = u.FirstName,
                        LastName = u.LastName,
                        TenantID = u.TenantID,
                        TenantName = u.TenantName,
                        RoleName = u.RoleName,
                        RoleAuthorityLevel = u.RoleAuthorityLevel,
                        HasDirectMessageThread = u.HasDirectMessageThread,
                        DirectMessageThreadID = u.DirectMessageThreadID,
                        DirectMessageTargetStatusID = u.DirectMessageTargetStatusID,
                        IsSelectedForNewDirectMessage = u.IsSelectedForNewDirectMessage
                    });
                }
                return mDirectMessageTargets;
            }
            else
            {
                return null;
            }
        }
        #endregion INTERNAL
    }
}
