/*
 * Looks up and saves local download records for attachments in the app's SQLite database. Each
 * query runs through the base class's AttemptAndRetry, which retries when a SQLiteException is
 * thrown. Saving one record goes through the same path as saving a list, and a record that already
 * exists for an attachment is deleted and then inserted again.
 */
using ChatApp.CrossPlatform.Shared;
using ChatApp.CrossPlatform.Utilities;
using Plugin.Connectivity.Abstractions;
using Polly;
using Polly.Retry;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform
{
    public class AttachmentDbContext : BaseDbContext<AttachmentDbContext>
    {
        public static async Task<LocalDownload> LocalDownload(Guid pAttachmentID, string pFileLocation)
        {
            // An empty attachment ID returns null without querying. A match must agree on both
            // AttachmentID and ResourceURL.
            if (!pAttachmentID.Equals(Guid.Empty))
                return await (AttemptAndRetry(() => App.Database.Table<LocalDownload>().Where(x => x.AttachmentID == pAttachmentID && x.ResourceURL == pFileLocation).FirstOrDefaultAsync())).ConfigureAwait(continueOnCapturedContext: false);
            return null;
        }

        public static async Task InsertLocalDownload(LocalDownload pLocalDownload)
        {
            if (pLocalDownload != null)
            {
                List<LocalDownload> mLocalDownloads = new List<LocalDownload>();
                // The single record is wrapped in a list so it can reuse the batch insert path.
                mLocalDownloads.Add(pLocalDownload);
                await (InsertLocalDownloads(mLocalDownloads));
            }
        }

        public static async Task InsertLocalDownloads(List<LocalDownload> pLocalDownloads)
        {
            // Records with an empty AttachmentID are dropped and never stored.
            List<LocalDownload> mLocalDownloads = pLocalDownloads.Where(x => !x.AttachmentID.Equals(Guid.Empty)).ToList();
            if (mLocalDownloads != null && mLocalDownloads.Any())
            {
                foreach (LocalDownload localDownload in mLocalDownloads)
                {
                    // The existence check compares AttachmentID only, not ResourceURL.
                    bool mIsExistingDownload = await (AttemptAndRetry(() => App.Database.Table<LocalDownload>().Where(x => x.AttachmentID == localDownload.AttachmentID).CountAsync())).ConfigureAwait(continueOnCapturedContext: false) > 0;
                    if (mIsExistingDownload == true)
                    {
                        // Deleting first makes the following insert act as a replace for an
                        // attachment that is already stored.
                        await (AttemptAndRetry(() => App.Database.DeleteAsync(localDownload))).ConfigureAwait(continueOnCapturedContext: false);
                    }
                    await (AttemptAndRetry(() => App.Database.InsertAsync(localDownload))).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
        }
    }
}
