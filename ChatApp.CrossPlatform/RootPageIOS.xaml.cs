/*
 * Builds the iOS tab page with three tabs, announcements, groups and direct messages, each page
 * created by PageUtility.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    public partial class RootPageIOS : TabbedPage
    {
        public RootPageIOS()
        {
            InitializeComponent();

            // Setup Interface
            SetupInterface();
        }

        /// <summary>
        /// Creates the proper Tabs
        /// </summary>
        public void SetupInterface()
        {
            // Tabs show in the order they are added to Children.
            this.Children.Add(PageUtility.CreateAnnouncementsPage());
            this.Children.Add(PageUtility.CreateGroupsPage());
            this.Children.Add(PageUtility.CreateDirectMessagesPage());
        }
    }
}
