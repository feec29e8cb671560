// Stands in for the PdfiumViewer library (not served on NuGet; its pdfium renders through a Windows HDC).
// A PdfDocument is rendered page by page with poppler's pdftoppm (Debian package poppler-utils); printing draws
// those page images, and PdfViewer shows them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private const int Dpi = 150;

        private PdfDocument(List<Image> pages)
        {
            Pages = pages;
        }

        internal List<Image> Pages { get; private set; }

        public int PageCount
        {
            get { return Pages.Count; }
        }

        /// <summary>
        /// Load runs pdftoppm, which must be on the PATH, at 150 dpi and keeps every page in memory
        /// as a bitmap before it returns; PdfiumViewer's Load instead opens the file through pdfium
        /// and renders a page only when asked.
        /// </summary>
        public static PdfDocument Load(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("PDF file not found.", path);
            }
            string folder = Path.Combine(Path.GetTempPath(), "pdfpages-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var start = new ProcessStartInfo("pdftoppm", string.Format("-r {0} -png \"{1}\" \"{2}\"", Dpi, path, Path.Combine(folder, "page")))
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                };
                using (Process p = Process.Start(start))
                {
                    string error = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                    {
                        throw new IOException(string.Format("Cannot read PDF \"{0}\": {1}", path, error.Trim()));
                    }
                }
                // pdftoppm numbers the pages page-1.png, page-2.png, ... (zero-padded when there are many).
                var pages = Directory.GetFiles(folder, "page-*.png")
                    .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(5)))
                    .Select(f => { using (var img = Image.FromFile(f)) return (Image)new Bitmap(img); })
                    .ToList();
                return new PdfDocument(pages);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Prints the pages from PrinterSettings.FromPage to ToPage (all when not set), each fitted to the paper.
        /// </summary>
        public PrintDocument CreatePrintDocument()
        {
            var doc = new PrintDocument();
            int page = 0;
            doc.BeginPrint += (s, e) =>
            {
                page = doc.PrinterSettings.FromPage > 0 ? doc.PrinterSettings.FromPage - 1 : 0;
            };
            doc.PrintPage += (s, e) =>
            {
                int last = doc.PrinterSettings.ToPage > 0 ? Math.Min(doc.PrinterSettings.ToPage, PageCount) : PageCount;
                if (page < last)
                {
                    Image img = Pages[page];
                    Rectangle area = e.PageBounds;
                    float scale = Math.Min((float)area.Width / img.Width, (float)area.Height / img.Height);
                    e.Graphics.DrawImage(img, area.X, area.Y, img.Width * scale, img.Height * scale);
                }
                page++;
                e.HasMorePages = page < last;
            };
            return doc;
        }

        public void Dispose()
        {
            foreach (Image img in Pages)
            {
                img.Dispose();
            }
            Pages.Clear();
        }
    }

    /// <summary>
    /// Shows the pages of a document one under the other, scrolled.
    /// </summary>
    public class PdfViewer : Panel
    {
        private PdfDocument _document;

        public PdfViewer()
        {
            AutoScroll = true;
            BackColor = Color.Gray;
        }

        /// <summary>
        /// Setting Document here only stacks one PictureBox per page image, 8 pixels apart, with no
        /// toolbar or zoom; PdfiumViewer's PdfViewer is a UserControl with a toolbar that renders
        /// pages itself.
        /// </summary>
        public PdfDocument Document
        {
            get { return _document; }
            set
            {
                _document = value;
                Controls.Clear();
                if (value == null) return;
                int y = 0;
                foreach (Image img in value.Pages)
                {
                    var box = new PictureBox { Image = img, SizeMode = PictureBoxSizeMode.AutoSize, Location = new Point(0, y) };
                    Controls.Add(box);
                    y += img.Height + 8;
                }
            }
        }
    }
}
