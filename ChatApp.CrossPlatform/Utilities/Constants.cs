namespace ChatApp.CrossPlatform.Utilities
{
    public class Constants
    {
        //Notification Stuff

        // Get the Sender's ID from FCM
        public const string SenderID = "YOUR_FCM_SENDER_ID";
    }
}
