// Stand-in for Android.OS (Mono.Android): the main looper (one thread with a SynchronizationContext
// that runs posted work in time order), Handler, Bundle, Build, and Environment, whose external
// storage lies in the device folder ($CHATAPP_DEVICE_DIR, see stubs/Plugins/DeviceFolder.cs).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public sealed class Looper
	{
		readonly PriorityQueue<Action, (long, long)> queue = new PriorityQueue<Action, (long, long)>();
		long sequence;

		public static Looper MainLooper { get; } = new Looper();

		public Thread Thread { get; }

		Looper()
		{
			Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			Thread.Start();
		}

		internal void Post(Action action, long delayMillis = 0)
		{
			lock (queue)
			{
				queue.Enqueue(action, (System.Environment.TickCount64 + Math.Max(0, delayMillis), sequence++));
				Monitor.Pulse(queue);
			}
		}

		/// <summary>
		/// Runs the action on the main thread and waits for it (at once when already on it).
		/// </summary>
		internal T Run<T>(Func<T> func)
		{
			if (Thread.CurrentThread == Thread)
				return func();
			var done = new System.Threading.Tasks.TaskCompletionSource<T>();
			Post(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
			return done.Task.GetAwaiter().GetResult();
		}

		void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
			while (true)
			{
				Action next;
				lock (queue)
				{
					while (true)
					{
						if (queue.TryPeek(out next, out var due))
						{
							long wait = due.Item1 - System.Environment.TickCount64;
							if (wait <= 0)
							{
								queue.Dequeue();
								break;
							}
							Monitor.Wait(queue, (int)Math.Min(wait, int.MaxValue));
						}
						else
							Monitor.Wait(queue);
					}
				}
				try
				{
					next();
				}
				catch (Exception e)
				{
					// On a device this ends the app; here it is reported and the loop goes on.
					Console.Error.WriteLine("[crash] " + e);
				}
			}
		}

		sealed class LooperContext : SynchronizationContext
		{
			readonly Looper looper;

			public LooperContext(Looper looper) { this.looper = looper; }

			public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

			public override void Send(SendOrPostCallback d, object state) => looper.Run(() => { d(state); return 0; });

			public override SynchronizationContext CreateCopy() => this;
		}
	}

	public class Handler : Java.Lang.Object
	{
		public bool Post(Action action)
		{
			Looper.MainLooper.Post(action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			Looper.MainLooper.Post(action, delayMillis);
			return true;
		}
	}

	public sealed class Bundle : Java.Lang.Object { }

	public enum BuildVersionCodes
	{
		P = 28,
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>The device's API level: $CHATAPP_API_LEVEL when set, else 28.</summary>
			public static BuildVersionCodes SdkInt => (BuildVersionCodes)int.Parse(System.Environment.GetEnvironmentVariable("CHATAPP_API_LEVEL") ?? "28");
		}
	}

	public static class Environment
	{
		public const string DirectoryDownloads = "Download";

		internal static string ExternalStorage => System.IO.Path.Combine(Plugin.DeviceFolder.Path, "storage");

		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(System.IO.Path.Combine(ExternalStorage, type));
	}
}
