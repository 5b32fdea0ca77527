/*
 * Carries the name that MessagingCenter uses to route a processor's event to its subscribers.
 */
using System;
namespace ChatApp.CrossPlatform
{
	public class ProcessorEvent
	{
		public String EventName { get; private set; }

		internal ProcessorEvent(string pEventName)
		{
			this.EventName = pEventName;
		}

		public override string ToString()
		{
			return this.EventName;
		}
	}
}
