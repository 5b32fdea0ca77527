/*
 * Subclasses ScrollView with no added members, so it is a separate type.
 */
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    public class NonTouchableScrollView : ScrollView
    {
        public NonTouchableScrollView() : base()
        {
        }
    }
}
