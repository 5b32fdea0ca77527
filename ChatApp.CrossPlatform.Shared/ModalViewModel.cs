using System;

namespace ChatApp.CrossPlatform.Shared
{//NOTE: THIS CLASS IS ALL EXPLICITLY IMPLEMENTED IN SOME WAY, SO THAT ITS COMPATIBLE WITH SQLITE/JSONCONVERT
	public class AlertModel
	{


		/// <summary>
		/// Parameterless constructor kept for SQLite and JsonConvert.
		/// </summary>
		public AlertModel()
		{
		}

		public string AlertTitle { get; set; }
		public string AlertMessage { get; set; }
		public string AlertCancelButtonText { get; set; }
	}


	//NOTE: THIS CLASS IS ALL EXPLICITLY IMPLEMENTED IN SOME WAY, SO THAT ITS COMPATIBLE WITH SQLITE/JSONCONVERT
	public class BasicModel
	{
		/// <summary>
		/// Generic id and name pair for pickers and lists.
		/// </summary>
		public Guid ID { get; set; }
		public string Name { get; set; }
	}

}
