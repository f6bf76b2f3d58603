using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.Render.Tests
{
    /// <summary>
    /// Hand-made one-page PDF files for the render tests. Binary data is given as Latin-1 text, one character a byte.
    /// </summary>
    internal static class PdfFile
    {
        internal static string Stream(string entries, string data)
        {
            return "<< " + entries + " /Length " + data.Length + " >>\nstream\n" + data + "\nendstream";
        }

        /// <summary>
        /// A document of one size × size pt page: content, the page's resources, then objects 5, 6, ... as given.
        /// </summary>
        internal static byte[] Page(int size, string content, string resources, params string[] objects)
        {
            List<string> all = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + size + " " + size + "] /Resources " + resources + " /Contents [4 0 R] >>",
                Stream("", content),
            };
            all.AddRange(objects);
            StringBuilder pdf = new StringBuilder("%PDF-1.7\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < all.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(all[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(all.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(all.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
