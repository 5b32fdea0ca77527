/*
 * Checks the read-status label for a direct message. Only the viewing user's own messages get one:
 * "(Read)" when all other users have read it, and "(Read by n)" when only some have.
 */
using System;
using ChatApp.CrossPlatform.Shared;
using Xunit;

namespace ChatApp.Tests.UI
{
	public class MessageStatusTextTests
	{
		[Fact]
		public void OwnMessagesTellWhoReadThemOthersShowNothing()
		{
			Guid me = Guid.NewGuid();
			Assert.Equal("(Read)", SharedHelper.GetMessageStatusText(me, new DirectMessage { CreatedByUserID = me, ReadByOtherUsersCount = 2, ReadByOtherUsersAll = true }));
			Assert.Equal("(Read by 1)", SharedHelper.GetMessageStatusText(me, new DirectMessage { CreatedByUserID = me, ReadByOtherUsersCount = 1 }));
			// With no readers the label is empty.
			Assert.Equal("", SharedHelper.GetMessageStatusText(me, new DirectMessage { CreatedByUserID = me }));
			// Another user's message gets no label, even when it has been read.
			Assert.Equal("", SharedHelper.GetMessageStatusText(me, new DirectMessage { CreatedByUserID = Guid.NewGuid(), ReadByOtherUsersCount = 1, ReadByOtherUsersAll = true }));
		}
	}
}
