// Stand-in for the phone's storage: the device's kept files live under $ZALNOZA_HOME (default $HOME/.zalnoza).
using System;
using System.IO;

namespace ZALNOZA.Droid
{
    static class DeviceFiles
    {
        /// <summary>
        /// Reads ZALNOZA_HOME on every call; CreateDirectory makes any missing folders and leaves
        /// an existing one as it is, so the returned full path always exists.
        /// </summary>
        public static string Folder(string name)
        {
            string home = Environment.GetEnvironmentVariable("ZALNOZA_HOME");
            if (string.IsNullOrEmpty(home))
                home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zalnoza");
            return Directory.CreateDirectory(Path.Combine(home, name)).FullName;
        }

        /// <summary>
        /// Each character that is invalid in a file name becomes '-', so "a/b.pdf" gives "a-b.pdf";
        /// the target folder is created as a side effect.
        /// </summary>
        public static string FileIn(string folder, string fileName) =>
            Path.Combine(Folder(folder), string.Join("-", fileName.Split(Path.GetInvalidFileNameChars())));
    }
}
