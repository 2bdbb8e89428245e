// Stand-in for Plugin.DeviceInfo: the device id, from ZALNOZA_DEVICE_ID or made once and kept in $ZALNOZA_HOME/device-id.
using System;
using System.IO;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceDetails Current { get; } = new DeviceDetails();
    }

    public sealed class DeviceDetails
    {
        public string Id
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("ZALNOZA_DEVICE_ID");
                if (!string.IsNullOrEmpty(id))
                    return id;
                string home = Environment.GetEnvironmentVariable("ZALNOZA_HOME");
                if (string.IsNullOrEmpty(home))
                    home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zalnoza");
                string file = Path.Combine(home, "device-id");
                if (File.Exists(file))
                    return File.ReadAllText(file).Trim();
                Directory.CreateDirectory(home);
                // Unlike Plugin.DeviceInfo, which reports the platform's own device id, this stub
                // makes a random 16-hex-digit id.
                id = Guid.NewGuid().ToString("N").Substring(0, 16);
                File.WriteAllText(file, id);
                return id;
            }
        }
    }
}
