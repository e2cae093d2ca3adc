// Stand-in part of the ReportViewer engine: writes lines of text as a PDF, one landscape A4 page
// per 50 lines, in the standard Helvetica font.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Reporting.WinForms
{
    internal static class Pdf
    {
        public static byte[] Write(List<string> lines)
        {
            var pages = lines.Chunk(50).DefaultIfEmpty(new string[0]).ToList();
            var objects = new List<string>
            {
                "<</Type/Catalog/Pages 2 0 R>>",
                $"<</Type/Pages/Count {pages.Count}/Kids[{string.Join(" ", pages.Select((x, i) => $"{4 + 2 * i} 0 R"))}]>>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>"
            };
            foreach (string[] page in pages)
            {
                string text = "BT /F1 9 Tf 11 TL 30 560 Td " + string.Concat(page.Select(x => $"({x.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")}) Tj T* ")) + "ET";
                objects.Add($"<</Type/Page/Parent 2 0 R/MediaBox[0 0 842 595]/Resources<</Font<</F1 3 0 R>>>>/Contents {objects.Count + 2} 0 R>>");
                objects.Add($"<</Length {text.Length}>>stream\n{text}\nendstream");
            }
            // Latin-1 writes one byte a character, so the builder's length is the byte offset.
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            offsets.ForEach(x => pdf.Append($"{x:D10} 00000 n \n"));
            pdf.Append($"trailer\n<</Size {objects.Count + 1}/Root 1 0 R>>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
