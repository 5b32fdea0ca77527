/*
 * Builds a one-line debug string from an exception: the full type name of the calling class, then
 * the message, then the stack trace. One overload takes the caller object and the other takes its
 * Type.
 */
using System;

namespace ChatApp.CrossPlatform.Shared
{
    public static class ExceptionExtensions
    {
        public static string ToFormattedDebugMessage(this Exception ex, object callingClass)
		{
			// callingClass must not be null because GetType is called on it. A stack trace that is
			// null, as on an exception that was never thrown, is rendered by string.Format as
			// empty text.
			return string.Format("EXCEPTION: {0}: {1}  |  {2}", callingClass.GetType().FullName, ex.Message, ex.StackTrace);
		}

		public static string ToFormattedDebugMessage(this Exception ex, Type callingClassType)
		{
			return string.Format("EXCEPTION: {0}: {1}  |  {2}", callingClassType.FullName, ex.Message, ex.StackTrace);
		}

		public static void WriteFormattedMessageToDebugConsole(this Exception ex, object callingClass)
		{
		}   
		
		public static void WriteFormattedMessageToDebugConsole(this Exception ex, Type callingClassType)
		{
		}
    }
}
