// The launcher, the device's part in starting the app: it starts the main looper, creates the app's
// MainLauncher activity and runs until the app's last activity is gone. Lines on stdin act as the
// device's buttons: "back" presses Back, "open" taps the app's icon again.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

var app = Assembly.Load("ChatApp.CrossPlatform.Droid");
var closed = ActivityThread.Launch(app);
_ = Task.Run(() =>
{
	for (string line; (line = Console.ReadLine()) != null;)
	{
		if (line.Trim() == "back")
			new Handler().Post(() => ActivityThread.Activities.LastOrDefault()?.OnBackPressed());
		else if (line.Trim() == "open")
			ActivityThread.Launch(app);
	}
});
await closed;
