/*
 * Lets the user change who is in an existing direct-message thread by selecting users from a
 * locally stored target list. The constructor copies the thread's users as preselected.
 * OnAppearing wipes the tenant's stored targets, seeds the store with those users and refreshes it
 * from the server. ReloadData reads the stored targets back, picks which view to show, and shows
 * the update button only when the selection differs from the thread's members. Taps and debounced
 * search text change the store, and the update button either edits the thread or, when users are
 * added, creates a new one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using ChatApp.CrossPlatform.Shared;
using Xamarin.Forms;
using System.Net.Http;
using Plugin.Connectivity;

namespace ChatApp.CrossPlatform
{
    public partial class UpdateDirectMessagePage : ContentPage, IConnectivity, IRefreshable
    {
        /// <summary>
        /// This is static, so its value is shared by every instance of the page; it only decides
        /// the initial visibility of the too-much-content view.
        /// </summary>
        public static bool SearchTermIsRequired { get; set; }
        DirectMessageThread DirectMessageThread { get; set; }
        DirectMessage ViewModel = null;

        List<User> UserList = new List<User>();
        List<User> UserList_Original = new List<User>();

        /// <summary>
        /// This is a deferred query over UserList that is re-evaluated on each enumeration, so it
        /// reflects the selection flags as they stand at that moment.
        /// </summary>
        IEnumerable<User> SelectedReceipients;

        bool IsAnyUserSelected = true;
        bool IsChange = false;

        public UpdateDirectMessagePage(DirectMessageThread pDirectMessageThread)
        {
            InitializeComponent();

            DirectMessageThread = pDirectMessageThread;

            // Every original member starts selected and is stamped with the current tenant. The
            // list may include the current user, whom ReloadData leaves out when comparing.
            UserList_Original = DirectMessageThread.Users.Select(x => new User
            {
                UserID = x.UserID,
                FirstName = x.FirstName,
                LastName = x.LastName,
                TenantID = App.Instance.Tenant.TenantID,
                TenantName = App.Instance.Tenant.Name,
                IsSelectedForNewDirectMessage = true
            }).ToList();

            ViewModel = new DirectMessage();
            this.BindingContext = ViewModel;

            SetupInterface();
        }


        public void SetupInterface()
        {
            this.Title = "Update Direct Message";

            SearchUserEntry.IsVisible = false;
            if (SearchTermIsRequired) TooMuchContentView.IsVisible = true;

            SetupListView();
            SetupNavBar();

            EmptyContentView.Padding = new Thickness(
                Device.RuntimePlatform == "Android" ? 15 : 0,
                0
            );

            ContentGrid.Padding = new Thickness(
                0,
                0,
                0,
                Device.RuntimePlatform == "iOS" ? 15 : 0
            );
        }


        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The indicator is hidden again at the end of ReloadData.
            UpdateDirectMessageActivityIndicator.IsVisible = true;

            // Clearing the tenant's stored targets before inserting the thread's users keeps
            // leftovers from an earlier visit out of the list.
            await DirectMessageProcessor.Instance.Delete_DirectMessageTargets(App.Instance.Tenant.TenantID, true);

            await DirectMessageProcessor.Instance.Insert_DirectMessageTargets(UserList_Original, App.Instance.Tenant.TenantID);

            SearchUserEntry.Text = string.Empty;

            // The stamp is set under this page's own key before the server refresh starts.
            DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());
            await DirectMessageProcessor.Instance.Refresh_DirectMessageTargets(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
        }


        public void SetupNavBar()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                this.ToolbarItems.Add(new ToolbarItem("", "cancel.gif", async () =>
                {
                    await this.Navigation.PopModalAsync();
                }, ToolbarItemOrder.Default, 1));
            }
        }


        public void SetupListView()
        {
            ListView.Footer = new ContentView();

            // The toggled flag is saved to the store and the list is re-read, so the order and the
            // update button follow the stored state.
            ListView.ItemTapped += async (sender, e) => {
                User mUser = e.Item as User;  

                if(mUser != null)  {                      
                    mUser.IsSelectedForNewDirectMessage = !mUser.IsSelectedForNewDirectMessage;

                    await DirectMessageProcessor.Instance.Update_DirectMesssageTarget_IsSelected(mUser);    
                    await ReloadData();
                }
            };
        }
          

        public async Task ReloadDataFromEventSubscription(bool? pArg1 = null)
        {
            await ReloadData(pArg1);
            this.ListView.IsRefreshing = false;
        }


        public async Task ReloadData(bool? pSearchTermIsRequired = null)
        {
            List<User> mActiveUsers = await DirectMessageProcessor.Instance.Get_DirectMessageTargets(App.Instance.Tenant.TenantID);
            if (mActiveUsers == null)
                mActiveUsers = new List<User>();
            // Inactive targets and the current user are removed before anything is shown or
            // compared.
            mActiveUsers = mActiveUsers.Where(x => 
                x.DirectMessageTargetStatusID != (int) SharedEnumerations.DirectMessageTargetStatus.Inactive &&
                x.UserID != App.Instance.CurrentUserID
            ).ToList();

            UserList = mActiveUsers;
            SelectedReceipients = UserList.Where(x => x.IsSelectedForNewDirectMessage);

            if (mActiveUsers != null && mActiveUsers.Any())
            {
                // Selected users come first, followed by everyone else ordered by first name.
                ListView.ItemsSource = mActiveUsers.OrderByDescending(x => x.IsSelectedForNewDirectMessage).ThenBy(x => x.FirstName);
                EmptyContentView.IsVisible = false;
                TooMuchContentView.IsVisible = false;
            }
            else if (pSearchTermIsRequired == true)
            {
                ListView.ItemsSource = null;
                EmptyContentView.IsVisible = false;
                TooMuchContentView.IsVisible = true;
            }
            else
            {
                ListView.ItemsSource = null;
                EmptyContentView.IsVisible = true;
                TooMuchContentView.IsVisible = false;
            }

            IsAnyUserSelected = mActiveUsers.Any(x => x.IsSelectedForNewDirectMessage);
            var mSelectedUserIDs = SelectedReceipients.Select(x => x.UserID).ToList();
            var mOriginalUserIDs = UserList_Original.Select(y => y.UserID).Where(x => x != App.Instance.CurrentUserID).ToList();
            // For example, original members A, B and the current user give [A, B]. Selecting A and
            // C gives equal counts, but C is new, so IsChange is true. Selecting A and B again
            // gives false and hides the button.
            IsChange = mSelectedUserIDs.Count != mOriginalUserIDs.Count || mSelectedUserIDs.Except(mOriginalUserIDs).Any();
            UpdateConversation.IsVisible = (IsAnyUserSelected && IsChange);

           // Row 1 is sized to match the update button: 55 when the button is visible, 0
           // otherwise.
           if(ContentGrid.RowDefinitions[1] != null)
               ContentGrid.RowDefinitions[1].Height = (UpdateConversation.IsVisible) ? 55 : 0;

            UpdateDirectMessageActivityIndicator.IsVisible = false;
        }



        private DateTime? mLastKeyPress = null;
        private bool mDataLoaded = false;

        /// <summary>
        /// Each keystroke resets the timer and the loaded flag and starts another polling loop.
        /// </summary>
        private void SearchUserTextChanged(object sender, EventArgs args)
        {
            mLastKeyPress = DateTime.UtcNow;
            mDataLoaded = false;
            CheckLastKeyPressAndContinue(sender, args);
        }

        /// <summary>
        /// Every loop polls every 500 ms and stops once mDataLoaded is set, and the first loop to
        /// find 500 ms since the last keystroke runs the search. For example, with keystrokes at 0
        /// and 300 ms, the loop begun at 300 ms searches at 800 ms, and the loop begun at 0 ms then
        /// stops.
        /// </summary>
        private async void CheckLastKeyPressAndContinue(object sender, EventArgs args)
        {
            DateTime mRightNow = DateTime.UtcNow;
            TimeSpan mTimePassed = mRightNow.Subtract((DateTime) mLastKeyPress);

            if(!mDataLoaded)
            {
                if(mTimePassed.TotalMilliseconds >= 500)
                {
                    mDataLoaded = true;
                    GetTargets(sender, args);
                }

                await Task.Delay(500);
                CheckLastKeyPressAndContinue(sender, args);
            }
        }

        private async void GetTargets(object sender, EventArgs args)
        {
            string mNameToSearch = ((Entry)sender).Text.ToLower().Trim();
            UpdateDirectMessageActivityIndicator.IsVisible = true;

            // The refreshed targets are not read here; the indicator set above is hidden only by
            // ReloadData.
            await DirectMessageProcessor.Instance.Refresh_DirectMessageTargets(
                App.Instance.CurrentUserID, 
                App.Instance.CurrentUserToken, 
                App.Instance.Tenant.TenantID, 
                mNameToSearch
            );
        }


        /// <summary>
        /// The search button hides itself, and the entry takes its place with focus.
        /// </summary>
        void SearchUserButtonClicked (object sender, EventArgs args)
        {
            ((Button)sender).IsVisible = false;

            SearchUserEntry.IsVisible = true;
            SearchUserEntry.Focus();
        }


        private async void UpdateConversationClicked(object sender, EventArgs args)
        {
            if(SelectedReceipients != null && SelectedReceipients.Any())
            {
                var mOriginalUserIDs = UserList_Original.Select(x => x.UserID);

                // Any selected user outside the original members means new people were added,
                // which requires a new thread. A selection made only of original members, such as
                // after one removal, updates this thread instead.
                if (!SelectedReceipients.All(u => mOriginalUserIDs.Contains(u.UserID)))
                {
                    var mContinue = await this.DisplayAlert("New Conversation", "Adding users will create a new conversation. Would you like to continue?", "Yes", "No");
                    if(mContinue)
                    {
                        UpdateDirectMessageActivityIndicator.IsVisible = true;

                        List<Guid> mRecipientUserIDs = SelectedReceipients.Select(x => x.UserID).ToList();

                        DirectMessageThread mDirectMessageThread = await DirectMessageProcessor.Instance.Create_DirectMessageThread(
                            mRecipientUserIDs,
                            App.Instance.CurrentUserID,
                            App.Instance.Tenant.TenantID,
                            App.Instance.CurrentUserToken
                        );

                        UpdateDirectMessageActivityIndicator.IsVisible = false;

                        if (mDirectMessageThread != null)
                        {
                            // On iOS the chat page is pushed onto the navigation stack. Other
                            // platforms show it modally and also ask the native pages service to
                            // open the Android chat activity.
                            if (Device.RuntimePlatform == "iOS")
                            {
                                await this.Navigation.PushAsync(new DirectMessageChatPage(mDirectMessageThread, true));
                            }
                            else
                            {
                                await this.Navigation.PushModalAsync(new DirectMessageChatPage(mDirectMessageThread, true));

                                DependencyService.Register<INativePages>();
                                var mNativePages = DependencyService.Get<INativePages>();
                                mNativePages.StartActivityInAndroid(mDirectMessageThread.RecipientNames, SharedEnumerations.ChatPage.DirectMessage);
                            }
                        }
                    }
                }
                else
                {
                    UpdateDirectMessageActivityIndicator.IsVisible = true;

                    List<Guid> mRecipientUserIDs = SelectedReceipients.Select(x => x.UserID).ToList();

                    await DirectMessageProcessor.Instance.Update_DirectMessageThread_Users(
                       DirectMessageThread.DirectMessageThreadID,
                       App.Instance.CurrentUserID,
                       mRecipientUserIDs,
                       App.Instance.Tenant.TenantID,
                       App.Instance.CurrentUserToken
                    );

                    UpdateDirectMessageActivityIndicator.IsVisible = false;

                    // The modal is closed before the direct message list page is refreshed.
                    await this.Navigation.PopModalAsync();
                    await App.Instance.RefreshPageData(typeof(DirectMessageListPage));
                }
            }
        }


        /// <summary>
        /// This is the key this page uses in DataRefreshUtility.
        /// </summary>
        private string DataRefreshIdentifier()
        {
            return "UpdateDirectMessagePage";
        }

        
        public void SetupConnectivity()
        {
            // Each change checks reachability on a background task, since Result blocks, and then
            // shows the alert on the main thread, where UI calls must run.
            CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {                
                Task.Factory.StartNew(() =>
                {
                    var isReachable = CrossConnectivity.Current.IsReachable("google.com").Result;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        string mMessage = isReachable ? "Connected: Yes" : "Connected: No";
                        this.DisplayAlert("Connectivity Changed", mMessage, "OK");
                    });
                });
            };
        }
    }
}
