// Stand-in for the commercial PDF library's viewer control (Syncfusion.Windows.Forms.PdfViewer),
// with only the members that Program.cs calls. It prints each page of the PDF as an image rendered
// by pdftoppm (poppler-utils).
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Windows.Forms.PdfViewer
{
    public class PdfViewerControl : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private string[] _pages = new string[0];
        private int _nextPage;

        public PdfViewerControl()
        {
            PrintDocument.BeginPrint += (sender, e) => _nextPage = 0;
            PrintDocument.PrintPage += PrintPage;
        }

        public PrintDocument PrintDocument { get; } = new PrintDocument();

        public void Load(string path)
        {
            Directory.CreateDirectory(_folder);
            var start = new ProcessStartInfo("pdftoppm", string.Format("-r 150 -png \"{0}\" \"{1}\"", path, Path.Combine(_folder, "page"))) { UseShellExecute = false };
            using (Process pdftoppm = Process.Start(start))
            {
                pdftoppm.WaitForExit();
                if (pdftoppm.ExitCode != 0) throw new Exception(string.Format("Impossible d'ouvrir le PDF {0}", path));
            }
            _pages = Directory.GetFiles(_folder).OrderBy(page => page, StringComparer.Ordinal).ToArray();
        }

        // A loaded document is shown as it was last saved.
        public void Load(PdfLoadedDocument document)
        {
            Load(document.FilePath);
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            using (Image page = Image.FromFile(_pages[_nextPage++]))
                e.Graphics.DrawImage(page, e.PageBounds);
            e.HasMorePages = _nextPage < _pages.Length;
        }

        public void Dispose()
        {
            PrintDocument.Dispose();
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }
    }
}
