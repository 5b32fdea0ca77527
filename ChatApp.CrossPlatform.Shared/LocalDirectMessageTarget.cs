/*
 * Adds no members to User; its only effect is a distinct type, which SQLite-net maps to a table of
 * its own.
 */
using SQLite;

namespace ChatApp.CrossPlatform.Shared
{
	public class LocalDirectMessageTarget : User
    {
        public LocalDirectMessageTarget()
        {
        }
    }
}
