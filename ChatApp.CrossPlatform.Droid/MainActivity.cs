/*
 * Hosts the shared Xamarin.Forms app on Android. OnCreate sets up the current-activity plugin,
 * Forms and the tab and toolbar layouts, asks for storage access if needed, starts AppCenter and
 * then loads App. OnNewIntent reads a push-notification JSON extra and passes the result, or null,
 * to App.Instance.InitializePage. The lifecycle overrides clear the badge and report foreground
 * and background changes to AppBackgroundedUtility, and the back button defers to
 * App.Instance.AllowBack.
 */
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using ChatApp.CrossPlatform.Shared;
using Badge.Plugin;
using Android.Support.V4.Content;
using Xamarin.Forms.Platform.Android;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Distribute;
using Android.Content;
using Android.Graphics;
using Android.Content.Res;
using Android.Support.V7.App;
using AlertDialog = Android.App.AlertDialog;

namespace ChatApp.CrossPlatform.Droid
{
    /// <summary>
    /// SingleTop sends a relaunch of the running activity to OnNewIntent, and the listed
    /// configuration changes let rotation and resizing pass without recreating the activity.
    /// </summary>
    [Activity(Label = "@string/ApplicationName", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true,
        LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);
            global::Xamarin.Forms.Forms.Init(this, bundle);
            // These layouts are set before LoadApplication, which builds the Forms pages that use
            // them.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            Window.SetStatusBarColor(Color.Black);

            // We check if we have "Read External Storage" permission
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) == Permission.Denied ||
                ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadExternalStorage) == Permission.Denied)
            {
                // If you do not have permission, you will ask the user for permission...

                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("GlowChat Downloads");
                builder.SetMessage("GlowChat needs access to read and write to your Downloads folder so that you can view attachments.");
                // The permission request runs only when the user taps the positive button, so
                // dismissing the dialog any other way requests nothing.
                builder.SetPositiveButton("Ok", (o, args) => 
                {
                // Both permissions are requested together under request code 1.
                RequestPermissions(new[] { Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadExternalStorage }, 1);
                });
                builder.Show();
            }

            AppCenter.Start("YOUR_APPCENTER_APP_SECRET",
                 typeof(Analytics), typeof(Crashes), typeof(Distribute));

            LoadApplication(new App());
        }

        protected override void OnNewIntent(Intent intent)
        {
            if (intent != null)
            {
                base.OnNewIntent(intent);

                // A missing or empty extra, or JSON that deserializes to null, leaves Info null,
                // and InitializePage is still called with it.
                var data = intent.GetStringExtra("pushnotificationinfo");
                PushNotificationInfo Info = null;
                if (!string.IsNullOrEmpty(data))
                {
                    AndroidPushNotificationInfo PushInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<AndroidPushNotificationInfo>(data);
                    if (PushInfo != null)
                    {
                        Info = PushInfo.PushNotificationInfo;
                    }
                }

                App.Instance.InitializePage(Info);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            CrossBadge.Current.ClearBadge();

            AppBackgroundedUtility.ApplicationWillEnterForeground();
        }

        protected override void OnResume()
        {
            base.OnResume();
            CrossBadge.Current.ClearBadge();

            AppBackgroundedUtility.ApplicationWillEnterForeground();
        }

        protected override void OnPause()
        {
            // The background transition is reported before the base pause runs, mirroring OnStart
            // and OnResume, which report the foreground after their base call.
            AppBackgroundedUtility.ApplicationWillEnterBackground();

            base.OnPause();
        }

        public override void OnBackPressed()
        {
            bool backtotask = false;
            // If AllowBack returns false the press is ignored; if it returns true with backtotask
            // set, the task moves behind other apps and the activity is not finished.
            if (App.Instance.AllowBack(out backtotask))
            {
                if (backtotask == true)
                {
                    MoveTaskToBack(true);
                }
                else
                {
                    base.OnBackPressed();
                }
            }
        }
    }
}
