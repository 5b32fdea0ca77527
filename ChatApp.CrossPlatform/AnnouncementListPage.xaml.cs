/*
 * Lists the current user's announcements in an Unread group and a Read group, opens a detail page
 * on tap, and can open one announcement by ID from a navigation path. Loading and refreshing are
 * separate steps. ReloadData reads the tenant's announcements and rebuilds the list, while
 * Refresh_UserAnnouncements is called on appearance when the refresh check asks for it, on
 * pull-to-refresh and on navigation requests. ReloadDataFromEventSubscription hides both spinners,
 * reloads and sets DataRefreshedForPushNotifications, and HandleNavigationRequest waits on that
 * flag by polling.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChatApp.CrossPlatform.Shared;

namespace ChatApp.CrossPlatform
{
    public partial class AnnouncementListPage : ContentPage, INavigable, IConnectivity, IPushNotificationsAble, IRefreshable
    {
        /// <summary>
        /// Each ReloadData call replaces this list, and it becomes null if the processor returns
        /// null. The navigation lookup reads it through ?., which then yields null.
        /// </summary>
        List<Announcement> Announcements = new List<Announcement>();

        /// <summary>
        /// Cleared at the start of a navigation request and set by ReloadDataFromEventSubscription;
        /// CheckReloadDataAndContinue keeps polling until it is true.
        /// </summary>
        bool DataRefreshedForPushNotifications = false;

        public AnnouncementListPage()
        {
            InitializeComponent();

            SetupInterface();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            
            // Shows the data already available before deciding on a server refresh, so the page is
            // not blank while that refresh runs.
            await ReloadData();

            // Identify if data refresh is needed
            if (DataRefreshUtility.IsDataRefreshNeeded(DataRefreshIdentifier()))
            {
                // The timestamp is recorded before the refresh is awaited. The indicator shown
                // here is hidden only in ReloadDataFromEventSubscription, not after the await.
                this.AnnouncementListActivityIndicator.IsVisible = true;
                DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());
                await AnnouncementProcessor.Instance.Refresh_UserAnnouncements(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID, false);
            }
        }

        public void SetupInterface()
        {
            this.Title = "Announcements";
            SetupListView();

            // Thickness(horizontal, vertical) gives 15 units of left and right padding on Android
            // and none on other platforms.
            this.EmptyContentView.Padding = new Thickness((Device.RuntimePlatform == Device.Android ? 15 : 0), 0);
        }

        public void SetupListView()
        {
            // Hide ListView until data is loaded
            this.ListView.IsVisible = false;

            // Setup Footer
            this.ListView.Footer = new ContentView();

            // Setup Pull-to-Refresh Functionality
            this.ListView.IsPullToRefreshEnabled = true;
            // This command does not reset IsRefreshing after the await, so the pull-to-refresh
            // spinner stays on until ReloadDataFromEventSubscription clears it.
            this.ListView.RefreshCommand = new Command(async () =>
            {
                ListView.IsRefreshing = true;
                DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());
                await AnnouncementProcessor.Instance.Refresh_UserAnnouncements(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID, false);
            });

            // Setup List Item Tapped
            this.ListView.ItemTapped += async (object sender, ItemTappedEventArgs e) =>
            {
                Announcement mAnnouncement = e.Item as Announcement;

                if (mAnnouncement != null)
                {
                    // Placeholder rows added by ReloadData carry IsEmptyMessageViewCell, so
                    // tapping one opens nothing.
                    if (!mAnnouncement.IsEmptyMessageViewCell)
                        await this.Navigation.PushModalAsync(new BrandedNavigationPage(new AnnouncementDetailPage(mAnnouncement), App.Instance.Tenant.Branding));
                }
            };
        }

        #region IRefreshable & IPushNotificationsAble Methods
        /// <summary>
        /// The optional argument is not read. Besides reloading, this ends both the activity
        /// indicator and the pull-to-refresh spinner, and it releases any navigation request
        /// waiting in CheckReloadDataAndContinue.
        /// </summary>
        public async Task ReloadDataFromEventSubscription(bool? pArg1 = null)
        {
            this.AnnouncementListActivityIndicator.IsVisible = false;
            await ReloadData();
            this.ListView.IsRefreshing = false;
            this.DataRefreshedForPushNotifications = true;
        }
        #endregion

        private async Task ReloadData()
        {
            Announcements = await AnnouncementProcessor.Instance.Get_UserAnnouncements(App.Instance.Tenant.TenantID);
            // A null or empty result shows EmptyContentView instead of the grouped list. Any
            // non-empty result always yields both groups.
            if (Announcements != null && Announcements.Any())
            {
                ObservableCollection<Grouping<string, Announcement>> mListViewGroups = new ObservableCollection<Grouping<string, Announcement>>();

                List<Announcement> mUnreadAnnouncements = Announcements.Where(x => !x.IsRead).ToList();
                List<Announcement> mReadAnnouncements = Announcements.Where(x => x.IsRead).ToList();

                // A group with no real announcements still gets one placeholder row stating a zero
                // count, so both headers always appear. For example, three announcements that are
                // all read give an Unread group holding only the placeholder.
                if (!mUnreadAnnouncements.Any())
                {
                    mUnreadAnnouncements.Add(new Announcement()
                    {
                        Title = "You have 0 unread announcements",
                        IsEmptyMessageViewCell = true
                    });
                }

                if (!mReadAnnouncements.Any())
                {
                    mReadAnnouncements.Add(new Announcement()
                    {
                        Title = "You have 0 read announcements",
                        IsEmptyMessageViewCell = true
                    });
                }


                // Important announcements first, each newest first by CreatedOn.
                Grouping<string, Announcement> mUnreadAnnouncementGroup = new Grouping<string, Announcement>("Unread Announcements", mUnreadAnnouncements.OrderByDescending(x => x.IsImportant).ThenByDescending(x => x.CreatedOn));
                // OrderByDescending on a bool puts true before false. Given important A from
                // Monday, normal B from Wednesday and important C from Tuesday, the order is C, A,
                // B.
                Grouping<string, Announcement> mReadAnnouncementGroup = new Grouping<string, Announcement>("Read Announcements", mReadAnnouncements.OrderByDescending(x => x.IsImportant).ThenByDescending(x => x.CreatedOn));

                mListViewGroups.Add(mUnreadAnnouncementGroup);
                mListViewGroups.Add(mReadAnnouncementGroup);

                this.ListView.ItemsSource = mListViewGroups;

                this.EmptyContentView.IsVisible = false;
                this.ListView.SeparatorColor = Color.FromHex("#EEEEEE");
                this.ListView.IsVisible = true;
            }
            else
            {
                this.ListView.IsVisible = false;
                this.EmptyContentView.IsVisible = true;
            }
        }

        #region Data Refresh Identification Methods
        string DataRefreshIdentifier()
        {
            return "AnnouncementListPage";
        }
        #endregion

        #region INavigable Methods
        /// <summary>
        /// async void, so callers cannot await it. It forces a server refresh, waits until
        /// ReloadDataFromEventSubscription has run, then consumes path components; if the first one
        /// is not NavigationUtility.ANNOUNCEMENTS, the request does nothing further.
        /// </summary>
        public async void HandleNavigationRequest(List<string> pPathComponents)
        {
            // Reset Push Notification refresh lock
            this.DataRefreshedForPushNotifications = false;

            // Refresh Announcement Data to reapply permissions
            DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());
            await AnnouncementProcessor.Instance.Refresh_UserAnnouncements(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID, false);

            // Check and reload data if needed then continue
            await CheckReloadDataAndContinue();

            string mNextCommponent = pPathComponents.FirstOrDefault();
            // Example: [ANNOUNCEMENTS, a GUID string] removes both entries and opens that
            // announcement if it is in the reloaded list. [ANNOUNCEMENTS] alone, a second entry
            // that is not a GUID, Guid.Empty or an unknown ID all end at the not-found alert.
            if (mNextCommponent == NavigationUtility.ANNOUNCEMENTS)
            {
                // Remove Current Route Component
                pPathComponents.RemoveAt(0);

                // Handle Specific Component Request
                mNextCommponent = pPathComponents.FirstOrDefault();
                if (mNextCommponent != null)
                {
                    Guid mParsedAnnouncementID = Guid.Empty;
                    if (Guid.TryParse(mNextCommponent, out mParsedAnnouncementID))
                    {
                        // Remove Current Route Component
                        pPathComponents.RemoveAt(0);

                        // Lookup the specific announcement
                        if (mParsedAnnouncementID != Guid.Empty)
                        {
                            var mAnnouncement = Announcements?.FirstOrDefault(x => x.AnnouncementID == mParsedAnnouncementID);

                            if (mAnnouncement != null)
                            {
                                await this.Navigation.PushModalAsync(new BrandedNavigationPage(new AnnouncementDetailPage(mAnnouncement), App.Instance.Tenant.Branding));

                                return;
                            }
                        }
                    }
                }

                await DisplayAlert("Oops", "The announcement you are looking for was not found.", "OK");
            }
        }

        /// <summary>
        /// Polls every 500 ms by awaiting a recursive call to itself, keeping the list hidden
        /// behind the indicator meanwhile. With no limit on attempts, it completes only once
        /// DataRefreshedForPushNotifications becomes true.
        /// </summary>
        async Task CheckReloadDataAndContinue()
        {
            if (!this.DataRefreshedForPushNotifications)
            {
                this.ListView.IsVisible = false;
                this.AnnouncementListActivityIndicator.IsVisible = true;

                await Task.Delay(500);

                await CheckReloadDataAndContinue();
            }

            // Reached once per unwound recursion level, so these assignments repeat, which is
            // harmless since they are idempotent. The list stays hidden behind an empty view.
            this.AnnouncementListActivityIndicator.IsVisible = false;
            this.ListView.IsVisible = !this.EmptyContentView.IsVisible;
        }
        #endregion

        public void SetupConnectivity()
        {
            // Reachability is checked on a background task with a 5000 ms timeout, and the alert
            // is posted to the main thread, where page UI must be updated.
            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    // If using a hostname, make sure to configure any local DNS or hosts entries
                    bool isReachable = Plugin.Connectivity.CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        string connected = isReachable ? "Connected: Yes" : "Connected: No";
                        DisplayAlert("Connectivity Changed", connected, "OK");
                    });
                });
            };
        }
    }
}
