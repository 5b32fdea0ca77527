using System.IO;
using ChatApp.CrossPlatform.Droid;
using ChatApp.CrossPlatform.Shared;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(SQLite_Android))]
namespace ChatApp.CrossPlatform.Droid
{
	/// <summary>
	/// The local database file in the app's personal folder.
	/// </summary>
	public class SQLite_Android : ISQLite
	{
		public SQLiteAsyncConnection GetConnectionAsync()
		{
			return new SQLiteAsyncConnection(Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, StaticReference.LOCAL_DATABASE_FILENAME));
		}
	}
}
