// Stand-in for the commercial PDF library's viewer control (Syncfusion.Windows.Forms.PdfViewer),
// with only the members that Program.cs calls.
using System;
using System.Drawing.Printing;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Windows.Forms.PdfViewer
{
    public class PdfViewerControl : IDisposable
    {
        private string _path;

        public PrintDocument PrintDocument { get; } = new PrintDocument();

        public void Load(string path)
        {
            _path = path;
        }

        public void Load(PdfLoadedDocument document)
        {
            Load(document.FilePath);
        }

        public void Dispose()
        {
            PrintDocument.Dispose();
        }
    }
}
