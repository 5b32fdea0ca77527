/*
 * Builds a list cell from its XAML layout and shows its disclosure indicator only when running on
 * iOS.
 */
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    public partial class AnnouncementListPageViewCell : ViewCell
    {
        public AnnouncementListPageViewCell()
        {
            InitializeComponent();

            // Needs InitializeComponent to run first, because that call builds the indicator view.
            SetupInterface();
        }

        public void SetupInterface()
        {
            DisclosureIndicatorContentView.IsVisible = (Device.RuntimePlatform == Device.iOS);
        }
    }
}
