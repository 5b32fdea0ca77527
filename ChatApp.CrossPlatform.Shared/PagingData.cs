using System;

namespace ChatApp.CrossPlatform.Shared
{
	/// <summary>
	/// For paging, the application gets and updates a PagingData object.  One ot more messages may
	/// be retrieved per page key
	/// </summary>
	public class PagingData
    {
        /// <summary>
        /// PageKey, OriginalRequestDateTime and RetrievedMessageCount identify and track a paging
        /// request; RemainingMessageCount is the number of messages not yet retrieved.
        /// </summary>
        public PagingData()
        {
        }

	    public Guid PageKey { get; set; }
	    public DateTime OriginalRequestDateTime { get; set; }

	    public int RetrievedMessageCount { get; set; }
	    public int RemainingMessageCount { get; set; }
    }
}
