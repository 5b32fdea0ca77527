// Stand-ins for Plugin.CurrentActivity (CrossCurrentActivity.Current.Activity follows the activities
// that the stand-in creates and resumes, once Init has been called) and Badge.Plugin.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
	public static class CrossCurrentActivity
	{
		public static CurrentActivityTracker Current { get; } = new CurrentActivityTracker();
	}

	public class CurrentActivityTracker
	{
		public Activity Activity { get; private set; }

		public void Init(Activity activity, Bundle bundle)
		{
			Activity = activity;
			ActivityThread.ActivityShown -= Track;
			ActivityThread.ActivityShown += Track;
		}

		void Track(Activity activity) => Activity = activity;
	}
}

namespace Badge.Plugin
{
	public static class CrossBadge
	{
		public static AppBadge Current { get; } = new AppBadge();
	}

	public class AppBadge
	{
		// The stand-in's launcher shows no badge on the app's icon, so there is none to clear.
		public void ClearBadge() { }
	}
}
