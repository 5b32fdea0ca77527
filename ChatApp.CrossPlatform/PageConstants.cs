/*
 * Holds shared UI values for the pages: title strings, hex colour strings that pages pass to
 * Color.FromHex, sizes and thicknesses. A few values depend on Device.RuntimePlatform, which is
 * read once when the type is first initialised.
 */
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    /// <summary>
    /// The titles are const, so their values are compiled into calling code; the other members are
    /// static readonly fields and are read at run time.
    /// </summary>
    public class PageConstants
    {
        public const string PageTitle_Announcements = "Announcements";
        public const string PageTitle_Groups = "Chat";
        public const string PageTitle_DirectMessages = "Direct Messages";

        /// <summary>
        /// A static initializer calling a method; this works here because GetPagePadding reads only
        /// Device.RuntimePlatform and none of the fields declared below it.
        /// </summary>
        public static readonly Thickness PagePadding = GetPagePadding();

        public static readonly string White = "#FFFFFF";
        public static readonly string Black = "#000000";
        public static readonly string PrimaryAppButtonColor = "#347CED";
        public static readonly string PrimaryAppButtonTextColor = "#FFFFFF";
        public static readonly string PrimaryPageBackgroundColor = "#E7E8EB";
        public static readonly string PrimaryAppImportantColor = "#F0AD4E";
        public static readonly string EntryBottomBorderColor = "#C3C3C3";
        public static readonly string LineSeparatorColor = "#C3C3C3";
        public static readonly string LoginLabelColor = "#B3B3B3";
        public static readonly string ListViewItemBackgroundColor = "#FFFFFF";
        public static readonly string LoginPageBackgroundColor = "#3BB778";
        public static readonly string EmptyContentViewLabelColor = "#858E99";
        /// <summary>
        /// Read by LoginPage for the navigation bar of the tenant-selection modal.
        /// </summary>
        public static readonly string SelectTenantBrandingBackgroundColor = "#000000";
        public static readonly string NavbarTextColor = "#FFFFFF";
        public static readonly string ViewCellSubMessageColor = "#99A0A9";
        public static readonly string ListViewItemHeaderTextColor = "#FFFFFF";

        public static readonly double ButtonHeight = 40;
        public static readonly double ListViewHeaderHeight = 50;
        public static readonly double ListViewItemHeight = 60;
        public static readonly double ListViewItemEmptyHeight = 40;
        /// <summary>
        /// 30 on iOS and 40 on every other platform; the width below uses the same rule.
        /// </summary>
        public static readonly double ListViewItemViewCellIconHeight = Device.RuntimePlatform == Device.iOS ? 30 : 40;        
        public static readonly double ListViewItemViewCellIconWidth = Device.RuntimePlatform == Device.iOS ? 30 : 40;        
        public static readonly double DisclosureIndicatorMinimumHeight = 28;
        public static readonly double DisclosureIndicatorHeight = 28;
        public static readonly double DisclosureIndicatorMinimumWidth = 24;
        public static readonly double DisclosureIndicatorWidth = 24;
        /// <summary>
        /// An opacity factor in the range 0 to 1.
        /// </summary>
        public static readonly double DisclosureIndicatorOpacity = 0.25;

        public static readonly Thickness ListViewItemViewCellInnerMargin = new Thickness(10, 10, 10, 10);

        public static readonly double ListViewItemViewCellInnerHeight = 50;
                 
        /// <summary>
        /// Example: on iOS this gives Thickness(5, 20, 5, 0), and on other platforms Thickness(5,
        /// 0, 5, 0), with left, top, right and bottom in that order.
        /// </summary>
        private static Thickness GetPagePadding()
        {
            double mTopPadding = Device.RuntimePlatform == Device.iOS ? 20 : 0;
            return new Thickness(5, mTopPadding, 5, 0);
        }
    }
}
