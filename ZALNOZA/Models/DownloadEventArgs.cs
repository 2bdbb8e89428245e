/*
 * Immutable event data: whether the download was saved and the saved file's path, both set once in
 * the constructor.
 */
using System;

namespace ZALNOZA
{
    public class DownloadEventArgs : EventArgs
    {
        public DownloadEventArgs(bool fileSaved, string imagePath)
        {
            FileSaved = fileSaved;
            ImagePath = imagePath;
        }
        public bool FileSaved { get; }
        public string ImagePath { get; }
    }
}
