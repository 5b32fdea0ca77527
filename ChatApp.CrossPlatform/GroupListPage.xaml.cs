/*
 * Lists the groups of the current user and opens a TopicListPage for a group that is tapped or
 * named by a push navigation path. ReloadData draws the groups stored in GroupProcessor,
 * Refresh_UserGroups fetches new ones, and ReloadDataFromEventSubscription redraws the list and
 * clears the spinner and refresh indicator. OnAppearing fetches only when DataRefreshUtility
 * reports a refresh is due. Push navigation reads a group id from the path, refreshes and looks up
 * the group, then hands the rest of the path to the topic page.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    public partial class GroupListPage : ContentPage, INavigable, IConnectivity, IRefreshable
    {
        /// <summary>
        /// Holds the last tapped group, or the group that push navigation found by the id in its
        /// path.
        /// </summary>
        Group mGroup = null;

        public GroupListPage()
        {
            InitializeComponent();

            SetupInterface();
        }

        /// <summary>
        /// The stored groups show at once, and a fetch starts only when DataRefreshUtility reports
        /// one is due. The spinner is hidden in ReloadDataFromEventSubscription.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            await ReloadData();

            if (DataRefreshUtility.IsDataRefreshNeeded(DataRefreshIdentifier()))
            {
                GroupListActivityIndicator.IsVisible = true;
                DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());
                await GroupProcessor.Instance.Refresh_UserGroups(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
            }
        }

        #region Interface Methods

        public void SetupInterface()
        {
            Title = "Chat";

            SetupListView();

            EmptyContentView.Padding = new Thickness(Device.RuntimePlatform == Device.Android ? 15 : 0, 0);

            // Forces a garbage collection each time the page builds its interface.
            GC.Collect();
        }

        public void SetupListView()
        {
            ListView.IsVisible = false;
            ListView.Footer = new ContentView();
            ListView.BackgroundColor = Color.Transparent;
            ListView.IsPullToRefreshEnabled = true;
            // Unlike OnAppearing, pull to refresh does not stamp the refresh time, so a later
            // OnAppearing can still fetch.
            ListView.RefreshCommand = new Command(async () =>
            {
                ListView.IsRefreshing = true;
                await GroupProcessor.Instance.Refresh_UserGroups(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
            });
            ListView.ItemTapped += async (sender, e) =>
            {
                mGroup = e.Item as Group;

                if (mGroup != null)
                {
                    await Navigation.PushAsync(new TopicListPage(mGroup));
                }
            };
        }

        #endregion

        #region IRefreshable Methods

        /// <summary>
        /// Clears the spinner and refresh indicator and makes sure the list is enabled again after
        /// new data arrives.
        /// </summary>
        public async Task ReloadDataFromEventSubscription(bool? pArg1 = null)
        {
            GroupListActivityIndicator.IsVisible = false;
            await ReloadData();
            ListView.IsRefreshing = false;
            ListView.IsEnabled = true;
        }

        public async Task ReloadData()
        {
            List<Group> mUserGroups = await GroupProcessor.Instance.Get_UserGroups(App.Instance.Tenant.TenantID);

            // The list and empty view are changed on the main thread, whatever thread ReloadData
            // resumes on.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (mUserGroups != null && mUserGroups.Any())
                {
                    ListView.ItemsSource = mUserGroups;
                    ListView.IsVisible = true;
                    ListView.SeparatorColor = Color.FromHex("#EEEEEE");
                    EmptyContentView.IsVisible = false;
                }
                else
                {
                    ListView.IsVisible = false;
                    EmptyContentView.IsVisible = true;
                }
            });
        }

        #endregion

        #region Push Notifications Methods

        /// <summary>
        /// The path needs at least two components, because the first two are removed without checks
        /// and RemoveAt(0) on an empty list throws. For example, [head, group id, TOPICS, topic id]
        /// becomes [TOPICS, topic id], which the topic page receives with TOPICS still at its head.
        /// </summary>
        public async void HandleNavigationRequest(List<string> pathComponents)
        {
            pathComponents.RemoveAt(0);

            string mGroupIdString = pathComponents.FirstOrDefault();
            // A missing or unparsable id gives Guid.Empty, which matches no stored group.
            Guid.TryParse(mGroupIdString, out Guid mGroupId);
            pathComponents.RemoveAt(0);

            string mNextCommponent = pathComponents.FirstOrDefault();
            // The groups are refreshed first, so a group not stored yet is found too.
            await GroupProcessor.Instance.Refresh_UserGroups(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
            // mGroup is null if the fetch returns null or no group has the id, and in that case
            // nothing is pushed.
            mGroup = (await GroupProcessor.Instance.Get_UserGroups(App.Instance.Tenant.TenantID))?.FirstOrDefault(x => x.GroupID == mGroupId);

            if (mNextCommponent == NavigationUtility.TOPICS && mGroup != null)
            {
                TopicListPage mTopicPage = new TopicListPage(mGroup);
                // The page is pushed without animation, and then the remaining path components go
                // to the topic page.
                await Navigation.PushAsync(mTopicPage, false);
                mTopicPage.HandleNavigationRequest(pathComponents);
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Key used by OnAppearing to read and stamp the last refresh time.
        /// </summary>
        string DataRefreshIdentifier()
        {
            return "GroupListPage";
        }

        #endregion

        #region IConnectivity Methods

        /// <summary>
        /// Each call adds another handler. Each change probes reachability on a background task
        /// with a 5000 ms timeout, then shows the result in an alert on the main thread.
        /// </summary>
        public void SetupConnectivity()
        {
            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    bool mIsReachable = Plugin.Connectivity.CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        string message = mIsReachable ? "Connected: Yes" : "Connected: No";

                        DisplayAlert("Connectivity Changed", message, "OK");
                    });
                });
            };
        }

        #endregion
    }
}
