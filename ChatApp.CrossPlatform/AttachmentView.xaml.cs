using ChatApp.CrossPlatform.Shared;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ChatApp.CrossPlatform
{
    public partial class AttachmentView : ContentView
    {
        // Private Reference(s)
        private Attachment mAttachment = null;
        /// <summary>
        /// Guards against repeated taps starting a second download while one is in progress. It is
        /// cleared only after the media is presented.
        /// </summary>
        private bool mPresentingAttachment = false;

        /// <summary>
        /// The default constructor.
        /// </summary>
        public AttachmentView(Attachment pAttachment)
        {
            InitializeComponent();

            /*
            * Save off the attachment so it can be downloaded and presented when tapped.
            */
            mAttachment = pAttachment;

            SetupInteface();
        }

        /// <summary>
        /// Called to do any inital actions based on the view being shown.
        /// </summary>
        public void SetupInteface()
        {
            /* 
             * Create a tap get recognizer and add the click handler to the frame.
             */
            TapGestureRecognizer lTapGetureRecognizer = new TapGestureRecognizer();

            lTapGetureRecognizer.Tapped += async (s, e) =>
            {
                /*
                 * Tapping the attachment downloads or presents the attachment.
                 */
                if (mAttachment != null && !mPresentingAttachment)
                {
                    mPresentingAttachment = true;

                    IDataStorage lDataStorage = DependencyService.Get<IDataStorage>();

                    /*
                    * Save off a URI for the location to the file.
                    */
                    Uri lFileURI = (lDataStorage.AttachmentDownloadLocation(false).Append(mAttachment.AttachmentFileName));

                    /*
                     * Only if the file was created, then attempt to get it from the database.
                     */
                    LocalDownload mLocalStoredFile = null;

                    // The local record is matched on both the attachment id and the file path. A
                    // missing record triggers a fresh download even if the file already exists on
                    // disk.
                    if (lFileURI != null)
                    {
                        /*
                        * Attempt to get the LocalDownload for the attachment ID based on the file location.
                        */
                        mLocalStoredFile = await BaseProcessor<AttachmentProcessor>.Instance.Get_DownloadedAttachment(mAttachment.AttachmentID, lFileURI.AbsolutePath);
                    }

                    /*
                     * If the file doesn't exist locally and isn't referenced in the local database, then download the file.  Otherwise,
                     * present the media.
                     */
                    if (mLocalStoredFile == null)
                    {
                        try
                        {
                            /*
                            * Download the file to this machine.
                            */
                            await LocalStorageUtility.DownloadRemoteFile(new Uri(mAttachment.AzureFileURL), lFileURI);

                            /*
                            * Insert a LocalDownload for that attachment ID and the file location.
                            */
                            await BaseProcessor<AttachmentProcessor>.Instance.Insert_LocalDownload(mAttachment.AttachmentID, lFileURI.AbsolutePath);
                        }
                        catch (Exception)
                        {
                            /*
                            * No file of that name is kept from a failed download, so presenting it ends in "Unable to view attachment".
                            */
                            System.IO.File.Delete(lFileURI.AbsolutePath);
                        }
                    }

                    /*
                     * Try to present the file.  Maybe.
                     */
                    PresentMedia(lFileURI);
                }
            };

            /*
            * Add the tap recognizer to the attachment view.
            */
            AttachmentFrame.GestureRecognizers.Add(lTapGetureRecognizer);

            /*
             * Set the file name to the attachment name.
             */
            AttachmentFrameLabel.Text = mAttachment.AttachmentFileName;
        }

        /// <summary>
        /// This convenience method handles the opening of the downloaded file or video on the main thread.
        /// </summary>
        /// <param name="pFileUri">P file URI.</param>
        private void PresentMedia(Uri pFileUri)
        {
            /*
             * Start a task to show the file.
             */
            Task.Factory.StartNew(() =>
            {
                /*
                 * Present the media on the main thread.
                 */
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The presenter receives the ancestor four levels up, so this relies on the
                    // view staying at that exact depth in the visual tree.
                    DependencyService.Get<IMediaPresenter>().PresentMedia(pFileUri, this.Parent.Parent.Parent.Parent);
                    mPresentingAttachment = false;
                });
            });
        }
    }
}
