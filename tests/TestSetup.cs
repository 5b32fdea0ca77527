using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The app keeps static state (settings, Forms, the main thread), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChatApp.Tests
{
	internal static class TestSetup
	{
		/// <summary>
		/// Points the device folder of the stand-ins at a fresh temporary folder before any test.
		/// </summary>
		[ModuleInitializer]
		internal static void Init()
		{
			string device = Path.Combine(Path.GetTempPath(), "chatapp-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(device);
			Environment.SetEnvironmentVariable("CHATAPP_DEVICE_DIR", device);
		}
	}
}
