using System.Collections.Generic;

namespace ChatApp.CrossPlatform.Shared
{
	/// <summary>
	/// Wrapper class to hold various targetable entities
	/// </summary>
	public class DirectMessageTargetData
    {
		public DirectMessageTargetData()
		{
			Targets = new List<User>();
		}

		/// <summary>
		/// This is returned back from the service if search term is needed
		/// </summary>
		public bool SearchTermRequired { get; set; }

		/// <summary>
		/// Starts empty, so callers can enumerate without a null check.
		/// </summary>
		public List<User> Targets { get; set; }
    }
}
