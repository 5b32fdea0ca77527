/*
 * Sets up the Android root as a master-detail page, with a menu page as master and the
 * announcements page as the first detail.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    public partial class RootPageAndroidDetail : MasterDetailPage
    {
        public RootPageAndroidDetail ()
		{
			InitializeComponent ();

            // Runs after InitializeComponent, so these assignments take the place of any Master or
            // Detail set in the XAML.
            SetupInterface();
		}

        /// <summary>
        /// Defines the proper Masters and Details
        /// </summary>
        public void SetupInterface()
        {
            this.Master = new RootPageAndroidMaster();
            // The menu later swaps this detail for the page the user picks.
            this.Detail = PageUtility.CreateAnnouncementsPage();
        }
    }
}
