/*
 * Renders a topic row whose only context action is Delete, added once in the constructor rather
 * than on each binding change. The delete handler asks the user to confirm, deletes the bound
 * topic through the API, backdates the archived topic list and group list refresh times by seven
 * days, and then reloads that topic's group.
 */
using ChatApp.CrossPlatform.Shared;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    public partial class TopicListPageViewCellEmpty : ViewCell
    {
        public TopicListPageViewCellEmpty()
        {
            InitializeComponent();
            SetupInterface();
        }        

        public void SetupInterface()
        {
            DisclosureIndicatorContentView.IsVisible = Device.RuntimePlatform == "iOS";

            // Users without the delete permission get this cell with no context actions at all.
            if (App.Instance.CurrentUser.Permissions.CanDeleteTopics)
            {
                MenuItem mDeleteMenuItem = new MenuItem { Text = "Delete", IsDestructive = true };
                mDeleteMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                mDeleteMenuItem.Clicked += async (sender, e) =>
                {
                    bool mResult = await Application.Current.MainPage.DisplayAlert("Delete Topic", "Are you sure you want to delete this topic?", "Yes", "No");
                    // Choosing "No" leaves the topic and all refresh times untouched.
                    if (mResult)
                    {
                        MenuItem mMenuItem = (MenuItem)sender;
                        Topic mTopic = mMenuItem.CommandParameter as Topic;
                        await TopicProcessor.Instance.Delete_Topic_From_API(mTopic.TopicID, App.Instance.CurrentUserToken);

                        // This delete backdates the archived list key where the other topic cell's
                        // delete backdates the active topic list key.
                        DataRefreshUtility.SetLastRefreshDateTime("TopicListArchivedPage", DateTime.UtcNow.AddDays(-7));
                        DataRefreshUtility.SetLastRefreshDateTime("GroupListPage", DateTime.UtcNow.AddDays(-7));

                        await TopicProcessor.Instance.Refresh_GroupTopics(mTopic.GroupID, App.Instance.CurrentUserToken,
                            App.Instance.Tenant.TenantID, false);
                    }
                };

                ContextActions.Add(mDeleteMenuItem);

            }
        }
    }
}
