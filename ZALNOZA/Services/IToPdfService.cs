/*
 * Declares asynchronous conversion of an HTML string into a named file that yields a ToFileResult,
 * plus a read-only IsAvailable flag.
 */
using System.Threading.Tasks;

namespace ZALNOZA.Services
{
    public interface IToPdfService
    {
        Task<ToFileResult> ToPdfAsync(string html, string fileName);
        bool IsAvailable { get; }
    }
}
