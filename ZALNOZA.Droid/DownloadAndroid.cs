// Stand-in for the Android head's IDownload: fetches the image over HTTP into $ZALNOZA_HOME/Downloads.
using System;
using System.IO;
using System.Net.Http;
using Xamarin.Forms;
using ZALNOZA.Services;

namespace ZALNOZA.Droid
{
    public class DownloadAndroid : IDownload
    {
        public event EventHandler<DownloadEventArgs> OnFileDownloaded;

        /// <summary>
        /// The method is async void, so callers cannot await it and see the outcome only through
        /// OnFileDownloaded, which is raised once per call after the write or the failure.
        /// </summary>
        public async void DownloadImage(string uri, string foldername)
        {
            string path = null;
            try
            {
                using (var client = new HttpClient())
                {
                    byte[] data = await client.GetByteArrayAsync(uri);
                    path = DeviceFiles.FileIn("Downloads", Path.GetFileName(new Uri(uri).LocalPath));
                    File.WriteAllBytes(path, data);
                }
            }
            catch (Exception)
            {
                // Any failure, whether network, URI or disk, is reported as FileSaved false with a
                // null path instead of being thrown.
                path = null;
            }
            OnFileDownloaded?.Invoke(this, new DownloadEventArgs(path != null, path));
        }

        public void DownloadImageSource(string uri, string foldername, ImageSource image) => DownloadImage(uri, foldername);
    }
}
