using ChatApp.CrossPlatform.Droid;
using ChatApp.CrossPlatform.Shared;
using Xamarin.Forms;

[assembly: Dependency(typeof(AppInstances_Android))]
namespace ChatApp.CrossPlatform.Droid
{
	/// <summary>
	/// Registers the Android services that carry no Dependency attribute; sign-in calls it.
	/// </summary>
	public class AppInstances_Android : IAppInstances
	{
		public void ApplySpecificAppInstances()
		{
			DependencyService.Register<IMediaPresenter, MediaPresenter_Android>();
			DependencyService.Register<INativePages, NativePages_Android>();
		}
	}
}
