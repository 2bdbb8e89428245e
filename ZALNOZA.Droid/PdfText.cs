// Part of the stand-in of the WebView PDF renderer (IToPdfService, ToPdfServiceAndroid): a minimal PDF writer: lines of Helvetica text on A4 pages, as many pages as the lines need.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ZALNOZA.Droid
{
    static class PdfText
    {
        /// <summary>
        /// The ' operator moves down 14 points before it shows each line, starting from y=806, so
        /// on the 842-point-high page the first line sits at 792 and the 54th at 50, matching the
        /// left margin of 50.
        /// </summary>
        const int LinesPerPage = 54, MaxChars = 95;

        public static void Write(string path, IEnumerable<string> lines)
        {
            var wrapped = lines.SelectMany(Wrap).ToList();
            var pages = new List<List<string>>();
            // The i == 0 test gives empty input one blank page, so the page tree is never empty;
            // 110 wrapped lines give pages of 54, 54 and 2.
            for (int i = 0; i == 0 || i < wrapped.Count; i += LinesPerPage)
                pages.Add(wrapped.Skip(i).Take(LinesPerPage).ToList());

            // Object numbers are list index + 1: 1 is the catalog, 2 the page tree and 3 the font,
            // then page i is object 4+2i and its content stream 5+2i, which is why Kids lists
            // 4+2i.
            var objects = new List<string>
            {
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "]/Count " + pages.Count + ">>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>"
            };
            foreach (var page in pages)
            {
                string content = "BT /F1 10 Tf 14 TL 50 806 Td\n" + string.Concat(page.Select(l => "(" + Escape(l) + ") '\n")) + "ET";
                // The number is taken before the Add: with n objects present, this page becomes
                // object n+1 and its content, added next, n+2.
                objects.Add("<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 3 0 R>>>>/Contents " + (objects.Count + 2) + " 0 R>>");
                // Length counts chars, which equals bytes only because the file is written as
                // Latin-1 and Escape keeps every char below 256.
                objects.Add("<</Length " + content.Length + ">>\nstream\n" + content + "\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // These are StringBuilder char positions, and they serve as xref byte offsets for
                // the same one-char-one-byte reason.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // Entry 0 is the required free-list head; D10 pads each offset to the fixed ten digits
            // of an xref line.
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<</Size ").Append(objects.Count + 1).Append("/Root 1 0 R>>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllBytes(path, Encoding.Latin1.GetBytes(pdf.ToString()));
        }

        static IEnumerable<string> Wrap(string line)
        {
            while (line.Length > MaxChars)
            {
                // The backward search starts at index 95, so a space at 95 still counts; with no
                // space, or only one at 0, the line is cut hard at 95 characters.
                int cut = line.LastIndexOf(' ', MaxChars);
                if (cut <= 0)
                    cut = MaxChars;
                yield return line.Substring(0, cut);
                // TrimStart drops the space at the cut and any run after it, so the next piece
                // begins with a word.
                line = line.Substring(cut).TrimStart();
            }
            yield return line;
        }

        // PDF string text in WinAnsi: the rupee sign as "Rs.", other characters outside Latin-1 as '?'.
        static string Escape(string text) =>
            string.Concat(text.Replace("₹", "Rs.").Select(c => c == '\\' || c == '(' || c == ')' ? "\\" + c : c < 32 || (c >= 127 && c < 160) || c > 255 ? "?" : c.ToString()));
    }
}
