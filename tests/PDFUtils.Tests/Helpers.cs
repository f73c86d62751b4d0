using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDFUtils.Tests
{
    // Starts the built PDFUtils.exe under mono in a temporary working folder, on files made here.
    public abstract class Helpers : IDisposable
    {
        protected readonly string Dir = Directory.CreateTempSubdirectory("pdfutils").FullName;

        // This assembly is in tests/PDFUtils.Tests/bin/CONFIGURATION/net10.0; the exe in src/bin/CONFIGURATION/net48.
        protected static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "..", "..", "..", "..", "..", "src", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48", "PDFUtils.exe"));

        protected static readonly string ErrorFile = Path.Combine(Path.GetDirectoryName(Exe), "pdfutilserreurs.txt");

        public void Dispose() => Directory.Delete(Dir, true);

        protected string InFolder(string name) => Path.Combine(Dir, name);

        // Runs mono with the exe and these arguments; returns what it printed. The error file starts empty.
        protected string Run(params string[] args)
        {
            File.Delete(ErrorFile);
            return Tool("mono", new[] { Exe }.Concat(args).ToArray());
        }

        protected static string Errors() => File.Exists(ErrorFile) ? File.ReadAllText(ErrorFile) : "";

        // Runs a program in the working folder, with no input; returns what it printed.
        protected string Tool(string name, params string[] args)
        {
            var start = new ProcessStartInfo(name) { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardInput = true };
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000));
            return output;
        }

        // An A4 form: text field "nom" holding "Valeur initiale", multi-line "adresse", check box "accord" at (60, 560), radio group "choix"
        // whose buttons are centred at (60, 510) and (110, 510); then blank pages up to the count.
        protected string MakeForm(string name, int pages = 1)
        {
            string path = InFolder(name);
            using (var stream = new FileStream(path, FileMode.Create))
            {
                var document = new Document(PageSize.A4);
                var writer = PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new Paragraph("Formulaire"));
                writer.AddAnnotation(new TextField(writer, new Rectangle(50, 700, 300, 720), "nom") { Text = "Valeur initiale" }.GetTextField());
                writer.AddAnnotation(new TextField(writer, new Rectangle(50, 600, 300, 680), "adresse") { Options = BaseField.MULTILINE }.GetTextField());
                writer.AddAnnotation(new RadioCheckField(writer, new Rectangle(50, 550, 70, 570), "accord", "Oui") { CheckType = RadioCheckField.TYPE_SQUARE }.CheckField);
                PdfFormField choix = PdfFormField.CreateRadioButton(writer, true);
                choix.FieldName = "choix";
                for (int i = 0; i < 2; i++)
                    choix.AddKid(new RadioCheckField(writer, new Rectangle(50 + 50 * i, 500, 70 + 50 * i, 520), null, "b" + i) { CheckType = RadioCheckField.TYPE_CIRCLE }.RadioField);
                writer.AddAnnotation(choix);
                for (int page = 1; page < pages; page++)
                {
                    document.NewPage();
                    document.Add(new Paragraph("Page " + (page + 1)));
                }
                document.Close();
            }
            return path;
        }

        // A black 24-bit BMP, the signature image.
        protected string MakeSignature(string name)
        {
            const int width = 8, height = 4, size = 54 + width * 3 * height;
            var writer = new BinaryWriter(File.Create(InFolder(name)));
            writer.Write((byte)'B'); writer.Write((byte)'M'); writer.Write(size); writer.Write(0); writer.Write(54);
            writer.Write(40); writer.Write(width); writer.Write(height); writer.Write((short)1); writer.Write((short)24);
            writer.Write(new byte[24 + width * 3 * height]);
            writer.Close();
            return InFolder(name);
        }

        // Renders page 1 at 72 dpi; gives the grey level (0 black, 255 white) at (x, y) points from its top-left.
        protected Func<int, int, int> RenderPage1(string pdf)
        {
            Tool("pdftoppm", "-r", "72", "-gray", "-singlefile", "-f", "1", "-l", "1", pdf, InFolder("page"));
            byte[] pgm = File.ReadAllBytes(InFolder("page.pgm"));
            string[] header = System.Text.Encoding.ASCII.GetString(pgm, 0, 20).Split(new[] { ' ', '\n' }, 5);
            int width = int.Parse(header[1]);
            int start = header[0].Length + header[1].Length + header[2].Length + header[3].Length + 4;
            return (x, y) => pgm[start + y * width + x];
        }
    }
}
