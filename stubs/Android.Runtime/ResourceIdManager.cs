// Stand-in for Xamarin.Android's Android.Runtime: resource ids need no updating off the phone.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing here, whereas the Xamarin.Android method updates resource id values.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
