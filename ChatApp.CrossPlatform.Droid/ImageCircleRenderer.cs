/*
 * Registered for every Xamarin.Forms Image, this renderer draws each image clipped to the largest
 * circle centred in its view, over a filled circle. Any property change forces a redraw. If
 * drawing throws, the child is drawn again without clipping.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using ChatApp.CrossPlatform.Droid;
using System;
using System.ComponentModel;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRendererAttribute(typeof(Image), typeof(ImageCircleRenderer))]
namespace ChatApp.CrossPlatform.Droid
{
	[Preserve(AllMembers = true)]
	public class ImageCircleRenderer : ImageRenderer
	{
		public ImageCircleRenderer(Context context) : base(context)
		{ }

		protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement == null)
			{
				// Below API 21 the view draws on a software layer, so the path clip in DrawChild
				// applies there.
				if ((int)Build.VERSION.SdkInt < 21)
					SetLayerType(LayerType.Software, null);
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			// Every property change invalidates the view, so the circle is redrawn at the new size
			// or source.
			Invalidate();
		}

		protected override bool DrawChild(Canvas canvas, global::Android.Views.View child, long drawingTime)
		{
			const int InnerBorder = 0;

			try
			{
				// For a 200×120 view, radius = 60 and the circle is centred at (100, 60).
				int radius = Math.Min(Width, Height) / 2;
				var borderWidth = InnerBorder;
				radius = radius - (borderWidth / 2);

				var croppedImage = new Path();

				croppedImage.AddCircle(Width / 2f, Height / 2f, radius, Path.Direction.Ccw);
				// Save and Restore limit the clip to the child's drawing; anything drawn after
				// Restore is not clipped.
				canvas.Save();
				canvas.ClipPath(croppedImage);

				var paintWithCornerRadius = new Paint
				{
					AntiAlias = true
				};

				paintWithCornerRadius.SetStyle(Paint.Style.Fill);

				// The circle is filled with the paint's default colour before the image is drawn
				// over it.
				canvas.DrawPath(croppedImage, paintWithCornerRadius);
				paintWithCornerRadius.Dispose();

				var result = base.DrawChild(canvas, child, drawingTime);

				canvas.Restore();

				croppedImage = new Path();
				croppedImage.AddCircle(Width / 2, Height / 2, radius, Path.Direction.Ccw);

				if (borderWidth > 0)
				{
					var paintWithBorder = new Paint();
					paintWithBorder.AntiAlias = true;
					paintWithBorder.StrokeWidth = borderWidth;
					paintWithBorder.SetStyle(Paint.Style.Stroke);

					canvas.DrawPath(croppedImage, paintWithBorder);

					paintWithBorder.Dispose();
				}

				croppedImage.Dispose();

				return result;
			}
			catch (Exception ex)
			{ }

			// Reached only after an exception; the child is drawn without the circle.
			return base.DrawChild(canvas, child, drawingTime);
		}
	}
}
