/*
 * Opens the device's SQLite connection through the platform's ISQLite service and creates the
 * local tables the processors use, exposing that connection and a lock object.
 */
using System;
using Xamarin.Forms;
using SQLite;
using ChatApp.CrossPlatform.Shared;

namespace ChatApp.CrossPlatform
{
	public class LocalDatabaseContext
	{
		private static Object locker = new object();
		private SQLiteAsyncConnection _connection;
		private Object _databaseLocker = new object();

		public LocalDatabaseContext()
		{
			_connection = DependencyService.Get<ISQLite>().GetConnectionAsync();

			// Each create is waited on, blocking the constructor until all eleven tables exist.
			_connection.CreateTableAsync<Announcement>().Wait();
			_connection.CreateTableAsync<Attachment>().Wait();
			_connection.CreateTableAsync<LocalDownload>().Wait();
			_connection.CreateTableAsync<GroupUser>().Wait();
			_connection.CreateTableAsync<Group>().Wait();
			_connection.CreateTableAsync<Topic>().Wait();
			_connection.CreateTableAsync<TopicMessage>().Wait();

			_connection.CreateTableAsync<DirectMessage>().Wait();
			_connection.CreateTableAsync<DirectMessageThread>().Wait();
			_connection.CreateTableAsync<DirectMessageThreadUser>().Wait();
			_connection.CreateTableAsync<LocalDirectMessageTarget>().Wait();
		}

		public Object DatabaseLocker
		{
			get { return _databaseLocker; }
		}

		public SQLiteAsyncConnection Database
		{
			get { return _connection; }
		}
	}
}
