using ChatApp.CrossPlatform.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform
{
    public class GroupUserDbContext : BaseDbContext<GroupUserDbContext>
    {
        #region Get
        /// <summary>
        /// Returns null, not an empty list, for an empty key; callers must check for both.
        /// </summary>
        public static async Task<List<GroupUser>> GroupUsers(Guid pGroupID)
        {
            if (pGroupID != Guid.Empty)
            {
                return await App.Database.Table<GroupUser>().Where(x => x.GroupID == pGroupID).ToListAsync();
            }

            return null;
        }
        #endregion

        #region Post
        /// <summary>
        /// Replace-by-key per member; pGroupID is checked for Guid.Empty but is never written onto
        /// the members, so each keeps its own GroupID.
        /// </summary>
        public static async Task<bool> InsertGroupUsers(List<GroupUser> pGroupUsers, Guid pGroupID, Guid pTenantID)
        {
            if (pGroupUsers != null && pGroupUsers.Any() && pGroupID != Guid.Empty && pTenantID != Guid.Empty)
            {
                foreach (var groupUser in pGroupUsers.Where(x => x.GroupUserID != Guid.Empty))
                {
                    var mIsExistingGroupUser = await App.Database.Table<GroupUser>().Where(x => x.GroupUserID == groupUser.GroupUserID).CountAsync() > 0;

                    if (mIsExistingGroupUser)
                    {
                        await App.Database.DeleteAsync(groupUser);
                    }

                    // Tenant is stamped on every member before insert, replacing any incoming
                    // value.
                    groupUser.TenantID = pTenantID;
                    await App.Database.InsertAsync(groupUser);
                }

                return true;
            }

            return false;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Removes only this group's members; the group row itself stays.
        /// </summary>
        public static async Task<bool> DeleteGroupUsers(Guid pGroupID)
        {
            if (pGroupID != Guid.Empty)
            {
                var mGroupUsersToDelete = await App.Database.Table<GroupUser>().Where(x => x.GroupID == pGroupID).ToListAsync();
                if (mGroupUsersToDelete != null && mGroupUsersToDelete.Any())
                {
                    foreach (var mGroupUser in mGroupUsersToDelete)
                    {
                        await App.Database.DeleteAsync(mGroupUser);
                    }
                }

                return true;
            }

            return false;
        }
        #endregion
    }
}
