/*
 * Contract for obtaining an asynchronous sqlite-net connection, with no other members.
 */
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
  public interface ISQLite
  {
      SQLiteAsyncConnection GetConnectionAsync();


  }
}
