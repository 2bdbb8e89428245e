/*
 * The service is looked up in DependencyService on each use; IsAvailable is false when none is
 * registered, and ToPdfAsync expects one to be registered.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using ZALNOZA.Services;

namespace ZALNOZA
{
    // The platform's IToPdfService, got from DependencyService.
    public static class HtmlToPDFService
    {
        static IToPdfService Service => DependencyService.Get<IToPdfService>();

        public static bool IsAvailable => Service != null && Service.IsAvailable;

        public static Task<ToFileResult> ToPdfAsync(string html, string fileName)
        {
            return Service.ToPdfAsync(html, fileName);
        }
    }
}
