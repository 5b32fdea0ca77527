/*
 * Runs the sign-in screen. The constructor fills in remembered credentials, and the focus handlers
 * clear those placeholders when the user starts editing. SignInClicked validates the bound
 * ViewModel, builds a request, and puts the real stored values in place of any placeholder text
 * the user left unchanged. It then updates or clears the remembered settings and calls the
 * authentication processor. The response decides what happens next: a modal tenant picker,
 * replacing the app's root page, or an alert. The remembered-login settings connect
 * SetupInterface, SignInClicked and the two helper methods at the end.
 */
using ChatApp.CrossPlatform.Shared;
using ChatApp.CrossPlatform.Utilities;
using Plugin.Connectivity;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
	public partial class LoginPage : ContentPage, IConnectivity
	{
        #region Private Properties

        /// <summary>
        /// Set as the BindingContext and used only for IsValidLogin and ValidationErrors; the
        /// request sent to the server is the separate field below.
        /// </summary>
        UserAuthenticationRequest ViewModel;
        /// <summary>
        /// One instance reused by every sign-in attempt on this page; each attempt overwrites
        /// Username, Password and UserDevice, and the same object is handed to TenantListPage.
        /// </summary>
        private UserAuthenticationRequest UserAuthenticationRequest = new UserAuthenticationRequest();
        /// <summary>
        /// Kept until sign-in succeeds, then used to navigate to the notification's target or
        /// passed on to the tenant picker.
        /// </summary>
        private PushNotificationInfo PushInfo = null;
        /// <summary>
        /// Assigned only in the constructor and never reset, so a non-null alert is shown every
        /// time the page appears.
        /// </summary>
        private AlertModel AlertOnLoad = null;

        #endregion

        #region Constructors

        public LoginPage(PushNotificationInfo pPushInfo, AlertModel pAlert)
        {
            InitializeComponent();

            ViewModel = new UserAuthenticationRequest();

            PushInfo = pPushInfo;
            BindingContext = ViewModel;
            AlertOnLoad = pAlert;
            // Reads Settings, so it must run after InitializeComponent has created the Username,
            // Password and RememberMePin controls.
            SetupInterface();
        }

        #endregion

        #region Setup

        public void SetupInterface()
        {
            Title = "Login";
            NavigationPage.SetHasNavigationBar(this, false);
            
            Username.Keyboard = Keyboard.Create(KeyboardFlags.None);

            // Show the remembered login credentials if the match.
            if (Settings.RememberLogin)
            {
                RememberMePin.IsToggled = Settings.RememberLogin;

                // The entries show placeholder text instead of the real credentials; SignInClicked
                // swaps the stored values back in when the text is still the placeholder.
                Username.Text = Settings.LoginUsernameMasked;
                Password.Text = Settings.LoginPasswordMasked;

                // Subscribed only when RememberLogin was set when the page was built; it compares
                // against the current setting at focus time, so typed text is never cleared.
                Username.Focused += (object sender, FocusEventArgs m) =>
                {
                    if ((sender as Entry).Text == Settings.LoginUsernameMasked) (sender as Entry).Text = string.Empty;
                };

                Password.Focused += (object sender, FocusEventArgs m) =>
                {
                    if ((sender as Entry).Text == Settings.LoginPasswordMasked) (sender as Entry).Text = string.Empty;
                };
            }
        }

        #endregion

        #region Events

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (AlertOnLoad != null)
            {
                // Shown through the application's main page rather than this page; OnAppearing is
                // async void, so exceptions from the alert are not returned to the caller.
                await Application.Current.MainPage.DisplayAlert(AlertOnLoad.AlertTitle, AlertOnLoad.AlertMessage, AlertOnLoad.AlertCancelButtonText);
            }
        }

        private async void SignInClicked(object sender, EventArgs args)
        {
            (sender as Button).IsEnabled = false;

            // Validation runs on the ViewModel, while the credentials below are read straight from
            // the entry controls.
            if (ViewModel.IsValidLogin())
            {
                UserAuthenticationRequest.Username = Username.Text;
                UserAuthenticationRequest.Password = Password.Text;

                UserAuthenticationRequest.UserDevice = SharedHelper.GetUserDevice();

                if (Settings.RememberLogin)
                {
                    // Example: if the saved password is "abc" and the entry still shows its masked
                    // text, the request gets "abc"; any edited text is sent as typed.
                    UserAuthenticationRequest.Username = Username.Text == Settings.LoginUsernameMasked ? Settings.LoginUsername : Username.Text;
                    UserAuthenticationRequest.Password = Password.Text == Settings.LoginPasswordMasked ? Settings.LoginPassword : Password.Text;
                }

                // Remeber login or clear settings if not.
                if (RememberMePin.IsToggled)
                {
                    // Runs before authentication, so the entered credentials are saved even if the
                    // server then rejects them; the null branch below clears them again.
                    SetSettingsValuesForRememberedLoginCredentails(UserAuthenticationRequest.Username, UserAuthenticationRequest.Password);
                }
                else
                {
                    ClearSettingsValuesForRememberedLoginCredentials();
                }

                // A null response is treated as rejected credentials; a response with
                // IsVersionError set is handled as an outdated client.
                UserAuthenticationResponse mAuthenticationResponse = await BaseProcessor<AuthenticationProcessor>.Instance.Authenticate(UserAuthenticationRequest);

                // Check to see if login was successful 
                if (mAuthenticationResponse != null && !mAuthenticationResponse.IsVersionError)
                {
                    if (mAuthenticationResponse.TenantSelectionRequired)
                    {
                        Branding mBranding = new Branding()
                        {
                            NavigationPageBarBackgroundColor = Color.FromHex(PageConstants.SelectTenantBrandingBackgroundColor),
                            NavigationPageBarTextColor = Color.FromHex(PageConstants.NavbarTextColor)
                        };

                        (sender as Button).IsEnabled = true;

                        // The tenant picker gets the request holding the real (unmasked)
                        // credentials and device, so it can re-authenticate with a TenantID added.
                        await Navigation.PushModalAsync(new BrandedNavigationPage(new TenantListPage(mAuthenticationResponse.UserTenants, UserAuthenticationRequest, PushInfo), mBranding));
                    }
                    else
                    {
                        bool mSuccess = await LoginUtility.SetAppInstancesForLoginUser(mAuthenticationResponse);

                        if (mSuccess)
                        {
                            // Replacing MainPage discards this page, which is why the button stays
                            // disabled on this path; push navigation runs only after the new root
                            // exists.
                            App.Instance.MainPage = PageUtility.CreateRootPage();

                            if (PushInfo != null)
                            {
                                NavigationUtility.NavigateForPushInfo(PushInfo);
                            }
                        }
                        else
                        {
                            (sender as Button).IsEnabled = true;
                            await DisplayAlert("Login Failed", "Please check your internet connection.", "OK");
                        }
                    }
                }
                else
                {
                    // Credentials remembered for this sign-in are not kept when they are refused.
                    if (Settings.RememberLogin && mAuthenticationResponse == null) 
                    {
                        // Only a null response clears them; with a version error the remembered
                        // credentials are kept.
                        ClearSettingsValuesForRememberedLoginCredentials();
                    }
                   
                    (sender as Button).IsEnabled = true;

                    // In this branch the response is either null or a version error, so this test
                    // comes down to a null check.
                    if (mAuthenticationResponse == null || !mAuthenticationResponse.IsVersionError)
                    {
                        await DisplayAlert("Login Failed", "Please make sure your user name and password are correct and try again.", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Login Failed", "An updated version of GlowChat is available. Please install the update and try again.", "OK");
                    }
                }
            }
            else
            {
                (sender as Button).IsEnabled = true;
                await DisplayAlert("Error", ViewModel.ValidationErrors, "OK");
            }
        }
        #endregion

        #region Connectivity Events

        /// <summary>
        /// Each call adds another anonymous handler to the shared CrossConnectivity instance, and
        /// nothing in this page removes it.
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
                        string mReachableMessage = mIsReachable ? "Connected: Yes" : "Connected: No";

                        DisplayAlert("Connectivity Changed", mReachableMessage, "OK");
                    });
                });
            };
        }

        #endregion

        #region Remember Login Settings

        /// <summary>
        /// The username placeholder is the username itself, so only the password gets a masked form
        /// from SharedHelper.
        /// </summary>
        private void SetSettingsValuesForRememberedLoginCredentails(string pUsername, string pPassword)
        {
            Settings.LoginUsername = pUsername;
            Settings.LoginUsernameMasked = Settings.LoginUsername;
            Settings.LoginPassword = pPassword;
            Settings.LoginPasswordMasked = SharedHelper.GetMaskedValueOfLoginCredential(Settings.LoginPassword, false);
            Settings.RememberLogin = true;
        }

        /// <summary>
        /// Empties every remembered value and turns RememberLogin off, so the next page load skips
        /// the prefill and focus handlers.
        /// </summary>
        private void ClearSettingsValuesForRememberedLoginCredentials()
        {
            Settings.LoginUsername = string.Empty;
            Settings.LoginUsernameMasked = string.Empty;
            Settings.LoginPassword = string.Empty;
            Settings.LoginPasswordMasked = string.Empty;
            Settings.RememberLogin = false;
        }

        #endregion
    }
}
