/*
 * Shows one group's topics as a single grouped, sorted list and opens a topic's chat from a tap or
 * from a navigation path. Topic data comes from TopicProcessor: ReloadData reads the group's
 * topics and fills the list on the main thread, and Refresh_GroupTopics asks the server for fresh
 * ones. Pull-to-refresh and OnAppearing both stamp the group's refresh key before refreshing, so
 * DataRefreshUtility can judge when the next automatic refresh is due.
 * ReloadDataFromEventSubscription redraws the list and turns off both loading indicators that
 * those refresh paths turn on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ChatApp.CrossPlatform.Shared;
using Plugin.Connectivity;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;

namespace ChatApp.CrossPlatform
{
    public partial class TopicListPage : ContentPage, INavigable, IConnectivity, IRefreshable
    {
        #region "Private Properties & Variables"

        /// <summary>
        /// Group whose topics are shown, set once in the constructor and read by the data,
        /// navigation, toolbar and refresh-key code.
        /// </summary>
        private Group mGroup = null;
        /// <summary>
        /// Topic last tapped or found by HandleNavigationRequest; it is the one handed to the chat
        /// page.
        /// </summary>
        private Topic mTopic = null;
        /// <summary>
        /// ReloadData appends the ID of each topic it lists.
        /// </summary>
        private List<Guid> mVisibleTopicIDs = new List<Guid>();

        #endregion

        #region "Constructor & Initializer"

        public TopicListPage(Group pGroup)
        {
            InitializeComponent();

            // Stored before SetupInterface because the toolbar and list handlers it creates
            // capture the group.
            mGroup = pGroup;

            SetupInterface();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Cached topics are shown first, and a server refresh follows only when the group's
            // refresh key says it is due.
            await ReloadData();

            if (DataRefreshUtility.IsDataRefreshNeeded(DataRefreshIdentifier()))
            {
                // The indicator stays visible until ReloadDataFromEventSubscription hides it.
                TopicListActivityIndicator.IsVisible = true;

                // The key is stamped before the request starts, so the next due check counts from
                // this refresh's start.
                DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());
                await TopicProcessor.Instance.Refresh_GroupTopics(mGroup.GroupID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
            }
        }

        private async void GroupUsersClicked(object sender, EventArgs args)
        {
            await Navigation.PushModalAsync(new BrandedNavigationPage(new GroupUserListPage(mGroup), App.Instance.Tenant.Branding));
        }

        #endregion

        #region "SetUp Methods"

        public void SetupInterface()
        {
            Title = "Topics";

            SetupNavBar();
            SetupListView();

            // Only Android gets a 15-unit horizontal inset around the empty-state view.
            EmptyContentView.Padding = new Thickness(Device.RuntimePlatform == Device.Android ? 15 : 0, 0);
        }

        public void SetupNavBar()
        {
            // On iOS a left-arrow toolbar item with priority 1 pops the page; on other platforms
            // the system back button is hidden instead.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ToolbarItems.Add(new ToolbarItem("", "arrowLeft.gif", async () =>
                {
                    await Navigation.PopAsync();
                }, ToolbarItemOrder.Primary, 1));
            }
            else
            {
                NavigationPage.SetHasBackButton(this, false);
            }

            // Archive button
            ToolbarItems.Add(new ToolbarItem("", "archive.gif", async () =>
            {
                await Navigation.PushModalAsync(new BrandedNavigationPage(new TopicListArchivedPage(mGroup), App.Instance.Tenant.Branding));
            }, ToolbarItemOrder.Primary, 0));

            // Show "+" button if current user can create topics.
            if (App.Instance.CurrentUser.Permissions.CanCreateTopics)
            {
                // The add page receives the group ID and the current user's ID.
                ToolbarItems.Add(new ToolbarItem("", "plus.gif", async () =>
                {
                    await Navigation.PushModalAsync(new BrandedNavigationPage(new AddTopicPage(mGroup.GroupID, App.Instance.CurrentUserID), App.Instance.Tenant.Branding));
                }, ToolbarItemOrder.Primary, 0));
            }
        }

        public void SetupListView()
        {
            // The list stays hidden until ReloadData finds at least one topic.
            ListView.IsVisible = false;
            ListView.Footer = new ContentView();
            ListView.BackgroundColor = Color.Transparent;

            ListView.IsPullToRefreshEnabled = true;
            // IsRefreshing is set here but cleared only in ReloadDataFromEventSubscription, not
            // when this command's await ends.
            ListView.RefreshCommand = new Command(async () =>
            {
                ListView.IsRefreshing = true;

                DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());
                await TopicProcessor.Instance.Refresh_GroupTopics(mGroup.GroupID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
            });

            ListView.ItemTapped += async (sender, e) =>
            {
                mTopic = e.Item as Topic;

                if (mTopic != null)
                {
                    // The group ID is written onto the tapped topic before the chat page receives
                    // it.
                    mTopic.GroupID = mGroup.GroupID;

                    await Navigation.PushModalAsync(new BrandedNavigationPage(new TopicChatPage(mTopic), App.Instance.Tenant.Branding));

                    // On Android a native activity is also started with the topic's name after the
                    // modal page is pushed.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        DependencyService.Register<INativePages>();
                        DependencyService.Get<INativePages>().StartActivityInAndroid(mTopic.Name, SharedEnumerations.ChatPage.Topic);
                    }
                }
            };
        }

        #endregion

        #region "Data Retrieval"

        public async Task ReloadDataFromEventSubscription(bool? pArg1 = null)
        {
            // Hides the appearance-time indicator here and ends the pull-to-refresh spinner after
            // the reload.
            TopicListActivityIndicator.IsVisible = false;

            await ReloadData();

            ListView.IsRefreshing = false;
        }

        public async Task ReloadData()
        {
            // A null or empty result shows the empty-state view instead of the list.
            List<Topic> mTopics = await TopicProcessor.Instance.Get_GroupTopics(mGroup.GroupID, App.Instance.Tenant.TenantID);

            // Controls are only updated on the main thread, since the await may resume on another
            // one.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (mTopics != null && mTopics.Any())
                {
                    ObservableCollection<Grouping<string, Topic>> mGroupings = new ObservableCollection<Grouping<string, Topic>>();
                    foreach (Topic lTopic in mTopics)
                    {
                        mVisibleTopicIDs.Add(lTopic.TopicID);
                    }

                    // Pinned topics come first, then topics with unread messages, then by name;
                    // for example, pinned Zeta, unread Beta and read Alpha are listed as Zeta,
                    // Beta, Alpha under the header "Topics in" plus the group's name.
                    Grouping<string, Topic> lGroupTopicListing = new Grouping<string, Topic>(String.Format("Topics in {0}", mGroup.Name), mTopics.OrderByDescending(x => x.IsPinned).ThenByDescending(x => x.UnreadMessageCount > 0).ThenBy(x => x.Name));
                    mGroupings.Add(lGroupTopicListing);

                    ListView.ItemsSource = mGroupings;
                    EmptyContentView.IsVisible = false;

                    ListView.SeparatorColor = Color.FromHex("#EEEEEE");
                    ListView.IsVisible = true;
                }
                else
                {
                    ListView.IsVisible = false;
                    EmptyContentView.IsVisible = true;
                }
            });
        }

        #endregion

        #region "Navigation"

        public async void HandleNavigationRequest(List<String> pathComponents)
        {
            // The first path component is dropped, the next is read as a topic ID, and after it is
            // dropped the remaining first component picks the destination. A missing ID gives
            // Guid.Empty, which matches no topic.
            pathComponents.RemoveAt(0);
            Guid.TryParse(pathComponents.FirstOrDefault(), out Guid topicId);

            pathComponents.RemoveAt(0);

            // The group's topics are refreshed first, so a topic not stored yet is found too.
            await TopicProcessor.Instance.Refresh_GroupTopics(mGroup.GroupID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
            mTopic = (await TopicProcessor.Instance.Get_GroupTopics(mGroup.GroupID, App.Instance.Tenant.TenantID))?.FirstOrDefault(x => x.TopicID == topicId);

            // Only the topic-messages destination is handled; any other component, or a topic that
            // was not found, leaves this page as it is.
            if (pathComponents.FirstOrDefault() == NavigationUtility.TOPIC_MESSAGES && mTopic != null)
            {
                await Navigation.PushModalAsync(new BrandedNavigationPage(new TopicChatPage(mTopic), App.Instance.Tenant.Branding), false);

                if (Device.RuntimePlatform == Device.Android)
                {
                    DependencyService.Register<INativePages>();
                    DependencyService.Get<INativePages>().StartActivityInAndroid(mTopic.Name, SharedEnumerations.ChatPage.Topic);
                }
            }
        }

        #endregion

        #region "Data Refresh"

        private string DataRefreshIdentifier()
        {
            // The page name followed by the group ID, so each group keeps its own refresh time.
            return "TopicListPage" + mGroup.GroupID;
        }

        #endregion

        #region "Connectivity"

        public void SetupConnectivity()
        {
            // Each connectivity change starts a background task that checks whether google.com
            // answers within 5000 ms and then shows the result in an alert on the main thread.
            // Every call to this method adds one more handler.
            CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    // Waiting on the result here blocks only the background task, not the main
                    // thread.
                    bool isReachable = CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        string lMessage = isReachable ? "Connected: Yes" : "Connected: No";
                        DisplayAlert("Connectivity Changed", lMessage, "OK");
                    });
                });
            };
        }

        #endregion
    }
}
