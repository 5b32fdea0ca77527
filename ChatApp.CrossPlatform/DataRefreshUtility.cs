/*
 * Tracks when each page's data was last refreshed, keyed by a page identifier string, in one
 * dictionary on a private static instance. Pages stamp their key and ask IsDataRefreshNeeded
 * whether the configured interval has passed. RefreshAllPages backdates the known page keys so
 * that their next check asks for a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChatApp.CrossPlatform.Shared;

namespace ChatApp.CrossPlatform
{
    public class DataRefreshUtility
    {
        private static DataRefreshUtility Instance = new DataRefreshUtility();

        public DataRefreshUtility()
        {

        }

        private Dictionary<string, DateTime> mLastRefreshDictionary = new Dictionary<string, DateTime>();


        /// <summary>
        /// A page keyed per group, e.g. "TopicListPage" and the group's ID, takes the time set for
        /// the page's own key.
        /// </summary>
        public static void SetLastRefreshDateTime(string pModelIdentifier, DateTime pDateTime)
        {
            // ToList copies the matching keys first, since changing a dictionary while enumerating
            // its Keys throws. For example, "TopicListPage" also updates keys that begin with it,
            // but not "TopicListArchivedPage".
            foreach (string lModelIdentifier in Instance.mLastRefreshDictionary.Keys.Where(x => x.StartsWith(pModelIdentifier)).ToList())
            {
                Instance.mLastRefreshDictionary[lModelIdentifier] = pDateTime;
            }
            Instance.mLastRefreshDictionary[pModelIdentifier] = pDateTime;
        }


        public static void SetLastRefreshDateTimeToNow(string pModelIdentifier)
        {
            // Unlike SetLastRefreshDateTime, this updates only the exact key.
            Instance.mLastRefreshDictionary[pModelIdentifier] = DateTime.Now;
        }


        public static bool IsDataRefreshNeeded(string pModelIdentifier)
        {
            // A key that was never stamped falls back to zero ticks, so the elapsed time is far
            // larger than any practical interval.
            DateTime mLastRefreshDateTime = new DateTime(0);
            if(Instance.mLastRefreshDictionary.ContainsKey(pModelIdentifier))
            {
                mLastRefreshDateTime = Instance.mLastRefreshDictionary[pModelIdentifier];
            }

            // If the interval were 300 seconds, a page stamped 200 seconds ago returns false and
            // one stamped 300 seconds ago returns true.
            if (DateTime.Now.ToUnixTimeSeconds() - mLastRefreshDateTime.ToUnixTimeSeconds() >= StaticReference.CHATAPP_DATA_REFRESH_INTERVAL_SECONDS)
                return true;

            return false;
        }


        public static void RefreshAllPages()
        {
            // Each page key, along with the keys that begin with it, is moved seven days into the
            // past.
            DataRefreshUtility.SetLastRefreshDateTime("AddDirectMessagePage", DateTime.UtcNow.AddDays(-7));
            DataRefreshUtility.SetLastRefreshDateTime("AnnouncementListPage", DateTime.UtcNow.AddDays(-7));
            DataRefreshUtility.SetLastRefreshDateTime("DirectMessageListPage", DateTime.UtcNow.AddDays(-7));
            DataRefreshUtility.SetLastRefreshDateTime("GroupListPage", DateTime.UtcNow.AddDays(-7));
            DataRefreshUtility.SetLastRefreshDateTime("GroupUserListPage", DateTime.UtcNow.AddDays(-7));
            DataRefreshUtility.SetLastRefreshDateTime("TopicListPage", DateTime.UtcNow.AddDays(-7));
            DataRefreshUtility.SetLastRefreshDateTime("DirectMessageListArchivedPage", DateTime.UtcNow.AddDays(-7));
            DataRefreshUtility.SetLastRefreshDateTime("TopicListArchivedPage", DateTime.UtcNow.AddDays(-7));
        }
    }
}
