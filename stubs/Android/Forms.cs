// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init puts Xamarin.Forms (the real package) on
// this stand-in; FormsAppCompatActivity runs the app and plays the platform's part in page lifecycle,
// modal navigation and alerts; renderers are made for the elements of the pages shown.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static void Init(Context activity, Bundle bundle)
		{
			Device.PlatformServices = new AndroidPlatformServices();
			Device.Info = new AndroidDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			// Loads the [assembly: ExportRenderer] and [assembly: Dependency] attributes of every
			// assembly loaded.
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	sealed class AndroidPlatformServices : IPlatformServices
	{
		static readonly HttpClient http = new HttpClient();

		public bool IsInvokeRequired => Thread.CurrentThread != Looper.MainLooper.Thread;

		/// <summary>
		/// This is always Light in this stub, unlike Xamarin.Forms on Android, which reports Dark
		/// when the device is in night mode.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public string RuntimePlatform => Device.Android;

		public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

		public Ticker CreateTicker() => new LooperTicker();

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			NamedSize.Micro => 10,
			NamedSize.Small => 14,
			NamedSize.Medium => 17,
			NamedSize.Large => 22,
			NamedSize.Title => 24,
			NamedSize.Header => 96,
			NamedSize.Caption => 12,
			_ => 16,
		};

		public Color GetNamedColor(string name) => Color.Default;

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

		/// <summary>
		/// This throws in this stub, whereas Xamarin.Forms gives the app's isolated storage, which
		/// it uses to cache downloaded images.
		/// </summary>
		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The stand-in keeps no image cache.");

		public void OpenUriAction(Uri uri) => global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView).SetDataAndType(new global::Android.Net.Uri(uri.ToString()), null));

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			void Tick()
			{
				if (callback())
					Looper.MainLooper.Post(Tick, (long)interval.TotalMilliseconds);
			}
			Looper.MainLooper.Post(Tick, (long)interval.TotalMilliseconds);
		}

		public void QuitApplication() => ActivityThread.ForceStop();

		// One line of text at 0.55 em a character; other views ask for nothing.
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			// Sizes are estimated from text length here rather than measured by native views as in
			// Xamarin.Forms; for example, "Hello" at the default 16 gives 5 × 16 × 0.55 = 44 wide
			// and 16 × 1.2 = 19.2 high, each capped by its constraint.
			string text = view is Label label ? label.Text ?? "" : view is Button button ? button.Text ?? ""
				: view is Entry entry ? (string.IsNullOrEmpty(entry.Text) ? entry.Placeholder ?? "" : entry.Text) : null;
			if (text == null)
				return new SizeRequest(new Size(0, 0));
			double em = GetNamedSize(NamedSize.Default, view.GetType(), false);
			return new SizeRequest(new Size(Math.Min(widthConstraint, text.Length * em * 0.55), Math.Min(heightConstraint, em * 1.2)));
		}
	}

	sealed class LooperTicker : Ticker
	{
		int generation;

		protected override void EnableTimer()
		{
			int current = ++generation;
			void Tick()
			{
				if (current != generation)
					return;
				SendSignals();
				Looper.MainLooper.Post(Tick, 16);
			}
			Looper.MainLooper.Post(Tick, 16);
		}

		protected override void DisableTimer() => generation++;
	}

	sealed class AndroidDeviceInfo : DeviceInfo
	{
		/// <summary>
		/// These sizes are fixed in this stub, while Xamarin.Forms reads them from the device's
		/// display metrics.
		/// </summary>
		public override Size PixelScreenSize => new Size(1080, 1920);

		public override Size ScaledScreenSize => new Size(360, 640);

		public override double ScalingFactor => 3;
	}

	// The app names none of the system styles, so there are none to give.
	sealed class SystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : AppCompatActivity
	{
		static readonly object alerts = new object();
		Application application;
		Platform platform;
		bool restarted;

		public static int TabLayoutResource { get; set; }

		public static int ToolbarResource { get; set; }

		/// <summary>
		/// Sends Start, then shows the MainPage. DisplayAlert's message is printed and answered as a
		/// user going on would: with the accept button, or the only button when there is none.
		/// </summary>
		protected void LoadApplication(Application application)
		{
			MessagingCenter.Unsubscribe<Page, AlertArguments>(alerts, Page.AlertSignalName);
			MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, args) =>
			{
				Console.WriteLine($"[alert] {args.Title}: {args.Message}");
				// No dialog is shown in this stub, unlike Xamarin.Forms, which opens an alert
				// dialog and waits for the user to tap a button.
				Looper.MainLooper.Post(() => args.SetResult(args.Accept != null));
			});
			this.application = application;
			application.SendStart();
			platform = new Platform(this, application);
		}

		/// <summary>Back goes to the Forms pages first: the top modal page, else the MainPage.</summary>
		public override void OnBackPressed()
		{
			if (platform?.BackPressed() != true)
				base.OnBackPressed();
		}

		protected internal override void OnRestart()
		{
			base.OnRestart();
			restarted = true;
		}

		protected internal override void OnStart()
		{
			base.OnStart();
			if (restarted)
				application?.SendResume();
			restarted = false;
		}

		protected internal override void OnStop()
		{
			base.OnStop();
			application?.SendSleep();
		}

		protected internal override void OnDestroy()
		{
			base.OnDestroy();
			platform?.Close();
		}

		/// <summary>
		/// The pages on screen are the top modal page, else the MainPage, with the current pages
		/// inside them (a MasterDetailPage shows both its Master and its Detail). Each change of them
		/// sends Disappearing to the pages that leave and Appearing to those that come.
		/// </summary>
		sealed class Platform : INavigation
		{
			readonly Activity activity;
			readonly Application application;
			readonly List<Page> modals = new List<Page>();
			readonly List<Page> shown = new List<Page>();
			readonly HashSet<Page> watched = new HashSet<Page>();
			bool refreshing, again, closed;

			public Platform(Activity activity, Application application)
			{
				this.activity = activity;
				this.application = application;
				application.NavigationProxy.Inner = this;
				application.PropertyChanged += (s, e) =>
				{
					if (e.PropertyName == nameof(Application.MainPage))
					{
						modals.Clear();
						Refresh();
					}
				};
				Refresh();
			}

			public IReadOnlyList<Page> ModalStack => modals;

			public IReadOnlyList<Page> NavigationStack => new Page[0];

			/// <summary>
			/// The top modal page handles Back or is popped; without one, the MainPage may handle it.
			/// </summary>
			internal bool BackPressed()
			{
				if (modals.Count == 0)
					return application.MainPage?.SendBackButtonPressed() == true;
				if (!modals[modals.Count - 1].SendBackButtonPressed())
					application.NavigationProxy.PopModalAsync();
				return true;
			}

			internal void Close()
			{
				closed = true;
				Refresh();
			}

			void Refresh()
			{
				if (refreshing)
				{
					again = true;
					return;
				}
				refreshing = true;
				try
				{
					do
					{
						again = false;
						var now = closed ? new List<Page>() : Tree(modals.LastOrDefault() ?? application.MainPage).ToList();
						foreach (var page in shown.Except(now).Reverse().ToList())
						{
							shown.Remove(page);
							page.SendDisappearing();
						}
						foreach (var page in now.Except(shown).ToList())
						{
							shown.Add(page);
							Show(page);
						}
					}
					while (again);
					foreach (var page in shown)
						page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
				}
				finally
				{
					refreshing = false;
				}
			}

			IEnumerable<Page> Tree(Page page)
			{
				if (page == null)
					yield break;
				if (watched.Add(page))
					page.PropertyChanged += (s, e) =>
					{
						if (e.PropertyName == "CurrentPage" || e.PropertyName == "Detail" || e.PropertyName == "Flyout")
							Refresh();
					};
				yield return page;
				var inner = page is NavigationPage navigation ? new[] { navigation.CurrentPage }
					: page is FlyoutPage flyout ? new[] { flyout.Flyout, flyout.Detail }
					: page is TabbedPage tabbed ? new[] { tabbed.CurrentPage } : new Page[0];
				foreach (var child in inner.SelectMany(Tree))
					yield return child;
			}

			void Show(Page page)
			{
				page.IsPlatformEnabled = true;
				// The inflated toolbar and tab layouts are discarded in this stub, while
				// Xamarin.Forms puts them on screen as the page's toolbar and tabs.
				if (page is NavigationPage && ToolbarResource != 0)
					LayoutInflater.Inflate(activity, ToolbarResource);
				if (page is TabbedPage && TabLayoutResource != 0)
					LayoutInflater.Inflate(activity, TabLayoutResource);
				Renderers.Attach(page, activity);
				if (!(page is IPageContainer<Page>) && !(page is FlyoutPage))
					Console.WriteLine($"[page] {page.GetType().Name} \"{page.Title}\"");
				page.SendAppearing();
			}

			public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

			public Task PushModalAsync(Page modal, bool animated)
			{
				modals.Add(modal);
				Refresh();
				return Task.CompletedTask;
			}

			public Task<Page> PopModalAsync() => PopModalAsync(true);

			public Task<Page> PopModalAsync(bool animated)
			{
				var modal = modals[modals.Count - 1];
				modals.RemoveAt(modals.Count - 1);
				Refresh();
				return Task.FromResult(modal);
			}

			static InvalidOperationException NotGlobal() => new InvalidOperationException("Only modal pages can be pushed and popped at the application's level; put the page in a NavigationPage.");

			public void InsertPageBefore(Page page, Page before) => throw NotGlobal();
			public Task<Page> PopAsync() => throw NotGlobal();
			public Task<Page> PopAsync(bool animated) => throw NotGlobal();
			public Task PopToRootAsync() => throw NotGlobal();
			public Task PopToRootAsync(bool animated) => throw NotGlobal();
			public Task PushAsync(Page page) => throw NotGlobal();
			public Task PushAsync(Page page, bool animated) => throw NotGlobal();
			public void RemovePage(Page page) => throw NotGlobal();
		}
	}

	/// <summary>
	/// Gives each element on a page shown (and those added to it later) its place on the platform,
	/// and the renderer registered for it, if any, once an element.
	/// </summary>
	static class Renderers
	{
		static readonly ConditionalWeakTable<Element, object> attached = new ConditionalWeakTable<Element, object>();

		internal static void Attach(Page page, Context context)
		{
			if (!attached.TryGetValue(page, out _))
			{
				attached.Add(page, page);
				page.DescendantAdded += (s, e) => Attach(e.Element, context);
			}
			foreach (var element in page.Descendants())
				Attach(element, context);
		}

		static void Attach(Element element, Context context)
		{
			if (!(element is VisualElement visual) || attached.TryGetValue(element, out _))
				return;
			visual.IsPlatformEnabled = true;
			var type = Registrar.Registered.GetHandlerTypeForObject(element);
			// Elements with no registered renderer get none in this stub, unlike Xamarin.Forms,
			// which falls back to a default renderer.
			if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
				return;
			var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
			attached.Add(element, renderer);
			renderer.SetElement(visual);
		}
	}

	public interface IVisualElementRenderer
	{
		void SetElement(VisualElement element);
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }

		public TElement NewElement { get; }
	}

	public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
	{
		protected VisualElementRenderer(Context context) : base(context) { }

		public TElement Element { get; private set; }

		public void SetElement(VisualElement element)
		{
			var old = Element;
			if (old != null)
				old.PropertyChanged -= OnElementPropertyChanged;
			Element = (TElement)element;
			Element.PropertyChanged += OnElementPropertyChanged;
			Element.SizeChanged += (s, e) => Layout(0, 0, (int)(Element.Width * Device.Info.ScalingFactor), (int)(Element.Height * Device.Info.ScalingFactor));
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
	}

	public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
	{
		protected ViewRenderer(Context context) : base(context) { }

		public TNativeView Control { get; private set; }

		protected void SetNativeControl(TNativeView control)
		{
			Control = control;
			AddView(control);
			LayoutChange += (s, e) => control.Layout(0, 0, e.Right - e.Left, e.Bottom - e.Top);
		}
	}

	public class ImageRenderer : ViewRenderer<Image, ImageView>
	{
		public ImageRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
		{
			// The image's Source is never loaded in this stub, unlike Xamarin.Forms'
			// ImageRenderer, which shows it in the ImageView.
			if (Control == null && e.NewElement != null)
				SetNativeControl(new ImageView(Context));
			base.OnElementChanged(e);
		}
	}

	public class EntryRenderer : ViewRenderer<Entry, EditText>
	{
		public EntryRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			if (Control == null && e.NewElement != null)
				SetNativeControl(new EditText(Context));
			// Text typed into the EditText is not written back to Entry.Text in this stub, as
			// Xamarin.Forms' EntryRenderer does.
			if (Control != null)
				Control.Text = e.NewElement?.Text;
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Entry.TextProperty.PropertyName)
				Control.Text = Element.Text;
			base.OnElementPropertyChanged(sender, e);
		}
	}

	public class LabelRenderer : ViewRenderer<Label, TextView>
	{
		public LabelRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
		{
			if (Control == null && e.NewElement != null)
				SetNativeControl(new TextView(Context));
			if (Control != null)
				Control.Text = e.NewElement?.Text;
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Label.TextProperty.PropertyName)
				Control.Text = Element.Text;
			base.OnElementPropertyChanged(sender, e);
		}
	}
}
