/*
 * Shows one direct message thread in a Xamarin.Forms page and keeps its state in static fields, so
 * every instance of the page reads and writes the same values. The constructor copies the thread's
 * data into those fields and then builds the title and the back button. ReloadData fetches
 * messages newer than the newest one held, drops any already present, and appends the rest to
 * three collections. On appearing, the page may warn that recipients can't be messaged and marks
 * unread messages as read. On leaving, the refresh times of both list pages are set a week back
 * when the user came from the archived page and sent a message.
 */
using System;
using System.Net.Http;
using System.Linq;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ChatApp.CrossPlatform.Shared;
using ChatApp.CrossPlatform.Integration;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectMessageChatPage : ContentPage, IConnectivity, IRefreshable
    {

        /// <summary>
        /// When the thread is null, every static field keeps whatever an earlier page instance left
        /// in it, and only the interface setup runs.
        /// </summary>
        public DirectMessageChatPage(DirectMessageThread pDirectMessageThread, bool pCameFromNewUpdateDirectMessageModal = false, bool pCameFromArchivedPage = false)
        {
            InitializeComponent();

            DirectMessageThread = pDirectMessageThread;

            if (DirectMessageThread != null)
            {
                // An empty Guid becomes null, so ReloadData fetches nothing for a thread that has
                // no ID yet.
                DirectMessageThreadID = DirectMessageThread.DirectMessageThreadID == default(Guid) ? default(Guid?) : DirectMessageThread.DirectMessageThreadID;
                PageKey = pDirectMessageThread.LastPageRetrieved;
                RecipientNames = pDirectMessageThread.RecipientNames;
                SenderName = App.Instance.CurrentUser.FullName;
                SenderID = App.Instance.CurrentUserID;
                CameFromNewUpdateDirectMessageModal = pCameFromNewUpdateDirectMessageModal;
                CameFromArchivedPage = pCameFromArchivedPage;
                // Arriving from the new or update modal allows sending whatever the thread's flag
                // says; otherwise the thread decides, and false makes OnAppearing show its alert.
                CanDirectMessageRecipients = CameFromNewUpdateDirectMessageModal || DirectMessageThread.CanDirectMessageRecipients;
                SentAtLeastOneMessage = false;

                // OrderBy with ToList builds a new ascending list, so later appends to the
                // thread's list do not reach this one, which is why ReloadData adds new messages
                // to both.
                DirectMessages = DirectMessageThread.DirectMessages.OrderBy(x => x.CreatedOn).ToList();

            }

            SetupInterface();
        }

        /// <summary>
        /// Static, so shared by all instances; each reload that finds messages clears it first, so
        /// it holds only the latest batch.
        /// </summary>
        public static ObservableCollection<DirectMessage> BroadcastedMessages { get; set; } = new ObservableCollection<DirectMessage>();
        public static List<DirectMessage> DirectMessages = new List<DirectMessage>();
        public static Guid? DirectMessageThreadID = default(Guid?);
        public static DirectMessageThread DirectMessageThread = null;
        /// <summary>
        /// Static initializers run once, when the type is first used; the constructor sets these to
        /// the user signed in now.
        /// </summary>
        public static string SenderName = App.Instance.CurrentUser.FullName;
        public static Guid SenderID = App.Instance.CurrentUserID;
        public static string RecipientNames = string.Empty;
        public static bool CanDirectMessageRecipients = true;

        public static Guid? PageKey = default(Guid?);
        public static bool CameFromNewUpdateDirectMessageModal = false;
        public static bool CameFromArchivedPage = false;
        public static bool SentAtLeastOneMessage = false;

        #region IRefreshable

        /// <summary>
        /// The argument is ignored; the call always runs the same reload.
        /// </summary>
        public async Task ReloadDataFromEventSubscription(bool? pArg1 = null)
        {
            await ReloadData();
        }

        public async Task ReloadData()
        {
            if (DirectMessageThreadID != null && DirectMessageThreadID != Guid.Empty)
            {
                // The newest CreatedOn already held is the cutoff for the fetch: with messages at
                // 10:00 and 10:05, 10:05 is sent; with no messages, null is sent.
                var mMaxDateCreatedOn = DirectMessageThread.DirectMessages != null && DirectMessageThread.DirectMessages.Any() ?
                                        DirectMessageThread.DirectMessages.Max(x => x.CreatedOn) :
                                        default(DateTime?);

                var mNewMessagesReceivedFromBroadcast = await BaseProcessor<DirectMessageProcessor>.Instance.Get_Direct_Messages_For_Display_After_Broadcast_API((Guid)DirectMessageThreadID, mMaxDateCreatedOn, App.Instance.CurrentUserID, App.Instance.CurrentUserToken);
                // A reload that ran alongside another may fetch what that one already added.
                mNewMessagesReceivedFromBroadcast = mNewMessagesReceivedFromBroadcast?.Where(m => !DirectMessageThread.DirectMessages.Any(x => x.DirectMessageID == m.DirectMessageID)).ToList();

                // A null or empty result leaves BroadcastedMessages unchanged, so it keeps the
                // previous batch.
                if (mNewMessagesReceivedFromBroadcast != null && mNewMessagesReceivedFromBroadcast.Any())
                {
                    BroadcastedMessages.Clear();

                    BroadcastedMessages.AddRange(mNewMessagesReceivedFromBroadcast);

                    DirectMessages.AddRange(mNewMessagesReceivedFromBroadcast);

                    // The thread's own list also feeds the next cutoff and the duplicate filter,
                    // so a message appended here is neither fetched nor added again.
                    DirectMessageThread.DirectMessages.AddRange(mNewMessagesReceivedFromBroadcast);

                }
            }
        }


        #endregion

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Because the method is async void, the alert is awaited before the mark-read call,
            // and callers do not wait for either.
            if (!CanDirectMessageRecipients)
            {
                await DisplayAlert("Inactive User", "This user is no longer active in the LanvoVan, therefore you are no longer able to send them new messages.", "OK");
            }

            if (DirectMessageThread != null && DirectMessageThread.UnreadMessageCount > 0)
            {
                // This passes the thread's own ID rather than the nullable static copy and runs
                // only when the unread count is above zero.
                await BaseProcessor<DirectMessageProcessor>.Instance.Update_DirectMessageThread_MarkAllMessagesRead(DirectMessageThread.DirectMessageThreadID,
                                                                                                                    App.Instance.CurrentUserID,
                                                                                                                    App.Instance.CurrentUserToken);
            }
        }

        protected override void OnDisappearing()
        {
            // The refresh reset happens here only on Android; on iOS the back toolbar item does
            // the same before it navigates.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (CameFromArchivedPage && SentAtLeastOneMessage)
                {
                    // Force a list refresh if we came from the archived page.
                    DataRefreshUtility.SetLastRefreshDateTime("DirectMessageListPage", DateTime.UtcNow.AddDays(-7));
                    DataRefreshUtility.SetLastRefreshDateTime("DirectMessageListArchivedPage", DateTime.UtcNow.AddDays(-7));
                }
            }
            base.OnDisappearing();
        }

        #region Setup Methods

        public void SetupInterface()
        {
            Title = DirectMessageThread.RecipientNames;

            SetupNavBar();
        }

        public void SetupNavBar()
        {
            // On other platforms no toolbar item is added and the system back navigation is left
            // as it is.
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.ToolbarItems.Add(new ToolbarItem("", "arrowLeft.gif", async () =>
                {
                    if (CameFromArchivedPage || CameFromNewUpdateDirectMessageModal)
                    {
                        if (CameFromArchivedPage && SentAtLeastOneMessage)
                        {
                            // Force a list refresh if we came from the archived page.
                            DataRefreshUtility.SetLastRefreshDateTime("DirectMessageListPage", DateTime.UtcNow.AddDays(-7));
                            DataRefreshUtility.SetLastRefreshDateTime("DirectMessageListArchivedPage", DateTime.UtcNow.AddDays(-7));
                        }

                        // From the archived page or the modal, the page pops modally if a message
                        // was sent and otherwise pops from the navigation stack; arriving from
                        // anywhere else always pops modally.
                        if (SentAtLeastOneMessage)
                        {
                            await Navigation.PopModalAsync();
                        }
                        else
                        {
                            await Navigation.PopAsync();
                        }
                    }   
                    else
                    {
                        await Navigation.PopModalAsync();
                    }

                }, ToolbarItemOrder.Default, 1));
            }
        }

        /// <summary>
        /// Each call adds another handler, so calling it twice shows two alerts per change; the
        /// reachability check, with a 5000 ms timeout, runs on a worker task, and the alert is sent
        /// back to the main thread because UI calls must run there.
        /// </summary>
        public void SetupConnectivity()
        {
            CrossConnectivity.Current.ConnectivityChanged += ((sender, args) =>
            {
                // Test new connectivity...
                Task.Factory.StartNew(() =>
                {
                    var mIsReachable = CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        string mMessage = mIsReachable ? "Connected: Yes" : "Connected: No";

                        DisplayAlert("Connectivity Changed", mMessage, "OK");
                    });
                });
            });
        }

        #endregion

    }
}
