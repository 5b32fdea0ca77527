using System;
using Xamarin.Forms;

namespace ChatApp.CrossPlatform.Shared
{
	public static class StringExtensions
	{
		/// <summary>
		/// Capitalizes the string if on Android. On other platforms it does nothing. 
		/// </summary>
		/// <returns>The capitalized string (for Android).</returns>
		/// <param name="str">String.</param>
		public static string CapitalizeForAndroid(this string str)
		{
			// ToUpper uses the current culture, and a null string throws only on Android.
			return Device.RuntimePlatform == Device.Android ? str.ToUpper() : str;
		}
	}
}
