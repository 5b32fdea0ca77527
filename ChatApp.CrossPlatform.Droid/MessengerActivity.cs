/*
 * Base activity for the chat screens. Its lifecycle overrides keep AppBackgroundedUtility's static
 * flag in step, and MyFirebaseMessagingService reads that flag to decide whether to show a
 * notification. It also formats the list's date headers, gives a text-only formatter for copying
 * messages, and truncates dates to whole seconds.
 */
using System;
using Android.Graphics;
using Android.Icu.Text;
using Android.OS;
using Android.Views;
using Android.Widget;
using Com.Stfalcon.Chatkit.Commons;
using Com.Stfalcon.Chatkit.Messages;
using Com.Stfalcon.Chatkit.Utils;
using Java.Util;
using Uri = Android.Net.Uri;

namespace ChatApp.CrossPlatform.Droid
{
	public class MessengerActivity : Android.Support.V7.App.AppCompatActivity, DateFormatter.IFormatter
	{
		/// <summary>
		/// Created by subclasses; this base class only declares it.
		/// </summary>
		protected MessagesListAdapter messagesAdapter;

	    protected override void OnStart()
	    {
	        base.OnStart();
            AppBackgroundedUtility.ApplicationWillEnterForeground();
        }

	    protected override void OnResume()
	    {
	        base.OnResume();
            AppBackgroundedUtility.ApplicationWillEnterForeground();
        }

	    protected override void OnPause()
	    {
            // Set before base.OnPause, so a push that arrives while the screen is leaving is
            // already treated as background.
            AppBackgroundedUtility.ApplicationWillEnterBackground();
            base.OnPause();
	    }

	    public class Formatter : Java.Lang.Object, MessagesListAdapter.IFormatter
		{
		    public string Format(Java.Lang.Object p0)
		    {
		        var message = (Message) p0;

		        // Only the message text is copied; sender and time are left out.
		        return $"{message.Text}";
            }
		}

		public Formatter GetMessageStringFormatter()
		{
		    return new Formatter();
		}


		public string Format(Date p0)
		{
            if (DateFormatter.IsToday(p0))
                return GetString(Resource.String.date_header_today);
            if (DateFormatter.IsYesterday(p0))
                return GetString(Resource.String.date_header_yesterday);

            // Dates older than yesterday appear as abbreviated weekday, abbreviated month, day and
            // four-digit year.
            return DateFormatter.Format(p0, "EEE, MMM d, yyyy");
		}

        public static Java.Util.Date FormatTwelveHourTime(Java.Util.Date pDate)
        {
            // The pattern has seconds and an AM/PM marker but no milliseconds, so formatting then
            // parsing keeps the full time and drops the sub-second part. Both steps use the same
            // default locale and time zone.
            SimpleDateFormat simpleDateFormat = new SimpleDateFormat("MM dd, yyyy, hh:mm:ss a");
            string formattedDate = simpleDateFormat.Format(pDate);

            return simpleDateFormat.Parse(formattedDate);
        }
        
       
	}

    public class AppBackgroundedUtility
    {
        /// <summary>
        /// False until some MessengerActivity pauses, so pushes that arrive before then produce no
        /// notification.
        /// </summary>
        public static bool AppIsInBackground = false;

        public static void ApplicationWillEnterForeground()
        {
            AppIsInBackground = false;
        }

        public static void ApplicationWillEnterBackground()
        {
            AppIsInBackground = true;
        }

        public static bool GetAppIsInBackground()
        {
            return AppIsInBackground;
        }
    }

}
