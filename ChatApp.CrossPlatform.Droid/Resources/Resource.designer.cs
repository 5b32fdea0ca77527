// Resource ids of Resources/ as aapt writes them into Resource.designer.cs.
namespace ChatApp.CrossPlatform.Droid
{
	public partial class Resource
	{
		public partial class Color
		{
			public const int colorAccent = 2131034160;
			public const int colorPrimary = 2131034161;
			public const int colorPrimaryDark = 2131034162;
		}

		public partial class Drawable
		{
			public const int icon = 2131165278;
			public const int no_border_entry_background = 2131165279;
		}

		public partial class Id
		{
			public const int copy = 2131230736;
			public const int delete = 2131230737;
			public const int input = 2131230838;
			public const int messageAuthor = 2131230856;
			public const int messageStatus = 2131230857;
			public const int messageText = 2131230858;
			public const int messagesList = 2131230862;
		}

		public partial class Layout
		{
			public const int Tabbar = 2131427328;
			public const int Toolbar = 2131427329;
			public const int item_custom_incoming_text_message = 2131427374;
			public const int item_custom_outcoming_text_message = 2131427375;
			public const int activity_chat = 2131427382;
		}

		public partial class Menu
		{
			public const int chat_actions_menu = 2131492865;
		}

		public partial class String
		{
			public const int ApplicationName = 2131558400;
			public const int copied_message = 2131558487;
			public const int copy = 2131558488;
			public const int date_header_today = 2131558489;
			public const int date_header_yesterday = 2131558490;
			public const int delete = 2131558491;
		}

		public partial class Style
		{
			public const int MainTheme = 2131623936;
			public const int MessagingTheme = 2131623937;
		}

		public partial class Xml
		{
			public const int file_paths = 2131755008;
		}
	}
}
