/*
 * Loads a list cell's XAML layout; the SetupInterface call that follows makes no changes.
 */
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    public partial class GroupUserListPageViewCell : ViewCell
    {
        public GroupUserListPageViewCell()
        {
            InitializeComponent();

            SetupInterface();
        }

        public void SetupInterface()
        {
           
        }
    }
}
