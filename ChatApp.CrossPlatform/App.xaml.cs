/*
 * Hosts the application object, which chooses between the login page and the authenticated root
 * page, keeps the signed-in user's session values in Application.Properties, and routes processor
 * events to whichever page is showing. The constructor and OnResume fill session values from
 * stored settings when Properties no longer holds a usable token. SetupEventSubscriptions maps
 * each processor event to a list of page types. RefreshPageDataOnMainThread moves the work to the
 * UI thread, GetPageForPageTypeIfVisible finds the top page, and only a matching IRefreshable page
 * reloads. Logout clears the token in both Properties and settings and shows the login page; the
 * "Unauthorized" message leads to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Distribute;
using Xamarin.Forms;
using ChatApp.CrossPlatform.Shared;
using ChatApp.CrossPlatform.Utilities;
using SQLite;


namespace ChatApp.CrossPlatform
{
	public partial class App : Application
	{
        /// <summary>
        /// Created on the first read of Database and reused after that; being static, it is shared
        /// by every App object.
        /// </summary>
        private static LocalDatabaseContext dataContext;
        /// <summary>
        /// Set in the constructor and again in OnStart, so static code such as the "Unauthorized"
        /// handler can reach the running app.
        /// </summary>
        public static App Instance { get; private set; }

        public static SQLiteAsyncConnection Database
        {
            get
            {
                if (dataContext == null)
                {
                    dataContext = new LocalDatabaseContext();
                }

                return dataContext.Database;
            }
        }

        public Tenant Tenant { get; set; }

        public Microsoft.AspNet.SignalR.Client.HubConnection ChatHubConnection { get; set; }

        /// <summary>
        /// Starts false, is set true by OnResume when a token is found, and is set false by Logout;
        /// InitializePage reads it to choose which page to show.
        /// </summary>
        public bool IsAuthenticated = false;

        public App ()
		{
			InitializeComponent();

            Instance = this;
            // At construction IsAuthenticated is still false, so this always takes the branch that
            // reloads session values from settings before choosing the login or root page.
            InitializePage(null);
		}

        protected override void OnStart ()
        {
            Instance = this;

            AppCenter.Start("ios={ios-app-secret};android={android-app-secret}",
                typeof(Analytics), typeof(Crashes), typeof(Distribute));

            // Runs after AppCenter starts; SetupEventSubscriptions removes old handlers first, so
            // this call and later ones in OnResume never stack duplicate handlers.
            SetupEventSubscriptions();
        }

        /// <summary>
        /// The token is checked twice. The first check triggers a reload from settings when the
        /// token is absent or expired. The second check runs the refresh steps only when that
        /// reload produced a live token.
        /// </summary>
        protected override async void OnResume ()
        {
            // Small chance of this happening, but good to check anyway
            if (String.IsNullOrEmpty(Instance.CurrentUserToken))
            {
                // CurrentUserToken returns null for an expired token as well as a missing one, so
                // an expired session also reaches this reload.
                LoginUtility.SetAppInstancesForLoginUserFromSettings();
            }

            // If successful, refresh current user
            if (!String.IsNullOrEmpty(Instance.CurrentUserToken))
            {
                // Update user device and refresh connection
                BaseProcessor<AuthenticationProcessor>.Instance.Update_UserDevice(SharedHelper.GetUserDevice(), Instance.CurrentUserToken);
                // Set before the hub check and the awaited user refresh, so handlers that run
                // during the await already see the app as signed in.
                IsAuthenticated = true;
                ChatHubUtility.ConfirmConnection();

                await LoginUtility.RefreshCurrentUser(Instance.CurrentUserToken, Instance.CurrentUserID);
            }

            // Runs after the awaited refresh has finished, or straight away when no token was
            // found.
            SetupEventSubscriptions();
        }

        /// <summary>
        /// There are three outcomes. If the user is signed in and a main page exists, only the push
        /// info is handled, inside the current page tree. If the user is signed in but no main page
        /// exists, the root page is built. Otherwise the login page is shown, and the push info is
        /// passed to it.
        /// </summary>
        public void InitializePage(PushNotificationInfo pPushInfo)
        {
            if (IsAuthenticated && PageUtility.MainPageExists)
            { 
                // Process push info normally
                if (pPushInfo != null)
                {
                    NavigationUtility.NavigateForPushInfo(pPushInfo);
                }
            }
            else
            {
                // Skipped when already authenticated, so a signed-in app that only lacks a main
                // page goes straight to building the root page.
                if (!IsAuthenticated)
                {
                    // App.Properties has been lost, repopulate from settings
                    LoginUtility.SetAppInstancesForLoginUserFromSettings();
                }

                // After Properties has been repopulated, if authenticated display root page, otherwise login page
                if (IsAuthenticated)
                { DisplayRootPage(pPushInfo); }
                else
                { DisplayLoginPage(pPushInfo, null); }
            }
        }

        private void DisplayLoginPage(PushNotificationInfo pPushInfo, AlertModel pAlert)
        {
            // Wrapped in a NavigationPage so the login page gets its own navigation stack to push
            // further pages onto.
            MainPage = new NavigationPage(new LoginPage(pPushInfo, pAlert));
        }

        private void DisplayRootPage(PushNotificationInfo pPushInfo)
        {
            // MainPage is replaced before any push navigation, so NavigationUtility works on the
            // new page tree and not on the one being discarded.
            MainPage = PageUtility.CreateRootPage();
            if (pPushInfo != null)
            {
                NavigationUtility.NavigateForPushInfo(pPushInfo);
            }
        }
     
        /// <summary>
        /// The order matters. The flag drops first, so the "Unauthorized" handler ignores later
        /// 401s. The token is cleared from settings as well as from Properties, so the reload in
        /// InitializePage or OnResume cannot restore it. The login page comes last and shows pAlert
        /// if one is given.
        /// </summary>
        public void Logout(AlertModel pAlert = null)
        {
            IsAuthenticated = false;
            DataRefreshUtility.RefreshAllPages();
            // The hub connection carries this token; the next sign-in builds one with its own.
            ChatHubConnection?.Stop();
            CurrentUserToken = null;
            Settings.Session_AccessToken = null;
            DisplayLoginPage(null, pAlert);
        }

        /// <summary>
        /// Never returns null. When nothing is stored, a new empty User is returned but not saved,
        /// so changes to it are lost unless it is assigned back.
        /// </summary>
        public User CurrentUser
        {
            get
            {
                if (Current.Properties.ContainsKey("CurrentUser"))
                {
                    return (User)Current.Properties["CurrentUser"];
                }
                else
                {
                    return new User();
                }
            }
            set { Current.Properties["CurrentUser"] = value; }
        }

        /// <summary>
        /// Guid.Empty stands for "no user stored".
        /// </summary>
        public Guid CurrentUserID
        {
            get {
                if (Current.Properties.ContainsKey("CurrentUserID"))
                {
                    return (Guid)Current.Properties["CurrentUserID"];
                }
                else
                {
                    return Guid.Empty;
                }
            }
            set { Current.Properties["CurrentUserID"] = value; }
        }
        
        /// <summary>
        /// Returns null when no expiration is stored; CurrentUserToken treats null as already
        /// expired.
        /// </summary>
        public DateTime? CurrentUserTokenExpiration
        {
            get {
                if (Current.Properties.ContainsKey("CurrentUserTokenExpiration"))
                {
                    return (DateTime)Current.Properties["CurrentUserTokenExpiration"];
                }
                else
                {
                    return null;
                }
            }
            set { Current.Properties["CurrentUserTokenExpiration"] = value; }
        }

        /// <summary>
        /// Reading has a side effect: an expired token is deleted from Properties. For example,
        /// with expiration 10:00 and local time 10:05 the token is removed and null is returned. A
        /// token stored without an expiration is also removed on the first read. Setting the token
        /// does not set the expiration.
        /// </summary>
        public string CurrentUserToken
        {
            get
            {
                // Check to see if expired
                if (CurrentUserTokenExpiration == null || CurrentUserTokenExpiration < DateTime.Now)
                {
                    // Remove current token 
                    if (Current.Properties.ContainsKey("CurrentUserToken"))
                        Current.Properties.Remove("CurrentUserToken");
                }

                // Return token (if exists)
                if (Current.Properties.ContainsKey("CurrentUserToken"))
                {
                    // The "as" cast yields null if the stored value is not a string.
                    return Current.Properties["CurrentUserToken"] as string;
                }
                else
                {
                    return null;
                }
            }
            set { Current.Properties["CurrentUserToken"] = value; }
        }

        /// <summary>
        /// Returns whether a back press may proceed. oPutInBackground asks the caller to send the
        /// app to the background instead. Any main page that is not a MasterDetailPage, such as the
        /// login page, allows back. With an open modal or two pages on the detail stack the result
        /// is (true, false). With one page titled "Direct Messages" it is (true, true). With one
        /// page of any other title it is (false, false).
        /// </summary>
        public bool AllowBack(out bool oPutInBackground)
        {
            oPutInBackground = false;

            if (Application.Current.MainPage is MasterDetailPage mMaster)
            {
                var mAllow = mMaster.Detail.Navigation.ModalStack.Count > 0 || mMaster.Detail.Navigation.NavigationStack.Count > 1;

                // If allow back not allowed, need to check if on topic list or dm list
                // allow back and put in background instead of logout
                if (!mAllow && mMaster.Detail.Navigation.NavigationStack.Count == 1)
                {
                    var mPage = mMaster.Detail.Navigation.NavigationStack[0];

                    // These are case-sensitive substring checks, so any title containing "Chat"
                    // also counts as a root list page.
                    if (mPage.Title.Contains("Announcements")
                        || mPage.Title.Contains("Direct Messages")
                        || mPage.Title.Contains("Chat")) // group page
                    {
                        mAllow = true;
                        oPutInBackground = true;
                    }
                }
                return mAllow;
            }

            return true;
        }

        /// <summary>
        /// Setup Event Subscriptions for every page
        /// Override OnResume and call SetupEventSubscriptions to resubscribe events and refresh data when coming in from background
        /// </summary>
        private void SetupEventSubscriptions()
        {
            // Removing first makes repeated calls from OnStart and OnResume leave exactly one
            // handler per event.
            RemoveEventSubscriptions(); // remove them in case of a restart
            SetupGlobalEventSubscriptions();

            #region DirectMessage Processor
            BaseProcessor<DirectMessageProcessor>.Instance.AddEventSubscription(this,
                DirectMessageProcessor.Event_Get_DirectMessageTargets_API, (obj) =>
                {
                    // Each tuple holds the page type, whether to look for it on the modal stack,
                    // and the refresh argument passed to ReloadDataFromEventSubscription.
                    var mTypesAndArg1 = new List<Tuple<Type, bool, bool>>();
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(AddDirectMessagePage), true, false));
                    mTypesAndArg1.Add(new Tuple<Type, bool,bool>(typeof(UpdateDirectMessagePage), true, false));

                    RefreshPageDataOnMainThread(mTypesAndArg1);
                });

            BaseProcessor<DirectMessageProcessor>.Instance.AddEventSubscription(this,
                DirectMessageProcessor.Event_DirectMessageTargets_SearchTermRequired, (obj) =>
                {
                    var mTypesAndArg1 = new List<Tuple<Type, bool, bool>>();
                    // Same pages as the targets event, but the refresh argument is true, which
                    // marks this event for the page.
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(AddDirectMessagePage), true, true));
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(UpdateDirectMessagePage), true, true));

                    RefreshPageDataOnMainThread(mTypesAndArg1);
                });

            BaseProcessor<DirectMessageProcessor>.Instance.AddEventSubscription(this,
                DirectMessageProcessor.Event_Get_DirectMessageThreads_API, (obj) =>
                {
                    var mTypesAndArg1 = new List<Tuple<Type, bool, bool>>();
                    // The thread list is found on the normal navigation stack; the archived list
                    // is found on the modal stack.
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(DirectMessageListPage), false, false));
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(DirectMessageListArchivedPage), true, false));

                    RefreshPageDataOnMainThread(mTypesAndArg1);
                });
            BaseProcessor<DirectMessageProcessor>.Instance.AddEventSubscription(this,
                DirectMessageProcessor.Event_Get_Broadcasted_DirectMessage_API, (obj) =>
                {
                    var mTypesAndArg1 = new List<Tuple<Type, bool, bool>>();
                    // A broadcast direct message refreshes the open chat (modal) and both thread
                    // lists, whichever of them is on top.
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(DirectMessageChatPage), true, false));
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(DirectMessageListPage), false, false));
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(DirectMessageListArchivedPage), true, false));

                    RefreshPageDataOnMainThread(mTypesAndArg1);
                });
            #endregion

            #region Topic Processor
            BaseProcessor<TopicProcessor>.Instance.AddEventSubscription(this,
                TopicProcessor.Event_Get_GroupTopics_API, (obj) =>
                {
                    var mTypesAndArg1 = new List<Tuple<Type, bool, bool>>();
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(TopicListPage), false, false));
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(TopicListArchivedPage), true, false));
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(GroupListPage), false, false));

                    RefreshPageDataOnMainThread(mTypesAndArg1);
                });
            BaseProcessor<TopicProcessor>.Instance.AddEventSubscription(this,
                TopicProcessor.Event_Get_Broadcasted_Topic_API, (obj) =>
                {
                    var mTypesAndArg1 = new List<Tuple<Type, bool, bool>>();
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(TopicListPage), false, false));
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(GroupListPage), false, false));

                    RefreshPageDataOnMainThread(mTypesAndArg1);
                });
            BaseProcessor<TopicProcessor>.Instance.AddEventSubscription(this,
                TopicProcessor.Event_Get_Broadcasted_TopicMessage_API, (obj) =>
                {
                    var mTypesAndArg1 = new List<Tuple<Type, bool, bool>>();
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(TopicListPage), false, false));
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(TopicChatPage), true, false));
                    mTypesAndArg1.Add(new Tuple<Type, bool, bool>(typeof(GroupListPage), false, false));

                    RefreshPageDataOnMainThread(mTypesAndArg1);
                });
            #endregion

            #region Group Processor
            BaseProcessor<GroupProcessor>.Instance.AddEventSubscription(this,
                GroupProcessor.Event_Get_UserGroups_API, (obj) =>
                {
                    // Single-page overload: not modal, refresh argument null.
                    RefreshPageDataOnMainThread(typeof(GroupListPage));
                });
            BaseProcessor<GroupProcessor>.Instance.AddEventSubscription(this,
                GroupProcessor.Event_Get_GroupUsers_API, (obj) =>
                {
                    // The group user list is looked for only on the modal stack.
                    RefreshPageDataOnMainThread(typeof(GroupUserListPage), true);
                });
            #endregion

            #region Announcement Processor
            BaseProcessor<AnnouncementProcessor>.Instance.AddEventSubscription(this,
                AnnouncementProcessor.Event_Get_UserAnnouncements_API, (obj) =>
                {
                    // The same page is refreshed for a fetched list and for a broadcast
                    // announcement.
                    RefreshPageDataOnMainThread(typeof(AnnouncementListPage));
                });
            BaseProcessor<AnnouncementProcessor>.Instance.AddEventSubscription(this,
                AnnouncementProcessor.Event_Get_Broadcasted_Announcement_API, (obj) =>
                {
                    RefreshPageDataOnMainThread(typeof(AnnouncementListPage));
                });
            #endregion
        }
        /// <summary>
        /// Must name every key subscribed in SetupEventSubscriptions; a key missing here would
        /// collect a second handler on the next resubscription.
        /// </summary>
        private void RemoveEventSubscriptions()
        {   
            RemoveGlobalEventSubscriptions();

            #region DirectMessage Processor
            BaseProcessor<DirectMessageProcessor>.Instance.RemoveEventSubscription(this,
                DirectMessageProcessor.Event_Get_Broadcasted_DirectMessage_API);
            BaseProcessor<DirectMessageProcessor>.Instance.RemoveEventSubscription(this,
                DirectMessageProcessor.Event_Get_DirectMessageThreads_API);
            BaseProcessor<DirectMessageProcessor>.Instance.RemoveEventSubscription(this,
                DirectMessageProcessor.Event_Get_DirectMessageTargets_API);
            BaseProcessor<DirectMessageProcessor>.Instance.RemoveEventSubscription(this,
                DirectMessageProcessor.Event_DirectMessageTargets_SearchTermRequired);
            #endregion

            #region Topic Processor
            BaseProcessor<TopicProcessor>.Instance.RemoveEventSubscription(this,
                TopicProcessor.Event_Get_GroupTopics_API);
            BaseProcessor<TopicProcessor>.Instance.RemoveEventSubscription(this,
                TopicProcessor.Event_Get_Broadcasted_Topic_API);
            BaseProcessor<TopicProcessor>.Instance.RemoveEventSubscription(this,
                TopicProcessor.Event_Get_Broadcasted_TopicMessage_API);
            #endregion

            #region Group Processor
            BaseProcessor<GroupProcessor>.Instance.RemoveEventSubscription(this,
                GroupProcessor.Event_Get_UserGroups_API);
            BaseProcessor<GroupProcessor>.Instance.RemoveEventSubscription(this,
                GroupProcessor.Event_Get_GroupUsers_API);
            #endregion

            #region Announcement Processor
            BaseProcessor<AnnouncementProcessor>.Instance.RemoveEventSubscription(this,
                AnnouncementProcessor.Event_Get_UserAnnouncements_API);
            BaseProcessor<AnnouncementProcessor>.Instance.RemoveEventSubscription(this,
                AnnouncementProcessor.Event_Get_Broadcasted_Announcement_API);
            #endregion
        }

        /// <summary>
        /// Handles the "Unauthorized" message, which any code can send through PublishGlobalEvent.
        /// </summary>
        private void SetupGlobalEventSubscriptions()
        {              
            // Setup Event Subscriptions
            MessagingCenter.Subscribe<App>(this, "Unauthorized", obj =>
            {
                // Marshalled to the main thread because Logout replaces MainPage, and
                // MessagingCenter runs the callback on the sender's thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A 401 that a request on its way gets after a log out ends no session.
                    if (Instance.IsAuthenticated)
                        Instance.Logout(SharedHelper.GetAlertSessionEnded());
                });
            });
        }
        private void RemoveGlobalEventSubscriptions()
        {
            // Uses the same sender type and message name as the Subscribe call, which
            // MessagingCenter needs in order to match and remove the handler.
            MessagingCenter.Unsubscribe<App>(this, "Unauthorized");
        }

        /// <summary>
        /// Sends with this App as the sender, so only handlers subscribed with Subscribe&lt;App&gt;
        /// receive it.
        /// </summary>
        public void PublishGlobalEvent(string pEventName)
        {
            MessagingCenter.Send<App>(this, pEventName);
        }

        /// <summary>
        /// Returns at once; the refresh runs later on the UI thread, so the caller cannot await its
        /// completion.
        /// </summary>
        public void RefreshPageDataOnMainThread(Type pPageType, bool pIsModalPageType = false, bool? pRefreshArg1 = null)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
                await RefreshPageData(pPageType, pIsModalPageType, pRefreshArg1);
            });
        }

        /// <summary>
        /// Entries are refreshed one after another, each awaited before the next. Entries whose
        /// page is not on top find no page and do nothing.
        /// </summary>
        public void RefreshPageDataOnMainThread(List<Tuple<Type, bool, bool>> pPages)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
                foreach (var mTuple in pPages)
                {
                    await RefreshPageData(mTuple.Item1, mTuple.Item2, mTuple.Item3);
                }
            });
        }

        /// <summary>
        /// Pages that are not showing, or that do not implement IRefreshable, are skipped without
        /// error.
        /// </summary>
        public async Task RefreshPageData(Type pPageType, bool pIsModalPageType = false, bool? pRefreshArg1 = null)
        {
            var mPage = GetPageForPageTypeIfVisible(pPageType, pIsModalPageType);

            if (mPage != null)
            {
                var mAsRefreshable = mPage as IRefreshable;
                if (mAsRefreshable != null)
                {
                    await mAsRefreshable.ReloadDataFromEventSubscription(pRefreshArg1);
                }
            }
        }

        /// <summary>
        /// In modal mode, the current page inside the last modal NavigationPage is used. In normal
        /// mode, the last page on the detail navigation stack is used; when that stack is empty,
        /// the detail is treated as a RootPageIOS holding a NavigationPage. If a cast fails, the
        /// resulting null access throws and the catch turns it into null. A main page that is not a
        /// MasterDetailPage also yields null.
        /// </summary>
        public Page GetPageForPageTypeIfVisible(Type pTypeofPageAppearing, bool? pIsModalPageType = false)
        {
            Page mCurrentPage;

            if (Application.Current.MainPage is MasterDetailPage mMaster)
            {
                try
                {
                    mCurrentPage = (pIsModalPageType == true) ?
                        (mMaster.Detail.Navigation.ModalStack.Count <= 0 ? null :
                             (mMaster.Detail.Navigation.ModalStack.Last() as NavigationPage).CurrentPage)
                        : mMaster.Detail.Navigation.NavigationStack.Count <= 0 ?
                             ((mMaster.Detail as RootPageIOS).CurrentPage as NavigationPage).CurrentPage
                             : mMaster.Detail.Navigation.NavigationStack.Last();
                }
                catch
                {
                    mCurrentPage = null;
                }

                // An exact type match: a subclass of the requested page type does not count.
                if (mCurrentPage != null && mCurrentPage.GetType() == pTypeofPageAppearing)
                {
                    return mCurrentPage;
                }
            }

            return null;
        }
    }
}
