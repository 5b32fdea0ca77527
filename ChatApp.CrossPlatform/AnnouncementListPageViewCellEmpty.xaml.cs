/*
 * Code-behind for a list cell whose layout, defined in XAML, is built by InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    public partial class AnnouncementListPageViewCellEmpty : ViewCell
    {
        public AnnouncementListPageViewCellEmpty()
        {
            InitializeComponent();
        }
    }
}
