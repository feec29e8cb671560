/*
 * Stands in for the JasperReports runtime that GeneratePdf runs (Java, not to be had here): it renders a
 * docket's data into a PDF. The .jasper file is a placeholder whose first line is the report's title; the data
 * is the input.xml that DocketPdfBuilder writes, <docket><field name=".." label="..">value</field>...</docket>.
 * The PDF shows the title and one "label: value" line per field that has a value, on as many A4 pages as needed,
 * in the PDF's built-in Helvetica.
 *
 * Usage: mono JasperRenderer.exe <report.jasper> <output.pdf> [input.xml]
 * Exit code 0 when the PDF was written; 2 when the report or the data can't be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace JasperRenderer
{
    public static class Program
    {
        private const int PageWidth = 595, PageHeight = 842, Margin = 50, Leading = 14, ValueColumn = 230, ValueLength = 60;

        public static int Main(string[] args)
        {
            if (args.Length < 2 || args.Length > 3)
            {
                Console.Error.WriteLine("Usage: mono JasperRenderer.exe <report.jasper> <output.pdf> [input.xml]");
                return 1;
            }
            string title;
            List<KeyValuePair<string, string>> fields;
            try
            {
                title = File.ReadAllLines(args[0]).Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? Path.GetFileNameWithoutExtension(args[0]);
                fields = XDocument.Load(args.Length == 3 ? args[2] : "input.xml").Root.Elements("field")
                    .Where(f => !string.IsNullOrWhiteSpace(f.Value))
                    .Select(f => new KeyValuePair<string, string>((string)f.Attribute("label") ?? (string)f.Attribute("name"), f.Value.Trim()))
                    .ToList();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Cannot render the report: " + ex.Message);
                return 2;
            }
            File.WriteAllBytes(args[1], Render(title, fields));
            return 0;
        }

        /// <summary>
        /// One content stream per page: the title at the top of the first page, then the fields; a value longer
        /// than a line goes on over the next lines.
        /// </summary>
        private static byte[] Render(string title, List<KeyValuePair<string, string>> fields)
        {
            var pages = new List<StringBuilder>();
            StringBuilder page = null;
            int y = 0;
            Action newPage = () => { page = new StringBuilder(); pages.Add(page); y = PageHeight - Margin; };
            newPage();
            page.AppendFormat("BT /F2 16 Tf {0} {1} Td ({2}) Tj ET\n", Margin, y, Escape(title));
            y -= 2 * Leading;
            foreach (var field in fields)
            {
                string label = field.Key + ":";
                for (int start = 0; start < field.Value.Length; start += ValueLength)
                {
                    if (y < Margin) newPage();
                    if (label != null) page.AppendFormat("BT /F2 10 Tf {0} {1} Td ({2}) Tj ET\n", Margin, y, Escape(label));
                    page.AppendFormat("BT /F1 10 Tf {0} {1} Td ({2}) Tj ET\n", ValueColumn, y, Escape(field.Value.Substring(start, Math.Min(ValueLength, field.Value.Length - start))));
                    label = null;
                    y -= Leading;
                }
            }

            // Objects: 1 catalog, 2 page tree, 3 and 4 fonts, then a page and its content for each page.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", string.Join(" ", pages.Select((p, i) => (5 + 2 * i) + " 0 R")), pages.Count),
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>",
            };
            for (int i = 0; i < pages.Count; i++)
            {
                string content = pages[i].ToString();
                objects.Add(string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {2} 0 R >>", PageWidth, PageHeight, 6 + 2 * i));
                objects.Add(string.Format("<< /Length {0} >>\nstream\n{1}endstream", Latin1.GetByteCount(content), content));
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Latin1.GetByteCount(pdf.ToString()));
                pdf.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            int xref = Latin1.GetByteCount(pdf.ToString());
            pdf.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1);
            foreach (int offset in offsets) pdf.AppendFormat("{0:D10} 00000 n \n", offset);
            pdf.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref);
            return Latin1.GetBytes(pdf.ToString());
        }

        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        /// <summary>
        /// A PDF string literal's text: backslash and parentheses escaped; characters WinAnsi lacks become '?'.
        /// </summary>
        private static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '\\' || c == '(' || c == ')') sb.Append('\\').Append(c);
                else if (c < ' ' || c > '\u00ff') sb.Append('?');
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
