/*
 * Declares an asynchronous upload of an image stream under a file name to urlpage, returning a
 * bool.
 */
using System.IO;
using System.Threading.Tasks;

namespace ZALNOZA.Services
{
    public interface IUploadImg
    {
        Task<bool> UploadImageAsync(Stream image, string fileName, string urlpage);
    }
}
