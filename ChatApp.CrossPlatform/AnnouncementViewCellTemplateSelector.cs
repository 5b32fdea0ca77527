/*
 * Picks the cell layout for each announcement row: an item flagged as the empty message gets the
 * empty cell, and every other announcement gets the normal cell.
 */
using ChatApp.CrossPlatform.Shared;
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    class AnnouncementViewCellTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate announcementListPageViewCell;
        readonly DataTemplate announcementListPageViewCellEmpty;

        /// <summary>
        /// Both templates are built once and reused for every row.
        /// </summary>
        public AnnouncementViewCellTemplateSelector()
        {
            announcementListPageViewCell = new DataTemplate(typeof(AnnouncementListPageViewCell));
            announcementListPageViewCellEmpty = new DataTemplate(typeof(AnnouncementListPageViewCellEmpty));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var mAnnouncement = item as Announcement;
            // Items that are not Announcement objects get no template.
            if (mAnnouncement == null) return null;

            return mAnnouncement.IsEmptyMessageViewCell ? announcementListPageViewCellEmpty : announcementListPageViewCell;
        }
    }
}
