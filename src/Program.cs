using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Syncfusion.Pdf.Parsing;
using System.IO;
using Syncfusion.Pdf;
using System.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Interactive;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.PdfViewer;

namespace PDFUtils
{
    class Program
    {
        private const char SEPARATOR = '|';
        private const string NEWLINE = "¤";

        private static string _commande;
        private static string _sourceFile;
        private static string _resultFile;
        private static string _errorFile;
        private static string _fieldList;
        private static string _valueList;
        private static Dictionary<string, string> _dicValue;
        private static string _cheminSignatureClient;
        private static string _cheminSignatureTechnicien;
        private static string _printerToUse;
        private static string _workingCopy;

        private static PdfLoadedDocument _doc;
        private static PdfLoadedForm _form;

        static void Main(string[] args)
        {
            Console.Title = "PDF UTILS (v 0.5.0)";

            // On lit les paramètres de la ligne de commande
            args = Environment.GetCommandLineArgs();
            bool isParamValid = false;
            _errorFile = Path.Combine(Application.StartupPath, "pdfutilserreurs.txt");

            // ON LIT TOUS LES PARAMETRES REÇUS
            try
            {
                // On lit les paramètres, à noter : args[0] contient le chemin d'accès à PDFUtils.exe
                LireParametresRecus(args);
                isParamValid = true; // Les paramètres sont valides
            }
            catch(Exception e)
            {
                isParamValid = false; // Les paramètres sont invalides
                // Parameter errors are shown on the console and wait for a key press instead of
                // going to the error file, so an unattended caller will block here.
                AfficherMessageErreur(string.Format("ERREUR DE PARAMETRES : {0}", e.Message));
            }

            // Si les paramètres reçus sont valides alors on exécute la commande reçue
            if (isParamValid)
            {
                AfficherParametres();
                try
                {
                    // On teste si la commande à bien été renseignée
                    if (string.IsNullOrEmpty(_commande)) throw new Exception("Aucune commande indiquée");

                    // Suivant la commande on exécute le bon processus
                    switch (_commande)
                    {
                        case "LSFIELD":
                            InitialiserObjets();
                            TesterFichierSource();
                            TesterFichierDestination();
                            ListerChampsDuPDF();
                            break;
                        case "FILL":
                            InitialiserObjets();
                            TesterFichierSource();
                            TesterFichierDestination();
                            FusionnerDocumentPDF();
                            break;
                        case "LSPRINT":
                            // Listing printers writes its output to the destination file, so that
                            // file is checked and any old copy is deleted first.
                            TesterFichierDestination();
                            ListeLesImprimantes();
                            break;
                        case "PRINT":
                            // Printing by path does not open the document through
                            // InitialiserObjets, so no temporary copy is made for this command.
                            TesterFichierSource();
                            Imprimer();
                            break;
                        case "PRINT2":
                            InitialiserObjets();
                            TesterFichierSource();
                            Imprimer2();
                            break;
                        default: // Commande non valide on ne fait rien...
                            throw new Exception(string.Format("Commande \"{0}\" non valide", _commande));
                    }
                }
                catch (Exception e)
                {
                    // All command errors are appended with a timestamp to the error file next to
                    // the executable. They are not shown on the console and do not pause for a
                    // key.
                    File.AppendAllText(_errorFile, string.Format("[{0}] {1}{2}", DateTime.Now.ToString(), e.Message, Environment.NewLine));
                }
                finally
                {
                    // This runs for every command, including those that never opened a document.
                    // That is why CloturerObjets checks _doc for null.
                    CloturerObjets();
                }
            }
        }

        // ***************************
        // *** FUNCTIONS UTILITAIRE ***
        // ***************************
        private static void TesterFichierSource()
        {
            // On vérifie si le fichier existe, son extension, etc.
            if (string.IsNullOrEmpty(_sourceFile)) throw new Exception("Aucun fichier source indiqué");
            // The check is case-sensitive, so a file ending in ".PDF" is rejected.
            if (Path.GetExtension(_sourceFile) != @".pdf") throw new Exception("Extension du fichier source incorrecte");
            if (!File.Exists(_sourceFile)) throw new Exception("Le fichier source n'existe pas");
        }

        private static void TesterFichierDestination()
        {
            // On vérifie si on peut créer le fichier de destination
            if (string.IsNullOrEmpty(_resultFile)) throw new Exception("Aucun fichier de destination indiqué");

            // On efface le fichier destination s'il existe...
            if (File.Exists(_resultFile)) File.Delete(_resultFile);
        }

        private static void LireParametresRecus(string[] pParametres)
        {
            // On vérifie le nombre de paramètres
            if (pParametres.Length != 9) throw new Exception("Nombre de paramètres non valide");

            _commande = pParametres[1];
            _sourceFile = pParametres[2]; // ne peut pas être vide
            _resultFile = pParametres[3]; // ne peut pas être vide
            _fieldList = pParametres[4];
            _valueList = pParametres[5];
            _cheminSignatureClient = pParametres[6]; // peut être vide
            _cheminSignatureTechnicien = pParametres[7]; // peut être vide
            _printerToUse = pParametres[8];
        }

        private static void AfficherParametres()
        {
            Console.WriteLine("");
            Console.WriteLine("* PARAMETRES:");
            Console.WriteLine("Commande : {0}", _commande);
            Console.WriteLine("Fichier Source : {0}", _sourceFile);
            Console.WriteLine("Fichier Destination : {0}", _resultFile);
            Console.WriteLine("");
        }

        private static void AfficherMessageErreur(string pMessageErreur)
        {
            Console.WriteLine(pMessageErreur);
            Console.WriteLine("Appuyez sur une touche pour quitter...");
            Console.ReadKey();
        }

        private static void EnregistrerRetourDansFichier(string pMessage)
        {
            Console.WriteLine(pMessage);
            // Each message is followed by a bare "\n" rather than Environment.NewLine. The lists
            // themselves use Environment.NewLine between entries.
            File.AppendAllText(_resultFile, String.Format("{0}\n", pMessage));
        }

        // *************************
        // *** INITIALISATION DES OBJETS PDF ***
        // *************************
        private static void InitialiserObjets()
        {
            // Initialiser les objets pour la liste des champs
            _doc = new PdfLoadedDocument(convertedDocLocation(_sourceFile));
            _form = _doc.Form;
            _dicValue = new Dictionary<string,string>();
        }

        private static string convertedDocLocation(string source)
        {
            PdfLoadedDocument oldDocument = new PdfLoadedDocument(source);
            PdfDocument newDocument = new PdfDocument();
            // Page indexes are zero-based, so pages 0 through Count - 1 copy the whole source into
            // a new document. A source with zero pages gives an end index of -1.
            newDocument.ImportPageRange(oldDocument, 0, oldDocument.Pages.Count - 1);
            // Each run writes its own temporary copy, deleted when the objects are closed. The
            // caller then reopens this copy, not the file named on the command line.
            _workingCopy = Path.GetTempFileName();
            newDocument.Save(_workingCopy);
            newDocument.Close(true);
            oldDocument.Close(true);
            return _workingCopy;
        }

        // *************************
        // *** FERMETURE DES OBJETS PDF ***
        // *************************
        private static void CloturerObjets()
        {
            // Fermer les objets
            if (_doc != null)
            {
                // The document is closed and disposed here, and the fields are cleared so nothing
                // refers to the closed document afterwards.
                _doc.Close(true);
                _doc.Dispose();
                _doc = null;
                File.Delete(_workingCopy);
            }
            _form = null;
            _dicValue = null;
        }

        // *******************************
        // *** FUSIONNER LE DOCUMENT PDF ***
        // *******************************
        private static void FusionnerDocumentPDF()
        {
            // On lit la liste des champs et des valeurs
            string[] fields = _fieldList.Split(SEPARATOR);
            // Callers encode line breaks inside a value as the NEWLINE marker. The marker is
            // expanded before splitting, so a value can hold line breaks but never the SEPARATOR
            // character itself.
            string[] values = _valueList.Replace(NEWLINE, Environment.NewLine).Split(SEPARATOR);
            // Fields and values are paired by position, so "A|B" with "x|y" maps A to x and B to
            // y. Any count mismatch stops the fill before the form is touched.
            if (fields.Length != values.Length) throw new Exception("Le nombre de valeurs de correspond pas au nombre de champs de fusion");

            // On ajoute les champs reçus dans le Dictionnary
            for (int i = 0; i < fields.Length; i++)
            {
                // A field name repeated in the list makes Add throw, which lands in Main's error
                // log.
                _dicValue.Add(fields[i], values[i]);
            }

            // On ramène notre liste de champs et on les complète avec les infos reçues
            PdfFont pdfFont = new PdfStandardFont(PdfFontFamily.Helvetica, 8);
            // Every text, check box and radio field in the form is looked up in the dictionary. A
            // form field missing from the list fails the lookup and aborts the whole fill with
            // that field's name. Other field types are skipped.
            foreach (PdfField field in _form.Fields)
            {
                string fieldName = field.Name;
                try
                {
                    if (field is PdfLoadedTextBoxField)
                    {
                        ((PdfLoadedTextBoxField)field).Font = pdfFont;
                        ((PdfLoadedTextBoxField)field).Text = _dicValue[fieldName];
                    }
                    else if (field is PdfLoadedCheckBoxField)
                    {
                        ((PdfLoadedCheckBoxField)field).Checked = ConvertValueToBool(_dicValue[fieldName]);
                    }
                    else if (field is PdfLoadedRadioButtonListField)
                    {
                        ((PdfLoadedRadioButtonListField)field).SelectedIndex = ConvertValueToInt(_dicValue[fieldName]);
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("{0} (Champ : {1}) : {2}", _commande, fieldName, e.Message));
                }
            }


            // On gère les signatures (à gérer un peu différemment vu qu'elles n'ont pas de nom de champ attribué)
            try
            {
                // Traitement de la signature client
                if (!string.IsNullOrEmpty(_cheminSignatureClient))
                    InsererSignature(_cheminSignatureClient, 275, 775);

                // Traitement signature technicien
                if (!string.IsNullOrEmpty(_cheminSignatureTechnicien))
                    InsererSignature(_cheminSignatureTechnicien, 125, 775);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0} {1} : {2}", _commande, "(Signatures)", e.Message));
            }

            // On finalise le tout !
            try
            {
                // Flattening comes after filling and stamping, so the values and signatures are
                // baked into the page content before saving.
                _form.Flatten = true;
                _form.SetDefaultAppearance(false);
                _doc.Save(_resultFile);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0} {1} : {2}", _commande, "(Enregistrement fichier final)", e.Message));
            }
        }

        private static bool ConvertValueToBool(string pValue)
        {
            return pValue == @"1";
        }

        private static int ConvertValueToInt(string pValue)
        {
            return Convert.ToInt32(pValue);
        }

        private static void InsererSignature(string pCheminSignature, float pX, float pY)
        {
            var signature = new System.Drawing.Bitmap(pCheminSignature);
            MemoryStream imageDataStream = new MemoryStream();
            PdfBitmap pdfBitmap = null;
            try
            {
                // White pixels become transparent so the signature does not hide form content under
                // it. Saving as PNG keeps that transparency when the image is handed to the PDF
                // bitmap.
                signature.MakeTransparent(Color.White);
                signature.Save(imageDataStream, System.Drawing.Imaging.ImageFormat.Png);
                pdfBitmap = new PdfBitmap(imageDataStream);
                // D'abord on calcule la nouvelle taille de la signature
                int reductionTaille = 4;
                // The drawn size is fixed at one quarter of 480 by 200, that is 120 by 50, whatever
                // the image's real dimensions.
                var tailleSignatureActuelle = new System.Drawing.Size(480 / reductionTaille, 200 / reductionTaille);
                // Maintenant on insère la signature
                _doc.Pages[0].Graphics.DrawImage(pdfBitmap, new PointF(pX, pY), tailleSignatureActuelle);
            }
            finally
            {
                if (pdfBitmap != null) pdfBitmap.Dispose();
                imageDataStream.Close();
                imageDataStream.Dispose();
                signature.Dispose();
            }
        }

        // ******************************
        // *** LISTE LES CHAMPS DU PDF ***
        // ******************************
        private static void ListerChampsDuPDF()
        {
            try
            {
                StringBuilder finalValue = new StringBuilder();
                // On parcourt la liste des champs du document
                foreach (PdfField field in _form.Fields)
                {
                    finalValue.Append(field.Name + Environment.NewLine);
                }

                // On sauvegarde les résultats dans le fichier de retour...
                EnregistrerRetourDansFichier(finalValue.ToString());
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0} : {1}", _commande, e.Message));
            }
            finally
            {}
        }

        // *************************************
        // *** LISTE LES IMPRIMANTES DU SYSTEM ***
        // *************************************
        private static void ListeLesImprimantes()
        {
            try
            {
                StringBuilder finalValue = new StringBuilder();
                // On parcourt la liste des imprimantes installées
                foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    finalValue.Append(printer + Environment.NewLine);
                }

                // On sauvegarde les résultats dans le fichier de retour...
                EnregistrerRetourDansFichier(finalValue.ToString());
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0} : {1}", _commande, e.Message));
            }
            finally
            { }
        }

        // **************************
        // *** Impression Fichier ***
        // **************************
        private static void Imprimer()
        {
            PdfViewerControl pdfviewer = new PdfViewerControl();
            PrintDialog dlgSettings = new PrintDialog();
            
            try
            {
                if (string.IsNullOrEmpty(_printerToUse)) throw new Exception("Aucune imprimante indiquée");

                // Ouverture du PDF avec PdfViewer
                pdfviewer.Load(_sourceFile);

                // Paramètres d'impression
                dlgSettings.AllowPrintToFile = true;
                dlgSettings.AllowSomePages = true;
                dlgSettings.AllowCurrentPage = true;
                dlgSettings.Document = pdfviewer.PrintDocument;
                // The printer name is set on the document's settings and Print is called directly,
                // so no dialog is shown. An unknown printer name surfaces as an exception here.
                dlgSettings.Document.PrinterSettings.PrinterName = _printerToUse;

                // Impression du PDF
                dlgSettings.Document.Print();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0} : {1}", _commande, e.Message));
            }
            finally
            {
                dlgSettings.Dispose();
                pdfviewer.Dispose();
            }
        }

        private static void Imprimer2()
        {
            PdfViewerControl pdfviewer = new PdfViewerControl();
            PrintDialog dlgSettings = new PrintDialog();
            
            try
            {
                
                if (string.IsNullOrEmpty(_printerToUse)) throw new Exception("Aucune imprimante indiquée");

                // Saving here writes the flattened form back to the document's own location, which
                // is the working copy made by InitialiserObjets, and the in-memory document is
                // then handed to the viewer.
                _form.Flatten = true;
                _doc.Save();

                // Ouverture du PDF avec PdfViewer
                pdfviewer.Load(_doc);
                // Paramètres d'impression
                dlgSettings.Document = pdfviewer.PrintDocument;
                dlgSettings.Document.PrinterSettings.PrinterName = _printerToUse;

                // Impression du PDF
                dlgSettings.Document.Print();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("{0} : {1}", _commande, e.Message));
            }
            finally
            {
                dlgSettings.Dispose();
                pdfviewer.Dispose();
            }
        }
    }
    }
