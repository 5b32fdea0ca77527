using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    public partial class RootPageIOSMaster : ContentPage
    {
        public RootPageIOSMaster ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Clicking on the Log Out button asks for confirmation. In the case of an actual Log Out, the token is erased and the user
        /// is presented with the main login interface
        /// </summary>
        /// <param name="pSender"></param>
        /// <param name="pArgs"></param>
        async void LogoutClicked(object pSender, EventArgs pArgs)
        {
            // Ask for confirmation and switch to Login Page
            bool mResult = await DisplayAlert("Log Out", "Are you sure you want to log out?", "Log Out", "Cancel");
            // Cancel leaves the session and the tabs untouched.
            if (mResult)
            {
                // Awaited first so the token is still available. If this call throws, the local
                // logout below is skipped.
                await AuthenticationProcessor.Instance.Logout(App.Instance.CurrentUserToken);
                App.Instance.Logout();
            }
        }
}
}
