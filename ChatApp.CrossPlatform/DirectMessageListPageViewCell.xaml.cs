using ChatApp.CrossPlatform.Shared;
using System;
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    public partial class DirectMessageListPageViewCell : ViewCell
    {
        public DirectMessageListPageViewCell()
        {
            InitializeComponent();

            SetupInterface();
        }

        public void SetupInterface()
        {
            // The disclosure chevron is shown only on iOS.
            DisclosureIndicatorContentView.IsVisible = (Device.RuntimePlatform == Device.iOS);

            /*
            * Create a menu item which handles archiving the direct message thread.
            */
            MenuItem lMenuItem = new MenuItem()
            {
                Text = "Archive",
                IsDestructive = false

            };
            // Binding "." passes the cell's BindingContext, expected to be the
            // DirectMessageThread, as the command parameter.
            lMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));

            /*
             * This event fires when the menu command is executed.
             */
            lMenuItem.Clicked += async(sender, e) =>
            {
                /*
                 * Save off the sender in a local menu item.
                 */
                MenuItem lClickedMenuItem = (MenuItem)sender;

                /*
                * Save off the element bound to this context.
                */
                DirectMessageThread lDirectMessageThread = lClickedMenuItem.CommandParameter as DirectMessageThread;

                /*
                 * Archive the DM.
                 */
                await BaseProcessor<DirectMessageProcessor>.Instance.Update_DirectMessageThread_Archive(lDirectMessageThread.DirectMessageThreadID, App.Instance.CurrentUserID, App.Instance.CurrentUserToken);

                /* 
                 * Set up the endpoint timestamps to update the views.
                 */
                DataRefreshUtility.SetLastRefreshDateTime("DirectMessageListArchivedPage", DateTime.UtcNow.AddDays(-7));
                // Both refresh markers are moved back seven days so that the next refresh
                // refetches both the archived list and the active list.
                DataRefreshUtility.SetLastRefreshDateTime("DirectMessageListPage", DateTime.UtcNow.AddDays(-7));

                /*
                 * Refresh the direct messages.
                 */
                await BaseProcessor<DirectMessageProcessor>.Instance.Refresh_DirectMessageThreads(App.Instance.CurrentUserID, App.Instance.CurrentUserToken, App.Instance.Tenant.TenantID, false);
            };

            /*
            * Add the menu item to the context items..
            */
            this.ContextActions.Add(lMenuItem);
        }

        private async void DirectMessageThreadUsers_Clicked(object sender, System.EventArgs e)
        {
            DirectMessageThread lDirectMessageThread = this.BindingContext as DirectMessageThread;

            // Users are updated only when the direct message list is visible. Otherwise the tap
            // has no effect.
            Page lMainPage = App.Instance.GetPageForPageTypeIfVisible(typeof(DirectMessageListPage));

            if (lMainPage != null)
            {
                await ((DirectMessageListPage)lMainPage).UpdateDirectMessageThreadUsers(lDirectMessageThread);
            }
        }
    }
}
