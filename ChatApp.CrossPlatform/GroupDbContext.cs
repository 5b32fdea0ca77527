using ChatApp.CrossPlatform.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform
{
    /// <summary>
    /// Static helpers over App.Database for groups; every method rejects Guid.Empty keys and
    /// returns null or false instead of touching the table.
    /// </summary>
    public class GroupDbContext : BaseDbContext<GroupDbContext>
    {
        #region Get
        public static async Task<List<Group>> Groups(Guid pTenantID)
        {
            if (pTenantID != Guid.Empty)
            {
                return await App.Database.Table<Group>().Where(x => x.TenantID == pTenantID).OrderBy(x => x.Name).ToListAsync();
            }

            return null;
        }
        #endregion

        #region Post
        /// <summary>
        /// Upsert by GroupID: an existing row is removed with its members before the new row goes
        /// in, so a re-sent group loses its stored members until they are inserted again.
        /// </summary>
        public static async Task<bool> InsertGroups(List<Group> pGroups, Guid pTenantID)
        {
            if (pGroups != null && pGroups.Any() && pTenantID != Guid.Empty)
            {
                // Entries with an empty GroupID are skipped silently while the method still
                // returns true.
                foreach (var group in pGroups.Where(x => x.GroupID != Guid.Empty))
                {
                    var mIsExistingGroup = await App.Database.Table<Group>().Where(x => x.GroupID == group.GroupID).CountAsync() > 0;
                    var mContinueAfterDeleteCheck = false;

                    if (mIsExistingGroup)
                    {
                        mContinueAfterDeleteCheck = await DeleteGroup(group.GroupID);
                    }
                    else
                    {
                        mContinueAfterDeleteCheck = true;
                    }

                    if (mContinueAfterDeleteCheck)
                    {
                        // The tenant passed in always overwrites whatever TenantID the incoming
                        // group carries.
                        group.TenantID = pTenantID;
                        await App.Database.InsertAsync(group);
                    }
                }

                return true;
            }

            return false;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Members are deleted before each group so no GroupUser row is left pointing at a removed
        /// group.
        /// </summary>
        public static async Task<bool> DeleteGroups(Guid pTenantID)
        {
            if (pTenantID != Guid.Empty)
            {
                var mGroupsToDelete = await App.Database.Table<Group>().Where(x => x.TenantID == pTenantID).ToListAsync();
                // An empty tenant still counts as success; false only means the tenant key was
                // empty.
                if (mGroupsToDelete != null && mGroupsToDelete.Any())
                {
                    foreach (var group in mGroupsToDelete.Where(x => x.GroupID != Guid.Empty))
                    {
                        var mGroupUsers = await App.Database.Table<GroupUser>().Where(x => x.GroupID == group.GroupID).ToListAsync();
                        if (mGroupUsers != null && mGroupUsers.Any())
                        {
                            foreach (var groupUser in mGroupUsers)
                            {
                                await App.Database.DeleteAsync(groupUser);
                            }
                        }

                        await App.Database.DeleteAsync(group);
                    }
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns true even when no group matched, which lets InsertGroups go on to insert a new
        /// row.
        /// </summary>
        public static async Task<bool> DeleteGroup(Guid pGroupID)
        {
            if (pGroupID != Guid.Empty)
            {
                var mGroup = await App.Database.Table<Group>().Where(x => x.GroupID == pGroupID).FirstOrDefaultAsync();
                if (mGroup != null)
                {
                    var mGroupUsers = await App.Database.Table<GroupUser>().Where(x => x.GroupID == mGroup.GroupID).ToListAsync();
                    if (mGroupUsers != null && mGroupUsers.Any())
                    {
                        foreach (var groupUser in mGroupUsers)
                        {
                            await App.Database.DeleteAsync(groupUser);
                        }
                    }

                    await App.Database.DeleteAsync(mGroup);
                }

                return true;
            }

            return false;
        }
        #endregion
    }
}
