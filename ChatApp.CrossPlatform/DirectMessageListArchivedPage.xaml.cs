/*
 * Shows archived direct-message threads, switching between the thread list and an empty-content
 * view depending on whether any are stored. On each appearance it first displays stored threads,
 * then asks the direct-message processor for a server refresh when DataRefreshUtility says one is
 * due. Pull-to-refresh starts the same refresh. Both paths finish in
 * ReloadDataFromEventSubscription, which reloads the list and clears the indicators. Tapping a
 * thread opens a chat page, pushed normally on iOS and modally on other platforms.
 */
using System;
using System.Threading.Tasks;
using ChatApp.CrossPlatform.Integration;
using ChatApp.CrossPlatform.Shared;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DirectMessageListArchivedPage : ContentPage, IConnectivity, IRefreshable
	{
		public DirectMessageListArchivedPage()
		{
			InitializeComponent();

			SetupInterface();
		}


		#region LOAD

        /// <summary>
        /// Stored data is shown before any network refresh, so the page is populated immediately
        /// even when a refresh follows.
        /// </summary>
        protected override async void OnAppearing() 
        { 
            base.OnAppearing();

            await ReloadData();

            if (DataRefreshUtility.IsDataRefreshNeeded(DataRefreshIdentifier()))
            {
                DirectMessageListActivityIndicator.IsVisible = true;

                // The timestamp is updated before the refresh call, so another appearance during a
                // slow refresh does not start a second one.
                DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());

                await BaseProcessor<DirectMessageProcessor>.Instance.Refresh_DirectMessageThreads(App.Instance.CurrentUserID,
                                                                                                  App.Instance.CurrentUserToken,
                                                                                                  App.Instance.Tenant.TenantID,
                                                                                                  true);
            }
        }

		#endregion


        #region SETUP

        public void SetupInterface()
        {
			Title = "Archived Direct Messages";

			SetupNavBar();
            SetupListView();

            // Thickness(horizontal, vertical): Android gets 15 units of left and right padding,
            // and other platforms get none.
            EmptyContentView.Padding = new Thickness(Device.RuntimePlatform == "Android" ? 15 : 0, 0);
		}

		public void SetupNavBar()
		{
            if (Device.RuntimePlatform == "iOS")
            {
                // The cancel item is added only on iOS and removes the top page from the modal
                // stack.
                ToolbarItems.Add(new ToolbarItem("", "cancel.gif", async () =>
                {
                    await Navigation.PopModalAsync();
                }, ToolbarItemOrder.Default, 1));
            }
		}

		public void SetupListView()
		{
            // The list stays hidden until ReloadData finds at least one thread.
            ListView.IsVisible = false;

            ListView.Footer = new ContentView();

            ListView.IsPullToRefreshEnabled = true;
            ListView.RefreshCommand = new Command(async () =>
            {
                // IsRefreshing is not cleared here; ReloadDataFromEventSubscription resets it once
                // new data has been loaded.
                ListView.IsRefreshing = true;

                DataRefreshUtility.SetLastRefreshDateTimeToNow(DataRefreshIdentifier());

                await BaseProcessor<DirectMessageProcessor>.Instance.Refresh_DirectMessageThreads(App.Instance.CurrentUserID,
                                                                                                  App.Instance.CurrentUserToken,
                                                                                                  App.Instance.Tenant.TenantID,
                                                                                                  true);
            });

            // direct message thread tap handler
            ListView.ItemTapped += async (sender, e) =>
            {
                var mDirectMessageThread = e.Item as DirectMessageThread;

                if (mDirectMessageThread != null)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        // On iOS the chat page goes onto the navigation stack. Elsewhere it is
                        // pushed modally, and a native screen for the same recipients is then
                        // started through INativePages.
                        await Navigation.PushAsync(new DirectMessageChatPage(mDirectMessageThread, false, true));
                    }
                    else
                    {
                        await Navigation.PushModalAsync(new DirectMessageChatPage(mDirectMessageThread, false, true));

                        DependencyService.Register<INativePages>();
                        DependencyService.Get<INativePages>().StartActivityInAndroid(mDirectMessageThread.RecipientNames, SharedEnumerations.ChatPage.DirectMessage);
                    }
                }
            };
        }

        /// <summary>
        /// pArg1 is ignored; this clears both the first-load indicator and the pull-to-refresh
        /// spinner around a reload.
        /// </summary>
        public async Task ReloadDataFromEventSubscription(bool? pArg1 = null)
        {
            DirectMessageListActivityIndicator.IsVisible = false;
            await ReloadData();
            ListView.IsRefreshing = false;
        }

        public async Task ReloadData()
        {
            var mModelDirectMessageThreads = await BaseProcessor<DirectMessageProcessor>.Instance.Get_DirectMessageThreads(App.Instance.Tenant.TenantID, true);

            // A null or empty result shows EmptyContentView instead of the list.
            if (mModelDirectMessageThreads != null && mModelDirectMessageThreads.Count > 0)
            {
                ListView.ItemsSource = mModelDirectMessageThreads;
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

        /// <summary>
        /// OnAppearing and the pull-to-refresh command both use this key, so they read and reset
        /// the same last-refresh time.
        /// </summary>
        private string DataRefreshIdentifier()
        {
            return "DirectMessageListArchivedPage";
        }

        public void SetupConnectivity()
		{
			CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
			{
				// The reachability probe blocks, so it runs on a background task, and only the
				// alert is posted back to the main thread.
				Task.Factory.StartNew(() =>
				{
					bool mIsReachable = CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

					Device.BeginInvokeOnMainThread(() => 
					{
						string mMessage = mIsReachable ? "Connected: Yes" : "Connected: No";

						DisplayAlert("Connectivity Changed", mMessage, "OK");
					});
				});
			};
		}

		#endregion
	}
}
