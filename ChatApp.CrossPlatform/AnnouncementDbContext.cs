/*
 * Reads, stores, marks as read and deletes announcements and their attachments in the local SQLite
 * database reached through App.Database, scoped by tenant ID. Attachments are separate rows linked
 * by AnnouncementID. Reads therefore fill each announcement's Attachments with a second query, and
 * inserts and deletes handle the attachment rows alongside the parent. InsertAnnouncements
 * replaces an announcement that is already stored by calling DeleteAnnouncement first, which
 * removes the child attachments before the parent row. Every method rejects an empty Guid by
 * returning false or null instead of throwing.
 */
using System;
using System.Linq;
using ChatApp.CrossPlatform.Shared;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using System.Linq.Expressions;
using System.Data;
using ChatApp.CrossPlatform.Integration;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;

namespace ChatApp.CrossPlatform
{
    /// <summary>
    /// Holds only static methods and keeps no state of its own; all storage goes through
    /// App.Database.
    /// </summary>
    public class AnnouncementDbContext : BaseDbContext<AnnouncementDbContext>
    {
        /// <summary>
        /// Gets all the announcements from the local database across all sections of chatapp by tenant
        /// </summary>
        /// <param name="pTenantID">Tenant ID of the logged in user</param>
        /// <returns>List of announcements with the authenticated user's tenant ID</returns>
        public static async Task<List<Shared.Announcement>> Announcements(Guid pTenantID)
        {
            // An empty tenant gives null, the same result as a tenant with no rows, so callers
            // cannot tell the two apart.
            if (pTenantID != Guid.Empty)
            {
                // Only rows for this tenant that are neither deleted nor archived are returned.
                List<Shared.Announcement> mAnnouncements = await App.Database.Table<Shared.Announcement>().Where(x => x.TenantID == pTenantID && x.IsDeleted == false && x.IsArchived == false).ToListAsync();
                if (mAnnouncements != null && mAnnouncements.Any())
                {
                    foreach (Shared.Announcement mAnnouncement in mAnnouncements)
                    {
                        // Runs one attachment query per announcement. Attachments is assigned only
                        // when matches exist; otherwise it keeps whatever value the row was loaded
                        // with.
                        List<Shared.Attachment> mAttachments = await App.Database.Table<Shared.Attachment>().Where(x => x.AnnouncementID == mAnnouncement.AnnouncementID).ToListAsync();
                        if (mAttachments != null && mAttachments.Any())
                        {
                            mAnnouncement.Attachments = mAttachments;
                        }
                    }
                    return mAnnouncements;
                }
                else
                {
                    // No matching rows gives null rather than an empty list.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Inserts records to the local SQLite database by announcement
        /// </summary>
        /// <param name="pAnnouncements">The records to be inserted</param>
        /// <returns>true if successful; else false</returns>
        public static async Task<bool> InsertAnnouncements(List<Shared.Announcement> pAnnouncements, Guid pTenantID)
        {
            // A null or empty list, or an empty tenant, yields false before anything is written.
            if (pAnnouncements != null && pAnnouncements.Any()&& pTenantID != Guid.Empty)
            {
                if (pAnnouncements != null && pAnnouncements.Any()&& pTenantID != Guid.Empty)
                {
                    // Announcements with an empty ID are skipped without error and do not change
                    // the result.
                    foreach (Shared.Announcement mAnnouncement in pAnnouncements.Where(x => x.AnnouncementID != Guid.Empty))
                    {
                        // The existence check matches on AnnouncementID alone, across all tenants.
                        bool mIsExistingAnnouncement = await App.Database.Table<Shared.Announcement>().Where(x => x.AnnouncementID == mAnnouncement.AnnouncementID).CountAsync() > 0;
                        bool mContinueAfterDeleteCheck = false;

                        if (mIsExistingAnnouncement)
                        {
                            // Replace semantics: the stored announcement and its attachments are
                            // removed first. DeleteAnnouncement returns true for any non-empty ID,
                            // so the insert below always runs.
                            mContinueAfterDeleteCheck = await DeleteAnnouncement(mAnnouncement.AnnouncementID);
                        }
                        else
                        {
                            mContinueAfterDeleteCheck = true;
                        }

                        if (mContinueAfterDeleteCheck)
                        {
                            // The tenant comes from the parameter and overwrites any value already
                            // on the incoming object.
                            mAnnouncement.TenantID = pTenantID;
                            await App.Database.InsertAsync(mAnnouncement);

                            //Attachments
                            if (mAnnouncement.Attachments != null && mAnnouncement.Attachments.Any())
                            {
                                foreach (Shared.Attachment mAttachment in mAnnouncement.Attachments.Where(x => x.AttachmentID != Guid.Empty))
                                {
                                    // DeleteAnnouncement has already removed the attachments
                                    // stored under this announcement. A match found here is
                                    // therefore an attachment currently stored under some other
                                    // AnnouncementID.
                                    bool mIsExistingAttachment = await App.Database.Table<Shared.Attachment>().Where(x => x.AttachmentID == mAttachment.AttachmentID).CountAsync() > 0;
                                    if (mIsExistingAttachment)
                                    {
                                        // The incoming object, not the stored row, is passed to
                                        // DeleteAsync before the same attachment is inserted
                                        // again.
                                        await App.Database.DeleteAsync(mAttachment);
                                    }

                                    // Overwrites the attachment's parent link so that
                                    // Announcements() finds it by this AnnouncementID.
                                    mAttachment.AnnouncementID = mAnnouncement.AnnouncementID;
                                    await App.Database.InsertAsync(mAttachment);
                                }
                            }
                        }
                    }
                }

                // Returns true once the input checks pass, even if every item was skipped for an
                // empty ID.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts a record to the local SQLite database by announcement
        /// </summary>
        /// <param name="pAnnouncement">The record to be inserted</param>
        /// <returns>true if successful; else false</returns>
        public static async Task<bool> InsertAnnouncement(Shared.Announcement pAnnouncement, Guid pTenantID)
        {
            if (pAnnouncement != null && pTenantID != Guid.Empty)
            {
                // Wraps the single item in a list so that it follows the same replace-then-insert
                // path as InsertAnnouncements.
                List<Shared.Announcement> mAnnouncements = new List<Shared.Announcement>();
                mAnnouncements.Add(pAnnouncement);
                return await InsertAnnouncements(mAnnouncements, pTenantID);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Updates the Read Status of an announcement
        /// </summary>
        /// <param name="pAnnouncementID"></param>
        /// <returns>bool</returns> 
        public static async Task<bool> UpdateAnnouncementRead(Guid pAnnouncementID)
        {
            if (pAnnouncementID != Guid.Empty)
            {
                // Looks up by AnnouncementID only, with no tenant filter.
                var mAnnouncementToUpdate = await App.Database.Table<Shared.Announcement>().Where(x => x.AnnouncementID == pAnnouncementID).FirstOrDefaultAsync();
                if (mAnnouncementToUpdate != null)
                {
                    mAnnouncementToUpdate.IsRead = true;
                    // The read time is recorded in UTC.
                    mAnnouncementToUpdate.ReadOn = DateTime.UtcNow;
                    await App.Database.UpdateAsync(mAnnouncementToUpdate);
                }
                else
                {
                    // An unknown ID gives false and nothing is written.
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes all records from the local SQLite database
        /// </summary>
        /// <returns>True if successful; else false</returns>
        public static async Task<bool> DeleteAnnouncements(Guid pTenantID)
        {
            if (pTenantID != Guid.Empty)
            {
                // Unlike Announcements(), this also selects deleted and archived rows, so the
                // tenant's whole local set is cleared.
                var mAnnouncementsToDelete = await App.Database.Table<Shared.Announcement>().Where(x => x.TenantID == pTenantID).ToListAsync();
                if (mAnnouncementsToDelete != null && mAnnouncementsToDelete.Any())
                {
                    foreach (Shared.Announcement mAnnouncement in mAnnouncementsToDelete)
                    {
                        //Attachments
                        var mAttachmentsToDelete = await App.Database.Table<Shared.Attachment>().Where(x => x.AnnouncementID == mAnnouncement.AnnouncementID).ToListAsync();
                        // Child attachments are removed before their parent, the same order
                        // DeleteAnnouncement uses.
                        foreach (Shared.Attachment mAttachment in mAttachmentsToDelete)
                        {
                            await App.Database.DeleteAsync(mAttachment);
                        }

                        await App.Database.DeleteAsync(mAnnouncement);
                    }
                }
                // Returns true even when the tenant had no rows to delete.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes a specific record from the local SQLite database
        /// </summary>
        /// <returns>True if successful; else false</returns>
        public static async Task<bool> DeleteAnnouncement(Guid pAnnouncementID)
        {
            if (pAnnouncementID != Guid.Empty)
            {
                // Attachments are removed first, found by their parent link.
                var mAttachmentsToDelete = await App.Database.Table<Shared.Attachment>().Where(x => x.AnnouncementID == pAnnouncementID).ToListAsync();
                if (mAttachmentsToDelete != null && mAttachmentsToDelete.Any())
                {
                    foreach (Shared.Attachment mAttachment in mAttachmentsToDelete)
                    {
                        await App.Database.DeleteAsync(mAttachment);
                    }
                }
                // Attachments were already removed by AnnouncementID, so even if no announcement
                // row exists, any stray attachments for that ID are still cleared.
                var mAnnouncementToDelete = await App.Database.Table<Shared.Announcement>().Where(x => x.AnnouncementID == pAnnouncementID).FirstOrDefaultAsync();
                if (mAnnouncementToDelete != null)
                {
                    await App.Database.DeleteAsync(mAnnouncementToDelete);
                }
                // Returns true whether or not a row existed. InsertAnnouncements relies on this to
                // go ahead with the insert.
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
