// Stand-in for the Microsoft.AppCenter packages (not served here): the analytics, crash and
// distribution services are only named to Start, which notes them in the debug output.
using System;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		public static void Start(string appSecret, params Type[] services)
		{
			Debug.WriteLine("AppCenter started: " + string.Join(", ", services.Select(s => s.Name)));
		}
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes
	{
	}
}

namespace Microsoft.AppCenter.Distribute
{
	public static class Distribute
	{
	}
}
