// Stand-in for the Plugin.Settings package (not served here): CrossSettings.Current is an
// ISettings whose values persist in settings.json in the device folder (see DeviceFolder).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
	/// <summary>
	/// Each call rereads the whole file under a lock, keeping each value as a JSON string inside
	/// one JSON map; AddOrUpdateValue here always returns true.
	/// </summary>
	public interface ISettings
	{
		T GetValueOrDefault<T>(string key, T defaultValue);
		bool AddOrUpdateValue<T>(string key, T value);
	}
}

namespace Plugin.Settings
{
	public static class CrossSettings
	{
		public static ISettings Current { get; } = new FileSettings();
	}

	internal class FileSettings : ISettings
	{
		private readonly object gate = new object();

		private static string FilePath => Path.Combine(DeviceFolder.Path, "settings.json");

		private Dictionary<string, string> Read()
		{
			return File.Exists(FilePath)
				? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
				: new Dictionary<string, string>();
		}

		public T GetValueOrDefault<T>(string key, T defaultValue)
		{
			lock (gate)
			{
				return Read().TryGetValue(key, out string json) ? JsonConvert.DeserializeObject<T>(json) : defaultValue;
			}
		}

		public bool AddOrUpdateValue<T>(string key, T value)
		{
			lock (gate)
			{
				var values = Read();
				values[key] = JsonConvert.SerializeObject(value);
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
				return true;
			}
		}
	}
}
