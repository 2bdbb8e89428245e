// Stand-in for Plugin.Media: no camera; the gallery asks the screen for an image file path.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaPicker Current { get; } = new MediaPicker();
    }

    public sealed class MediaPicker
    {
        public bool IsCameraAvailable => false;
        public bool IsTakePhotoSupported => false;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) =>
            throw new NotSupportedException("No camera available.");

        /// <summary>
        /// The options argument is ignored and the chosen file comes back as it is, with no
        /// resizing, compression or rotation, all of which Plugin.Media applies.
        /// </summary>
        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            string path = (await Screen.Current.AskAsync("Pick a photo: image file path"))?.Trim();
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : new MediaFile(path);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Custom, MaxWidthHeight }

    public enum CameraDevice { Rear, Front }

    public abstract class PhotoOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public bool RotateImage { get; set; }
    }

    public class StoreCameraMediaOptions : PhotoOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public int? MaxWidthHeight { get; set; }
    }

    public class PickMediaOptions : PhotoOptions
    {
        public bool SaveMetaData { get; set; }
    }

    public sealed class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}
