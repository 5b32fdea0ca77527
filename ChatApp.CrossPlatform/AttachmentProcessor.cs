/*
 * Records and looks up attachments already downloaded to the device, pairing each attachment ID
 * with its file location in the local database.
 */
using System;
using System.Threading.Tasks;

using ChatApp.CrossPlatform.Shared;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;

namespace ChatApp.CrossPlatform
{
	public class AttachmentProcessor : BaseProcessor<AttachmentProcessor>
	{
		public async Task<LocalDownload> Get_DownloadedAttachment(Guid pAttachmentID, string pFileLocation)
		{
			// An empty attachment ID gives null here, and Insert_LocalDownload likewise writes
			// nothing for it.
			if (pAttachmentID != Guid.Empty)
			{
				return await AttachmentDbContext.LocalDownload(pAttachmentID, pFileLocation);
			}

			return null;
		}

		public async Task Insert_LocalDownload(Guid pAttachmentID, string pFileLocation)
		{
			if (pAttachmentID != Guid.Empty)
			{
				LocalDownload mLocalDownload = new LocalDownload()
				{
					AttachmentID = pAttachmentID,
					ResourceURL = pFileLocation
				};

				await AttachmentDbContext.InsertLocalDownload(mLocalDownload);
			}
		}
	}
}
