/*
 * Collects a new topic's name and pin flag for one group, asks the user to confirm, creates the
 * topic on the server, stores the returned topic locally and closes the modal page. The
 * constructor binds an empty Topic as the view model, keeps the group and user IDs, then builds
 * the toolbar. The checkmark handler validates that view model, but it builds the submitted topic
 * from the TopicName and PinTopic controls. The pin controls are hidden for users whose
 * permissions do not allow pinning.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ChatApp.CrossPlatform.Shared;

namespace ChatApp.CrossPlatform
{
    public partial class AddTopicPage : ContentPage, IConnectivity
    {
        Topic mViewModel;
        /// <summary>
        /// Set only when the user confirms saving. It holds the request sent to the server, while
        /// the server's response is what gets stored locally.
        /// </summary>
        Topic mNewTopic = null;

        /// <summary>
        /// These are nullable, but the only constructor always assigns both, so the .Value reads in
        /// the save handler have a value.
        /// </summary>
        Guid? mGroupID;
        Guid? mUserID;

        public AddTopicPage(Guid pGroupID, Guid pUserID)
        {
            InitializeComponent();

            this.mViewModel = new Topic();
            this.BindingContext = mViewModel;

            mGroupID = pGroupID;
            mUserID = pUserID;

            SetupInterface();
        }

        public void SetupInterface()
        {
            this.Title = "Add Topic";
            SetupNavBar();

            if (!App.Instance.CurrentUser.Permissions.CanPinTopics)
            {
                this.PinTopicTopBorder.IsVisible = false;
                this.PinTopicContainer.IsVisible = false;
            }
        }

        public void SetupNavBar()
        {
            // Only iOS gets a cancel item, which pops the modal page; its order value 1 places it
            // after the checkmark's 0.
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.ToolbarItems.Add(new ToolbarItem("", "cancel.gif", async () => {
                    await this.Navigation.PopModalAsync();
                }, ToolbarItemOrder.Default, 1));
            }

            this.ToolbarItems.Add(new ToolbarItem("", "checkmark.gif", async () => {
                if (mViewModel.IsValidTopic())
                {
                    bool mResult = await DisplayAlert("Add Topic", "Are you sure you want to save this topic?", "Yes", "No");

                    if (mResult)
                    {
                        this.mNewTopic = new Topic()
                        {
                            Name = this.TopicName.Text,
                            IsPinned = this.PinTopic.IsToggled,
                            IsArchived = false
                        };

                        // A null response counts as failure and leaves the page open with an error
                        // alert; a non-null one is inserted under the current tenant's ID.
                        Topic mAddNewTopicResponse = await TopicProcessor.Instance.Create_Topic(mGroupID.Value, mNewTopic, mUserID.Value, App.Instance.CurrentUserToken);
                        if (mAddNewTopicResponse != null)
                        {
                            await TopicProcessor.Instance.Insert_Topic(mAddNewTopicResponse, App.Instance.Tenant.TenantID);
                            // Records the GroupListPage refresh time as seven days ago rather than
                            // now, so that key reads as long out of date.
                            DataRefreshUtility.SetLastRefreshDateTime("GroupListPage", DateTime.UtcNow.AddDays(-7));
                            await this.Navigation.PopModalAsync();
                        }
                        else
                        {
                            await DisplayAlert("Error", "An error occurred and the topic was not added. Please try again.", "OK");
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Error", mViewModel.ValidationErrors, "OK");
                }
            }, ToolbarItemOrder.Default, 0));
        }

        public void SetupConnectivity()
        {
            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    // If using a hostname, make sure to configure any local DNS or hosts entries
                    bool isReachable = Plugin.Connectivity.CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

                    // Alerts must be shown on the UI thread, while the blocking reachability
                    // check, with its 5000 ms timeout, runs on the task's worker thread.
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
