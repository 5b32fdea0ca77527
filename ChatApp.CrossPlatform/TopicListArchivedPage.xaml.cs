/*
 * Shows the archived topics of one group in a single grouped list, and opens a topic's chat when
 * it is tapped. Topics are first read through Get_GroupTopics and drawn at once. When
 * DataRefreshUtility reports a refresh is due for this page's key, a Refresh_GroupTopics call
 * follows. The loading indicator and pull-to-refresh spinner turned on here are turned off only in
 * ReloadDataFromEventSubscription. The group passed to the constructor is needed by every load,
 * refresh and navigation.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Plugin.Connectivity;

using Xamarin.Forms;

using ChatApp.CrossPlatform.Shared;

#endregion

namespace ChatApp.CrossPlatform
{
    #region TopicListArchivedPage

    public partial class TopicListArchivedPage : ContentPage, IConnectivity, IRefreshable
    {
        #region Initializations

        /// <summary>
        /// Set once in the constructor; DataRefreshIdentifier and every topic fetch and refresh
        /// read it, so a null group would make them throw.
        /// </summary>
        Group mGroup = null;
        /// <summary>
        /// Holds the most recently tapped topic, so the chat page opened from the tap can use it.
        /// </summary>
        Topic mTopic = null;
        /// <summary>
        /// Every topic ID from each non-empty ReloadData call is appended here; nothing clears the
        /// list.
        /// </summary>
        List<Guid> mVisibleTopicIDs = new List<Guid>();

        #endregion

        #region Constructor

        public TopicListArchivedPage(Group pGroup)
        {
            InitializeComponent();

            mGroup = pGroup;

            this.SetupInterface();
        }

        #endregion

        #region Methods : Lifecycle Methods

        /// <summary>
        /// Existing data is drawn before any network refresh, so the list shows at once even when a
        /// refresh follows.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await this.ReloadData();

            // The timestamp is stamped before awaiting the refresh, so appearing again during a
            // slow refresh does not start a second one.
            if (DataRefreshUtility.IsDataRefreshNeeded(this.DataRefreshIdentifier()) == true)
            {
                this.TopicListActivityIndicator.IsVisible = true;

                DataRefreshUtility.SetLastRefreshDateTimeToNow(this.DataRefreshIdentifier());
                await BaseProcessor<TopicProcessor>.Instance.Refresh_GroupTopics(pGroupID: mGroup.GroupID, pCurrentUserToken: App.Instance.CurrentUserToken, pTenantID: App.Instance.Tenant.TenantID, pIsArchived: true);
            }

            // The notice is shown only on Android, and only while
            // TopicChatPage.HasViewedArchivedMessage is false.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                if (TopicChatPage.HasViewedArchivedMessage == false)
                {
                    await this.DisplayAlert("Inactive Topics", "These topics are no longer active in LanvoVan. Therefore, you are no longer able to send new messages.", "OK");
                }
            }
        }

        #endregion

        #region Methods : UI Events

        /// <summary>
        /// The user list is wrapped in a BrandedNavigationPage using the tenant's branding and
        /// shown modally; true is passed along with the group.
        /// </summary>
        async void GroupUsersClicked(object sender, EventArgs args)
        {
            await this.Navigation.PushModalAsync(new BrandedNavigationPage(new GroupUserListPage(mGroup,true)
                                                                           , App.Instance.Tenant.Branding));
        }

        #endregion

        #region Methods : SetupInterface Methods 

        public void SetupInterface()
        {
            this.Title = "Archived Topics";

            this.SetupNavBar();
            this.SetupListView();

            // Thickness(horizontal, vertical) gives the empty view 15 units of left and right
            // padding on Android and none elsewhere.
            this.EmptyContentView.Padding = new Thickness(Device.RuntimePlatform == Device.Android ? 15 : 0, 0);
        }

        public void SetupNavBar()
        {
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                // This is the only way to close the modal page set up here, and it is added only
                // on iOS.
                this.ToolbarItems.Add(new ToolbarItem("", "cancel.gif", async () => { await Navigation.PopModalAsync(); }, ToolbarItemOrder.Primary, 1));
            }
        }

        public void SetupListView()
        {
            // The list starts hidden; ReloadData shows it only once there is at least one topic.
            this.ListView.IsVisible = false;
            this.ListView.Footer = new ContentView();
            this.ListView.BackgroundColor = Color.Transparent;

            this.ListView.IsPullToRefreshEnabled = true;
            // Pull-to-refresh stamps the refresh time like OnAppearing does, but it does not
            // reload the list itself or clear IsRefreshing.
            this.ListView.RefreshCommand = new Command(async () => 
            { 
                this.ListView.IsRefreshing = true; 
                DataRefreshUtility.SetLastRefreshDateTimeToNow(this.DataRefreshIdentifier());
                await BaseProcessor<TopicProcessor>.Instance.Refresh_GroupTopics(pGroupID: mGroup.GroupID, pCurrentUserToken: App.Instance.CurrentUserToken, pTenantID: App.Instance.Tenant.TenantID, pIsArchived: true);
            });
                                      
            // The tapped item is cast with as, so a tap on anything that is not a Topic does
            // nothing.
            this.ListView.ItemTapped += async (object sender, ItemTappedEventArgs e) =>
            {
                mTopic = e.Item as Topic;

                if (mTopic != null)
                {
                    // The group ID is copied onto the topic before the chat page is built from it.
                    mTopic.GroupID = mGroup.GroupID;

                    // iOS pushes the chat onto this page's navigation stack; other platforms show
                    // it modally.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await this.Navigation.PushAsync(new TopicChatPage(pTopic: mTopic, pCameFromArchivedPage: true));
                    }

                    else
                    {
                        await this.Navigation.PushModalAsync(new TopicChatPage(pTopic: mTopic, pCameFromArchivedPage: true));

                        // After the modal push, Android also starts a native activity titled with
                        // the topic name for the topic chat.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            DependencyService.Register<INativePages>();
                            var nativePages = DependencyService.Get<INativePages>();
                            nativePages.StartActivityInAndroid(pTitle: mTopic.Name, pChatPage: SharedEnumerations.ChatPage.Topic);
                        }
                    }
                }
            };
        }

        #endregion

        #region Methods : ReloadData Methods

        /// <summary>
        /// Clears both indicators after reloading, ending the busy state started by OnAppearing or
        /// by pull-to-refresh; pArg1 is not used.
        /// </summary>
        public async Task ReloadDataFromEventSubscription(bool? pArg1 = null)
        {
            this.TopicListActivityIndicator.IsVisible = false;

            await this.ReloadData();

            this.ListView.IsRefreshing = false;
        }

        /// <summary>
        /// An empty or null result hides the list and shows the empty view instead.
        /// </summary>
        public async Task ReloadData()
        {
            List<Topic> mTopics = await BaseProcessor<TopicProcessor>.Instance.Get_GroupTopics(pGroupID: mGroup.GroupID, pTenantID: App.Instance.Tenant.TenantID, pIsArchived: true);

            if (mTopics != null && mTopics.Count > 0)
            {
                ObservableCollection<Grouping<string, Topic>> mListViewGroup = new ObservableCollection<Grouping<string, Topic>>();

                foreach(var mTopic in mTopics)
                {
                    mVisibleTopicIDs.Add(mTopic.TopicID);
                }

                // Sorts pinned topics first, then those with unread messages, then by name. For
                // example, unpinned A with 0 unread, pinned B with 0 unread and unpinned C with 3
                // unread come out as B, C, A.
                Grouping<string, Topic> mTopicGroup = new Grouping<string, Topic>($"Archived Topics in {mGroup.Name}",
                                                                         mTopics
                                                                         .OrderByDescending(x => x.IsPinned)
                                                                         .ThenByDescending(x => x.UnreadMessageCount > 0)
                                                                         .ThenBy(x => x.Name));

                mListViewGroup.Add(mTopicGroup);

                this.ListView.ItemsSource = mListViewGroup;
                this.EmptyContentView.IsVisible = false;

                this.ListView.SeparatorColor = Color.FromHex("#EEEEEE");

                this.ListView.IsVisible = true;
            }

            else
            {
                // The old ItemsSource is left in place but hidden, so an empty reload shows only
                // the empty view.
                this.ListView.IsVisible = false;
                this.EmptyContentView.IsVisible = true;
            }
        }

        /// <summary>
        /// This key scopes the refresh timestamp to this page and its group, apart from other pages'
        /// and groups' timestamps.
        /// </summary>
        private string DataRefreshIdentifier()
        {
            return "TopicListArchivedPage" + mGroup.GroupID;
        }

        #endregion

        #region Methods : Interface Implementations

        /// <summary>
        /// Each call adds another ConnectivityChanged handler, so the alert shows once for every
        /// call made.
        /// </summary>
        public void SetupConnectivity()
        {
            CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                // The reachability check blocks on .Result with a 5000 ms timeout, so it runs on a
                // worker task rather than the event's thread.
                Task.Factory.StartNew(() =>
                {
                    var mIsReachable = CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

                    // DisplayAlert touches the UI, so it is posted back to the main thread.
                    Device.BeginInvokeOnMainThread(() => {
                        var message = mIsReachable ? "Connected: Yes" : "Connected: No";
                        
                        this.DisplayAlert("Connectivity Changed", message, "OK");
                    });
                });
            };
        }

        #endregion
    }

    #endregion
}
