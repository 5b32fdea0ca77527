using System;

namespace ChatApp.CrossPlatform.Shared
{
	public static class DateTimeExtensions
	{
		public static long ToUnixTimeSeconds(this DateTime date)
		{
			// The epoch has Unspecified kind and no conversion is done, so a local-time date gives
			// seconds offset by the local UTC offset.
			return (long)(date - new DateTime(1970, 1, 1)).TotalSeconds;
		}

		public static long ToUnixTimeMilliseconds(this DateTime date)
		{
			// Same as ToUnixTimeSeconds, in milliseconds; fractions are truncated by the cast.
			return (long)(date - new DateTime(1970, 1, 1)).TotalMilliseconds;
		}
	}
}
