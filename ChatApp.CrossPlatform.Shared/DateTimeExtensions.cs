using System;

namespace ChatApp.CrossPlatform.Shared
{
	public static class DateTimeExtensions
	{
		public static long ToUnixTimeSeconds(this DateTime date)
		{
			// A local-time date is converted to UTC first; a UTC or unspecified date is taken as UTC.
			return (long)((date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date) - new DateTime(1970, 1, 1)).TotalSeconds;
		}

		public static long ToUnixTimeMilliseconds(this DateTime date)
		{
			// Same as ToUnixTimeSeconds, in milliseconds; fractions are truncated by the cast.
			return (long)((date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date) - new DateTime(1970, 1, 1)).TotalMilliseconds;
		}
	}
}
