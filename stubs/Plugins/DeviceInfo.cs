// Stand-in for the Plugin.DeviceInfo package (not served here): this machine plays an Android
// device; its Id is made once and kept in the device folder, so it stays stable for that folder.
using System;
using System.IO;
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
	public enum Platform
	{
		Unknown = 0,
		Android = 1,
		iOS = 2,
	}

	public interface IDeviceInfo
	{
		string Model { get; }
		string Id { get; }
		Platform Platform { get; }
	}
}

namespace Plugin.DeviceInfo
{
	public static class CrossDeviceInfo
	{
		public static IDeviceInfo Current { get; } = new StandInDeviceInfo();
	}

	internal class StandInDeviceInfo : IDeviceInfo
	{
		public string Model => "Android stand-in on " + Environment.MachineName;

		public Platform Platform => Platform.Android;

		public string Id
		{
			get
			{
				string file = Path.Combine(DeviceFolder.Path, "device-id");
				if (!File.Exists(file))
					File.WriteAllText(file, Guid.NewGuid().ToString());
				return File.ReadAllText(file).Trim();
			}
		}
	}
}
