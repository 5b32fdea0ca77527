/*
 * Copies a remote file into app storage by streaming the HTTP response body into a write stream
 * opened by the platform's IDataStorage service.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using System.Threading.Tasks;
using ChatApp.CrossPlatform.Shared;

namespace ChatApp.CrossPlatform
{
    public static class LocalStorageUtility
    {
        public static async Task DownloadRemoteFile(Uri pSourceURI, Uri pDestinationURI)
        {
            IDataStorage mDataStorage = DependencyService.Get<IDataStorage>();
            HttpClient mHttpClient = new HttpClient();
            // GetStreamAsync throws on a non-success status before the destination is opened, so a
            // failed request never touches the output file.
            using (var mInputStream = await mHttpClient.GetStreamAsync(pSourceURI))
            {
                using (var mOutputStream = mDataStorage.OpenWriteFileStream(pDestinationURI))
                {
                    await mInputStream.CopyToAsync(mOutputStream);
                }
            }
        }
    }
}
