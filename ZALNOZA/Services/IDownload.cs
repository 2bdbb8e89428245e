/*
 * Declares image downloads from a URI into a named folder, one form also taking an ImageSource,
 * and an event that carries DownloadEventArgs to subscribers.
 */
using System;
using Xamarin.Forms;

namespace ZALNOZA.Services
{
    public interface IDownload
    {

        void DownloadImage(string uri, string foldername);

        void DownloadImageSource(string uri, string foldername, ImageSource image);
        event EventHandler<DownloadEventArgs> OnFileDownloaded;
    }
}
