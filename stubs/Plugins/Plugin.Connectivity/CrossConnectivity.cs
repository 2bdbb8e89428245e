// Stand-in for Plugin.Connectivity: the device is always connected.
namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static bool IsSupported => true;

        public static NetworkState Current { get; } = new NetworkState();
    }

    public sealed class NetworkState
    {
        /// <summary>
        /// Always true here, whereas the plugin reports the device's real network state.
        /// </summary>
        public bool IsConnected => true;
    }
}
