/*
 * Tests the per-page refresh timer kept by DataRefreshUtility: a page name with no recorded
 * refresh is due, a page stamped just now is not, and one stamped over thirty seconds ago is due
 * again.
 */
using System;
using ChatApp.CrossPlatform;
using Xunit;

namespace ChatApp.Tests.UI
{
	public class DataRefreshUtilityTests
	{
		[Fact]
		public void RefreshIsDueThirtySecondsAfterTheLastOne()
		{
			Assert.True(DataRefreshUtility.IsDataRefreshNeeded("NeverRefreshedPage"));

			DataRefreshUtility.SetLastRefreshDateTimeToNow("TestPage");
			Assert.False(DataRefreshUtility.IsDataRefreshNeeded("TestPage"));

			// Backdating by 31 seconds puts the stamp clearly past the thirty-second limit rather
			// than on it.
			DataRefreshUtility.SetLastRefreshDateTime("TestPage", DateTime.Now.AddSeconds(-31));
			Assert.True(DataRefreshUtility.IsDataRefreshNeeded("TestPage"));
		}

		[Fact]
		public void RefreshAllPagesMakesEveryListPageDue()
		{
			string[] pages = { "AddDirectMessagePage", "AnnouncementListPage", "DirectMessageListPage", "GroupListPage",
				"GroupUserListPage", "TopicListPage", "DirectMessageListArchivedPage", "TopicListArchivedPage" };
			foreach (string page in pages)
				DataRefreshUtility.SetLastRefreshDateTimeToNow(page);

			// Every page is stamped first, so only this call can make them due.
			DataRefreshUtility.RefreshAllPages();

			Assert.All(pages, page => Assert.True(DataRefreshUtility.IsDataRefreshNeeded(page)));
		}
	}
}
