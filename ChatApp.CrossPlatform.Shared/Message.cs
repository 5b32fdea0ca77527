using System;
namespace ChatApp.CrossPlatform.Shared
{
	/// <summary>
	/// Plain id and content pair with no storage attributes.
	/// </summary>
	public class Message
	{
        /// <summary>
        /// The id of the message
        /// </summary>
        public Guid MessageID { get; set; }

        /// <summary>
        /// The actual content of a message
        /// </summary>
        public string Content { get; set; }
    }
}
