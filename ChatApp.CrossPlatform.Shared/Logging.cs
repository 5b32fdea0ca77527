using System;
namespace ChatApp.CrossPlatform.Shared
{
	public class Logging
	{
		/// <param name="pEx">The exception that was caught</param>
		/// <param name="pCustomExceptionMessage">A custom exception message that can accompany the exception.</param>
		/// <param name="pReportingObject">The Type of the object reporting the exception - i.e. the name of the class reporting the exception.</param>
		public static void LogException(Exception pEx, string pCustomExceptionMessage, Type pReportingObject)
		{
		}

		/// <summary>
		/// Currently does nothing.
		/// </summary>
		public static void LogInformation(string pInformationMessage, Type pReportingObject)
		{
		}
	}
}
