// Stand-in for Android's resource system (Mono.Android: Resources, LayoutInflater, MenuInflater, the
// options menu): reads the app's own Resources/ folder and AndroidManifest.xml, copied beside the
// program as a package would hold them, through the ids of the app's Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Widget;
using Com.Stfalcon.Chatkit.Messages;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
		static readonly string root = Path.Combine(AppContext.BaseDirectory, "Resources");
		readonly Dictionary<int, (string Kind, string Name)> names = new Dictionary<int, (string, string)>();
		readonly Dictionary<(string, string), int> ids = new Dictionary<(string, string), int>();
		readonly Dictionary<string, XElement> values;

		/// <param name="resourceClass">The app's Resource class: one nested class a kind, one constant a resource.</param>
		internal Resources(Type resourceClass)
		{
			foreach (var kind in resourceClass.GetNestedTypes())
				foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
				{
					names[(int)field.GetRawConstantValue()] = (kind.Name.ToLowerInvariant(), field.Name);
					ids[(kind.Name.ToLowerInvariant(), field.Name)] = (int)field.GetRawConstantValue();
				}
			values = Directory.GetFiles(Path.Combine(root, "values"), "*.xml")
				.SelectMany(file => XDocument.Load(file).Root.Elements())
				.ToDictionary(e => e.Name.LocalName + "/" + (string)e.Attribute("name"));
		}

		/// <summary>
		/// The element's text comes back as written, while Android also resolves the backslash
		/// escapes and quotes of a string resource.
		/// </summary>
		public string GetString(int id) => Value("string", Name(id, "string")).Value;

		internal string Name(int id, string kind) =>
			names.TryGetValue(id, out var entry) && entry.Kind == kind ? entry.Name : throw new NotFoundException($"No {kind} resource has the id {id}");

		internal int Id(string kind, string name) => ids.TryGetValue((kind, name), out int id) ? id : throw new NotFoundException($"{kind}/{name}");

		internal XElement Xml(int id, string kind)
		{
			string file = Path.Combine(root, kind, Name(id, kind) + ".xml");
			return File.Exists(file) ? XDocument.Load(file).Root : throw new NotFoundException(file);
		}

		/// <summary>
		/// Resolves a reference as a manifest or layout writes it: "@string/x" gives its text,
		/// "@style/x", "@drawable/x" and "@xml/x" must exist; anything else is plain text.
		/// </summary>
		internal string Resolve(string reference)
		{
			if (reference == null || !reference.StartsWith("@"))
				return reference;
			string[] parts = reference.Substring(1).Split('/');
			if (parts[0] == "string")
				return Value("string", parts[1]).Value;
			if (parts[0] == "style")
				Value("style", parts[1]);
			else if (!Directory.EnumerateFiles(Path.Combine(root, parts[0]), parts[1] + ".*").Any())
				throw new NotFoundException(reference);
			return parts[1];
		}

		XElement Value(string kind, string name) =>
			values.TryGetValue(kind + "/" + name, out var value) ? value : throw new NotFoundException($"{kind}/{name}");

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) { }
		}
	}

	/// <summary>
	/// The app's Properties/AndroidManifest.xml: its permissions and content providers.
	/// </summary>
	internal static class PackageManifest
	{
		static readonly Lazy<XElement> manifest = new Lazy<XElement>(() => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root);

		internal static IEnumerable<string> Permissions => manifest.Value.Elements("uses-permission").Select(e => (string)e.Attribute(Resources.Android + "name"));

		internal static XElement Provider(string authority) =>
			manifest.Value.Element("application")?.Elements("provider")
				.FirstOrDefault(p => ((string)p.Attribute(Resources.Android + "authorities")).Split(';').Contains(authority));
	}
}

namespace Android.Views
{
	internal static class LayoutInflater
	{
		static readonly Dictionary<string, Func<Context, View>> classes = new Dictionary<string, Func<Context, View>>
		{
			["LinearLayout"] = c => new ViewGroup(c),
			["FrameLayout"] = c => new ViewGroup(c),
			["TextView"] = c => new TextView(c),
			["android.support.v7.widget.Toolbar"] = c => new ViewGroup(c),
			["android.support.design.widget.TabLayout"] = c => new ViewGroup(c),
			["com.stfalcon.chatkit.messages.MessagesList"] = c => new MessagesList(c),
			["com.stfalcon.chatkit.messages.MessageInput"] = c => new MessageInput(c),
		};

		internal static View Inflate(Context context, int layoutId) => Build(context, context.Resources.Xml(layoutId, "layout"));

		static View Build(Context context, XElement element)
		{
			// Only the tags listed above can be built; for any other tag Android would load the
			// view class by name, and it throws InflateException, not InvalidOperationException,
			// when that fails.
			if (!classes.TryGetValue(element.Name.LocalName, out var create))
				throw new InvalidOperationException("The stand-in cannot make a view of the layout's " + element.Name.LocalName);
			var view = create(context);
			// Only android:id and android:text are read here, while Android also applies the other
			// attributes, such as sizes, margins and visibility.
			string id = (string)element.Attribute(Resources.Android + "id");
			if (id != null)
				view.Id = context.Resources.Id("id", id.Substring(id.IndexOf('/') + 1));
			if (view is TextView text)
				text.Text = context.Resources.Resolve((string)element.Attribute(Resources.Android + "text"));
			foreach (var child in element.Elements())
				((ViewGroup)view).AddView(Build(context, child));
			return view;
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		readonly Context context;

		internal MenuInflater(Context context) { this.context = context; }

		public void Inflate(int menuRes, IMenu menu)
		{
			// Only top-level item elements and their id and title are read, while Android also
			// inflates groups, submenus and attributes such as android:visible.
			foreach (var item in context.Resources.Xml(menuRes, "menu").Elements("item"))
			{
				string id = (string)item.Attribute(Resources.Android + "id");
				((Menu)menu).Items.Add(new MenuItem(context.Resources.Id("id", id.Substring(id.IndexOf('/') + 1)), context.Resources.Resolve((string)item.Attribute(Resources.Android + "title"))));
			}
		}
	}

	public interface IMenu
	{
		IMenuItem FindItem(int id);
	}

	public interface IMenuItem
	{
		int ItemId { get; }

		string Title { get; }

		bool IsVisible { get; }

		IMenuItem SetVisible(bool visible);
	}

	internal sealed class Menu : IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();

		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
	}

	internal sealed class MenuItem : IMenuItem
	{
		internal MenuItem(int id, string title)
		{
			ItemId = id;
			Title = title;
		}

		public int ItemId { get; }

		public string Title { get; }

		public bool IsVisible { get; private set; } = true;

		public IMenuItem SetVisible(bool visible)
		{
			IsVisible = visible;
			return this;
		}
	}
}
