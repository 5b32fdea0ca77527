/*
 * A Xamarin.Forms Label subclass that adds nothing beyond an empty public constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ChatApp.CrossPlatform
{
    public class WrappedTruncatedLabel : Label
    {
        public WrappedTruncatedLabel()
        {
        }
    }
}
