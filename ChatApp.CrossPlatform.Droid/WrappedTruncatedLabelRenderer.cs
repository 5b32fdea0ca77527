/*
 * Makes every Xamarin.Forms Label fit its laid-out height by showing as many whole lines as fit
 * and ending the text with an ellipsis.
 */
using Android.Content;
using Android.Support.V4.Content;
using Android.Text;
using Android.Views;
using ChatApp.CrossPlatform.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRendererAttribute(typeof(Label), typeof(WrappedTruncatedLabelRenderer))]
namespace ChatApp.CrossPlatform.Droid
{
	public class WrappedTruncatedLabelRenderer : LabelRenderer
	{
		public WrappedTruncatedLabelRenderer(Context pContext) : base(pContext)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			base.OnElementChanged(e);

			if (Control != null)
			{
				Control.LayoutChange += (s, args) =>
				{
					Control.Ellipsize = TextUtils.TruncateAt.End;
					// Integer division keeps only whole lines; for example, a 100-pixel-high label
					// with 24-pixel lines shows 4 lines.
					Control.SetMaxLines((args.Bottom - args.Top) / Control.LineHeight);
				};
			}
		}
	}
}
