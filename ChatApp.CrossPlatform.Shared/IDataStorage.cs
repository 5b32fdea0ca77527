/*
 * Platform contract for opening read and write streams by Uri and choosing attachment download
 * locations.
 */
using System;
using System.IO;
namespace ChatApp.CrossPlatform.Shared
{
  public interface IDataStorage
  {
	  Stream OpenReadFileStream(Uri location);
	  Stream OpenWriteFileStream(Uri location);
	  Uri AttachmentDownloadLocation(bool pIsTemporary = false);
  }
}
