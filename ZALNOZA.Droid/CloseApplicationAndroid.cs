// Stand-in for the Android head's ICloseApplication: the app ends.
using Xamarin.Forms;
using ZALNOZA.Services;

namespace ZALNOZA.Droid
{
    /// <summary>
    /// Registered in LoadApplication as ICloseApplication; closing the current screen is how the
    /// app ends here.
    /// </summary>
    public class CloseApplicationAndroid : ICloseApplication
    {
        public void closeApplication() => Screen.Current.Close();
    }
}
