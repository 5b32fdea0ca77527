/*
 * Sends chat messages to the server, mirrors each sent one into the local topic cache, and fetches
 * single messages by ID. Send_Message chains two private steps. First, Create_Message posts the
 * content through TaskQueue with a token-built API client. Then, only if the server hands back the
 * stored message, Insert_TopicMessage writes it locally, already marked read. Failures here come
 * back as null, and an Unauthorized status does not raise the app-wide event.
 */
using ChatApp.CrossPlatform.Integration.ChatAppApiClient;
using ChatApp.CrossPlatform.Integration.ChatAppApiClient.Context;
using ChatApp.CrossPlatform.Shared;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Threading.Tasks;

namespace ChatApp.CrossPlatform
{
    public class MessageProcessor : BaseProcessor<MessageProcessor>
    {
        #region Get

        /// <summary>
        /// Returns null for an empty topic or message ID, an unsuccessful reply, or a reply with no
        /// Data.
        /// </summary>
        public async Task<Message> Get_Topic_Message(Guid pTopicID, Guid pMessageID, string pCurrentUserToken)
        {
            if (pTopicID != Guid.Empty && pMessageID != Guid.Empty)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    //Download topic messages
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<Message> mResponse = await MessageContext.Get_Topic_Message(mApiClient, pTopicID, pMessageID);
                    if (mResponse.Success)
                    {
                        if (mResponse.Data != null) return mResponse.Data.Value;
                    }
                    return null;
                });
            }
            return null;
        }

        #endregion

        #region Send

        public async Task<TopicMessage> Send_Message(Guid pTopicID, string pContent, string pCurrentUserToken, Guid pCurrentUserID, string pCurrentUserName)
        {
            //"Send" message
            Message mNewMessage = new Message { Content = pContent };
            // Only Content is filled in. The server's copy supplies the MessageID used as
            // TopicMessageID, both in the cache and in the returned object.
            Message mAddedNewMessage = await Create_Message(pTopicID, mNewMessage, pCurrentUserToken);

            if (mAddedNewMessage != null)
            {
                // The insert's result is not checked. If it returns false, for example because
                // pCurrentUserID is empty, the TopicMessage below is still returned.
                await Insert_TopicMessage(pTopicID, mAddedNewMessage, pCurrentUserID, pCurrentUserName);

                //Convert to topic message
                TopicMessage mNewTopicMessage = new TopicMessage
                {
                    TopicMessageID = mAddedNewMessage.MessageID,
                    TopicID = pTopicID,
                    Content = mAddedNewMessage.Content,
                    CreatedOn = DateTime.UtcNow,
                    CreatedByUserID = pCurrentUserID,
                    CreatedByName = pCurrentUserName,
                    IsRead = true,
                    ReadOn = DateTime.UtcNow
                };

                // Built separately from the cached row with its own DateTime.UtcNow reads, so
                // CreatedOn and ReadOn can differ slightly from the stored values.
                return mNewTopicMessage;
            }
            return null;
        }


        #endregion

        #region Create

        private async Task<Message> Create_Message(Guid pTopicID, Message pMessage, string pCurrentUserToken)
        {
            // A null message or an empty topic skips the server call and yields null, which
            // Send_Message treats as a failed send.
            if (pTopicID != Guid.Empty && pMessage != null)
            {
                return await TaskQueue.Enqueue_Async(async () =>
                {
                    Integration.ChatAppApiClient.ChatAppApiClient mApiClient = new Integration.ChatAppApiClient.ChatAppApiClient(pCurrentUserToken);
                    Integration.ApiClientResponse<Message> mResponse = await MessageContext.Create_Message(mApiClient, pTopicID, pMessage);
                    if (mResponse.Success)
                    {
                        if (mResponse.Data != null) return mResponse.Data.Value;
                    }
                    return null;
                });
            }
            return null;
        }

        #endregion

        #region Insert 

        private async Task<bool> Insert_TopicMessage(Guid pTopicID, Message pMessage, Guid pCreatedByUserID, string pCreatedByName)
        {
            // All three checks must pass. An empty creator ID returns false without writing, even
            // though Send_Message has already created the message on the server.
            if (pTopicID != Guid.Empty && pMessage != null && pCreatedByUserID != Guid.Empty)
            {
                TopicMessage mTopicMessage = new TopicMessage()
                {
                    TopicMessageID = pMessage.MessageID,
                    TopicID = pTopicID,
                    Content = pMessage.Content,
                    CreatedOn = DateTime.UtcNow,
                    CreatedByUserID = pCreatedByUserID,
                    CreatedByName = pCreatedByName,
                    IsRead = true,
                    ReadOn = DateTime.UtcNow
                };

                // The row is stored with IsRead true and ReadOn set to now, so a message sent from
                // this device starts out read locally.
                return await TopicDbContext.InsertTopicMessage(mTopicMessage);
            }
            return false;
        }

        #endregion
    }
}
