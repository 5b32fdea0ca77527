using System;
using Xamarin.Forms;
using ChatApp.CrossPlatform.Shared;

namespace ChatApp.CrossPlatform
{
	/// <summary>
	/// Gives each processor type one shared instance, its own task queue limited to 3, and
	/// MessagingCenter events keyed by name.
	/// </summary>
	public class BaseProcessor<T> where T : class, new()
	{
		protected TaskQueue TaskQueue = new TaskQueue(3);
		// A list's refresh deletes its rows and inserts them again: one refresh's delete and insert
		// end before another's begin, so that two at once do not insert the same row twice. A read
		// of a group's topics, or of the user's groups, runs through it too, so that it sees the
		// list before or after a replace, never midway.
		protected TaskQueue ReplaceQueue = new TaskQueue(1);

		private static T _Instance;
		/// <summary>
		/// The null check is not locked, so two threads arriving together could each create an
		/// instance.
		/// </summary>
		public static T Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = new T();
				}
				return _Instance;
			}
		}

		protected BaseProcessor()
		{
		}

		/// <summary>
		/// Callbacks receive the processor as the sender; removal needs the same subscriber and
		/// event.
		/// </summary>
		public void AddEventSubscription(object pSubscriber, ProcessorEvent pEvent, Action<BaseProcessor<T>> pCallback)
		{
			MessagingCenter.Subscribe<BaseProcessor<T>>(pSubscriber, pEvent.EventName, pCallback);
		}

		public void RemoveEventSubscription(object pSubscriber, ProcessorEvent pEvent)
		{
			MessagingCenter.Unsubscribe<BaseProcessor<T>>(pSubscriber, pEvent.EventName);
		}

		protected void PublishEvent(ProcessorEvent pEvent)
		{
			MessagingCenter.Send<BaseProcessor<T>>(this, pEvent.EventName);
		}
	}
}
