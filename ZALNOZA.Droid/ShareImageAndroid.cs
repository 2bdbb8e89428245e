// Stand-in for the Android head's IShareImage: the share request is reported on the screen.
using Xamarin.Forms;
using ZALNOZA.Services;

namespace ZALNOZA.Droid
{
    public class ShareImageAndroid : IShareImage
    {
        /// <summary>
        /// Nothing is shared; the path and text only appear on the screen.
        /// </summary>
        public void ShareImage(string path, string text) => Screen.Current.Report("Share: image " + path + " " + text);
    }
}
