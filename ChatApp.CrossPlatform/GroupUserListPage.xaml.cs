/*
 * Shows the members of one group, sorted by full name, under a single header that names the group.
 * The group passed to the constructor is used for every read and fetch. OnAppearing draws the
 * stored members and then always starts Refresh_GroupUsers, and ReloadDataFromEventSubscription
 * redraws the list and clears the spinner and refresh indicator. HandleNavigationRequest takes a
 * path but does nothing with it.
 */
using ChatApp.CrossPlatform.Shared;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    public partial class GroupUserListPage : ContentPage, INavigable, IConnectivity, IRefreshable
    {
        /// <summary>
        /// Set once by the constructor. It must not be null, because ReloadData and both refresh
        /// calls read its GroupID.
        /// </summary>
        Group mGroup = null;

        public GroupUserListPage(Group pGroup, bool pCameFromArchivedTopicsPage = false)
        {
            InitializeComponent();

            mGroup = pGroup;

            SetupInterface();

            // Sets the static HasViewedArchivedMessage flag on TopicChatPage when this page is
            // opened from the archived topics page.
            if (pCameFromArchivedTopicsPage) { TopicChatPage.HasViewedArchivedMessage = true; }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            await ReloadData();

            // This page has no refresh check, so it fetches the members on every appearance.
            GroupUserListActivityIndicator.IsVisible = true;
            await GroupProcessor.Instance.Refresh_GroupUsers(mGroup.GroupID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
        }

        #region Interface Methods

        public void SetupInterface()
        {
            Title = "Co-Workers";

            SetupNavBar();
            SetupListView();
        }

        public void SetupNavBar()
        {
            //  Android handles the back navigation pretty well.
                
            //  Display a cancel button on the iOS presented view controller.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ToolbarItems.Add(new ToolbarItem("", "cancel.gif", async () =>
                {
                    await Navigation.PopModalAsync();
                }, ToolbarItemOrder.Default, 1));
            }
        }

        public void SetupListView()
        {
            ListView.IsVisible = false;
            ListView.Footer = new ContentView();
            ListView.IsPullToRefreshEnabled = true;
            // As in OnAppearing, the fetch result is drawn by ReloadDataFromEventSubscription,
            // which also resets IsRefreshing.
            ListView.RefreshCommand = new Command(async () =>
            {
                ListView.IsRefreshing = true;
                await GroupProcessor.Instance.Refresh_GroupUsers(mGroup.GroupID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
            });
        }

        #endregion

        #region IRefreshable Methods

        public async Task ReloadDataFromEventSubscription(bool? pArg1 = null)
        {
            GroupUserListActivityIndicator.IsVisible = false;
            await ReloadData();
            ListView.IsRefreshing = false;
        }

        public async Task ReloadData()
        {
            List<GroupUser> mGroupUsers = await GroupProcessor.Instance.Get_GroupUsers(mGroup.GroupID);
            // A null result becomes an empty list, so the header still appears with no rows
            // beneath it.
            mGroupUsers = mGroupUsers == null ? new List<GroupUser>() : mGroupUsers.OrderBy(x => x.FullName).ToList();
            var mListViewGroup = new ObservableCollection<Grouping<string, GroupUser>>();
            // All members go into one Grouping keyed by the header text, so the list has a single
            // section named after the group.
            Grouping<string, GroupUser> mGroupUserGroup = new Grouping<string, GroupUser>(string.Format("Co-Workers in {0}", mGroup.Name), mGroupUsers);
            mListViewGroup.Add(mGroupUserGroup);
            ListView.ItemsSource = mListViewGroup;
            // The list is shown even with no members, because this page has no empty view.
            ListView.IsVisible = true;
            ListView.SeparatorColor = Color.FromHex("#EEEEEE");
        }

        #endregion

        #region IConnectivity Methods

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

        public void HandleNavigationRequest(List<string> pathComponents)
        {
        }
    }
}
