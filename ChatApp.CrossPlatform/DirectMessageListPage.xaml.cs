/*
 * Shows the current user's direct message threads as a tappable list, or an empty view when no
 * threads are stored, and opens a thread's chat page when it is tapped or named by a push
 * navigation path. ReloadData only reads what DirectMessageProcessor has stored, while
 * Refresh_DirectMessageThreads fetches new data; ReloadDataFromEventSubscription then redraws the
 * list, clears the spinner and pull-to-refresh state, and sets DataRefreshedForPushNotifications.
 * HandleNavigationRequest clears that flag, starts a refresh and polls the flag through
 * CheckReloadDataAndContinue, so its thread lookup runs only after a redraw. DataRefreshUtility,
 * keyed by DataRefreshIdentifier, decides whether OnAppearing fetches.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SharedEnumerations = ChatApp.CrossPlatform.Shared.SharedEnumerations;

namespace ChatApp.CrossPlatform
{
    public partial class DirectMessageListPage : ContentPage, IConnectivity, IPushNotificationsAble, IRefreshable
    {
        /// <summary>
        /// Replaced on every ReloadData and can become null when the processor returns null, which
        /// is why ReloadData and the push lookup both check for null.
        /// </summary>
        List<DirectMessageThread> DirectMessageThreads = new List<DirectMessageThread>();
        /// <summary>
        /// False while a push navigation waits for fresh threads. ReloadDataFromEventSubscription
        /// sets it to true, and that ends the polling in CheckReloadDataAndContinue.
        /// </summary>
        bool DataRefreshedForPushNotifications = false;

        public DirectMessageListPage()
        {
            InitializeComponent();

            SetupInterface();
        }

        /// <summary>
        /// The stored threads are drawn first so the page is not blank, and a network refresh
        /// starts only when DataRefreshUtility reports one is due. The spinner shown here is hidden
        /// in ReloadDataFromEventSubscription.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            await ReloadData();

            if (DataRefreshUtility.IsDataRefreshNeeded(DataRefreshIdentifier()))
            {
                DirectMessageListActivityIndicator.IsVisible = true;
                // The time is stamped before the fetch, so DataRefreshUtility measures the next
                // interval from this refresh.
                DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());
                await DirectMessageProcessor.Instance.Refresh_DirectMessageThreads(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
            }
        }

        #region Interface Methods

        public void SetupInterface()
        {
            Title = "Direct Messages";

            SetupNavBar();
            SetupListView();

            // Gives 15 units of horizontal padding on Android and none elsewhere, with no vertical
            // padding.
            EmptyContentView.Padding = new Thickness(Device.RuntimePlatform == Device.Android ? 15 : 0, 0);
        }

        public void SetupNavBar()
        {
            // The last argument is the toolbar priority: 1 for this add item and 0 for the archive
            // item.
            ToolbarItems.Add(new ToolbarItem("", "plus.gif", async () =>
            {
                await Navigation.PushModalAsync(new BrandedNavigationPage(new AddDirectMessagePage(), App.Instance.Tenant.Branding));
            }, ToolbarItemOrder.Default, 1));

            ToolbarItems.Add(new ToolbarItem("", "archive.gif", async () =>
            {
                await Navigation.PushModalAsync(new BrandedNavigationPage(new DirectMessageListArchivedPage(), App.Instance.Tenant.Branding));
            }, ToolbarItemOrder.Default, 0));
        }

        public void SetupListView()
        {
            // Stays hidden until ReloadData finds at least one thread.
            ListView.IsVisible = false;
            ListView.Footer = new ContentView();
            ListView.IsPullToRefreshEnabled = true;
            // This command only starts the fetch. IsRefreshing is reset to false in
            // ReloadDataFromEventSubscription, not here.
            ListView.RefreshCommand = new Command(async () =>
            {
                ListView.IsRefreshing = true;
                DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());
                await DirectMessageProcessor.Instance.Refresh_DirectMessageThreads(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
            });
            ListView.ItemTapped += async (sender, e) =>
            {
                DirectMessageThread mDirectMessageThread = e.Item as DirectMessageThread;

                if (mDirectMessageThread != null)
                {
                    await Navigation.PushModalAsync(new BrandedNavigationPage(new DirectMessageChatPage(mDirectMessageThread), App.Instance.Tenant.Branding));

                    // On Android the platform INativePages service also opens a native chat
                    // activity for the same thread, titled with its recipient names.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        DependencyService.Register<INativePages>();
                        DependencyService.Get<INativePages>().StartActivityInAndroid(mDirectMessageThread.RecipientNames, SharedEnumerations.ChatPage.DirectMessage);
                    }
                }
            };
        }

        #endregion

        #region IRefreshable Methods

        /// <summary>
        /// Both the spinner from OnAppearing and the pull-to-refresh indicator are cleared here.
        /// Setting the flag last lets a waiting push navigation continue only once the list holds
        /// the reloaded threads.
        /// </summary>
        public async Task ReloadDataFromEventSubscription(bool? pArg1 = null)
        {
            DirectMessageListActivityIndicator.IsVisible = false;
            await ReloadData();
            ListView.IsRefreshing = false;
            DataRefreshedForPushNotifications = true;
        }

        public async Task ReloadData()
        {
            DirectMessageThreads = await DirectMessageProcessor.Instance.Get_DirectMessageThreads(App.Instance.Tenant.TenantID);

            //  Now that we are hooking up this page in Android with the native UI, Microsoft Resharper is checking for all Null Reference exceptions and yelling at me.
            if (DirectMessageThreads != null && DirectMessageThreads.Count > 0)
            {
                //  Add the current user's id to the threads in order to hide them on MessageViews that belong to the current user.
                foreach (DirectMessageThread thread in DirectMessageThreads)
                {
                    thread.CurrentUserID = App.Instance.CurrentUserID;
                }

                // Each branch sets the visibility of both the list and the empty view, so exactly
                // one of them shows after a reload.
                ListView.ItemsSource = DirectMessageThreads;
                EmptyContentView.IsVisible = false;
                ListView.SeparatorColor = Color.FromHex("#EEEEEE");
                ListView.IsVisible = true;
            }
            else
            {
                ListView.IsVisible = false;
                EmptyContentView.IsVisible = true;
            }
        }

        #endregion

        #region Push Notifications Methods

        /// <summary>
        /// Removes the components it uses from the caller's list. For example, with
        /// [DIRECT_MESSAGES, a thread id], both entries are removed and, if the thread is found,
        /// its chat page opens. If the first component is anything else, the method only refreshes
        /// and returns. Under DIRECT_MESSAGES, a missing id, an id that does not parse, or an id
        /// with no matching thread ends at the "not found" alert.
        /// </summary>
        public async void HandleNavigationRequest(List<string> pPathComponents)
        {
            //  We have to reload the data here, and make sure it happens before we go down a path of checking if a DM exists or not. Push Notifications rendevous with this method
            DataRefreshedForPushNotifications = false;
            DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());
            await DirectMessageProcessor.Instance.Refresh_DirectMessageThreads(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID);
            await CheckReloadDataAndContinue();

            // FirstOrDefault returns null for an empty list rather than throwing.
            string mNextCommponent = pPathComponents.FirstOrDefault(); 

            if (mNextCommponent == NavigationUtility.DIRECT_MESSAGES)
            {
                pPathComponents.RemoveAt(0);
                mNextCommponent = pPathComponents.FirstOrDefault();

                if (mNextCommponent != null)
                {
                    Guid mParsedThreadID;

                    if (Guid.TryParse(mNextCommponent, out mParsedThreadID))
                    {
                        // The id is removed only after it parses, so a component that does not
                        // parse stays in the list.
                        pPathComponents.RemoveAt(0);

                        if (mParsedThreadID != Guid.Empty)
                        {
                            // The lookup runs against the threads reloaded while
                            // CheckReloadDataAndContinue waited.
                            DirectMessageThread mDirectMessageThread = DirectMessageThreads?.FirstOrDefault(x => x.DirectMessageThreadID == mParsedThreadID);

                            if (mDirectMessageThread != null)
                            {
                                await Navigation.PushModalAsync(new BrandedNavigationPage(new DirectMessageChatPage(mDirectMessageThread), App.Instance.Tenant.Branding));

                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    DependencyService.Register<INativePages>();
                                    DependencyService.Get<INativePages>().StartActivityInAndroid(mDirectMessageThread.RecipientNames, SharedEnumerations.ChatPage.DirectMessage);
                                }

                                // Returning here skips the "not found" alert below.
                                return;
                            }
                        }
                    }
                }

                await DisplayAlert("Oops", "The direct message you are looking for was not found.", "OK");
            }
        }

        /// <summary>
        /// Checks the flag every 500 ms by awaiting itself again, with no limit on the number of
        /// tries. If the reload lands 1.2 s after the first check, it sees false at 0, 0.5 and 1.0
        /// s and true at 1.5 s, so three delays run.
        /// </summary>
        async Task CheckReloadDataAndContinue()
        {
            if (!DataRefreshedForPushNotifications)
            {
                // While waiting, the list is hidden and the spinner is shown.
                ListView.IsVisible = false;
                DirectMessageListActivityIndicator.IsVisible = true;
                await Task.Delay(500);
                await CheckReloadDataAndContinue();
            }
            else
            {
                DirectMessageListActivityIndicator.IsVisible = false;
                // The list shows again unless the reload found no threads and showed the empty view.
                ListView.IsVisible = !EmptyContentView.IsVisible;
            }
        }

        #endregion

        #region Direct Message Update Method

        public async Task UpdateDirectMessageThreadUsers(DirectMessageThread pThread)
        {
            await Navigation.PushModalAsync(new BrandedNavigationPage(new UpdateDirectMessagePage(pThread), App.Instance.Tenant.Branding));
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Key used by OnAppearing, pull to refresh and push navigation when they read or stamp the
        /// last refresh time.
        /// </summary>
        string DataRefreshIdentifier()
        {
            return "DirectMessageListPage";
        }

        #endregion

        #region IConnectivity Methods

        /// <summary>
        /// Each call adds one more handler. On every connectivity change, the handler probes
        /// reachability on a background task with a 5000 ms timeout, then shows the result in an
        /// alert.
        /// </summary>
        public void SetupConnectivity()
        {
            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    // Result blocks only the background task's thread, which keeps the wait off
                    // the UI thread.
                    bool mIsReachable = Plugin.Connectivity.CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

                    // The alert is posted to the main thread because it changes the UI.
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
