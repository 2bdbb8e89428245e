/*
 * Declares a single operation that shares the image at a given path along with text.
 */
namespace ZALNOZA.Services
{
    public interface IShareImage
    {
        void ShareImage(string path, string text);
    }
}
