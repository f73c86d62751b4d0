/*
 * Runs the program's form commands end to end and checks what they write: the list of field names,
 * a filled and flattened form with its signature images, and the error log with no output file for
 * bad input. Each test builds its source form with MakeForm and calls Run with a command and seven
 * more arguments. It then reads the result through pdftotext, iTextSharp, the pixels of page 1
 * rendered by RenderPage1, or the text returned by Errors.
 */
using System.Linq;
using System.IO;
using iTextSharp.text.pdf;
using Xunit;

namespace PDFUtils.Tests
{
    public class FormTests : Helpers
    {
        [Fact]
        public void ListFieldsWritesEachFieldName()
        {
            // The stale line makes the check fail if the command appends instead of replacing the
            // file, because "ancien" would then sort into the first four lines.
            File.WriteAllText(InFolder("champs.txt"), "ancien\n");

            Run("LSFIELD", MakeForm("form.pdf"), InFolder("champs.txt"), "", "", "", "", "");

            string[] names = File.ReadAllLines(InFolder("champs.txt"));
            // Sorting makes the check independent of the order in which the fields are listed.
            Assert.Equal(new[] { "accord", "adresse", "choix", "nom" }, names[..4].Order());
        }

        [Fact]
        public void FillWritesFlattenedValuesAndSignatures()
        {
            string signature = MakeSignature("signature.bmp");
            string result = InFolder("result.pdf");

            // Names and values pair up by position on the pipes. The ¤ inside the address must
            // come out as a line break, as the regex on the pdftotext output below requires. "1"
            // checks the box and, for the radio list, selects the second button.
            Run("FILL", MakeForm("form.pdf"), result, "nom|adresse|accord|choix", "Jean Dupont|12 rue des Lilas¤75001 Paris|1|1", signature, signature, "");

            Assert.Equal("", Errors());
            string text = Tool("pdftotext", "-layout", result, "-");
            Assert.Contains("Jean Dupont", text);
            Assert.Matches(@"12 rue des Lilas *\n *75001 Paris", text);
            // An empty field list shows that flattening removed every field.
            Assert.Empty(new PdfReader(result).AcroFields.Fields);
            var pixel = RenderPage1(result);
            // A value under 128 counts as dark. The box and radio points are written as 842 minus
            // a bottom-up y, while the signature points below are already counted from the top.
            Assert.True(pixel(60, 842 - 560) < 128, "check box drawn checked");
            Assert.True(pixel(110, 842 - 510) < 128, "second radio button drawn checked");
            Assert.True(pixel(60, 842 - 510) > 128, "first radio button drawn unchecked");
            Assert.True(pixel(275 + 60, 775 + 25) < 128, "client signature");
            Assert.True(pixel(125 + 60, 775 + 25) < 128, "technician signature");
        }

        [Fact]
        public void WrongArgumentCountIsShownOnTheConsole()
        {
            // Passing two arguments instead of eight triggers the count check, whose message comes
            // back in the console text that Run returns.
            Assert.Contains("ERREUR DE PARAMETRES : Nombre de paramètres non valide", Run("LSFIELD", "form.pdf"));
        }

        [Theory]
        [InlineData("CONVERT", "form.pdf", "nom", "x", "Commande \"CONVERT\" non valide")]
        [InlineData("FILL", "absent.pdf", "nom", "x", "absent.pdf")]
        [InlineData("FILL", "form.PDF", "nom", "x", "Extension du fichier source incorrecte")]
        [InlineData("FILL", "form.pdf", "nom|adresse", "x", "Le nombre de valeurs de correspond pas au nombre de champs de fusion")]
        [InlineData("FILL", "form.pdf", "nom|adresse|accord", "x|y|1", "FILL (Champ : choix)")]
        public void FailedCommandIsLoggedAndWritesNothing(string command, string source, string fields, string values, string error)
        {
            // The upper-case copy gives the ".PDF" case a real file, so its error comes from the
            // extension check and not from a missing file.
            MakeForm("form.pdf");
            File.Copy(InFolder("form.pdf"), InFolder("form.PDF"));

            Run(command, InFolder(source), InFolder("result.pdf"), fields, values, "", "", "");

            Assert.Contains(error, Errors());
            // In every case, a failure must leave no result file behind.
            Assert.False(File.Exists(InFolder("result.pdf")));
        }
    }
}
