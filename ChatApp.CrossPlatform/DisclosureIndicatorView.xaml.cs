/*
 * Code-behind for a reusable view whose XAML-defined content is built when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    public partial class DisclosureIndicatorView : ContentView
    {
        public DisclosureIndicatorView()
        {
            InitializeComponent();
        }
    }
}
