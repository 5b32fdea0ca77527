/*
 * Wraps the iOS tab page in a master-detail page, with the log-out menu page as master and the
 * tabs as detail.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    public partial class RootPageIOSDetail : MasterDetailPage
    {
        public RootPageIOSDetail ()
		{
			InitializeComponent ();

            // Runs after InitializeComponent, so these assignments override any Master or Detail
            // set in the XAML.
            SetupInterface();
		}

        /// <summary>
        /// Defines the proper Masters and Details
        /// </summary>
        public void SetupInterface()
        {
            this.Master = new RootPageIOSMaster();
            this.Detail = new RootPageIOS();
        }
    }
}
