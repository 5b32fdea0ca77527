// Stand-in for Android.Views, Android.Widget, Android.Text and Android.Graphics (Mono.Android): a
// view tree that layouts inflate into, with ids, text, clicks and layout changes. Nothing is drawn
// here, so the drawing types only keep their state.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;

namespace Android.Views
{
	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }

		public Context Context { get; }

		public int Id { get; set; }

		public ViewGroup Parent { get; internal set; }

		public bool Selected { get; set; }

		public Drawable Background { get; set; }

		public int Width { get; private set; }

		public int Height { get; private set; }

		public LayerType LayerType { get; private set; }

		public event EventHandler Click;

		public event EventHandler LongClick;

		public event EventHandler<LayoutChangeEventArgs> LayoutChange;

		public bool PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
			return Click != null;
		}

		public bool PerformLongClick()
		{
			LongClick?.Invoke(this, EventArgs.Empty);
			return LongClick != null;
		}

		public void Layout(int left, int top, int right, int bottom)
		{
			Width = right - left;
			Height = bottom - top;
			LayoutChange?.Invoke(this, new LayoutChangeEventArgs(left, top, right, bottom));
		}

		// Drawing is the device's: there is nothing to redraw here.
		public void Invalidate() { }

		public void SetLayerType(LayerType layerType, Paint paint) => LayerType = layerType;

		public virtual T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;

		public class LayoutChangeEventArgs : EventArgs
		{
			internal LayoutChangeEventArgs(int left, int top, int right, int bottom)
			{
				Left = left;
				Top = top;
				Right = right;
				Bottom = bottom;
			}

			public int Left { get; }

			public int Top { get; }

			public int Right { get; }

			public int Bottom { get; }
		}
	}

	public enum LayerType
	{
		None,
		Software,
		Hardware,
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }

		public int ChildCount => children.Count;

		public View GetChildAt(int index) => children[index];

		public void AddView(View child)
		{
			// A child that already has a parent is accepted here, while Android throws
			// IllegalStateException.
			children.Add(child);
			child.Parent = this;
		}

		/// <summary>
		/// Removed children keep their Parent in this stub, while Android detaches them so their
		/// parent becomes null.
		/// </summary>
		public void RemoveAllViews() => children.Clear();

		public override T FindViewById<T>(int id) => base.FindViewById<T>(id) ?? children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);

		protected virtual bool DrawChild(Canvas canvas, View child, long drawingTime) => false;
	}

	public class Window : Java.Lang.Object
	{
		// Nothing is drawn, so the bar's colour goes nowhere.
		public void SetStatusBarColor(Color color) { }
	}
}

namespace Android.Widget
{
	public class TextView : View
	{
		public TextView(Context context) : base(context) { }

		public string Text { get; set; }

		public TextUtils.TruncateAt Ellipsize { get; set; }

		public int MaxLines { get; private set; } = int.MaxValue;

		// 14sp text at the stand-in's density of 3 with Android's usual line spacing.
		public int LineHeight => 49;

		public void SetMaxLines(int maxLines) => MaxLines = maxLines;
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
	}

	public enum ToastLength
	{
		Short,
		Long,
	}

	public class Toast : Java.Lang.Object
	{
		readonly string text;

		Toast(string text) { this.text = text; }

		/// <summary>
		/// The context and duration are ignored and Show only prints the text, while Android shows
		/// it on screen for the chosen time.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

		public void Show() => Console.WriteLine("[toast] " + text);
	}
}

namespace Android.Text
{
	public static class TextUtils
	{
		public enum TruncateAt
		{
			None,
			End,
		}
	}
}

namespace Android.Graphics
{
	public struct Color
	{
		public static Color Black => new Color();
	}

	public class Path : Java.Lang.Object
	{
		public enum Direction
		{
			Cw,
			Ccw,
		}

		public void AddCircle(float x, float y, float radius, Direction dir) { }
	}

	public class Paint : Java.Lang.Object
	{
		public enum Style
		{
			Fill,
			Stroke,
		}

		public bool AntiAlias { get; set; }

		public float StrokeWidth { get; set; }

		public void SetStyle(Style style) { }
	}

	public class Canvas : Java.Lang.Object
	{
		int saves;

		public int Save() => ++saves;

		public bool ClipPath(Path path) => true;

		public void DrawPath(Path path, Paint paint) { }

		/// <summary>
		/// Restore never checks the count here, while Android throws when restore is called more
		/// often than save.
		/// </summary>
		public void Restore() => saves--;
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		internal Drawable(string name) { Name = name; }

		public string Name { get; }
	}
}
