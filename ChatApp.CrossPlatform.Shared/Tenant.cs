/*
 * A tenant's names, colour strings, logo and splash image URLs, together with a Branding object of
 * Xamarin.Forms colours.
 */
using System;
using Xamarin.Forms;

namespace ChatApp.CrossPlatform.Shared
{
	public class Tenant
    {
		public Guid TenantID { get; set; }

		public string OrganizationName { get; set; }

		public string Name { get; set; }

		public string PrimaryColor { get; set; }

		public string SecondaryColor { get; set; }

		public string TenantLogoURL { get; set; }

		public string SplashImageURL { get; set; }

		public Branding Branding { get; set; }

		public Tenant()
		{
			// Branding starts with Color.Default for all four colours, so it is never null on a
			// new tenant. The string PrimaryColor and SecondaryColor values are not copied into it
			// here.
			Branding = new Branding(){
				NavigationPageBarBackgroundColor = Color.Default,
				NavigationPageBarTextColor = Color.Default,
				PrimaryColor = Color.Default,
				SecondaryColor = Color.Default,
			};
		}

    }
}
