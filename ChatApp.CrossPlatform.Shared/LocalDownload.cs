/*
 * Pairs an attachment ID, used as the SQLite primary key, with a resource URL, so each attachment
 * has at most one row.
 */
using System;
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
	public class LocalDownload
    {
        [PrimaryKey]
        public Guid AttachmentID { get; set; }

        public string ResourceURL { get; set; }
    }
}
