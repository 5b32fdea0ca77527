/*
 * Keeps one SignalR hub connection on the app instance and routes the server's four broadcast
 * events to the processors that load the new data. ConfirmConnection decides whether a new
 * connection is needed, and ConnectToChatHub builds it, registers the handlers and starts it
 * through Connect. Every handler reads the current user ID, token and tenant from App.Instance
 * when the event arrives.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using ChatApp.CrossPlatform.Shared;

namespace ChatApp.CrossPlatform
{
    public class ChatHubUtility
    {
        public static void ConfirmConnection()
        {
            // Builds a new connection only when none exists or it is fully disconnected, as
            // Logout leaves it; connecting or reconnecting states are left alone.
            if (App.Instance.ChatHubConnection == null || App.Instance.ChatHubConnection.State == ConnectionState.Disconnected)
            {
                ConnectToChatHub();
            }
        }

        public async static void ConnectToChatHub()
        {
            // A connection that ended is released before the next one replaces it.
            App.Instance.ChatHubConnection?.Dispose();
            // The base URL is a format string, and "broadcast" fills its placeholder.
            App.Instance.ChatHubConnection = new HubConnection(string.Format(ChatApp.CrossPlatform.Shared.StaticReference.CHATAPP_API_BASE_URL(), "broadcast"));
            App.Instance.ChatHubConnection.Headers.Add("UserToken", App.Instance.CurrentUserToken);
            // The proxy and its handlers must exist before Start, since the SignalR client does
            // not allow adding hub proxies to a started connection.
            IHubProxy hubProxy = App.Instance.ChatHubConnection.CreateHubProxy("ChatHub");

            // The server sends the message ID first and the thread ID second.
            hubProxy.On<Guid, Guid>("broadcastNewDirectMessage",
                (mDirectMessageID, mDirectMessageThreadID) => ShowDirectMessage(mDirectMessageID, mDirectMessageThreadID)
            );

            // Only the message ID reaches the processor; the topic ID is received but not
            // forwarded.
            hubProxy.On<Guid, Guid>("broadcastNewTopicMessage",
                (mTopicID, mMessageID) => ShowTopicMessage(mTopicID, mMessageID)
            );

            hubProxy.On<Guid, Guid>("broadcastNewTopic",
                (mGroupID, mTopicID) => ShowTopic(mGroupID, mTopicID)
            );

            hubProxy.On<Guid>("broadcastNewUpdatedAnnouncement",
                (announcementID) => ShowAnnouncement(announcementID)
            );

            // Connect's result is not used here, so a failed start shows only through the
            // connection's State, which ConfirmConnection checks on its next call.
            await Connect();
        }


        static async Task<bool> Connect()
        {
            try
            {
                await App.Instance.ChatHubConnection.Start();
                return true;
            }
            catch (Exception)
            {
                // Any exception from Start is swallowed and reported as false.
                return false;
            }
        }


        public async static void ShowDirectMessage(Guid pDirectMessageID, Guid pDirectMessageThreadID)
        {
            await DirectMessageProcessor.Instance.Get_Broadcasted_Direct_Message_API(
                 App.Instance.CurrentUserID, // mApiSendingUserID
                 pDirectMessageID,
                 pDirectMessageThreadID,
                 App.Instance.CurrentUserToken,
                 App.Instance.Tenant.TenantID
             );
        }


        public async static void ShowTopicMessage(Guid pTopicID, Guid pTopicMessageID)
        {
            await TopicProcessor.Instance.Get_Broadcasted_Topic_Message_API(
                pTopicMessageID,
                App.Instance.CurrentUserID,
                App.Instance.CurrentUserToken
            );
        }


        public async static void ShowTopic(Guid pGroupID, Guid pTopicID)
        {
            await TopicProcessor.Instance.Get_Broadcasted_Topic_API(
                pGroupID,
                pTopicID,
                App.Instance.Tenant.TenantID,
                App.Instance.CurrentUserToken
            );
        }


        public async static void ShowAnnouncement(Guid pAnnouncementID)
        {
            // The announcement ID is not used; the user's whole announcement list is refreshed
            // instead.
            await AnnouncementProcessor.Instance.Refresh_UserAnnouncements(
                App.Instance.CurrentUserID,
                App.Instance.CurrentUserToken,
                App.Instance.Tenant.TenantID,
                true
            );
        }
    }
}
