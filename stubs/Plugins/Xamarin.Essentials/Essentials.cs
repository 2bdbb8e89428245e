// Stand-in for Xamarin.Essentials: launcher, browser, phone dialer, share and permissions, reported on the screen.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>
        /// This stub only writes a line to the screen, and the same holds for Browser, whose
        /// options are ignored; Xamarin.Essentials hands the uri to the system.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            Screen.Current.Report("Launcher: open " + uri);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred }

    public enum BrowserTitleMode { Show }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
        public Color PreferredToolbarColor { get; set; }
        public Color PreferredControlColor { get; set; }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            Screen.Current.Report("Browser: open " + uri);
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            Screen.Current.Report("PhoneDialer: dial " + number);
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            var parts = new[] { request.Title, request.Subject, request.Text, request.Uri }.Where(s => !string.IsNullOrEmpty(s));
            Screen.Current.Report("Share: " + string.Join(" ", parts));
            return Task.CompletedTask;
        }
    }

    public enum PermissionStatus { Unknown, Granted }

    public static class Permissions
    {
        public sealed class Camera
        {
        }

        public sealed class StorageWrite
        {
        }

        /// <summary>
        /// Both calls answer Granted without asking anyone, whatever TPermission is;
        /// Xamarin.Essentials checks or asks the platform and can also return Denied and other
        /// statuses.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() => Task.FromResult(PermissionStatus.Granted);
    }
}
