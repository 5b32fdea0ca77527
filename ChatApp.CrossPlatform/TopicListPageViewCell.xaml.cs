/*
 * Builds the context menu items for a topic row, rebuilding them each time the cell's bound topic
 * changes. Pin/Unpin is added only on Android, and Archive and Delete are added on any platform;
 * each item depends on the current user's permissions. Each item's command parameter is bound to
 * the cell's topic. Its click handler sends the change to the API through TopicProcessor,
 * backdates the stored refresh times of the affected list pages, and then reloads the topics of
 * that topic's group. The disclosure indicator is shown only on iOS.
 */
using System;
using ChatApp.CrossPlatform.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    public partial class TopicListPageViewCell : ViewCell
    {
        public TopicListPageViewCell()
        {
            InitializeComponent();
            SetupInterface();
        }

        /// <summary>
        /// Runs every time the cell is given a new topic; the pin, archive and delete items are
        /// built anew for it.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Clearing first drops the items added for the previous topic, so repeated calls do
            // not stack duplicate menu items.
            ContextActions.Clear();

            DisclosureIndicatorContentView.IsVisible = Device.RuntimePlatform == "iOS";

            // Pinning is offered only on Android and only to users with the pin permission, so
            // other platforms get no pin item from this cell.
            if (Device.RuntimePlatform == "Android" && App.Instance.CurrentUser.Permissions.CanPinTopics)
            {
                // A null binding context yields the label "Pin", and a bound topic with IsPinned
                // true yields "Unpin".
                string mMenuItemText = BindingContext != null && ((Topic)BindingContext).IsPinned ? "Unpin" : "Pin";

                MenuItem mPinMenuItem = new MenuItem { Text = mMenuItemText, IsDestructive = false };
                // Binding "." makes the command parameter the cell's binding context itself, which
                // the handler reads back as the Topic.
                mPinMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                mPinMenuItem.Clicked += async (sender, e) =>
                {
                    MenuItem mMenuItem = (MenuItem)sender;
                    Topic mTopic = mMenuItem.CommandParameter as Topic;
                    // The API update is awaited before the pages are backdated and reloaded, so
                    // the reload runs only after the change has been sent.
                    await TopicProcessor.Instance.Update_Topic_Pin(mTopic.TopicID, App.Instance.CurrentUserToken);

                    // Each page key gets a last refresh time of now minus seven days, e.g. a click
                    // at 12:00 UTC records 12:00 UTC one week earlier, and all three keys are
                    // backdated the same way.
                    DataRefreshUtility.SetLastRefreshDateTime("TopicListArchivedPage", DateTime.UtcNow.AddDays(-7));
                    DataRefreshUtility.SetLastRefreshDateTime("TopicListPage", DateTime.UtcNow.AddDays(-7));
                    DataRefreshUtility.SetLastRefreshDateTime("GroupListPage", DateTime.UtcNow.AddDays(-7));

                    // The reload is limited to the topic's GroupID under the current tenant, and
                    // the final false is passed through to Refresh_GroupTopics unchanged.
                    await TopicProcessor.Instance.Refresh_GroupTopics(mTopic.GroupID, App.Instance.CurrentUserToken,
                        App.Instance.Tenant.TenantID, false);

                };

                ContextActions.Add(mPinMenuItem);
            }

            // Archive is gated only by the archive permission, not by platform, and its handler
            // follows the same update, backdate and reload order as pin.
            if (App.Instance.CurrentUser.Permissions.CanArchiveTopics)
            {
                MenuItem mArchiveMenuItem = new MenuItem { Text = "Archive", IsDestructive = false };
                mArchiveMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                mArchiveMenuItem.Clicked += async (sender, e) =>
                {
                    MenuItem mMenuItem = (MenuItem)sender;
                    Topic mTopic = mMenuItem.CommandParameter as Topic;
                    await TopicProcessor.Instance.Update_Topic_Archive(mTopic.TopicID, App.Instance.CurrentUserToken);

                    DataRefreshUtility.SetLastRefreshDateTime("TopicListArchivedPage", DateTime.UtcNow.AddDays(-7));
                    DataRefreshUtility.SetLastRefreshDateTime("TopicListPage", DateTime.UtcNow.AddDays(-7));
                    DataRefreshUtility.SetLastRefreshDateTime("GroupListPage", DateTime.UtcNow.AddDays(-7));

                    await TopicProcessor.Instance.Refresh_GroupTopics(mTopic.GroupID, App.Instance.CurrentUserToken,
                        App.Instance.Tenant.TenantID, false);
                };

                ContextActions.Add(mArchiveMenuItem);
            }

            if (App.Instance.CurrentUser.Permissions.CanDeleteTopics)
            {
                // Only this item is marked destructive; pin and archive are not.
                MenuItem mDeleteMenuItem = new MenuItem { Text = "Delete", IsDestructive = true };
                mDeleteMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                mDeleteMenuItem.Clicked += async (sender, e) =>
                {
                    // Nothing is deleted unless the user picks "Yes", and "No" ends the handler
                    // with no API call or refresh.
                    bool mResult = await Application.Current.MainPage.DisplayAlert("Delete Topic", "Are you sure you want to delete this topic?", "Yes", "No");
                    if (mResult)
                    {
                        MenuItem mMenuItem = (MenuItem)sender;
                        Topic mTopic = mMenuItem.CommandParameter as Topic;
                        await TopicProcessor.Instance.Delete_Topic_From_API(mTopic.TopicID, App.Instance.CurrentUserToken);

                        // Unlike pin and archive, delete backdates only the active topic list and
                        // group list keys, not the archived list.
                        DataRefreshUtility.SetLastRefreshDateTime("TopicListPage", DateTime.UtcNow.AddDays(-7));
                        DataRefreshUtility.SetLastRefreshDateTime("GroupListPage", DateTime.UtcNow.AddDays(-7));

                        await TopicProcessor.Instance.Refresh_GroupTopics(mTopic.GroupID, App.Instance.CurrentUserToken,
                            App.Instance.Tenant.TenantID, false);
                    }
                };

                ContextActions.Add(mDeleteMenuItem);

            }
        }

        public void SetupInterface()
        {
            // Nothing to setup
        }

    }
}
