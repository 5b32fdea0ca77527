/*
 * Contract for opening a native Android page with a title, defaulting to direct-message chat.
 */
namespace ChatApp.CrossPlatform.Shared
{
	public interface INativePages
	{
 	    void StartActivityInAndroid(string pTitle, SharedEnumerations.ChatPage pChatPage = SharedEnumerations.ChatPage.DirectMessage);
    }
}
