using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ChatApp.CrossPlatform.Shared;
using static ChatApp.CrossPlatform.Shared.SharedEnumerations;

namespace ChatApp.CrossPlatform
{
    public partial class RootPageAndroidMaster : ContentPage
    {
        public RootPageAndroidMaster ()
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
            // Cancel leaves the session and the current page untouched.
            if (mResult)
            {
                // Signed out here already, as the service clears the token below: a 401 that
                // another request gets then is no session ended elsewhere.
                App.Instance.IsAuthenticated = false;
                // Runs before the local logout, so the current token is still available to pass
                // on. If this call throws, the local logout below never runs.
                await AuthenticationProcessor.Instance.Logout(App.Instance.CurrentUserToken);
                // The local logout runs only after the authentication processor's call has
                // finished.
                App.Instance.Logout();
            }
        }

        /// <summary>
        /// Navigation to Announcements Page
        /// </summary>
        /// <param name="pSender"></param>
        /// <param name="pArgs"></param>
        void NavigateToAnnouncements(object pSender, System.EventArgs e)
        {
            NavigateUser(AndroidPageNavigation.Announcements);
        }

        /// <summary>
        /// Navigation to Groups Page
        /// </summary>
        /// <param name="pSender"></param>
        /// <param name="pArgs"></param>
        void NavigateToGroups(object pSender, System.EventArgs args)
        {
            NavigateUser(AndroidPageNavigation.Chat);
        }

        /// <summary>
        /// Navigation to Direct Messages Page
        /// </summary>
        /// <param name="pSender"></param>
        /// <param name="pArgs"></param>
        void NavigateToDirectMessages(object pSender, System.EventArgs args)
        {
            NavigateUser(AndroidPageNavigation.DirectMessage);
        }

        /// <summary>
        /// Attempting to navigate to a certain page before it's been initialized cause a Null Exception
        /// </summary>
        /// <param name="pPage"></param>
        void NavigateUser(AndroidPageNavigation pPage)
        {
            // Assumes the main page is RootPageAndroidDetail; any other main page makes this cast
            // throw.
            RootPageAndroidDetail mRoot = (RootPageAndroidDetail)Application.Current.MainPage;
            switch (pPage)
            {
                case AndroidPageNavigation.Announcements:
                    mRoot.Detail = PageUtility.CreateAnnouncementsPage();
                    break;

                case AndroidPageNavigation.Chat:
                    mRoot.Detail = PageUtility.CreateGroupsPage();
                    break;

                // Catches DirectMessage and any other value not matched above.
                default:
                    mRoot.Detail = PageUtility.CreateDirectMessagesPage();
                    break;
            }
            // Closes the side menu so the newly chosen page is visible.
            mRoot.IsPresented = false;
        }
    }
}
