/*
 * Shows one chat topic and lets the user pin or unpin it. The constructor copies the topic into
 * static fields, which every instance of the page shares, and keeps a separate list of its
 * messages. When the page appears, it marks the topic's messages read on the server if any are
 * unread. ReloadData is reached through ReloadDataFromEventSubscription. It fetches messages newer
 * than the newest one held, drops any already present, and publishes the batch through the static
 * BroadcastedMessages collection. On iOS the toolbar gets a back button and, with permission, a
 * pin toggle.
 */
using ChatApp.CrossPlatform.Shared;

using Plugin.Connectivity;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
	public partial class TopicChatPage : ContentPage, IConnectivity, IRefreshable
	{
        #region Constructor

        /// <summary>
        /// pCameFromArchivedPage decides whether the back button closes the page with PopAsync
        /// (true) or PopModalAsync (false). It also turns off sending new messages.
        /// </summary>
        public TopicChatPage(Topic pTopic, bool pCameFromArchivedPage = false)
		{
			InitializeComponent();

			Topic = pTopic;

			// Every value below goes into a static field, so opening another page replaces what
			// this one set.
			if (Topic != null)
			{
				TopicName = Topic.Name;
                mPinTopic = Topic.IsPinned;
                mPinTopicText = mPinTopic ? "Unpin" : "Pin";
				TopicID = Topic.TopicID;
				SenderID = App.Instance.CurrentUserID;
				GroupID = Topic.GroupID;
                PageKey = Topic.LastPageRetrieved;
                CameFromArchivedPage = pCameFromArchivedPage;
                SentAtLeastOneMessage = false;
                CanAddMessage = pCameFromArchivedPage ? false : true;
                // The page keeps its own copy, so a broadcast batch is added once to each list.
                Topic.TopicMessages = Topic.TopicMessages ?? new List<TopicMessage>();
                TopicMessages = new List<TopicMessage>(Topic.TopicMessages);
			}

            // This page only sets the flag and never clears it.
            if(pCameFromArchivedPage)
            {
                HasViewedArchivedMessage = true;
            }

            SetupInterface();
		}

        #endregion

        #region Methods

        public void SetupInterface()
        {
            Title = Topic.Name;

            SetupNavBar();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Only iOS shows this alert. It is awaited before the read-marking call below runs.
            if(Device.RuntimePlatform == Device.iOS && !CanAddMessage)
            {
                await DisplayAlert("Inactive Topic", "This topic is no longer active in GlowChat, therefore you are no longer able to send new messages.", "OK");
            }

            // Update unread messages here
            if (Topic.UnreadMessageCount > 0 && Topic.UnreadMessageCount != null)
            {
                // Only the server state changes here. The local UnreadMessageCount is reset in
                // ReloadData, and only when new messages arrive.
                await BaseProcessor<TopicProcessor>.Instance.Update_Topic_MarkAllMessagesRead(Topic.TopicID, App.Instance.CurrentUserToken);
            }
        }

        /// <summary>
        /// pArg1 is ignored. The parameter only lets the method fit the event subscription's call
        /// shape.
        /// </summary>
        public async Task ReloadDataFromEventSubscription(bool? pArg1 = null)
        {
            await ReloadData();
        }

        private async Task ReloadData()
        {
            // Both checks are needed because a Guid? can hold Guid.Empty as well as null.
            if (TopicID.HasValue && TopicID != Guid.Empty)
            {
                // The newest CreatedOn held is the cutoff for the fetch. For messages from 10:00
                // and 10:05 it is 10:05, and with no messages null is sent.
                DateTime? mMaxDateCreatedOn = (Topic.TopicMessages == null || !Topic.TopicMessages.Any()) ? null : (DateTime?)Topic.TopicMessages.Max(x => x.CreatedOn);

                List<TopicMessage> mNewMessagesReceivedFromBroadcast = await BaseProcessor<TopicProcessor>.Instance.Get_Topic_Message_For_Display_After_Broadcast_API(TopicID.Value, mMaxDateCreatedOn, App.Instance.CurrentUserID, App.Instance.CurrentUserToken);
                // A reload that ran alongside another may fetch what that one already added.
                mNewMessagesReceivedFromBroadcast = mNewMessagesReceivedFromBroadcast?.Where(m => !Topic.TopicMessages.Any(x => x.TopicMessageID == m.TopicMessageID)).ToList();

                if (mNewMessagesReceivedFromBroadcast != null && mNewMessagesReceivedFromBroadcast.Any())
                {
                    // Clearing first leaves BroadcastedMessages holding only the latest batch, not
                    // the full history.
                    BroadcastedMessages.Clear();
                    BroadcastedMessages.AddRange(mNewMessagesReceivedFromBroadcast);

                    // Both lists are appended because the constructor made TopicMessages a
                    // separate copy.
                    TopicMessages.AddRange(mNewMessagesReceivedFromBroadcast);
                    Topic.TopicMessages.AddRange(mNewMessagesReceivedFromBroadcast);

                    Topic.UnreadMessageCount = 0;
                }
            }
        }

        public void SetupNavBar()
        {
            if(Device.RuntimePlatform == Device.iOS)
            {
                // Priority 1 keeps this button apart from the pin item, which is found later by
                // priority 0.
                ToolbarItems.Add(new ToolbarItem("", "arrowLeft.gif", async () => 
                {
                    if(CameFromArchivedPage)
                    {
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await Navigation.PopModalAsync();
                    }

                }, ToolbarItemOrder.Primary, 1));

                // The user's permission and the topic's own flag must both allow pinning.
                if(App.Instance.CurrentUser.Permissions.CanPinTopics && Topic.CanPinTopic)
                {
                    ToolbarItems.Add(new ToolbarItem(mPinTopicText, "", async () => 
                    {
                        bool mAnswer = await DisplayAlert(string.Format("{0} Topic", mPinTopicText), string.Format("Do you really want to {0} this topic?", mPinTopicText.ToLower()), "Yes", "No");

                        if (mAnswer == true)
                        {
                            // The text flips before the server calls, so it names the next action.
                            // For example, confirming "Pin" leaves it as "Unpin".
                            mPinTopicText = mPinTopicText == "Pin" ? "Unpin" : "Pin";

                            await BaseProcessor<TopicProcessor>.Instance.Update_Topic_Pin(Topic.TopicID, App.Instance.CurrentUserToken);

                            // IsPinned flips between the delete and the insert, so the stored
                            // topic carries the new state.
                            await BaseProcessor<TopicProcessor>.Instance.Delete_Topic(Topic.TopicID);
                            mPinTopic = !mPinTopic;
                            Topic.IsPinned = mPinTopic;
                            await BaseProcessor<TopicProcessor>.Instance.Insert_Topic(Topic, App.Instance.Tenant.TenantID);

                            // Priority 0 is the priority the pin item was created with.
                            MenuItem mPinToolbarItem = ToolbarItems.Where(x => x.Priority == 0).FirstOrDefault();
                            mPinToolbarItem.Text = mPinTopicText;
                        }
                    }, ToolbarItemOrder.Primary, 0));
                }
           }
        }

        private string DataRefreshIdentifier()
        {
            return "TopicChatPage";
        }

        /// <summary>
        /// Each call adds another handler, so calling it twice shows two alerts per change.
        /// </summary>
        public void SetupConnectivity()
        {
            CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                // Reading .Result blocks, so the reachability check (5000 ms timeout) runs on a
                // background task. The alert is then sent back to the main thread.
                Task.Factory.StartNew(() =>
                {
                    bool mIsReachable = CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        string mText = mIsReachable ? "Connected: Yes" : "Connected: No";

                        DisplayAlert("Connectivity Changed", mText, "OK");
                    });

                });
            };
        }

        #endregion

        #region Properties

        /// <summary>
        /// The collection is static and shared across pages, and each reload batch replaces its
        /// contents.
        /// </summary>
        public static ObservableCollection<TopicMessage> BroadcastedMessages { get; set; } = new ObservableCollection<TopicMessage>();

        /// <summary>
        /// The list is static, and each new page's constructor replaces it.
        /// </summary>
        public static List<TopicMessage> TopicMessages = new List<TopicMessage>();

        /// <summary>
        /// Static initializers run once, so the names keep the user read when the type first loads;
        /// the constructor sets SenderID to the user signed in now.
        /// </summary>
        public static string SenderFirstName = App.Instance.CurrentUser.FirstName;
        public static string SenderLastName = App.Instance.CurrentUser.LastName;

        public static Guid SenderID = App.Instance.CurrentUserID;

        public static Guid? TopicID = null;

        public static Guid? GroupID = null;

        public static Guid? PageKey = null;

        public static Topic Topic = null;

        public static string TopicName = string.Empty;

        public static DateTime? LastMessageInThisTopicCreatedOnDate = null;

        public static bool SentAtLeastOneMessage = false;

        public static bool CameFromArchivedPage = false;

        public static bool CanAddMessage = true;

        public static bool HasViewedArchivedMessage = false;

        /// <summary>
        /// mPinTopic mirrors Topic.IsPinned. mPinTopicText holds "Pin" or "Unpin" and names the
        /// action the toolbar item performs.
        /// </summary>
        bool mPinTopic = false;

        string mPinTopicText = string.Empty;

        #endregion
    }
}
