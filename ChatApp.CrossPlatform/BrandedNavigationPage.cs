/*
 * Navigation page whose bar background and text colours come from the Branding passed alongside
 * its root page.
 */
using ChatApp.CrossPlatform.Shared;
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
	public class BrandedNavigationPage : NavigationPage
	{
		public BrandedNavigationPage(Page root, Branding branding) : base(root)
		{
			BarBackgroundColor = branding.NavigationPageBarBackgroundColor;
			BarTextColor = branding.NavigationPageBarTextColor;
		}
	}
}
