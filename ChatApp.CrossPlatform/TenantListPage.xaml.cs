/*
 * Shows the tenants returned by a first sign-in that needs a tenant choice, inside a modal opened
 * by LoginPage. Tapping a tenant re-authenticates with the original credentials and device plus
 * that tenant's ID. On success it replaces the app's root page and optionally follows a push
 * notification. On any failure it shows an alert and pops the modal to return to the login screen.
 */
using ChatApp.CrossPlatform.Shared;
using ChatApp.CrossPlatform.Utilities;
using Plugin.Connectivity;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    public partial class TenantListPage : ContentPage, IConnectivity
    {
        #region Private Properties

        private PushNotificationInfo PushInfo = null;
        private List<Tenant> UserTenants = null;
        /// <summary>
        /// The default instance is always replaced by the caller's request in the constructor.
        /// </summary>
        private UserAuthenticationRequest OriginalUserAuthenticationRequest = new UserAuthenticationRequest();

        #endregion

        #region Constructors

        /// <summary>
        /// The request passed in already holds unmasked credentials, because LoginPage resolves the
        /// remembered values before opening this page.
        /// </summary>
        public TenantListPage(List<Tenant> pUserTenants, UserAuthenticationRequest pOriginalUserAuthenticationRequest, PushNotificationInfo pPushInfo)
        {
            InitializeComponent();

            UserTenants = pUserTenants;

            OriginalUserAuthenticationRequest = pOriginalUserAuthenticationRequest;
            PushInfo = pPushInfo;
            SetupInterface();
        }

        #endregion

        #region Setup

        public void SetupInterface()
        {
            Title = "Select Tenant";

            // Compares against a literal platform name here, where other code uses the Device
            // constants.
            if (Device.RuntimePlatform == "Android")
            {
                BackgroundColor = Color.White;
            }

            // With no back button, PopModalAsync in the tap handler's failure branches is the only
            // way this page closes itself.
            NavigationPage.SetHasBackButton(this, false);

            SetupListView();
        }

        public void SetupListView()
        {
            // The source is set before the tap handler is attached; calling SetupListView again
            // would attach a second handler.
            ReloadData();

            ListView.ItemTapped += async (object sender, ItemTappedEventArgs e) =>
            {
                Tenant mTenant = e.Item as Tenant;

                if (mTenant != null)
                {
                    // A fresh request per tap, so the original one is never given a TenantID.
                    UserAuthenticationRequest mUserAuthenticationRequest = new UserAuthenticationRequest()
                    {
                        TenantID = mTenant.TenantID,
                        Username = OriginalUserAuthenticationRequest.Username,
                        Password = OriginalUserAuthenticationRequest.Password,
                        UserDevice = OriginalUserAuthenticationRequest.UserDevice
                    };

                    // A null response counts as rejected credentials; IsVersionError is not
                    // checked on this path.
                    UserAuthenticationResponse mAuthenticationResponse = await BaseProcessor<AuthenticationProcessor>.Instance.Authenticate(mUserAuthenticationRequest);
                    
                    if (mAuthenticationResponse != null)
                    {
                        bool mSuccess = await LoginUtility.SetAppInstancesForLoginUser(mAuthenticationResponse);

                        if (mSuccess)
                        {
                            // Once MainPage is replaced, the modal and login page are no longer
                            // shown, so no pop is needed on success.
                            App.Instance.MainPage = PageUtility.CreateRootPage();

                            if (PushInfo != null)
                            {
                                NavigationUtility.NavigateForPushInfo(PushInfo);
                            }
                        }
                        else
                        {
                            await DisplayAlert("Login Failed", "Please check your internet connection.", "OK");
                            // Pops back to LoginPage, whose sign-in button was re-enabled before
                            // this modal was pushed.
                            await Navigation.PopModalAsync();
                        }
                    }
                    else
                    {
                        await DisplayAlert("Login Failed", "Please make sure your user name and password are correct and try again.", "OK");
                        await Navigation.PopModalAsync();
                    }
                }
                else
                {
                    // Reached when the tapped item is not a Tenant, and shows the same alert as
                    // rejected credentials.
                    await DisplayAlert("Login Failed", "Please make sure your user name and password are correct and try again.", "OK");
                    await Navigation.PopModalAsync();
                }
            };

        }

        #endregion

        #region Data

        public void ReloadData()
        {
            // A plain List raises no change notifications, so later changes to UserTenants appear
            // only after ReloadData runs again.
            ListView.ItemsSource = UserTenants;
            ListView.SeparatorVisibility = SeparatorVisibility.None;
        }

        #endregion

        #region Connectivity Events

        /// <summary>
        /// Each call adds another handler to the shared connectivity event, and that handler keeps
        /// this page reachable.
        /// </summary>
        public void SetupConnectivity()
        {
            CrossConnectivity.Current.ConnectivityChanged += (object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    // Using Google.com as the ping test site.
                    bool mIsReachable = CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

                    // The ping is running on background thread. app will crash if the message is trying to be displayed... 
                    // ...on a background thread. Need to call BeginInvokeOnMainThread to run on UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Runs on the UI thread via BeginInvokeOnMainThread, using the result
                        // captured by the background task.
                        string mReachableMessage = mIsReachable ? "Connected: Yes" : "Connected: No";

                        DisplayAlert("Connectivity Changed", mReachableMessage, "OK");
                    });
                });
            };
        }

        #endregion

    }
}
