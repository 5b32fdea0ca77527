using ChatApp.CrossPlatform.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform
{
    /// <summary>
    /// Static helpers for topics and their messages; a topic is written with its messages, and
    /// removing it removes its messages first.
    /// </summary>
    public class TopicDbContext : BaseDbContext<TopicDbContext>
    {
        //We use this syntax as we're using _AutoScroll_Up_Down behaviour for message listview and we're processing the messages
        //in descending order createdby desc and NOT ascending createdby asc after we receive the collection from database
        #region Get
        public static async Task<List<Topic>> Topics(Guid pGroupID, Guid pTenantID, bool pIsArchived = false)
        {
            if (pTenantID != Guid.Empty)
            {
                // Deleted topics are always excluded, and only those whose archive flag matches
                // pIsArchived are returned.
                var mTopics = await App.Database.Table<Topic>().Where(x => x.TenantID == pTenantID && x.GroupID == pGroupID && x.IsDeleted == false && x.IsArchived == pIsArchived).ToListAsync();

                if (mTopics != null && mTopics.Any())
                {
                    foreach (var topic in mTopics)
                    {
                        // Each topic's TopicMessages is filled from the table, ascending by
                        // CreatedOn, deleted messages left out; a topic with no messages keeps
                        // whatever list it had.
                        var mTopicMessages = await App.Database.Table<TopicMessage>().Where(x => x.TopicID == topic.TopicID && x.IsDeleted == false).OrderBy(x => x.CreatedOn).ToListAsync();

                        if (mTopicMessages != null && mTopicMessages.Any())
                        {
                            topic.TopicMessages = mTopicMessages;
                        }
                    }

                    return mTopics;
                }

                // A group with no matching topics yields null, the same as an empty tenant key.
                return null;
            }

            return null;
        }

        /// <summary>
        /// We use the date passed in to get the latest messages past that date to avoid duplicate topic messages
        /// for message listview when a broadcast is received.
        /// </summary>
        public static async Task<List<TopicMessage>> Get_TopicMessages_ForDisplay_AfterBroadcast(Guid pTopicID, DateTime? pLastMessageInThisTopicMessageCreatedOnDate, Guid pUserID)
        {
            // Messages written by pUserID are always left out, so only other users' posts come
            // back; deleted ones are not filtered here.
            if (pTopicID != Guid.Empty)
            {
                if (pLastMessageInThisTopicMessageCreatedOnDate != null)
                {
                    //Get the latest messages past the message date passed in and load via topic broadcast
                    return await App.Database.Table<TopicMessage>()
                        .Where
                        (
                            x => x.TopicID == pTopicID &&
                            x.CreatedOn > pLastMessageInThisTopicMessageCreatedOnDate &&
                            x.CreatedByUserID != pUserID
                        ).OrderBy(x => x.CreatedOn).ToListAsync();
                }
                else
                {
                    // With no reference date, the whole history from other users in this topic is
                    // returned.
                    return await App.Database.Table<TopicMessage>().Where(x => x.TopicID == pTopicID && x.CreatedByUserID != pUserID).OrderBy(x => x.CreatedOn).ToListAsync();
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the ID of this user's message by its creation time, matching at the precision of
        /// DateTime.ToString() in the current culture; the first match wins, and null means none.
        /// </summary>
        public static async Task<Guid?> Get_TopicMessage_ID(Guid pTopicID, Guid pUserID, DateTime pCreatedOn)
        {
            if (pTopicID != Guid.Empty && pUserID != Guid.Empty)
            {
                var mTopicMessages = await App.Database.Table<TopicMessage>().Where(x => x.TopicID == pTopicID && x.CreatedByUserID == pUserID && x.IsDeleted == false).ToListAsync();
                if (mTopicMessages != null && mTopicMessages.Any())
                {
                    foreach (var topicMessage in mTopicMessages)
                    {
                        // Two messages from the same user whose times format to the same text
                        // cannot be told apart here.
                        var mCreatedOn = topicMessage.CreatedOn;

                        //Ensure we convert date to string format so that it will always be consistent. Otherwise, there is
                        //a milliseconds issue during conversion and they will always fail comparison.
                        if (mCreatedOn.ToString() == pCreatedOn.ToString())
                        {
                            return topicMessage.TopicMessageID;
                        }
                    }
                }

                return null;
            }

            return null;
        }
        #endregion

        #region Post
        public static async Task<bool> InsertTopics(List<Topic> pTopics, Guid pTenantID)
        {
            if (pTopics != null && pTopics.Any() && pTenantID != Guid.Empty)
            {
                foreach (var topic in pTopics.Where(x => x.TopicID != Guid.Empty))
                {
                    // An existing topic is fully replaced: DeleteTopic drops its stored messages
                    // too, and only the messages sent on this topic are written back.
                    var mIsExistingTopic = await App.Database.Table<Topic>().Where(x => x.TopicID == topic.TopicID).CountAsync() > 0;
                    var mContinueAfterDeleteCheck = false;

                    if (mIsExistingTopic)
                    {
                        mContinueAfterDeleteCheck = await DeleteTopic(topic.TopicID);
                    }
                    else
                    {
                        mContinueAfterDeleteCheck = true;
                    }

                    if (mContinueAfterDeleteCheck)
                    {
                        topic.TenantID = pTenantID;
                        // Paging state comes from PagingData.PageKey when present, otherwise it is
                        // cleared to null.
                        topic.LastPageRetrieved = topic.PagingData != null ? (Guid?)topic.PagingData.PageKey : null;
                        await App.Database.InsertAsync(topic);

                        // TopicMessages must not be null here, or the loop throws after the topic
                        // row has already been inserted.
                        foreach (var topicMessage in topic.TopicMessages.Where(x => x.TopicMessageID != Guid.Empty))
                        {
                            var mIsExistingTopicMessage = await App.Database.Table<TopicMessage>().Where(x => x.TopicMessageID == topicMessage.TopicMessageID).CountAsync() > 0;

                            if (mIsExistingTopicMessage)
                            {
                                // Delete then insert replaces a message row with the same
                                // TopicMessageID.
                                await App.Database.DeleteAsync(topicMessage);
                            }

                            await App.Database.InsertAsync(topicMessage);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Wraps the single topic in a list so it follows the same replace rules as InsertTopics.
        /// </summary>
        public static async Task<bool> InsertTopic(Topic pTopic, Guid pTenantID)
        {
            if (pTopic != null && pTenantID != Guid.Empty)
            {
                var mTopics = new List<Topic>();
                mTopics.Add(pTopic);

                return await InsertTopics(mTopics, pTenantID);
            }

            return false;
        }

        /// <summary>
        /// Messages are written as given, with no tenant or topic stamping; entries with an empty
        /// ID are skipped.
        /// </summary>
        public static async Task<bool> InsertTopicMessages(List<TopicMessage> pTopicMessages)
        {
            if (pTopicMessages != null && pTopicMessages.Any())
            {
                foreach (var topicMessage in pTopicMessages.Where(x => x.TopicMessageID != Guid.Empty))
                {
                    var mIsExistingTopicMessage = await App.Database.Table<TopicMessage>().Where(x => x.TopicMessageID == topicMessage.TopicMessageID).CountAsync() > 0;

                    if (mIsExistingTopicMessage)
                    {
                        await App.Database.DeleteAsync(topicMessage);
                    }

                    await App.Database.InsertAsync(topicMessage);
                }

                return true;
            }

            return false;
        }

        public static async Task<bool> InsertTopicMessage(TopicMessage pTopicMessage)
        {
            if (pTopicMessage != null)
            {
                var mTopicMessages = new List<TopicMessage>();
                mTopicMessages.Add(pTopicMessage);

                return await InsertTopicMessages(mTopicMessages);
            }

            return false;
        }
        #endregion

        #region Put
        /// <summary>
        /// Stores the page key for the next fetch; null clears it. An unknown topic is ignored and
        /// still returns true.
        /// </summary>
        public static async Task<bool> UpdateTopicPagingData(Guid pTopicID, Guid? pLastPageRetrieved)
        {
            if (pTopicID != Guid.Empty)
            {
                var mTopic = await App.Database.Table<Topic>().Where(x => x.TopicID == pTopicID).FirstOrDefaultAsync();

                if (mTopic != null)
                {
                    mTopic.LastPageRetrieved = pLastPageRetrieved;
                    await App.Database.UpdateAsync(mTopic);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// One UPDATE adds one to the stored count, so two concurrent increments both count.
        /// </summary>
        public static async Task<bool> IncrementUnreadMessageCount(Guid pTopicID)
        {
            if (pTopicID != Guid.Empty)
            {
                await App.Database.ExecuteAsync("UPDATE Topic SET UnreadMessageCount = UnreadMessageCount + 1 WHERE TopicID = ?", pTopicID);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Every unread message in the topic is marked read with a UTC time, and the count drops by
        /// one per message but never below zero, e.g. a count of 2 with 3 unread messages ends at
        /// 0.
        /// </summary>
        public static async Task<bool> UpdateTopicMessagesRead(Guid pTopicID)
        {
            if (pTopicID != Guid.Empty)
            {
                var mTopic = await App.Database.Table<Topic>().Where(x => x.TopicID == pTopicID).FirstOrDefaultAsync();

                if (mTopic != null)
                {
                    //Get unread messages for current topic
                    mTopic.TopicMessages = await App.Database.Table<TopicMessage>().Where(x => x.TopicID == pTopicID && x.IsRead == false).OrderBy(x => x.CreatedOn).ToListAsync();

                    //Mark messages as read for topic
                    if (mTopic.TopicMessages != null && mTopic.TopicMessages.Any())
                    {
                        foreach (var message in mTopic.TopicMessages)
                        {
                            message.IsRead = true;
                            message.ReadOn = DateTime.UtcNow;
                            await App.Database.UpdateAsync(message);

                            mTopic.UnreadMessageCount = (mTopic.UnreadMessageCount - 1 >= 0) ? mTopic.UnreadMessageCount - 1 : 0;
                        }

                        // The topic row is saved only when at least one message changed.
                        await App.Database.UpdateAsync(mTopic);
                    }
                }

                return true;
            }

            return false;
        }
        #endregion

        #region Delete
        public static async Task<bool> DeleteTopics(Guid pGroupID, Guid pTenantID, bool pIsArchived = false)
        {
            if (pTenantID != Guid.Empty)
            {
                // Unlike Topics, this also picks up topics flagged deleted, as long as the archive
                // flag matches.
                var mTopicsToDelete = await App.Database.Table<Topic>().Where(x => x.TenantID == pTenantID && x.GroupID == pGroupID && x.IsArchived == pIsArchived).ToListAsync();
                if (mTopicsToDelete != null && mTopicsToDelete.Any())
                {
                    foreach (var topic in mTopicsToDelete)
                    {
                        var mTopicMessagesToDelete = await App.Database.Table<TopicMessage>().Where(x => x.TopicID == topic.TopicID).ToListAsync();
                        if (mTopicMessagesToDelete != null && mTopicMessagesToDelete.Any())
                        {
                            foreach (var topicMessage in mTopicMessagesToDelete)
                            {
                                await App.Database.DeleteAsync(topicMessage);
                            }
                        }

                        await App.Database.DeleteAsync(topic);
                    }
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Messages are removed first and by TopicID alone, so they go even when no topic row
        /// exists.
        /// </summary>
        public static async Task<bool> DeleteTopic(Guid pTopicID)
        {
            if (pTopicID != Guid.Empty)
            {
                var mTopicMessages = await App.Database.Table<TopicMessage>().Where(x => x.TopicID == pTopicID).ToListAsync();
                if(mTopicMessages != null && mTopicMessages.Any())
                {
                    foreach (var topicMessage in mTopicMessages)
                    {
                        await App.Database.DeleteAsync(topicMessage);
                    }
                }

                var mTopicToDelete = await App.Database.Table<Topic>().Where(x => x.TopicID == pTopicID).FirstOrDefaultAsync();
                if (mTopicToDelete != null)
                {
                    await App.Database.DeleteAsync(mTopicToDelete);
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Removes only the message row; the topic's UnreadMessageCount is not adjusted.
        /// </summary>
        public static async Task<bool> Delete_TopicMessage(Guid pTopicMessageID)
        {
            if (pTopicMessageID != Guid.Empty)
            {
                var mTopicMessage = await App.Database.Table<TopicMessage>().Where(x => x.TopicMessageID == pTopicMessageID).FirstOrDefaultAsync();
                if(mTopicMessage != null)
                {
                    await App.Database.DeleteAsync(mTopicMessage);
                }

                return true;
            }

            return false;
        }
        #endregion
    }
}
