/*
 * Converts HTML to a PDF through HtmlToPDFService under the file name fixed at construction, and
 * folds the outcome into a single string split by the "`!~" separator.
 */
using System.Threading.Tasks;

namespace ZALNOZA
{
    public class HtmlPDF
    {
        readonly string fileName;

        public HtmlPDF(string fileName)
        {
            this.fileName = fileName;
        }

        public string cTitle { get; set; }

        // "1`!~<PDF path>" when written, "0`!~<error>" when not.
        public async Task<string> WritePDF(string html)
        {
            ToFileResult result = await HtmlToPDFService.ToPdfAsync(html, fileName);
            return (result.IsError ? "0" : "1") + "`!~" + result.Result;
        }
    }
}
