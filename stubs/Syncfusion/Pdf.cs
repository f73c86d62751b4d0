// Stand-in for the commercial PDF library (its Syncfusion.Pdf, .Graphics and .Interactive types that
// Program.cs calls). The PDF work is handed to iTextSharp.LGPLv2.Core.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Image = iTextSharp.text.Image;
using Rectangle = iTextSharp.text.Rectangle;

namespace Syncfusion.Pdf
{
    public class PdfDocument
    {
        private readonly List<(PdfLoadedDocument Source, int First, int Last)> _imports = new List<(PdfLoadedDocument, int, int)>();

        // Zero-based page indexes; the pages keep their form fields.
        public void ImportPageRange(PdfLoadedDocument source, int first, int last)
        {
            _imports.Add((source, first, last));
        }

        public void Save(string path)
        {
            using (var output = new FileStream(path, FileMode.Create))
            {
                var copy = new PdfCopyFields(output);
                foreach (var import in _imports)
                    copy.AddDocument(new PdfReader(import.Source.Bytes), Enumerable.Range(import.First + 1, import.Last - import.First + 1).ToList());
                copy.Close();
            }
        }

        public void Close(bool completely)
        {
            _imports.Clear();
        }
    }

    public class PdfPageBase
    {
        public PdfGraphics Graphics { get; } = new PdfGraphics();
    }
}

namespace Syncfusion.Pdf.Interactive
{
    public class PdfField
    {
        internal PdfField(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal virtual void Apply(AcroFields fields) { }
    }
}

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily
    {
        Helvetica
    }

    public abstract class PdfFont
    {
        internal BaseFont BaseFont;
        internal float Size;
    }

    public class PdfStandardFont : PdfFont
    {
        /// <summary>
        /// The family argument is ignored and the font is always Helvetica, the only family this
        /// stub's enum offers; Syncfusion's constructor uses the family it is given.
        /// </summary>
        public PdfStandardFont(PdfFontFamily family, float size)
        {
            BaseFont = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, BaseFont.NOT_EMBEDDED);
            Size = size;
        }
    }

    public class PdfBitmap : System.IDisposable
    {
        internal Image Image;

        public PdfBitmap(Stream stream)
        {
            var data = new MemoryStream();
            stream.Position = 0;
            stream.CopyTo(data);
            Image = Image.GetInstance(data.ToArray());
        }

        public void Dispose()
        {
            Image = null;
        }
    }

    public class PdfGraphics
    {
        private readonly List<(Image Image, PointF Location, SizeF Size)> _images = new List<(Image, PointF, SizeF)>();

        // The location is the image's top-left corner, in points from the page's top-left corner.
        public void DrawImage(PdfBitmap image, PointF location, SizeF size)
        {
            _images.Add((image.Image, location, size));
        }

        internal void Apply(PdfContentByte content, Rectangle page)
        {
            foreach (var drawn in _images)
            {
                drawn.Image.ScaleAbsolute(drawn.Size.Width, drawn.Size.Height);
                drawn.Image.SetAbsolutePosition(page.Left + drawn.Location.X, page.Top - drawn.Location.Y - drawn.Size.Height);
                content.AddImage(drawn.Image);
            }
        }
    }
}
