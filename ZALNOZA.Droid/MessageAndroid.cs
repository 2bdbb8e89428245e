// Stand-in for the Android head's IMessage: toasts are shown on the screen.
using Xamarin.Forms;

namespace ZALNOZA.Droid
{
    /// <summary>
    /// Long and short alerts look the same here; both appear on the screen with a "Toast:" prefix.
    /// </summary>
    public class MessageAndroid : IMessage
    {
        public void LongAlert(string message) => Screen.Current.Report("Toast: " + message);

        public void ShortAlert(string message) => Screen.Current.Report("Toast: " + message);
    }
}
