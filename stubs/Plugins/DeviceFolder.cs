// Stand-in helper: the folder on this machine that plays the device's storage for the plugin
// stand-ins. The setting CHATAPP_DEVICE_DIR points it elsewhere (tests use a temporary folder).
using System;
using System.IO;

namespace Plugin
{
	internal static class DeviceFolder
	{
		internal static string Path
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("CHATAPP_DEVICE_DIR");
				if (string.IsNullOrEmpty(path))
					path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "chatapp-device");
				Directory.CreateDirectory(path);
				return path;
			}
		}
	}
}
