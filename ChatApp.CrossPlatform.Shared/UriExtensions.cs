using System;
using System.Linq;
using Xamarin.Forms;

namespace ChatApp.CrossPlatform.Shared
{
	public static class UriExtensions
	{
		/// <example>
		/// var uri = new Uri("http://www.contoso.com/parent/");
		/// 
		/// var newUri = uri.Append("child", "grandchild");
		/// // newUri == "http://www.contoso.com/parent/child/grandchild"
		/// 
		/// var differentNewUri = uri.Append("/anotherchild", "anothergrandchild");
		/// // differentNewUri == "http://www.contoso.com/parent/anotherchild/anothergrandchild"
		/// </example>
		public static Uri Append(this Uri uri, params string[] paths)
		{
			// Every join gets exactly one slash whatever the slashes at the edges, so "parent/"
			// plus "/child" gives "parent/child". Query strings are not handled.
			return new Uri(paths.Aggregate(uri.AbsoluteUri,
							(current, path) => string.Format("{0}/{1}", current.TrimEnd('/'), path.TrimStart('/'))));
		}
	}
}
