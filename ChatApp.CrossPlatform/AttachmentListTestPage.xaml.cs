/*
 * Lists eight fixed file types and, when one is tapped, downloads a sample file of that type into
 * a temporary attachment folder and opens it with the platform media presenter. The constructor
 * builds the list and its tap handler in SetupInterface, then hooks connectivity changes in
 * SetupConnectivity. Each tap starts a background task that awaits the download and then hands the
 * file to the presenter on the main thread. Connectivity changes run a reachability check off the
 * UI thread and then show the result in an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChatApp.CrossPlatform.Shared;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChatApp.CrossPlatform
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentListTestPage : ContentPage
    {
        /// <summary>
        /// Each group name serves as the list label, as both halves of the local file name, and as
        /// the key that picks which branch of the tap handler runs, so renaming one changes all
        /// three.
        /// </summary>
        private static string JPG = "JPG";
        private static string PNG = "PNG";
        private static string GIF = "GIF";
        private static string PDF = "PDF";
        private static string MP4 = "MP4";
        private static string XLS = "XLS";
        private static string DOC = "DOC";
        private static string PPT = "PPT";

		public AttachmentListTestPage()
        {
            // InitializeComponent must run first so that the XAML-defined ListView exists before
            // SetupInterface assigns its source and tap handler.
            InitializeComponent();

            SetupInterface();
            SetupConnectivity();
        }


		#region SETUP

        public void SetupInterface()
        {
            // The list order here is the order shown on screen; each Group carries only a Name.
            List<Group> tempModelGroups = new List<Group> {
                new Group { Name = JPG},
                new Group { Name = PNG},
                new Group { Name = GIF},
                new Group { Name = PDF},
                new Group { Name = MP4},
                new Group { Name = XLS},
                new Group { Name = DOC},
                new Group { Name = PPT},
            };

            ListView.ItemsSource = tempModelGroups;

            // list tap handler
            ListView.ItemSelected += (sender, e) =>
            {
                // SelectedItem is cast with "as", so a null selection or a non-Group item gives
                // null and the handler does nothing.
                var mGroup = e.SelectedItem as Group;

                if (mGroup != null)
                {
                    // Both services are resolved on every tap and come from platform-specific
                    // registrations.
                    IDataStorage dataStorage = DependencyService.Get<IDataStorage>();
                    IMediaPresenter mediaPresenter = DependencyService.Get<IMediaPresenter>();

                    // The file name repeats the group name around a dot, so selecting JPG produces
                    // the file JPG.JPG inside the temporary download location.
                    Uri tempUri = dataStorage.AttachmentDownloadLocation(true).Append($"{mGroup.Name}.{mGroup.Name}");
                    Uri permanentUri = dataStorage.AttachmentDownloadLocation(false).Append($"{mGroup.Name}.{mGroup.Name}");

                    // Every branch differs only in the remote source; a name that matches none of
                    // the eight constants falls through without downloading anything.
                    if (mGroup.Name == JPG)
                    {
                        // The download runs on a background task so the tap handler returns
                        // without waiting for the network.
                        Task.Factory.StartNew(async () =>
                        {
							// The await makes the presenter run only after the file has been fully
							// written to tempUri.
							await LocalStorageUtility.DownloadRemoteFile(new Uri("http://weknowyourdreams.com/images/nature/nature-05.jpg"),
																		 tempUri);

							// PresentMedia receives this page and is marshalled back to the main
							// thread because the download continuation may resume on a worker
							// thread.
							Device.BeginInvokeOnMainThread(() =>	
                            {
                                mediaPresenter.PresentMedia(tempUri, this);
                            });
                        });
                    }
                    else if (mGroup.Name == PNG)
                    {
                        Task.Factory.StartNew(async () =>
                        {
							await LocalStorageUtility.DownloadRemoteFile(new Uri("https://media-one.example/wp-content/uploads/2015/09/new-google-logo-2015.png"),
																		 tempUri);

							Device.BeginInvokeOnMainThread(() =>
                            {
                                mediaPresenter.PresentMedia(tempUri, this);
                            });
                        });
                    }
                    else if (mGroup.Name == GIF)
                    {
                        Task.Factory.StartNew(async () =>
                        {
							await LocalStorageUtility.DownloadRemoteFile(new Uri("https://66.media.tumblr.com/131c18c567fdf6b0d3bc55c52e495058/tumblr_odcworlbSU1upvbufo1_r1_540.gif"),
																		 tempUri);

							Device.BeginInvokeOnMainThread(() =>
                            {
                                mediaPresenter.PresentMedia(tempUri, this);
                            });
                        });
                    }
                    else if (mGroup.Name == PDF)
                    {
                        Task.Factory.StartNew(async () =>
                        {
							await LocalStorageUtility.DownloadRemoteFile(new Uri("http://papers-one.example/papers/nature.pdf"),
																		 tempUri);

							Device.BeginInvokeOnMainThread(() =>
                            {
                                mediaPresenter.PresentMedia(tempUri, this);
                            });
                        });
                    }
                    else if (mGroup.Name == MP4)
                    {
                        Task.Factory.StartNew(async () =>
                        {
							await LocalStorageUtility.DownloadRemoteFile(new Uri("http://www.html5videoplayer.net/videos/toystory.mp4"),
																		 tempUri);

							Device.BeginInvokeOnMainThread(() =>
                            {
                                mediaPresenter.PresentMedia(tempUri, this);
                            });
                        });
                    }
                    else if (mGroup.Name == XLS)
                    {
                        Task.Factory.StartNew(async () =>
                        {
							await LocalStorageUtility.DownloadRemoteFile(new Uri("https://www.cmu.edu/blackboard/files/evaluate/tests-example.xls"),
																		 tempUri);

							Device.BeginInvokeOnMainThread(() =>
                            {
                                mediaPresenter.PresentMedia(tempUri, this);
                            });
                        });
                    }
                    else if (mGroup.Name == DOC)
                    {
                        Task.Factory.StartNew(async () =>
                        {
							await LocalStorageUtility.DownloadRemoteFile(new Uri("https://www.ece.cmu.edu/~ece841/team7/html/FTBaseline/TestDoc.doc"),
																		 tempUri);

							Device.BeginInvokeOnMainThread(() =>
                            {
                                mediaPresenter.PresentMedia(tempUri, this);
                            });
                        });
                    }
                    else if (mGroup.Name == PPT)
                    {
                        Task.Factory.StartNew(async () =>
                        {
							await LocalStorageUtility.DownloadRemoteFile(new Uri("https://www.nmu.edu/sites/DrupalCounselingAndConsultation/files/UserFiles/Files/Pre-Drupal/SiteSections/SelfHelp/TestAnxiety.ppt"),
																		 tempUri);

							Device.BeginInvokeOnMainThread(() =>
                            {
                                mediaPresenter.PresentMedia(tempUri, this);
                            });
                        });
                    }
                }
            };
        }

        public void SetupConnectivity()
        {
            // Every raised ConnectivityChanged event triggers a new reachability check and alert.
            CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                Task.Factory.StartNew(() =>
                {
                    // Blocking on Result with a 5000 ms timeout is confined to the background
                    // task, so the UI thread does not wait for the probe.
                    bool mIsReachable = CrossConnectivity.Current.IsReachable("google.com", 5000).Result;

                    // The alert is posted to the main thread because DisplayAlert touches UI and
                    // the reachability result is produced on a worker thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        string mMessage = mIsReachable ? "Connected: Yes" : "Connected: No";

                        DisplayAlert("Connectivity Changed", mMessage, "OK");
                    });
                });
            };
        }

        #endregion
    }
}
