/*
 * Shows one announcement's title, content, importance marker and attachments, and reports the
 * announcement as read to the server when the page appears. The interface is filled once in the
 * constructor from the announcement passed in. The read update runs on every appearance while that
 * object's IsRead flag is false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ChatApp.CrossPlatform.Shared;

namespace ChatApp.CrossPlatform
{
    public partial class AnnouncementDetailPage : ContentPage, IConnectivity
    {
        Announcement mAnnouncement = null;

        public AnnouncementDetailPage(Announcement pAnnouncement)
        {
            InitializeComponent();

            this.mAnnouncement = pAnnouncement;

            SetupInterface();
        }

        /// <summary>
        /// Runs on each appearance. The IsRead value checked belongs to the object passed to the
        /// constructor, and this page does not change it.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Update announcement as read
            if (!mAnnouncement.IsRead)
                await AnnouncementProcessor.Instance.Update_AnnouncementRead(mAnnouncement.AnnouncementID, App.Instance.CurrentUserToken);
        }

        public void SetupInterface()
        {
            this.Title = mAnnouncement.Title;
            SetupNavBar();

            this.IsImportant.IsVisible = mAnnouncement.IsImportant;
            this.TitleLabel.Text = mAnnouncement.Title;
            this.ContentLabel.Text = mAnnouncement.Content;

            // Each attachment becomes its own AttachmentView, added in order. With no attachments,
            // the whole attachment area is hidden rather than left empty.
            if (mAnnouncement.Attachments.ToList().Any())
            {
                // Setup Attachment List Layout
                foreach (var mAttachment in mAnnouncement.Attachments)
                {
                    this.AttachmentStackLayout.Children.Add(new AttachmentView(mAttachment));
                }
            }
            else
            {
                this.AttachmentStackLayout.IsVisible = false;
            }
        }

        public void SetupNavBar()
        {
            // The back arrow is added only on iOS and pops the modal stack, which is how the list
            // page opens this page.
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.ToolbarItems.Add(new ToolbarItem("", "arrowLeft.gif", async () => {
                    await this.Navigation.PopModalAsync();
                }, ToolbarItemOrder.Default, 1));
            }
        }

        public void SetupConnectivity()
        {
            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    // If using a hostname, make sure to configure any local DNS or hosts entries
                    bool isReachable = Plugin.Connectivity.CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

                    // Reachability is checked off the UI thread with a 5000 ms timeout, and the
                    // alert is then posted back to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        string connected = isReachable ? "Connected: Yes" : "Connected: No";
                        DisplayAlert("Connectivity Changed", connected, "OK");
                    });
                });
            };
        }
    }
}
