/*
 * Replaces the native background of every Xamarin.Forms Entry with the no_border_entry_background
 * drawable.
 */
using Android.Content;
using Android.Support.V4.Content;
using Android.Views;
using ChatApp.CrossPlatform.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(NoBorderEntryRenderer))]

namespace ChatApp.CrossPlatform.Droid
{
    public class NoBorderEntryRenderer : EntryRenderer
    {
        public NoBorderEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // The native control can be missing during element changes, and then there is nothing
            // to restyle.
            if (Control == null)
            {
                return;
            }

            Control.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.no_border_entry_background);
        }
    }
}
