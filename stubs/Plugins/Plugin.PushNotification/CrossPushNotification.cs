// Stand-in for Plugin.PushNotification: one token per process, raised on the main loop once the app listens on a screen.
using System;
using Xamarin.Forms;

namespace Plugin.PushNotification
{
    public static class CrossPushNotification
    {
        public static PushNotifications Current { get; } = new PushNotifications();
    }

    public sealed class PushNotificationTokenEventArgs : EventArgs
    {
        public PushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public sealed class PushNotifications
    {
        readonly string token = Guid.NewGuid().ToString("N");
        EventHandler<PushNotificationTokenEventArgs> tokenRefresh;
        Screen served;

        public event EventHandler<PushNotificationTokenEventArgs> OnTokenRefresh
        {
            add
            {
                if (served != Screen.Current)
                {
                    // a new screen is a new start of the app: the earlier app's handlers go
                    served = Screen.Current;
                    tokenRefresh = null;
                    Device.BeginInvokeOnMainThread(() => tokenRefresh?.Invoke(this, new PushNotificationTokenEventArgs(token)));
                }
                tokenRefresh += value;
            }
            remove { tokenRefresh -= value; }
        }

        // no notification reaches this device
        public event EventHandler OnNotificationReceived
        {
            add { }
            remove { }
        }
    }
}
