/*
 * Holds the four Xamarin.Forms colours a tenant uses for theming.
 */
using Xamarin.Forms;

namespace ChatApp.CrossPlatform.Shared
{
	public class Branding
	{
		public Color NavigationPageBarBackgroundColor { get; set; }
		public Color NavigationPageBarTextColor { get; set; }
		public Color PrimaryColor { get; set; }
		public Color SecondaryColor { get; set; }
	}
}
