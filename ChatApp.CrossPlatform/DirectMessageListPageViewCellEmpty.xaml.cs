/*
 * Builds a list cell from its XAML layout and makes its disclosure indicator visible only on iOS.
 */
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    public partial class DirectMessageListPageViewCellEmpty : ViewCell
    {
        public DirectMessageListPageViewCellEmpty()
        {
            InitializeComponent();

            SetupInterface();
        }

        public void SetupInterface()
        {
            DisclosureIndicatorContentView.IsVisible = (Device.RuntimePlatform == Device.iOS);
        }
    }
}
