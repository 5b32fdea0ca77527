/*
 * Lets the current user pick recipients for a new direct message thread, either by typing a name
 * or by choosing a group and then a role, and then creates the thread. The refresh paths call
 * Refresh_DirectMessageTargets with a search term, with group and role filters, or with neither.
 * ReloadData reads the targets back with Get_DirectMessageTargets, sorts them and binds them to
 * the list. Tapping a user flips its selected flag through the processor and reloads, so the
 * selection is read from the same source as the list. Typing is debounced through a timestamp and
 * a loaded flag shared by the text-changed handler and a self-rescheduling check.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    public partial class AddDirectMessagePage : ContentPage, IConnectivity, IRefreshable
    {
        public AddDirectMessagePage ()
        {
            // InitializeComponent must run first, because SetupInterface and SetupListViews use
            // the named controls it creates.
            InitializeComponent ();
            ViewModel = new DirectMessage();
            BindingContext = ViewModel;
            SetupInterface();
        }

        /// <summary>
        /// Static, so the value is shared by every instance of this page; ReloadData overwrites it
        /// only when given a value, and it decides whether the too-much-content view shows.
        /// </summary>
        public static bool SearchTermIsRequired { get; set; }

        DirectMessage ViewModel = null;
        List<User> UserList = new List<User>();
        /// <summary>
        /// Set when a group is tapped and kept until a role is tapped, when both IDs go to the
        /// refresh call together.
        /// </summary>
        Guid? GroupRoleFilters_GroupID = null;
        Guid? GroupRoleFilters_RoleID = null;
        /// <summary>
        /// Debounce state for the search entry: time of the latest keystroke, and whether that
        /// keystroke's search has already been started.
        /// </summary>
        DateTime? mLastKeyPress = null;
        bool mDataLoaded = false;

        public void SetupInterface()
        {
            Title = "New Direct Message";

            // iOS gets 16 points of top padding on the gray labels, other platforms 8.
            int grayLabelTopPadding = (Device.RuntimePlatform == "iOS") ? 16 : 8;
            SearchUserLabel.Padding = new Thickness(8, grayLabelTopPadding, 8, 8);
            SearchSeparator.Padding = new Thickness(0, grayLabelTopPadding, 0, 0);
            SelectGroupLabel.Padding = new Thickness(8, grayLabelTopPadding, 0, 8);
            SelectGroupInstructionsLabel.Padding = new Thickness(8, grayLabelTopPadding, 0, 0);

            // The entry stays hidden until the search label is tapped or the group and role steps
            // finish.
            SearchUserEntry.IsVisible = false;

            if (SearchTermIsRequired)
                TooMuchContentView.IsVisible = true;

            // Users without topic-creation permission lose the separator and the group option; for
            // users with it, the first grid column is collapsed to zero width.
            if (App.Instance.CurrentUser.Permissions.CanCreateTopics == false)
            {
                SearchSeparator.IsVisible = false;
                SelectGroupLabel.IsVisible = false;
            }
            else
            {
                ColumnOne.Width = 0;
            }

            SetupListViews();
            SetupNavBar();

            var mSearchUserTapGestureRecognizer = new TapGestureRecognizer();
            mSearchUserTapGestureRecognizer.Tapped += (s, e) =>
            {
                HideSearchLabels();
                SearchUserEntry.IsVisible = true;
                SearchUserEntry.Focus();
            };
            SearchUserLabel.GestureRecognizers.Add(mSearchUserTapGestureRecognizer);

            var mSelectGroupTapGestureRecognizer = new TapGestureRecognizer();
            mSelectGroupTapGestureRecognizer.Tapped += async (s, e) =>
            {
                // Group/role flow: hide the other views, load both lists once, and show only
                // groups; the role list is filled here but stays hidden until a group is tapped.
                AddDirectMessageActivityIndicator.IsVisible = true;
                HideSearchLabels();
                ListView.IsVisible = false;
                EmptyContentView.IsVisible = false;
                TooMuchContentView.IsVisible = false;
                SelectGroupInstructionsLabel.IsVisible = true;

                var mGroupRoleData = await BaseProcessor<DirectMessageProcessor>.Instance.Get_DirectMessageTargets_GroupsAndRoles_API(App.Instance.CurrentUserID, App.Instance.CurrentUserToken);

                GroupListView.ItemsSource = mGroupRoleData.TargetableLocations.OrderBy(x => x.Name).Select(x => new BasicModel{ID = x.GroupID,Name = x.Name });
                GroupListView.IsVisible = true;

                // Roles sort by AuthorityLevel, then by name, so two roles at the same level
                // appear alphabetically.
                RoleListView.ItemsSource = mGroupRoleData.TargetableRoles.OrderBy(x => x.AuthorityLevel).ThenBy(x => x.RoleName).Select(x => new BasicModel{ID = x.RoleID,Name = x.RoleName });

                SelectGroupInstructionsLabel.Text = "First, select a group";
                AddDirectMessageActivityIndicator.IsVisible = false;
            };
            SelectGroupLabel.GestureRecognizers.Add(mSelectGroupTapGestureRecognizer);

            EmptyContentView.Padding = new Thickness(Device.RuntimePlatform == "Android" ? 15 : 0, 0);
            ContentGrid.Padding = new Thickness(0, 0, 0, Device.RuntimePlatform == "iOS" ? 15 : 0);
        }

        /// <summary>
        /// Runs each time the page shows; the indicator shown here is hidden again by ReloadData.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Refresh local data each time page displays
            if (String.IsNullOrEmpty(SearchUserEntry.Text))
            {
                // With an empty search box, stored targets are deleted and the list reloaded, so
                // the page reopens with no leftover results or selections; with text present,
                // existing results are kept.
                await BaseProcessor<DirectMessageProcessor>.Instance.Delete_DirectMessageTargets(App.Instance.Tenant.TenantID, true);
                await ReloadData();
            }

            AddDirectMessageActivityIndicator.IsVisible = true;
            // The refresh time is recorded before the refresh starts, using this page's identifier
            // as the key.
            DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());
            // Refresh with no search term and no group or role filter.
            await BaseProcessor<DirectMessageProcessor>.Instance.Refresh_DirectMessageTargets(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID, null, null, null, false);
        }

        public void SetupNavBar()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                ToolbarItems.Add(new ToolbarItem("", "cancel.gif", async () =>
                {
                    // Pop back one page
                    await Navigation.PopModalAsync();
                }, ToolbarItemOrder.Default, 1));
            }
        }

        public void SetupListViews()
        {
            ListView.Footer = new ContentView();
            ListView.ItemTapped += async (object sender, ItemTappedEventArgs e) =>
            {
                User mUser = e.Item as User;
                if (mUser != null)
                {
                    // Toggles the flag: selected becomes unselected and the reverse.
                    mUser.IsSelectedForNewDirectMessage = (mUser.IsSelectedForNewDirectMessage) ? false : true;
                    await BaseProcessor<DirectMessageProcessor>.Instance.Update_DirectMesssageTarget_IsSelected(mUser);
                    // Reloading re-sorts the list, so a newly selected user moves into the
                    // selected block at the top.
                    await ReloadData();
                }
            };

            GroupListView.Footer = new ContentView();
            GroupListView.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                BasicModel mGroup = e.Item as BasicModel;
                if (mGroup != null)
                {
                    GroupRoleFilters_GroupID = mGroup.ID;
                    GroupListView.IsVisible = false;
                    RoleListView.IsVisible = true;
                    SelectGroupInstructionsLabel.Text = "Then, select a role";
                }
            };

            RoleListView.Footer = new ContentView();
            RoleListView.ItemTapped += async (object sender, ItemTappedEventArgs e) =>
            {
                BasicModel mRole = e.Item as BasicModel;
                if (mRole != null)
                {
                    AddDirectMessageActivityIndicator.IsVisible = true;
                    GroupRoleFilters_RoleID = mRole.ID;
                    RoleListView.IsVisible = false;
                    SelectGroupInstructionsLabel.IsVisible = false;
                    SearchUserEntry.IsVisible = true;
                    // Both filter IDs are passed with true as the last argument, where the search
                    // and appearing paths pass false.
                    await BaseProcessor<DirectMessageProcessor>.Instance.Refresh_DirectMessageTargets(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID, null, GroupRoleFilters_GroupID, GroupRoleFilters_RoleID, true);
                    ListView.IsVisible = true;
                }
            };
        }

        /// <summary>
        /// Used by event subscriptions; clears the pull-to-refresh spinner once the reload is done.
        /// </summary>
        public async Task ReloadDataFromEventSubscription(bool? pArg1 = null)
        {
            await ReloadData(pArg1);
            ListView.IsRefreshing = false;
        }

        public async Task ReloadData(bool? pSearchTermIsRequired = null)
        {
            if (pSearchTermIsRequired != null)
            {
                SearchTermIsRequired = pSearchTermIsRequired.Value;
            }

            UserList = await BaseProcessor<DirectMessageProcessor>.Instance.Get_DirectMessageTargets(App.Instance.Tenant.TenantID);
            if (UserList == null)
                UserList = new List<User>();

            // Descending on a bool puts selected users first, then everyone is ordered by first
            // name.
            UserList = UserList.OrderByDescending(x => x.IsSelectedForNewDirectMessage).ThenBy(x => x.FirstName).ToList();

            // With no search text only the first 50 are bound; with 120 targets and an empty
            // entry, 50 rows show, while any search text shows all 120.
            ListView.ItemsSource = (String.IsNullOrEmpty(SearchUserEntry.Text)) ? UserList.Take(50).ToList() : UserList;

            // A height of .1 collapses the start-conversation row when nobody is selected.
            StartConversationRow.Height = (UserList.Any(x => x.IsSelectedForNewDirectMessage)) ? PageConstants.ListViewItemViewCellIconHeight : .1;
            StartConversation.IsVisible = UserList.Any(x => x.IsSelectedForNewDirectMessage);

            TooMuchContentView.IsVisible = SearchTermIsRequired;
            // Empty view shows only when a search term is not required and no targets came back.
            EmptyContentView.IsVisible = ((!SearchTermIsRequired) && (UserList.Count == 0)) ? true : false; // If no Search term supplied, and there are no users with a match for the clicked options, show empty presentation
            AddDirectMessageActivityIndicator.IsVisible = false;

            if (UserList.Count > 0)
            {
                // Scrolls to the first item, which is a selected user whenever any are selected.
                ListView.ScrollTo(UserList[0], ScrollToPosition.Start, true);
            }
        }

        /// <summary>
        /// Each keystroke stamps the time and clears the loaded flag, then starts a new check loop.
        /// </summary>
        void SearchUserTextChanged(object sender, EventArgs args)
        {
            mLastKeyPress = DateTime.UtcNow;
            mDataLoaded = false;
            CheckLastKeyPressAndContinue(sender, args);
        }

        /// <summary>
        /// Every 500 ms, checks whether 500 ms have passed since the latest keystroke; once they
        /// have, it marks loaded and searches, and each loop still running stops on its next check
        /// because the flag is set.
        /// </summary>
        async void CheckLastKeyPressAndContinue(object sender, EventArgs args)
        {
            DateTime mRightNow = DateTime.UtcNow;
            TimeSpan mTimePassed = mRightNow.Subtract((DateTime)mLastKeyPress);

            if ((!mDataLoaded))
            {
                // Trace: key at 0 ms starts loop A, key at 300 ms starts loop B; A at 500 sees 200
                // ms and waits, B at 800 sees 500 ms and searches, A at 1000 sees loaded and
                // stops.
                if (mTimePassed.TotalMilliseconds >= 500 )
                {
                    mDataLoaded = true;
                    GetTargets(sender, args);
                }

                await Task.Delay(500);
                CheckLastKeyPressAndContinue(sender, args);
            }
        }

        async void GetTargets(object sender, EventArgs args)
        {
            // The sender must be an Entry; the term is lowercased and trimmed before the refresh.
            var mNameToSearch = ((Entry)sender).Text.ToLower().Trim();
            AddDirectMessageActivityIndicator.IsVisible = true;
            await BaseProcessor<DirectMessageProcessor>.Instance.Refresh_DirectMessageTargets(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID, mNameToSearch, null, null, false);
        }

        void HideSearchLabels()
        {
            SearchUserLabel.IsVisible = false;
            SearchSeparator.IsVisible = false;
            SelectGroupLabel.IsVisible = false;
        }

        async void StartConversationClicked(object sender, EventArgs args)
        {
            if (UserList != null)
            {
                // Nothing happens unless at least one user is selected.
                if ((UserList.Any(x => x.IsSelectedForNewDirectMessage)) )
                {
                    AddDirectMessageActivityIndicator.IsVisible = true;

                    // Only selected users' IDs go to thread creation, with the current user and
                    // tenant passed separately.
                    var mRecipients = UserList.Where(x => x.IsSelectedForNewDirectMessage == true).ToList();
                    var mRecipientUserIDs = mRecipients.Select(x => x.UserID).ToList();

                    var mDirectMessageThread = await BaseProcessor<DirectMessageProcessor>.Instance.Create_DirectMessageThread(mRecipientUserIDs, App.Instance.CurrentUserID, App.Instance.Tenant.TenantID, App.Instance.CurrentUserToken);

                    AddDirectMessageActivityIndicator.IsVisible = false;

                    // If no thread comes back, the indicator is already hidden and the page stays
                    // as it is.
                    if (mDirectMessageThread != null)
                    {
                        // iOS pushes the chat page onto the navigation stack; other platforms push
                        // it modally and also start a native activity through INativePages with
                        // the recipient names.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            await Navigation.PushAsync(new DirectMessageChatPage(mDirectMessageThread, true, false));
                        }
                        else
                        {
                            await Navigation.PushModalAsync(new DirectMessageChatPage(mDirectMessageThread, true, false));
                            DependencyService.Register<INativePages>();
                            var mNativePages = DependencyService.Get<INativePages>();
                            mNativePages.StartActivityInAndroid(mDirectMessageThread.RecipientNames, SharedEnumerations.ChatPage.DirectMessage);
                        }
                    }
                }
            }
        }

        string DataRefreshIdentifier()
        {
            // Key under which DataRefreshUtility stores this page's last refresh time.
            return "AddDirectMessagePage";
        }

        public void SetupConnectivity()
        {
            // On each connectivity change, reachability is checked on a background task with a
            // 5000 timeout, and the result is shown in an alert on the main thread.
            CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    var mIsReachable = CrossConnectivity.Current.IsReachable("google.com", 5000).Result;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var mIsConnected = (mIsReachable) ? "Connected: Yes" : "Connected: No";
                        DisplayAlert("Connectivity Changed", mIsConnected, "OK");
                    });
                });
            };
        }
    }
}
