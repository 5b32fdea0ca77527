using ChatApp.CrossPlatform.Shared;
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    /// <summary>
    /// Factories for the platform root page and the branded tab pages.
    /// </summary>
    public class PageUtility
    {
        /// <summary>
        /// This method creates the correct root page type for the device type.
        /// </summary>
        /// <returns></returns>
        public static Page CreateRootPage()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // iOS gets the tab-based root. NavigationUtility looks for RootPageIOSDetail as
                // MainPage.
                return new RootPageIOSDetail();
            }
            else
            {
                // Every non-iOS platform gets the Android master-detail root.
                return new RootPageAndroidDetail();
            }
        }


        /// <summary>
        /// This method creates the Groups Page.
        /// </summary>
        /// <returns></returns>
        public static Page CreateGroupsPage()
        {
            // This needs App.Instance.Tenant to be set before the page is built, because the
            // branding comes from the current tenant.
            return new BrandedNavigationPage(new GroupListPage(), App.Instance.Tenant.Branding) { IconImageSource = "groupsIcon.png", Title = "Chat" };
        }

        /// <summary>
        /// This method creates the Direct Messages Page.
        /// </summary>
        /// <returns></returns>
        public static Page CreateDirectMessagesPage()
        {
            return new BrandedNavigationPage(new DirectMessageListPage(), App.Instance.Tenant.Branding) { IconImageSource = "directMessagesIcon.png", Title = "Direct Messages" };
        }

        /// <summary>
        /// This method creates the Announcements Page.
        /// </summary>
        /// <returns></returns>
        public static Page CreateAnnouncementsPage()
        {
            return new BrandedNavigationPage(new AnnouncementListPage(), App.Instance.Tenant.Branding) { IconImageSource = "announcementsIcon.png", Title = "Announcements" };
        }

        /// <summary>
        /// This is a simple property that will let you know if there is a main page.
        /// </summary>
        public static bool MainPageExists
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    RootPageIOSDetail lMainPage = App.Instance.MainPage as RootPageIOSDetail;

                    // This is false before the root page is installed, for example while a login
                    // page is still the MainPage.
                    return (lMainPage != null);
                }
                else
                {
                    RootPageAndroidDetail lMainPage = App.Instance.MainPage as RootPageAndroidDetail;

                    return (lMainPage != null);
                }
            }
        }
    }
}
