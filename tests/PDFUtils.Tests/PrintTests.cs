/*
 * Drives the print commands against a real CUPS queue: listing printers, printing a two-page
 * document, printing a form, and three failing calls. A successful print is confirmed by finding
 * the PDF that CUPS-PDF wrote after the test started and reading its page count with pdfinfo. A
 * failure is confirmed by the error log and by an unchanged job count before and after the run.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PDFUtils.Tests
{
    // Needs an X display and CUPS with the CUPS-PDF queue "PDF", which writes each job under $HOME/PDF.
    public class PrintTests : Helpers
    {
        private static readonly string Printed = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");

        /// <summary>
        /// With "-W all", lpstat lists completed jobs as well as pending ones, one per line. The
        /// count therefore rises with every submitted job, even after the job finishes.
        /// </summary>
        private int Jobs() => Tool("lpstat", "-W", "all", "-o").Split('\n', StringSplitOptions.RemoveEmptyEntries).Length;

        // The page count of the PDF that CUPS-PDF writes after the given time.
        private string PrintedPages(DateTime after)
        {
            // Polls 60 times, half a second apart, so it waits about 30 seconds for CUPS-PDF to
            // write its file before giving up.
            for (int wait = 0; wait < 60; wait++, Thread.Sleep(500))
            {
                string pdf = Directory.Exists(Printed) ? Directory.GetFiles(Printed).FirstOrDefault(file => File.GetLastWriteTimeUtc(file) >= after) : null;
                // Stays empty until pdfinfo reports a "Pages:" line, so a file that cannot be read
                // yet is tried again on the next pass.
                string pages = pdf == null ? "" : Tool("pdfinfo", pdf).Split('\n').FirstOrDefault(line => line.StartsWith("Pages:")) ?? "";
                // Substring(6) drops "Pages:"; for example, "Pages:          2" gives "2".
                if (pages != "") return pages.Substring(6).Trim();
            }
            return "nothing printed";
        }

        [Fact]
        public void ListPrintersWritesThePdfPrinter()
        {
            Run("LSPRINT", "", InFolder("imprimantes.txt"), "", "", "", "", "");

            Assert.Contains("PDF", File.ReadAllLines(InFolder("imprimantes.txt")));
        }

        [Fact]
        public void PrintSendsEachPage()
        {
            // Starting one second early allows for file times coarser than DateTime.UtcNow, so a
            // file written in the same second still passes the >= test.
            DateTime start = DateTime.UtcNow.AddSeconds(-1);

            Run("PRINT", MakeForm("document.pdf", 2), "", "", "", "", "", "PDF");

            Assert.Equal("", Errors());
            Assert.Equal("2", PrintedPages(start));
        }

        [Fact]
        public void Print2PrintsTheForm()
        {
            DateTime start = DateTime.UtcNow.AddSeconds(-1);

            Run("PRINT2", MakeForm("form.pdf"), "", "", "", "", "", "PDF");

            Assert.Equal("", Errors());
            Assert.Equal("1", PrintedPages(start));
        }

        [Theory]
        [InlineData("PRINT", "form.pdf", "", "PRINT : Aucune imprimante indiquée")]
        [InlineData("PRINT2", "form.pdf", "ABSENTE", "PRINT2 : ")]
        [InlineData("LSPRINT", "", "", "Aucun fichier de destination indiqué")]
        public void FailedPrintIsLoggedAndPrintsNothing(string command, string source, string printer, string error)
        {
            MakeForm("form.pdf");
            int jobs = Jobs();

            // An empty source stays empty instead of becoming a folder path, which is what LSPRINT
            // gets.
            Run(command, source == "" ? "" : InFolder(source), "", "", "", "", "", printer);

            Assert.Contains(error, Errors());
            // An equal job count shows that nothing was queued.
            Assert.Equal(jobs, Jobs());
        }
    }
}
