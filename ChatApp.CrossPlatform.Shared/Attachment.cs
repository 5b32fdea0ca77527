/*
 * One file attached to an announcement, stored as a SQLite row keyed by AttachmentID and linked to
 * its announcement through AnnouncementID.
 */
using System;
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
	public class Attachment
    {
        [PrimaryKey]
        public Guid AttachmentID{ get; set; }

        public Guid AnnouncementID { get; set; }

        public string AttachmentFileName { get; set; }

        public string AzureStorageName { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// Nullable, so a row may have no known size.
        /// </summary>
        public int? SizeInBytes { get; set; }

        public string AzureFileURL { get; set; }
    }
}
