// Stand-in for the Android head's IToPdfService (the WebView renderer): the HTML's text as a PDF in $ZALNOZA_HOME/Documents.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ZALNOZA.Services;

namespace ZALNOZA.Droid
{
    public class ToPdfServiceAndroid : IToPdfService
    {
        public bool IsAvailable => true;

        public Task<ToFileResult> ToPdfAsync(string html, string fileName)
        {
            try
            {
                string path = DeviceFiles.FileIn("Documents", fileName);
                PdfText.Write(path, HtmlLines(html));
                // The first argument is true only in the catch, where the second holds the
                // exception message instead of a path.
                return Task.FromResult(new ToFileResult(false, path));
            }
            catch (Exception ex)
            {
                return Task.FromResult(new ToFileResult(true, ex.Message));
            }
        }

        // Text of the HTML: one line per row or block, a row's cells joined by " | ", line breaks in a cell as spaces.
        static string[] HtmlLines(string html)
        {
            // Style and script bodies are removed first so their text never reaches the PDF.
            string text = Regex.Replace(html, @"<(style|script)\b[\s\S]*?</\1\s*>", "", RegexOptions.IgnoreCase);
            // Source whitespace collapses to spaces before tags become \n and \t, so only markup
            // breaks lines.
            text = Regex.Replace(text, @"\s+", " ");
            // Inside a cell, <br> becomes a space so the cell stays on its row's line.
            text = Regex.Replace(text, @"<t[dh]\b[\s\S]*?</t[dh]>", m => Regex.Replace(m.Value, @"<br\b[^>]*>", " "), RegexOptions.IgnoreCase);
            // Cell tags become tabs, which later split the line into cells joined by " | ".
            text = Regex.Replace(text, @"</?t[dh]\b[^>]*>", "\t", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\b[^>]*>|<hr\b[^>]*>|</?(tr|div|p|table|thead|tbody|h\d|li|body)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            // Entities are decoded only after tags are stripped, so a decoded "<" is never taken
            // for a tag.
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return text.Split('\n')
                .Select(line => string.Join(" | ", line.Split('\t').Select(c => c.Trim()).Where(c => c.Length > 0)))
                .Where(line => line.Length > 0)
                .ToArray();
        }
    }
}
